/*
 * Lists product and stock rows returned by GetProductSotckBySync, filtered by product number,
 * class and stock name, and deletes selected product/stock pairs through DeleteProductStockBySync.
 * Filters and the page number live in the query string (o, c, sn and Page), and search and delete
 * both redirect back through SearchProduct.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Raldalin.Infrastructure.Utilities;

using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Business.SyncDo.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.Sync.BsCode;

namespace ECSyncBS.UI.Product
{
    public partial class ShowUpLoadProductsStock : Raldalin.Business.Sync.BsCode.PageBase
    {
        public string current_page = "1";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The page number is read before the postback return, so the delete handler can
                // redirect back to the page being viewed.
                current_page = Request.QueryString["Page"];
                if (string.IsNullOrEmpty(current_page) || current_page == "") current_page = "1";
                if (IsPostBack) return;
                IDataBase db = DatabaseContext.GetSoftDB();
                // Stock name arrives as "sn". "n" is passed on only so it can travel in the pager
                // links.
                LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], Request.QueryString["c"], Request.QueryString["sn"], current_page);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
            }
        }
        protected void LoadProducts(IDataBase db, string proames, string pronos, string pclasss, string stockname, string current_page)
        {
            int pageCount, rowCount;
            // The parsed number feeds both the query and autopage1.CurrentPage.
            int nPages = ConvertHelper.ToInt32(current_page);
            ProductQueryInfo info = new ProductQueryInfo();
            info.ProductClass = pclasss;
            info.ProductNo = pronos;
            // The query is built from number, class and stock name. proames is not set on it.
            info.ProductStock = stockname;
            List<GoodsInfo> listProductInfo = new List<GoodsInfo>();
            IProduct ipro = ECSyncFactory.GetProduct();
            // One page is returned, with totals given through the out parameters.
            listProductInfo = ipro.GetProductSotckBySync(db, info, nPages, out rowCount, out pageCount);
            kpno.Text = pronos;
            proclass.Value = pclasss;
            // The filter controls are refilled before the empty check, so they show the searched
            // values even when no rows come back.
            txt_kname.Text = stockname;
            if (listProductInfo == null || listProductInfo.Count == 0)
                return;
            // For example, o=A1, c=3 and sn=Main with no n give "&o=A1&n=&c=3&sn=Main".
            this.autopage1.Params = "&o=" + pronos + "&n=" + proames + "&c=" + pclasss + "&sn=" + stockname;
            this.autopage1.BaseURL = "~/UI/Product/ShowUpLoadProductsStock.aspx";
            this.autopage1.RowCount = rowCount;
            this.autopage1.PageCount = pageCount;
            Repeater1.DataSource = listProductInfo;
            autopage1.CurrentPage = nPages;
            Repeater1.DataBind();
        }
        protected void sear_Click(object sender, EventArgs e)
        {
            SearchProduct();
        }
        protected void SearchProduct(string page = "1")
        {
            string pronos = kpno.Text.Trim();
            string pclasss = proclass.Value.Trim();
            string stockname = txt_kname.Text.Trim();
            proclass.Value = "";
            // "n" is not written here, so after a search the name filter is absent from the query.
            Response.Redirect("~/UI/Product/ShowUpLoadProductsStock.aspx?o=" + pronos
              + "&c=" + pclasss + "&page=" + page + "&sn=" + stockname, false);
        }

        protected void btn_Delete_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            string selectid = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(selectid) && selectid != "-1")
            {

                string products = "";
                string proStocks = "";
                // Each entry has the form product|stock, and the two parts go to separate comma
                // lists in the same order, so the nth product pairs with the nth stock. For
                // example, "12|3,-1,15|4" builds "12,15," and "3,4,".
                string[] ids = selectid.Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!ValidationHelper.IsNullOrEmpty(ids[i]) && ids[i] != "-1")
                    {
                        products = products + ids[i].Split('|')[0] + ",";
                        proStocks = proStocks + ids[i].Split('|')[1] + ",";
                    }
                }
                products = products.LostStr(",");
                proStocks = proStocks.LostStr(",");
                new Raldalin.Business.Sync.BsCode.RaldalinSqlDo().DeleteProductStockBySync(db, products, proStocks);
            }
            // Returns to the current page with the filters taken from the boxes, whether or not
            // anything was deleted.
            SearchProduct(current_page);
        }
    }
}
