using Raldalin.Business.SyncDo.Software.CMSQ.Base;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data.SqlClient;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj110
{
    /// <summary>
    /// 配置
    /// </summary>
    public class Config : BaseConfig
    {

    }
}
