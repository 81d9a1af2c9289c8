using System.ComponentModel;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// Values are explicit. Each PrePriceN equals N plus 2, so PrePrice1 is 3 and PrePrice10 is 12.
    /// Price, at zero, is the default for an unset field. Inserting a member without fixing the
    /// numbers would shift every preset after it.
    /// </summary>
    public enum ProductPriceEnum
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [Description("零售价")]
        Price = 0,

        /// <summary>
        /// 最高售价
        /// </summary>
        [Description("最高售价")]
        MktPrice = 1,

        /// <summary>
        /// 预设进价1
        /// </summary>
        [Description("预设进价1")]
        CostPrice = 2,

        /// <summary>
        /// 预设售价1
        /// </summary>
        [Description("预设售价1")]
        PrePrice1 = 3,

        /// <summary>
        /// 预设售价2
        /// </summary>
        [Description("预设售价2")]
        PrePrice2 = 4,

        /// <summary>
        /// 预设售价3
        /// </summary>
        [Description("预设售价3")]
        PrePrice3 = 5,

        /// <summary>
        /// 预设售价4
        /// </summary>
        [Description("预设售价4")]
        PrePrice4 = 6,

        /// <summary>
        /// 预设售价5
        /// </summary>
        [Description("预设售价5")]
        PrePrice5 = 7,

        /// <summary>
        /// 预设售价6
        /// </summary>
        [Description("预设售价6")]
        PrePrice6 = 8,

        /// <summary>
        /// 预设售价7
        /// </summary>
        [Description("预设售价7")]
        PrePrice7 = 9,

        /// <summary>
        /// 预设售价8
        /// </summary>
        [Description("预设售价8")]
        PrePrice8 = 10,

        /// <summary>
        /// 预设售价9
        /// </summary>
        [Description("预设售价9")]
        PrePrice9 = 11,

        /// <summary>
        /// 预设售价10
        /// </summary>
        [Description("预设售价10")]
        PrePrice10 = 12
    }
}
