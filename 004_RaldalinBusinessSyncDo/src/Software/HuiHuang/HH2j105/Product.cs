
/*
 * Declares the HH2j105 Product, inheriting HH2j103.Product unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j105
{
    public class Product : HH2j103.Product
    {
    }
}
