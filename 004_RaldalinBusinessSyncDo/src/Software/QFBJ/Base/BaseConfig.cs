/*
 * Reads records from the employee, btype and stock tables through an IDataBase and maps each row
 * into EmployeeInfo, BtypeInfo, KtypeInfo or UserInfo objects, overriding members of the shared
 * software BaseConfig. Single-record and child lookups register a named parameter with AddInParam
 * before running their one query, so the parameter is in place when GetDataTable executes. The
 * Sync_ methods pick rows that have no EcShop entry yet or whose entry holds an outdated code,
 * name or price type, while the GetAllSoftWareDelete methods go the other way and pick EcShop
 * entries whose source row is gone or flagged. The paged listing helpers build their query on the
 * state of the IDataBase they receive (page size, where clauses, filters, columns, sort) and read
 * one page back with GetResultToTable. Several overrides return null or fixed values without
 * touching the database.
 */
using System;
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo.Software.QFBJ.Base
{
    /// <summary>
    /// Every override returns freshly built objects or null; callers must handle null both from the
    /// stub members and from the single-record lookups when no row matches.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        /// <summary>
        /// Returns null without querying, so no Stype children are available from this
        /// configuration.
        /// </summary>
        public override List<Models.Model.StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }
        /// <summary>
        /// Returns null without querying; callers get no Stype list here.
        /// </summary>
        public override List<Models.Model.StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// Returns null without querying, whatever type value is passed.
        /// </summary>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }
        /// <summary>
        /// Lists the non-deleted employee rows whose Parid equals the given value, mapping every
        /// column to text; an empty list, never null, comes back when nothing matches.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<Models.Model.EmployeeInfo> list = new List<EmployeeInfo>();
            // The parameter is registered before the SQL text is chosen; both branches refer to
            // @parid, so it applies to whichever statement runs.
            db.AddInParam("parid", parid);
            string sql = "";
            // Only the exact value "00000" selects the second statement, which adds the parid!='0'
            // condition; any other value, such as "00012", runs the plain parent match.
            if (parid != "00000")
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid";
            }
            else
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0    and parid=@parid  and parid!='0'";
            }
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo ei = new EmployeeInfo();
                // DataRow lookups by column name are case-insensitive, so "fullname" and
                // "usercode" find the FullName and UserCode columns of the select.
                ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                ei.EFullName = dt.Rows[i]["fullname"].ToString();
                ei.EUserCode = dt.Rows[i]["usercode"].ToString();
                ei.ParID = dt.Rows[i]["parid"].ToString();
                // Soncount stays text; the sync queries in this class keep only rows whose
                // soncount is 0.
                ei.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(ei);
            }
            return list;
        }
        /// <summary>
        /// Finds one employee by user code among rows that are not deleted and have soncount 0; TOP
        /// 1 keeps a single match, and null is returned when there is none.
        /// </summary>
        public override Models.Model.EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string eusercode)
        {
            Models.Model.EmployeeInfo ei = new EmployeeInfo();
            db.AddInParam("eusercode", eusercode);
            string sql = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@eusercode  and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            // A null table is treated like an empty one, so the caller gets null rather than an
            // EmployeeInfo with empty fields.
            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei.EtypeID = dt.Rows[0]["typeId"].ToString();
                ei.EUserCode = dt.Rows[0]["UserCode"].ToString();
                ei.EFullName = dt.Rows[0]["FullName"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
                ei.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return ei;
        }
        /// <summary>
        /// Same shape as the employee child listing, but on btype and limited to rows with
        /// isclient=1; each row becomes a BtypeInfo and an empty list means no matching children.
        /// </summary>
        public override List<Models.Model.BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<Models.Model.BtypeInfo> list = new List<Models.Model.BtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            // The "00000" value adds the parid!='0' condition; every other value uses only the
            // parent match.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1  and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1   and parid=@parid and parid!='0'";
            }
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.BtypeInfo bi = new Models.Model.BtypeInfo();
                bi.BtypeID = dt.Rows[i]["typeId"].ToString();
                bi.BFullName = dt.Rows[i]["FullName"].ToString();
                bi.BUserCode = dt.Rows[i]["UserCode"].ToString();
                bi.ParID = dt.Rows[i]["parid"].ToString();
                bi.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(bi);
            }
            return list;
        }
        /// <summary>
        /// Lists non-deleted stock rows under one parent as KtypeInfo objects; unlike the btype
        /// listing there is no isclient condition.
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> list = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            // As in the other child listings, "00000" alone switches to the statement with the
            // extra parid!='0' condition.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid   and parid!='0'";
            }
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo ki = new KtypeInfo();
                ki.KtypeID = dt.Rows[i]["typeid"].ToString();
                ki.KFullName = dt.Rows[i]["fullname"].ToString();
                ki.KUserCode = dt.Rows[i]["usercode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();
                list.Add(ki);
            }
            return list;
        }
        /// <summary>
        /// Looks up a stock row by typeid with no deleted or soncount condition, unlike the
        /// user-code lookups; when several rows share the typeid, only the first row of the table
        /// is mapped.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            Models.Model.KtypeInfo ki = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                ki = null;
            }
            else
            {
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
            }
            return ki;
        }
        /// <summary>
        /// Looks up a non-deleted stock row with soncount 0 by user code; if several match, row 0
        /// is used and the rest are ignored.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            Models.Model.KtypeInfo ki = new KtypeInfo();
            db.AddInParam("usercode", kusercode);
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                ki = null;
            }
            else
            {
                ki.KtypeID = dt.Rows[0]["typeid"].ToString();
                ki.KUserCode = dt.Rows[0]["usercode"].ToString();
                ki.KFullName = dt.Rows[0]["fullname"].ToString();
                ki.Soncount = dt.Rows[0]["soncount"].ToString();
                ki.ParID = dt.Rows[0]["parid"].ToString();
                // This is the only Ktype lookup here that assigns StypeID, always to the fixed
                // "00001".
                ki.StypeID = "00001";
            }
            return ki;
        }
        /// <summary>
        /// Looks up a btype row by typeid with no deleted, soncount or isclient condition, so both
        /// customer and supplier rows can match.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            Models.Model.BtypeInfo bi = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return bi;
        }
        /// <summary>
        /// Finds a non-deleted btype row with soncount 0 by user code, with no isclient condition;
        /// the first row wins when several match.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            Models.Model.BtypeInfo bi = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode  and soncount=0 and deleted=0 ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                bi = null;
            }
            else
            {
                bi.BtypeID = dt.Rows[0]["typeid"].ToString();
                bi.BUserCode = dt.Rows[0]["usercode"].ToString();
                bi.BFullName = dt.Rows[0]["fullname"].ToString();
                bi.Soncount = dt.Rows[0]["soncount"].ToString();
                bi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return bi;
        }
        /// <summary>
        /// Looks up an employee by typeid with no deleted or soncount condition; null is returned
        /// when the table is null or empty.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            Models.Model.EmployeeInfo ei = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei.ParID = dt.Rows[0]["parid"].ToString();
                ei.EtypeID = dt.Rows[0]["typeid"].ToString();
                ei.EUserCode = dt.Rows[0]["usercode"].ToString();
                ei.EFullName = dt.Rows[0]["fullname"].ToString();
                ei.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return ei;
        }
        /// <summary>
        /// Selects up to 20 non-deleted stock rows with soncount 0 whose typeid contains neither D
        /// nor T, and that either have no EcShopStock entry or have one whose KUserCode differs
        /// from UserCode; a null db is replaced by the soft database from DatabaseContext.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // The first alternative picks stock that has never been recorded in EcShopStock; the
            // second picks recorded stock whose code no longer matches, so a changed UserCode
            // makes a row eligible again.
            string sql = @"select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
 and typeid not like '%D%'  and typeid not like '%T%' 
and (typeid not in (select ktypeid from [EcShopStock])  
or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";

            // dt is used without a null check here, unlike the single-record lookups.
            DataTable dt = db.GetDataTable(sql);
            List<Models.Model.KtypeInfo> list = new List<KtypeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.KtypeInfo ki = new KtypeInfo();
                ki.KFullName = dt.Rows[i]["FullName"].ToString();
                ki.KtypeID = dt.Rows[i]["typeId"].ToString();
                ki.KUserCode = dt.Rows[i]["UserCode"].ToString();
                ki.ParID = dt.Rows[i]["parid"].ToString();
                ki.Soncount = dt.Rows[i]["soncount"].ToString();
                // Only the first row for each KUserCode is kept, so two stock rows sharing a user
                // code yield one KtypeInfo, the earlier one in table order.
                if (!list.Exists(x => x.KUserCode == ki.KUserCode))
                {
                    list.Add(ki);
                }
            }
            return list;
        }
        /// <summary>
        /// Maps the shop's softordertype to a voucher type code: "1" gives "300", "2" gives "11",
        /// and any other value, null included, falls through to "151".
        /// </summary>
        public override string GetVchType(Models.Model.ShopInfo si)
        {
            string vchType = "151";
            switch (si.softordertype)
            {
                case "1":
                    vchType = "300";
                    break;
                case "2":
                    vchType = "11";
                    break;
                default:
                    vchType = "151";
                    break;
            }
            return vchType;
        }
        /// <summary>
        /// Returns null without querying.
        /// </summary>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// Returns null without querying, whatever the shop or requested count.
        /// </summary>
        public override List<UserInfo> Sync_Users(IDataBase db, Models.Model.ShopInfo si, int userCount)
        {
            return null;
        }
        /// <summary>
        /// Collects customer rows (btype, isclient=1, soncount 0, not deleted) in one batch of two
        /// queries: customers with no EcShopCustomer entry, limited by userCount, and customers
        /// whose stored name, code or price type differs from the current one, limited to 50.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, Models.Model.ShopInfo si, int userCount)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<UserInfo> list = new List<UserInfo>();
            // Caps the first query at 30 rows: a request for 100 becomes TOP 30, while 10 stays
            // 10.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // sql1 picks customers never recorded in EcShopCustomer; sql2 picks recorded ones
            // whose stored fields have drifted.
            string sql1 = " typeid not in (select cardid from [EcShopCustomer])";
            // The CASE here is the same one used in both selects, so the stored pricetype is
            // compared with what the current PriceMode produces: '1' becomes '2', '2' becomes '3',
            // '3' becomes '4', '4' becomes '5', anything else '-1'.
            string sql2 = " typeid in (select c.cardid from EcShopCustomer c where (c.username!=fullname or c.usercode!=btype.usercode  or c.pricetype!=case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'  else '-1' end) and c.cardid=typeid)";
            // userCount is an int, so concatenating it into TOP yields only digits; the two
            // selects are separated only by whitespace and run as one batch.
            string querySql = @"select distinct top " + userCount + @" typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'   else '-1' end as pricetype from btype where deleted=0 and soncount=0 and isclient=1
 and " + sql1 + @" ";
            querySql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode='1' then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'   else '-1' end as pricetype from btype where deleted=0 and soncount=0 and isclient=1
 and " + sql2;
            // GetDataSet returns each select of the batch as its own table, so Tables[0] holds new
            // customers and Tables[1] changed ones.
            DataSet ds = db.GetDataSet(querySql);
            DataTable dt1 = ds.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo si1 = new UserInfo();
                    si1.UserID = dt1.Rows[i]["typeid"].ToString();
                    si1.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    si1.UserName = dt1.Rows[i]["UserName"].ToString();
                    si1.UserType = dt1.Rows[i]["UserType"].ToString();
                    // The receivable total is negated, so an ARTotal of 150.00 becomes a UserMoney
                    // of -150.00; the supplier queries keep APTotal's sign.
                    si1.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    si1.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    si1.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    si1.PriceType = dt1.Rows[i]["pricetype"].ToString();
                    // The two queries are disjoint on typeid (not in versus in EcShopCustomer),
                    // and each uses DISTINCT, so a row can come from only one of the tables.
                    if (!list.Contains(si1))
                    {
                        list.Add(si1);
                    }
                }
            }
            // The second table is mapped exactly like the first, with the same negation of the
            // receivable total.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo si1 = new UserInfo();
                    si1.UserID = dt2.Rows[i]["typeid"].ToString();
                    si1.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    si1.UserName = dt2.Rows[i]["UserName"].ToString();
                    si1.UserType = dt2.Rows[i]["UserType"].ToString();
                    si1.UserMoney = -ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    si1.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    si1.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    si1.PriceType = dt2.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(si1))
                    {
                        list.Add(si1);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Collects supplier rows (btype, isclient=0, soncount 0, not deleted) in the same
        /// two-query pattern as the customers: up to 50 with no EcShopSupply entry and up to 50
        /// whose name, code or price type has changed.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            try
            {
                List<UserInfo> list = new List<UserInfo>();
                string sql1 = " typeid not in (select cardid from [EcShopSupply])";
                // Supplier price modes map differently from customers and are compared as numbers:
                // 2 through 6 become '2' through '6', 7 becomes '0', and anything else '-1'.
                string sql2 = " typeid in(select c.cardid from EcShopSupply c where (c.username!=fullname or c.usercode!=btype.usercode or c.pricetype!=case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end) and c.cardid=typeid)";

                // Unlike the customer query, the first select has a fixed TOP 50 and takes no
                // count from the caller.
                string querySql = @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0
 and " + sql1 + "";
                querySql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0
 and " + sql2 + "";

                // Tables[0] holds never-recorded suppliers and Tables[1] recorded ones whose
                // stored fields differ.
                DataSet ds = db.GetDataSet(querySql);
                DataTable dt1 = ds.Tables[0];
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo si1 = new UserInfo();
                        si1.UserID = dt1.Rows[i]["typeid"].ToString();
                        si1.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        si1.UserName = dt1.Rows[i]["UserName"].ToString();
                        si1.UserType = dt1.Rows[i]["UserType"].ToString();
                        // Supplier money is APTotal as stored, without the sign change used for
                        // customers.
                        si1.UserMoney = ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        si1.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        si1.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        si1.PriceType = dt1.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(si1))
                        {
                            list.Add(si1);
                        }
                    }
                }
                DataTable dt2 = ds.Tables[1];
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo si1 = new UserInfo();
                        si1.UserID = dt2.Rows[i]["typeid"].ToString();
                        si1.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        si1.UserName = dt2.Rows[i]["UserName"].ToString();
                        si1.UserType = dt2.Rows[i]["UserType"].ToString();
                        si1.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                        si1.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        si1.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        si1.PriceType = dt2.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(si1))
                        {
                            list.Add(si1);
                        }
                    }
                }
                return list;
            }
            catch
            {
                // Any failure in the query or the mapping yields null instead of a partial list,
                // so callers must handle null as well as empty.
                return null;
            }
        }
        /// <summary>
        /// Returns employees to push to EcShopEmployee: non-deleted rows with soncount 0 and a
        /// parid other than 'root' that are either not yet recorded or recorded under a different
        /// UserCode.
        /// </summary>
        public override List<Models.Model.EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<Models.Model.EmployeeInfo> list = new List<EmployeeInfo>();
            // Each half has its own TOP 10, so at most 20 rows come back; UNION also drops rows
            // that are identical in both halves.
            string sql = @" SELECT TOP 10
        typeid, UserCode, FullName, soncount, Parid
 FROM   employee
 WHERE  soncount = '0'
        AND deleted = 0
        AND parid != 'root'
        AND typeid NOT IN ( SELECT  cardid
                            FROM    [EcShopEmployee] )
 UNION
 SELECT TOP 10
        typeid, UserCode, FullName, soncount, Parid
 FROM   employee e
 WHERE  soncount = '0'
        AND deleted = 0
        AND parid != 'root'
        AND typeid IN ( SELECT  c.cardid
                        FROM    EcShopEmployee c
                        WHERE   c.UserCode != e.UserCode
                                AND c.cardid = e.typeid );";

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.EmployeeInfo ei = new EmployeeInfo();
                    ei.EtypeID = dt.Rows[i]["typeid"].ToString();
                    ei.EFullName = dt.Rows[i]["fullname"].ToString();
                    ei.EUserCode = dt.Rows[i]["usercode"].ToString();
                    ei.ParID = dt.Rows[i]["parid"].ToString();
                    ei.Soncount = dt.Rows[i]["soncount"].ToString();
                    // Rows from the two halves differ in typeid by construction, so this check
                    // only matters if the table itself holds repeated rows.
                    if (!list.Contains(ei))
                    {
                        list.Add(ei);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the current calendar month as text, from "1" to "12", without using db; in March
        /// the result is "3".
        /// </summary>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                return DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                // On failure the message is logged as an error under a fixed caption and "0" is
                // returned as the period.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message, new object[0]);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }
        /// <summary>
        /// Returns null with both counts set to 0; the out parameters must be assigned on every
        /// path.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {

            rowCount = 0;
            pageCount = 0;
            return null;
        }
        /// <summary>
        /// Returns null with zero counts, like the synchronized variant.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        /// <summary>
        /// Passes a filter for customers already recorded in EcShopCustomer to the shared paged
        /// customer query.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = "typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, sql, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// The negated filter lists customers not yet recorded; paging and search work as for the
        /// synchronized list.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = " typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, sql, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Lists suppliers already recorded in EcShopSupply through the shared paged supplier
        /// query.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = " typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, sql, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Lists suppliers with no EcShopSupply entry through the same paged query.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = " typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, sql, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Lists employees already recorded in EcShopEmployee through the shared paged employee
        /// query.
        /// </summary>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Lists employees with no EcShopEmployee entry through the same paged query.
        /// </summary>
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string sql = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, sql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 查询职员
        /// </summary>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Twenty rows per page; the page number is passed to GetResultToTable, which also
            // reports the total rowCount and pageCount for these conditions.
            db.PageSize = 20;
            db.IsWriteLog = true;
            StringHelper tableNames = new StringHelper();
            tableNames.Append(" employee ");
            StringHelper columnNames = new StringHelper();
            columnNames.Append("typeid,UserCode,FullName,soncount,Parid");
            // Where clauses and filters accumulate on the db object, so anything already added to
            // the db is combined with these conditions.
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            // Rows whose parid is '0' are excluded in addition to deleted and soncount conditions.
            db.AddFilter("parid!='0'");
            db.AddSelect(tableNames.ToString(), "typeid");
            db.ColumnNames = columnNames.ToString();
            // The code and name search values are matched with the Like operator.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            // The caller's filter decides whether recorded or unrecorded employees are listed.
            db.AddFilter(filterSQL);
            // No sort order is set for employees, unlike the supplier and customer pages.
            DataTable data = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.EmployeeInfo> list = new List<EmployeeInfo>();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                EmployeeInfo ui = new EmployeeInfo();
                ui.EtypeID = data.Rows[i]["typeid"].ToString();
                ui.EFullName = data.Rows[i]["fullname"].ToString();
                ui.EUserCode = data.Rows[i]["usercode"].ToString();
                ui.ParID = data.Rows[i]["parid"].ToString();
                ui.Soncount = data.Rows[i]["soncount"].ToString();
                // Each row creates a new object, so this check relies on how EmployeeInfo defines
                // equality.
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }
        /// <summary>
        /// 查询供应商
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Supplier pages also hold 20 rows and turn on logging for the query.
            db.PageSize = 20;
            db.IsWriteLog = true;
            StringHelper tableNames = new StringHelper();
            tableNames.Append(" btype ");
            StringHelper columnNames = new StringHelper();
            // The column list carries the same supplier price-type CASE as Sync_Supplys, so both
            // report identical pricetype values.
            columnNames.Append(" typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,CreditCount as UserCreade,case  when PriceMode=2 then '2' when PriceMode=3 then '3' when PriceMode=4 then '4' when PriceMode=5 then '5' when PriceMode=6 then '6' when PriceMode=7 then '0' else '-1' end as pricetype");
            db.AddSelect(tableNames.ToString(), "typeid");
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            // isclient=0 keeps supplier rows, matching the supplier label in the column list.
            db.AddWhere("isclient", "0");
            // Pages are ordered by typeid descending, so the newest-numbered rows appear first.
            db.SortColumnNames = "typeid desc";
            db.ColumnNames = columnNames.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            db.SortColumnNames = "typeid desc";
            DataTable data = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = data.Rows[i]["typeid"].ToString();
                ui.UserCode = data.Rows[i]["UserCode"].ToString();
                ui.UserName = data.Rows[i]["UserName"].ToString();
                ui.UserType = data.Rows[i]["UserType"].ToString();
                // As in Sync_Supplys, APTotal keeps its sign.
                ui.UserMoney = ConvertHelper.ToDecimal(data.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = data.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(data.Rows[i]["UserCreade"].ToString());
                ui.PriceType = data.Rows[i]["pricetype"].ToString();
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }
        /// <summary>
        /// 查询客户
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Customer pages hold 20 rows; logging is not switched on here as it is for employees
            // and suppliers.
            db.PageSize = 20;
            StringHelper tableNames = new StringHelper();
            tableNames.Append("btype");
            StringHelper columnNames = new StringHelper();
            // The column list repeats the customer price-type CASE from Sync_Customers so both
            // report the same pricetype.
            columnNames.Append(@"typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,
            '' as UserCardType,CreditCount as UserCreade,case  when PriceMode='1' 
            then '2' when PriceMode='2' then '3' when PriceMode='3' then '4' when PriceMode='4' then '5'   else '-1' end as pricetype  ");
            db.AddSelect(tableNames.ToString(), "typeid");
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            db.AddWhere("isclient", "1");
            db.SortColumnNames = "typeid desc";
            db.ColumnNames = columnNames.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // A second filter keeps only typeids listed in EcShopSelectCustomer, so a customer
            // must be listed there to appear in either the recorded or the unrecorded page.
            db.AddFilter("typeid in (select cardid from EcShopSelectCustomer)");
            DataTable data = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Models.Model.UserInfo> list = new List<UserInfo>();
            for (int i = 0; i < data.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = data.Rows[i]["typeid"].ToString();
                ui.UserCode = data.Rows[i]["UserCode"].ToString();
                ui.UserName = data.Rows[i]["UserName"].ToString();
                ui.UserType = data.Rows[i]["UserType"].ToString();
                // The receivable total is negated, as in Sync_Customers.
                ui.UserMoney = -ConvertHelper.ToDecimal(data.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = data.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(data.Rows[i]["UserCreade"].ToString());
                ui.PriceType = data.Rows[i]["pricetype"].ToString();
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }
        /// <summary>
        /// Finds up to 50 EcShopEmployee entries whose CardID no longer exists in employee or
        /// points to a row with deleted=1, and returns them marked for removal.
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<Models.Model.EmployeeInfo> list = new List<EmployeeInfo>();
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.EmployeeInfo ui = new EmployeeInfo();
                ui.EtypeID = dt.Rows[i]["CardID"].ToString();
                ui.EFullName = dt.Rows[i]["UserName"].ToString();
                ui.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // ParID and Soncount are blank because the source employee row may no longer
                // exist.
                ui.ParID = "";
                ui.Soncount = "";
                ui.Status = "5";//删除
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds up to 50 EcShopCustomer entries whose CardID is missing from btype, or that point
        /// at a row with deleted or stopSale set and are listed in EcShopSelectCustomer.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<Models.Model.UserInfo> list = new List<UserInfo>();
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1 or b.stopSale=1)) and a.cardid in (select CardID from EcShopSelectCustomer)";
            // Only identity fields are mapped; money and credit columns are selected but not
            // copied.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";//删除
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }

        /// <summary>
        /// Finds up to 50 EcShopSupply entries whose CardID is missing from btype or points at a
        /// deleted row; unlike customers, stopSale is not checked.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<Models.Model.UserInfo> list = new List<UserInfo>();
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            // Each match becomes a UserInfo holding only its id, name and code plus the removal
            // status.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Models.Model.UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";//删除
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }
    }
}
