namespace ECSyncBS.UI.Product
{
    public partial class ShowUpLoadStock
    {
        protected global::System.Web.UI.WebControls.TextBox stockCode;
        protected global::System.Web.UI.WebControls.TextBox stockName;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
