/*
 * Lists the orders returned by GetNoSucOrders, paged and optionally filtered by an order-number
 * text taken from the o query parameter. A GET loads the page named by the Page query value and
 * binds the rows and paging figures. The search button redirects back here with the new filter,
 * which begins a fresh GET without a Page value, so it starts again at page 1.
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
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.Interface;
using ECSyncBS.UI.Common;

namespace ECSyncBS.UI.Order
{
    public class FailOrders : PageBase
    {
        protected TextBox kpno;
        protected Button search;
        protected Repeater Repeater1;
        protected pager autopage1;

        public string current_page = "1";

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
            // An absent o becomes an empty filter.
            LoadFailOrders(current_page,Request.QueryString["o"]??"");
        }

        protected void LoadFailOrders(string current_page,string no)
        {
          
            int rowCount;
            int pageSize;
            int pageCurrent = ConvertHelper.ToInt32(current_page);
            DataTable orderTable = new RaldalinSqlDo().GetNoSucOrders(no, pageCurrent, out rowCount, out pageSize);
            // With no rows, the pager and repeater are left unset.
            if (orderTable == null || orderTable.Rows.Count == 0)
            {
                return;
            }

            autopage1.Params = "&o=" + no;
            autopage1.BaseURL = "~/UI/Order/FailOrders.aspx";
            autopage1.RowCount = rowCount;
            // The data call's pageSize output is given to the pager as its page count.
            autopage1.PageCount = pageSize;
            autopage1.CurrentPage = pageCurrent;

            Repeater1.DataSource = orderTable;
            Repeater1.DataBind();

        }
        protected void sear_Click(object sender, EventArgs e)
        {
            string no = kpno.Text.Trim();

            // Passing false lets the request finish normally instead of ending the response at
            // once.
            Response.Redirect("~/UI/Order/FailOrders.aspx?o=" + no, false);
        }
    }
}
