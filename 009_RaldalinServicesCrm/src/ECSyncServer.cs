/*
 * SOAP client for the mall sync service: RouterRest sends an interface name with key/value pairs
 * (DictionaryEntry) as one wrapped document-literal call and returns the reply text; no Url is set
 * here, so callers set it first.
 */
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Raldalin.Services.Crm.EcWebService
{
    /// <summary>
    /// 商城同步接口 {shopurl}/ECSync/index.asmx 的客户端
    /// </summary>
    [WebServiceBinding(Name = "ECSyncServerSoap", Namespace = "http://tempuri.org/")]
    public class ECSyncServer : SoapHttpClientProtocol
    {
        /// <summary>
        /// 路由接口：method 为接口名称，params 为签名后的参数
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/RouterRest", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string RouterRest(string method, DictionaryEntry[] @params)
        {
            // Invoke returns the reply's values in an array whose first item is the method's
            // return value.
            object[] results = this.Invoke("RouterRest", new object[] { method, @params });
            return (string)results[0];
        }
    }

    /// <summary>
    /// 接口参数（键、值）
    /// </summary>
    [XmlType(Namespace = "http://tempuri.org/")]
    public class DictionaryEntry
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
