
/*
 * Declares the HH2106 Product, inheriting HH2j1051.Product unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2106
{
    public class Product : HH2j1051.Product
    {
    }
}
