using System;

namespace Raldalin.Infrastructure.Utilities
{
    /// <summary>
    /// 数据校验
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// null、DBNull 或空字符串时为 true
        /// </summary>
        public static bool IsNullOrEmpty(this object value)
        {
            return value == null || value is DBNull || value.ToString().Length == 0;
        }

        /// <summary>
        /// 是否为整数
        /// </summary>
        public static bool IsInt(string value)
        {
            int result;
            return int.TryParse(value, out result);
        }

        /// <summary>
        /// null 或只含空格（如 " "）时返回 DBNull.Value（作为 SQL 参数值），否则返回原字符串（"" 原样返回）
        /// </summary>
        public static object CheckSingleSpace(this string value)
        {
            return value == null || (value.Length > 0 && value.Trim().Length == 0) ? (object)DBNull.Value : value;
        }

        /// <summary>
        /// 不是数字（含 null、空、只含空格）时返回 DBNull.Value，否则返回 decimal 值
        /// </summary>
        public static object CheckSingleSpaceToDecimal(this string value)
        {
            decimal result;
            return decimal.TryParse(value, out result) ? (object)result : DBNull.Value;
        }
    }
}
