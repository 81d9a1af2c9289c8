namespace Raldalin.Models.Model
{
    /// <summary>
    /// 商品规格及库存(按仓库)
    /// </summary>
    public class GoodsInfo
    {
        /// <summary>
        /// 网店规格ID
        /// </summary>
        public string GoodsID { get; set; }
        /// <summary>
        /// 商品ID(ptypeid)
        /// </summary>
        public string ProductID { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string ProductNo { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 规格属性
        /// </summary>
        public string Props { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string ColorName { get; set; }
        /// <summary>
        /// 尺寸
        /// </summary>
        public string SizeName { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal Qty { get; set; }
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KTypeID { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string KUserCode { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string KFullName { get; set; }
        /// <summary>
        /// 是否商品类别
        /// </summary>
        public string IsProductClass { get; set; }
        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string ProductClassName { get; set; }
        /// <summary>
        /// 浅复制
        /// </summary>
        public GoodsInfo ShallowCopy()
        {
            return (GoodsInfo)this.MemberwiseClone();
        }
    }
}
