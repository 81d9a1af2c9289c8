namespace ECSyncBS.UI.Product
{
    public partial class ProductClassTree
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
