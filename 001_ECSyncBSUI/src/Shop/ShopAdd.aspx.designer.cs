namespace ECSyncBS.UI.Shop
{
    public partial class ShopAdd
    {
        protected global::System.Web.UI.WebControls.TextBox appkey;
        protected global::System.Web.UI.WebControls.TextBox appsecret;
        protected global::System.Web.UI.WebControls.TextBox btypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidbtypid;
        protected global::System.Web.UI.WebControls.TextBox etypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidetypeid;
        protected global::System.Web.UI.WebControls.TextBox ktypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidktypeid;
        protected global::System.Web.UI.WebControls.TextBox dtypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hiddtypeid;
        protected global::System.Web.UI.WebControls.TextBox stypeid;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hidstypeid;
        protected global::System.Web.UI.WebControls.CheckBox orderno;
        protected global::System.Web.UI.WebControls.CheckBox shouhuoren;
        protected global::System.Web.UI.WebControls.CheckBox shouhuorenaddress;
        protected global::System.Web.UI.WebControls.CheckBox shouhuorenmobile;
        protected global::System.Web.UI.WebControls.CheckBox shouhuorentel;
        protected global::System.Web.UI.WebControls.CheckBox whichshop;
        protected global::System.Web.UI.WebControls.CheckBox peisong;
        protected global::System.Web.UI.WebControls.CheckBox wuliufee;
        protected global::System.Web.UI.WebControls.CheckBox yundanhao;
        protected global::System.Web.UI.WebControls.CheckBox jingshouren;
        protected global::System.Web.UI.WebControls.CheckBox payname;
        protected global::System.Web.UI.WebControls.DropDownList softordertype;
        protected global::System.Web.UI.WebControls.TextBox importordertax;
        protected global::System.Web.UI.WebControls.CheckBox downloadorder;
        protected global::System.Web.UI.WebControls.CheckBox downorderstatus1;
        protected global::System.Web.UI.WebControls.CheckBox downorderstatus2;
        protected global::System.Web.UI.WebControls.CheckBox downorderstatus3;
        protected global::System.Web.UI.WebControls.CheckBox rewriteorder;
        protected global::System.Web.UI.WebControls.CheckBox downloadtuihuodan;
        protected global::System.Web.UI.WebControls.CheckBox rebacktuihuodan;
        protected global::System.Web.UI.WebControls.CheckBox uploadproduct;
        protected global::System.Web.UI.WebControls.HiddenField hidproductClassids;
        protected global::System.Web.UI.WebControls.CheckBox syncprice;
        protected global::System.Web.UI.WebControls.CheckBox uploadstock;
        protected global::System.Web.UI.WebControls.HiddenField hidStockBranchIds;
        protected global::System.Web.UI.WebControls.CheckBox syncstocksmount;
        protected global::System.Web.UI.WebControls.CheckBox synccuxiaoprice;
        protected global::System.Web.UI.WebControls.CheckBox syncpricetrack;
        protected global::System.Web.UI.WebControls.CheckBox downyushoukuandan;
        protected global::System.Web.UI.WebControls.CheckBox uploaduser;
        protected global::System.Web.UI.WebControls.CheckBox uploadcustomer;
        protected global::System.Web.UI.WebControls.CheckBox uploadsupply;
        protected global::System.Web.UI.WebControls.CheckBox uploademployee;
        protected global::System.Web.UI.WebControls.ImageButton btn1;
    }
}
