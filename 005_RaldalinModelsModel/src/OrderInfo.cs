using System;
using System.Collections.Generic;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// 网店订单
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// 订单编号
        /// </summary>
        public string OrderID { get; set; }
        /// <summary>
        /// 退换货单ID
        /// </summary>
        public string RID { get; set; }
        /// <summary>
        /// 订单类型
        /// </summary>
        public string OrderType { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string TradeStatus { get; set; }
        /// <summary>
        /// 下单时间
        /// </summary>
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 会员编号
        /// </summary>
        public string MemberCode { get; set; }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string MemberIsType { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string KUserCode { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KtypeID { get; set; }
        /// <summary>
        /// 分支机构ID
        /// </summary>
        public string Stypeid { get; set; }
        /// <summary>
        /// 订单业务员
        /// </summary>
        public string Employee { get; set; }
        /// <summary>
        /// 收货人
        /// </summary>
        public string AddName { get; set; }
        /// <summary>
        /// 收货人手机
        /// </summary>
        public string AddMobile { get; set; }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string AddTel { get; set; }
        /// <summary>
        /// 收货地址
        /// </summary>
        public string AddAddr { get; set; }
        /// <summary>
        /// 买家留言
        /// </summary>
        public string BuyerMemo { get; set; }
        /// <summary>
        /// 配送方式
        /// </summary>
        public string DlyName { get; set; }
        /// <summary>
        /// 运费
        /// </summary>
        public decimal DlyFee { get; set; }
        /// <summary>
        /// 物流单号
        /// </summary>
        public string DlyNo { get; set; }
        /// <summary>
        /// 运单号
        /// </summary>
        public string TravelNo { get; set; }
        /// <summary>
        /// 送货时间
        /// </summary>
        public string DeliveryTime { get; set; }
        /// <summary>
        /// 支付方式
        /// </summary>
        public string PayName { get; set; }
        /// <summary>
        /// 支付状态
        /// </summary>
        public string PayStatus { get; set; }
        /// <summary>
        /// 订单的总价，折扣前
        /// </summary>
        public decimal ItemsFee { get; set; }
        /// <summary>
        /// 商品总数量
        /// </summary>
        public decimal ItemsQty { get; set; }
        /// <summary>
        /// 订单总金额
        /// </summary>
        public decimal FinalFee { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal PmtFee { get; set; }
        /// <summary>
        /// 优惠券金额
        /// </summary>
        public decimal CouponFaceValue { get; set; }
        /// <summary>
        /// 订单明细
        /// </summary>
        public List<OrderItemInfo> OrderItems { get; set; }
        /// <summary>
        /// 支付明细
        /// </summary>
        public List<OrderPays> OrderPays { get; set; }
        /// <summary>
        /// 浅复制
        /// </summary>
        public OrderInfo ShallowCopy()
        {
            return (OrderInfo)this.MemberwiseClone();
        }
    }
}
