/*
 * Snapshots the database file, the shop stub's xml files and the length of each shop log when
 * constructed. Dispose puts the xml files and database back. Calls and WaitCalls read only the log
 * bytes written since then. Use it in a using block, or the snapshot is never restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace UnitTest
{
    /// <summary>
    /// 测试现场：保存数据库文件、网店替身存的数据和各方法日志的长度，结束时还原数据库和网店数据
    /// </summary>
    public sealed class Stand : IDisposable
    {
        /// <summary>
        /// The trailing separator is trimmed because GetParent on a path ending in one returns that
        /// same directory.
        /// </summary>
        public static readonly string WebRoot = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\')).FullName;
        public static readonly string ShopData = Path.GetFullPath(Path.Combine(WebRoot, "..", "stubs", "shop", "App_Data"));
        static readonly string DbFile = Path.Combine(WebRoot, "App_Data", "ERPDB.db");

        readonly byte[] db = File.ReadAllBytes(DbFile);
        readonly Dictionary<string, long> logs;
        readonly Dictionary<string, byte[]> shop;

        public Stand()
        {
            Directory.CreateDirectory(ShopData);
            // Log lengths are keyed by bare file name, so Calls(method) matches method + ".log". A
            // log created later has no entry, so Calls reads it from 0.
            logs = Directory.GetFiles(ShopData, "*.log").ToDictionary(f => Path.GetFileNameWithoutExtension(f), f => new FileInfo(f).Length);
            shop = Directory.GetFiles(ShopData, "*.xml").ToDictionary(f => f, f => File.ReadAllBytes(f));
        }

        /// <summary>
        /// 放进网店自己的数据（如 Orders、Returns：顾客下的订单、退货）
        /// </summary>
        public void Place(string kind, string xml)
        {
            File.WriteAllText(Path.Combine(ShopData, kind + ".xml"), xml);
        }

        /// <summary>
        /// 开始以来网店收到的 method 调用（日志新增部分）
        /// </summary>
        public string Calls(string method)
        {
            string file = Path.Combine(ShopData, method + ".log");
            if (!File.Exists(file)) return "";
            byte[] all = File.ReadAllBytes(file);
            long from;
            logs.TryGetValue(method, out from);
            return Encoding.UTF8.GetString(all, (int)from, all.Length - (int)from);
        }

        /// <summary>
        /// 等到网店收到 method 调用（后台线程里的任务）
        /// </summary>
        public string WaitCalls(string method)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, and then returns whatever is
            // there, possibly "".
            for (int i = 0; i < 100 && Calls(method) == ""; i++) System.Threading.Thread.Sleep(100);
            return Calls(method);
        }

        public void Dispose()
        {
            // Xml files written during the test, such as by Place, are deleted before the
            // originals are rewritten. Logs are left as they are.
            foreach (string file in Directory.GetFiles(ShopData, "*.xml")) if (!shop.ContainsKey(file)) File.Delete(file);
            foreach (var file in shop) File.WriteAllBytes(file.Key, file.Value);
            File.WriteAllBytes(DbFile, db);
        }
    }
}
