/*
 * Serializable record for one category entry: ID, user code, full name, Soncount, a parent
 * reference in ParID and a status, all strings with plain wrappers and no checks.
 */
using System;

namespace Raldalin.Models.Model
{
    [Serializable]
    public class StypeInfo
    {
        private string _typeid;
        private string _suserCode;
        private string _sfullName;
        /// <summary>
        /// Kept as a string rather than an int, so no arithmetic happens here, and nothing updates
        /// it when other entries change.
        /// </summary>
        private string _soncount;
        private string _parid;
        private string _status;
        /// <summary>
        /// Empty constructor, so every field stays null until its setter runs.
        /// </summary>
        public StypeInfo()
        { }
        #region Model
        /// <summary>
        /// 该商品类别标识,唯一
        /// </summary>
        public string StypeID
        {
            set { _typeid = value; }
            get { return _typeid; }
        }
        /// <summary>
        /// 用户编码
        /// </summary>
        public string SUserCode
        {
            set { _suserCode = value; }
            get { return _suserCode; }
        }
        /// <summary>
        /// 全名
        /// </summary>
        public string SFullName
        {
            set { _sfullName = value; }
            get { return _sfullName; }
        }
        /// <summary>
        /// Plain string wrapper; the class never derives this value from other data.
        /// </summary>
        public string Soncount
        {
            set { _soncount = value; }
            get { return _soncount; }
        }
        /// <summary>
        /// 商品类别的上级的商品类型标识
        /// </summary>
        public string ParID
        {
            // Not checked against any StypeID, so a missing, empty or self-referencing parent is
            // stored without complaint.
            set { _parid = value; }
            get { return _parid; }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public string Status
        {
            // A string, not an int or enum, so any value can be stored.
            set { _status = value; }
            get { return _status; }
        }
        #endregion Model
    }
}
