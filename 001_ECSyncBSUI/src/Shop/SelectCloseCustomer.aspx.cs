/*
 * Pages through the customers already chosen for the shop in EcShopSelectCustomer, twenty per
 * page, filtered by code and name from the query string, and lets the user remove selected ones. A
 * first GET loads and binds the list. A postback skips loading and lets the button handler act.
 * Search and delete both end by redirecting to this page with the filters and page number in the
 * query string, so the list is rebuilt by a fresh GET.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.Sync.BsCode;
namespace ECSyncBS.UI.Shop
{
    public partial class SelectCloseCustomer : PageBase
    {
        public string current_page = "1";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Query string keys are case-insensitive, so this reads the "page" value written
                // by SearchProduct. It is set before the postback check so the delete handler can
                // redirect back to the same page.
                current_page = Request.QueryString["Page"];
                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }
                if (IsPostBack)
                {
                    return;
                }
                //取记录数
                IDataBase db = DatabaseContext.GetSoftDB();

                // Query key "n" carries the name filter and "o" the code filter; LoadProducts
                // takes them in that order.
                LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], current_page);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                // Any failure while loading, such as a bad connection string, is logged, and the
                // response ends with a plain-text message instead of the page.
                log.Content.AppendNewLine(ex.Message);

                log.WriteLog();
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
            }
        }

        protected void LoadProducts(IDataBase db, string proames, string pronos, string current_page)
        {
            int RowCount;
            int PageCount;
            var row_page = ConvertHelper.ToInt32(current_page);
            List<UserInfo> rows = new List<UserInfo>();

            rows = GetSoftSynchronizCustomers(db, pronos, proames, row_page, out RowCount, out PageCount);

            kpno.Text = pronos;
            keyname.Text = proames;

            // With no rows the method returns before the pager and repeater are set, so nothing is
            // listed.
            if (rows == null || rows.Count == 0)
            {
                return;
            }

            // Page links repeat the filters so paging keeps the current search.
            autopage1.Params = "&o=" + pronos + "&n=" + proames;
            autopage1.BaseURL = "~/UI/Shop/SelectCloseCustomer.aspx";
            autopage1.RowCount = RowCount;
            autopage1.PageCount = PageCount;

            Repeater1.DataSource = rows;
            autopage1.CurrentPage = row_page;
            Repeater1.DataBind();
        }

        protected void sear_Click(object sender, EventArgs e)
        {
            SearchProduct();
        }

        protected void SearchProduct(string page = "1")
        {
            string pno = kpno.Text.Trim();
            string pname = keyname.Text.Trim();

            Response.Redirect("~/UI/Shop/SelectCloseCustomer.aspx?o=" + pno + "&n=" + pname + "&page=" + page, false);
        }

        //删除已提供给商城客户
        protected void btn_Delete_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            // selectid holds the checked cardIDs joined by commas; "-1" marks an empty selection.
            string Producstr = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(Producstr) && Producstr != "-1")
            {
                string[] str = Producstr.Split(',');
                string newstrs = "";
                for (int i = 0; i < str.Length; i++)
                {
                    if (!ValidationHelper.IsNullOrEmpty(str[i]) && str[i] != "-1")
                    {
                        // Each id is quoted, with embedded quotes doubled; for "12,-1,3" this
                        // builds "'12','3'," before StringHelper.LostStr is applied with ",".
                        newstrs += "'" + str[i].Replace("'", "''") + "',";
                    }
                }
                newstrs = StringHelper.LostStr(newstrs, ",");

                DeleteEcShopSelectCustomer(db, newstrs);
            }
            // Redirects back to the current page with the current filters, whether or not anything
            // was deleted.
            SearchProduct(current_page);

        }

        /// <summary>
        /// 获取软件库已经同步商城客户数据
        /// </summary>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            // Reads from EcShopSelectCustomer keyed by cardID.
            db.AddSelect("EcShopSelectCustomer", "cardID");
            StringHelper sb1 = new StringHelper();
            sb1.Append("cardID,UserCode,UserName");
            db.ColumnNames = sb1.ToString();
            db.AddWhereByTextBox("UserCode", no, QueryOperator.LikeAll);
            db.AddWhereByTextBox("UserName", name, QueryOperator.LikeAll);           
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> cts = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                var user = new UserInfo();
                user.UserID = dt.Rows[i]["cardID"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                // Contains compares with UserInfo's equality, so a row is skipped only when an
                // earlier row counts as equal under it.
                if (!cts.Contains(user))
                {
                    cts.Add(user);
                }
            }

            return cts;
        }

        /// <summary>
        /// 删除shop数据库中已经添加客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="newstrs"></param>
        /// <returns></returns>
        private bool DeleteEcShopSelectCustomer(IDataBase db, string newstrs)
        {
            // Removes the ids from both the chosen list and EcShopCustomer in one batch.
            string cSql = @"delete EcShopSelectCustomer where cardid in ({0});
                         delete EcShopCustomer where cardid in ({0});";
            return db.ExecSQL(string.Format(cSql, newstrs));
        }
    }
}
