/*
 * SOAP client for the GateWay.asmx authorization service. The constructor takes its address from
 * the CrmGateWayUrl appSetting through WebConfigHelper, and each method sends its arguments as one
 * wrapped document-literal call and returns the first reply value as text.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Services.Crm.Gataway
{
    /// <summary>
    /// 授权服务 GateWay.asmx 的客户端，地址取 Web.config 的 CrmGateWayUrl
    /// </summary>
    [WebServiceBinding(Name = "GateWaySoap", Namespace = "http://tempuri.org/")]
    public class GateWay : SoapHttpClientProtocol
    {
        public GateWay()
        {
            // The address is read once per instance, so a changed setting reaches only clients
            // made after the change.
            this.Url = WebConfigHelper.GetAppSetting("CrmGateWayUrl");
        }

        [SoapDocumentMethod("http://tempuri.org/UserLogin", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string UserLogin(string uname, string upwd)
        {
            return (string)this.Invoke("UserLogin", new object[] { uname, upwd })[0];
        }

        /// <summary>
        /// In wrapped style the request elements are named after this method's parameters, so
        /// renaming one, such as RaldalinURL, changes the XML the service receives.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/CheckAppkey", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string CheckAppkey(string appkey, string appsecret, string RaldalinURL, string SoftVersion, string softVersionName, string softServerIP, string softServerDB, string softServerUID, string softServerPWD)
        {
            return (string)this.Invoke("CheckAppkey", new object[] { appkey, appsecret, RaldalinURL, SoftVersion, softVersionName, softServerIP, softServerDB, softServerUID, softServerPWD })[0];
        }
    }
}
