/*
 * Wraps the shared HttpRuntime cache, which also works outside a site, with file-based expiry on
 * writes and type-checked reads.
 */
using System.Web;
using System.Web.Caching;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 进程内缓存（HttpRuntime.Cache，站点外也可用）
    /// </summary>
    public static class CacheHelper
    {
        /// <summary>
        /// 是否有该键的缓存
        /// </summary>
        public static bool Contains(string key)
        {
            return HttpRuntime.Cache[key] != null;
        }

        /// <summary>
        /// 取缓存，没有时为 default(T)
        /// </summary>
        public static T GetCache<T>(string key)
        {
            object value = HttpRuntime.Cache[key];
            // A missing key or a value of another type gives default(T) rather than an invalid
            // cast.
            return value is T ? (T)value : default(T);
        }

        /// <summary>
        /// 写缓存，文件 fileName 改动时缓存失效
        /// </summary>
        public static void SetCache<T>(string key, T value, string fileName)
        {
            // Insert rejects null values, so null is skipped and any earlier entry under the key
            // stays.
            if (value == null) return;
            HttpRuntime.Cache.Insert(key, value, new CacheDependency(fileName));
        }

        /// <summary>
        /// 移除缓存
        /// </summary>
        public static void RemoveCache(string key)
        {
            HttpRuntime.Cache.Remove(key);
        }
    }
}
