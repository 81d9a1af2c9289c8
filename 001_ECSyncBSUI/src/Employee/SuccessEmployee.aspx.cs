/*
 * Lists employees already synchronized, a page at a time, filtered by the o and n query values.
 * Page_Load reads the page number on every request but queries only on first load. It goes through
 * the config business object, then binds the rows to the repeater and the counts to the pager
 * control. Searching redirects with the typed filters, and any loading failure is logged and
 * replaced by a connection-string notice.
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
using System.Collections.Generic;
using Raldalin.Models.Model;

namespace ECSyncBS.UI.Employee
{
    public partial class SuccessEmployee : System.Web.UI.Page
    {
        public string current_page = "1";
        public string currentTitle = string.Empty;
        private string m_baseUrl = "~/UI/Employee/SuccessEmployee.aspx";
        /// <summary>
        /// Created when the page object is built, before Page_Load, so its own failures fall
        /// outside the try below.
        /// </summary>
        private IDataBase m_db = DatabaseContext.GetSoftDB();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                current_page = Request.QueryString["Page"];

                // An absent Page value defaults to "1".
                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }

                // Postbacks skip the query; the search click handles them by redirecting.
                if (this.IsPostBack) return;

                LoadSuccessedEmployee(current_page, Request.QueryString["o"], Request.QueryString["n"]);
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
        private void LoadSuccessedEmployee(string currentPage, string o, string n)
        {

            // Converts the current_page field, which holds the same text as the currentPage
            // argument when called from Page_Load.
            int currentpage = ConvertHelper.ToInt32(current_page);

            int rowct, pgct;
            var bll = ECSyncFactory.GetConfig();
            List<EmployeeInfo> userEmployeeList = bll.GetSoftSynchronizedEmployees(m_db, o, n, currentpage, out pgct, out rowct);

            BindPagesData(userEmployeeList, o, n, pgct, rowct, currentpage);
        }

        private void BindPagesData(List<EmployeeInfo> userEmployeeList, string o, string n, int rowCount, int pageCount, int pageCurrent)
        {
            // With no rows nothing is bound, and the pager, whose RowCount is still 0, renders
            // empty.
            if (userEmployeeList == null || userEmployeeList.Count == 0)
            {
            }
            else
            {
                // Carrying o and n into Params keeps the filters on every page link.
                autopage1.Params = "&o=" + o + "&n=" + n;
                autopage1.BaseURL = m_baseUrl;
                autopage1.RowCount = rowCount;
                autopage1.PageCount = pageCount;
                // Must follow PageCount, since the pager's setter clamps against it.
                autopage1.CurrentPage = pageCurrent;

                Repeater1.DataSource = userEmployeeList;
                Repeater1.DataBind();
            }
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string no = kpno.Text.Trim();
            string name = keyname.Text.Trim();
            // Without a Page parameter, the filtered list opens on page 1.
            Response.Redirect("~/UI/Employee/SuccessEmployee.aspx?o=" + no + "&n=" + name, false);
        }
    }
}
