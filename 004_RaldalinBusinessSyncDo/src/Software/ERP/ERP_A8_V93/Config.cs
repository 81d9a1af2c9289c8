/*
 * Overrides the base config's default account lookup with a query that returns the nId and
 * FullName of one matching Ac_Items row.
 */
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V93
{
    /// <summary>
    /// A8 V9.3版
    /// </summary>
    public class Config : Base.BaseConfig
    {
        public override System.Data.DataTable GetDefaultAtype(IDataBase db)
        {
            // With no ORDER BY, the query does not fix which matching row top 1 returns when
            // several rows match.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
