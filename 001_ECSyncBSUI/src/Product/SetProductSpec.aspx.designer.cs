namespace ECSyncBS.UI.Product
{
    public partial class SetProductSpec
    {
        protected global::System.Web.UI.WebControls.HiddenField proclass;
    }
}
