/*
 * Points the ECSyncServer web-service proxy at the URL given to the constructor and turns off HTTP
 * keep-alive on each request it builds, so every call opens its own connection.
 */
using System;
using Raldalin.Services.Crm.EcWebService;
using System.Net;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 服务帮助类
    /// </summary>
    public class ServiceHelper:ECSyncServer
    {
        /// <summary>
        /// 初始化WebService帮助类
        /// </summary>
        /// <param name="url">WebService服务地址</param>
        public ServiceHelper(string url)
        {
            this.Url = url;
        }

        /// <summary>
        /// 关闭webservice请求的KeepAlive
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        protected override WebRequest GetWebRequest(Uri uri)
        {
            // The cast needs an http or https URL; any other scheme makes it throw
            // InvalidCastException.
            HttpWebRequest objWebRequest = (HttpWebRequest)base.GetWebRequest(uri);
            objWebRequest.KeepAlive = false;
            return objWebRequest;
        }
    }
}
