
/*
 * Product sync for ERP_A8_V991, inherited unchanged through ERP_A8_V988 from ERP_A8_V98.Product.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V991
{
    public class Product : ERP_A8_V988.Product
    {

    }
}
