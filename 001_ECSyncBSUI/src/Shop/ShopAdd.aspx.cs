/*
 * Adds a new online shop binding. On the first request, Page_Load sets a flag when the configured
 * version string contains one of a fixed set of markers. On the add button, btn_Click reads the
 * key, secret, hidden ID fields, checkboxes and options from the form, and sends the key with the
 * server settings from app settings to the gateway's CheckAppkey. The encrypted reply is decrypted
 * and parsed; when it reports success, a ShopInfo is filled and saved through RaldalinSqlDo, then
 * the selected product classes and stock branches are saved and the user is sent to the shop list.
 * Rejections show a browser alert, and exceptions are only logged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.Sync.BsCode;
namespace ECSyncBS.UI.Shop
{
    public partial class ShopAdd : PageBase
    {
        #region event
        /// <summary>
        /// Becomes "1" only in Page_Load on the first request. A postback gets a new page instance
        /// and returns before the check, so there it stays "0".
        /// </summary>
        public string iserp = "0";
        /// <summary>
        /// Holds the configured version only after a first-request Page_Load; on postbacks it stays
        /// empty.
        /// </summary>
        public string vers = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            // The version check runs only on the first GET, not on the postback raised by the add
            // button.
            if (IsPostBack) return;
            vers = Raldalin.Infrastructure.Utilities.WebConfigHelper.GetVersion();
            // This is a substring test on each marker. For example, a version containing
            // "ERP_V3II815" also contains "ERP_V3II81", so either marker sets the flag.
            if (vers.Contains("A8") || vers.Contains("QP") || vers.Contains("ERP_V3II_Top_90") || vers.Contains("ERP_V3II815") || vers.Contains("ERP_V3II82") || vers.Contains("ERP_V3II81") || vers.Contains("ERP_V3_V90_SP6") || vers.Contains("ERP_V3_II_V91") || vers.Contains("ERP_A8_V91") || vers.Contains("ERP_V3_II_V91_SP1"))
            {
                iserp = "1";
            }
        }
        #region 添加网店
        /// <summary>
        /// Handles the add button. It validates the required IDs, verifies the key with the gateway
        /// and persists the shop, in that order. It redirects only when every step succeeds.
        /// </summary>
        protected void btn_Click(object sender, EventArgs e)
        {
            //授权KEY或密钥
            string appkey = this.appkey.Text.Trim();//授权key
            string appsecret = this.appsecret.Text.Trim();//授权密钥
            //仓库ID，操作员ID，客户ID，部门ID
            string btypeID = hidbtypid.Value;

            string etypeID = hidetypeid.Value;
            string ktypeID = hidktypeid.Value;
            string dtypeID = hiddtypeid.Value;
            string stypeID = hidstypeid.Value;

            // btypeID, etypeID and ktypeID must all be non-empty; otherwise the handler ends
            // without any message. dtypeID and stypeID are optional and get a default below.
            if (!ValidationHelper.IsNullOrEmpty(btypeID) && !ValidationHelper.IsNullOrEmpty(etypeID) && !ValidationHelper.IsNullOrEmpty(ktypeID))
            {
                // Each checkbox is turned into the string "1" or "0", the form ShopInfo stores
                // these flags in.
                string downorderstatus1 = this.downorderstatus1.Checked ? "1" : "0";//下载已发货订单
                string downorderstatus2 = this.downorderstatus2.Checked ? "1" : "0";//下载已取消订单
                string downorderstatus3 = this.downorderstatus3.Checked ? "1" : "0";//下载未付款订单
                string rewriteorder = this.rewriteorder.Checked ? "1" : "0";//是否允许重新导入已同步的订单
                string uploaduser = this.uploaduser.Checked ? "1" : "0";//上传会员信息
                string uploadcustomer = this.uploadcustomer.Checked ? "1" : "0";//上传客户信息
                string syncstocksmount = this.syncstocksmount.Checked ? "1" : "0";
                string uploadsupply = this.uploadsupply.Checked ? "1" : "0";//上传供应商信息
                string downloadorder = this.downloadorder.Checked ? "1" : "0";//导单

                string jingshouren = this.jingshouren.Checked ? "1" : "0";
                string orderno = this.orderno.Checked ? "1" : "0";
                string peisong = this.peisong.Checked ? "1" : "0";
                string shouhuoren = this.shouhuoren.Checked ? "1" : "0";
                string shouhuorenaddress = this.shouhuorenaddress.Checked ? "1" : "0";
                string shouhuorenmobile = this.shouhuorenmobile.Checked ? "1" : "0";
                string shouhuorentel = this.shouhuorentel.Checked ? "1" : "0";
                string whichshop = this.whichshop.Checked ? "1" : "0";
                string wuliufee = this.wuliufee.Checked ? "1" : "0";
                string yundanhao = this.yundanhao.Checked ? "1" : "0";
                string uploademployee = this.uploademployee.Checked ? "1" : "0";
                string uploadproduct = this.uploadproduct.Checked ? "1" : "0";
                string uploadstock = this.uploadstock.Checked ? "1" : "0";
                string payname = this.payname.Checked ? "1" : "0";

                string synccuxiaoprice = this.synccuxiaoprice.Checked ? "1" : "0";
                string syncpricetrack = this.syncpricetrack.Checked ? "1" : "0";
                string syncprice = this.syncprice.Checked ? "1" : "0";
               

                // The selected value of the order-type drop-down is stored as-is.
                string softordertype = this.softordertype.SelectedValue;//下载单据类型

                // These creation modes are fixed at "2" for every new shop. No form control
                // changes them.
                string newuser = "2";//系统开通时会员同步方式    1：允许新增会员到商店注册网  2：仅仅关联已有会员  3：禁止新增
                string newcustomer = "2";//系统开通时客户同步方式  1：允许新增客户到商店注册网  2：仅仅关联已有客户  3：禁止新增
                string newsupply = "2";//系统开通时供应商同步方式  1：允许新增供应商到商店注册网  2：仅仅关联已有供应商  3：禁止新增
                string newproduct = "2";//系统开通时商品同步方式  1：允许新增商品到商店注册网  2：仅仅关联已有商品  3：禁止新增
                string newstockmount = "2";//系统开通时库存量同步方式   1：允许新增商品到商店注册网   2：仅仅关联已有商品   3：禁止新增
                string newcuxiaoprice = "2";//系统开通时促销价同步方式  1：允许新增商品到商店注册网  2：仅仅关联已有商品  3：禁止新增
                string newpricetrack = "2";//系统开通时调价单同步方式   1：允许新增商品到商店注册网   2：仅仅关联已有商品   3：禁止新增

                string downloadtuihuodan = this.downloadtuihuodan.Checked ? "1" : "0";//下载退货单
                string rebacktuihuodan = this.rebacktuihuodan.Checked ? "1" : "0";//回传退货单

                string downyushoukuandan = this.downyushoukuandan.Checked ? "1" : "0";//下载预收款单

                // The tax text is taken untrimmed and unvalidated.
                string importordertax = this.importordertax.Text;

                try
                {
                    // The gateway call below needs the site URL, the version and the database
                    // server settings, all read from configuration.
                    CrmGateWay gateAway = new CrmGateWay();
                    string url = Raldalin.Infrastructure.Utilities.WebHelper.URL;
                    string version = "";
                    string versionName = "";
                    string serverip = "";
                    string serverdb = "";
                    string serveruid = "";
                    string serverpwd = "";
                    version = WebConfigHelper.GetVersion();
                    versionName = WebConfigHelper.GetAppSetting("VersionName");
                    serverip = WebConfigHelper.GetAppSetting("ServerIP");
                    serverdb = WebConfigHelper.GetAppSetting("ServerDB");
                    serveruid = WebConfigHelper.GetAppSetting("ServerUid");
                    serverpwd = WebConfigHelper.GetAppSetting("ServerPwd");
                    // CheckAppkey returns an encrypted string. It is DES-decrypted first and only
                    // then parsed as JSON.
                    string serverstring = gateAway.CheckAppkey(appkey, appsecret, url, version, versionName, serverip, serverdb, serveruid, serverpwd);
                    serverstring = Raldalin.DESEncrypt.DESEncrypt.Decrypt(serverstring);
                    BaseApiKeyInfo baseApiKeyInfo = new BaseApiKeyInfo();
                    // The parsed object replaces the empty instance created on the previous line.
                    baseApiKeyInfo = WebHelper.JSONToObject<BaseApiKeyInfo>(serverstring);
                    // Only the exact text "success" proceeds. If result is null, ToString throws,
                    // and the catch below logs it without alerting the user.
                    if (baseApiKeyInfo.result.ToString() == "success")
                    {
                        ShopInfo shopInfo = new ShopInfo();
                        shopInfo.AppKey = appkey;
                        shopInfo.AppSecret = appsecret;
                        shopInfo.BtypeID = btypeID;
                        shopInfo.EtypeID = etypeID;
                        shopInfo.KtypeID = ktypeID;
                        // An empty stype ID falls back to "00001"; the department ID below uses
                        // the same default.
                        if (ValidationHelper.IsNullOrEmpty(stypeID) || stypeID == "")
                        {
                            shopInfo.StypeID = "00001";
                        }
                        else
                        {
                            shopInfo.StypeID = stypeID;
                        }
                        if (ValidationHelper.IsNullOrEmpty(dtypeID) || dtypeID == "")
                        {
                            shopInfo.DtypeID = "00001";
                        }
                        else
                        {
                            shopInfo.DtypeID = dtypeID;
                        }
                        // Shop code, name and URL come from the gateway reply, not from the form.
                        shopInfo.ShopCode = baseApiKeyInfo.shoptype.ToString();
                        shopInfo.ShopName = baseApiKeyInfo.shopname;
                        shopInfo.ShopUrl = baseApiKeyInfo.shopurl;
                        shopInfo.downorderstatus1 = downorderstatus1;
                        shopInfo.downorderstatus2 = downorderstatus2;
                        shopInfo.downorderstatus3 = downorderstatus3;
                        shopInfo.jingshouren = jingshouren;
                        shopInfo.orderno = orderno;
                        shopInfo.peisong = peisong;
                        shopInfo.shouhuoren = shouhuoren;
                        shopInfo.shouhuorenaddress = shouhuorenaddress;
                        shopInfo.shouhuorenmobile = shouhuorenmobile;
                        shopInfo.shouhuorentel = shouhuorentel;
                        shopInfo.whichshop = whichshop;
                        shopInfo.wuliufee = wuliufee;
                        shopInfo.yundanhao = yundanhao;
                        // Every new shop starts with the same fixed LastSyncTime string.
                        shopInfo.LastSyncTime = "2010-1-1";
                        shopInfo.downloadorder = downloadorder;
                        shopInfo.rewriteorder = rewriteorder;
                        shopInfo.softordertype = softordertype;
                        shopInfo.syncstocksmount = syncstocksmount;
                        shopInfo.uploadcustomer = uploadcustomer;
                        shopInfo.uploademployee = uploademployee;
                        shopInfo.uploaduser = uploaduser;
                        shopInfo.uploadsupply = uploadsupply;
                        shopInfo.uploadproduct = uploadproduct;
                        shopInfo.uploadstock = uploadstock;
                        shopInfo.synccuxiaoprice = synccuxiaoprice;
                        shopInfo.syncpricetrack = syncpricetrack;
                        shopInfo.downloadtuihuodan = downloadtuihuodan;
                        shopInfo.rebacktuihuodan = rebacktuihuodan;

                        shopInfo.downyushoukuandan = downyushoukuandan;
                        //加入系统开启时的会员，供应商，客户，商品的同步方式
                        shopInfo.newuser = newuser;
                        shopInfo.newcustomer = newcustomer;
                        shopInfo.newsupply = newsupply;
                        shopInfo.newproduct = newproduct;

                        shopInfo.newstockmount = newstockmount;
                        shopInfo.newcuxiaoprice = newcuxiaoprice;
                        shopInfo.newpricetrack = newpricetrack;
                        

                        //如果类别ID为null时为所有类别
                        if (hidproductClassids.Value.Trim().Length > 0)
                            shopInfo.productclassids = Raldalin.Infrastructure.Utilities.StringHelper.LostStr(hidproductClassids.Value.Trim(), ",");
                        else
                            shopInfo.productclassids = "";

                        // Both the product class list and the branch list pass through
                        // StringHelper.LostStr with a comma. An empty hidden field stores ""
                        // instead.
                        if (hidStockBranchIds.Value.Trim().Length > 0)
                            shopInfo.StockBranchIDs = Raldalin.Infrastructure.Utilities.StringHelper.LostStr(hidStockBranchIds.Value.Trim(), ",");
                        else
                            shopInfo.StockBranchIDs = "";

                        // Underscores are removed from the stored branch list. For example,
                        // "_01,_02" becomes "01,02". This happens before the list is saved below.
                        shopInfo.StockBranchIDs = shopInfo.StockBranchIDs.Replace("_", "");

                        shopInfo.syncprice = syncprice;
                        shopInfo.importordertax = importordertax;
                        shopInfo.payname = payname;

                        // A false result from EditShop is shown as a wrong or already-used key.
                        // The class and branch selections are saved only after the shop itself is
                        // saved, each through a fresh RaldalinSqlDo.
                        if (new RaldalinSqlDo().EditShop(shopInfo) == true)
                        {
                            new RaldalinSqlDo().SaveSelectProductClass(shopInfo.productclassids);
                            new RaldalinSqlDo().SaveSelectProductStockBranch(shopInfo.StockBranchIDs);
                            // Passing false lets the response finish normally instead of aborting
                            // the thread; the method then returns.
                            Response.Redirect("~/UI/Shop/ShopManager.aspx", false);
                        }
                        else
                        {
                            // The alert says the key or secret is wrong or already in use.
                            Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>alert('授权key或密钥填写不正确或已被使用');</script>");
                            return;
                        }
                    }
                    else
                    {
                        // The gateway did not report success; the alert says the key or secret is
                        // wrong.
                        Page.ClientScript.RegisterStartupScript(GetType(), "ok", "<script>alert('授权key或密钥填写不正确');</script>");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the gateway, decryption, parsing or saving is logged with
                    // its message only. The user stays on the page with no alert.
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "添加网店";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog();
                }
            }
        }
        #endregion
        #endregion
    }
}
