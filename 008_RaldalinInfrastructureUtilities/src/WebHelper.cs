/*
 * Wraps the current ASP.NET request (its URL, host and cookies), app-relative paths and JSON
 * parsing. The request members read HttpContext.Current, so they work only while a request is
 * handled.
 */
using System.Web;
using System.Web.Script.Serialization;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 站点请求相关工具
    /// </summary>
    public static class WebHelper
    {
        /// <summary>
        /// 当前请求的完整地址
        /// </summary>
        public static string URL
        {
            get { return HttpContext.Current.Request.Url.ToString(); }
        }

        /// <summary>
        /// 当前请求的主机名
        /// </summary>
        public static string Host
        {
            get { return HttpContext.Current.Request.Url.Host; }
        }

        /// <summary>
        /// 取 Cookie 值，没有时为空字符串
        /// </summary>
        public static string GetCookieValue(string name)
        {
            HttpCookie cookie = HttpContext.Current.Request.Cookies[name];
            // A missing cookie and a cookie without a value both give an empty string.
            return cookie == null || cookie.Value == null ? string.Empty : cookie.Value;
        }

        /// <summary>
        /// 把 "~/..." 解析为站点内的绝对路径；null 为空字符串
        /// </summary>
        public static string ResolveURL(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;
            // Only paths starting with ~ are resolved: in an application at /shop, "~/a.aspx"
            // becomes "/shop/a.aspx"; other text is returned as it is.
            return !url.StartsWith("~") ? url : VirtualPathUtility.ToAbsolute(url);
        }

        /// <summary>
        /// JSON 文本转为对象
        /// </summary>
        public static T JSONToObject<T>(string json)
        {
            return new JavaScriptSerializer().Deserialize<T>(json);
        }
    }
}
