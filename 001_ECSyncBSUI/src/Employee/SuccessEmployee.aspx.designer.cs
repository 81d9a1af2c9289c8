namespace ECSyncBS.UI.Employee
{
    public partial class SuccessEmployee
    {
        protected global::System.Web.UI.WebControls.TextBox keyname;
        protected global::System.Web.UI.WebControls.TextBox kpno;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
