/*
 * Creates the database helper for the sync code and chooses its kind from the configured Version
 * setting. GetSoftDB reads the setting once, caches it in a static field, asks IsSQLServer2000
 * whether that code is in its fixed list, and passes the answer to DataFactory.CreateDataBase.
 */
using System;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo
{
    /// <summary>
    /// 数据库上下文，用于获取数据库连接
    /// </summary>
    public class DatabaseContext
    {
        /// <summary>
        /// Holds the cached Version setting; it stays null until first read, and it is read again
        /// on each call for as long as the setting comes back null.
        /// </summary>
        private static string version = null;
        /// <summary>
        /// 获取普通数据库连接
        /// </summary>
        /// <returns></returns>
        public static IDataBase GetSoftDB()
        {
            try
            {
                if (version == null)
                {
                    version = WebConfigHelper.GetAppSetting("Version");
                }
                bool isSQLServer2000 = IsSQLServer2000(version);
                return DataFactory.CreateDataBase(isSQLServer2000);
            }
            catch (Exception e)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "=数据库连接不正确=";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog();
                // Failures are logged and returned as null, so callers receive null instead of an
                // exception.
                return null;
            }
        }

        public static bool IsSQLServer2000(string version)
        {
            bool bol = false;
            // Matching is exact and case-sensitive; any code not listed, including null, gives
            // false.
            switch (version)
            {
                case "GRASP_BZ_V41":
                case "HHNETV40":
                case "HH2+92":
                case "HH2+101":
                case "HH2++101":
                case "HH2+1011":
                case "HH2+102":
                case "HH2+103":
                case "HH2103":
                case "HH2105":
                case "HH21051":
                case "HH2106":
                case "HH2++92":
                case "HH2++1001":
                case "HH2Top1001":
                case "ERP_V3_II_60":
                case "ERP_V3_40":
                case "CMSQ2++98":
                case "CMSQ2++110":
                case "CMSQ2+111":
                case "FZ_S_II+45":
                case "FZ_S_II+_Top51":
                case "FZ_NET_II61":
                case "FZ_S_II+_Top551":
                case "FZ_S_II+_Top55":
                case "FZ_S_II+_Top541":
                case "FZ_S_II+_Top54":
                case "FZ_S_II_J_531":
                case "FZ_S_II_top_53":
                case "FZ_S_II_top_52":
                case "FZ_S_II_51":
                case "FZ_NET_II_top_62":
                case "FZ_NET_II_top_66":
                case "QF_2008_V50":
                case "QF_II_top_V711":
                     bol = true;
                     break;
                default:
                    bol = false;
                    break;
            }
            return bol;
        }
    }
}
