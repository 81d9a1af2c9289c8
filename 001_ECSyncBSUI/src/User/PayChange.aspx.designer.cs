namespace ECSyncBS.UI.User
{
    public partial class PayChange
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
