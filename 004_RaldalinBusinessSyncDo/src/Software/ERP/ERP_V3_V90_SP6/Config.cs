/*
 * Overrides the base config to pick a default Ac_Items entry for this ERP version through one SQL
 * query.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_V90_SP6
{
    public class Config:Base.BaseConfig
    {
        #region override
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // At most one nId/FullName row is returned, from items with Sysrow=1, IsBank=1 and
            // SonCount=0.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
        #endregion
    }
}
