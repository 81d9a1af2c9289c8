using System;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// 促销价
    /// </summary>
    public class CXPrice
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
        /// 开始日期
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// 促销价
        /// </summary>
        public string PromotePrice { get; set; }
        /// <summary>
        /// 职员ID
        /// </summary>
        public string EtypeId { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KtypeId { get; set; }
    }
}
