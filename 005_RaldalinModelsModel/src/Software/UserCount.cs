/*
 * Serializable record holding a dealer code, total and existing user counts and a status, each
 * property a plain wrapper over one private field.
 */
using System;

namespace Raldalin.Models.Model.Software
{
    [Serializable]
    public class UserCount
    {
        /// <summary>
        /// Null until set; the empty constructor assigns nothing.
        /// </summary>
        private string _DealerLimit;
        private int _totaluser;
        private int _existinguser;
        private int _status;

        public UserCount()
        { }
        #region Model
        /// <summary>
        /// 商经销商编号(代码)，应用程序初始化会员体系时要求输入
        /// </summary>
        public string dealerLimit
        {
            set { _DealerLimit = value; }
            get { return _DealerLimit; }
        }
        /// <summary>
        /// 可创建用户数总数
        /// </summary>
        public int totalUser
        {
            // No relation between totalUser and existingUser is enforced, so existingUser can
            // exceed totalUser and either one can be negative.
            set { _totaluser = value; }
            get { return _totaluser; }
        }
        /// <summary>
        /// 现有用户数总数
        /// </summary>
        public int existingUser
        {
            set { _existinguser = value; }
            get { return _existinguser; }
        }
        /// <summary>
        /// 状态
        /// </summary>
        public int Status
        {
            // Defaults to 0, so an unset status cannot be told apart from an explicit 0.
            set { _status = value; }
            get { return _status; }
        }
        #endregion Model
    }
}
