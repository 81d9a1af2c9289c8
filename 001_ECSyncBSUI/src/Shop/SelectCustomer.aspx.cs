/*
 * Lets the user pick customers from the btype table to provide to the shop, within a licensed user
 * count read from the remote shop service. Page_Load binds a paged list, twenty per page, of
 * non-deleted client rows not yet in EcShopSelectCustomer, filtered by code and name from the
 * query string. The btn_Delete_Click handler inserts the checked customers into
 * EcShopSelectCustomer and redirects back, so the added customers drop out of the list. The list
 * load and the insert both run the same licence check first; if it fails they stop after
 * registering an error hint.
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
using Raldalin.Models.Model.Software;
namespace ECSyncBS.UI.Shop
{
    public partial class SelectCustomer : PageBase
    {
        public string current_page = "1";
        /// <summary>
        /// Remaining seats, computed as the licensed limit minus existing users; it stays 0 when
        /// the service call or the key check fails.
        /// </summary>
        public int CountUser = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                // Set before the postback check so the add handler can redirect back to the same
                // page. Query keys are case-insensitive, so the "page" key written by
                // SearchProduct is read here.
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
                // Query key "n" is the name filter and "o" the code filter.
                LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], current_page);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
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
            //检查可使用的用户数 20150616
            int count = 0;
            int AlreadyAddUser = int.Parse(db.GetString("select count(1) from EcShopSelectCustomer"));
            var t = new RaldalinSqlDo().GetShopInfo(db);
            // Asks the remote shop service for the licence data; only Status 1 counts as a usable
            // answer.
            var user = new EcsServices(t).GetUserCount();
            if (user.Status == 1)
            {
                // dealerLimit decrypts to text of the form "appkey|limit". The first part must
                // match this shop's AppKey and the second part is the limit. For a limit of 50 and
                // existingUser 42, count is 8.
                string dl = Raldalin.DESEncrypt.DESEncrypt.Decrypt(user.dealerLimit, "DESKEY00");
                if (dl.Split('|')[0] == t.AppKey)
                {
                    int dealerLimits = int.Parse(dl.Split('|')[1]);

                    int existingUsers = user.existingUser;
                    count = dealerLimits - existingUsers;
                    CountUser = count;
                }
                else
                {
                    ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'调用用户数接口出错,appkey不匹配！'});});</script>");
                    return;
                }
            }
            else
            {
                // On a failed service call the method returns before binding, so the list stays
                // empty even when matching rows exist.
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'调用用户数接口出错！'});});</script>");
                return;
            }

            // Returns before the pager and repeater are set when no customer matches.
            if (rows == null || rows.Count == 0)
            {
                return;
            }

            // Page links repeat the filters so paging keeps the search.
            autopage1.Params = "&o=" + pronos + "&n=" + proames;
            autopage1.BaseURL = "~/UI/Shop/SelectCustomer.aspx";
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

            Response.Redirect("~/UI/Shop/SelectCustomer.aspx?o=" + pno + "&n=" + pname + "&page=" + page, false);
        }

        /// <summary>
        /// 添加客户查询显示界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_Delete_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            // Comma-joined typeids of the checked rows; "-1" marks an empty selection.
            string Producstr = Request.Form["selectid"];
            //检查可使用的用户数 20150616

            int count = 0;
            int AlreadyAddUser = int.Parse(db.GetString("select count(1) from EcShopSelectCustomer"));
            var t = new RaldalinSqlDo().GetShopInfo(db);
            // Runs the same licence check as LoadProducts, so the seat count is read fresh for
            // this request.
            var user = new EcsServices(t).GetUserCount();
            if (user.Status == 1)
            {
                string dl = Raldalin.DESEncrypt.DESEncrypt.Decrypt(user.dealerLimit, "DESKEY00");
                if (dl.Split('|')[0] == t.AppKey)
                {
                    int dealerLimits = int.Parse(dl.Split('|')[1]);

                    int existingUsers = user.existingUser;
                    count = dealerLimits - existingUsers;
                    CountUser = count;
                }
                else
                {
                    ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'调用用户数接口出错,appkey不匹配！'});});</script>");
                    return;
                }
            }
            else
            {
                ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'调用用户数接口出错！'});});</script>");
                return;
            }
            if (!ValidationHelper.IsNullOrEmpty(Producstr) && Producstr != "-1")
            {
                string[] str = Producstr.Split(',');


                // The comparison is strict and uses the raw split length, with empty and "-1"
                // entries included. With count 8, checking 7 customers passes, but checking 8
                // shows the full message.
                if (count > str.Length)
                {
                    string newstrs = "";
                    for (int i = 0; i < str.Length; i++)
                    {
                        if (!ValidationHelper.IsNullOrEmpty(str[i]) && str[i] != "-1")
                        {
                            // Quotes each id with embedded quotes doubled; for example "5,9" gives
                            // "'5','9'," before LostStr is applied with ",".
                            newstrs += "'" + str[i].Replace("'", "''") + "',";
                        }
                    }
                    newstrs = StringHelper.LostStr(newstrs, ",");

                    InsertSelectCustomer(db, newstrs);
                }
                else
                {
                    // Returns without redirecting, so the error hint shows on this postback.
                    ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'可使用的用户数已满！'});});</script>");
                    return;
                }
            }
            // Redirects to the current page with the current search, even when nothing was
            // selected.
            SearchProduct(current_page);

        }



        /// <summary>
        /// 查询客户数据
        /// </summary>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb = new StringHelper();
            sb.Append("btype");
            db.AddSelect(sb.ToString(), "typeid");
            // Only rows with deleted 0, soncount 0 and isclient 1 are listed.
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            db.AddWhere("isclient", "1");//判断为客户
            // Excludes customers already chosen, so they no longer appear here after an insert.
            db.AddFilter("typeid not in (select cardID from EcShopSelectCustomer)");
            // Highest typeid first.
            db.SortColumnNames = "typeid desc";
            StringHelper sb1 = new StringHelper();
            sb1.Append("typeid,usercode as UserCode,fullname as UserName");
            db.ColumnNames = sb1.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.LikeAll);
            db.AddWhereByTextBox("fullname", name, QueryOperator.LikeAll);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> cts = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                var user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                if (!cts.Contains(user))
                {
                    cts.Add(user);
                }
            }

            return cts;
        }
        /// <summary>
        /// 将数据插入数据库
        /// </summary>
        /// <param name="newstrs"></param>
        /// <returns></returns>
        private bool InsertSelectCustomer(IDataBase db, string newstrs)
        {
            // For each chosen typeid, copies the id, code and full name from btype into
            // EcShopSelectCustomer.
            string cSql = @"insert into EcShopSelectCustomer (CardID, UserCode, UserName) 
                           select typeid,usercode,fullname from btype b where b.typeid in ({0}) ";

            return db.ExecSQL(string.Format(cSql, newstrs));
        }

    }
}
