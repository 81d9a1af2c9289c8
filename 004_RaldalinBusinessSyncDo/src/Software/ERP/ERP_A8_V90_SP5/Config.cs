/*
 * Supplies the configuration screen's default Atype by reading one matching row from Ac_Items.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90_SP5
{
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 配置界面Atype默认值
        /// </summary>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Returns nId and FullName of at most one row with Sysrow=1, IsBank=1 and SonCount=0;
            // with no ORDER BY, which match comes back is unspecified.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
