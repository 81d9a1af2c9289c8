/*
 * Holds one shop's configuration and sync state as a mutable, serializable record. It carries
 * connection values, several type IDs, download and upload switches, default consignee and
 * shipping values, the new* and download/reback strings, and price-track sync state. Every
 * property is a direct wrapper over one private field, with no validation, conversion or
 * cross-field checks, so any combination of values can be stored and read back unchanged. Nearly
 * every value is a string, including switches and times, so its meaning and format are fixed
 * entirely by the code that fills and reads the object. Unset strings read back as null and unset
 * ints as 0, and the order in which properties are set does not matter.
 */
using System;

namespace Raldalin.Models.Model
{
    /// <summary>
    /// Runtime serialization of a [Serializable] type writes its private fields by name. Renaming,
    /// removing or retyping any field below therefore changes the serialized shape and can break
    /// reading data stored earlier. Every field's type, CustomizedEnum included, must itself be
    /// serializable for the whole object to serialize.
    /// </summary>
    [Serializable]
    public class ShopInfo
    {
        /// <summary>
        /// Backing field for CustomerName; no constructor is declared, so it holds the default
        /// value of CustomizedEnum until something assigns it.
        /// </summary>
        CustomizedEnum cust;
        /// <summary>
        /// Identity and connection strings start as null, so a caller testing whether a shop is
        /// configured has to handle null and not only the empty string.
        /// </summary>
        string _shopid;
        string _shopcode;
        string _shopname;
        string _shopurl;
        /// <summary>
        /// Credentials are kept as ordinary string fields, so they are included like any other
        /// field whenever the object is serialized.
        /// </summary>
        string _appkey;
        string _appsecret;
        /// <summary>
        /// The five type ID fields are independent strings; the class does not check that they
        /// refer to existing records or that they differ from one another.
        /// </summary>
        string _etypeid;
        string _btypeid;
        string _ktypeid;
        string _stypeid;
        string _dtypeid;
        /// <summary>
        /// The three order status fields are set and read separately; nothing here ties them
        /// together or limits them to particular values.
        /// </summary>
        string _downorderstatus1;
        string _downorderstatus2;
        string _downorderstatus3;
        /// <summary>
        /// Kept as a string and never parsed here, so its date format is whatever the writer
        /// supplies; any comparison or arithmetic is left to the caller.
        /// </summary>
        string _lastsynctime;
        /// <summary>
        /// From here on, many switches are strings rather than bool, so "true", "1", "" and null
        /// are all different stored values. The class imposes no encoding, so readers must use the
        /// one writers chose.
        /// </summary>
        string _downloadorder;
        string _rewriteorder;
        string _uploaduser;
        string _uploadcustomer;
        string _uploademployee;
        string _syncstocksmount;
        string _uploadsupply;
        string _uploadproduct;
        string _uploadstock;
        string _syncpricetrack;
        string _synccuxiaoprice;
        string _softordertype;
        /// <summary>
        /// Consignee and shipping values are plain strings with no length or format checks, so
        /// phone numbers and addresses are kept exactly as given.
        /// </summary>
        string _shouhuoren;
        string _shouhuorenmobile;
        string _shouhuorentel;
        string _shouhuorenaddress;
        string _whichshop;
        string _yundanhao;
        string _orderno;
        string _peisong;
        string _wuliufee;
        /// <summary>
        /// Each new* field is one string; any structure inside it is defined by the code that fills
        /// it, not by this class.
        /// </summary>
        string _jingshouren;
        string _newuser;
        string _newcustomer;
        string _newsupply;
        string _newemployee;
        string _newproduct;
        string _newstock;
        string _newstockmount;
        string _newcuxiaoprice;
        string _newpricetrack;
        /// <summary>
        /// Of the four download fields that follow, three have a matching reback field; setting one
        /// never changes its partner.
        /// </summary>
        string _downyushoukuandan;
        string _downloadtuihuodan;
        string _rebacktuihuodan;
        string _downloadtuikuandan;
        string _rebacktuikuandan;
        string _downloadhuanhuodan;
        string _rebackhuanhuodan;
        /// <summary>
        /// A single string that the class neither splits nor validates.
        /// </summary>
        string _productclassids;
        string _syncprice;
        string _importordertax;
        string _payname;
        string _isUploadStype;
        string _isUploadStypePrice;
        /// <summary>
        /// Kept as one string; any list structure inside it is left to the reader to parse.
        /// </summary>
        string _StockBranchIDs;
        /// <summary>
        /// An int, so it starts at 0 and accepts any value, negatives included; the class compares
        /// it with nothing.
        /// </summary>
        int _userCount;
        /// <summary>
        /// A time kept as a string and never parsed, like LastSyncTime; it is updated independently
        /// of that field.
        /// </summary>
        string _PriceTrackSyncTime;
        /// <summary>
        /// Starts at 0 and has no range limit, so any int can be stored as the sync state.
        /// </summary>
        int _PriceTanckIsSync;
        /// <summary>
        /// 客户
        /// </summary>
        public CustomizedEnum CustomerName
        {
            // Returns the stored value unchanged; no property in this class supplies a lazy
            // default.
            get { return cust; }
            set
            {
                // Assignment has no side effects: no validation, no change notification and no
                // update to any other field.
                cust = value;
            }
        }
        /// <summary>
        /// 店面ID
        /// </summary>
        public string shopid
        {
            get { return _shopid; }
            set
            {
                // Overwrites the ID outright; nothing in this class keys on it, so a change is not
                // detected or propagated here.
                _shopid = value;
            }
        }
        /// <summary>
        /// shopcode
        /// </summary>
        public string ShopCode
        {
            get { return _shopcode; }
            set
            {
                _shopcode = value;
            }
        }
        /// <summary>
        /// shopname
        /// </summary>
        public string ShopName
        {
            get { return _shopname; }
            set
            {
                _shopname = value;
            }
        }
        /// <summary>
        /// shopurl
        /// </summary>
        public string ShopUrl
        {
            get { return _shopurl; }
            set
            {
                // Stored as given, with no URL parsing or normalisation of scheme or trailing
                // slash.
                _shopurl = value;
            }
        }
        /// <summary>
        /// appkey
        /// </summary>
        public string AppKey
        {
            get { return _appkey; }
            set
            {
                // Strings are immutable, so later changes to the caller's variable cannot alter
                // the stored key.
                _appkey = value;
            }
        }
        /// <summary>
        /// appsecret
        /// </summary>
        public string AppSecret
        {
            get { return _appsecret; }
            set
            {
                // Same handling as AppKey: stored by reference to an immutable string, with no
                // masking or checks.
                _appsecret = value;
            }
        }
        /// <summary>
        /// 员工类别ID
        /// </summary>
        public string EtypeID
        {
            get { return _etypeid; }
            set
            {
                _etypeid = value;
            }
        }


        /// <summary>
        /// 仓库
        /// </summary>
        public string BtypeID
        {
            get { return _btypeid; }
            set
            {
                // Accepts null or empty, which then reads back as null or empty with no fallback
                // to another type ID.
                _btypeid = value;
            }
        }
        /// <summary>
        /// 客户类别
        /// </summary>
        public string KtypeID
        {
            get { return _ktypeid; }
            set
            {
                _ktypeid = value;
            }
        }

        /// <summary>
        /// 商品类别
        /// </summary>
        public string StypeID
        {
            get { return _stypeid; }
            set
            {
                _stypeid = value;
            }
        }

        /// <summary>
        /// 供应商类别ID
        /// </summary>
        public string DtypeID
        {
            get { return _dtypeid; }
            set
            {
                _dtypeid = value;
            }
        }
        /// <summary>
        /// 网购订单的发票信息
        /// </summary>
        public string downorderstatus1
        {
            get { return _downorderstatus1; }
            set
            {
                // Each of the three status setters writes only its own field, so setting one
                // leaves the other two as they were.
                _downorderstatus1 = value;
            }
        }
        /// <summary>
        /// 下载"网购订单的订单状态为“买家已付款”或“卖家已发货”的订单
        /// </summary>
        public string downorderstatus2
        {
            get { return _downorderstatus2; }
            set
            {
                _downorderstatus2 = value;
            }
        }
        /// <summary>
        /// 下载"网购订单的订单状态为“买家已付款”或“卖家已发货”的订单
        /// </summary>
        public string downorderstatus3
        {
            get { return _downorderstatus3; }
            set
            {
                _downorderstatus3 = value;
            }
        }
        /// <summary>
        /// 最后一次成功同步的时间
        /// </summary>
        public string LastSyncTime
        {
            get { return _lastsynctime; }
            set
            {
                // No check that the new time is later than the old one, so the stored sync time
                // can move backwards.
                _lastsynctime = value;
            }
        }

        /// <summary>
        ///选择的要下载的单据
        /// </summary>
        public string downloadorder
        {
            get { return _downloadorder; }
            set
            {
                // Any string, empty included, is stored; deciding which documents it selects is
                // left entirely to the reader.
                _downloadorder = value;
            }
        }
        /// <summary>
        ///淘宝下载的网购订单将回写
        /// </summary>
        public string rewriteorder
        {
            get { return _rewriteorder; }
            set
            {
                _rewriteorder = value;
            }
        }


        /// <summary>
        ///同步用户
        /// </summary>
        public string uploaduser
        {
            get { return _uploaduser; }
            set
            {
                _uploaduser = value;
            }
        }
        /// <summary>
        /// 上传客户
        /// </summary>
        public string uploadcustomer
        {
            get { return _uploadcustomer; }
            set
            {
                _uploadcustomer = value;
            }
        }

        /// <summary>
        /// 上传员工
        /// </summary>
        public string uploademployee
        {
            get { return _uploademployee; }
            set
            {
                _uploademployee = value;
            }
        }
        /// <summary>
        /// 同步库存数量
        /// </summary>
        public string syncstocksmount
        {
            get { return _syncstocksmount; }
            set
            {
                // Held separately from uploadstock; setting one switch does not set or clear the
                // other.
                _syncstocksmount = value;
            }
        }

        /// <summary>
        /// 上传供应商
        /// </summary>
        public string uploadsupply
        {
            get { return _uploadsupply; }
            set
            {
                _uploadsupply = value;
            }
        }
        /// <summary>
        /// 上传商品
        /// </summary>
        public string uploadproduct
        {
            get { return _uploadproduct; }
            set
            {
                _uploadproduct = value;
            }
        }
        /// <summary>
        /// 库存同步
        /// </summary>
        public string uploadstock
        {
            get { return _uploadstock; }
            set
            {
                _uploadstock = value;
            }
        }
         
        /// <summary>
        /// 上传调价单
        /// </summary>
        public string syncpricetrack
        {
            get { return _syncpricetrack; }
            set
            {
                _syncpricetrack = value;
            }
        }
         
        /// <summary>
        /// 同步促销价
        /// </summary>
        public string synccuxiaoprice
        {
            get { return _synccuxiaoprice; }
            set
            {
                _synccuxiaoprice = value;
            }
        }
        /// <summary>
        /// 下载金蝶生成的单据类型
        /// </summary>
        public string softordertype
        {
            get { return _softordertype; }
            set
            {
                // Stored verbatim; the class does not restrict it to a known set of document
                // types.
                _softordertype = value;
            }
        }

        /// <summary>
        /// 收货人
        /// </summary>
        public string shouhuoren
        {
            get { return _shouhuoren; }
            set
            {
                _shouhuoren = value;
            }
        }
        /// <summary>
        ///收货人手机
        /// </summary>
        public string shouhuorenmobile
        {
            get { return _shouhuorenmobile; }
            set
            {
                _shouhuorenmobile = value;
            }
        }
        /// <summary>
        /// 收货人电话
        /// </summary>
        public string shouhuorentel
        {
            get { return _shouhuorentel; }
            set
            {
                _shouhuorentel = value;
            }
        }
        /// <summary>
        /// 收货人地址
        /// </summary>
        public string shouhuorenaddress
        {
            get { return _shouhuorenaddress; }
            set
            {
                // No trimming or splitting into parts; the whole value is stored in one string.
                _shouhuorenaddress = value;
            }
        }
        /// <summary>
        /// 发货方
        /// </summary>
        public string whichshop
        {
            get { return _whichshop; }
            set
            {
                _whichshop = value;
            }
        }

        /// <summary>
        /// 运单号
        /// </summary>
        public string yundanhao
        {
            get { return _yundanhao; }
            set
            {
                _yundanhao = value;
            }
        }
         
        /// <summary>
        /// 订单编号
        /// </summary>
        public string orderno
        {
            get { return _orderno; }
            set
            {
                // Not checked for uniqueness, since each ShopInfo instance holds only its own
                // copy.
                _orderno = value;
            }
        }
         
        /// <summary>
        /// 配送方式
        /// </summary>
        public string peisong
        {
            get { return _peisong; }
            set
            {
                _peisong = value;
            }
        }
         /// <summary>
        ///物流费
        /// </summary>
        public string wuliufee
        {
            get { return _wuliufee; }
            set
            {
                // A fee kept as a string, not a number, so no rounding or arithmetic happens here;
                // a reader must parse it.
                _wuliufee = value;
            }
        }
         /// <summary>
        /// 经手人
        /// </summary>
        public string jingshouren
        {
            get { return _jingshouren; }
            set
            {
                _jingshouren = value;
            }
        }

        /// <summary>
        /// 新增的用户
        /// </summary>
        public string newuser
        {
            get { return _newuser; }
            set
            {
                _newuser = value;
            }
        }
        /// <summary>
        /// 新增的客户
        /// </summary>
        public string newcustomer
        {
            get { return _newcustomer; }
            set
            {
                _newcustomer = value;
            }
        }
        /// <summary>
        /// 新增的供应商
        /// </summary>
        public string newsupply
        {
            get { return _newsupply; }
            set
            {
                _newsupply = value;
            }
        }
        /// <summary>
        /// 新增的员工
        /// </summary>
        public string newemployee
        {
            get { return _newemployee; }
            set
            {
                _newemployee = value;
            }
        }

        /// <summary>
        /// 新增的商品的所有信息
        /// </summary>
        public string newproduct
        {
            get { return _newproduct; }
            set
            {
                // Replaces the whole string; there is no append, so a caller adding to it has to
                // read, combine and write it back.
                _newproduct = value;
            }
        }
        /// <summary>
        /// 新增的商品库存量
        /// </summary>
        public string newstock
        {
            get { return _newstock; }
            set
            {
                _newstock = value;
            }
        }
        /// <summary>
        /// 需要同步库存数量的商品
        /// </summary>
        public string newstockmount
        {
            get { return _newstockmount; }
            set
            {
                // Written independently of newstock; the two are not kept in step.
                _newstockmount = value;
            }
        }
        /// <summary>
        /// 针对某个客户新增的促销价
        /// </summary>
        public string newcuxiaoprice
        {
            get { return _newcuxiaoprice; }
            set
            {
                _newcuxiaoprice = value;
            }
        }
        /// <summary>
        /// 新增的调价单
        /// </summary>
        public string newpricetrack
        {
            get { return _newpricetrack; }
            set
            {
                _newpricetrack = value;
            }
        }

        /// <summary>
        /// 生成的预收款单
        /// </summary>
        public string downyushoukuandan
        {
            get { return _downyushoukuandan; }
            set
            {
                // A write here does not touch any of the paired download or reback fields that
                // follow.
                _downyushoukuandan = value;
            }
        }
        /// <summary>
        /// 生成的退货单
        /// </summary>
        public string downloadtuihuodan
        {
            get { return _downloadtuihuodan; }
            set
            {
                _downloadtuihuodan = value;
            }
        }
        /// <summary>
        /// 已回写的退货单
        /// </summary>
        public string rebacktuihuodan
        {
            get { return _rebacktuihuodan; }
            set
            {
                // Setting a reback value does not clear or check the matching download value.
                _rebacktuihuodan = value;
            }
        }
        /// <summary>
        /// 生成的退款单
        /// </summary>
        public string downloadtuikuandan
        {
            get { return _downloadtuikuandan; }
            set
            {
                _downloadtuikuandan = value;
            }
        }
        /// <summary>
        /// 已回写的退款单
        /// </summary>
        public string rebacktuikuandan
        {
            get { return _rebacktuikuandan; }
            set
            {
                _rebacktuikuandan = value;
            }
        }
        /// <summary>
        /// 生成的换货单
        /// </summary>
        public string downloadhuanhuodan
        {
            get { return _downloadhuanhuodan; }
            set
            {
                _downloadhuanhuodan = value;
            }
        }
        /// <summary>
        /// 回写的换货单
        /// </summary>
        public string rebackhuanhuodan
        {
            get { return _rebackhuanhuodan; }
            set
            {
                _rebackhuanhuodan = value;
            }
        }

        /// <summary>
        /// 商品类别
        /// </summary>
        public string productclassids
        {
            get { return _productclassids; }
            set
            {
                _productclassids = value;
            }
        }
        /// <summary>
        /// 是否上传价格
        /// </summary>
        public string syncprice
        {
            get { return _syncprice; }
            set
            {
                // A switch stored as a string like the others, with no bool conversion.
                _syncprice = value;
            }
        }
        /// <summary>
        /// 导入的订单是否含税
        /// </summary>
        public string importordertax
        {
            get { return _importordertax; }
            set
            {
                _importordertax = value;
            }
        }


        /// <summary>
        ///支付名称
        /// </summary>
        public string payname
        {
            get { return _payname; }
            set
            {
                _payname = value;
            }
        }
        /// <summary>
        ///是否同步商品类别。
        /// </summary>
        public string isUploadStype
        {
            get { return _isUploadStype; }
            set
            {
                _isUploadStype = value;
            }
        }
        /// <summary>
        ///是否同步商品类别。
        /// </summary>
        public string isUploadStypePrice
        {
            get { return _isUploadStypePrice; }
            set
            {
                // Independent of isUploadStype; the two switches can hold any combination of
                // values.
                _isUploadStypePrice = value;
            }
        }
        /// <summary>
        ///查询的库存对应的仓库范围
        /// </summary>
        public string StockBranchIDs
        {
            get { return _StockBranchIDs; }
            set
            {
                // No splitting or validation of the value is done on assignment.
                _StockBranchIDs = value;
            }
        }
        /// <summary>
        ///当前账号可以创建的用户数
        /// </summary>
        public int userCount
        {
            get { return _userCount; }
            set
            {
                // Not compared with any limit; a negative value is stored as is.
                _userCount = value;
            }
        }
        /// <summary>
        /// 上次调价单的时间
        /// </summary>
        public string PriceTrackSyncTime
        {
            get { return _PriceTrackSyncTime; }
            set
            {
                // A new value simply replaces the old one, with no ordering check.
                _PriceTrackSyncTime = value;
            }
        }
        /// <summary>
        /// 调价单的状态
        /// </summary>
        public int PriceTanckIsSync
        {
            get { return _PriceTanckIsSync; }
            set
            {
                // 0 is both the default and a valid assignment, so an unset value cannot be told
                // apart from an explicitly stored 0.
                _PriceTanckIsSync = value;
            }
        }
    }
}
