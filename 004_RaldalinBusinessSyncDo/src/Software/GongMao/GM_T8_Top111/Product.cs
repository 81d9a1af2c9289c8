
/*
 * Inherits every behavior of BaseProduct unchanged; the constructor only calls the base
 * constructor.
 */
namespace Raldalin.Business.SyncDo.Software.GongMao.GM_T8_Top111
{
    public class Product : Software.GongMao.Base.BaseProduct
    {
        public Product()
            : base()
        {
        }
    }
}
