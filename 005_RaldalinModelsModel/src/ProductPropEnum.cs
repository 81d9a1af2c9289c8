using System;
using System.ComponentModel;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// Zero, Weight, is the default when nothing is chosen. The Description text is the label to
    /// show.
    /// </summary>
    public enum ProductPropEnum
    {
        /// <summary>
        /// 商品重量
        /// </summary>
        [Description("商品重量")]
        Weight = 0,

        /// <summary>
        /// 商品条码
        /// </summary>
        [Description("商品条码")]
        BarCode = 1,

        /// <summary>
        /// 商品型号
        /// </summary>
        [Description("商品型号")]
        Type = 2,

        /// <summary>
        /// 商品产地
        /// </summary>
        [Description("商品产地")]
        Area = 3
    }
}
