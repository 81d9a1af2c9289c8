/*
 * Page built on PageBase whose own Page_Load is empty, so any load-time behaviour comes from what
 * it inherits.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Business.Sync.BsCode;

namespace ECSyncBS.UI
{
    public partial class main : PageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
