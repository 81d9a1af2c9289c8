/*
 * Lists employees not yet synchronized, a page at a time, filtered by the o and n query values.
 * Each request reads the page number from the query. The first load fetches one page through the
 * config business object and passes the rows and counts to the pager control and the repeater. The
 * search button only redirects with new filters, so every listing comes from a fresh GET. A
 * failure while loading is logged and replaces the page with a connection-string notice.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Models.Model;
using System.Collections.Generic;

namespace ECSyncBS.UI.Employee
{
    public partial class FailEmployee : System.Web.UI.Page
    {
        public string current_page = "1";
        public string currentTitle = string.Empty;
        private string m_baseUrl = "~/UI/Employee/FailEmployee.aspx";

        /// <summary>
        /// Opened in a field initializer, so it runs when the page object is built, before
        /// Page_Load and outside its try.
        /// </summary>
        private IDataBase m_db = DatabaseContext.GetSoftDB();

        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                current_page = Request.QueryString["Page"];
                // A missing Page parameter means page 1.
                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }

                if (this.IsPostBack) return;
                LoadFailed(current_page, "", Request.QueryString["n"], Request.QueryString["o"]);
            }
            catch (Exception exp)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(exp.Message);
                log.WriteLog(LogType.Info);
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
                return;
            }
        }

        private void LoadFailed(string currentPage, string userType, string empname, string empid)
        {
            // Reads the current_page field rather than the currentPage argument; from Page_Load
            // both hold the same text.
            int currentpage = ConvertHelper.ToInt32(current_page);
            int rowct, pgct;
            var config_bll = ECSyncFactory.GetConfig();
            List<EmployeeInfo> userEmployeeList = config_bll.GetSoftUnSynchronizedEmployees(m_db, empid, empname, currentpage, out pgct, out rowct);

            BindPagesData(userEmployeeList, empname, empid, pgct, rowct, currentpage);
        }

        private void BindPagesData(List<EmployeeInfo> userEmployeeList, string empname, string empid, int rowCount, int pageCount, int pageCurrent)
        {
            // An empty result leaves the pager's RowCount at 0, so it renders nothing, and the
            // repeater stays unbound.
            if (userEmployeeList == null || userEmployeeList.Count == 0)
            {
            }
            else
            {

                // The filters go into Params so every pager link repeats them.
                autopage1.Params = "&o=" + empid + "&n=" + empname;
                autopage1.BaseURL = m_baseUrl;
                autopage1.RowCount = rowCount;
                autopage1.PageCount = pageCount;
                // Set after PageCount because the pager clamps the current page against the page
                // count.
                autopage1.CurrentPage = pageCurrent;

                Repeater1.DataSource = userEmployeeList;
                Repeater1.DataBind();
            }
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string no = kpno.Text.Trim();
            string name = keyname.Text.Trim();
            // The URL has no Page parameter, so a new search starts on page 1.
            Response.Redirect("~/UI/Employee/FailEmployee.aspx?o=" + no + "&n=" + name, false);
        }
    }
}
