/*
 * Signs out on any request: it clears the mgr_log_name cookie with a past expiry date, then
 * redirects to the login page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace ECSyncBS
{
    public partial class logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            HttpContext.Current.Response.Cookies["mgr_log_name"].Value = null;
            HttpContext.Current.Response.Cookies["mgr_log_name"].Expires = DateTime.Now.AddYears(-100);
            // false lets the response finish normally instead of aborting the thread.
            Response.Redirect("~/Default.aspx", false);

        }
    }
}
