/*
 * Lists, a page at a time, the rows from the order business object's no-return queries, optionally
 * filtered by order ID. Each request reads the Page and orderid query values. The first load reads
 * shop settings to choose between two queries, then passes the table and counts to the pager and
 * the repeater. The search button redirects with the typed ID, so filtering always happens on a
 * fresh GET.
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
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Models.Model;

namespace ECSyncBS.UI.Order
{
    public partial class OrderNoReturn : PageBase
    {
        public string current_page = "1";
        private string m_baseUrl = "~/UI/Order/OrderNoReturn.aspx";

        protected void Page_Load(object sender, EventArgs e)
        {
            current_page = Request.QueryString["Page"];

            if (string.IsNullOrEmpty(current_page) || current_page == "")
            {
                current_page = "1";
            }

            // A missing orderid becomes an empty string and is passed on as it is.
            string orderid = Request.QueryString["orderid"] == null ? "" : Request.QueryString["orderid"].ToString();

            if (this.IsPostBack) return;

            LoadSuccessOrders(current_page, orderid);
        }
        protected void LoadSuccessOrders(string currentPage, string orderid)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            int currentpage = ConvertHelper.ToInt32(currentPage);

            int pagecount = 0;
            int rowcount = 0;
            DataTable dt;
            
            ShopInfo shop_info = new RaldalinSqlDo().GetShopInfo(db, null);

            var orderBll = ECSyncFactory.GetOrder();

            // A softordertype of "1" selects GetOrderNoReturn; any other value uses
            // GetOutOrderNoReturn. Both report row and page counts through out parameters.
            if (shop_info.softordertype == "1")
            {
                dt = orderBll.GetOrderNoReturn(db, orderid, currentpage, out rowcount, out pagecount);
            }
            else
            {
                dt = orderBll.GetOutOrderNoReturn(db, orderid, currentpage, out rowcount, out pagecount);
            }

            // An empty table binds nothing, so the pager, with RowCount still 0, renders empty.
            if (dt == null || dt.Rows.Count == 0)
            {
            }
            else
            {
                BindPagesData(dt, orderid, rowcount, pagecount, currentpage);
            }
        }

        private void BindPagesData(DataTable dt, string orderid, int rowCount, int pageCount, int pageCurrent)
        {

            if (dt == null || dt.Rows.Count == 0)
            {
            }
            else
            {
                // orderid goes into Params so every page link keeps the filter.
                autopage1.Params = "&orderid=" + orderid;
                autopage1.BaseURL = m_baseUrl;
                autopage1.RowCount = rowCount;
                autopage1.PageCount = pageCount;
                // Assigned after PageCount because the pager clamps the current page against it.
                autopage1.CurrentPage = pageCurrent;

                Repeater1.DataSource = dt;
                Repeater1.DataBind();
            }
        }

        protected void sear_Click(object sender, EventArgs e)
        {
            string orderid = OrderID.Text.Trim();
            // No Page parameter, so the filtered list starts on page 1.
            Response.Redirect("~/UI/Order/OrderNoReturn.aspx?orderid=" + orderid, false);
        }
    }
}
