namespace ECSyncBS.UI.Shop
{
    public partial class ShopManager
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
