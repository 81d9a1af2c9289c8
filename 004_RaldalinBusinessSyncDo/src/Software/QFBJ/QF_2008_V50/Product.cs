
/*
 * Adds no members, so every behaviour comes unchanged from Base.BaseProduct.
 */
namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_2008_V50
{
    public class Product : Base.BaseProduct
    {
    }
}
