/*
 * Records one member top-up entry. It holds who made it (user ID, type ID, code, name and member
 * type), how much, a description, when, a serial number and a top-up order number. It is a plain
 * data holder: each property reads and writes its private field with no validation. The amount in
 * BMoney is kept as a string, and Createtime is the only property with a non-string type, a
 * DateTime.
 */
using System;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// [Serializable] lets serializers that rely on this attribute persist the private fields as
    /// they are named.
    /// </summary>
    [Serializable]
    public class WebUserChargeLog
    {
        #region Model
        private string _uid;
        private string _userid;
        private string _btypeid;
        private string _usercode;
        private string _username;
        private string _usertype;
        private string _description;
        private string _bmoney;
        /// <summary>
        /// DateTime is a value type, so _createtime can never be null and holds DateTime.MinValue
        /// until it is set.
        /// </summary>
        private DateTime _createtime;
        private string _serialnumber;
        private string _paytypenumber;
        /// <summary>
        /// UID is the only property without a summary, and it is a separate value from UserID,
        /// which identifies the member.
        /// </summary>
        public string UID
        {
            set { _uid = value; }
            get { return _uid; }
        }
        /// <summary>
        /// 会员ID
        /// </summary>
        public string UserID
        {
            set { _userid = value; }
            get { return _userid; }
        }
        /// <summary>
        /// 会员属性ID
        /// </summary>
        public string BtypeID
        {
            set { _btypeid = value; }
            get { return _btypeid; }
        }
        /// <summary>
        /// 会员代码
        /// </summary>
        public string UserCode
        {
            set { _usercode = value; }
            get { return _usercode; }
        }
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName
        {
            set { _username = value; }
            get { return _username; }
        }
        /// <summary>
        /// 会员类型
        /// </summary>
        public string UserType
        {
            set { _usertype = value; }
            get { return _usertype; }
        }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description
        {
            set { _description = value; }
            get { return _description; }
        }
        /// <summary>
        /// 充值金额
        /// </summary>
        public string BMoney
        {
            // The amount stays text, so any sum or comparison first needs it parsed into a number.
            set { _bmoney = value; }
            get { return _bmoney; }
        }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime Createtime
        {
            set { _createtime = value; }
            get { return _createtime; }
        }
        /// <summary>
        /// 流水号
        /// </summary>
        public string SerialNumber
        {
            set { _serialnumber = value; }
            get { return _serialnumber; }
        }
        /// <summary>
        /// 充值订单号
        /// </summary>
        public string PayTypeNumber
        {
            set { _paytypenumber = value; }
            get { return _paytypenumber; }
        }
        #endregion Model

    }
}
