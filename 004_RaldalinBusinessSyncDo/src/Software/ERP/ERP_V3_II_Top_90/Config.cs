/*
 * Overrides the base default account-type lookup for this ERP variant, reading one row through the
 * given database.
 */
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90
{
    /// <summary>
    /// 易飞_ERP
    /// V3_II 不限
    /// </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 默认的Ac_Date
        /// cAtype表示账簿代码
        /// </summary>
        /// <returns></returns>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Returns at most one row, or an empty table when no item meets all three filters.
            return db.GetDataTable("select top 1 nId,FullName from Ac_Items where Sysrow=1 and IsBank=1 and SonCount=0");
        }
    }
}
