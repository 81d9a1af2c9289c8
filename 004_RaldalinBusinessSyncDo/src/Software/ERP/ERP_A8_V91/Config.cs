/*
 * Overrides the base lookup for a default account with one query on Ac_Items.
 */
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V91
{
    public class Config : Base.BaseConfig
    {
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Yields at most one nId, FullName row, or an empty table when nothing matches.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
