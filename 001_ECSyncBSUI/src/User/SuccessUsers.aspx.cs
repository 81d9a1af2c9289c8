/*
 * Shows a paged list of members, suppliers or customers that are already synchronized, chosen by
 * the type query value and filtered by the n and o values. It also shows userCount from the stored
 * ShopInfo. Page_Load sets the title and pager base URL, LoadSuccessed reads the shop info and
 * asks the IConfig from ECSyncFactory for one page with counts, and BindPagesData passes these to
 * the pager and Repeater1. The search button redirects back with new filters.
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
    public partial class SuccessUsers : System.Web.UI.Page
    {
        #region event
        public string current_page = "1";
        private string m_baseUrl = "~/UI/User/SuccessUsers.aspx";
        public string currentTitle = string.Empty;
        /// <summary>
        /// Filled from ShopInfo.userCount in LoadSuccessed. It stays 0 on postbacks, or when an
        /// exception occurs before that line.
        /// </summary>
        public int userCount = 0;
        protected void Page_Load(object sender,EventArgs e)
        {
            try
            {
                current_page = Request.QueryString["Page"];
                // The n value goes into keyno and the o value into keyname. Both are read before
                // the postback check.
                string keyno = Request.QueryString["n"];
                string keyname = Request.QueryString["o"];
                if (string.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }
                if (IsPostBack) return;
                string userType = Request.QueryString["type"];
                // Any type other than "supplys" or "customers", including none, lists members and
                // keeps the bare base URL.
                if (!string.IsNullOrEmpty(userType)
                    && userType == "supplys")
                {
                    currentTitle = "供应商";
                    m_baseUrl+="?type=supplys";
                    LoadSuccessed(current_page, "supplys", keyno, keyname);
                }
                else if (!string.IsNullOrEmpty(userType)
                    && userType == "customers")
                {
                    currentTitle = "客户";
                    m_baseUrl += "?type=customers";
                    LoadSuccessed(current_page, "customers", keyno, keyname);
                }
                else
                {
                    currentTitle = "会员";
                    LoadSuccessed(current_page, "", keyno, keyname);
                }
            }
            catch (Exception ex)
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
        private void LoadSuccessed(string current_page,string userType,string n,string o)
        {
            IDataBase database= DatabaseContext.GetSoftDB();
            // The shop info is read before the list query, so a failure here skips the list
            // entirely.
            ShopInfo shopInfo = new RaldalinSqlDo().GetShopInfo(database, null);
            userCount = shopInfo.userCount;

            int page_counts;
            int row_counts;
            // Inside this method, current_page is the parameter and hides the field of the same
            // name.
            int current_pages = ConvertHelper.ToInt32(current_page);
            IConfig configapi = ECSyncFactory.GetConfig();
            //获取已经同步会员、供应商、客户信息
            List<UserInfo> userInfoList = null;
            if (userType == "supplys")
            {
                // o goes before n in each query, matching the order used by FailUsers.
                userInfoList = configapi.GetSoftSynchronizedWareSupplys(database, o, n, current_pages, out row_counts, out page_counts);
            }
            else if (userType == "customers")
            {
                userInfoList = configapi.GetSoftSynchronizedCustomers(database, o, n, current_pages, out row_counts, out page_counts);
            }
            else
            {
                userInfoList = configapi.GetSoftSynchronizedUser(database, o, n, current_pages, out row_counts, out page_counts);
            }
            //行数 ， 页数
            BindPagesData(userInfoList, row_counts, page_counts, current_pages, n, o);        
        }       
        private void BindPagesData(List<UserInfo> userInfoList, int rowCount, int pageCount, int pageCurrent,string n,string o)
        {
            // An empty or null list leaves the pager and repeater unbound.
            if (null == userInfoList || userInfoList.Count == 0)
            {
                return;
            }
            // For example, o = "A1" and n = "x" give pager links ending "&o=A1&n=x".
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
            // kpno is sent as o and keyname as n. Page_Load swaps them back into keyno and
            // keyname, so kpno text reaches the query first. There is no Page value, so results
            // start at page 1.
            Response.Redirect("~/UI/User/SuccessUsers.aspx?type=" + userType + "&o=" + keyno + "&n=" + keyName,false);
        }

    }
}
