/*
 * Lists member balance entries page by page, filtered by the username, comment and isSuccess query
 * values. It also shows a total from GetSumMoney for the same filters. Page_Load resolves the page
 * and filters, LoadSuccessOrders fetches the total and one page of rows, and BindPagesData writes
 * the filters and total back to the controls and binds the pager and Repeater1. The search button
 * redirects back with the chosen filters.
 */
using System;
using System.Data;
using System.Web;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Web.UI;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Business.SyncDo;

namespace ECSyncBS.UI.User
{
    /// <summary>
    /// 会员余额列表
    /// </summary>
    public partial class UserBalanceMoney : System.Web.UI.Page
    {
        #region event
        public string current_page = "1";
        private string m_baseUrl = "~/UI/User/UserBalanceMoney.aspx";
        protected void Page_Load(object sender,EventArgs e)
        {
            current_page = Request.QueryString["Page"];
            // Missing filter values become empty strings. They are read before the postback check.
            string username = Request.QueryString["username"]??"";
            string comment = Request.QueryString["comment"] ?? "";
            string isSuccess = Request.QueryString["isSuccess"] ?? "";
            if (string.IsNullOrEmpty(current_page) || current_page == "")
            {
                current_page = "1";
            }
            if (IsPostBack) return;
            LoadSuccessOrders(current_page,username,comment,isSuccess);
        }

        protected void LoadSuccessOrders(string currentPage,string username,string comment,string isSuccess)
        {
            IDataBase database = DatabaseContext.GetSoftDB();

            int page_counts;
            int row_counts;
            int current_pages = ConvertHelper.ToInt32(currentPage);

            // The total depends only on the filters, not on the page number, so every page shows
            // the same sum.
            string sumMoney = Raldalin.Business.SyncDo.BsCode.Common.GetSumMoney(database, username, comment, isSuccess);
            DataTable dt = Raldalin.Business.SyncDo.BsCode.Common.GetUserBalanceMoney(database, username, comment, isSuccess, current_pages, out row_counts, out page_counts);

            // Even with no rows, the filters and total are written back so the form keeps the
            // search. Setting Text on the drop-down lists selects the item with that value.
            if (null == dt || dt.Rows.Count == 0)
            {
                userName.Text = username;
                Comment.Text = comment;
                IsSuccess.Text = isSuccess;
                SumMoney.Text = sumMoney;
                return;
            }

            //行数 ， 页数
            BindPagesData(dt, username, comment,isSuccess,sumMoney, row_counts, page_counts, current_pages);
        }

        private void BindPagesData(DataTable dt, string username,string comment,string isSuccess,string sumMoney, int rowCount, int pageCount, int pageCurrent)
        {
            if (null == dt || dt.Rows.Count == 0)
            {
                return;
            }
            // The same write-back as the empty case, followed by pager and repeater binding.
            userName.Text = username;
            Comment.Text = comment;
            IsSuccess.Text = isSuccess;
            SumMoney.Text = sumMoney;
            // Keeps all three filters in the pager links, for example
            // "&username=x&comment=1&isSuccess=0".
            autopage1.Params = "&username=" + username + "&comment=" + comment + "&isSuccess=" + isSuccess;          
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
        }

        /// <summary>
        /// 搜索
        /// </summary>
        protected void btn_Click(object sender, EventArgs e)
        {
             // The two drop-downs send their selected values. The redirect has no Page value, so
             // results start at page 1.
             string username = userName.Text.Trim();
            string comment = Comment.SelectedValue;
            string isSuccess = IsSuccess.SelectedValue;
            Response.Redirect("~/UI/User/UserBalanceMoney.aspx?username=" + username + "&comment=" + comment + "&isSuccess=" + isSuccess,false);

        }
        #endregion



    }
}
