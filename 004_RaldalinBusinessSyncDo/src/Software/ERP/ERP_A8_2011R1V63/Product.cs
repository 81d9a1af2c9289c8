
/*
 * Derives Product from Base.BaseProduct with no added members; the empty constructor only runs the
 * base parameterless constructor.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_2011R1V63
{
    public class Product : Base.BaseProduct
    {
        public Product()
        {
        }
    }
}
