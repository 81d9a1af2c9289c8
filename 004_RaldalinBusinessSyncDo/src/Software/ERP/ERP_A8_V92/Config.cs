/*
 * Overrides the base configuration's default lookup with one query that picks a bank item row,
 * returning its id and name.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V92
{
    /// <summary>
    /// ERP_A8_V92
    /// </summary>
    public class Config : Base.BaseConfig
    {
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Top 1 with no order by lets the database choose among several matching rows.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
