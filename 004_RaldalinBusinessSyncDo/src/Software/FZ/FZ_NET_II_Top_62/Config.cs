using System.Data.SqlClient;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.TextExt;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.Software.FZ.Base;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_62 {
    /// <summary>
    /// Adds nothing of its own; all behaviour comes from BaseConfig.
    /// </summary>
    public class Config : BaseConfig {
    }
}
