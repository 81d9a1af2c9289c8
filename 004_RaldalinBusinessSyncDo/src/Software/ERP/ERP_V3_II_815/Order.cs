using Raldalin.Business.SyncDo.Software.ERP.Base;
using Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V82;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.ERP;
using Raldalin.Models.Model.Models;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_815
{
    /// <summary>
    /// ERP订单相关动作
    /// </summary>
    public class Order : ERP_A8_V82.Order
    {
    }
}
