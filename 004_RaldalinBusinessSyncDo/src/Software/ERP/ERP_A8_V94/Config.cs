using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Data.DAL;
using Raldalin.Infrastructure.Utilities.Cost;
using Raldalin.Data.DAL.Interface;
using Raldalin.Infrastructure.Utilities.Helper;
using Raldalin.Infrastructure.Utilities.Data;
using Raldalin.Infrastructure.Model;
using Raldalin.Models.Model.Paged;
using Raldalin.Infrastructure.Model.Cost;
using Raldalin.Models.Enum;
using Raldalin.Models.Model.Interface;
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V94
{
    public class Config : Business.SyncDo.Software.ERP.ERP_A8_V93.Config
    {

    }
}
