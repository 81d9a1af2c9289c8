
/*
 * Order sync for ERP_A8_V988, inherited unchanged from ERP_A8_V98.Order.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V988
{
    public class Order : Business.SyncDo.Version.ERP.ERP_A8_V98.Order
    {
    }
}
