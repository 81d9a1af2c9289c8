/*
 * Writes plain-text logs under a Log folder below WebRoot, one file per day and LogType. Callers
 * get a fresh TextLog from GetLogger, set Caption, append to Content and then call a WriteLog
 * method, which formats one entry and appends it through Write under a process-wide lock. Write
 * failures are swallowed, so logging never throws into callers.
 */
using System;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 日志类型：每天每种类型写一个文件
    /// </summary>
    public enum LogType
    {
        /// <summary>
        /// Each name is used verbatim in the file name; DB gives yyyy-MM-dd_DB.log.
        /// </summary>
        Day,
        All,
        DB,
        Debug,
        Error,
        ERROR,
        Exception,
        Fatal,
        Info,
        OuterEntityHandle,
        SyncLog,
        sys,
        Caution,
        Infomation,
        System,
        SyncError,
        文本Txt
    }

    /// <summary>
    /// 日志
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// 标题
        /// </summary>
        string Caption { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        StringHelper Content { get; }

        /// <summary>
        /// 写入当天的日志文件（LogType.Day）
        /// </summary>
        void WriteLog();

        /// <summary>
        /// 写入当天该类型的日志文件
        /// </summary>
        void WriteLog(LogType type);

        /// <summary>
        /// 写入异常及其堆栈（LogType.Exception）
        /// </summary>
        void WriteTraceLog(Exception ex);
    }

    /// <summary>
    /// 日志工厂：日志为网站根目录下 Log/ 中的文本文件（yyyy-MM-dd_类型.log）
    /// </summary>
    public static class LogHelper
    {
        private static readonly object fileLock = new object();

        /// <summary>
        /// 取得一个新的日志对象
        /// </summary>
        public static ILog GetLogger()
        {
            // A new object per call, so captions and content are never shared between callers.
            return new TextLog();
        }

        /// <summary>
        /// 网站根目录：站点内为站点物理目录，其他程序（bin/ 下的 exe）为 bin/ 的上一级
        /// </summary>
        internal static string WebRoot
        {
            get
            {
                if (HostingEnvironment.IsHosted) return HostingEnvironment.ApplicationPhysicalPath;
                // Outside a site the parent of the base directory is used; the trailing separator
                // is trimmed first because GetParent of a path ending in one returns that same
                // folder.
                string baseDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
                return Directory.GetParent(baseDir).FullName;
            }
        }

        internal static void Write(LogType type, string text)
        {
            string dir = Path.Combine(WebRoot, "Log");
            string file = Path.Combine(dir, DateTime.Now.ToString("yyyy-MM-dd") + "_" + type + ".log");
            // The lock only serializes writers within this process.
            lock (fileLock)
            {
                Directory.CreateDirectory(dir);
                // Written without a byte-order mark.
                File.AppendAllText(file, text, new UTF8Encoding(false));
            }
        }

        private class TextLog : ILog
        {
            private readonly StringHelper content = new StringHelper();

            public string Caption { get; set; }

            public StringHelper Content
            {
                get { return content; }
            }

            public void WriteLog()
            {
                WriteLog(LogType.Day);
            }

            public void WriteLog(LogType type)
            {
                try
                {
                    // Entry layout: the bracketed time and caption, a newline, the trimmed
                    // content, then a blank line before the next entry.
                    Write(type, string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}{3}{2}{2}", DateTime.Now, Caption, Environment.NewLine, content.ToString().TrimEnd()));
                }
                catch
                {
                    // 写日志失败不影响调用方
                }
            }

            public void WriteTraceLog(Exception ex)
            {
                // Content is never cleared, so writing the same log object again repeats earlier
                // text.
                content.AppendNewLine(ex.ToString());
                WriteLog(LogType.Exception);
            }
        }
    }
}
