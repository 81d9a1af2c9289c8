/*
 * Shows a paged list of members, suppliers or customers that are not yet synchronized, chosen by
 * the type query value and filtered by the n and o values. Page_Load sets the title and the pager
 * base URL. LoadFailed asks the IConfig from ECSyncFactory for one page plus row and page counts,
 * and BindPagesData passes these to the pager and Repeater1. The search button rebuilds the query
 * string and redirects back here.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Infrastructure.Utilities.DataBase;
using ECSyncBS;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using ECSyncBS.UI.Common;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Business.Sync.BsCode;
namespace ECSyncBS.UI.User
{
    public partial class FailUsers : System.Web.UI.Page
    {
        #region event
        /// <summary>
        /// Read from the Page query value on every request, including postbacks; a missing or empty
        /// value becomes "1".
        /// </summary>
        public string current_page = "1";
        public string currentTitle = string.Empty;
        /// <summary>
        /// The type is appended for suppliers and customers so pager links keep the kind. The
        /// member list keeps the bare URL.
        /// </summary>
        private string m_baseUrl = "~/UI/User/FailUsers.aspx";
        protected void Page_Load(object sender,EventArgs e)
        {
            try
            {
                current_page = Request.QueryString["Page"];
                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }
                if (IsPostBack) return;
                string userType = Request.QueryString["type"];
                string keyno = Request.QueryString["n"];
                string keyname = Request.QueryString["o"];
                // Any type other than "supplys" or "customers", including none, lists members.
                if (!string.IsNullOrEmpty(userType)
                    && userType == "supplys")
                {
                    currentTitle = "供应商";
                    m_baseUrl += "?type=supplys";
                    LoadFailed(current_page, "supplys", keyno, keyname);
                }
                else if (!string.IsNullOrEmpty(userType)
                    && userType == "customers")
                {
                    currentTitle = "客户";
                    m_baseUrl += "?type=customers";
                    LoadFailed(current_page, "customers", keyno, keyname);

                }
                else
                {
                    currentTitle = "会员";
                    LoadFailed(current_page, "", keyno, keyname);
                }
                
            }
            catch(Exception ex)
            {
                // Any load error is logged, a message asking to check the database connection
                // string or version is written, and the response ends.
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
            }

        }
        private void LoadFailed(string currentPage, string userType,string n,string o)
        {
            IDataBase database= DatabaseContext.GetSoftDB();

            int page_counts;
            int row_counts;
            // This uses the current_page field, not the currentPage parameter; Page_Load passes
            // the same value to both.
            int current_pages = ConvertHelper.ToInt32(current_page);
            IConfig configapi = ECSyncFactory.GetConfig();
            //获取未同步会员、供应商、客户信息
            List<UserInfo> userInfoList = null;
            if (userType == "supplys")
            {
                // Note the argument order: o goes before n in each of the three queries.
                userInfoList = configapi.GetSoftUnSynchronizedWareSupplys(database, o, n, current_pages, out row_counts, out page_counts);
            }
            else if (userType == "customers")
            {
                userInfoList = configapi.GetSoftUnSynchronizedCustomers(database, o, n, current_pages, out row_counts, out page_counts);
            }
            else
            {
                userInfoList = configapi.GetSoftUnSynchronizedUser(database, o, n, current_pages, out row_counts, out page_counts);
            }
            //行数 ， 页数
            BindPagesData(userInfoList, row_counts, page_counts, current_pages, n, o);
        }
        private void BindPagesData(List<UserInfo> userInfoList, int rowCount, int pageCount, int pageCurrent,string n,string o)
        {
            // An empty or null list leaves both the pager and the repeater unbound.
            if (null == userInfoList || userInfoList.Count == 0)
            {
                return;
            }
            // Filters are carried into the pager links. For example, o = "A1" and n = "x" give
            // "&o=A1&n=x".
            autopage1.Params = "&o=" + o + "&n=" + n;
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;            
            Repeater1.DataSource = userInfoList;
            Repeater1.DataBind();
        }        
        #endregion
        protected void sear_Click(object sender, EventArgs e)
        {
            string userType = Request.QueryString["type"];
            string keyno = kpno.Text.Trim();
            string keyName = keyname.Text.Trim();
            // The kpno text travels as o and the keyname text as n. Page_Load reads n into keyno
            // and o into keyname, and LoadFailed then passes o first. So kpno "1001" with keyname
            // "x" reaches the query as ("1001", "x"). A missing type becomes an empty value, which
            // lists members.
            Response.Redirect("~/UI/User/FailUsers.aspx?type=" + userType+"&o="+keyno+"&n="+keyName, false);
        }

    }
}
