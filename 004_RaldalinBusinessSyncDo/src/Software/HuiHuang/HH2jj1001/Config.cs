using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities.Extensions;
using Raldalin.Infrastructure.Utilities.Serialize;
using Raldalin.Infrastructure.Utilities.Security;
using Raldalin.Infrastructure.Utilities.Communication;
using Raldalin.Models.Model;
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj1001
{
    /// <summary>
    /// Uses the base configuration unchanged for this package variant.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseConfig
    {
 
      
    }
}
