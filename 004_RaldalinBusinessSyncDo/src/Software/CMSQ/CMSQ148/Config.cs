using Raldalin.Infrastructure.Utilities.Cache;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Models;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ148
{
    /// <summary>
    /// This version inherits the CMSQ145 configuration without changes.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ145.Config
    {
    }
}
