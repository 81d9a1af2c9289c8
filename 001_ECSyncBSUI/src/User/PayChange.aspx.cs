/*
 * Shows a paged list returned by Common.GetPayChange, filtered by the o query value. Page_Load
 * resolves the page number, LoadSuccessOrders fetches one page with its row and page counts, and
 * BindPagesData passes these to the pager and Repeater1.
 */
using System;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using ECSyncBS;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using ECSyncBS.UI.Common;
using Raldalin.Business.SyncDo;
using Raldalin.Business.Sync.BsCode;
namespace ECSyncBS.UI.User
{
    public partial class PayChange : System.Web.UI.Page
    {
        #region event
        public string current_page = "1";
        private string m_baseUrl = "~/UI/User/PayChange.aspx";
        protected void Page_Load(object sender,EventArgs e)
        {
            current_page = Request.QueryString["Page"];
            // A missing or empty Page value defaults to "1". This is read before the postback
            // check.
            if (string.IsNullOrEmpty(current_page) || current_page == "")
            {
                current_page = "1";
            }
            if (IsPostBack) return;
            LoadSuccessOrders(current_page, Request.QueryString["o"]);
        }
        protected void LoadSuccessOrders(string currentPage, string no)
        {
            IDataBase database= DatabaseContext.GetSoftDB();

            int page_counts;
            int row_counts;
            int current_pages = ConvertHelper.ToInt32(currentPage);
            // Returns one page of rows and sets the total row and page counts through the out
            // parameters.
            DataTable dt = Raldalin.Business.SyncDo.BsCode.Common.GetPayChange(database, no, current_pages, out row_counts, out page_counts);
            // With no rows, neither the pager nor the repeater is bound. BindPagesData repeats the
            // same check on its own.
            if (null == dt || dt.Rows.Count == 0)
            {
                return;
            }

            //行数 ， 页数
            BindPagesData(dt, no, row_counts, page_counts, current_pages);
        }
        private void BindPagesData(DataTable dt, string no , int rowCount, int pageCount, int pageCurrent)
        {
            if (null == dt || dt.Rows.Count == 0)
            {
                return;
            }
            // Keeps the o filter in the pager links so other pages show the same filtered set.
            autopage1.Params = "&o=" + no;
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
        }
        #endregion
    }
}
