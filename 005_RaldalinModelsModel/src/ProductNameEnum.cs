/*
 * Selects between a product's full name (0) and its short name (1), each labelled through a
 * DescriptionAttribute.
 */
using System.ComponentModel;

namespace Raldalin.Models.Model
{
    public enum ProductNameEnum
    {
        /// <summary>
        /// 商品名称
        /// </summary>
        [Description("商品名称")]
        ProductName = 0,

        /// <summary>
        /// 商品简称
        /// </summary>
        [Description("商品简称")]
        ShortName = 1
    }
}
