/*
 * Shows a paged list from Common.GetEcshopStype, filtered by the stypeCode and stypeName query
 * values. Page_Load resolves the page and filters, LoadSuccessOrders fetches one page with its
 * counts, and BindPagesData passes these to the pager and Repeater1. The search button redirects
 * back here with the trimmed text from the two boxes.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using ECSyncBS;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.Sync.BsCode;

namespace ECSyncBS.UI.User
{
    public partial class StypePage : PageBase
    {
        #region event
        public string current_page = "1";
        private string m_baseUrl = "~/UI/User/StypePage.aspx";
        protected void Page_Load(object sender, EventArgs e)
        {
            current_page = Request.QueryString["Page"];
            if (string.IsNullOrEmpty(current_page) || current_page == "")
            {
                current_page = "1";
            }
            // Missing filter values become empty strings before they reach the query and the pager
            // parameters.
            string stypecode = Request.QueryString["stypeCode"] ?? "";
            string stypename = Request.QueryString["stypeName"] ?? "";
          
            if (IsPostBack) return;
            LoadSuccessOrders(current_page, stypecode, stypename);
        }
        protected void LoadSuccessOrders(string currentPage, string stypecode,string stypename)
        {
            IDataBase database= DatabaseContext.GetSoftDB();
            int page_counts;
            int row_counts;
            int current_pages = ConvertHelper.ToInt32(currentPage);
            // Returns one page of rows and sets the total row and page counts through the out
            // parameters.
            DataTable dt = Raldalin.Business.SyncDo.BsCode.Common.GetEcshopStype(database, stypecode, stypename,current_pages, out row_counts, out page_counts);
            // An empty or null table leaves the pager and repeater unbound.
            if (null == dt || dt.Rows.Count == 0)
            {
                return;
            }

            //行数 ， 页数
            BindPagesData(dt, stypecode, stypename, row_counts, page_counts, current_pages);
        }
        private void BindPagesData(DataTable dt, string stypecode,string stypename, int rowCount, int pageCount, int pageCurrent)
        {
            if (null == dt || dt.Rows.Count == 0)
            {
                return;
            }
            // Carries both filters into the pager links. For example, code "01" with name "x"
            // gives "&stypeCode=01&stypeName=x".
            autopage1.Params = "&stypeCode=" + stypecode + "&stypeName="+stypename ;
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;            
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string stypecode = stypeCode.Text.Trim();
            string stypename = stypeName.Text.Trim();
            // The new URL has no Page value, so a search always starts again at page 1.
            Response.Redirect("~/UI/User/StypePage.aspx?stypeCode=" + stypecode + "&stypeName=" + stypename, false);
        }

        #endregion
    }
}
