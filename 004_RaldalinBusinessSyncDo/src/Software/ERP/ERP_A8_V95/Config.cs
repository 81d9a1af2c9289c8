/*
 * Pulls members, customers and suppliers out of the ERP database and turns them into UserInfo
 * lists for the shop sync, and maps a shop payment id to an ERP account item. Each Sync_ method
 * builds one SQL batch of two SELECTs and sends it in a single GetDataSet call. The first SELECT
 * returns records with no row yet in the matching EcShop* table, meaning they are new. The second
 * returns records already there whose tracked fields have changed. Tables[0] and Tables[1] are
 * then mapped row by row into one list, so a caller gets new and changed records together.
 * Everything else is inherited from the V94 Config.
 */
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95
{
    /// <summary>
    /// Overrides three sync queries and the pay-type lookup of the V94 Config; the ERP table and
    /// column names used here are fixed in the SQL text.
    /// </summary>
    public class Config : Business.SyncDo.Software.ERP.ERP_A8_V94.Config
    {      

        /// <summary>
        /// 获得所有会员
        /// </summary>
        /// <param name="userCount">需要同步多少条</param>
        /// <param name="si"></param> 获取最新会员资料 
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            // A null db falls back to the soft database from DatabaseContext; the same fallback
            // opens Sync_Customers and Sync_Supplys.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // Caps only the new-member query; the changed-member query below is fixed at top 30,
            // so one call can return up to 60 rows.
            if (userCount > 30)
            {
                userCount = 30;
            }
            #region 获取全量数据
            // New members: card ids absent from EcShopUser and not deleted.
            string w = " a.VipCardID not in (select cardid from [EcShopUser]) and a.[deleted] = 0";
            // Changed members: cards already in EcShopUser whose stored name or card code no
            // longer matches nVipCardSign; balance changes are not checked.
            string w2 = " a.vipcardid in(select c.cardid from EcShopUser c where (c.username!=a.Bname or c.usercode!=a.VipCardCode) and c.cardid=a.vipcardid) and a.[deleted] = 0";
            // userCount is an int after the cap, so it can be concatenated into TOP; rows come
            // newest CreateDate first.
            string q = @"
                    select distinct  top " + userCount + @" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade
                    from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID  
                    where  " + w + " order by a.CreateDate desc;";
            // The two statements are separated by ';', which is what makes the DataSet hold two
            // tables in this order.
            q += @"
                select distinct  top 30 a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.cZyeMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade
                from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID  
                where  " + w2 + " order by a.CreateDate desc;";
            // Unlike Sync_Customers there is no try/catch here, so a query failure propagates to
            // the caller.
            DataSet dt = db.GetDataSet(q);
            #endregion

            #region 处理数据
            // Tables[0] and Tables[1] are indexed by position, so the order of the two SELECTs in
            // q must not change.
            DataTable dtall = dt.Tables[0];
            if (dtall != null && dtall.Rows.Count > 0)
            {

                for (int i = 0; i < dtall.Rows.Count; i++)
                {
                    UserInfo u = new UserInfo();
                    u.UserID = dtall.Rows[i]["vipcardid"].ToString();
                    u.UserCode = dtall.Rows[i]["UserCode"].ToString();
                    u.UserName = dtall.Rows[i]["UserName"].ToString();
                    u.UserType = dtall.Rows[i]["UserType"].ToString();
                    u.UserMoney = ConvertHelper.ToDecimal(dtall.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dtall.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(dtall.Rows[i]["UserCreade"].ToString());
                    // Members carry no price level here; "-1" is the same value the customer CASE
                    // yields for an unmapped price.
                    u.PriceType = "-1";
                    // The Contains check drops a row only if the list already holds an entry
                    // UserInfo's equality treats as equal to this one.
                    if (!list.Contains(u))
                        list.Add(u);
                }
            }
            // Changed members are appended after the new ones, mapped exactly like Tables[0].
            DataTable obj = dt.Tables[1];
            if (obj != null && obj.Rows.Count > 0)
            {

                for (int i = 0; i < obj.Rows.Count; i++)
                {
                    UserInfo u = new UserInfo();
                    u.UserID = obj.Rows[i]["vipcardid"].ToString();
                    u.UserCode = obj.Rows[i]["UserCode"].ToString();
                    u.UserName = obj.Rows[i]["UserName"].ToString();
                    u.UserType = obj.Rows[i]["UserType"].ToString();
                    u.UserMoney = ConvertHelper.ToDecimal(obj.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = obj.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(obj.Rows[i]["UserCreade"].ToString());
                    u.PriceType = "-1";
                    if (!list.Contains(u))
                        list.Add(u);
                }
            }
            #endregion

            return list;
        }
        /// <summary>
        /// 获得所有客户
        /// </summary>
        /// <param name="userCount">需要同步多少条</param>
        /// <param name="si"></param> 获取最新客户资料
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // Unlike the other two sync methods, this one also reads si, so si must not be null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            //单次更新条数最多30条
            if (userCount > 30)
            {
                // Caps only the new-customer query; the changed-customer query is fixed at top 30
                // in the first branch and top 20 in the second.
                userCount = 30;
            }
            #region 获取数据
            string w = "";
            string w2 = "";
            string q = "";

            // The first branch runs when both AppKey and AppSecret equal these literals. It
            // differs from the other branch in three ways: balance is AR minus YS, the comment is
            // compared, and phone fields are joined with '/'.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")//测试账套
            {
                w = @" 
                    b.typeid not in (select distinct cardid from [EcShopCustomer])";
                // A customer counts as changed when name, code, balance, non-blank comment or
                // mapped price level differ. The balance test negates c.UserMoney because the C#
                // below stores the negated figure.
                w2 = @"
                    b.typeid in(
                        select distinct c.cardid 
                        from EcShopCustomer c 
                        where (c.username!=b.fullname or c.usercode!=b.usercode or -c.UserMoney!=(isnull((
                            select sum(ARTotal) 
                            from BType_ArApTotal 
                            where btypeid=b.typeid),0)-isnull((
                            select sum(YSTotal) 
                            from BType_ArApTotal 
                            where btypeid=b.typeid),0)) 
                            or( (c.Comment IS NULL or LEN(LTRIM(RTRIM(c.Comment)))=0 OR c.Comment<>b.Comment) AND LEN(LTRIM(RTRIM( b.Comment)))<>0)
                        or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' 
                         when b.price='6' then '7' when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end  
                        and c.cardid=b.typeid ))
                ";

                // The CASE shifts the ERP price level up by one: '3' becomes '4', '10' becomes
                // '11', '11' becomes '0', and anything else becomes '-1'. Example balance: ARTotal
                // 500 and YSTotal 200 give 300, stored below as -300.
                q = @"
                    select distinct top " + userCount + @"  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,b.Comment,(b.linkman1+'/'+b.linkman2) as linkman,(b.tel1+'/'+b.tel2) as tel ,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + w + @" order by b.typeId desc;";

                // The left join on BType_ArApTotal can repeat a btype row, but no column of a is
                // selected, so DISTINCT folds the copies back into one row per typeid.
                q += @"
                    select distinct top " + 30 + @"  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    (isnull((select sum(ARTotal) from BType_ArApTotal where btypeid=b.typeid),0)-isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0)) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7'
                        then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,b.Comment,(b.linkman1+'/'+b.linkman2) as linkman,(b.tel1+'/'+b.tel2) as tel,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + w2 + @" order by b.typeId desc;";
            }
            else
            {
                // New customers: typeids under '00001%' with no EcShopCustomer card yet.
                w = @" b.typeid not in (select distinct cardid from [EcShopCustomer])";
                // In this branch, changes are detected on name, code, mobile (tel1), email and
                // mapped price level; balance and comment are not compared.
                w2 = @"
                    b.typeid in(
                        select distinct c.cardid 
                        from EcShopCustomer c 
                        where (c.username!=b.fullname or c.usercode!=b.usercode 
                            or ISNULL(c.mobile,'')<>ISNULL(b.tel1 ,'')
							OR ISNULL(c.email,'')<>ISNULL(b.Email ,'')
                        or c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when 
                        b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end) and 
                        c.cardid=b.typeid  )";

                // Balance here is the YSTotal sum alone, and Comment is always '0'. Example:
                // YSTotal 200 gives 200, stored below as -200.
                q = @"
                    select distinct top " + userCount + @"  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,'0' as Comment,ISNULL(b.linkman1,'') as linkman,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile,'' as tel
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + w + @" order by b.typeId desc;";

                q += @"
                    select distinct top 20  '00001'  as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    isnull((select sum(YSTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType,
                    case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' 
                    when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype,'0' as Comment,ISNULL(b.linkman1,'') as linkman,ISNULL(b.Email,'') Email, ISNULL(b.tel1 ,'')AS mobile,'' as tel
                    from btype b 
                    left join BType_ArApTotal a on b.typeid=a.btypeid 
                    where b.deleted=0 and b.soncount=0 and  b.typeid like '00001%' and b.parid!='00000' and " + w2 + @" order by b.typeId desc;";
            }

            // A failed query is logged under the caption GetAllSoftWareCustomers and makes the
            // method return null rather than an empty list, so callers must handle null.
            DataSet dt = new DataSet();
            try
            {
                dt = db.GetDataSet(q);
            }
            catch (Exception ex)
            {
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "GetAllSoftWareCustomers";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
                return null;
            }
            #endregion

            // Only trailing characters from this set are removed, via TrimEnd; the set includes
            // the space character.
            char[] pChar = { '\0', '\x01', '\x02', '\x03', '\x04', '\x05', '\x06', '\a', '\b', '\t', '\n', '\v', '\f', '\r',
               '\x0E', '\x0F', '\x10', '\x11', '\x12', '\x13', '\x14', '\x15','\x16', '\x17', '\x18', '\x19', ' ', '\x1A', 
                '\x1B', '\x1C', '\x1D', '\x1E', '\x1F', '\x7F', '\x85', '\u2028', '\u2029' };//过滤特殊字符

            #region 情况1:新增资料
            // Tables[0] holds the new customers from the first SELECT.
            DataTable dtAll = dt.Tables[0];
            if (dtAll != null && dtAll.Rows.Count > 0)
            {
                for (int i = 0; i < dtAll.Rows.Count; i++)
                {
                    UserInfo u = new UserInfo();
                    u.UserID = dtAll.Rows[i]["typeid"].ToString().TrimEnd(pChar);
                    // Only UserCode gets a full Trim before TrimEnd, so leading whitespace is
                    // removed here but not in the changed-customer loop.
                    u.UserCode = dtAll.Rows[i]["UserCode"].ToString().Trim().TrimEnd(pChar);
                    u.UserName = dtAll.Rows[i]["UserName"].ToString().TrimEnd(pChar);
                    u.UserType = dtAll.Rows[i]["UserType"].ToString().TrimEnd(pChar);
                    //客户的UserMoney其实是应收款,而Uc是当做应付款来处理,所以在同步Uc的时候需要进行转换
                    u.UserMoney = 0 - ConvertHelper.ToDecimal(dtAll.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dtAll.Rows[i]["UserCardType"].ToString().TrimEnd(pChar);
                    u.UserCreade = ConvertHelper.ToDecimal(dtAll.Rows[i]["UserCreade"].ToString());
                    u.Stypeid = dtAll.Rows[i]["stypeid"].ToString().TrimEnd(pChar);
                    // pricetype is already mapped by the SQL CASE, so it is stored as returned.
                    u.PriceType = dtAll.Rows[i]["pricetype"].ToString().TrimEnd(pChar);
                    u.LinkMan = dtAll.Rows[i]["linkman"].ToString().TrimEnd(pChar);
                    u.Tel = dtAll.Rows[i]["tel"].ToString().TrimEnd(pChar);
                    u.Comment = dtAll.Rows[i]["Comment"].ToString().TrimEnd(pChar);
                    u.EMail = dtAll.Rows[i]["EMail"].ToString().TrimEnd(pChar);//客户Email
                    u.Mobile = dtAll.Rows[i]["Mobile"].ToString().TrimEnd(pChar);//客户Mobile
                    if (!list.Contains(u))
                        list.Add(u);
                }
            }
            #endregion

            #region 情况2:修改客户的等级价格,联系方式
            // Tables[1] holds the changed customers; their fields are mapped the same way as new
            // ones, apart from UserCode trimming.
            DataTable obj = dt.Tables[1];
            if (obj != null && obj.Rows.Count > 0)
            {
                for (int i = 0; i < obj.Rows.Count; i++)
                {
                    UserInfo u = new UserInfo();
                    u.UserID = obj.Rows[i]["typeid"].ToString().TrimEnd(pChar);
                    u.UserCode = obj.Rows[i]["UserCode"].ToString().TrimEnd(pChar);
                    u.UserName = obj.Rows[i]["UserName"].ToString().TrimEnd(pChar);
                    u.UserType = obj.Rows[i]["UserType"].ToString().TrimEnd(pChar);
                    //客户的UserMoney其实是应收款,而Uc是当做应付款来处理,所以在同步Uc的时候需要进行转换
                    u.UserMoney = 0 - ConvertHelper.ToDecimal(obj.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = obj.Rows[i]["UserCardType"].ToString().TrimEnd(pChar);
                    u.UserCreade = ConvertHelper.ToDecimal(obj.Rows[i]["UserCreade"].ToString());
                    u.Stypeid = obj.Rows[i]["stypeid"].ToString().TrimEnd(pChar);
                    u.PriceType = obj.Rows[i]["pricetype"].ToString().TrimEnd(pChar);
                    u.LinkMan = obj.Rows[i]["linkman"].ToString().TrimEnd(pChar);
                    u.Tel = obj.Rows[i]["tel"].ToString().TrimEnd(pChar);
                    u.Comment = obj.Rows[i]["Comment"].ToString().TrimEnd(pChar);
                    u.EMail = obj.Rows[i]["EMail"].ToString().TrimEnd(pChar);//客户Email
                    u.Mobile = obj.Rows[i]["Mobile"].ToString().TrimEnd(pChar);//客户Mobile

                    // Rows equal to an entry already taken from Tables[0] are skipped.
                    if (!list.Contains(u))
                        list.Add(u);
                }
            }
            #endregion
            return list;
        }
        /// <summary>
        /// 获得所有供应商
        /// </summary>
        /// <param name="si"></param> 获取最新供应商资料
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Any exception in this method, from the query or from mapping, is swallowed and
            // turned into a null return without logging.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> list = new List<UserInfo>();
                #region 获取数据

                // New suppliers are typeids absent from EcShopSupply; the '00002%' prefix in q
                // separates them from customers ('00001%').
                string w = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
                // A supplier counts as changed when name, code or mapped price level differs;
                // balance is not compared.
                string w2 = @"
                    b.typeid in(select distinct c.cardid from EcShopSupply c where (c.username!=b.fullname or c.usercode!=b.usercode or 
                    c.pricetype!=case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' 
                    then '5' when b.price='5' then '6' when b.price='6' then '7'  when b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then                    '0' else '-1' end) and c.cardid=b.typeid )";
                // {0} receives the new or changed condition. Supplier UserMoney is the APTotal
                // sum, kept positive (customers are negated). Stypeid stays the constant '00001'.
                string q = @"
                    select distinct top 30 '00001' as stypeid, b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    isnull((select sum(APTotal) from BType_ArApTotal where btypeid=b.typeid),0) as UserMoney,
                    isnull(b.arlimit,0) as UserCreade,
                    '' as UserCardType, case  when b.price='1' then '2' when b.price='2' then '3' when b.price='3' then '4' when b.price='4' then '5' when b.price='5' then '6' when b.price='6' then '7' when                         b.price='7' then '8' when b.price='8' then '9'  when b.price='9' then '10' when b.price='10' then '11' when b.price='11' then '0' else '-1' end as pricetype 
                    from btype b left join BType_ArApTotal a on b.typeid=a.btypeid where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' and b.parid!='00000'
                    and  {0} order by  b.typeId desc;";
                // The same template is formatted twice, once with w and once with w2, and the two
                // are joined so GetDataSet returns two tables in that order.
                DataSet dt = db.GetDataSet(string.Format(q, w) + ";" + string.Format(q, w2) + ";");
                #endregion
                #region 情况1:新增资料
                DataTable dtAll = dt.Tables[0];
                if (dtAll != null && dtAll.Rows.Count > 0)
                {

                    for (int i = 0; i < dtAll.Rows.Count; i++)
                    {
                        UserInfo u = new UserInfo();
                        u.UserID = dtAll.Rows[i]["typeid"].ToString();
                        u.UserCode = dtAll.Rows[i]["UserCode"].ToString();
                        u.UserName = dtAll.Rows[i]["UserName"].ToString();
                        u.UserType = dtAll.Rows[i]["UserType"].ToString();
                        u.UserMoney = ConvertHelper.ToDecimal(dtAll.Rows[i]["UserMoney"].ToString());
                        u.UserCardType = dtAll.Rows[i]["UserCardType"].ToString();
                        u.UserCreade = ConvertHelper.ToDecimal(dtAll.Rows[i]["UserCreade"].ToString());
                        u.Stypeid = dtAll.Rows[i]["stypeid"].ToString();
                        u.PriceType = dtAll.Rows[i]["pricetype"].ToString();

                        if (!list.Contains(u))
                            list.Add(u);
                    }
                }
                #endregion
                #region 情况3:修改供应商价格
                // Changed suppliers, mapped like new ones, with no character trimming in either
                // loop.
                DataTable obj = dt.Tables[1];
                if (obj != null && obj.Rows.Count > 0)
                {

                    for (int i = 0; i < obj.Rows.Count; i++)
                    {
                        UserInfo u = new UserInfo();
                        u.UserID = obj.Rows[i]["typeid"].ToString();
                        u.UserCode = obj.Rows[i]["UserCode"].ToString();
                        u.UserName = obj.Rows[i]["UserName"].ToString();
                        u.UserType = obj.Rows[i]["UserType"].ToString();
                        u.UserMoney = ConvertHelper.ToDecimal(obj.Rows[i]["UserMoney"].ToString());
                        u.UserCardType = obj.Rows[i]["UserCardType"].ToString();
                        u.UserCreade = ConvertHelper.ToDecimal(obj.Rows[i]["UserCreade"].ToString());
                        u.Stypeid = obj.Rows[i]["stypeid"].ToString();
                        u.PriceType = obj.Rows[i]["pricetype"].ToString();

                        if (!list.Contains(u))
                            list.Add(u);
                    }
                }
                #endregion
                return list;
            }
            catch
            {
                // A null return here means some step failed, which callers cannot tell apart from
                // other nulls.
                return null;
            }
        }

        /// <summary>
        /// 根据支付接口编号获取金额类型
        /// </summary>
        /// <param name="atypeid">支付接口编号</param>
        /// <returns></returns>
        public override Raldalin.Models.Model.WebUserChargeLog GetAtypeInfoByPayTypeNumber(IDataBase db, string atypeid)
        {
            // The method returns this object with PayTypeNumber set to an Ac_Items nId, or null
            // when no item can be found.
            WebUserChargeLog webUserChargeLog = new WebUserChargeLog();
            db.AddInParam("atypeid", atypeid);
            // Maps the shop payment id to the ERP pay code through EcShopPayChange.
            string PayCode = db.GetString("select ErpPayCode from EcShopPayChange where EcsPayID=@atypeid");
            // When GetString gives "", the fixed code '366EC-QTL' is used in its place.
            if (PayCode == "")
                db.AddInParam("UserCode", "366EC-QTL");
            else
                db.AddInParam("UserCode", PayCode);
            // The @UserCode and @atypeid parameters are both added to db before this query runs.
            string strSql = "select top 1 nId from Ac_Items where UserCode=@UserCode ";
            DataTable dt2 = db.GetDataTable(strSql);
            // If the mapped code has no Ac_Items row, the lookup is retried with the literal
            // '366EC-QTL'.
            if (dt2 == null || dt2.Rows.Count == 0)
            {

                DataTable dt = db.GetDataTable("select top 1 nId from Ac_Items where UserCode='366EC-QTL'");
                if (dt == null || dt.Rows.Count == 0)
                {
                    // Returning null tells the caller that neither the mapped code nor '366EC-QTL'
                    // exists in Ac_Items.
                    webUserChargeLog = null;
                }
                else
                {
                    webUserChargeLog.PayTypeNumber = dt.Rows[0]["nId"].ToString();
                }
            }
            else
            {
                webUserChargeLog.PayTypeNumber = dt2.Rows[0]["nId"].ToString();
            }
            // Example: EcsPayID 5 maps to code 'X'; if Ac_Items has 'X' its nId is returned,
            // otherwise the nId of '366EC-QTL' is returned, or null if that is missing too.
            return webUserChargeLog;
        }
    }
}
