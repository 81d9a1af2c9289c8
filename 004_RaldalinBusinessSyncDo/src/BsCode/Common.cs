/*
 * Reads a product's colour and size lists and serves paged, filtered lookups over several EcShop
 * tables through the shared IDataBase helper. GetColorSizeByPId reads the comma-separated id
 * columns of one ptype row, cleans them with ToIdList, and then queries the color and Size tables.
 * The paged methods set the helper's page size, table, columns and WHERE filters before one
 * GetResultToTable call. GetSumMoney builds its own parameterized SUM query. Every method fills
 * the db object it is given, so parameters and filters are set on it before the query call that
 * uses them.
 */
using System.Linq;
using System.Text;
using System.Data;

using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model.Products;

namespace Raldalin.Business.SyncDo.BsCode
{
    public class Common
    {
        //获取产品颜色信息和厚度信息
        public static ColorSize GetColorSizeByPId(IDataBase db,string ptypeId)
        {
            ColorSize cs = new ColorSize();
            db.AddInParam("ptypeId", ptypeId);
            System.Data.DataTable dt=db.GetDataTable("SELECT coloridlist,sizeidlist FROM ptype WHERE typeid=@ptypeId");
            if (dt.Rows.Count > 0)
            {
                string colorids = dt.Rows[0]["coloridlist"].ToString();
                string sizeids = dt.Rows[0]["sizeidlist"].ToString();
                if (!string.IsNullOrEmpty(colorids))
                {
                    // The id list is concatenated into the SQL instead of being bound as a
                    // parameter, so ToIdList first reduces it to integer tokens; for example "3,
                    // 5,x" becomes "3,5".
                    string sql = "select colorid,name,barcode from color where colorid in(" + ToIdList(colorids) + ")";
                    System.Data.DataTable dtColor = db.GetDataTable(sql);
                    for (int i = 0; i < dtColor.Rows.Count; i++)
                    {
                        Color c = new Color();
                        // int.Parse expects the id column to convert to a decimal integer string;
                        // any other text throws here.
                        c.Id = int.Parse(dtColor.Rows[i]["colorid"].ToString());
                        c.Name = dtColor.Rows[i]["name"].ToString();
                        c.BarCode = dtColor.Rows[i]["barcode"].ToString();
                        cs.Colors.Add(c);
                    }
                }
                if (!string.IsNullOrEmpty(sizeids))
                {
                    string sql = "select sizeid,name,barcode from Size where sizeid in(" + ToIdList(sizeids) + ")";
                    System.Data.DataTable dtSize = db.GetDataTable(sql);
                    for (int i = 0; i < dtSize.Rows.Count; i++)
                    {
                        Size s = new Size();
                        s.Id = int.Parse(dtSize.Rows[i]["sizeid"].ToString());
                        s.Name = dtSize.Rows[i]["name"].ToString();
                        s.BarCode = dtSize.Rows[i]["barcode"].ToString();
                        cs.Sizes.Add(s);
                    }
                }
                return cs;
            }
            else
            {
                return cs;
            }
        }

        /// <summary>
        /// 只保留逗号分隔列表中的整数编号
        /// </summary>
        private static string ToIdList(string ids)
        {
            // Splits on commas, trims each token and keeps only the tokens int.TryParse accepts,
            // in their original order; duplicates are kept, and an input with no numeric token
            // yields an empty string.
            return string.Join(",", ids.Split(',').Select(s => s.Trim()).Where(s => { int n; return int.TryParse(s, out n); }).ToArray());
        }

        /// <summary>
        /// 收款积分兑换记录
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public static DataTable GetPayChange(IDataBase db,string no, int current_page, out int rowCount, out int pageCount)
        {
            // Uses a fixed page size of 20 rows; current_page chooses the page, and
            // GetResultToTable reports the totals through rowCount and pageCount.
            db.PageSize = 20;
            db.AddSelect("EcShopPayChange a", "a.ID");
            db.ColumnNames = "a.*";
            // An empty no adds no filter, so all exchange records are paged; a non-empty no is
            // matched against ErpPayCode with LIKE.
            if (no != "")
            {
                db.AddWhereByTextBox("a.ErpPayCode", no, QueryOperator.Like);
            }
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            // An empty result comes back as null rather than as an empty table, so callers must
            // check for null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        public static DataTable GetEcshopStock(IDataBase db, string stockcode, string stockname, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.AddSelect("EcShopStock a", "a.KtypeID");
            db.ColumnNames = "a.*";
            // Each filter is added only when its text is non-empty; when both are given, a row
            // must match both LIKE conditions.
            if (stockcode != "")
            {
                db.AddWhereByTextBox("a.KUserCode", stockcode, QueryOperator.Like);
            }
            if (stockname != "")
            {
                db.AddWhereByTextBox("a.KFullName", stockname, QueryOperator.Like);
            }
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        public static DataTable GetEcshopStype(IDataBase db, string stypecode, string stypename, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            // Uses the same paging pattern as GetEcshopStock, keyed on typeID of EcShopStype with
            // code and name filters.
            db.AddSelect("EcShopStype a", "a.typeID");
            db.ColumnNames = "a.*";
            if (stypecode != "")
            {
                db.AddWhereByTextBox("a.UserCode", stypecode, QueryOperator.Like);
            }
            if (stypename != "")
            {
                db.AddWhereByTextBox("a.FullName", stypename, QueryOperator.Like);
            }
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 获取获取奖金同步日志
        /// </summary>
        /// <returns></returns>
        public static DataTable GetUserBalanceMoney(IDataBase db, string username, string comment, string isSuccess, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.AddSelect("EcShopUserBalanceMoney a", "a.ID");
            // The CASE expressions turn stored codes into display text: Type '1' shows ERP and any
            // other value shows the mall label, IsSuccess '1' shows the yes label, and an empty
            // FailureReasons shows the success text.
            db.ColumnNames = "a.UserName,a.Money,(case a.Type when '1' then'ERP' else '商城' end) as Comment,a.Description,(case a.IsSuccess when '1' then'是' else '否' end) as IsSuccess,(case a.FailureReasons when '' then'同步成功' else a.FailureReasons end) as FailureReasons,a.UpdateTime";
            // The username filter is passed on every time, while the other two filters treat the
            // value "2" as no filtering.
            db.AddWhereByTextBox("a.username", username, QueryOperator.Like);
            if (comment != "2")
            {
                db.AddWhere("a.type ", comment);
            }
            if (isSuccess != "2")
            {
                db.AddWhere("a.IsSuccess ", isSuccess);
            }
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            return dt;
        }

        /// <summary>
        /// 获取总计金额
        /// </summary>
        public static string GetSumMoney(IDataBase db, string username, string comment, string isSuccess)
        {
            StringBuilder strSql = new StringBuilder();
            // The fixed 1=1 lets each optional filter be appended with a leading "and".
            strSql.Append("select SUM(a.Money) from EcShopUserBalanceMoney a where 1=1 ");

            if (username != "")
            {
                // The value is wrapped in % for a contains match, so "li" is bound as "%li%".
                db.AddInParam("username", "%" + username + "%");
                strSql.Append(" and a.username like @username");
            }
            // Here an empty string skips the filter just as "2" does, whereas GetUserBalanceMoney
            // skips only on "2".
            if (comment != "2" && comment != "")
            {
                db.AddInParam("type", comment);
                strSql.Append(" and a.type=@type ");
            }
            if (isSuccess != "2" && isSuccess != "")
            {
                db.AddInParam("isSuccess", isSuccess);
                strSql.Append(" and a.IsSuccess=@isSuccess ");
            }
            string s = db.GetString(strSql.ToString());
            // An empty string result is returned as "0", so callers always receive numeric text.
            return s == "" ? "0" : s;
        }
    }
}
