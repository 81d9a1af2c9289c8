/*
 * Master page that greets the signed-in user and gives its markup a relative path prefix and an
 * ERP flag. The greeting is built when the page object is created, by DES-decrypting the
 * mgr_log_name cookie that the login page writes. Page_Load then picks the path prefix, and on
 * first load only, ShowTip adds any page-specific hint and sets the flag. logout_Click expires
 * that same cookie and returns the user to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Infrastructure.Utilities;
using System.Web.Configuration;

namespace ECSyncBS.UI.Common
{
    public partial class main : System.Web.UI.MasterPage
    {
        public string tipstr = "欢迎你：" + Raldalin.DESEncrypt.DESEncrypt.Decrypt(WebHelper.GetCookieValue("mgr_log_name")) + " ";
        //传递相对路径给页面使用
        public string url = "";
        public string iserp = "0";//是否是erp
        protected void Page_Load(object sender, EventArgs e)
        {
            //获取当前路径，判断页面传图片相对路径
            string applicationPath = this.Request.Url.AbsolutePath;
            string[] arraypath = applicationPath.Split('/');
            string path = this.Request.Url.AbsolutePath;
            // The segment before the last is the folder holding the requested page.
            // "/UI/index.aspx" splits to ["", "UI", "index.aspx"], and index 1 is "ui", so url
            // stays empty. "/UI/Order/OrderNoReturn.aspx" gives "order" at index 2, so url becomes
            // "../".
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
            // This local hides the url field, so the path prefix chosen in Page_Load is left as it
            // is.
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
            // Either marker anywhere in the configured version string sets iserp to "1"; otherwise
            // it keeps its "0" default.
            if (version.Contains("ERP") || version.Contains("QP"))
            {
                iserp = "1";
            }
        }
        protected void logout_Click(object sender, EventArgs e)
        {
            HttpContext.Current.Response.Cookies["mgr_log_name"].Domain = WebHelper.Host;
            HttpContext.Current.Response.Cookies["mgr_log_name"].Value = null;
            // A null value with an expiry a century in the past makes the browser drop the cookie,
            // so later pages no longer find the user name.
            HttpContext.Current.Response.Cookies["mgr_log_name"].Expires = DateTime.Now.AddYears(-100);
            Response.Redirect("/Default.aspx");
            
        }
    }
}
