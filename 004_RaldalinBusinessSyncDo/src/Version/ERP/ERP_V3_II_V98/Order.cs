
/*
 * Order handling for ERP_V3_II_V98, inherited unchanged from ERP_A8_V98.Order.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V98 
{
    public class Order : Business.SyncDo.Version.ERP.ERP_A8_V98.Order
    {
    }
}
