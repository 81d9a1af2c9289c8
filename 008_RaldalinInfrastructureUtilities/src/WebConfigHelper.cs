/*
 * Reads and writes appSettings and connection strings of the site's Web.config. Inside an ASP.NET
 * site it goes through WebConfigurationManager; elsewhere it opens Web.config under
 * LogHelper.WebRoot as a mapped exe configuration. Reads in that second case share one cached
 * Configuration, guarded by configLock and reopened when the file's last write time changes.
 * Writes open a fresh Configuration each time and take no lock.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Hosting;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 读写网站根目录的 Web.config：站点内用 WebConfigurationManager，
    /// 服务、设置工具和测试（bin/ 下的 exe）打开 bin/ 上一级的 Web.config
    /// </summary>
    public static class WebConfigHelper
    {
        private static bool InSite
        {
            // True inside an ASP.NET site, whether or not a request is being handled; false for
            // the exe programs that read the file by path.
            get { return HttpContext.Current != null || HostingEnvironment.IsHosted; }
        }

        private static readonly object configLock = new object();
        /// <summary>
        /// Cached copy of the file for reads outside a site, kept with its last write time; both
        /// are read and set only under configLock.
        /// </summary>
        private static Configuration webRootConfig;
        private static DateTime webRootConfigTime;

        /// <summary>
        /// bin/ 上一级的 Web.config（与 SyncDBtool.Tools.GetWebConfig 相同）
        /// </summary>
        private static Configuration OpenWebRootConfig()
        {
            ExeConfigurationFileMap file = new ExeConfigurationFileMap();
            file.ExeConfigFilename = WebRootConfigPath;
            return ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
        }

        private static string WebRootConfigPath
        {
            get { return Path.Combine(LogHelper.WebRoot, "Web.config"); }
        }

        /// <summary>
        /// 读用的 Web.config，文件改动后重新打开（调用方持有 configLock）
        /// </summary>
        private static Configuration GetWebRootConfig()
        {
            // A changed write time, for example after SetAppSetting saves, makes the next read
            // reopen the file, so values written by another process are seen.
            DateTime time = File.GetLastWriteTimeUtc(WebRootConfigPath);
            if (webRootConfig == null || time != webRootConfigTime)
            {
                webRootConfig = OpenWebRootConfig();
                webRootConfigTime = time;
            }
            return webRootConfig;
        }

        /// <summary>
        /// 取 appSettings 的值，没有该键时为 null
        /// </summary>
        public static string GetAppSetting(string key)
        {
            if (InSite) return WebConfigurationManager.AppSettings[key];
            lock (configLock)
            {
                KeyValueConfigurationElement setting = GetWebRootConfig().AppSettings.Settings[key];
                return setting == null ? null : setting.Value;
            }
        }

        /// <summary>
        /// 设置 appSettings 的值（没有则添加）并保存 Web.config
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            // Writes open their own Configuration and leave the cached read copy alone, which
            // picks up the saved file through its write time check. Minimal mode writes only the
            // changed settings.
            Configuration config = InSite ? WebConfigurationManager.OpenWebConfiguration("~") : OpenWebRootConfig();
            KeyValueConfigurationElement setting = config.AppSettings.Settings[key];
            if (setting == null) config.AppSettings.Settings.Add(key, value);
            else setting.Value = value;
            config.Save(ConfigurationSaveMode.Minimal);
        }

        /// <summary>
        /// 进销存软件版本（appSettings "Version"）
        /// </summary>
        public static string GetVersion()
        {
            return GetAppSetting("Version");
        }

        /// <summary>
        /// 取连接串配置，没有时为 null
        /// </summary>
        internal static ConnectionStringSettings GetConnectionString(string name)
        {
            if (InSite) return WebConfigurationManager.ConnectionStrings[name];
            lock (configLock)
            {
                return GetWebRootConfig().ConnectionStrings.ConnectionStrings[name];
            }
        }
    }
}
