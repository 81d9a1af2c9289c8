using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data.SqlClient;
using System.Data.OleDb;
using Raldalin.Infrastructure.Utilities.Security;
using Raldalin.Business.SyncDo.Software.CMSQ.Base;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj98
{
    /// <summary>
    /// Uses the base configuration as it stands.
    /// </summary>
    public class Config : BaseConfig
    {
    }
}
