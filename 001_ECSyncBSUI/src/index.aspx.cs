/*
 * Landing page after login, built on PageBase. It computes the same relative path prefix as the
 * master page. On first load it greets the user from the decrypted mgr_log_name cookie and sets
 * isFZErp when the configured version contains "FZ". It also sets isBalanceMoney from the shop
 * settings read from the database. logout_Click expires the cookie and returns to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.DESEncrypt;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo;

namespace ECSyncBS.UI
{
    public partial class index : PageBase
    {
        public string tipstr = "";
        //传递相对路径给页面使用
        public string url = "";

        //是否是FZ版erp
        public bool isFZErp = false;
        public bool isBalanceMoney = false;

        protected void Page_Load(object sender, EventArgs e)
        {
            //获取当前路径，判断页面传图片相对路径
            string applicationPath = this.Request.Url.AbsolutePath;
            string[] arraypath = applicationPath.Split('/');
            string path = this.Request.Url.AbsolutePath;
            // Same rule as the master page: a page whose folder is not "ui" gets the "../" prefix.
            if (arraypath[path.Split('/').Length - 2].Trim().ToLower() != "ui")
                url = "../";

            if (this.IsPostBack) return;

            ShowTip();
        }
        /// <summary>
        /// 根据不同的页面
        /// </summary>
        protected void ShowTip()
        {
            
            // The greeting is assigned, not appended, so it is rebuilt from the cookie on each
            // first load.
            tipstr = "欢迎你：" + DESEncrypt.Decrypt(WebHelper.GetCookieValue("mgr_log_name")) + " ";
            // This local hides the url field, leaving the path prefix from Page_Load unchanged.
            string url = WebHelper.URL.ToLower();
            if (url.Contains("/shop/"))
            {

            }
            else if (url.Contains("/soft/"))
            {

            }
            else if (url.Contains("/product/setproductrelations"))
            {
                tipstr += "<font color='red'>建议在IE下使用复制粘贴功能！</font>";
            }
            else if (url.Contains("/product/personhanduploadproducts"))
            {

            }
            else if (url.Contains("/order/successorders.aspx"))
            {
            }
            string version = WebConfigHelper.GetVersion();
            if (version.Contains("FZ"))
                isFZErp = true;
            //查询授权信息
            IDataBase db = DatabaseContext.GetSoftDB();
            ShopInfo model = new RaldalinSqlDo().GetShopInfo(db, null);
            // With no shop settings, isBalanceMoney keeps its false default.
            if (model != null)
            {
                if (model.downyushoukuandan == "1")
                {
                    // Only a downyushoukuandan value of exactly "1" turns the flag on.
                    isBalanceMoney = true;
                }
            }
        }
        protected void logout_Click(object sender, EventArgs e)
        {
            HttpContext.Current.Response.Cookies["mgr_log_name"].Domain = WebHelper.Host;
            HttpContext.Current.Response.Cookies["mgr_log_name"].Value = null;
            HttpContext.Current.Response.Cookies["mgr_log_name"].Expires = DateTime.Now.AddYears(-100);
            // A null value with a past expiry makes the browser discard the cookie before the user
            // is sent to the login page.
            Response.Redirect("/Default.aspx");

        }
    }
}
