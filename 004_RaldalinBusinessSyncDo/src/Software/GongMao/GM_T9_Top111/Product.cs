/*
 * Adds no members to BaseProduct, so its behavior matches the GM_T8_Top111 Product.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T9_Top111
{
    public class Product : Software.GongMao.Base.BaseProduct
    {
        public Product()
            : base()
        {
        }
    }
}
