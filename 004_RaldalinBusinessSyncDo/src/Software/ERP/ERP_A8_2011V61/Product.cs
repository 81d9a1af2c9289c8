
/*
 * Product type for this ERP version, inheriting everything from Base.BaseProduct unchanged.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011V61
{
    public class Product : Base.BaseProduct
    {
        public Product()
            : base()
        {
        }
    }
}
