namespace ECSyncBS.UI.Product
{
    public partial class ProductNotSuc
    {
        protected global::System.Web.UI.WebControls.HiddenField proclass;

        protected global::System.Web.UI.WebControls.TextBox keyname;

        protected global::System.Web.UI.WebControls.TextBox kpno;

        protected global::System.Web.UI.WebControls.Button search;

        protected global::System.Web.UI.WebControls.Button Button2;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
