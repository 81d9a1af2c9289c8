/*
 * Keeps a per-app-key product configuration XML file, returns it through a cache, and signs
 * request parameters for an external order service. GetConfigXDoc is the entry point: on a cache
 * miss it calls ReadConfigXML, which writes a default file if none exists, and both use
 * GetFilePath so the same path is read, written and passed to the cache. SaveXDoc writes the
 * edited document to that path and drops the cache entry, so the next GetConfigXDoc call loads the
 * saved file. CreateSign and FormatGoodsProps are independent string helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Raldalin.Infrastructure.Utilities;
using System.Web;

namespace Raldalin.Business.Sync.BsCode
{
    public class CommonDo
    {
        #region static XDocument GetConfigXDoc(string appKeyStr)
        /// <summary>
        /// 获取配置文档，优先从cache读取
        /// </summary>
        /// <param name="appKeyStr"></param>
        public static XDocument GetConfigXDoc(string appKeyStr)
        {
            // The cache key is built the same way in SaveXDoc; the two must match or a saved
            // change would stay hidden behind the old cached copy.
            String key = appKeyStr + "_ConfigXML";
            XDocument xDoc = null;
            if (CacheHelper.Contains(key))
            {
                xDoc = CacheHelper.GetCache<XDocument>(key);
            }
            else
            {
                xDoc = ReadConfigXML(appKeyStr);
                // The file path is passed along with the document when it is cached.
                CacheHelper.SetCache<XDocument>(key, xDoc, GetFilePath(appKeyStr));
            }
            return xDoc;
        } 
        #endregion

        #region 读取配置文件ProductConfigXML.xml XDocument ReadConfigXML
        /// <summary>
        /// 读取配置文件ProductConfigXML.xml
        /// </summary>
        /// <returns></returns>
        private static XDocument ReadConfigXML(string appKeyStr)
        {
            // When the file is missing, a default is built and saved so later loads find it on
            // disk.
            var strFile = GetFilePath(appKeyStr);
            if (System.IO.File.Exists(strFile) == false)
            {
                XDocument xdoc = new XDocument();
                // Each of the 14 default elements holds its own name as its value and gets
                // checked="1" in the loop below.
                XElement xel = new XElement("Config");
                xel.Add(new XElement("ProductName", "ProductName"));
                xel.Add(new XElement("Weight", "Weight"));
                xel.Add(new XElement("BarCode", "BarCode"));
                xel.Add(new XElement("Type", "Type"));
                xel.Add(new XElement("Area", "Area"));
                xel.Add(new XElement("Unit", "Unit"));
                xel.Add(new XElement("BigUnit", "BigUnit"));
                xel.Add(new XElement("BigUnit2", "BigUnit2"));
                xel.Add(new XElement("BigUnit3", "BigUnit3"));
                xel.Add(new XElement("Price", "Price"));
                xel.Add(new XElement("MktPrice", "MktPrice")); 
                xel.Add(new XElement("CostPrice", "CostPrice"));
                xel.Add(new XElement("Qty", "Qty"));
                xel.Add(new XElement("VirtualQty", "VirtualQty"));
                foreach (XElement el in xel.Elements())
                {
                    el.SetAttributeValue("checked", "1");
                }
                xdoc.Add(xel);
                xdoc.Save(strFile);
                return xdoc;
            }
            else
            {
                return XDocument.Load(strFile);
            }
        }
        /// <summary>
        /// 调用GetFilePath(),统一获取配置文件路径
        /// </summary>
        /// <param name="appKeyStr"></param>
        /// <returns></returns>
        public static String GetFilePath(string appKeyStr)
        {
            // Uses a "bin" subfolder of the application base directory when it exists, otherwise
            // the base directory itself; for app key "k" the file name is
            // "k_ProductConfigXML.xml".
            String appPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin");
            if (System.IO.Directory.Exists(appPath))
            {
                return System.IO.Path.Combine(appPath, appKeyStr + "_ProductConfigXML.xml");
            }
            else
            {
                return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, appKeyStr + "_ProductConfigXML.xml");
            }
        } 
        #endregion

        #region 保存配置文件ProductConfigXML.xml
        /// <summary>
        /// 更新cache和配置文件
        /// </summary>
        /// <param name="xDoc"></param>
        public static void SaveXDoc(XDocument xDoc, string appKeyStr)
        {
            // Writes to disk first, then removes the cache entry so GetConfigXDoc reloads the new
            // content.
            xDoc.Save(GetFilePath(appKeyStr));
            String key = appKeyStr+"_ConfigXML";
            CacheHelper.RemoveCache(key);
        }
        #endregion

        #region 生成发送至旺店通的业务数据签名
        /// <summary>
        /// 生成发送至旺店通的业务数据签名
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="secret"></param>
        /// <returns></returns>
        public static string CreateSign(IDictionary<string, string> parameters, string secret)
        {
            // This removes "sign" from the caller's own dictionary, not from a copy.
            parameters.Remove("sign");
            IDictionary<string, string> dictionary =
                new SortedDictionary<string, string>(parameters);
            var paramEnum = dictionary.GetEnumerator();
            StringBuilder query = new StringBuilder(secret);
            while (paramEnum.MoveNext())
            {
                string key = paramEnum.Current.Key;
                string value = paramEnum.Current.Value;
                // Entries with an empty key or value are left out of the signed string.
                if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
                {
                    query.Append(key).Append(value);
                }
            }
            // The string is wrapped in the secret at both ends; secret "s" with {b:"2", a:"1",
            // c:""} gives "sa1b2s".
            query.Append(secret);
            MD5 md5 = MD5.Create();
            byte[] bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(query.ToString()));
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                String hex = bytes[i].ToString("X");
                // Pads single-digit bytes so each takes two uppercase hex characters (0x0A gives
                // "0A"), making a 32-character result.
                if (hex.Length == 1)
                {
                    result.Append("0");
                }
                result.Append(hex);
            }
            return result.ToString();
        }
        #endregion

        #region 生成商品规格返回
        /// <summary>
        /// 生成商品规格返回
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static String FormatGoodsProps(string source)
        {
            if (string.IsNullOrEmpty(source)) return "";
            string p = source;
            // Expects semicolon-separated entries, each with at least four colon-separated fields,
            // and keeps only the fourth field.
            string[] ypSplit = p.Split(';');
            StringBuilder sb = new StringBuilder();
            foreach (var item in ypSplit)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    var tpSplit = item.Split(':');
                    if (sb.ToString() != "") sb.Append(" 、 ");
                    sb.Append(tpSplit[3]);
                }
            }
            // "a:b:c:Red;d:e:f:Large" yields "(Red 、 Large)"; input with no non-empty entries
            // yields "".
            return (string.IsNullOrEmpty(sb.ToString())) ? "" : "(" + sb + ")";
        }
        #endregion

    }
}
