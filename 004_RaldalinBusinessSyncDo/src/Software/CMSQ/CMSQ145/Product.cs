
/*
 * Takes Config from CMSQ140 but Order from the shared BaseOrder, and declares a Product with only
 * BaseProduct behaviour.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ145
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140.Config
    {
    }
    public class Order : Raldalin.Business.SyncDo.Software.BaseOrder
    {
    }
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.Base.BaseProduct
    {
    }
}
