namespace ECSyncBS.UI.Product
{
    public partial class ShowUpLoadProductsStock
    {
        protected global::System.Web.UI.WebControls.HiddenField proclass;
        protected global::System.Web.UI.WebControls.TextBox kpno;
        protected global::System.Web.UI.WebControls.TextBox txt_kname;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Button btn_Delete;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
