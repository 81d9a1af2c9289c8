/*
 * Converts loosely typed values, such as database fields, to int, decimal or DateTime, returning 0
 * or DateTime.MinValue instead of throwing.
 */
using System;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 类型转换：null、DBNull 或无法转换时返回默认值，不抛异常
    /// </summary>
    public static class ConvertHelper
    {
        /// <summary>
        /// 转为 int，失败得 0
        /// </summary>
        public static int ToInt32(object value)
        {
            int result;
            if (value == null || value is DBNull) return 0;
            if (int.TryParse(value.ToString().Trim(), out result)) return result;
            // Text that is not a plain integer goes through ToDecimal: "12.7" becomes 12 because
            // the cast truncates, and values outside int range give 0.
            decimal d = ToDecimal(value);
            return d >= int.MinValue && d <= int.MaxValue ? (int)d : 0;
        }

        /// <summary>
        /// 转为 decimal，失败得 0
        /// </summary>
        public static decimal ToDecimal(object value)
        {
            decimal result;
            if (value == null || value is DBNull) return 0m;
            if (value is decimal) return (decimal)value;
            string s = value.ToString().Trim();
            if (decimal.TryParse(s, out result)) return result;
            double d;
            // Double parsing accepts exponent forms like "1e5" that decimal.TryParse rejects with
            // its default style; the bound keeps the cast under decimal's maximum of about 7.9e28.
            if (double.TryParse(s, out d) && Math.Abs(d) < 7.9e28) return (decimal)d;
            return 0m;
        }

        /// <summary>
        /// 转为 DateTime，失败得 DateTime.MinValue
        /// </summary>
        public static DateTime ToDateTime(object value)
        {
            DateTime result;
            if (value == null || value is DBNull) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            // Parsing uses the current culture.
            return DateTime.TryParse(value.ToString().Trim(), out result) ? result : DateTime.MinValue;
        }
    }
}
