namespace Raldalin.Models.Model.Products
{
    /// <summary>
    /// 颜色
    /// </summary>
    public class Color
    {
        /// <summary>
        /// 颜色ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string BarCode { get; set; }
    }
}
