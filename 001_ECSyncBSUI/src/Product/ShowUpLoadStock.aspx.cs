/*
 * Shows a paged table of stock rows from Common.GetEcshopStock, filtered by stock code and stock
 * name. The search button redirects with stockCode and stockName, and the pager links carry both
 * values, so the filters persist across pages.
 */
using System;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.BsCode;

using Raldalin.Business.SyncDo.Interface;
using System.Data;

using Raldalin.Business.Sync.BsCode;
using Raldalin.Models.Model;

namespace ECSyncBS.UI.Product
{
    public partial class ShowUpLoadStock : Raldalin.Business.Sync.BsCode.PageBase
    {
        public string current_page = "1";
        /// <summary>
        /// This is the base URL for pager links, and sear_Click redirects to the same path.
        /// </summary>
        private string m_baseUrl = "~/UI/Product/ShowUpLoadStock.aspx";
        protected void Page_Load(object sender, EventArgs e)
        {
            // These query values are read before the postback check. A missing code or name
            // becomes "", so the query and pager links never receive null.
            current_page = Request.QueryString["Page"];
            if (string.IsNullOrEmpty(current_page) || current_page == "") current_page = "1";
            string stockcode = Request.QueryString["stockCode"] ?? "";
            string stockname = Request.QueryString["stockName"] ?? "";

            // On postback nothing is reloaded, and only sear_Click acts.
            if (IsPostBack) return;
            LoadSuccessOrders(current_page, stockcode, stockname);
        }

        protected void LoadSuccessOrders(string currentPage, string stockcode, string stockname)
        {
            IDataBase db = DatabaseContext.GetSoftDB();

            int pageCount, rowCount;
            int nPages = ConvertHelper.ToInt32(currentPage);

            // Returns one page of rows, with the total row and page counts given through the out
            // parameters.
            DataTable dt = Raldalin.Business.SyncDo.BsCode.Common.GetEcshopStock(db, stockcode, stockname, nPages, out rowCount, out pageCount);
            // With no rows, the repeater stays unbound and the pager unconfigured.
            if (dt == null || dt.Rows.Count == 0) return;

            BindPagesData(dt, stockcode, stockname, rowCount, pageCount, nPages);
        }

        private void BindPagesData(DataTable dt, string stockcode, string stockname, int rowCount, int pageCount, int pageCurrent)
        {
            if (dt == null || dt.Rows.Count == 0)
                return;

            // For example, code S01 with an empty name gives "&stockCode=S01&stockName=".
            this.autopage1.Params = "&stockCode=" + stockcode + "&stockName=" + stockname;
            this.autopage1.BaseURL = m_baseUrl;
            this.autopage1.RowCount = rowCount;
            this.autopage1.PageCount = pageCount;
            autopage1.CurrentPage = pageCurrent;
            Repeater1.DataSource = dt;
            Repeater1.DataBind();
        }

        protected void sear_Click(object sender, EventArgs e)
        {
            string stockcode = this.stockCode.Text.Trim();
            string stockname = this.stockName.Text.Trim();
            // No Page value is sent, so a new search always starts at page 1.
            Response.Redirect("~/UI/Product/ShowUpLoadStock.aspx?stockCode=" + stockcode + "&stockName=" + stockname, false);
        }
    }
}
