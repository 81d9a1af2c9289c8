
/*
 * Product sync for ERP_V3_II_V988, reusing the ERP_A8_V988 product logic unchanged.
 */
namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V988
{
    public class Product : Version.ERP.ERP_A8_V988.Product
    {

    }
}
