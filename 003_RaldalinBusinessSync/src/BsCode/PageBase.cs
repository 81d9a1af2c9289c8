/*
 * Page base class that checks a cookie on construction and redirects to /Default.aspx unless it
 * decrypts to a non-empty id, and also writes unhandled page errors to a trace log.
 */
using System;
using System.Web;
using System.Web.UI;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.Sync.BsCode
{
    public class PageBase : Page
    {
        public PageBase()
        {
            string l_id = WebHelper.GetCookieValue("mgr_log_name").Trim();
            try
            {
                l_id = Raldalin.DESEncrypt.DESEncrypt.Decrypt(l_id);
            }
            catch (Exception)
            {
                // Any decryption failure counts as no id, so a malformed or altered cookie also
                // leads to the redirect.
                l_id = "";
            }
            if (l_id == "")
            {
                HttpContext.Current.Response.Redirect("/Default.aspx");
            }
        }
        protected override void OnError(EventArgs e)
        {
            Exception ex = Server.GetLastError();
            if (!ValidationHelper.IsNullOrEmpty(ex))
            {
                ILog log = LogHelper.GetLogger(); log.Caption = "页面基类自动捕获的异常";
                log.WriteTraceLog(ex);
            }
            base.OnError(e);
        }  
    }
}
