/*
 * Builds the first column of a category picker. On every load it reads fn, oldclassid and isedit
 * from the query string. It then writes the top-level product classes as a list into a new cell of
 * the item_cats table row. Each list item carries its class id in cat_id and calls
 * Ecshop.SelectClass.SelectProductClass when clicked.
 */
using System;
using System.Web;
using System.Web.UI;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Models.Model;
using System.Text;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

namespace ECSyncBS.UI.Product
{
    public partial class SelectProductClass : System.Web.UI.Page
    {
        public string oldclassid { get; set; }
        public string isedit { get; set; }
        public string fn { get; set; }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Each value is trimmed. A missing or blank fn becomes "", while oldclassid and isedit
            // fall back to "0".
            fn = Request.QueryString["fn"] == null || Request.QueryString["fn"].ToString().Trim() == "" ? "" : Request.QueryString["fn"].ToString().Trim();
            oldclassid = Request.QueryString["oldclassid"] == null || Request.QueryString["oldclassid"].ToString().Trim() == "" ? "0" : Request.QueryString["oldclassid"].ToString().Trim();
            isedit = Request.QueryString["isedit"] == null || Request.QueryString["isedit"].ToString().Trim() == "" ? "0" : Request.QueryString["isedit"].ToString().Trim();
            //得到第一层类别下拉列表
            LoadProductClasss();
        }

        /// <summary>
        /// 得到第一层类别
        /// </summary>
        public void LoadProductClasss()
        {
            StringBuilder sb = new StringBuilder();
            IDataBase conn = DatabaseContext.GetSoftDB();
            IProduct iproduct = ECSyncFactory.GetProduct();

            List<ProductClassInfo> firstList = iproduct.GetSoftProductFirstClass(conn);

            sb.Append("<ul class='select'>");

            // A list of more than 15 entries gets an input at the top that calls
            // SearchProductClass on each key release.
            if (firstList.Count > 15)
                sb.AppendFormat("<li><span class='shadow'><input onkeyup='javascript:Ecshop.SelectClass.SearchProductClass($(this));'></span></li>");

            foreach (ProductClassInfo item in firstList)
            {
                // Every first-level item is marked isparent and passes true, without a child
                // lookup. Class names are HTML-encoded before insertion.
                sb.AppendFormat("<li class='option isparent' cat_id='" + item.ClassID.ToString() + "' onclick=\"javascript:Ecshop.SelectClass.SelectProductClass($(this),true);\">" + HttpUtility.HtmlEncode(item.ClassName) + "</li>");
            }

            sb.Append("</ul>");

            // This runs on postbacks as well, since Page_Load has no IsPostBack check.
            HtmlTableCell td = new HtmlTableCell("td");
            td.InnerHtml = sb.ToString();

            item_cats.Cells.Add(td);
        }
    }
}
