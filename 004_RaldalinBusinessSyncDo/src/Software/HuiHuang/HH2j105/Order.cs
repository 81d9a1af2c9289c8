
/*
 * Declares the HH2j105 Order, inheriting HH2j103.Order unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j105
{
    public class Order : HH2j103.Order
    {
    }
    
}
