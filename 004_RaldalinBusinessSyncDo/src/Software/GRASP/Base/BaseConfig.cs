/*
 * Reads the employee, btype and stock tables through IDataBase and copies the rows into the shared
 * model objects used for syncing with an online shop. Each lookup method binds one named
 * parameter, runs one query and copies columns into an EmployeeInfo, BtypeInfo or KtypeInfo,
 * returning null when no row matches. The Sync_ methods pick a limited batch of leaf, non-deleted
 * records that are either missing from the EcShop mirror tables or differ from them. The
 * GetAllSoftWareDelete methods find mirror rows whose source record is gone or deleted and give
 * them Status "5". The paging methods set up the db object's query builder step by step and then
 * read one page of 20 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.GRASP.Base
{
    /// <summary>
    /// Overrides the shared BaseConfig queries for this table layout; several overrides run no
    /// query and return null, so callers must treat null as "no data" and not assume an empty list.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        /// <summary>
        /// Runs no query and returns null for every parid.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }
        /// <summary>
        /// Returns null without reading the database.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null; 
        }
        /// <summary>
        /// Returns null whatever type is passed.
        /// </summary>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }
        /// <summary>
        /// Lists the direct children of one employee node; only rows with deleted=0 are returned,
        /// and an empty list (not null) comes back when nothing matches.
        /// </summary>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> employeeinfolist = new List<EmployeeInfo>();

            // The parameter is registered on db before the SQL text is chosen; both branches use
            // @parid, so the binding applies whichever one runs.
            db.AddInParam("parid", parid);
            string sql = "";
            // The root id "00000" takes a branch that adds parid!='0', keeping rows with parent
            // '0' out of the root listing.
            if (parid != "00000")
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   " +
                    "deleted=0   " +
                    "and Parid=@parid";
            }
            else
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   " +
                    "deleted=0    " +
                    "and parid=@parid  " +
                    "and parid!='0'";
            }

            // The result columns are looked up below with different letter case ("fullname"
            // against FullName). DataRow name lookup falls back to a case-insensitive match, so
            // this works as long as no two columns differ only in case.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo eInfo = new EmployeeInfo();
                eInfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                eInfo.EFullName = dt.Rows[i]["fullname"].ToString();
                eInfo.EUserCode = dt.Rows[i]["usercode"].ToString();
                eInfo.ParID = dt.Rows[i]["parid"].ToString();
                // Soncount is copied as text; the queries elsewhere treat 0 as a leaf with no
                // children.
                eInfo.Soncount = dt.Rows[i]["soncount"].ToString();
                employeeinfolist.Add(eInfo);
            }

            return employeeinfolist;
        }
        /// <summary>
        /// Finds one leaf, non-deleted employee by user code. Because of "top 1", duplicate codes
        /// yield just the first row the server returns, and the result is null when no row matches
        /// or the table is null.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string eusercode)
        {
            EmployeeInfo eInfo = new EmployeeInfo();
            db.AddInParam("eusercode", eusercode);
            string sql = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@eusercode " +
                " and soncount=0 " +
                "and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                eInfo = null;
                return null;
            }
            eInfo.EtypeID = dt.Rows[0]["typeId"].ToString();
            eInfo.EUserCode = dt.Rows[0]["UserCode"].ToString();
            eInfo.EFullName = dt.Rows[0]["FullName"].ToString();
            eInfo.Soncount = dt.Rows[0]["soncount"].ToString();
            eInfo.ParID = dt.Rows[0]["Parid"].ToString();
            return eInfo;
        }
        /// <summary>
        /// Lists the direct children of a btype node, limited to client rows (isclient=1) that are
        /// not deleted; root handling matches the employee version above.
        /// </summary>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> infoList = new List<BtypeInfo>();

            db.AddInParam("parid", parid);
            string sql = "";
            // For the root id "00000" the query also excludes parid '0', the same way as the
            // employee and stock listings.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   " +
                    "deleted=0 " +
                    "and isclient=1 " +
                    " and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   " +
                    "deleted=0 " +
                    "and isclient=1 " +
                    "  and parid=@parid and parid!='0'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo info = new BtypeInfo();
                info.BtypeID = dt.Rows[i]["typeId"].ToString();
                info.BFullName = dt.Rows[i]["FullName"].ToString();
                info.BUserCode = dt.Rows[i]["UserCode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                infoList.Add(info);
            }

            return infoList;
        }
        /// <summary>
        /// Lists the non-deleted stock nodes under one parent, using the same root rule for
        /// "00000".
        /// </summary>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> infoList = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   " +
                    "deleted=0   " +
                    "and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   " +
                    "deleted=0 " +
                    "  and parid=@parid " +
                    "  and parid!='0'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo info = new KtypeInfo();
                info.KtypeID = dt.Rows[i]["typeid"].ToString();
                info.KFullName = dt.Rows[i]["fullname"].ToString();
                info.KUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                infoList.Add(info);
            }
            return infoList;
        }
        /// <summary>
        /// Looks a stock row up by its typeid with no deleted or soncount filter, so deleted and
        /// parent nodes are returned as well; if several rows match, the first one is used.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo info = new KtypeInfo();

            db.AddInParam("ktypeid", ktypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";
            DataTable dt = db.GetDataTable(sql);
            // No row means null, not an empty object, so callers must check for null before
            // reading fields.
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
                return null;
            }
            info.KtypeID = dt.Rows[0]["typeid"].ToString();
            info.KUserCode = dt.Rows[0]["usercode"].ToString();
            info.KFullName = dt.Rows[0]["fullname"].ToString();
            info.Soncount = dt.Rows[0]["soncount"].ToString();
            info.ParID = dt.Rows[0]["parid"].ToString();
            return info;
        }
        /// <summary>
        /// Looks up a leaf, non-deleted stock row by user code and takes the first row if the code
        /// repeats.
        /// </summary>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo info = new KtypeInfo();

            db.AddInParam("usercode", kusercode);
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode " +
                "and soncount=0 " +
                "and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
                return null;
            }
            info.KtypeID = dt.Rows[0]["typeid"].ToString();
            info.KUserCode = dt.Rows[0]["usercode"].ToString();
            info.KFullName = dt.Rows[0]["fullname"].ToString();
            info.Soncount = dt.Rows[0]["soncount"].ToString();
            info.ParID = dt.Rows[0]["parid"].ToString();
            // StypeID is not read from the database; every stock found by user code gets the fixed
            // value "00001".
            info.StypeID = "00001";
            return info;
        }
        /// <summary>
        /// Looks up a btype by typeid with no isclient, deleted or soncount filter, so it can
        /// return suppliers, parent nodes or deleted entries.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo info = new BtypeInfo();

            db.AddInParam("btypeid", btypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
                return null;
            }
            info.BtypeID = dt.Rows[0]["typeid"].ToString();
            info.BUserCode = dt.Rows[0]["usercode"].ToString();
            info.BFullName = dt.Rows[0]["fullname"].ToString();
            info.Soncount = dt.Rows[0]["soncount"].ToString();
            info.ParID = dt.Rows[0]["parid"].ToString();
            return info;
        }
        /// <summary>
        /// Looks up a leaf, non-deleted btype by user code; isclient is not checked, so clients and
        /// suppliers can both match.
        /// </summary>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo info = new BtypeInfo();

            db.AddInParam("usercode", usercode);
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode " +
                " and soncount=0 " +
                "and deleted=0 ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
                return null;
            }
            info.BtypeID = dt.Rows[0]["typeid"].ToString();
            info.BUserCode = dt.Rows[0]["usercode"].ToString();
            info.BFullName = dt.Rows[0]["fullname"].ToString();
            info.Soncount = dt.Rows[0]["soncount"].ToString();
            info.ParID = dt.Rows[0]["parid"].ToString();
            return info;
        }
        /// <summary>
        /// Looks up an employee by typeid with no deleted or soncount filter, returning null when
        /// there is no row.
        /// </summary>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo info = new EmployeeInfo();

            db.AddInParam("etypeid", etypeid);
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
                return null;
            }
            info.ParID = dt.Rows[0]["parid"].ToString();
            info.EtypeID = dt.Rows[0]["typeid"].ToString();
            info.EUserCode = dt.Rows[0]["usercode"].ToString();
            info.EFullName = dt.Rows[0]["fullname"].ToString();
            info.Soncount = dt.Rows[0]["soncount"].ToString();
            return info;
        }
        /// <summary>
        /// Picks the next batch of stock records to push: leaf, non-deleted stocks that either have
        /// no EcShopStock row yet or whose EcShopStock row holds a different KUserCode.
        /// </summary>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null db is swapped for the default software database, so callers may pass null
            // here; the lookup methods above have no such fallback.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // "top 20" caps the query itself, and the duplicate check below can only shrink that
            // batch, so at most 20 items come back per call.
            string sql = "select top 20 typeId,UserCode,FullName,soncount,parid from stock where " +
                "deleted=0 and soncount=0  \r\n" +
                "and (typeid not in (select ktypeid from [EcShopStock])  \r\n" +
                "or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";
            DataTable dtsii = db.GetDataTable(sql);
            List<KtypeInfo> sinfolist = new List<KtypeInfo>();
            for (int i = 0; i < dtsii.Rows.Count; i++)
            {
                KtypeInfo pi = new KtypeInfo();
                pi.KFullName = dtsii.Rows[i]["FullName"].ToString();
                pi.KtypeID = dtsii.Rows[i]["typeId"].ToString();
                pi.KUserCode = dtsii.Rows[i]["UserCode"].ToString();
                pi.ParID = dtsii.Rows[i]["parid"].ToString();
                pi.Soncount = dtsii.Rows[i]["soncount"].ToString();
                // Only the first stock for each KUserCode is kept. For example, rows with codes A,
                // B, A give a list of two, and the second A is dropped.
                if (sinfolist.Exists(
                    delegate(KtypeInfo x)
                    {
                        return x.KUserCode == pi.KUserCode;
                    }) == false)
                {
                    sinfolist.Add(pi);
                }
            }
            return sinfolist;
        }
        /// <summary>
        /// Maps the shop's softordertype to a voucher type string: "2" gives "11", while "1", any
        /// other value and no match all give "151".
        /// </summary>
        public override string GetVchType(ShopInfo si)
        {
            string VchType = "151";
            switch (si.softordertype)
            {
                case "1":
                    VchType = "151";
                    break;
                case "2":
                    VchType = "11";
                    break;
                default:
                    VchType = "151";
                    break;
            }

            return VchType;
        }
        /// <summary>
        /// Returns null rather than a table.
        /// </summary>
        public override System.Data.DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// Returns null; the shop and count are not used.
        /// </summary>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            return null;
        }
        /// <summary>
        /// Builds a batch of customers (isclient=1 leaf, non-deleted btype rows) for syncing from
        /// two queries sent as one batch: new customers and changed ones.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, Raldalin.Models.Model.ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> infolist = new List<UserInfo>();
            // The count goes straight into the SQL text as "top N" and is capped at 30; for
            // example 45 becomes 30 and 10 stays 10.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // The first filter picks customers whose typeid is not yet in EcShopCustomer.cardid.
            string customerfilter = " typeid not in (select cardid from [EcShopCustomer])";
            // The second filter picks customers already mirrored whose name, code or mapped price
            // type differs from the mirror row. The CASE here must stay the same as the one in the
            // select list, or every customer would be seen as changed.
            string customerfilter2 = " typeid in(select c.cardid from EcShopCustomer c where (c.username!=fullname or c.usercode!=btype.usercode or c.pricetype!=case  when preprice='0' then '2' " +
                "when preprice='1' then '3' when preprice='2' then '4' " +
                "when preprice='3' then '5' when preprice='4' then '6' " +
                "when preprice='5' then '0' else '-1' end) and c.cardid=typeid)";

            // preprice is mapped to pricetype as '0'→'2', '1'→'3', '2'→'4', '3'→'5', '4'→'6',
            // '5'→'0', and any other value →'-1'. For example, a customer with preprice '3' is
            // sent with pricetype '5'.
            string sql = "select distinct top " + userCount + " typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='0' then '2' " +
                "when preprice='1' then '3' when preprice='2' then '4' " +
                "when preprice='3' then '5' when preprice='4' then '6' " +
                "when preprice='5' then '0' else '-1' end as pricetype from btype where deleted=0 and soncount=0 and isclient=1 \r\n" +
                " and " + customerfilter;

            // The second SELECT is appended to the same string, so GetDataSet gets two statements.
            // Their results arrive as Tables[0] (new, up to the capped count) and Tables[1]
            // (changed, up to 50), which is the order the code below relies on.
            sql += "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='0' then '2' " +
                "when preprice='1' then '3' when preprice='2' then '4' " +
                "when preprice='3' then '5' when preprice='4' then '6' " +
                "when preprice='5' then '0' else '-1' end as pricetype from btype where deleted=0 and soncount=0 and isclient=1 \r\n" +
                " and " + customerfilter2;

            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dt.Rows[i]["typeid"].ToString();
                    user.UserCode = dt.Rows[i]["UserCode"].ToString();
                    user.UserName = dt.Rows[i]["UserName"].ToString();
                    user.UserType = dt.Rows[i]["UserType"].ToString();
                    // The receivable total is sent with its sign flipped, so ARTotal 120.5 becomes
                    // UserMoney -120.5; suppliers below keep APTotal unflipped.
                    user.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                    user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Whether a repeat is skipped depends on how UserInfo defines equality,
                    // because Contains uses it to compare with the users already added.
                    if (!infolist.Contains(user))
                    {
                        infolist.Add(user);
                    }
                }
            }

            // Changed customers are added after the new ones, using the same copy rules and the
            // same Contains check, so the list holds new ones first.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dt2.Rows[i]["typeid"].ToString();
                    user.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    user.UserName = dt2.Rows[i]["UserName"].ToString();
                    user.UserType = dt2.Rows[i]["UserType"].ToString();
                    user.UserMoney = -(ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString()));
                    user.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt2.Rows[i]["pricetype"].ToString();
                    if (!infolist.Contains(user))
                    {
                        infolist.Add(user);
                    }
                }
            }
            return infolist;
        }

        /// <summary>
        /// Builds a batch of suppliers (isclient=0 leaf, non-deleted btype rows), up to 50 new and
        /// up to 50 changed, in the same two-statement form as Sync_Customers.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            try
            {
                List<UserInfo> infolist = new List<UserInfo>();

                string supplyfilter = " typeid not in (select cardid from [EcShopSupply])";
                // A supplier counts as changed only when its name or code differs from
                // EcShopSupply; price type is not compared here, unlike customers.
                string supplyfilter2 = " typeid in(select c.cardid from EcShopSupply c where (c.username!=fullname or c.usercode!=btype.usercode) and c.cardid=typeid)";

                // preprice is passed through as pricetype without the customer mapping, and
                // APTotal keeps its sign.
                string sql = "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,preprice as pricetype  from btype where deleted=0 and soncount=0 and isclient=0 \r\n" +
                    " and " + supplyfilter;
                sql += "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,preprice as pricetype  from btype where deleted=0 and soncount=0 and isclient=0 \r\n" +
                    " and " + supplyfilter2;

                DataSet ds = db.GetDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dt.Rows[i]["typeid"].ToString();
                        user.UserCode = dt.Rows[i]["UserCode"].ToString();
                        user.UserName = dt.Rows[i]["UserName"].ToString();
                        user.UserType = dt.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!infolist.Contains(user))
                        {
                            infolist.Add(user);
                        }
                    }
                }

                // Tables[1] holds the changed suppliers from the second statement.
                DataTable dt2 = ds.Tables[1];
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dt2.Rows[i]["typeid"].ToString();
                        user.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        user.UserName = dt2.Rows[i]["UserName"].ToString();
                        user.UserType = dt2.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dt2.Rows[i]["pricetype"].ToString();
                        if (!infolist.Contains(user))
                        {
                            infolist.Add(user);
                        }
                    }
                }
                return infolist;
            }
            catch
            {
                // Any exception in the queries or row copying gives null instead of a partial
                // list, so callers must tell null (failure) apart from an empty list (nothing to
                // sync).
                return null;
            }
        }

        /// <summary>
        /// Picks up to 20 leaf, non-deleted employees with a parent other than '0': up to 10 whose
        /// EcShopEmployee UserCode differs and up to 10 not yet in EcShopEmployee.
        /// </summary>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> infolist = new List<EmployeeInfo>();
            // UNION (not UNION ALL) removes identical rows, and each "top 10" applies to its own
            // half before the halves are merged.
            string sql = @"
select top 10 typeid,UserCode,FullName,soncount,Parid 
from employee e
where deleted=0 and soncount='0' 
    and parid!='0' and typeid in(
    select c.cardid 
    from EcShopEmployee c 
    where c.UserCode!=e.UserCode and c.cardid=e.typeid) 
 
union 
select top 10 typeid,UserCode,FullName,soncount,Parid 
from employee 
where deleted=0 and soncount='0' 
    and parid!='0' and typeid not in (
    select cardid 
    from [EcShopEmployee]);";
            DataTable dt = db.GetDataTable(sql);
            // A null or empty table leaves the list empty rather than returning null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    EmployeeInfo eInfo = new EmployeeInfo();
                    eInfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                    eInfo.EFullName = dt.Rows[i]["fullname"].ToString();
                    eInfo.EUserCode = dt.Rows[i]["usercode"].ToString();
                    eInfo.ParID = dt.Rows[i]["parid"].ToString();
                    eInfo.Soncount = dt.Rows[i]["soncount"].ToString();
                    if (!infolist.Contains(eInfo))
                    {
                        infolist.Add(eInfo);
                    }
                }
            }
            return infolist;
        }
        /// <summary>
        /// Returns the current month number as text from the local clock, for example "3" in March;
        /// the db argument is not used.
        /// </summary>
        public override string GetPeriod(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db)
        {
            try
            {
                return DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }
        /// <summary>
        /// Paging is not set up here: both counts are set to 0 and null is returned.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        /// <summary>
        /// Same as above: zero counts and a null list.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        /// <summary>
        /// Customers already mirrored are those whose typeid appears in EcShopCustomer.cardid; the
        /// shared helper adds this filter to its own.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = "typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// The "not in" filter gives the customers not mirrored yet, with the same paging and
        /// search.
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = " typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Suppliers are split into synchronized and not synchronized by membership in
        /// EcShopSupply.cardid.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = " typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = " typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Employees are split the same way by membership in EcShopEmployee.cardid.
        /// </summary>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Builds a paged employee query by setting state on db: page size, source table with key
        /// typeid, filters, column list and optional code and name matches, and then
        /// GetResultToTable reads the requested page. All of this must happen before
        /// GetResultToTable, and db must not be null because there is no fallback here.
        /// </summary>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb1 = new StringHelper();
            sb1.Append(" employee ");
            StringHelper sb = new StringHelper();
            sb.Append("typeid,UserCode,FullName,soncount,Parid");
            db.AddSelect(sb1.ToString(), "typeid");
            // The root node "00000" is left out of the page.
            db.AddFilter("typeid<>'00000'");
            db.AddFilter("soncount='0' and deleted='0'");
            db.ColumnNames = sb.ToString();
            // The user code and full name from the search boxes are matched with equality, not
            // partial text.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Equal);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            // rowCount and pageCount come from GetResultToTable and are passed straight back to
            // the caller.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<EmployeeInfo> infolist = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo eInfo = new EmployeeInfo();
                eInfo.EtypeID = dt.Rows[i]["typeid"].ToString();
                eInfo.EFullName = dt.Rows[i]["fullname"].ToString();
                eInfo.EUserCode = dt.Rows[i]["usercode"].ToString();
                eInfo.ParID = dt.Rows[i]["parid"].ToString();
                eInfo.Soncount = dt.Rows[i]["soncount"].ToString();
                if (!infolist.Contains(eInfo))
                {
                    infolist.Add(eInfo);
                }
            }
            return infolist;
        }
        /// <summary>
        /// Paged supplier query (isclient=0 leaf, non-deleted btype rows) built the same way; the
        /// filter that selects synced or unsynced rows is added before the fixed supplier filter.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb1 = new StringHelper();
            sb1.Append(" btype ");
            StringHelper sb = new StringHelper();
            // The column aliases match the names the row-copy loop reads, and preprice is passed
            // through without mapping.
            sb.Append(" typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,preprice as pricetype");
            db.AddSelect(sb1.ToString(), "typeid");
            db.ColumnNames = sb.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Equal);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            db.AddFilter("deleted=0 and soncount=0 and isclient=0 ");
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> infolist = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!infolist.Contains(user))
                {
                    infolist.Add(user);
                }
            }
            return infolist;
        }
        /// <summary>
        /// Paged customer query (isclient=1 leaf, non-deleted btype rows) with the same
        /// preprice-to-pricetype CASE as Sync_Customers and with the receivable total's sign
        /// flipped.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb1 = new StringHelper();
            sb1.Append(" btype ");
            StringHelper sb = new StringHelper();
            sb.Append("typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='0' then '2' when preprice='1' then '3' when preprice='2' then '4' when preprice='3' then '5' when preprice='4' then '6' when preprice='5' then '0' else '-1' end as pricetype ");
            db.AddSelect(sb1.ToString(), "typeid");
            db.AddFilter("deleted=0 and soncount=0 and isclient=1");
            db.ColumnNames = sb.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Equal);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> infolist = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // The sign flip keeps paged results the same as Sync_Customers, so ARTotal 80 is
                // shown as -80.
                user.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!infolist.Contains(user))
                {
                    infolist.Add(user);
                }
            }
            return infolist;
        }
        /// <summary>
        /// Finds up to 50 EcShopEmployee rows whose CardID no longer exists in employee or points
        /// to an employee marked deleted=1.
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> infolist = new List<EmployeeInfo>();
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo eInfo = new EmployeeInfo();
                eInfo.EtypeID = dt.Rows[i]["CardID"].ToString();
                eInfo.EFullName = dt.Rows[i]["UserName"].ToString();
                eInfo.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Source fields that do not exist in the mirror table are set to empty strings,
                // and Status "5" marks each entry as found by this deletion check.
                eInfo.ParID = "";
                eInfo.Soncount = "";
                eInfo.Status = "5";
                if (!infolist.Contains(eInfo))
                {
                    infolist.Add(eInfo);
                }
            }
            return infolist;
        }
        /// <summary>
        /// Same deletion check for EcShopCustomer against btype; isclient is not tested, so any
        /// btype row with that id counts as present.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> infolist = new List<UserInfo>();
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["CardID"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only the id, name, code and Status are filled in; money and price fields keep
                // their defaults.
                user.Status = "5";
                if (!infolist.Contains(user))
                {
                    infolist.Add(user);
                }
            }
            return infolist;
        }
        /// <summary>
        /// Same deletion check for EcShopSupply against btype, returning at most 50 entries, each
        /// with Status "5".
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> infolist = new List<UserInfo>();
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["CardID"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.Status = "5";
                if (!infolist.Contains(user))
                {
                    infolist.Add(user);
                }
            }
            return infolist;
        }
    }
}
