namespace Raldalin.Models.Model
{
    /// <summary>
    /// 职员(etype)
    /// </summary>
    public class EmployeeInfo
    {
        /// <summary>
        /// 职员ID
        /// </summary>
        public string EtypeID { get; set; }
        /// <summary>
        /// 职员编号
        /// </summary>
        public string EUserCode { get; set; }
        /// <summary>
        /// 职员名称
        /// </summary>
        public string EFullName { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string ParID { get; set; }
        /// <summary>
        /// 子类数
        /// </summary>
        public string Soncount { get; set; }
        /// <summary>
        /// 部门ID
        /// </summary>
        public string Dtypeid { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// 软件里的记录ID
        /// </summary>
        public string _ID { get; set; }
    }
}
