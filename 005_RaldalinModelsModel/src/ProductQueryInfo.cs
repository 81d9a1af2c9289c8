namespace Raldalin.Models.Model
{
    /// <summary>
    /// 商品查询条件
    /// </summary>
    public class ProductQueryInfo
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string Productname { get; set; }
        /// <summary>
        /// 商品类别ID
        /// </summary>
        public string ProductClass { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string ProductStock { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string StockCode { get; set; }
    }
}
