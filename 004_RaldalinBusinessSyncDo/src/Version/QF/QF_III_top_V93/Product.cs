/*
 * Empty subclass that reuses the V825 Product's behaviour unchanged.
 */
namespace Raldalin.Business.SyncDo.Version.QF.QF_III_top_V93
{
    public class Product : Raldalin.Business.SyncDo.Version.QF.QF_II_top_V825.Product
    {
    }
}
