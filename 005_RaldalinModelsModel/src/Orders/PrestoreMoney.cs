using System;

namespace Raldalin.Models.Model.Orders
{
    /// <summary>
    /// ERP预收款单
    /// </summary>
    public class PrestoreMoney
    {
        /// <summary>
        /// 单据ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 单据编号
        /// </summary>
        public string BillCode { get; set; }
        /// <summary>
        /// 往来单位ID
        /// </summary>
        public string BtypeID { get; set; }
        /// <summary>
        /// 分支机构ID
        /// </summary>
        public string StypeID { get; set; }
        /// <summary>
        /// 支付日期
        /// </summary>
        public DateTime checkTime { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal total { get; set; }
        /// <summary>
        /// 网店支付方式ID
        /// </summary>
        public string EcsPayID { get; set; }
        /// <summary>
        /// 网店支付方式名称
        /// </summary>
        public string EcsPayName { get; set; }
    }
}
