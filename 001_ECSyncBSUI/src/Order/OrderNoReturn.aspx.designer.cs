namespace ECSyncBS.UI.Order
{
    public partial class OrderNoReturn
    {
        protected global::System.Web.UI.WebControls.TextBox OrderID;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
