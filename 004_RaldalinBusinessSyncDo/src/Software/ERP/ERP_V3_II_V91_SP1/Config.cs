/*
 * Overrides the base config's default lookup with a query that fetches one matching row from
 * Ac_Items.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91_SP1
{
    public class Config : Base.BaseConfig
    {
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // At most one row, with nId and FullName, whose Sysrow, IsBank and SonCount filters
            // all hold.
            return db
                .GetDataTable(
                    "select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
