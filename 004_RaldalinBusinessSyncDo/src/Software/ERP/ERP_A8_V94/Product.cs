/*
 * Inherits the V93 Product unchanged, adding or overriding nothing.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94
{
    public class Product : Business.SyncDo.Software.ERP.ERP_A8_V93.Product
    {

    }
}
