/*
 * Code-behind whose load handler does nothing; the page only inherits PageBase and has a hidden
 * proclass field.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace ECSyncBS.UI.Product
{
    public partial class SetProductSpec : Raldalin.Business.Sync.BsCode.PageBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
