namespace Raldalin.Models.Model
{
    /// <summary>
    /// 订单明细
    /// </summary>
    public class OrderItemInfo
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public GoodsInfo Goods { get; set; }
        /// <summary>
        /// 货品类型：0为实物商品，1为赠品
        /// </summary>
        public string GoodType { get; set; }
        /// <summary>
        /// 货品类型名称
        /// </summary>
        public string GoodTypeName { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal Total { get; set; }
        /// <summary>
        /// 成本
        /// </summary>
        public decimal Cost { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal PmtFee { get; set; }
        /// <summary>
        /// 优惠券金额
        /// </summary>
        public decimal CouponFaceValue { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public string Tax { get; set; }
        /// <summary>
        /// 含税单价
        /// </summary>
        public decimal PriceTax { get; set; }
        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal TotalTax { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string KUserCode { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KTypeID { get; set; }
        /// <summary>
        /// 重量
        /// </summary>
        public string Weight { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string ItemMemo { get; set; }
    }
}
