

/*
 * Order handling for ERP_V3_II_V988, inherited unchanged from ERP_A8_V988.Order.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V988
{
    public class Order : Version.ERP.ERP_A8_V988.Order
    {
    }
}
