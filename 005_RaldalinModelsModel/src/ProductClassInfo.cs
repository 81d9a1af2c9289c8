namespace Raldalin.Models.Model
{
    /// <summary>
    /// 商品类别或仓库分支(树的一个节点)
    /// </summary>
    public class ProductClassInfo
    {
        /// <summary>
        /// 类别ID
        /// </summary>
        public string ClassID { get; set; }
        /// <summary>
        /// 类别名称
        /// </summary>
        public string ClassName { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string Parid { get; set; }
    }
}
