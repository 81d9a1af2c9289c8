
/*
 * Declares the HH2j92 Product, inheriting Base.BaseProduct without adding members.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j92
{
    public class Product : Base.BaseProduct
    {
    }
}
