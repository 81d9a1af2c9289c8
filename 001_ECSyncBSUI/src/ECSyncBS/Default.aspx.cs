/*
 * Login page. Page_Load serves only a notice until the IsSetting app setting is "1".
 * btnLogin_Click sends the trimmed user name and password to the gateway's Login call. It
 * DES-decrypts the reply and parses it as JSON into BaseUserInfo. On "success" it stores the
 * DES-encrypted user name in the mgr_log_name cookie, which other pages read for their greeting
 * and expire on logout. It then moves to the index page; any other result shows the returned msg
 * in a client-side error hint.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Raldalin.Business.Sync.BsCode;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.DESEncrypt;

namespace ECSyncBS
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (IsPostBack) return;

            // Any value other than "1" ends the response here with the notice.
            if (WebConfigHelper.GetAppSetting("IsSetting") != "1")
            {
                Response.Write("全程通还未配置");
                Response.End();
                return;
            }
        }
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            string username = UserName.Text.Trim();
            string pwd = Password.Text.Trim();

            string result = "";
            // This first try covers only the gateway call; if it throws, the user gets a
            // connection error hint and nothing else runs.
            try
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "测试1";
                log.WriteLog(LogType.Info);

                CrmGateWay crm = new CrmGateWay();

                log.Caption = "测试2";
                log.WriteLog(LogType.Info);

                result = crm.Login(username, pwd);
                log.Caption = "测试3";
                log.WriteLog(LogType.Info);

                log.Content.Append(result);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "登录返回的用户信息失败-无法访问全程通授权接口";
                log.Content.Append(ex.Message);
                log.WriteLog(LogType.Info);
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'无法访问全程通授权接口，请与366ec客服联系'});});</script>");
                return;
            }

            try
            {
                BaseUserInfo user = new BaseUserInfo();
                // Decryption and JSON parsing share the second try, so a malformed reply is logged
                // with the decrypted text but shows the user no hint.
                result = DESEncrypt.Decrypt(result);
                user = WebHelper.JSONToObject<BaseUserInfo>(result);

                if (user.result.ToString() == "success")
                {
                    HttpContext.Current.Response.Cookies["mgr_log_name"].Value = DESEncrypt.Encrypt(username);
                    // The sign-in cookie lasts one day.
                    HttpContext.Current.Response.Cookies["mgr_log_name"].Expires = DateTime.Now.AddDays(1);
                    // Passing false keeps Redirect from ending the response with a thread abort,
                    // which the surrounding catch would otherwise trap and log.
                    Response.Redirect("~/ui/index.aspx", false);
                }
                else
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "登录失败";
                    log.Content.AppendNewLine(result);
                    log.WriteLog(LogType.Error);
                    this.Page.ClientScript.RegisterStartupScript(this.GetType(), "ok", "<script>$(function(){Ecshop.Tool.Hint.Error({info:'" + user.msg + "'});});</script>");
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "登录返回的用户信息转换对象失败";
                log.Content.Append(ex.Message);
                log.Content.Append("解密后出来的字符串：{0}", result);
                log.WriteLog(LogType.Info);
            }
        }
    }
}
