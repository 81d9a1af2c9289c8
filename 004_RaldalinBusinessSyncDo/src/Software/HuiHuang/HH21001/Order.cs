using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data.SqlClient;
using Raldalin.Business.SyncDo.Software.HuiHuang.Base;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH21001
{
    /// <summary>
    /// 惠煌ERP
    /// </summary>
    public class Order : BaseOrder
    {
    }
}
