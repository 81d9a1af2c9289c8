/*
 * Reads master data from the software database through the given IDataBase and maps each result
 * row into model objects: employees, business units split into clients (isclient=1) and suppliers
 * (isclient=0), and stock locations. The Sync_* methods pick source rows that are missing from, or
 * differ from, the EcShop* mirror tables. The GetAllSoftWareDelete* methods go the other way and
 * pick mirror rows whose source row is gone or has deleted=1. The public paged methods each build
 * a filter and pass it to one of three private helpers, which set up the IDataBase query builder
 * and call GetResultToTable. Parameters and filters are added to the db object before its query
 * runs.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.GongMao.Base
{
    /// <summary>
    /// Overrides the shared sync configuration for this database layout. Several overrides return
    /// null, a fixed value or zero counts instead of querying, so callers must handle a null
    /// result.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        /// <summary>
        /// 返回店员类别列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            // Performs no query and always returns null, so a caller gets no category list from
            // this implementation.
            return null;
        }

        /// <summary>
        /// 返回店员类别列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            // Performs no query and returns null.
            return null;
        }

        /// <summary>
        /// 返回店员档案最后特价档列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            // Performs no query and returns null, whatever type value is passed.
            return null;
        }

        /// <summary>
        /// 返回Period
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override string GetPeriod(IDataBase db)
        {
            // The period is taken from the system clock, not from the database, so db is unused.
            try
            {
                // The result is the current month number without padding. For example, in March it
                // is "3" and in November it is "11".
                return DateTime.Now.Month.ToString();
            }
            catch (Exception ex)
            {
                // If an exception occurs, it is logged as an error under a fixed caption, and "0"
                // is returned in place of a month.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return "0";
            }
        }

        /// <summary>
        /// 返回可逆会计科目
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override DataTable GetDefaultAtype(IDataBase db)
        {
            // Performs no query and returns null rather than an empty DataTable.
            return null;
        }

        /// <summary>
        /// 根据父级ID，返回业务员列表 不分页
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            // The list starts empty, so a parent with no children yields an empty list, not null.
            List<EmployeeInfo> infos = new List<EmployeeInfo>();
            // The parameter must be registered on db before GetDataTable runs, because the SQL
            // refers to it as @parid.
            db.AddInParam("parid", parid);
            string sql = "";
            // Both branches match rows whose Parid equals the given value. The "00000" branch also
            // adds the condition parid!='0'.
            if (parid != "00000")
            {
                // Only rows that are not deleted are returned. The query has no soncount filter,
                // so both group rows and leaf rows come back.
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid";
            }
            else
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0    and parid=@parid  and parid!='0'";
            }
            // The loop reads dt.Rows with no null check, so this code depends on GetDataTable
            // returning a table.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo info = new EmployeeInfo();
                // The column names are in a different case from the SELECT list. This works
                // because DataRow column lookup is case-insensitive when no exact match exists.
                info.EtypeID = dt.Rows[i]["typeid"].ToString();
                info.EFullName = dt.Rows[i]["fullname"].ToString();
                info.EUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                infos.Add(info);
            }
            // Returns one EmployeeInfo per row, in the order the database returns them.
            return infos;
        }

        /// <summary>
        /// 根据UserCodee，获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="UserCode"></param>
        /// <returns>员工信息</returns>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string UserCode)
        {
            // The object is created first and is replaced by null when no row matches.
            EmployeeInfo info = new EmployeeInfo();
            db.AddInParam("UserCode", UserCode);
            // Only leaf employees (soncount=0) that are not deleted can match. "top 1" means that
            // if several rows share a UserCode, only one of them is used.
            string sql = "select top 1 typeId,UserCode,FullName,soncount,Parid from Employee where UserCode=@UserCode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            // A missing table and an empty table are both treated as "not found", and the method
            // returns null.
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                info.EtypeID = dt.Rows[0]["typeId"].ToString();
                info.EUserCode = dt.Rows[0]["UserCode"].ToString();
                info.EFullName = dt.Rows[0]["FullName"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return info;
        }

        /// <summary> 根据父级ID，返回Btype列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            // The pattern is the same as the employee list, but on btype and restricted to clients
            // (isclient=1).
            List<BtypeInfo> infos = new List<BtypeInfo>();
            // The parameter is registered on db before the query runs, because the SQL refers to
            // @parid.
            db.AddInParam("parid", parid);
            string sql = "";
            // When parid is "00000", the extra condition parid!='0' is added. Otherwise only the
            // parent match and the deleted=0 filter apply.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1  and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from btype where   deleted=0 and isclient=1   and parid=@parid and parid!='0'";
            }
            // As in the other list methods, dt is used with no null check.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo info = new BtypeInfo();
                info.BtypeID = dt.Rows[i]["typeId"].ToString();
                info.BFullName = dt.Rows[i]["FullName"].ToString();
                info.BUserCode = dt.Rows[i]["UserCode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                infos.Add(info);
            }
            return infos;
        }

        /// <summary> 根据父级ID，返回Ktype列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            // The pattern is the same as the btype list, but reads the stock table and has no
            // client filter.
            List<KtypeInfo> infos = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            // The "00000" branch adds parid!='0'. Otherwise rows are matched only by parent and
            // deleted=0.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid   and parid!='0'";
            }
            // Each row becomes a KtypeInfo with its ID, names, parent and child count copied as
            // strings.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo info = new KtypeInfo();
                info.KtypeID = dt.Rows[i]["typeid"].ToString();
                info.KFullName = dt.Rows[i]["fullname"].ToString();
                info.KUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                infos.Add(info);
            }
            return infos;
        }

        /// <summary>
        /// 根据ktypeid获取库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            // Lookup by typeid has no deleted or soncount filter, so deleted rows and group rows
            // can also be returned.
            KtypeInfo info = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            // There is no "top 1", but only the first row is read if several rows match.
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";
            DataTable dt = db.GetDataTable(sql);
            // The method returns null when the table is missing or empty.
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                info.KtypeID = dt.Rows[0]["typeid"].ToString();
                info.KUserCode = dt.Rows[0]["usercode"].ToString();
                info.KFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["parid"].ToString();
            }
            return info;
        }

        /// <summary>
        /// 根据库典usercode获取库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            // Lookup by user code only matches leaf stock rows (soncount=0) that are not deleted,
            // unlike the lookup by typeid.
            KtypeInfo info = new KtypeInfo();
            db.AddInParam("usercode", kusercode);
            // If several rows match, only the first one returned is used.
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                info.KtypeID = dt.Rows[0]["typeid"].ToString();
                info.KUserCode = dt.Rows[0]["usercode"].ToString();
                info.KFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["parid"].ToString();

                // StypeID is set to a fixed value. The lookup methods shown here set it only in
                // this one.
                info.StypeID = "00001";
            }
            return info;
        }

        /// <summary>
        /// 根据btypeid获取往来单位
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            // Lookup by business-unit typeid has no deleted, soncount or isclient filter, so
            // clients, suppliers and deleted rows can all match.
            BtypeInfo info = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            // Only the first matching row is mapped, and null is returned when nothing matches.
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where typeid=@btypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                info.BtypeID = dt.Rows[0]["typeid"].ToString();
                info.BUserCode = dt.Rows[0]["usercode"].ToString();
                info.BFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["parid"].ToString();
            }
            return info;
        }

        /// <summary>
        /// 根据往来单位usercode，获取往来单位信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            // The lookup by user code keeps only leaf rows (soncount=0) that are not deleted. It
            // does not filter on isclient, so it can return a client or a supplier.
            BtypeInfo info = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            // If several rows match, the first row returned is used.
            string sql = "select typeid,usercode,fullname,soncount,parid from btype where usercode=@usercode and soncount=0 and deleted=0 ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                info.BtypeID = dt.Rows[0]["typeid"].ToString();
                info.BUserCode = dt.Rows[0]["usercode"].ToString();
                info.BFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["parid"].ToString();
            }
            return info;
        }

        /// <summary> 根据etypeid，获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            // Lookup by employee typeid has no deleted or soncount filter. The method returns null
            // when nothing matches.
            EmployeeInfo info = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            // The parameter name etypeid must match the @etypeid placeholder registered just
            // above.
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;
            }
            else
            {
                // Parid is mapped first here, but the order of the assignments does not matter
                // because each one reads its own column.
                info.ParID = dt.Rows[0]["parid"].ToString();
                info.EtypeID = dt.Rows[0]["typeid"].ToString();
                info.EUserCode = dt.Rows[0]["usercode"].ToString();
                info.EFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return info;
        }

        /// <summary>
        /// 返回20个门店库典
        /// 存在修改与未存在的库典
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            // When no database is given, the method falls back to DatabaseContext.GetSoftDB(). The
            // other Sync_* methods and GetAllSoftWareDelete* methods do the same.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Selects up to 20 leaf stock rows that are not deleted. A row qualifies if its typeid
            // is not yet in EcShopStock (new) or if EcShopStock holds it with a different
            // KUserCode (changed).
            string sql = @"select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
and (typeid not in (select ktypeid from [EcShopStock])  
or typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";
            DataTable dt = db.GetDataTable(sql);
            // The result is an empty list, not null, when nothing qualifies.
            List<KtypeInfo> KtypeInfos = new List<KtypeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo ktype = new KtypeInfo();
                ktype.KFullName = dt.Rows[i]["FullName"].ToString();
                ktype.KtypeID = dt.Rows[i]["typeId"].ToString();
                ktype.KUserCode = dt.Rows[i]["UserCode"].ToString();
                ktype.ParID = dt.Rows[i]["parid"].ToString();
                ktype.Soncount = dt.Rows[i]["soncount"].ToString();
                // Rows are deduplicated by KUserCode, and the first row with a given code wins.
                // For example, two stock rows both coded "K01" produce one entry.
                if (!KtypeInfos.Exists(x => x.KUserCode == ktype.KUserCode))
                {
                    KtypeInfos.Add(ktype);
                }
            }

            // At most 20 entries are returned, and fewer if user codes repeat.
            return KtypeInfos;
        }

        /// <summary>
        /// 返回门店销售类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            // The default "151" also covers a null-free value that is neither "1" nor "2".
            string VchTypeStr = "151";
            // softordertype decides the voucher type. "1" gives "151" and "2" gives "11". Any
            // other value, such as "3" or an empty string, falls to the default "151".
            switch (si.softordertype)
            {
                case "1":
                    VchTypeStr = "151";
                    break;
                case "2":
                    VchTypeStr = "11";
                    break;
                default:
                    VchTypeStr = "151";
                    break;
            }
            return VchTypeStr;
        }

        /// <summary>
        /// 返回店员
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            // Performs no query and returns null, whatever shop or count is passed.
            return null;
        }

        /// <summary>
        /// 返回客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> users = new List<UserInfo>();
            // The batch of new customers is capped at 30 rows. For example, a request for 100
            // becomes "top 30", while a request for 10 stays "top 10".
            if (userCount > 30)
            {
                userCount = 30;
            }
            // New customers are those whose typeid does not appear as a cardid in EcShopCustomer.
            string filterSQL = " typeid not in (select cardid from [EcShopCustomer])";
            // Changed customers already have an EcShopCustomer row, but the stored name, user code
            // or mapped price type differs from the btype row.
            string wetherModifier = @" typeid in(select c.cardid from EcShopCustomer c 
where (c.username!=fullname or c.usercode!=btype.usercode " +
" or c.pricetype!=case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end) " +
" and c.cardid=typeid)";
            // The CASE maps preprice as follows: 2 to 6 pass through unchanged, 7 becomes '0', and
            // anything else becomes '-1'. For example, preprice '1' yields pricetype '-1'. The
            // same mapping appears in the changed-row filter, so the comparison matches this
            // output.
            string sql = "select distinct top " + userCount + @" typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade," +
" case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end  as pricetype" +
" from btype where deleted=0 and soncount=0 and isclient=1 " +
" and " + filterSQL;
            // The second SELECT is appended to the first to form one batch. GetDataSet then
            // returns two tables: Tables[0] holds new customers, up to userCount rows, and
            // Tables[1] holds changed customers, up to 50 rows.
            sql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade," +
" case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end as pricetype " +
" from btype where deleted=0 and soncount=0 and isclient=1 " +
" and " + wetherModifier;//门店客户新资料
            // The method depends on the batch producing two result tables, because both Tables[0]
            // and Tables[1] are read below.
            DataSet ds = db.GetDataSet(sql);
            // New customers are added to the list first, followed by changed ones.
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
                    // The receivable total is negated. For example, an ARTotal of 120.50 becomes a
                    // UserMoney of -120.50. Supplier amounts are not negated.
                    user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()) * -1;
                    user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt.Rows[i]["pricetype"].ToString();

                    // A row is skipped only if List.Contains finds an equal UserInfo, so whether
                    // duplicates are dropped depends on how UserInfo defines equality.
                    if (!users.Contains(user))
                    {
                        users.Add(user);
                    }
                }
            }

            // Changed customers come from the second result table and are mapped the same way,
            // including the negated balance.
            DataTable wetherModifierTable = ds.Tables[1];
            if (wetherModifierTable != null && wetherModifierTable.Rows.Count > 0)
            {
                for (int i = 0; i < wetherModifierTable.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = wetherModifierTable.Rows[i]["typeid"].ToString();
                    user.UserCode = wetherModifierTable.Rows[i]["UserCode"].ToString();
                    user.UserName = wetherModifierTable.Rows[i]["UserName"].ToString();
                    user.UserType = wetherModifierTable.Rows[i]["UserType"].ToString();
                    // The changed customers get the same sign flip as new ones, so both groups use
                    // the same sign for UserMoney.
                    user.UserMoney = ConvertHelper.ToDecimal(wetherModifierTable.Rows[i]["UserMoney"].ToString()) * -1;
                    user.UserCardType = wetherModifierTable.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(wetherModifierTable.Rows[i]["UserCreade"].ToString());
                    user.PriceType = wetherModifierTable.Rows[i]["pricetype"].ToString();

                    if (!users.Contains(user))
                    {
                        users.Add(user);
                    }
                }
            }
            // The list can hold up to 30 new plus 50 changed customers, and it is empty when
            // neither query matches.
            return users;
        }

        /// <summary>
        /// 返回供货商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> Supplycuss = new List<UserInfo>();
            // Any exception in building, running or mapping the queries makes the method return
            // null instead of a partial list.
            try
            {
                // New suppliers are those whose typeid does not appear as a cardid in
                // EcShopSupply.
                string filterSQL = " typeid not in (select cardid from [EcShopSupply])";

                // Changed suppliers are those whose stored name, user code or mapped price type in
                // EcShopSupply differs from btype.
                string wetherModifier = @" typeid in(select c.cardid from EcShopSupply c 
where (c.username!=fullname" +
" or c.usercode!=btype.usercode " +
" or c.pricetype!=case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end) " +
" and c.cardid=typeid)";
                // Selects up to 50 new leaf suppliers (isclient=0) that are not deleted. UserMoney
                // comes from APTotal, and the preprice mapping is the same as for customers.
                string sql = "select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade," +
" case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end as pricetype " +
" from btype where deleted=0 and soncount=0 and isclient=0 " +
" and " + filterSQL;
                // The second SELECT is appended so that one call returns two result sets:
                // Tables[0] for new suppliers and Tables[1] for changed ones, each capped at 50.
                sql += @"select distinct top 50 typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade," +
" case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end as pricetype " +
" from btype where deleted=0 and soncount=0 and isclient=0 " +
" and " + wetherModifier;
                // Both tables are read below, so this depends on the batch returning two result
                // sets.
                DataSet ds = db.GetDataSet(sql);
                //dt不存在于门店资料库中
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = dt.Rows[i]["typeid"].ToString();
                        user.UserCode = dt.Rows[i]["UserCode"].ToString();
                        user.UserName = dt.Rows[i]["UserName"].ToString();
                        user.UserType = dt.Rows[i]["UserType"].ToString();//供应商
                        // Supplier balances keep the sign of APTotal. Unlike customers, they are
                        // not negated.
                        user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        user.PriceType = dt.Rows[i]["pricetype"].ToString();
                        // Duplicates are skipped only if UserInfo equality reports a match.
                        if (!Supplycuss.Contains(user))
                        {
                            Supplycuss.Add(user);
                        }
                    }
                }

                // Changed suppliers are mapped after new ones, with the same column handling.
                DataTable wetherModifierTable = ds.Tables[1];
                if (wetherModifierTable != null && wetherModifierTable.Rows.Count > 0)
                {
                    for (int i = 0; i < wetherModifierTable.Rows.Count; i++)
                    {
                        UserInfo user = new UserInfo();
                        user.UserID = wetherModifierTable.Rows[i]["typeid"].ToString();
                        user.UserCode = wetherModifierTable.Rows[i]["UserCode"].ToString();
                        user.UserName = wetherModifierTable.Rows[i]["UserName"].ToString();
                        user.UserType = wetherModifierTable.Rows[i]["UserType"].ToString();
                        user.UserMoney = ConvertHelper.ToDecimal(wetherModifierTable.Rows[i]["UserMoney"].ToString());
                        user.UserCardType = wetherModifierTable.Rows[i]["UserCardType"].ToString();
                        user.UserCreade = ConvertHelper.ToDecimal(wetherModifierTable.Rows[i]["UserCreade"].ToString());
                        user.PriceType = wetherModifierTable.Rows[i]["pricetype"].ToString();
                        if (!Supplycuss.Contains(user))
                        {
                            Supplycuss.Add(user);
                        }
                    }
                }
                // Returns up to 100 entries, and an empty list when neither query matches.
                return Supplycuss;
            }
            catch
            {
                // This null is the failure result, which callers can tell apart from an empty
                // list.
                return null;
            }
        }

        /// <summary>
        /// 返回所有门店业务员最新资料
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> employs = new List<EmployeeInfo>();

            // Unions two sets: up to 10 mirrored employees whose UserCode has changed, and up to
            // 10 employees not yet in EcShopEmployee. Both sets are limited to leaves that are not
            // deleted and whose parid is not '0'. UNION removes identical rows, so at most 20 rows
            // come back.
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

            // Runs as a single result set, so GetDataTable is used here instead of GetDataSet.
            DataTable dt = db.GetDataTable(sql);
            // A null or empty table leaves the list empty rather than null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    EmployeeInfo empoy = new EmployeeInfo();
                    empoy.EtypeID = dt.Rows[i]["typeid"].ToString();
                    empoy.EFullName = dt.Rows[i]["fullname"].ToString();
                    empoy.EUserCode = dt.Rows[i]["usercode"].ToString();
                    empoy.ParID = dt.Rows[i]["parid"].ToString();
                    empoy.Soncount = dt.Rows[i]["soncount"].ToString();
                    // The check compares with EmployeeInfo equality, so which entries count as
                    // repeats depends on that type.
                    if (!employs.Contains(empoy))
                    {
                        employs.Add(empoy);
                    }
                }
            }
            // Returns changed and new employees together, with nothing to mark which set each one
            // came from.
            return employs;
        }

        /// <summary>
        /// 获取已经同步的会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Both out values are set to zero and null is returned, so no paging data is available
            // from this method.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取未同步的会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Both out values are zero and the result is null.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取已经同步的客户信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Passes an "in EcShopCustomer" filter to the shared customer pager, so only customers
            // that already have a mirror row are listed.
            string filterSQL = "typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的客户信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The "not in" filter lists customers that have no mirror row yet. Apart from this
            // filter, the query matches the synchronized variant.
            string filterSQL = " typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已同步的供应商信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists suppliers whose typeid already appears in EcShopSupply, using the shared
            // supplier pager.
            string filterSQL = " typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的供应商信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists suppliers that are not yet in EcShopSupply. Only the filter differs from the
            // synchronized variant.
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已经同步的员工信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists employees whose typeid is already mirrored in EcShopEmployee.
            string filterSQL = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的员工信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists employees that are not yet mirrored. Only the filter differs from the
            // synchronized variant.
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        #region 扩充方法

        /// <summary>
        /// 获取已同步的员工信息内部方法
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="filterSQL"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows, so the pageCount reported back is based on that size.
            db.PageSize = 20;
            // The table and column strings are built here and then handed to db, which composes
            // the paged query.
            StringHelper strTable = new StringHelper();
            strTable.Append(" employee ");

            StringHelper strColumn = new StringHelper();
            strColumn.Append("typeid,UserCode,FullName,soncount,Parid");
            // typeid is passed along with the table name. All three pagers pass it in the same
            // position.
            db.AddSelect(strTable.ToString(), "typeid");
            // This fixed filter keeps rows that are not deleted and whose parid is not '0'. Unlike
            // the Sync_ query, it does not restrict soncount.
            db.AddFilter("deleted=0 and parid!='0'");
            db.ColumnNames = strColumn.ToString();
            // The code and name search boxes are added as LIKE conditions on usercode and
            // fullname.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            // The caller's in/not-in filter is added last, so it combines with the fixed
            // conditions and the search conditions above.
            db.AddFilter(filterSQL);
            // Runs the paged query for current_page and fills rowCount and pageCount from the
            // result.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<EmployeeInfo> employs = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo empoy = new EmployeeInfo();
                empoy.EtypeID = dt.Rows[i]["typeid"].ToString();
                empoy.EFullName = dt.Rows[i]["fullname"].ToString();
                empoy.EUserCode = dt.Rows[i]["usercode"].ToString();
                empoy.ParID = dt.Rows[i]["parid"].ToString();
                empoy.Soncount = dt.Rows[i]["soncount"].ToString();
                // Entries are added only when no equal EmployeeInfo is already in the list.
                if (!employs.Contains(empoy))
                {
                    employs.Add(empoy);
                }
            }
            return employs;
        }

        /// <summary>
        /// 获取已同步供应商信息的内部方法
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="filterSQL"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Supplier pages also hold 20 rows each.
            db.PageSize = 20;
            StringHelper strTable = new StringHelper();
            strTable.Append(" btype");

            StringHelper strColumn = new StringHelper();
            // The columns match the Sync_Supplys shape, including APTotal as UserMoney and the
            // same preprice-to-pricetype mapping.
            strColumn.Append("typeid,usercode as UserCode,fullname as UserName,'供货商' as UserType,APTotal as UserMoney,'' as UserCardType,arlimit as UserCreade," +
                " case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end as pricetype");
            // The query runs against btype, with typeid passed along with the table.
            db.AddSelect(strTable.ToString(), "typeid");
            // Equality conditions keep suppliers (isclient 0) that are not deleted.
            db.AddWhere("deleted", "0");
            db.AddWhere("isclient", "0");
            // Excludes rows with parid '0'. No soncount condition is added here.
            db.AddFilter("parid<>'0'");
            db.ColumnNames = strColumn.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Runs the paged query for current_page and fills rowCount and pageCount from the
            // result.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> Supplycuss = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // Supplier money is used as read, without negation, the same as in Sync_Supplys.
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!Supplycuss.Contains(user))
                {
                    Supplycuss.Add(user);
                }
            }
            return Supplycuss;
        }
        /// <summary>
        /// 获取已同步的客户信息的内部方法
        /// </summary>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="filterSQL"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Customer pages hold 20 rows each.
            db.PageSize = 20;
            StringHelper strTable = new StringHelper();
            strTable.Append(" btype");

            StringHelper strColumn = new StringHelper();
            // The columns match the Sync_Customers shape, with ARTotal as UserMoney and the same
            // preprice mapping.
            strColumn.Append(" typeid,usercode as UserCode,fullname as UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,arlimit as UserCreade" +
                " ,case " +
" when preprice='2' then '2' " +
" when preprice='3' then '3' " +
" when preprice='4' then '4' " +
" when preprice='5' then '5' " +
" when preprice='6' then '6' " +
" when preprice='7' then '0' " +
" else '-1' end as pricetype ");
            db.AddSelect(strTable.ToString(), "typeid");
            // Keeps leaf clients that are not deleted. Unlike the employee and supplier pagers,
            // there is no parid condition.
            db.AddFilter("deleted=0 and soncount=0 and isclient=1");
            db.ColumnNames = strColumn.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> Customers = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo user = new UserInfo();
                user.UserID = dt.Rows[i]["typeid"].ToString();
                user.UserCode = dt.Rows[i]["UserCode"].ToString();
                user.UserName = dt.Rows[i]["UserName"].ToString();
                user.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated, as in Sync_Customers. For example, an ARTotal of 80
                // shows as -80.
                user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()) * -1;
                user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                user.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!Customers.Contains(user))
                {
                    Customers.Add(user);
                }
            }
            return Customers;
        }

        /// <summary>
        /// 返回门店所有已经标记删除的员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> employs = new List<EmployeeInfo>();

            // Selects up to 50 mirror rows whose CardID no longer exists in employee, or whose
            // employee row has deleted=1.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo empoy = new EmployeeInfo();
                empoy.EtypeID = dt.Rows[i]["CardID"].ToString();
                empoy.EFullName = dt.Rows[i]["UserName"].ToString();
                empoy.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // The mirror table supplies no parent or child count, so these fields are set to
                // empty strings.
                empoy.ParID = "";
                empoy.Soncount = "";
                // Every returned employee gets Status "5", which is the only status this method
                // sets.
                empoy.Status = "5";//删除标记
                if (!employs.Contains(empoy))
                {
                    employs.Add(empoy);
                }
            }

            return employs;
        }

        /// <summary>
        /// 返回门店所有已经标记删除的门店客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<UserInfo> employs = new List<UserInfo>();

            // Selects up to 50 EcShopCustomer rows whose CardID is missing from btype, or whose
            // btype row is marked deleted.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo empoy = new UserInfo();
                empoy.UserID = dt.Rows[i]["CardID"].ToString();
                empoy.UserName = dt.Rows[i]["UserName"].ToString();
                empoy.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Every returned customer gets Status "5". Money and credit are selected but not
                // mapped.
                empoy.Status = "5";//删除标记
                if (!employs.Contains(empoy))
                {
                    employs.Add(empoy);
                }
            }

            return employs;
        }

        /// <summary>
        /// 返回门店所有已经标记删除供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            // When no database is given, the method falls back to the software database from
            // DatabaseContext.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<UserInfo> employs = new List<UserInfo>();

            // Selects up to 50 EcShopSupply rows whose CardID is missing from btype, or whose
            // btype row is marked deleted. There is no isclient condition.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo empoy = new UserInfo();
                empoy.UserID = dt.Rows[i]["CardID"].ToString();
                empoy.UserName = dt.Rows[i]["UserName"].ToString();
                empoy.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Every returned supplier gets Status "5", the same as for the employees and
                // customers above.
                empoy.Status = "5";//删除标记
                if (!employs.Contains(empoy))
                {
                    employs.Add(empoy);
                }
            }

            return employs;
        }
        #endregion
    }
}
