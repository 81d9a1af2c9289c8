namespace ECSyncBS.UI.Product
{
    public partial class SetProductRelations
    {
        protected global::System.Web.UI.WebControls.DropDownList selectshops;
        protected global::System.Web.UI.WebControls.TextBox webpname;
        protected global::System.Web.UI.WebControls.TextBox webpno;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Button Button2;
        protected global::System.Web.UI.WebControls.Repeater Repeater2;
        protected global::ECSyncBS.UI.Common.webpager autopage2;
        protected global::System.Web.UI.WebControls.HiddenField proclass;
        protected global::System.Web.UI.WebControls.TextBox keyname;
        protected global::System.Web.UI.WebControls.TextBox kpno;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
