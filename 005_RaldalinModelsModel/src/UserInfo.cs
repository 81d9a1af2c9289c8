/*
 * Serializable record for one user account: identity and card type strings, a current balance and
 * accumulated credit as decimal, point totals, contact fields, a status and two child lists. Every
 * property is a plain wrapper over one private field, and the lists stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Raldalin.Models.Model
{
    [Serializable]
    public class UserInfo
    {
        private string _UserID;
        private string _UserCode;
        private string _UserName;
        private string _UserType;
        private decimal _UserMoney;
        private decimal _UserCreade;
        private string _UserCardTypeID;
        private string _UserCardType;
        /// <summary>
        /// Null until assigned; the getter returns the same list object, so Add or Remove on it
        /// changes this instance's data.
        /// </summary>
        List<UserChargeDetail> _UserChargeDetailList;
        /// <summary>
        /// Same sharing as the charge list: the setter stores the caller's list reference without
        /// copying it.
        /// </summary>
        List<PriceTrack> _PriceTracks;
        private string _Stypeid;
        private string _PriceType;
        private string _Comment;
        private string _LinkMan;
        private string _Tel;
        /// <summary>
        /// The three point values are independent; Before 50 and After 80 leave Difference at 0
        /// unless it is set to 30 explicitly.
        /// </summary>
        private decimal _BeforeIntegral;     
        private decimal _AfterIntegral;     
        private decimal _Difference;      
        private string _Status;   
        private string _Mobile;   
        private string _EMail;
        private string _ckdz;//仓库地址
        /// <summary>
        /// Empty constructor, so both lists are null and callers must create them before adding
        /// items.
        /// </summary>
        public UserInfo()
        { }
        #region Model
        /// <summary>
        /// Plain wrapper; UserID is not checked against UserCode or any other field.
        /// </summary>
        public string UserID
        {
            set { _UserID = value; }
            get { return _UserID; }
        }
        public string UserCode
        {
            set { _UserCode = value; }
            get { return _UserCode; }
        }
        public string UserName
        {
            set { _UserName = value; }
            get { return _UserName; }
        }
        public string UserType
        {
            set { _UserType = value; }
            get { return _UserType; }
        }
        /// <summary>
        /// 用户当前余额
        /// </summary>
        public decimal UserMoney
        {
            get { return _UserMoney; }
            set
            {
                // No check on the sign, so a negative balance is stored as given.
                _UserMoney = value;
            }
        }

        /// <summary>
        /// 累计充值余额
        /// </summary>
        public decimal UserCreade
        {
            get { return _UserCreade; }
            set
            {
                // Not updated when UserMoney changes; each value is set on its own.
                _UserCreade = value;
            }
        }
        public string UserCardTypeID
        {
            set { _UserCardTypeID = value; }
            get { return _UserCardTypeID; }
        }
        public string UserCardType
        {
            set { _UserCardType = value; }
            get { return _UserCardType; }
        }
        /// <summary>
        /// 用户账目表
        /// </summary>
        public List<UserChargeDetail> UserChargeDetails
        {
            // Replaces the whole list reference; the previous list is neither merged nor cleared.
            set { _UserChargeDetailList = value; }
            get { return _UserChargeDetailList; }
        }
        /// <summary>
        /// 用户调价记录表
        /// </summary>
        public List<PriceTrack> PriceTracks
        {
            // Assigning null here is allowed and makes the getter return null.
            set { _PriceTracks = value; }
            get { return _PriceTracks; }
        }
        /// <summary>
        /// 客户类别ID
        /// </summary> 
        public string Stypeid
        {
            set { _Stypeid = value; }
            get { return _Stypeid; }
        }
        /// <summary>
        /// 商品价格类型
        /// </summary> 
        public string PriceType
        {
            set { _PriceType = value; }
            get { return _PriceType; }
        }
        /// <summary>
        ///备注
        /// </summary> 
        public string Comment
        {
            set { _Comment = value; }
            get { return _Comment; }
        }
        /// <summary>
        ///联系人
        /// </summary> 
        public string LinkMan
        {
            set { _LinkMan = value; }
            get { return _LinkMan; }
        }
        /// <summary>
        ///固定电话
        /// </summary> 
        public string Tel
        {
            set { _Tel = value; }
            get { return _Tel; }
        }
        /// <summary>
        ///期初积分
        /// </summary> 
        public decimal BeforeIntegral
        {
            set { _BeforeIntegral = value; }
            get { return _BeforeIntegral; }
        }
        /// <summary>
        ///期末积分
        /// </summary> 
        public decimal AfterIntegral
        {
            set { _AfterIntegral = value; }
            get { return _AfterIntegral; }
        }
        /// <summary>
        ///积分差额
        /// </summary> 
        public decimal Difference
        {
            set { _Difference = value; }
            get { return _Difference; }
        }
        /// <summary>
        ///是否禁用
        /// </summary> 
        public string Status
        {
            // A string, so any value can be stored; no bool or enum conversion happens here.
            set { _Status = value; }
            get { return _Status; }
        }
        /// <summary>
        ///手机
        /// </summary> 
        public string Mobile
        {
            // Phone and email values are stored with no format checks or trimming.
            set { _Mobile = value; }
            get { return _Mobile; }
        }
        /// <summary>
        ///电子邮件
        /// </summary> 
        public string EMail
        {
            set { _EMail = value; }
            get { return _EMail; }
        }
        /// <summary>
        ///仓库地址
        /// </summary> 
        public string ckdz
        {
            set { _ckdz = value; }
            get { return _ckdz; }
        }
        #endregion Model

    }
}
