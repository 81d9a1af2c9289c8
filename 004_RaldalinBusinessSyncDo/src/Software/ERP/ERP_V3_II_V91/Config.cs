/*
 * Overrides the base configuration's default-account lookup by reading a single row from Ac_Items.
 */
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91
{
    public class Config : Base.BaseConfig
    {
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Yields at most one nId/FullName row, or an empty table; without ORDER BY, the
            // database picks which match.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }   
    }
}
