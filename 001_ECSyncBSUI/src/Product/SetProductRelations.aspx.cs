/*
 * Shows two paged product lists side by side: products from the local inventory database
 * (Repeater1 with autopage1) and products fetched from a chosen web shop (Repeater2 with
 * autopage2), so that selected web-shop products can be given inventory product numbers. Filter
 * and paging state lives only in the query string: o, n, c and Page drive the local list, and wo,
 * wn, ws and wPage drive the shop list. Each search button and each pager link carries its own
 * list's values plus the other list's current values, so changing one list keeps the other where
 * it was. updatewebpno_Click reads the posted selectid entries, pushes product numbers to the shop
 * through EcsServices.UpdateProductNo, and on success records them with
 * InsertEcShopSyncUpLoadProducts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Business.SyncDo;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Business.Sync.BsCode;
using ECSyncBS.UI.Common;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace ECSyncBS.UI.Product
{
    public partial class SetProductRelations : Raldalin.Business.Sync.BsCode.PageBase
    {
        /// <summary>
        /// Raw page numbers taken from the query string on first load, defaulting to "1" when the
        /// key is absent or empty.
        /// </summary>
        public string current_page = "1";
        public string web_current_page = "1";
        /// <summary>
        /// Filled from WebConfigHelper.GetVersion() only on the first, non-postback load.
        /// </summary>
        public string currentSoftVersion = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // On postback nothing is reloaded, and the button handlers work from the posted
                // control values, including the shop dropdown selection.
                if (IsPostBack) return;
                // One connection is fetched here and passed to every loader below.
                IDataBase db = DatabaseContext.GetSoftDB();
                currentSoftVersion = WebConfigHelper.GetVersion();
                // QueryString keys match case-insensitively, so "Page" also picks up the lowercase
                // "page" written by autopage2.Params and searweb_Click, and "wPage" picks up
                // "wpage" from autopage1.Params and sear_Click.
                current_page = Request.QueryString["Page"];
                if (string.IsNullOrEmpty(current_page) || current_page == "") current_page = "1";
                web_current_page = Request.QueryString["wPage"];
                if (string.IsNullOrEmpty(web_current_page) || web_current_page == "") web_current_page = "1";
                ShowFirstClass(db);
                // Shops are bound before the shop products load, so the SelectedValue set inside
                // LoadShopproducts is applied to an already-filled dropdown.
                LoadShops(db);
                // The argument order is name (n), number (o), class (c), matching LoadProducts'
                // parameters.
                LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], Request.QueryString["c"], current_page);
                // Here the order is number (wo), name (wn), shop id (ws), matching
                // LoadShopproducts' parameters.
                LoadShopproducts(db, Request.QueryString["wo"], Request.QueryString["wn"], Request.QueryString["ws"], web_current_page);
            }
            catch (Exception ex)
            {
                // Any failure during the first load is logged with its message, and a fixed text
                // asking the user to check the connection string or version is written instead of
                // the page. Response.End then stops the normal page output.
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
        /// 获取系统的商品列表
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="proames"></param>
        /// <param name="pronos"></param>
        /// <param name="pclasss"></param>
        /// <param name="current_page"></param>
        protected void LoadProducts(IDataBase db, string proames, string pronos, string pclasss, string current_page)
        {
            int pageCount, rowCount;
            // The parsed page number goes to GetSoftProducts and is later set as autopage1's
            // current page.
            int nPages = ConvertHelper.ToInt32(current_page);
            ProductQueryInfo info = new ProductQueryInfo();
            info.ProductClass = pclasss;
            info.Productname = proames;
            info.ProductNo = pronos;
            List<GoodsInfo> list = new List<GoodsInfo>();
            IProduct ipro = ECSyncFactory.GetProduct();
            // Returns only the requested page and reports the total rows and pages through the out
            // parameters.
            list = ipro.GetSoftProducts(db, info, nPages, out rowCount, out pageCount);

            // The filter boxes are refilled even when nothing is found, so the form keeps showing
            // what was searched.
            kpno.Text = pronos;
            keyname.Text = proames;
            proclass.Value = pclasss;

            // A null or empty result leaves Repeater1 unbound and autopage1 unconfigured.
            if (list == null || list.Count == 0)
                return;

            // Missing query values concatenate as empty text, e.g. o=A1, n=cup, c=3 with only ws=5
            // present gives "&o=A1&n=cup&c=3&wo=&wn=&ws=5&wpage=".
            this.autopage1.Params = "&o=" + pronos + "&n=" + proames + "&c=" + pclasss + "&wo=" + Request.QueryString["wo"] + "&wn=" + Request.QueryString["wn"] + "&ws=" + Request.QueryString["ws"] + "&wpage=" + Request.QueryString["wpage"];
            this.autopage1.isShowFirst = false;
            this.autopage1.BaseURL = "~/UI/Product/SetProductRelations.aspx";
            this.autopage1.RowCount = rowCount;
            this.autopage1.PageCount = pageCount;
            Repeater1.DataSource = list;
            autopage1.CurrentPage = nPages;
            Repeater1.DataBind();
        }

        /// <summary>
        /// 从网店获取商品列表并与进销存的编号匹配
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pronos"></param>
        /// <param name="proames"></param>
        /// <param name="wshop"></param>
        protected void LoadShopproducts(IDataBase db, string pronos, string proames, string wshop, string current_page_web)
        {
            // No shop chosen (null, empty or the "-1" placeholder) means the shop list is not
            // loaded at all.
            if (ValidationHelper.IsNullOrEmpty(wshop) || wshop == "" || wshop == "-1")
                return;

            int pageCount, rowCount;
            int nPages = ConvertHelper.ToInt32(current_page_web);
            List<GoodsInfo> list = new List<GoodsInfo>();
            // The shop is looked up by its id, and an unknown id stops the load before any remote
            // call.
            ShopInfo ecshop = new RaldalinSqlDo().GetShopInfo(db, wshop);
            if (ecshop == null) return;

            // A missing name becomes "" while a missing number stays null; both are trimmed when
            // present.
            if (!ValidationHelper.IsNullOrEmpty(proames))
            {
                proames = proames.Trim();
            }
            else { proames = ""; }
            if (!ValidationHelper.IsNullOrEmpty(pronos))
            {
                pronos = pronos.Trim();
            }

            webpname.Text = proames;
            webpno.Text = pronos;
            // The dropdown is set to the shop's own id, which keeps the chosen shop selected after
            // the redirect.
            selectshops.SelectedValue = ecshop.shopid;
            EcsServices ems = new EcsServices(ecshop);
            // Asks the shop service for one page of 20 products filtered by name and number,
            // returning row and page totals through the out parameters.
            list = ems.GetProducts(proames, pronos, 20, nPages, out rowCount, out pageCount);

            if (list == null || list.Count == 0)
                return;

            // This mirrors autopage1.Params with the roles swapped, and writes lowercase "page",
            // which Page_Load still reads as "Page".
            this.autopage2.Params = "&wo=" + pronos + "&wn=" + proames + "&o=" + Request.QueryString["o"]
                + "&n=" + Request.QueryString["n"] + "&c=" + Request.QueryString["c"] + "&ws=" + wshop + "&page=" + Request.QueryString["page"];
            this.autopage2.isShowFirst = false;
            this.autopage2.BaseURL = "~/UI/Product/SetProductRelations.aspx";
            this.autopage2.RowCount = rowCount;
            this.autopage2.PageCount = pageCount;
            Repeater2.DataSource = list;
            autopage2.CurrentPage = nPages;
            Repeater2.DataBind();
        }

        /// <summary>
        /// 加载系统搜索条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void sear_Click(object sender, EventArgs e)
        {
            // The new local filters replace o, n and c. No Page value is sent, so the local list
            // restarts at page 1 while the shop list's values are copied through unchanged.
            string pronos = kpno.Text.Trim();
            string proames = keyname.Text.Trim();
            string pclasss = proclass.Value.Trim();
            // Passing false to Redirect lets the current request finish instead of ending the
            // response at once.
            Response.Redirect("~/UI/Product/SetProductRelations.aspx?o=" + pronos + "&n=" + proames
                + "&c=" + pclasss + "&wo=" + Request.QueryString["wo"] + "&wn=" + Request.QueryString["wn"] + "&wpage=" + Request.QueryString["wpage"] + "&ws=" + Request.QueryString["ws"], false);
        }

        /// <summary>
        /// 加载网店商品搜索条件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void searweb_Click(object sender, EventArgs e)
        {
            // These values are not trimmed here, because LoadShopproducts trims them on the next
            // load. wpage is left out, so the shop list restarts at page 1.
            string proames = webpname.Text;
            string pronos = webpno.Text;
            String wshop = selectshops.SelectedValue;

            Response.Redirect("~/UI/Product/SetProductRelations.aspx?wo=" + pronos + "&wn=" + proames + "&ws=" + wshop + "&o=" + Request.QueryString["o"]
                + "&n=" + Request.QueryString["n"] + "&c=" + Request.QueryString["c"] + "&page=" + Request.QueryString["page"], false);
        }

        /// <summary>
        /// 更新网店商品编号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void updatewebpno_Click(object sender, EventArgs e)
        {
            List<GoodsInfo> list = new List<GoodsInfo>();
            IDataBase db;
            try
            {
                db = DatabaseContext.GetSoftDB();

                // selectid is a comma-separated list whose entries have the form
                // goodsId^productNo^productId, and "-1" or empty entries are skipped. For example,
                // "g1^P100^,-1,g2^P200^77" yields two items, and the first has an empty ProductID.
                if (!ValidationHelper.IsNullOrEmpty(Request.Form["selectid"]))
                {
                    string[] ids = Request.Form["selectid"].Split(',');
                    for (int i = 0; i < ids.Length; i++)
                    {
                        if (ids[i] != "-1" && !ValidationHelper.IsNullOrEmpty(ids[i]))
                        {
                            string[] items = ids[i].ToString().Split('^');
                            GoodsInfo item = new GoodsInfo();
                            item.GoodsID = items[0].ToString();
                            item.ProductNo = items[1].ToString();
                            item.ProductID = items[2].ToString();

                            // An empty inventory id is resolved from the product number. If no
                            // product matches, ProductID stays empty but the item is still added.
                            if (string.IsNullOrEmpty(item.ProductID))
                            {
                                ProductInfo _product = ECSyncFactory.GetProduct().GetProductInfo(db, item.ProductNo);
                                if (_product != null)
                                    item.ProductID = _product.ProductID;
                            }

                            list.Add(item);
                        }
                    }
                    // The list is never null here, and a count of 0 happens when every entry was
                    // "-1" or empty.
                    if (list != null && list.Count > 0)
                    {
                        // The target shop comes from the posted dropdown selection.
                        if (!ValidationHelper.IsNullOrEmpty(selectshops.SelectedValue) && selectshops.SelectedValue != "-1")
                        {
                            ShopInfo ecshop = new RaldalinSqlDo().GetShopInfo(db, selectshops.SelectedValue.ToString());
                            if (ecshop == null)
                                Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('没有选择网店');</script>");
                            else
                            {
                                EcsServices ems = new EcsServices(ecshop);
                                //批量上传更新网店商品编号
                                int result = ems.UpdateProductNo(list);
                                // Any result of 0 or more counts as success. The items are then
                                // recorded locally, and the alert script reloads the page through
                                // location.href so both lists refresh.
                                if (result >= 0)
                                {
                                    new RaldalinSqlDo().InsertEcShopSyncUpLoadProducts(list, db);
                                    Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('更新完成');location.href=location.href;</script>");
                                }
                                else
                                    Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('更新失败');</script>");
                            }
                        }
                        else
                            Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('没有选择网店');</script>");
                    }
                    else
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('当前更新的编号在进销存里不存在');</script>");
                }
                else
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('至少选择一条商品更新');</script>");
            }
            catch (Exception ex)
            {
                // Failures are only logged, and no alert is sent to the browser.
                ILog log = LogHelper.GetLogger();
                log.Caption = "上传选中行的商品编号信息到网店系统设置对应关系";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
        }

        /// <summary>
        /// 加载网店绑定信息
        /// </summary>
        /// <param name="db"></param>
        protected void LoadShops(IDataBase db)
        {
            // The table's shopname and shopid columns feed the dropdown's text and value. An empty
            // or null table leaves the dropdown as declared in the markup.
            DataTable dt = new RaldalinSqlDo().GetEcShopForDLL(db);
            if (dt == null || dt.Rows.Count == 0)
                return;
            selectshops.DataTextField = "shopname";
            selectshops.DataValueField = "shopid";
            selectshops.DataSource = dt;
            selectshops.DataBind();
        }
    }
}
