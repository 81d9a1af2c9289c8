/*
 * Distinguishes actual stock (0) from the mall's virtual stock (1), each labelled through a
 * DescriptionAttribute.
 */
using System.ComponentModel;

namespace Raldalin.Models.Model
{
    public enum ProductQtyEnum
    {
        /// <summary>
        /// 实际库存
        /// </summary>
        [Description("实际库存")]
        Qty =0,

        /// <summary>
        /// 商城虚拟库存
        /// </summary>
        [Description("商城虚拟库存")]
        VirtualQty  = 1
    }
}
