
/*
 * Adds nothing to the inherited ERP_A8_V96 order sync beyond a constructor.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V96
{
    public class Order : ERP_A8_V96.Order
    {
        public Order()
        { }
    }
}
