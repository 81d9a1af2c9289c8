namespace ECSyncBS.UI.Common
{
    public partial class pager
    {
        protected global::System.Web.UI.WebControls.TextBox numtext;
        protected global::System.Web.UI.WebControls.HiddenField hidpagecount;
        protected global::System.Web.UI.WebControls.HiddenField hidParams;
        protected global::System.Web.UI.WebControls.HiddenField hidBaseURL;
        protected global::System.Web.UI.WebControls.Button goo;
    }
}
