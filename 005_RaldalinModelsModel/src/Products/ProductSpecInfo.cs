namespace Raldalin.Models.Model.Products
{
    /// <summary>
    /// 已设置规格的商品
    /// </summary>
    public class ProductSpecInfo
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
        /// 商品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string ProductSpec { get; set; }
        /// <summary>
        /// 网店商品编号
        /// </summary>
        public string ShopProductNo { get; set; }
        /// <summary>
        /// 网店商品名称
        /// </summary>
        public string ShopProductName { get; set; }
    }
}
