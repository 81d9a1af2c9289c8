/*
 * Lists inventory products returned by GetSoftProductBySync with name, number and class filters
 * and paging, and deletes the selected ones through DeleteProductBySync. All filter and page state
 * travels in the query string, and both the search and the delete end with a redirect that
 * rebuilds the list from it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;

namespace ECSyncBS.UI.Product
{
    public partial class ShowUpLoadProducts : Raldalin.Business.Sync.BsCode.PageBase
    {
        public string current_page = "1";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The page number is read before the IsPostBack return, because btn_Delete_Click
                // uses it to come back to the same page.
                current_page = Request.QueryString["Page"];
                if (string.IsNullOrEmpty(current_page) || current_page == "") current_page = "1";
                if (IsPostBack) return;
                IDataBase db = DatabaseContext.GetSoftDB();
                ShowFirstClass(db);
                LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], Request.QueryString["c"], current_page);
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

        private void ShowFirstClass(IDataBase db)
        {
        }
        /// <summary>
        /// 加载再销存中已报错的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="proames"></param>
        /// <param name="pronos"></param>
        /// <param name="pclasss"></param>
        /// <param name="current_page"></param>
        protected void LoadProducts(IDataBase db, string proames, string pronos, string pclasss, string current_page)
        {
            int pageCount, rowCount;
            // The parsed number is used both for the query and as autopage1's current page.
            int nPages = ConvertHelper.ToInt32(current_page);
            ProductQueryInfo info = new ProductQueryInfo();
            info.ProductClass = pclasss;
            info.Productname = proames;
            info.ProductNo = pronos;
            List<ProductInfo> listProductInfo = new List<ProductInfo>();
            IProduct ipro = ECSyncFactory.GetProduct();
            // The call returns one page and reports total rows and pages through the out
            // parameters.
            listProductInfo = ipro.GetSoftProductBySync(db, info, nPages, out rowCount, out pageCount);
            kpno.Text = pronos;
            keyname.Text = proames;
            proclass.Value = pclasss;
            // The boxes above are refilled first, so an empty result still shows the filters that
            // were searched.
            if (listProductInfo == null || listProductInfo.Count == 0)
                return;
            // For example, o=A1, n=cup and c=3 give "&o=A1&n=cup&c=3".
            this.autopage1.Params = "&o=" + pronos + "&n=" + proames + "&c=" + pclasss;
            this.autopage1.BaseURL = "~/UI/Product/ShowUpLoadProducts.aspx";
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

        /// <summary>
        /// Filters are re-read from the boxes, which hold the posted values on postback. A new
        /// search uses the default "1", and a delete passes the current page.
        /// </summary>
        protected void SearchProduct(string page = "1")
        {
            string pronos = kpno.Text.Trim();
            string proames = keyname.Text.Trim();
            string pclasss = proclass.Value.Trim();
            Response.Redirect("~/UI/Product/ShowUpLoadProducts.aspx?o=" + pronos + "&n=" + proames
              + "&c=" + pclasss + "&page=" + page, false);
        }

        protected void btn_Delete_Click(object sender, EventArgs e)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            string selectid = Request.Form["selectid"];
            // selectid is a comma-separated id list, and empty or "-1" entries are skipped.
            if (!ValidationHelper.IsNullOrEmpty(selectid) && selectid != "-1")
            {
                string products = "";
                string[] ids = selectid.Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!ValidationHelper.IsNullOrEmpty(ids[i]) && ids[i] != "-1")
                    {
                        // Each id is wrapped in single quotes with any inner quote doubled, so
                        // "a,-1,b" builds "'a','b',".
                        products = products + "'" + ids[i].Replace("'", "''") + "',";
                    }
                }
                products = products.LostStr(",");
                new Raldalin.Business.Sync.BsCode.RaldalinSqlDo().DeleteProductBySync(db, products);
            }
            // The redirect runs whether or not anything was selected.
            SearchProduct(current_page);
        }
    }
}
