namespace Raldalin.Models.Model
{
    /// <summary>
    /// 订单支付明细
    /// </summary>
    public class OrderPays
    {
        /// <summary>
        /// 支付ID
        /// </summary>
        public string PayId { get; set; }
        /// <summary>
        /// 支付方式编号
        /// </summary>
        public string PayNo { get; set; }
        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string PayName { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public decimal PayMoney { get; set; }
    }
}
