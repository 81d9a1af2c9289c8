/*
 * Looks up logistics companies and warehouses in the accounting database. Both methods fall back
 * to the soft database when db is null, bind their inputs as query parameters, and return null
 * when nothing matches. GetWarehouseInfo turns a comma-separated, optionally quoted code list into
 * one parameter per code before it queries Stock.
 */
using System.Linq;
using System.Data;
using System.Text;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.QPQX.Base
{
    /// <summary>
    /// 一般资料导出基类
    /// </summary>
    public class BaseTableImport : Raldalin.Business.SyncDo.Software.BaseTableImport
    {
        /// <summary>
        /// 通过名称获取物流信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="expressCompanyName"></param>
        /// <returns></returns>
        public override LogisticsCompanyInfo GetLogisticsCompanyInfoByInvoiceName(Infrastructure.Utilities.DataBase.IDataBase db, string expressCompanyName)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            db.AddInParam("expressCompanyName", expressCompanyName);
            string sql = @"select name from  t_sys_datadict where category=100319 and name=@expressCompanyName";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // A company is found only by an exact name match within dictionary category
                // 100319. The matched name fills both LogisticsCode and LogisticsCompanyName.
                DataRow dr = dt.Rows[0];
                LogisticsCompanyInfo li = new LogisticsCompanyInfo();
                li.LogisticsCode = dr["name"].ToString();
                li.LogisticsCompanyName = dr["name"].ToString();
                return li;
            }
        }

        /// <summary>
        /// 获取仓库信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="codes"></param>
        /// <returns></returns>
        public override DataTable GetWarehouseInfo(Infrastructure.Utilities.DataBase.IDataBase db, string codes)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            StringBuilder names = new StringBuilder();
            // Example: "'01', 'A''B',,02" gives the codes 01, A'B and 02, bound as
            // @code0,@code1,@code2. Blank entries are skipped, and a null list is treated as
            // empty.
            string[] parts = (codes ?? "").Split(',');
            int index = 0;
            foreach (string part in parts)
            {
                string code = part.Trim();
                if (code.Length == 0)
                {
                    continue;
                }
                // A code wrapped in single quotes is unwrapped and any doubled quotes inside
                // become one, so quoted and bare lists produce the same parameters.
                if (code.Length >= 2 && code.StartsWith("'") && code.EndsWith("'"))
                {
                    code = code.Substring(1, code.Length - 2).Replace("''", "'");
                }
                string name = "code" + index;
                db.AddInParam(name, code);
                if (names.Length > 0)
                {
                    names.Append(",");
                }
                names.Append("@" + name);
                index++;
            }
            // With no usable codes the method returns null without running a query.
            if (index == 0)
            {
                return null;
            }
            // Only the generated parameter names are placed in the SQL text, while the codes
            // themselves are passed as parameter values.
            string sql = string.Format(@"select typeid as StockID,name as StockName,usercode as Code from Stock where usercode in ({0})", names.ToString());
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return dt;
            }
        }
    }
}
