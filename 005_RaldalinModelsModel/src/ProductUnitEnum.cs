using System.ComponentModel;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// The first extra unit is named BigUnit, not BigUnit1. Each BigUnitN still has value N, for
    /// example BigUnit3 is 3.
    /// </summary>
    public enum ProductUnitEnum
    {
        /// <summary>
        /// 基础单位
        /// </summary>
        [Description("基础单位")]
        Unit = 0,

        /// <summary>
        /// 辅助单位1
        /// </summary>
        [Description("辅助单位1")]
        BigUnit = 1,

        /// <summary>
        /// 辅助单位2
        /// </summary>
        [Description("辅助单位2")]
        BigUnit2 = 2,

        /// <summary>
        /// 辅助单位3
        /// </summary>
        [Description("辅助单位3")]
        BigUnit3 = 3
    }
}
