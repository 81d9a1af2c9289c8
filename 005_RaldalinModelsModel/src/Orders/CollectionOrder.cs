namespace Raldalin.Models.Model.Orders
{
    ///<summary>
    ///收款单实体
    ///</summary>
    public class CollectionOrder
    {
        /// <summary>
        /// 订单id
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string payCode { get; set; }
        /// <summary>
        /// 支付方式名称
        /// </summary>
        public string payName { get; set; }
        /// <summary>
        /// 支付金额
        /// </summary>
        public string payed { get; set; }
        /// <summary>
        /// wms编码
        /// </summary>
        public string btypeid { get; set; }
        /// <summary>
        /// 支付方式是否已同步，只有1型支付方式有此节点，0:未，1:已
        /// </summary>
        public string isPaySync { get; set; }
    }
}
