
/*
 * Declares the HH21001 Product, inheriting Base.BaseProduct without adding any members.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH21001
{
    public class Product : Base.BaseProduct
    {
    }
}
