
/*
 * Declares Config and Order as unchanged subclasses of the CMSQ130 types, and a Product with only
 * BaseProduct behaviour.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135
{
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130.Config
    {
    }
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130.Order
    {
    }
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.Base.BaseProduct
    {
    }
}
