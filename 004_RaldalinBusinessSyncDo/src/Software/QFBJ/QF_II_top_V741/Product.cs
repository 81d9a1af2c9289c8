

/*
 * Empty subclass that takes all its behaviour from the V711 Product.
 */
namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741
{
    public class Product : Software.QFBJ.QF_II_top_V711.Product
    {
    }
}
