/*
 * Lists local products with name, number and class filters and uploads the selected ones to the
 * online shop. On the first request Page_Load reads the page and version and loads one page of
 * products through IProduct.GetSoftProducts into Repeater1 and the pager. sear_Click sends the
 * filters back as query values o, n and c. updatewebpno_Click turns the checked ids into a quoted
 * list and picks the shop from the first row of GetEcShopForDLL. It then fetches full product data
 * for those ids, uploads it by one of two service calls depending on the configured version, and
 * records the result. The user is told the outcome through alert scripts.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Business.SyncDo;

namespace ECSyncBS.UI.Product 
{
    public class PersonHandUpLoadProducts : PageBase
    {
        public string current_page = "1";
        /// <summary>
        /// Set only on the first request; on postbacks it keeps its empty default.
        /// </summary>
        public string currentSoftVersion = "";
        /// <summary>
        /// Hidden field holding the chosen class filter; LoadProducts writes it and sear_Click
        /// reads it.
        /// </summary>
        protected System.Web.UI.WebControls.HiddenField proclass;



        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Everything here, including reading the page number, runs only on the first
                // request, so current_page stays "1" during button postbacks.
                if (!IsPostBack)
                {
                    Raldalin.Infrastructure.Utilities.DataBase.IDataBase db = DatabaseContext.GetSoftDB();
                    currentSoftVersion = WebConfigHelper.GetVersion();
                    current_page = Request.QueryString["Page"];
                    if (String.IsNullOrEmpty(current_page) || current_page == "")
                    {
                        current_page = "1";
                    }

                    ShowFirstClass(db);
                    LoadProducts(db, Request.QueryString["n"], Request.QueryString["o"], Request.QueryString["c"], current_page, Request.QueryString["s"]);
                }
            }
            catch (Exception ex)
            {
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "请确认数据库连接串正确或版本对应匹配";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Exception);

                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
                return;
            }
        }

        private void ShowFirstClass(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db)
        {
        }


        protected void LoadProducts(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string proames, string pronos, string pclasss, string current_page, string shopid)
        {
            int rowCount;
            int pageCount;
            // Page number parsed from the text taken from query key Page.
            int currentPage = ConvertHelper.ToInt32(current_page);

            Raldalin.Models.Model.ProductQueryInfo searchinfo = new Raldalin.Models.Model.ProductQueryInfo();
            searchinfo.ProductClass = pclasss;
            searchinfo.Productname = proames;
            searchinfo.ProductNo = pronos;
            List<Raldalin.Models.Model.GoodsInfo> goodslist = new List<Raldalin.Models.Model.GoodsInfo>();
            Raldalin.Business.SyncDo.Interface.IProduct iproduct = ECSyncFactory.GetProduct();

            // rowCount and pageCount are filled by this call and drive the pager.
            goodslist = iproduct.GetSoftProducts(db, searchinfo, currentPage, out rowCount, out pageCount);

            // The filters are written back before the empty check, so they remain shown even with
            // no results.
            kpno.Text = pronos;
            keyname.Text = proames;
            proclass.Value = pclasss;
            if (goodslist == null || goodslist.Count == 0)
            {
                return;
            }
            // shopid from key s is not used in the query; it is only carried forward in the pager
            // links with the other filters.
            autopage1.Params = "&o=" + pronos + "&n=" + proames + "&c=" + pclasss + "&s=" + shopid;
            autopage1.BaseURL = "~/UI/Product/PersonHandUpLoadProducts.aspx";
            autopage1.RowCount = rowCount;
            autopage1.PageCount = pageCount;
            Repeater1.DataSource = goodslist;
            autopage1.CurrentPage = currentPage;
            Repeater1.DataBind();
        }

        protected System.Web.UI.WebControls.TextBox keyname;
        protected System.Web.UI.WebControls.TextBox kpno;
        protected System.Web.UI.WebControls.Button search;
        protected System.Web.UI.WebControls.Button Button2;

        protected System.Web.UI.WebControls.Repeater Repeater1;
        protected ECSyncBS.UI.Common.pager autopage1;
        /// <summary>
        /// Page and s are left out of the redirect, so a new search starts on page 1 with no shop
        /// value.
        /// </summary>
        protected void sear_Click(object sender, EventArgs e)
        {
            string str1 = kpno.Text.Trim();
            string str2 = keyname.Text.Trim();
            string str3 = proclass.Value.Trim();

            Response.Redirect("~/UI/Product/PersonHandUpLoadProducts.aspx?o=" + str1 +
                    "&n=" + str2 + "&c=" + str3, false);
        }

        protected void updatewebpno_Click(object sender, EventArgs e)
        {
            try
            {
                // Same id-list building as elsewhere: "-1" and empty entries are dropped, and each
                // id is quoted with inner quotes doubled.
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

                    #region  上传选中行的商品基本信息到网店系统

                    Raldalin.Infrastructure.Utilities.DataBase.IDataBase db = DatabaseContext.GetSoftDB();
                    // The shop is always the first row of this table; with no rows the indexer
                    // throws and the catch below only logs it, so the user sees no alert.
                    DataTable dt = new RaldalinSqlDo().GetEcShopForDLL(db);
                    Raldalin.Models.Model.ShopInfo shopinfo = new RaldalinSqlDo().GetShopInfo(db, dt.Rows[0]["shopid"].ToString());

                    // A missing shop record stops the upload and shows a "no shop selected" alert.
                    if (shopinfo == null)
                    {
                        Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('没有选择网店');</script>");
                        return;
                    }

                    Raldalin.Business.SyncDo.Interface.IProduct iproduct = ECSyncFactory.GetProduct();
                    List<Raldalin.Models.Model.ProductInfo> prolist = new List<Raldalin.Models.Model.ProductInfo>();
                    // Loads full product data for the quoted id list built above.
                    prolist = iproduct.GetSyncSoftProductsHand(db, shopinfo, id);

                    // When no products come back nothing is uploaded, yet the "operation complete"
                    // alert below still shows.
                    if (prolist != null && prolist.Count > 0)
                    {
                        String resultmsg = "";
                        // A configured version containing "FZ_" switches to the FZUploadProducts
                        // call; any other version uses UploadProductInfo.
                        if (WebConfigHelper.GetVersion().Contains("FZ_"))
                        {
                            resultmsg = new EcsServices(shopinfo).FZUploadProducts(prolist);
                        }
                        else
                        {
                            resultmsg = new EcsServices(shopinfo).UploadProductInfo(prolist);
                        }


                        // The service's result message is stored together with the uploaded list.
                        new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(db, prolist, resultmsg, null);
                    }

                    #endregion
                    // After the alert, assigning location.href to itself reloads the page.
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('操作完成');location.href=location.href;</script>");
                }
                else
                {
                    // Shown when selectid is empty or exactly "-1", meaning nothing was ticked.
                    Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>alert('至少选择一条商品');</script>");
                }
            }
            catch (Exception ex)
            {
                // Upload errors are only logged; no message reaches the user.
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "上传选中行的商品基本信息到网店系统";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Exception);
            }
        }
    }
}
