

/*
 * Product handling for this variant; it adds nothing and inherits every member from
 * Base.BaseProduct.
 */
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj92
{
    public class Product : Base.BaseProduct
    {
       
        public Product()
        {
        }
    }
}
