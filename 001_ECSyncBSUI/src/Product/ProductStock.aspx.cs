/*
 * Code-behind that reads the optional inputid query value into a public field, using an empty
 * string when it is absent.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;

namespace ECSyncBS.UI.Product
{
    public partial class ProductStock : PageBase
    {
        public string parent_inputId = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            parent_inputId = Request.QueryString["inputid"] == null ? "" : Request.QueryString["inputid"].ToString();
        }
    }
}
