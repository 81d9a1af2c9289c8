#region

using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.Communication;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities.Extensions;
using Raldalin.Infrastructure.Utilities.Security;
using Raldalin.Infrastructure.Utilities.Serialize;
using Raldalin.Models.Model;

#endregion

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj101
{
    /// <summary>
    /// Uses the base order handling unchanged for this package variant.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseOrder
    {
     
    }
}
