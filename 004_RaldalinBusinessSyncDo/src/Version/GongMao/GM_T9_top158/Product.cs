
/*
 * Reuses the GM_T9_Top111 Product as is; the constructor only chains to it.
 */
namespace Raldalin.Business.SyncDo.Version.GongMao.GM_T9_top158
{
    public class Product : Software.GongMao.GM_T9_Top111.Product
    {
        public Product()
            : base()
        {
        }
    }
}
