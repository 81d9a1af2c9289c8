namespace Raldalin.Models.Model
{
    /// <summary>
    /// 仓库(ktype)
    /// </summary>
    public class KtypeInfo
    {
        /// <summary>
        /// 仓库ID
        /// </summary>
        public string KtypeID { get; set; }
        /// <summary>
        /// 仓库编号
        /// </summary>
        public string KUserCode { get; set; }
        /// <summary>
        /// 仓库名称
        /// </summary>
        public string KFullName { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string ParID { get; set; }
        /// <summary>
        /// 子类数
        /// </summary>
        public string Soncount { get; set; }
        /// <summary>
        /// 分支机构ID
        /// </summary>
        public string StypeID { get; set; }
        /// <summary>
        /// 分支机构记录ID
        /// </summary>
        public string SID { get; set; }
        /// <summary>
        /// 软件里的记录ID
        /// </summary>
        public string _ID { get; set; }
    }
}
