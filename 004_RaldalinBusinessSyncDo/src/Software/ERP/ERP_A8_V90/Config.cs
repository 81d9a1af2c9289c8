/*
 * Config for this ERP variant overrides the base default-Atype lookup with a query on Ac_Items.
 */
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90
{
    /// <summary>
    /// 配置参数
    /// </summary>
    public class Config : Base.BaseConfig
    {

        public override DataTable GetDefaultAtype(Infrastructure.Utilities.DataBase.IDataBase db)
        {
            // Returns at most one nId/FullName row; with no ORDER BY, which matching row comes
            // back is unspecified.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
