
/*
 * Adds nothing to the inherited ERP_A8_V94 order sync beyond a constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V94
{
    public class Order : ERP_A8_V94.Order
    {
        public Order()
        { }
    }
}
