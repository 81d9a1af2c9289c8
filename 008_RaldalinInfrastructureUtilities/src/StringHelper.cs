/*
 * Builds text such as SQL statements in one StringBuilder per instance. Append and AppendNewLine
 * add to it and return the same instance, so calls chain, and ToString reads the result. The
 * static members trim one trailing separator and make a time-plus-random string, and the extension
 * methods only forward to StringHelper and ConvertHelper.
 */
using System.Text;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 字符串拼接（SQL 语句、日志内容）及字符串工具
    /// </summary>
    public class StringHelper
    {
        private readonly StringBuilder builder = new StringBuilder();

        /// <summary>
        /// 追加文本；带参数时按 string.Format 格式化
        /// </summary>
        public StringHelper Append(string value, params object[] args)
        {
            // string.Format runs only when arguments are given, so braces in text without
            // arguments stay as they are: Append("{0}") adds "{0}", while Append("id={0}", 5) adds
            // "id=5".
            builder.Append(args != null && args.Length > 0 ? string.Format(value, args) : value);
            return this;
        }

        /// <summary>
        /// 追加文本并换行
        /// </summary>
        public StringHelper AppendNewLine(string value, params object[] args)
        {
            Append(value, args);
            builder.AppendLine();
            return this;
        }

        public override string ToString()
        {
            return builder.ToString();
        }

        /// <summary>
        /// 去掉字符串末尾的分隔符（如 "1,2," 得 "1,2"）
        /// </summary>
        public static string LostStr(string value, string separator)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(separator)) return value;
            // Only one separator is removed: "1,2,," with "," gives "1,2,", and "1,2" is returned
            // unchanged.
            return value.EndsWith(separator) ? value.Substring(0, value.Length - separator.Length) : value;
        }

        /// <summary>
        /// 当前时间加随机数的字符串，如 2024-01-02-130405123-4567（用作单据号）
        /// </summary>
        public static string DateTimeRandomString
        {
            // Local time to the millisecond, then a dash and a four-digit number from 1000 to
            // 9999.
            get { return System.DateTime.Now.ToString("yyyy-MM-dd-HHmmssfff") + "-" + new System.Random().Next(1000, 10000); }
        }
    }

    /// <summary>
    /// 字符串扩展方法
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// 去掉字符串末尾的分隔符，同 StringHelper.LostStr
        /// </summary>
        public static string LostStr(this string value, string separator)
        {
            return StringHelper.LostStr(value, separator);
        }

        /// <summary>
        /// 转为 decimal，同 ConvertHelper.ToDecimal
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            return ConvertHelper.ToDecimal(value);
        }

        /// <summary>
        /// 转为 DateTime，同 ConvertHelper.ToDateTime
        /// </summary>
        public static System.DateTime ToDateTime(this string value)
        {
            return ConvertHelper.ToDateTime(value);
        }
    }
}
