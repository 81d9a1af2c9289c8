using Raldalin.Infrastructure.Utilities.Cache;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Models;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ145
{
    /// <summary>
    /// This version reuses the CMSQ140 configuration chain.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140.Config
    {
    }
    /// <summary>
    /// Order handling here falls back to the shared base, not the earlier version overrides.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.Base.BaseOrder
    {
    }
    /// <summary>
    /// Product sync uses the shared base implementation.
    /// </summary>
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.Base.BaseProduct
    {
    }
}
