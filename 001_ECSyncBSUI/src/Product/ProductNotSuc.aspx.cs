/*
 * Lists the products returned by GetSoftNotSucProducts a page at a time and lets the user send
 * selected ones to the shop service again. On the first load, Page_Load reads the page number and
 * filters from the query string and hands them to LoadProducts, which queries the product service
 * and binds the repeater and pager. The search button turns the text boxes and the hidden class
 * field into query values and redirects, so each search is a fresh load. The upload button reads
 * the comma-separated selectid form value, loads the matching products for the shop, uploads them
 * and records the service reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;


namespace ECSyncBS.UI.Product
{
    /// <summary>
    /// 上传不成功信息页面
    /// </summary>
    public partial class ProductNotSuc : PageBase
    {
        /// <summary>
        /// Page number as text. It is replaced on the first load by the Page query value, and falls
        /// back to "1" when that value is missing or empty.
        /// </summary>
        public string current_page = "1";
        public string currentSoftVersion = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only the first load queries and binds. Postbacks from the buttons skip straight
                // to their click handlers.
                if (!IsPostBack)
                {
                    IDataBase conn = DatabaseContext.GetSoftDB();
                    currentSoftVersion = WebConfigHelper.GetVersion();
                    current_page = Request.QueryString["Page"];
                    if (string.IsNullOrEmpty(current_page) || current_page == "")
                    {
                        current_page = "1";
                    }
                    //展示大类
                    ShowFirstClass(conn);
                    //绑定商品信息数据
                    LoadProducts(conn, Request.QueryString["n"], Request.QueryString["o"], Request.QueryString["c"], current_page, Request.QueryString["s"]);
                }
            }
            catch (Exception ex)
            {
                // Any failure while connecting, reading the version or binding is logged with its
                // message. The response then ends with the same hint text instead of the page.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "请确认数据库连接串正确或版本对应匹配";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                Response.Write("请确认数据库连接串正确或版本对应匹配");
                Response.End();
            }
        }

        /// <summary>
        /// 绑定第一层类
        /// </summary>
        private void ShowFirstClass(IDataBase db)
        {
        }

        #region 绑定商品信息数据
        /// <summary>
        /// 绑定商品信息数据
        /// </summary>
        protected void LoadProducts(IDataBase db, string proames, string pronos, string pclasss, string current_page, string shopid)
        {
            int RowCount, PageCount;
            // The page text becomes the page index sent to the service. RowCount and PageCount
            // come back as out values for the pager.
            int currentpage = ConvertHelper.ToInt32(current_page);
            ProductQueryInfo pqo = new ProductQueryInfo();
            pqo.ProductClass = pclasss;
            pqo.Productname = proames;
            pqo.ProductNo = pronos;
            List<GoodsInfo> pros = new List<GoodsInfo>();
            IProduct iproduct = ECSyncFactory.GetProduct();

            pros = iproduct.GetSoftNotSucProducts(db, pqo, currentpage, out RowCount, out PageCount);
            // The filters are echoed back into the search controls, so the next search starts from
            // the current values.
            kpno.Text = pronos;
            keyname.Text = proames;
            proclass.Value = pclasss;

            // With no rows, the repeater and pager are left unbound and the page shows no list.
            if (pros == null || pros.Count == 0)
            { }
            else
            {
                // Uses the same query keys that Page_Load reads, so the filters and the s value
                // can travel with BaseURL. For example, o=A1, n=pen, c=3, s=7 gives
                // "&o=A1&n=pen&c=3&s=7".
                autopage1.Params = "&o=" + pronos + "&n=" + proames + "&c=" + pclasss + "&s=" + shopid;
                autopage1.BaseURL = "~/UI/Product/ProductNotSuc.aspx";
                //设置总条数
                autopage1.RowCount = RowCount;
                autopage1.PageCount = PageCount;
                Repeater1.DataSource = pros;
                autopage1.CurrentPage = currentpage;

                Repeater1.DataBind();
            }
        }
        #endregion

        #region 搜索按钮单击
        /// <summary>
        /// 搜索按钮单击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void sear_Click(object sender, EventArgs e)
        {
            string pno = kpno.Text.Trim();
            string pname = keyname.Text.Trim();
            string pclass = proclass.Value.Trim();
            // Only o, n and c are sent, so the s value is dropped and the page number falls back
            // to 1. The false argument lets the handler finish without ending the response.
            Response.Redirect("~/UI/Product/ProductNotSuc.aspx?o=" + pno + "&n=" + pname + "&c=" + pclass, false);
        }
        #endregion


        #region 上传没有成功信息
        /// <summary>
        /// 上传没有成功信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void updatewebpno_Click(object sender, EventArgs e)
        {
            List<GoodsInfo> pros = new List<GoodsInfo>();
            try
            {
                // selectid holds comma-separated ids. An empty value or a lone "-1" means nothing
                // was chosen.
                string proid = Request.Form["selectid"];
                if (!ValidationHelper.IsNullOrEmpty(proid) && proid != "-1")
                {
                    string proids = "";
                    string[] idarr = proid.Split(',');
                    for (int i = 0; i < idarr.Length; i++)
                    {
                        if (!ValidationHelper.IsNullOrEmpty(idarr[i]) && idarr[i] != "-1")
                        {
                            // Each id is wrapped in single quotes with inner quotes doubled, and
                            // empty or -1 entries are skipped. For example, "12,-1,A'B" builds
                            // "'12','A''B',".
                            proids += "\'" + idarr[i].Replace("'", "''") + "\',";
                        }
                    }
                    proids = StringHelper.LostStr(proids, ",");
                    IDataBase conn = DatabaseContext.GetSoftDB();
                    DataTable dttable = new RaldalinSqlDo().GetEcShopForDLL(conn);
                    // The shop comes from the shopid of the first row that GetEcShopForDLL
                    // returns. If there are no rows, the indexer throws and the catch below logs
                    // it.
                    ShopInfo shopinfo = new RaldalinSqlDo().GetShopInfo(conn, dttable.Rows[0]["shopid"].ToString());
                    // Without shop info there is nowhere to upload, so the user gets an alert and
                    // the handler stops.
                    if (shopinfo == null)
                    {
                        Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>alert('没有选择网店');</script>");
                        return;
                    }
                    IProduct iproduct = ECSyncFactory.GetProduct();
                    List<ProductInfo> plist = new List<ProductInfo>();
                    plist = iproduct.GetSyncSoftProductsHand(conn, shopinfo, proids);

                    // When no products match the ids, both the upload and the recording step are
                    // skipped, but the completion alert is still shown.
                    if (plist != null && plist.Count > 0)
                    {
                        string result = "";
                        // The configured version string picks the upload call: a version
                        // containing "FZ_" uses FZUploadProducts, and any other uses
                        // UploadProductInfo.
                        if (WebConfigHelper.GetVersion().Contains("FZ_"))
                        {
                            result = new EcsServices(shopinfo).FZUploadProducts(plist);
                        }
                        else
                        {
                            result = new EcsServices(shopinfo).UploadProductInfo(plist);
                        }
                        new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(conn, plist, result, null);
                    }
                    // The alert then reloads the same URL, so the list is queried again.
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>alert('操作完成');location.href=location.href;</script>");
                }
                else
                {
                    Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>alert('至少选择一条商品');</script>");
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged. No alert is registered, so the page comes back with no
                // message.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "上传选中行的商品基本信息到网店系统";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
            }
        }

        #endregion

    }
}
