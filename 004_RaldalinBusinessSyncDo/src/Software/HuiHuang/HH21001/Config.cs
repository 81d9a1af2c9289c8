using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.Software.HuiHuang.Base;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH21001
{
    /// <summary>
    /// Adds nothing, so every setting and query is inherited unchanged from BaseConfig.
    /// </summary>
    public class Config:BaseConfig
    {
    }
}
