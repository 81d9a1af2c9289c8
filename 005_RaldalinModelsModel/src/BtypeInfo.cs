namespace Raldalin.Models.Model
{
    /// <summary>
    /// 往来单位(btype)
    /// </summary>
    public class BtypeInfo
    {
        /// <summary>
        /// 往来单位ID
        /// </summary>
        public string BtypeID { get; set; }
        /// <summary>
        /// 往来单位编号
        /// </summary>
        public string BUserCode { get; set; }
        /// <summary>
        /// 往来单位名称
        /// </summary>
        public string BFullName { get; set; }
        /// <summary>
        /// 父类ID
        /// </summary>
        public string ParID { get; set; }
        /// <summary>
        /// 子类数
        /// </summary>
        public string Soncount { get; set; }
        /// <summary>
        /// 软件里的记录ID
        /// </summary>
        public string _ID { get; set; }
    }
}
