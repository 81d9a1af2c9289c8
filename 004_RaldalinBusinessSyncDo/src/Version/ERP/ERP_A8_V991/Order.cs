

/*
 * Order handling for ERP_A8_V991, inherited unchanged from ERP_A8_V988.Order.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V991
{
    public class Order : ERP_A8_V988.Order
    {
    }
}
