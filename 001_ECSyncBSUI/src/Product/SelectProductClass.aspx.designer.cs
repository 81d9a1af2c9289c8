namespace ECSyncBS.UI.Product
{
    public partial class SelectProductClass
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.HtmlControls.HtmlTableRow item_cats;
    }
}
