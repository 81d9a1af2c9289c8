/*
 * Lists products that already have a spec set, filtered by name and number, and lets the user
 * cancel specs on selected rows. On the first request Page_Load reads the page number and filters
 * from the query string. LoadProductsSpec pages through the local database rows, then asks the
 * shop service for its matching spec records and binds those to Repeater1 and the pager. Search
 * and cancel both redirect back with o, n and page in the URL, so the filter and page survive each
 * round trip. Cancel works locally first, then on the shop, then removes whatever the shop reports
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo;

namespace ECSyncBS.UI.Product 
{
    public class HaveSetProductSpecManage : PageBase
    {
        /// <summary>
        /// Page number as text. It is read outside the IsPostBack check, so during a cancel
        /// postback it still holds the page from the URL.
        /// </summary>
        public string current_page = "1";

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // QueryString lookups ignore case, so the "page" key written by SearchProduct is
                // found here under "Page".
                current_page = Request.QueryString["Page"];
                if (String.IsNullOrEmpty(current_page) || current_page == "")
                {
                    current_page = "1";
                }
                // Data is bound only on the first request; after a postback the handlers redirect,
                // which reloads the page with fresh query values.
                if (!IsPostBack)
                {
                    Raldalin.Infrastructure.Utilities.DataBase.IDataBase db = DatabaseContext.GetSoftDB();
                    LoadProductsSpec(db, Request.QueryString["n"], Request.QueryString["o"], current_page);
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading is logged, and the response ends with a plain message
                // asking to check the connection string or version, so nothing else renders.
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Exception);

                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
                return;
            }
        }
        /// <summary>
        /// proames comes from query key n (name) and pronos from key o (number).
        /// </summary>
        protected void LoadProductsSpec(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string proames, string pronos, string current_page)
        {
            int rowCount;
            int pageCount;
            int currentPage = ConvertHelper.ToInt32(current_page);

            Raldalin.Models.Model.ProductQueryInfo searchinfo = new Raldalin.Models.Model.ProductQueryInfo();
            searchinfo.Productname = proames;
            searchinfo.ProductNo = pronos;
            List<Raldalin.Models.Model.Products.ProductSpecInfo> ProductListHaveSetSpec = new List<Raldalin.Models.Model.Products.ProductSpecInfo>();
            List<Raldalin.Models.Model.Products.ProductSpecInfo> ProductListSpec = new List<Raldalin.Models.Model.Products.ProductSpecInfo>();
            Raldalin.Business.SyncDo.Interface.IProduct iproduct = ECSyncFactory.GetProduct();
            // rowCount and pageCount come from this local query, so the pager reflects local rows
            // even though the rows shown come from the shop service.
            ProductListHaveSetSpec = iproduct.GetHaveSetPorductSpec(db, searchinfo, currentPage, out rowCount, out pageCount);
            // The shop service is called only when the local page has rows; otherwise
            // ProductListSpec stays an empty list.
            if (ProductListHaveSetSpec != null && ProductListHaveSetSpec.Count > 0)
            {
                Raldalin.Models.Model.ShopInfo shopinfo = new RaldalinSqlDo().GetShopInfo(db);
                ProductListSpec = new EcsServices(shopinfo).GetShopHaveSetPorductSpec(ProductListHaveSetSpec).OrderBy(c => c.ShopProductNo).ToList();
            }

            // The search boxes are refilled before the empty check, so the criteria stay visible
            // even when nothing matches.
            kpno.Text = pronos;
            keyname.Text = proames;

            if (ProductListSpec == null || ProductListSpec.Count == 0)
            {
                return;
            }
            // The filter values go into the pager links, so changing page keeps the search.
            autopage1.Params = "&o=" + pronos + "&n=" + proames;
            autopage1.BaseURL = "~/UI/Product/HaveSetProductSpecManage.aspx";
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            Repeater1.DataSource = ProductListSpec;
            autopage1.CurrentPage = currentPage;
            Repeater1.DataBind();
        }

        protected System.Web.UI.WebControls.TextBox keyname;
        protected System.Web.UI.WebControls.TextBox kpno;
        protected System.Web.UI.WebControls.Button search;
        protected System.Web.UI.WebControls.Button btn_Cancel;
        protected void sear_Click(object sender, EventArgs e)
        {
            SearchProduct("1");

        }

        protected void SearchProduct(string page = "1")
        {
            string str1 = kpno.Text.Trim();
            string str2 = keyname.Text.Trim();
            Response.Redirect("~/UI/Product/HaveSetProductSpecManage.aspx?" +
                    "o=" + str1 +
                    "&n=" + str2 +
                     "&page=" + page, false);
        }

        protected System.Web.UI.WebControls.Repeater Repeater1;

        protected ECSyncBS.UI.Common.pager autopage1;




        /// <summary>
        /// The selectid form field holds comma-separated ids; empty parts and "-1" are skipped.
        /// Each id is single-quoted with inner quotes doubled, e.g. "12,-1,O'Brien" becomes
        /// "'12','O''Brien'," before LostStr is applied with ",".
        /// </summary>
        protected void btn_Cancel_Click(object sender, EventArgs e)
        {
            Raldalin.Infrastructure.Utilities.DataBase.IDataBase db = DatabaseContext.GetSoftDB();
            string ids = Request.Form["selectid"];
            if (!ValidationHelper.IsNullOrEmpty(ids) && ids != "-1")
            {
                string id = "";
                String[] arrayStr = ids.Split(',');
                for (int i = 0; i < arrayStr.Length; i++)
                {
                    if (!ValidationHelper.IsNullOrEmpty(arrayStr[i]) && arrayStr[i] != "-1")
                    {
                        id = id + "'" + arrayStr[i].Replace("'", "''") + "',";
                    }
                }
                id = Raldalin.Infrastructure.Utilities.StringHelper.LostStr(id, ",");
                // The shop-side cancel runs only when the local cancel reports success.
                bool ruslt = new RaldalinSqlDo().CancelProductSpec(db, id);
                if (ruslt)
                {
                    Raldalin.Models.Model.ShopInfo ShopInfo = new RaldalinSqlDo().GetShopInfo(db);
                    string sunoStr = new EcsServices(ShopInfo).CancelShopPorductSpec(id);
                    // Any reply other than the literal "True" or "False" is passed on to
                    // DeleteProducts_SyncDelete.
                    if (sunoStr != "True" && sunoStr != "False")
                    {
                        bool isTrue = new RaldalinSqlDo().DeleteProducts_SyncDelete(db, sunoStr);
                    }
                }
            }
            // Redirects back to the same page with the current box contents, whether or not
            // anything was cancelled.
            SearchProduct(current_page);
        }

    }
}
