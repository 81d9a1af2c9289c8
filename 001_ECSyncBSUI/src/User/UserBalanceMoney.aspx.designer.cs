namespace ECSyncBS.UI.User
{
    public partial class UserBalanceMoney
    {
        protected global::System.Web.UI.WebControls.TextBox userName;
        protected global::System.Web.UI.WebControls.DropDownList Comment;
        protected global::System.Web.UI.WebControls.DropDownList IsSuccess;
        protected global::System.Web.UI.WebControls.Button search;
        protected global::System.Web.UI.WebControls.Label SumMoney;
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::ECSyncBS.UI.Common.pager autopage1;
    }
}
