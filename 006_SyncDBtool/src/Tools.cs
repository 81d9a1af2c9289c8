/*
 * Reads and writes appSettings and the connection string in a Web.config that sits outside the
 * application's base directory, and supplies fixed tables of software series and products. Every
 * configuration getter and setter reopens the file through GetWebConfig, so nothing is cached and
 * a value saved by a setter is seen by the next read. Series codes tie the tables together:
 * GetSoftVersionTypes lists the codes, GetSoftTypeByVersionName maps a product display name to a
 * code, and GetSoftNamesByType turns a code into that series' product keys and display names.
 */
using System.Collections.Generic;
using System.Configuration;

namespace SyncDBtool
{
    /// <summary>
    /// 工具类
    /// </summary>
    public class Tools
    {
        #region 操作 AppSettings
        /// <summary>
        /// 获取WEB.Config
        /// </summary>
        public static System.Configuration.Configuration GetWebConfig()
        {
            // BaseDirectory normally ends with a separator, which decides how far up the next line
            // climbs.
            string currentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // With a base of C:\app\bin\, GetParent returns C:\app\bin because of the trailing
            // separator, and .Parent gives C:\app, so the file read is C:\app\Web.config, one
            // level above the base directory.
            string appPath = System.IO.Path.Combine(System.IO.Directory.GetParent(currentPath).Parent.FullName, @"Web.config");
            ExeConfigurationFileMap file = new ExeConfigurationFileMap();
            file.ExeConfigFilename = appPath;
            // The file map lets an arbitrary path be opened as if it were an executable's
            // configuration, and ConfigurationUserLevel.None skips any per-user files.
            return ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None);
        }
        /// <summary>
        /// 获取appSettings配置节
        /// </summary>
        private static AppSettingsSection GetAppSettingsSection(Configuration configuration)
        {
            string sectionName = "appSettings";
            // The section is cast straight to AppSettingsSection, so a section of another type
            // under this name would throw.
            return (AppSettingsSection)configuration.GetSection(sectionName);
        }
        /// <summary>
        /// 获取配置参数
        /// </summary>
        public static string GetAppSetting(string attrName)
        {
            Configuration configuration = GetWebConfig();
            AppSettingsSection appSettings = GetAppSettingsSection(configuration);
            // The settings indexer returns null for an unknown key, so a missing key throws
            // NullReferenceException here rather than returning null.
            return appSettings.Settings[attrName].Value;
        }

        /// <summary>
        /// 设置配置参数
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            Configuration configuration = GetWebConfig();
            AppSettingsSection appSettings = GetAppSettingsSection(configuration);
            // Only keys that already exist can be set; a missing key throws on this line and
            // nothing is added or saved.
            appSettings.Settings[key].Value = value;
            // Minimal mode writes back only the properties that changed.
            configuration.Save(ConfigurationSaveMode.Minimal);
        }
        #endregion

        #region 操作SQL ConnectionString

        public static string GetConnectionString()
        {
            Configuration configuration = GetWebConfig();
            // Reads the entry named SyncToolDB; if it is absent, the indexer returns null and this
            // line throws.
            return configuration.ConnectionStrings.ConnectionStrings["SyncToolDB"].ConnectionString;
        }

        public static void SetConnectionString(string connection)
        {
            Configuration configuration = GetWebConfig();
            // As with appSettings, the SyncToolDB entry must already exist, because this line does
            // not create it.
            configuration.ConnectionStrings.ConnectionStrings["SyncToolDB"].ConnectionString = connection;
            configuration.Save(ConfigurationSaveMode.Minimal);
        }
        #endregion

        /// <summary>
        /// 获取软件系列
        /// </summary>
        public static Dictionary<string, string> GetSoftVersionTypes()
        {
            // Each call builds a new dictionary, so callers may change it freely; its keys are the
            // same codes that GetSoftTypeByVersionName returns and GetSoftNamesByType accepts.
            Dictionary<string, string> types = new Dictionary<string, string>()
            {
                 {"V3","分销ERP V3系列"}
                ,{"A8","分销ERP A8系列" }
              , {"FZ","服装系列" }
              , {"CMSQ","财贸双全系列" }
              , {"HH","辉煌系列" }
              , {"Other","其他系列" }
            };
            return types;
        }
        /// <summary>
        /// 通过系列名称获取系列简称
        /// </summary>
        public static string GetSoftTypeByVersionName(string versionName)
        {
            // Order matters: the first substring match wins, so a name holding both "A8" and "V3"
            // maps to A8; "ERP V3" keeps other series' "V3.x" versions out of V3. Matching is
            // case-sensitive, and a null versionName throws.
            if (versionName.Contains("A8"))
                return "A8";
            if (versionName.Contains("ERP V3"))
                return "V3";
            if (versionName.Contains("服装"))
                return "FZ";
            if (versionName.Contains("财贸双全"))
                return "CMSQ";
            if (versionName.Contains("辉煌"))
                return "HH";
            // Any name matching none of the tests, including an empty string, falls back to Other.
            return "Other";

        }
        /// <summary>
        /// 获取软件名称
        /// </summary>
        public static Dictionary<string, string> GetSoftNamesByType(string typeName)
        {
            // Each call builds a fresh dictionary; a null or unknown typeName matches no case and
            // returns it empty.
            var dic = new Dictionary<string, string>();
            switch (typeName)
            {
                // Keys are product identifiers and values are display names; Add throws on a
                // duplicate key, so keys must stay unique within each case.
                case "V3":
                    dic.Add("ERP_V3_40", "分销ERP V3 4.0");
                    dic.Add("ERP_V3_II_60", "分销ERP V3II 6.0");
                    dic.Add("ERP_V3II81", "分销ERP V3II 8.1");
                    dic.Add("ERP_V3II815", "分销ERP V3II 8.15");
                    dic.Add("ERP_V3II82", "分销ERP V3II 8.2");
                    dic.Add("ERP_V3II_Top_90", "分销ERP V3II top 9.0");
                    dic.Add("ERP_V3_V90_SP6", "分销ERP V3  V9.0 SP6");
                    dic.Add("ERP_V3_II_V91", "分销ERP V3 II 9.1");
                    dic.Add("ERP_V3_II_V91_SP1", "分销ERP V3 II 9.1 SP1");
                    dic.Add("ERP_V3_II_V92", "分销ERP V3 II 9.2");
                    dic.Add("ERP_V3_II_V93", "分销ERP V3 II 9.3");
                    dic.Add("ERP_V3_II_V94", "分销ERP V3 II 9.4");
                    dic.Add("ERP_V3_II_V95", "分销ERP V3 II 9.5");
                    dic.Add("ERP_V3_II_V96", "分销ERP V3 II 9.6");
                    dic.Add("ERP_V3_II_V97", "分销ERP V3 II 9.7");
                    dic.Add("ERP_V3_II_V98", "分销ERP V3 II 9.8");
                    dic.Add("ERP_V3_II_V988", "分销ERP V3 II 9.8.8");
                    break;
                // Every A8 display name below contains A8, so passing it to
                // GetSoftTypeByVersionName maps back to A8, just as each V3 name above contains
                // ERP V3.
                case "A8":
                    dic.Add("ERP_A8_V37", "分销ERP A8 V3.7");
                    dic.Add("ERP_A8_2011V61", "分销ERP A82011 V6.1");
                    dic.Add("ERP_A8_2011R1V63", "分销ERP A82011R1 V6.3");
                    dic.Add("ERP_A8_2011V81", "分销ERP A8 2011 V8.1");
                    dic.Add("ERP_A8_V82", "分销ERP A8  V8.2");
                    dic.Add("ERP_A8_V90", "分销ERP A8  V9.0");
                    dic.Add("ERP_A8_V90_SP5", "分销ERP A8  V9.0 SP5");
                    dic.Add("ERP_A8_V91", "分销ERP A8  V9.1");
                    dic.Add("ERP_A8_V92", "分销ERP A8  V9.2");
                    dic.Add("ERP_A8_V93", "分销ERP A8  V9.3");
                    dic.Add("ERP_A8_V94", "分销ERP A8  V9.4");
                    dic.Add("ERP_A8_V95", "分销ERP A8  V9.5");
                    dic.Add("ERP_A8_V96", "分销ERP A8  V9.6");
                    dic.Add("ERP_A8_V97", "分销ERP A8  V9.7");
                    dic.Add("ERP_A8_V98", "分销ERP A8  V9.8");
                    dic.Add("ERP_A8_V988", "分销ERP A8  V9.8.8");
                    dic.Add("ERP_A8_V991", "分销ERP A8  V9.9.1");
                    break;

                // Each display name in this list contains the term that GetSoftTypeByVersionName
                // tests for this series, so the names map back to FZ.
                case "FZ":
                    dic.Add("FZ_S_II+45", "服装S II+ 4.5");
                    dic.Add("FZ_S_II_51", "服装S II V5.1");
                    dic.Add("FZ_S_II+_Top51", "服装S II+ Top 5.1");
                    dic.Add("FZ_S_II_top_52", "服装S II Top V5.2");
                    dic.Add("FZ_S_II_top_53", "服装S II Top V5.3");
                    dic.Add("FZ_S_II_J_531", "服装S II + V5.3.1");
                    dic.Add("FZ_S_II+_Top54", "服装S II+ top 5.4");
                    dic.Add("FZ_S_II+_Top541", "服装S II+ top 5.41");
                    dic.Add("FZ_S_II+_Top55", "服装S II V5.5");
                    dic.Add("FZ_S_II+_Top551", "服装S II V5.51");
                    dic.Add("FZ_S_II+_Top85", "服装S II V8.5");
                    dic.Add("FZ_NET_II61", "服装 NET II 6.1");
                    dic.Add("FZ_NET_II_top_62", "服装 NET II Top 6.2");
                    dic.Add("FZ_NET_II_top_66", "服装 NET II Top 6.6");
                    dic.Add("FZ_NET_II_top_81", "服装 NET II Top 8.1");
                    dic.Add("FZ_NET_II_top_82", "服装 NET II Top 8.2");
                    dic.Add("FZ_NET_II_top_83", "服装 NET II Top 8.3");
                    dic.Add("FZ_NET_II_top_90", "服装 NET II Top 9.0");
                    dic.Add("FZ_NET_II_top_97", "服装 NET II Top 9.7");
                    break;

                // These display names all contain the term tested for CMSQ and none contain A8 or
                // ERP V3, so each maps back to CMSQ.
                case "CMSQ":
                    dic.Add("CMSQ2++110", "财贸双全Ⅱ++V11.0");
                    dic.Add("CMSQ2++98", "财贸双全Ⅱ++V9.8");
                    dic.Add("CMSQ2+111", "财贸双全Top+V11.1");
                    dic.Add("CMSQ2_Top+120", "财贸双全 II Top+V12.0");
                    dic.Add("CMSQ2_Top+130", "财贸双全 II Top+V13.0");
                    dic.Add("CMSQ2_Top+135", "财贸双全 II Top+V13.5");
                    dic.Add("CMSQ2_Top+140", "财贸双全 II Top+V14.0");
                    dic.Add("CMSQ2_Top+145", "财贸双全 II Top+V14.5");
                    dic.Add("CMSQ2_Top+148", "财贸双全 II Top+V14.8");
                    dic.Add("CMSQ2_Top+158", "财贸双全 II Top+V15.8");
                    dic.Add("CMSQ2_Top+165", "财贸双全 II Top+V16.5");
                    dic.Add("CMSQ2_Top+170", "财贸双全 II Top+V17.0");
                    dic.Add("CMSQ2_Top+175", "财贸双全 II Top+V17.5");
                    dic.Add("CMSQ_NET_130", "财贸双全 NET 13.0");
                    dic.Add("CMSQ_NET_135", "财贸双全 NET 13.4");
                    dic.Add("CMSQ_NET_140", "财贸双全 NET 14.0");
                    dic.Add("CMSQ_NET_145", "财贸双全 NET 14.5");
                    dic.Add("CMSQ_NET_148", "财贸双全 NET 14.8");
                    dic.Add("CMSQ_NET_158", "财贸双全 NET 15.8");
                    dic.Add("CMSQ_NET_170", "财贸双全 NET 17.0");
                    break;

                // These display names all contain the term tested for HH, so each maps back to HH.
                case "HH":
                    dic.Add("HHNETV40", "辉煌NET V4.0");
                    dic.Add("HH2+92", "辉煌Ⅱ+ 9.2");
                    dic.Add("HH2++92", "辉煌Ⅱ++ 9.2");
                    dic.Add("HH2++1001", "辉煌Ⅱ++10.01");
                    dic.Add("HH2Top1001", "辉煌II Top 10.01");
                    dic.Add("HH2+101", "辉煌II+10.1");
                    dic.Add("HH2++101", "辉煌II++10.1");
                    dic.Add("HH2+1011", "辉煌II+10.11");
                    dic.Add("HH2+102", "辉煌II+10.2");
                    dic.Add("HH2103", "辉煌II Top 10.3");
                    dic.Add("HH2+103", "辉煌II+Top 10.3");
                    dic.Add("HH2105", "辉煌II++10.5");
                    dic.Add("HH21051", "辉煌II++10.51");
                    dic.Add("HH2106", "辉煌II Top 10.6");
                    dic.Add("HH2111", "辉煌II Top 11.1");
                    dic.Add("HH2125", "辉煌II Top 12.5");
                    dic.Add("HH2128", "辉煌II Top 12.8");
                    dic.Add("HH131", "辉煌II Top 13.1");
                    dic.Add("HH132", "辉煌II Top 13.2");

                    break;

                // The first display name contains V3 but not ERP V3, and none of these names
                // contains another series' term, so they all map back to Other.
                case "Other":
                    dic.Add("QP_3S_V31", "汽配汽修3S  V3.1");
                    dic.Add("QF_2008_V50", "千方百剂2008 V50");
                    dic.Add("QF_II_top_V711", "千方百剂二代TOP v7.1.1");
                    dic.Add("GRASP_BZ_V41", "标准版V4.1");
                    dic.Add("GM_T8_Top111", "工贸版T8TOP11.1");
                    dic.Add("GM_T9_Top111", "工贸版T9TOP11.1");
                    dic.Add("GM_T9_Top158", "工贸版T9TOP15.8");

                    break;

            }
            return dic;
        }
    }
}
