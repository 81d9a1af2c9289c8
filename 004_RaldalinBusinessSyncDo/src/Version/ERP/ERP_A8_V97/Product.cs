
/*
 * Product adds no members; all its behaviour comes from its ERP_A8_V96.Product base class.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97
{
    public class Product : Version.ERP.ERP_A8_V96.Product
    {
    }
}
