/*
 * Reads and maps records from the accounting tables employee, btype and stock into the shared
 * model types EmployeeInfo, BtypeInfo, KtypeInfo and UserInfo. It also chooses which of those
 * records still need to be pushed to the EcShop mirror tables. Single-record lookups and child
 * lists run one parameterised query on the IDataBase the caller passes in. The Sync_ methods
 * compare each source table with its EcShop mirror and return a bounded batch of new or changed
 * rows, and the GetAllSoftWareDelete methods return mirror rows whose source row is gone or marked
 * deleted. The paged list helpers first build up a query on the db object through its builder
 * calls and then read a single page of 20 rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.CMSQ.Base
{
    /// <summary>
    /// Overrides the shared software configuration for this product; every method that touches data
    /// takes an IDataBase, and any parameters or filters a method adds are stored on that same
    /// instance.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        /// <summary>
        /// 根据父级类别获取软件类别
        /// </summary>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }

        /// <summary>
        /// 获取全部类别
        /// </summary>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// 获取全部商品资料
        /// </summary>
        /// <returns></returns>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            return null;
        }

        /// <summary>
        /// 获取员工类别
        /// </summary>
        /// <returns></returns>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // Returns one EmployeeInfo for each undeleted employee row whose Parid equals parid;
            // when nothing matches the list is empty rather than null.
            var li = new List<EmployeeInfo>();
            // Both query texts below use @parid, so the parameter is registered before the branch
            // runs and holds whichever text is picked.
            db.AddInParam("parid", parid);
            var commData = "";
            // Only the literal "00000" takes the second text, which keeps the same Parid equality
            // and adds parid!='0'; every other value, null included, takes the first.
            if (parid != "00000")
                commData = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid";
            else
                commData = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0    and parid=@parid  and parid!='0'";
            // The rows are mapped in the order the database returns them, and there is no ORDER
            // BY, so callers should not rely on any sort.
            var dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new EmployeeInfo();
                ei.EtypeID = dataTable.Rows[i]["typeid"].ToString();
                // DataRow lookup by column name ignores case, so "fullname" and "usercode" find
                // the FullName and UserCode columns from the select list.
                ei.EFullName = dataTable.Rows[i]["fullname"].ToString();
                ei.EUserCode = dataTable.Rows[i]["usercode"].ToString();
                ei.ParID = dataTable.Rows[i]["parid"].ToString();
                ei.Soncount = dataTable.Rows[i]["soncount"].ToString();
                li.Add(ei);
            }
            return li;
        }
        /// <summary>
        /// 根据usercode 获取员工对象
        /// </summary>
        /// <param name="eusercode"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string eusercode)
        {
            // Returns the first undeleted employee with this UserCode and soncount 0, or null when
            // there is none; the object created here is thrown away on that path.
            var ei = new EmployeeInfo();
            db.AddInParam("eusercode", eusercode);
            // top 1 keeps one row even when several employees share a UserCode; with no ORDER BY
            // the database decides which row that is.
            var sql = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@eusercode  and soncount=0 and deleted=0";
            var dataTable = db.GetDataTable(sql);
            // A null table and an empty table are handled the same way, so a missing employee
            // always gives null and never an exception at this point.
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                ei.EtypeID = dataTable.Rows[0]["typeId"].ToString();
                ei.EUserCode = dataTable.Rows[0]["UserCode"].ToString();
                ei.EFullName = dataTable.Rows[0]["FullName"].ToString();
                ei.Soncount = dataTable.Rows[0]["soncount"].ToString();
                ei.ParID = dataTable.Rows[0]["Parid"].ToString();
            }
            return ei;
        }
        /// <summary>
        /// 获取軟件往來單位類別
        /// </summary>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // Same pattern as the employee list, but against btype with isclient=1, so only
            // customer-side rows under parid come back and isclient=0 rows never do.
            var li = new List<BtypeInfo>();
            db.AddInParam("parid", parid);
            var commData = "";
            // As with employees, "00000" adds only parid!='0' to the same equality test on the
            // parameter.
            if (parid != "00000")
                commData = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1  and parid=@parid";
            else
                commData = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1   and parid=@parid and parid!='0'";
            var dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var bp = new BtypeInfo();
                // Column names are matched without regard to case, as above; all five values are
                // stored as strings, soncount included.
                bp.BtypeID = dataTable.Rows[i]["typeId"].ToString();
                bp.BFullName = dataTable.Rows[i]["FullName"].ToString();
                bp.BUserCode = dataTable.Rows[i]["UserCode"].ToString();
                bp.ParID = dataTable.Rows[i]["parid"].ToString();
                bp.Soncount = dataTable.Rows[i]["soncount"].ToString();
                li.Add(bp);
            }
            return li;
        }
        /// <summary>
        /// 获取軟件倉庫類別
        /// </summary>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // Same pattern against stock; this table is not split by isclient, so every undeleted
            // child of parid is returned.
            var li = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            var commData = "";
            if (parid != "00000")
                commData = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            else
                commData = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid   and parid!='0'";
            var dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var bp = new KtypeInfo();
                bp.KtypeID = dataTable.Rows[i]["typeid"].ToString();
                bp.KFullName = dataTable.Rows[i]["fullname"].ToString();
                bp.KUserCode = dataTable.Rows[i]["usercode"].ToString();
                bp.ParID = dataTable.Rows[i]["parid"].ToString();
                bp.Soncount = dataTable.Rows[i]["soncount"].ToString();
                li.Add(bp);
            }
            return li;
        }

        /// <summary>
        /// 根据ktypeID 获取 软件倉庫類別对象唯一值
        /// </summary>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Looks up a stock row by typeid alone, so rows that are deleted or have children are
            // still returned, unlike the UserCode lookup below.
            var bp = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            // There is no top 1 here; if several rows share the typeid, only row 0 is mapped.
            var sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";
            var dataTable = db.GetDataTable(sql);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                bp = null;
            }
            else
            {
                bp.KtypeID = dataTable.Rows[0]["typeid"].ToString();
                bp.KUserCode = dataTable.Rows[0]["usercode"].ToString();
                bp.KFullName = dataTable.Rows[0]["fullname"].ToString();
                bp.Soncount = dataTable.Rows[0]["soncount"].ToString();
                bp.ParID = dataTable.Rows[0]["parid"].ToString();
            }
            return bp;
        }

        /// <summary>
        /// 根据UserCode 获取 软件倉庫類別对象唯一值
        /// </summary>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            // Finds a stock row by user code among undeleted rows with soncount 0 only, and
            // returns null when none matches.
            var bp = new KtypeInfo();
            db.AddInParam("usercode", kusercode);
            // Without top 1, a user code that is repeated across rows still maps only the first
            // row returned.
            var sql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";
            var dataTable = db.GetDataTable(sql);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                bp = null;
            }
            else
            {
                bp.KtypeID = dataTable.Rows[0]["typeid"].ToString();
                bp.KUserCode = dataTable.Rows[0]["usercode"].ToString();
                bp.KFullName = dataTable.Rows[0]["fullname"].ToString();
                bp.Soncount = dataTable.Rows[0]["soncount"].ToString();
                bp.ParID = dataTable.Rows[0]["parid"].ToString();
                // StypeID is filled with a fixed value only on this path; GetKtypeInfoByKTypeID
                // leaves it at its default.
                bp.StypeID = "00001";
            }
            return bp;
        }

        /// <summary>
        /// 根据BTypeID 获取 軟件往來單位類別 对象唯一值
        /// </summary>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Matches btype by typeid with no isclient or deleted filter, so customer rows,
            // supplier rows and deleted rows can all be found.
            var bp = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            var sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";
            var dataTable = db.GetDataTable(sql);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                bp = null;
            }
            else
            {
                bp.BtypeID = dataTable.Rows[0]["typeid"].ToString();
                bp.BUserCode = dataTable.Rows[0]["usercode"].ToString();
                bp.BFullName = dataTable.Rows[0]["fullname"].ToString();
                bp.Soncount = dataTable.Rows[0]["soncount"].ToString();
                bp.ParID = dataTable.Rows[0]["parid"].ToString();
            }
            return bp;
        }

        /// <summary>
        /// 根据User Code 获取 軟件往來單位類別 对象唯一值
        /// </summary>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            // Matches btype by user code among undeleted rows with soncount 0 and does not filter
            // on isclient, so a customer and a supplier sharing a code compete for row 0.
            var bp = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            var sql = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode  and soncount=0 and deleted=0 ";
            var dataTable = db.GetDataTable(sql);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                bp = null;
            }
            else
            {
                bp.BtypeID = dataTable.Rows[0]["typeid"].ToString();
                bp.BUserCode = dataTable.Rows[0]["usercode"].ToString();
                bp.BFullName = dataTable.Rows[0]["fullname"].ToString();
                bp.Soncount = dataTable.Rows[0]["soncount"].ToString();
                bp.ParID = dataTable.Rows[0]["parid"].ToString();
            }
            return bp;
        }
        /// <summary>
        /// 根据etypeid获取EmployeeInfo
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Looks up an employee by typeid without any deleted or soncount filter, and returns
            // null when there is no row.
            var ei = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);

            var sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";

            var dataTable = db.GetDataTable(sql);
            if (dataTable == null || dataTable.Rows.Count == 0)
            {
                ei = null;
            }
            else
            {
                // The five assignments are independent of one another; their order has no effect.
                ei.ParID = dataTable.Rows[0]["parid"].ToString();
                ei.EtypeID = dataTable.Rows[0]["typeid"].ToString();
                ei.EUserCode = dataTable.Rows[0]["usercode"].ToString();
                ei.EFullName = dataTable.Rows[0]["fullname"].ToString();
                ei.Soncount = dataTable.Rows[0]["soncount"].ToString();
            }

            return ei;
        }
        /// <summary>
        /// 同步仓库
        /// </summary>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // A null db is replaced with the software database from DatabaseContext; the lookups
            // above have no such fallback and use the argument directly.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Picks at most 20 undeleted stock rows with soncount 0 that are either absent from
            // EcShopStock or stored there under a different user code, so each call returns a
            // bounded batch of new or changed warehouses.
            var commData = @"select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
and (typeid not in (select ktypeid from [EcShopStock])  
or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";
            var kttable = db.GetDataTable(commData);

            var ktli = new List<KtypeInfo>();
            for (int k = 0; k < kttable.Rows.Count; k++)
            {
                var pi = new KtypeInfo();
                pi.KFullName = kttable.Rows[k]["FullName"].ToString();
                pi.KtypeID = kttable.Rows[k]["typeId"].ToString();
                pi.KUserCode = kttable.Rows[k]["UserCode"].ToString();
                pi.ParID = kttable.Rows[k]["parid"].ToString();
                pi.Soncount = kttable.Rows[k]["soncount"].ToString();
                // Entries are deduplicated by KUserCode and the first row for a code wins; for
                // example, two typeids that both carry code K01 produce a single entry, so a batch
                // can hold fewer than 20 items.
                if (!ktli.Exists(x => x.KUserCode == pi.KUserCode))
                {

                    ktli.Add(pi);
                }
            }
            return ktli;
        }
        /// <summary>
        /// 获取销售单据类型,151类型或11类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            // Maps softordertype to a voucher type: "2" gives "11", while "1" and every other
            // value, null included, give "151"; a null si throws when softordertype is read.
            var vchtype = "151";
            switch (si.softordertype)
            {
                case "1":
                    vchtype = "151";
                    break;
                case "2":
                    vchtype = "11";
                    break;
                default:
                    vchtype = "151";
                    break;
            }
            return vchtype;
        }
        /// <summary>
        /// 获取默认账套对象
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            return null;
        }
        /// <summary>
        /// 同步会员卡
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            return null;
        }

        /// <summary>
        /// 根据客户档案往来单位类别，ktypeid,usercode,fullname,soncount等属性 typeId,UserCode,FullName as UserName,'' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade
        /// 返回对应的数据表
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // Falls back to the software database when db is null, the same as the other Sync_
            // methods.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            var li=new List<UserInfo>();
            // userCount limits only the first result set and is capped at 30: 50 becomes 30, 10
            // stays 10, and 0 gives an empty first table.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // Selects customers that have no row in EcShopCustomer yet; the trailing semicolon
            // ends the first statement, so the second SELECT runs separately in the same batch.
            string filterSQL = " and typeid not in (select cardid from [EcShopCustomer]);";
            // Selects customers already mirrored whose stored name, code or price type differ from
            // btype; this CASE must match the one in the select list exactly, or mirrored rows
            // would be seen as changed on every run.
            string filter2SQL = @" AND typeid IN (
            SELECT  c.cardid
            FROM    EcShopCustomer c
            WHERE    c.cardid = typeid 
            AND ( c.username != btype.fullname
                      OR c.usercode != btype.usercode
                      OR c.pricetype != CASE WHEN preprice = '2' THEN '2'
                                             WHEN preprice = '3' THEN '3'
                                             WHEN preprice = '4' THEN '4'
                                             WHEN preprice = '5' THEN '5'
                                             WHEN preprice = '6' THEN '6'
                                             WHEN preprice = '7' THEN '0'
                                             ELSE '-1'
                                        END
                  )
             );";

            // Two SELECTs in one batch: Tables[0] holds up to userCount new customers and
            // Tables[1] up to 30 changed ones, so a call returns at most 60 entries. preprice '2'
            // to '6' map to themselves, '7' maps to '0' and anything else to '-1'; for example
            // preprice '7' gives pricetype '0' and '1' gives '-1'.
            var commData = @"
                SELECT DISTINCT TOP " + userCount + @"
                        typeid ,
                        usercode AS UserCode ,
                        fullname AS UserName ,
                        '客户' AS UserType ,
                        ARTotal AS UserMoney ,
                        '' AS UserCardType ,
                        arlimit AS UserCreade ,
                        CASE WHEN preprice = '2' THEN '2'
                             WHEN preprice = '3' THEN '3'
                             WHEN preprice = '4' THEN '4'
                             WHEN preprice = '5' THEN '5'
                             WHEN preprice = '6' THEN '6'
                             WHEN preprice = '7' THEN '0'
                             ELSE '-1'
                        END AS pricetype
                FROM    btype
                WHERE   deleted = 0
                        AND soncount = 0
                        AND isclient = 1 " + filterSQL + @"
                SELECT DISTINCT TOP 30
                        typeid ,
                        usercode AS UserCode ,
                        fullname AS UserName ,
                        '客户' AS UserType ,
                        ARTotal AS UserMoney ,
                        '' AS UserCardType ,
                        arlimit AS UserCreade ,
                        CASE WHEN preprice = '2' THEN '2'
                             WHEN preprice = '3' THEN '3'
                             WHEN preprice = '4' THEN '4'
                             WHEN preprice = '5' THEN '5'
                             WHEN preprice = '6' THEN '6'
                             WHEN preprice = '7' THEN '0'
                             ELSE '-1'
                        END AS pricetype
                FROM    btype
                WHERE   deleted = 0
                        AND soncount = 0
                        AND isclient = 1 " + filter2SQL;
            // Tables[0] and Tables[1] are indexed directly, so the code depends on the batch
            // returning both result sets, even when one of them is empty.
            var ds = db.GetDataSet(commData);
            var utable = ds.Tables[0];
            if (utable != null
                && utable.Rows.Count > 0)
            {
                for (int i = 0; i < utable.Rows.Count; i++)
                {
                    var uinfo = new UserInfo();
                    uinfo.UserID = utable.Rows[i]["typeid"].ToString();
                    uinfo.UserCode = utable.Rows[i]["UserCode"].ToString();
                    uinfo.UserName = utable.Rows[i]["UserName"].ToString();
                    uinfo.UserType = utable.Rows[i]["UserType"].ToString();
                    // ARTotal is negated when mapped: ARTotal 150 becomes UserMoney -150 and -20
                    // becomes 20, while the supplier path keeps APTotal's sign.
                    uinfo.UserMoney =-ConvertHelper.ToDecimal(utable.Rows[i]["UserMoney"].ToString());
                    uinfo.UserCardType = utable.Rows[i]["UserCardType"].ToString();
                    // arlimit is converted from its text form through ConvertHelper.ToDecimal, the
                    // same way as the money column.
                    uinfo.UserCreade = ConvertHelper.ToDecimal(utable.Rows[i]["UserCreade"].ToString());
                    uinfo.PriceType = utable.Rows[i]["pricetype"].ToString();
                    // The two result sets cannot overlap, because one requires typeid to be
                    // missing from EcShopCustomer and the other requires it to be present;
                    // Contains uses whatever equality UserInfo defines.
                    if (!li.Contains(uinfo))
                    {
                        li.Add(uinfo);
                    }
                }
            }
            // The changed-customer table is mapped exactly like the first one, including the
            // negated balance and the pricetype string.
            var utable2 = ds.Tables[1];
            if (utable2!=null
                && utable2.Rows.Count > 0)
            {
                for (int i = 0; i < utable2.Rows.Count; i++)
                {
                    var uinfo = new UserInfo();
                    uinfo.UserID = utable2.Rows[i]["typeid"].ToString();
                    uinfo.UserCode = utable2.Rows[i]["UserCode"].ToString();
                    uinfo.UserName = utable2.Rows[i]["UserName"].ToString();
                    uinfo.UserType = utable2.Rows[i]["UserType"].ToString();
                    uinfo.UserMoney =-ConvertHelper.ToDecimal(utable2.Rows[i]["UserMoney"].ToString());
                    uinfo.UserCardType = utable2.Rows[i]["UserCardType"].ToString();
                    uinfo.UserCreade = ConvertHelper.ToDecimal(utable2.Rows[i]["UserCreade"].ToString());
                    uinfo.PriceType = utable2.Rows[i]["pricetype"].ToString();
                    if (!li.Contains(uinfo))
                    {
                        li.Add(uinfo);
                    }
                }
            }
            return li;
        }

        /// <summary>
        /// 根据供货商档案往来单位类别，ktypeid,usercode,fullname,soncount等属性 typeId,UserCode,FullName as UserName,'' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade
        /// 返回对应的数据表
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Supplier counterpart of Sync_Customers: btype rows with isclient=0 are checked
            // against EcShopSupply, with no caller-supplied limit.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Any exception from the query or the mapping is caught and null is returned, so a
            // caller can tell a failure (null) from having nothing to sync (an empty list).
            try
            {
                var li = new List<UserInfo>();
                // Suppliers not yet mirrored; unlike the customer filter, this text starts without
                // "and" because the query strings below supply it.
                string filterSQL = " typeid not in (select cardid from [EcShopSupply])";
                // Suppliers already mirrored whose name, code or price type changed; the CASE
                // repeats the select-list mapping so that matching rows compare as equal.
                string filter2SQL = " typeid in(select c.cardid from EcShopSupply c where (c.username!=btype.fullname or c.usercode!=btype.usercode  or c.pricetype!=case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end) and c.cardid=typeid)";
                // Up to 50 new suppliers; the second statement is added straight after this
                // filter's closing parenthesis, and the batch returns the two result sets in that
                // order.
                var commData = "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0 \r\n and " + filterSQL;
                // Up to 50 changed suppliers, which become Tables[1], so a single call returns at
                // most 100 entries.
                commData += "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype  from btype where deleted=0 and soncount=0 and isclient=0 \r\n and " + filter2SQL;

                var ds = db.GetDataSet(commData);
                var utable = ds.Tables[0];
                if (utable != null
                && utable.Rows.Count > 0)
                {
                    for (int i = 0; i < utable.Rows.Count; i++)
                    {
                        var uinfo = new UserInfo();
                        uinfo.UserID = utable.Rows[i]["typeid"].ToString();
                        uinfo.UserCode = utable.Rows[i]["UserCode"].ToString();
                        uinfo.UserName = utable.Rows[i]["UserName"].ToString();
                        uinfo.UserType = utable.Rows[i]["UserType"].ToString();
                        // APTotal keeps its sign here, unlike the negated ARTotal on the customer
                        // path.
                        uinfo.UserMoney = ConvertHelper.ToDecimal(utable.Rows[i]["UserMoney"].ToString());
                        uinfo.UserCardType = utable.Rows[i]["UserCardType"].ToString();
                        uinfo.UserCreade = ConvertHelper.ToDecimal(utable.Rows[i]["UserCreade"].ToString());
                        uinfo.PriceType = utable.Rows[i]["pricetype"].ToString();
                        // As with customers, the new and changed sets are disjoint through the IN
                        // and NOT IN on EcShopSupply.
                        if (!li.Contains(uinfo))
                        {
                            li.Add(uinfo);
                        }
                    }
                }
                var utable2 = ds.Tables[1];
                if (utable2 != null
                    && utable2.Rows.Count > 0)
                {
                    for (int i = 0; i < utable2.Rows.Count; i++)
                    {
                        var uinfo = new UserInfo();
                        uinfo.UserID = utable2.Rows[i]["typeid"].ToString();
                        uinfo.UserCode = utable2.Rows[i]["UserCode"].ToString();
                        uinfo.UserName = utable2.Rows[i]["UserName"].ToString();
                        uinfo.UserType = utable2.Rows[i]["UserType"].ToString();
                        uinfo.UserMoney = ConvertHelper.ToDecimal(utable2.Rows[i]["UserMoney"].ToString());
                        uinfo.UserCardType = utable2.Rows[i]["UserCardType"].ToString();
                        uinfo.UserCreade = ConvertHelper.ToDecimal(utable2.Rows[i]["UserCreade"].ToString());
                        uinfo.PriceType = utable2.Rows[i]["pricetype"].ToString();
                        if (!li.Contains(uinfo))
                        {
                            li.Add(uinfo);
                        }
                    }
                }
                return li;
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// 同步员工档案
        /// </summary>
        /// <returns></returns>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            var li = new List<EmployeeInfo>();

            // Up to 30 undeleted employees with soncount 0 and parid other than '0' that are
            // either new to EcShopEmployee or stored there under a different UserCode; a change to
            // the name alone is not picked up, because only UserCode is compared.
            var commData = @"SELECT TOP 30
        typeid, UserCode, FullName, soncount, Parid
FROM    employee e
WHERE   deleted = 0
        AND soncount = '0'
        AND parid != '0'
        AND ( typeid NOT IN ( SELECT    cardid
                              FROM      [EcShopEmployee] )
              OR typeid IN ( SELECT c.cardid
                             FROM   EcShopEmployee c
                             WHERE  c.UserCode != e.UserCode
                                    AND c.cardid = e.typeid )
            )";
            var dataTable = db.GetDataTable(commData);
            // There is no null check on the table before the loop; each row becomes one
            // EmployeeInfo with string fields.
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new EmployeeInfo();
                ei.EtypeID = dataTable.Rows[i]["typeid"].ToString();
                ei.EFullName = dataTable.Rows[i]["fullname"].ToString();
                ei.EUserCode = dataTable.Rows[i]["usercode"].ToString();
                ei.ParID = dataTable.Rows[i]["parid"].ToString();
                ei.Soncount = dataTable.Rows[i]["soncount"].ToString();
                // Contains relies on EmployeeInfo's own equality to skip duplicates within the
                // batch.
                if (!li.Contains(ei))
                {
                    li.Add(ei);
                }
            }
            return li;
        }

        /// <summary>
        /// 返回当前月份作为Period值
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetPeriod(IDataBase db)
        {
            // Returns the current local month with no leading zero, for example "3" in March or
            // "12" in December; db is not read.
            ILog loger;
            try
            {
                return DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                // If anything throws, the message is logged as an error with this caption and "0"
                // is returned in place of a month.
                loger = LogHelper.GetLogger();
                loger.Caption = "返回Period值";
                loger.Content.AppendNewLine(ex.Message);
                loger.WriteLog(LogType.Error);
                return "0";
            }
        }


        /// <summary>
        /// 获取已经同步的客户资料列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string subSQL = string.Format("a.vipcardid in (select cardid from EcShopUser)", no, name);
            return GetSoftSynchronizUser(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的客户资料列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string subSQL = string.Format(" a.VipCardID not in (select cardid from [EcShopUser])", no, name);
            return GetSoftSynchronizUser(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已经同步的客户往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Sends the shared paged customer query a filter for typeids that are present in
            // EcShopCustomer; the unsynchronized variant differs only by NOT IN.
            string subSQL = string.Format("typeid in (select cardid from EcShopCustomer)", no, name);
            return GetSoftSynchronizCustomers(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的客户往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string subSQL = string.Format(" typeid not in (select cardid from [EcShopCustomer])", no, name);
            return GetSoftSynchronizCustomers(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// 获取已经同步的供货商往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Filter for suppliers whose typeid already appears in EcShopSupply; the next method
            // uses the NOT IN form for suppliers not yet mirrored.
            string subSQL = string.Format(" typeid in (select distinct cardid from [EcShopSupply])", no, name);
            return GetSoftSynchronizWareSupplys(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的供货商往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string subSQL = string.Format(" typeid not in (select  distinct cardid from [EcShopSupply])", no, name);
            return GetSoftSynchronizWareSupplys(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Builds one paged supplier query on db: the table is btype aliased b and keyed by
        /// b.typeid, with fixed conditions, Like filters from no and name, and the caller's
        /// filterSQL; it then reads page current_page and reports the total rowCount and pageCount.
        /// </summary>
        protected virtual List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name,
            string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Every setting here accumulates on db, so all of them have to be applied before
            // GetResultToTable is called.
            db.PageSize = 20;
            var tablesb = new StringHelper();
            tablesb.Append(@" btype b");
            var sb = new StringHelper();
            sb.Append(@"typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype");
            db.AddSelect(tablesb.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("isclient", "0");
            // Keeps only typeids that begin with 00002; together with the next filters it also
            // drops rows whose parid is '00000' or '0'.
            db.AddFilter(string.Format("b.typeid like '00002%'", no));
            db.AddFilter("b.parid!='00000'");
            // Results are sorted by typeId in descending order within the paged query.
            db.SortColumnNames = "b.typeId desc";
            db.AddFilter("parid<>'0'");
            db.ColumnNames = sb.ToString();
            // The user code and full name search values are added as Like conditions on b.usercode
            // and b.fullname.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dataTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var li = new List<UserInfo>();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var uinfo = new UserInfo();
                uinfo.UserID = dataTable.Rows[i]["typeid"].ToString();
                uinfo.UserCode = dataTable.Rows[i]["UserCode"].ToString();
                uinfo.UserName = dataTable.Rows[i]["UserName"].ToString();
                uinfo.UserType = dataTable.Rows[i]["UserType"].ToString();
                // Supplier balances keep the sign of APTotal, the same as in Sync_Supplys.
                uinfo.UserMoney = ConvertHelper.ToDecimal(dataTable.Rows[i]["UserMoney"].ToString());
                uinfo.UserCardType = dataTable.Rows[i]["UserCardType"].ToString();
                uinfo.UserCreade = ConvertHelper.ToDecimal(dataTable.Rows[i]["UserCreade"].ToString());
                uinfo.PriceType = dataTable.Rows[i]["pricetype"].ToString();
                if (!li.Contains(uinfo))
                {
                    li.Add(uinfo);
                }
            }
            return li;
        }

        /// <summary>
        /// 获取已经同步的员工资料列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Filter for employees whose typeid already appears in EcShopEmployee; the
            // unsynchronized variant below uses NOT IN.
            string subSQL = string.Format(" typeid in (select distinct cardid from [EcShopEmployee])", no, name);
            return GetSoftSynchronizEmployees(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的员工资料列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string subSQL = string.Format(" typeid not in (select  distinct cardid from [EcShopEmployee])", no, name);
            return GetSoftSynchronizEmployees(db, no, name, subSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Paged employee query of 20 rows per page over undeleted rows with parid not '0'; there
        /// is no soncount filter, so rows with children can be listed.
        /// </summary>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name,
           string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            var tablesb = new StringHelper();
            tablesb.Append(" employee ");
            var sb = new StringHelper();
            sb.Append(@"typeid,UserCode,FullName,soncount,Parid");
            db.AddSelect(tablesb.ToString(), "typeid");
            db.AddFilter("deleted=0 and parid!='0'");

            db.ColumnNames = sb.ToString();
            // The caller's IN or NOT IN filter is added last, after the fixed conditions and the
            // column list.
            db.AddFilter(filterSQL);
            DataTable dataTable = db.GetResultToTable(current_page, out rowCount, out pageCount);

            var li = new List<EmployeeInfo>();

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new EmployeeInfo();
                ei.EtypeID = dataTable.Rows[i]["typeid"].ToString();
                ei.EFullName = dataTable.Rows[i]["fullname"].ToString();
                ei.EUserCode = dataTable.Rows[i]["usercode"].ToString();
                ei.ParID = dataTable.Rows[i]["parid"].ToString();
                ei.Soncount = dataTable.Rows[i]["soncount"].ToString();
                if (!li.Contains(ei))
                {
                    li.Add(ei);
                }
            }
            return li;
        }

        /// <summary>
        /// Paged customer query of 20 rows per page over undeleted btype rows with soncount 0 and
        /// isclient=1, narrowed by the caller's EcShopCustomer filter.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name,
            string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            var tablesb = new StringHelper();
            tablesb.Append(@" btype");
            var sb = new StringHelper();
            sb.Append(@" typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade,case  when preprice='2' then '2' when preprice='3' then '3' when preprice='4' then '4' when preprice='5' then '5' when preprice='6' then '6' when preprice='7' then '0' else '-1' end as pricetype");
            db.AddSelect(tablesb.ToString(), "typeid");

            db.AddFilter("deleted=0 and soncount=0 and isclient=1");
            db.ColumnNames = sb.ToString();
            db.AddFilter(filterSQL);
            DataTable dataTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var li = new List<UserInfo>();
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var uinfo = new UserInfo();
                uinfo.UserID = dataTable.Rows[i]["typeid"].ToString();
                uinfo.UserCode = dataTable.Rows[i]["UserCode"].ToString();
                uinfo.UserName = dataTable.Rows[i]["UserName"].ToString();
                uinfo.UserType = dataTable.Rows[i]["UserType"].ToString();
                // ARTotal is negated here as it is in Sync_Customers, so the paged list and the
                // sync batch show the same sign.
                uinfo.UserMoney = -ConvertHelper.ToDecimal(dataTable.Rows[i]["UserMoney"].ToString());
                uinfo.UserCardType = dataTable.Rows[i]["UserCardType"].ToString();
                uinfo.UserCreade = ConvertHelper.ToDecimal(dataTable.Rows[i]["UserCreade"].ToString());
                uinfo.PriceType = dataTable.Rows[i]["pricetype"].ToString();
                if (!li.Contains(uinfo))
                {
                    li.Add(uinfo);
                }
            }
            return li;
        }

        private List<UserInfo> GetSoftSynchronizUser(IDataBase db, string no, string name,
            string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取软件中被删除的员工，按是在EcShopEmployee中存在，而employee表中不存在或被删除标记为1
        /// </summary>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            var li = new List<EmployeeInfo>();

            // Up to 50 EcShopEmployee rows whose CardID no longer exists in employee, or points to
            // an employee marked deleted=1.
            var commData = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new EmployeeInfo();
                ei.EtypeID = dataTable.Rows[i]["CardID"].ToString();
                ei.EFullName = dataTable.Rows[i]["UserName"].ToString();
                ei.EUserCode = dataTable.Rows[i]["UserCode"].ToString();
                // Deleted entries carry no parent or child count; ParID and Soncount are blanked,
                // and every entry gets the same fixed Status value.
                ei.ParID = "";
                ei.Soncount = "";
                ei.Status = "5";
                if (!li.Contains(ei))
                {
                    li.Add(ei);
                }
            }
            return li;
        }
        /// <summary>
        /// 获取软件被删除的客户往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            var li = new List<UserInfo>();

            // Up to 50 mirrored customers whose btype row is missing (b.typeId IS NULL after the
            // LEFT JOIN) or marked deleted; the join expresses the same two conditions that the
            // employee and supplier queries write with IN.
            var commData = @"
                SELECT TOP 50  a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopCustomer a
                        LEFT JOIN btype b ON a.CardID = b.typeId
                WHERE   b.typeId IS NULL
                        OR b.deleted = 1";
            DataTable dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new UserInfo();
                ei.UserID = dataTable.Rows[i]["CardID"].ToString();
                ei.UserName = dataTable.Rows[i]["UserName"].ToString();
                ei.UserCode = dataTable.Rows[i]["UserCode"].ToString();
                // Only the ID, name and code are mapped; UserMoney and UserCreade are selected but
                // not copied, and Status is set to the same fixed value used for employees.
                ei.Status = "5";
                if (!li.Contains(ei))
                {
                    li.Add(ei);
                }
            }
            return li;
        }
        /// <summary>
        /// 获取软件被删除的供应商往来账列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            var li = new List<UserInfo>();

            // Up to 50 mirrored suppliers whose CardID has no btype row, or points to a btype row
            // with deleted=1, without regard to isclient.
            var commData = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            DataTable dataTable = db.GetDataTable(commData);
            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                var ei = new UserInfo();
                ei.UserID = dataTable.Rows[i]["CardID"].ToString();
                ei.UserName = dataTable.Rows[i]["UserName"].ToString();
                ei.UserCode = dataTable.Rows[i]["UserCode"].ToString();
                // Every returned supplier gets the same fixed Status as the other deleted-record
                // lists, so callers can treat all three lists the same way.
                ei.Status = "5";
                if (!li.Contains(ei))
                {
                    li.Add(ei);
                }
            }
            return li;
        }
    }
}
