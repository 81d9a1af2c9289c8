namespace Raldalin.Models.Model.Software
{
    /// <summary>
    /// 经营范围
    /// </summary>
    public class BusinessScopeInfo
    {
        /// <summary>
        /// 经营范围ID
        /// </summary>
        public string LtypeID { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 类型编号
        /// </summary>
        public string TypeCode { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string TypeName { get; set; }
    }
}
