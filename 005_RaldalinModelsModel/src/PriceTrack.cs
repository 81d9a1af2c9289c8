using System;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// 调价记录(客户的商品价格)
    /// </summary>
    [Serializable]
    public class PriceTrack
    {
        /// <summary>
        /// 商品ID
        /// </summary>
        public string PtypeID { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 客户ID
        /// </summary>
        public string BtypeID { get; set; }
        /// <summary>
        /// 客户编号
        /// </summary>
        public string BUserCode { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public string SalePrice { get; set; }
        /// <summary>
        /// 分支机构ID
        /// </summary>
        public string Stypeid { get; set; }
        /// <summary>
        /// 单位ID
        /// </summary>
        public string UnitID { get; set; }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string UnitName { get; set; }
        /// <summary>
        /// 单位换算率
        /// </summary>
        public string UnitRate { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
    }
}
