/*
 * Empty subclass that inherits all the V823 product sync behaviour unchanged.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825
{
    public class Product : Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823.Product
    {
    }
}
