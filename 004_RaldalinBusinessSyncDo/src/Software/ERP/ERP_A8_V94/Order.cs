/*
 * Inherits the V93 Order unchanged, adding or overriding nothing.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94
{
    public class Order : Business.SyncDo.Software.ERP.ERP_A8_V93.Order
    {
    }
}
