

/*
 * Declares the HH2106 Order, inheriting HH2j1051.Order unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2106
{
    public class Order :Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1051.Order
    {
    }
}
