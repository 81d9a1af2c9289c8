/*
 * One balance movement: an amount with its type, comment, date string and bill code, plus the
 * balance before and after, with money held as decimal.
 */
using System;

namespace Raldalin.Models.Model
{
    [Serializable]
    public class UserChargeDetail
    {
        /// <summary>
        /// decimal keeps currency amounts in base 10, so values such as 0.1 do not gain binary
        /// rounding error.
        /// </summary>
        decimal _totalmoney;
        /// <summary>
        /// A string with no link to the sign of TotalMoney, so whether an amount is a charge or a
        /// top-up depends on how the caller reads this value.
        /// </summary>
        string _chargetype;
        string _comment;
        /// <summary>
        /// A string that is never parsed here.
        /// </summary>
        string _billdate;
        /// <summary>
        /// PreMoney, TotalMoney and LaterMoney are independent. With PreMoney 100 and TotalMoney
        /// 30, LaterMoney stays 0 until set; nothing computes 130 or 70.
        /// </summary>
        decimal _premoney;
        decimal _latermoney;
        string _billcode;
        /// <summary>
        ///消费或充值金额
        /// </summary>
        public decimal TotalMoney
        {
            get { return _totalmoney; }
            set
            {
                _totalmoney = value;
            }
        }
        /// <summary>
        /// 消费或充值类型
        /// </summary>
        public string ChargeType
        {
            get { return _chargetype; }
            set
            {
                _chargetype = value;
            }
        }
        /// <summary>
        /// 备注,如果行未消费商品的名称
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
            }
        }
        /// <summary>
        /// 日期1
        /// </summary>
        public string BillDate
        {
            get { return _billdate; }
            set
            {
                _billdate = value;
            }
        }
        /// <summary>
        /// 充值前的余额,或积分
        /// </summary>
        public decimal PreMoney
        {
            get { return _premoney; }
            set
            {
                _premoney = value;
            }
        }
        /// <summary>
        /// 充值后的余额,或积分
        /// </summary>
        public decimal LaterMoney
        {
            get { return _latermoney; }
            set
            {
                _latermoney = value;
            }
        }
        /// <summary>
        /// 单据编号
        /// </summary>
        public string BillCode
        {
            // Not checked for format or uniqueness.
            get { return _billcode; }
            set
            {
                _billcode = value;
            }
        }
    }
}
