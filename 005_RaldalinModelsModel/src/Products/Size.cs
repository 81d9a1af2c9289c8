namespace Raldalin.Models.Model.Products
{
    /// <summary>
    /// 尺码
    /// </summary>
    public class Size
    {
        /// <summary>
        /// 尺码ID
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
