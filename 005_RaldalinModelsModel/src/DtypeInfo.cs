namespace Raldalin.Models.Model
{
    /// <summary>
    /// 部门(dtype)
    /// </summary>
    public class DtypeInfo
    {
        /// <summary>
        /// 部门ID
        /// </summary>
        public string DtypeID { get; set; }
        /// <summary>
        /// 部门编号
        /// </summary>
        public string DUserCode { get; set; }
        /// <summary>
        /// 部门名称
        /// </summary>
        public string DFullName { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string ParID { get; set; }
        /// <summary>
        /// 子类数
        /// </summary>
        public string Soncount { get; set; }
    }
}
