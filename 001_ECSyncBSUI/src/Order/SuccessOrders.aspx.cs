/*
 * Lists downloaded orders from IOrder.GetDownloadOrders, paged and optionally filtered by the o
 * query parameter. Page_Load reads the page number from the Page query value. LoadSuccessOrders
 * fetches that page, and BindPagesData hands the paging figures to the pager and the rows to the
 * repeater. Searching redirects back here with the new filter, so a new search starts at page 1.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using ECSyncBS.UI.Common;
using Raldalin.Business.SyncDo.Interface;

namespace ECSyncBS.UI.Order
{
    public class SuccessOrders : PageBase
    {
        protected TextBox kpno;
        protected Button search;
        protected Repeater Repeater1;
        protected pager autopage1;

        public string current_page = "1";
        /// <summary>
        /// Base URL given to the pager; the search redirect writes the same path out in full.
        /// </summary>
        private string m_baseUrl = "~/UI/Order/SuccessOrders.aspx";
        protected void Page_Load(object sender, EventArgs e)
        {
            current_page = Request.QueryString["Page"];
            // A missing Page parameter means page 1.
            if (string.IsNullOrEmpty(current_page) || current_page == "")
            {
                current_page = "1";
            }

            if (IsPostBack)
            {
                return;
            }

            // An absent o is passed on as null, and Params then becomes just "&o=".
            LoadSuccessOrders(current_page, Request.QueryString["o"]);
        }
        protected void LoadSuccessOrders(string currentPage, string no)
        {
            IDataBase db = DatabaseContext.GetSoftDB();

            IOrder Order = ECSyncFactory.GetOrder();
            int pageSize;
            int rowCount;
            int pageIndex=ConvertHelper.ToInt32(currentPage);
            DataTable dt = Order.GetDownloadOrders(db, no, pageIndex, out rowCount, out pageSize);
            // Empty results stop here, leaving the pager and repeater unbound.
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }

            BindPagesData(dt, no, rowCount, pageSize, pageIndex);
        }
        private void BindPagesData(DataTable dt, string o, int rowCount, int pageCount, int pageCurrent)
        {
            if (dt == null || dt.Rows.Count == 0)
            {
                return;
            }
            autopage1.Params = "&o=" + o;
            autopage1.BaseURL = m_baseUrl;
            autopage1.RowCount = rowCount;
            // Receives the value the data call returned through its pageSize output.
            autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string no = kpno.Text.Trim();

            // Passing false keeps the current request running after the redirect is issued.
            Response.Redirect("~/UI/Order/SuccessOrders.aspx?o=" + no, false);
        }
    }
}
