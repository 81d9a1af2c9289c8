namespace ECSyncBS.UI.User
{
    public partial class StypePage
    {
        protected global::System.Web.UI.WebControls.TextBox stypeCode;
        protected global::System.Web.UI.WebControls.TextBox stypeName;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
