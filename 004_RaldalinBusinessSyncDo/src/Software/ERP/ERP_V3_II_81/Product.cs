using Raldalin.Business.SyncDo.Software.ERP.Base;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.ERP;
using Raldalin.Models.Model.Models;
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_81
{
    /// <summary>
    /// 把ERP中的数据同步到存储库
    /// </summary>
    public class Product : BaseProduct
    {
    }
}
