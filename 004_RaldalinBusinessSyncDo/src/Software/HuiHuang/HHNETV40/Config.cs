/*
 * Reads employees, departments, warehouses and btype rows (the SQL labels those under parid 00001
 * as '客户' and those under 00002 as '供货商') from the accounting tables. It maps each DataTable row
 * into EmployeeInfo, DtypeInfo, KtypeInfo, BtypeInfo or UserInfo objects. Single lookups bind
 * their argument with db.AddInParam, run a fixed SQL string and return null when no row matches,
 * while the ParID list methods walk one level of a tree per call. The Sync_* methods pick a capped
 * number of source rows that are missing from, or differ from, the matching EcShop* mirror table,
 * and the GetAllSoftWareDelete* methods go the other way and report mirror rows whose source row
 * is gone or marked deleted. The paged Synchronized and UnSynchronized methods only choose an in
 * or not-in filter on the mirror table and hand it to one private helper per entity, which
 * configures the db query builder and reads back one page.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HHNETV40
{
    /// <summary>
    /// Overrides of BaseConfig for this database; every method works on the IDataBase it is given.
    /// Sync_Stock, Sync_Employees, Sync_Customers, Sync_Supplys and the three delete checks fall
    /// back to DatabaseContext.GetSoftDB() when that argument is null.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseConfig
    {
        /// <summary>
        /// 通过ParID从员工表获取员工信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> items = new List<EmployeeInfo>();
            // The parameter is registered on db before the query runs so that @parid in either SQL
            // string binds to it; both branches use the same parameter name.
            db.AddInParam("parid", parid);
            string sql = "";
            // Both branches return only the direct children of parid that have deleted=0; when
            // parid is the top code "00000" the query also carries parid!='root'. Example: parid
            // "00003" returns employees whose parid column is exactly "00003", not their deeper
            // descendants.
            if (parid != "00000")
            {
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,
                        soncount,parid from employee where deleted=0  and parid=@parid";
            }
            else
            {
                sql = @"select typeid as etypeid,usercode as eusercode,fullname as efullname,
                        soncount,parid from employee where  deleted=0  and parid=@parid and parid!='root'";
            }
            DataTable dt = db.GetDataTable(sql);
            // Each row becomes one EmployeeInfo with every column copied as text through ToString,
            // soncount included; a table with no rows yields an empty list rather than null.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo pi = new EmployeeInfo();
                pi.EtypeID = dt.Rows[i]["etypeid"].ToString();
                pi.EFullName = dt.Rows[i]["efullname"].ToString();
                pi.EUserCode = dt.Rows[i]["eusercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                items.Add(pi);
            }
            return items;
        }

        /// <summary>
        /// 通过员工编号获取员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="employeusercode"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string employeusercode)
        {
            // Only a row with a matching usercode, soncount=0 and deleted=0 qualifies, and top 1
            // keeps a single row when several rows share the code.
            EmployeeInfo pi = new EmployeeInfo();
            db.AddInParam("employeusercode", employeusercode);
            string sql = "select top 1 typeid etypeid, usercode eusercode,fullname efullname,soncount,Parid from employee where usercode=@employeusercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            // When no row matches, the method returns null rather than an empty object, so callers
            // have to test for null before reading fields.
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.EtypeID = dt.Rows[0]["etypeid"].ToString();
                pi.EUserCode = dt.Rows[0]["eusercode"].ToString();
                pi.EFullName = dt.Rows[0]["efullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 通过ParID获取供应商或者客户
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="parid">上级ID</param>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> items = new List<BtypeInfo>();
            // Same one-level walk as GetEmployeeInfoListByParID, run on btype, with the b-prefixed
            // aliases that the row loop below reads back.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid btypeid,usercode busercode,fullname bfullname,soncount,parid from btype where deleted=0   and parid=@parid";
            }
            else
            {
                sql = @"select typeid btypeid,usercode busercode,fullname bfullname,soncount,parid from btype where   deleted=0   and parid=@parid and parid!='root'";
            }

            DataTable dt = db.GetDataTable(sql);
            // The indexer names must match the aliases in the SQL (btypeid, bfullname, busercode);
            // renaming only one side makes DataRow throw when the column is read.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo pi = new BtypeInfo();
                pi.BtypeID = dt.Rows[i]["btypeid"].ToString();
                pi.BFullName = dt.Rows[i]["bfullname"].ToString();
                pi.BUserCode = dt.Rows[i]["busercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                items.Add(pi);
            }
            return items;
        }

        /// <summary>
        /// 通过ParID获取部门
        /// </summary>
        /// <param name="db">数据库操作对象</param>
        /// <param name="parid">上级ID</param>
        /// <returns></returns>
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            List<DtypeInfo> items = new List<DtypeInfo>();
            // Departments are walked one level at a time, like the other trees, and soncount is
            // carried through as a string.
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid dtypeid,usercode dusercode,fullname dfullname,soncount,parid from Department where deleted=0   and parid=@parid";
            }
            else
            {
                sql = @"select typeid dtypeid,usercode dusercode,fullname dfullname,soncount,parid from Department where   deleted=0   and parid=@parid and parid!='root'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DtypeInfo pi = new DtypeInfo();
                pi.DtypeID = dt.Rows[i]["dtypeid"].ToString();
                pi.DFullName = dt.Rows[i]["dfullname"].ToString();
                pi.DUserCode = dt.Rows[i]["dusercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                items.Add(pi);
            }
            return items;
        }

        /// <summary>
        /// 通过部门ID获取部门
        /// </summary>
        /// <param name="db"></param>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {
            DtypeInfo pi = new DtypeInfo();
            db.AddInParam("dtypeid", dtypeid);
            // The typeid match is limited to rows with soncount=0 and deleted=0, so a department
            // with a nonzero soncount returns null even when its typeid exists.
            string sql = "select top 1 typeid dtypeid, usercode dusercode,fullname dfullname,soncount,Parid from Department where typeid=@dtypeid and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.DtypeID = dt.Rows[0]["dtypeid"].ToString();
                pi.DUserCode = dt.Rows[0]["dusercode"].ToString();
                pi.DFullName = dt.Rows[0]["dfullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["Parid"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 通过ParID获取仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="parid"></param>
        /// <returns></returns>
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> items = new List<KtypeInfo>();
            db.AddInParam("parid", parid);
            string sql = "";
            if (parid != "00000")
            {
                sql = @"select typeid ktypeid, usercode kusercode,fullname kfullname,soncount,parid from stock where  deleted=0   and parid=@parid";
            }
            else
            {
                sql = @"select typeid ktypeid, usercode kusercode,fullname kfullname,soncount,parid from stock where  deleted=0   and parid=@parid  and parid!='root'";
            }

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo pi = new KtypeInfo();
                pi.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                items.Add(pi);
            }
            return items;
        }

        /// <summary>
        /// 通过仓库ID获取仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {
            KtypeInfo pi = new KtypeInfo();
            db.AddInParam("ktypeid", ktypeid);
            // Unlike the user-code lookup below, this query filters on typeid only: rows with
            // deleted=1 or a nonzero soncount are still returned, and Rows[0] is taken if several
            // match.
            string sql = "select typeid ktypeid, usercode kusercode,fullname kfullname,soncount,parid from stock where typeid=@ktypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.KtypeID = dt.Rows[0]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[0]["kusercode"].ToString();
                pi.KFullName = dt.Rows[0]["kfullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 通过仓库Code获取仓库
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            KtypeInfo pi = new KtypeInfo();
            db.AddInParam("kusercode", kusercode);
            // Only rows with soncount=0 and deleted=0 match; if several share a usercode, Rows[0]
            // is used.
            string sql = "select typeid ktypeid, usercode kusercode,fullname kfullname,soncount,parid from stock where usercode=@kusercode and soncount=0 and deleted=0";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.KtypeID = dt.Rows[0]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[0]["kusercode"].ToString();
                pi.KFullName = dt.Rows[0]["kfullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["parid"].ToString();
                // Only this warehouse lookup sets StypeID; the typeid lookup above leaves it at
                // whatever KtypeInfo defaults to.
                pi.StypeID = "00001";//门店默认值
            }
            return pi;
        }

        /// <summary>
        /// 通过供货商及客户ID获取供货商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {
            BtypeInfo pi = new BtypeInfo();
            db.AddInParam("btypeid", btypeid);
            // Filters on typeid alone, so deleted rows and rows with a nonzero soncount are
            // returned as well.
            string sql = "select typeid btypeid,usercode busercode,fullname bfullname,soncount,parid from btype where typeid=@btypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.BtypeID = dt.Rows[0]["btypeid"].ToString();
                pi.BUserCode = dt.Rows[0]["busercode"].ToString();
                pi.BFullName = dt.Rows[0]["bfullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 通过userCode获取供货商及客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {
            BtypeInfo pi = new BtypeInfo();
            db.AddInParam("usercode", usercode);
            // Requires soncount=0 and deleted=0, like GetEmployeeInfoByUserCode; several hits
            // resolve to Rows[0].
            string sql = "select typeid btypeid,usercode busercode,fullname bfullname,soncount,parid from btype where usercode=@usercode and soncount=0 and deleted=0 ";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.BtypeID = dt.Rows[0]["btypeid"].ToString();
                pi.BUserCode = dt.Rows[0]["busercode"].ToString();
                pi.BFullName = dt.Rows[0]["bfullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
                pi.ParID = dt.Rows[0]["parid"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 通过员工ID获取员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {
            EmployeeInfo pi = new EmployeeInfo();
            db.AddInParam("etypeid", etypeid);
            // As in the other typeid lookups, deleted and soncount are not checked here.
            string sql = "select typeid etypeid,usercode eusercode,fullname efullname,soncount,parid from employee where typeid=@etypeid";
            DataTable dt = db.GetDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                pi = null;
            }
            else
            {
                pi.ParID = dt.Rows[0]["parid"].ToString();
                pi.EtypeID = dt.Rows[0]["etypeid"].ToString();
                pi.EUserCode = dt.Rows[0]["eusercode"].ToString();
                pi.EFullName = dt.Rows[0]["efullname"].ToString();
                pi.Soncount = dt.Rows[0]["soncount"].ToString();
            }
            return pi;
        }

        /// <summary>
        /// 获取需要同步的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Picks at most 20 stock rows with deleted=0 and soncount=0 that either have no
            // EcShopStock row or have one with the same ktypeid but a different KUserCode, so a
            // warehouse whose code changed is picked again.
            string sql = @"select top 20 typeid ktypeid,usercode kusercode,fullname kfullname,soncount,parid from stock where deleted=0 and soncount=0 and 
(typeid not in (select ktypeid from [EcShopStock]) 
or typeid in(select c.ktypeid from EcShopStock c where c.KUserCode!=usercode and c.ktypeid=typeid))";
            DataTable dt = db.GetDataTable(sql);
            List<KtypeInfo> items = new List<KtypeInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo pi = new KtypeInfo();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                pi.KtypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                // Deduplicates on KUserCode: if two picked rows share usercode "K01", only the
                // first is kept, so fewer than 20 items can come back.
                if (!items.Exists(x => x.KUserCode == pi.KUserCode))
                {
                    items.Add(pi);
                }
            }
            return items;
        }

        /// <summary>
        /// 获取需要同步的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> items = new List<EmployeeInfo>();
            // Same selection rule as Sync_Stock, applied to EcShopEmployee matched on cardid and
            // UserCode, with 'root' parents excluded, soncount compared as '0' and at most 20
            // rows.
            string sql = @"
select top 20 typeid etypeid,usercode eusercode,fullname efullname,soncount,parid 
from employee 
where deleted=0 and parid!='root' and soncount='0'
    and (typeid not in (
        select cardid 
        from [EcShopEmployee]) 
        or typeid in(
        select c.cardid 
        from EcShopEmployee c 
        where c.UserCode!=employee.UserCode and c.cardid=typeid))";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo pi = new EmployeeInfo();
                pi.EtypeID = dt.Rows[i]["etypeid"].ToString();
                pi.EFullName = dt.Rows[i]["efullname"].ToString();
                pi.EUserCode = dt.Rows[i]["eusercode"].ToString();
                pi.ParID = dt.Rows[i]["parid"].ToString();
                pi.Soncount = dt.Rows[i]["soncount"].ToString();
                // Contains uses EmployeeInfo's Equals, so whether rows are filtered here depends
                // on how that type defines equality, unlike the KUserCode check in Sync_Stock.
                if (!items.Contains(pi))
                {
                    items.Add(pi);
                }
            }
            return items;
        }

        /// <summary>
        /// 判断单据类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            // Maps softordertype to the vchtype string: "1" gives "300", "2" gives "11", and
            // anything else, including null, falls through to the default "8".
            string vchtype = "8";
            switch (si.softordertype)
            {
                case "1":
                    vchtype = "300";
                    break;
                case "2":
                    vchtype = "11";
                    break;
                default:
                    vchtype = "8";
                    break;
            }
            return vchtype;
        }

        /// <summary>
        /// 批量添加前台账号
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount">限制条数</param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            // Returns null for every input, so callers receive no account list from this database
            // type.
            return null;
        }

        /// <summary>
        /// 获取需要同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount">限制条数</param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> items = new List<UserInfo>();
                // The new-customer half is capped at 30 rows: userCount 100 becomes 30, while 10
                // stays 10. The changed-customer half has its own fixed top 50, so one call
                // returns at most 80 rows after UNION.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // filterSql_In holds the not-in test for btype rows absent from EcShopCustomer.
                // filterSql_not_in holds the in test for mirrored rows whose name or code differs
                // or whose stored pricetype is not '-1'.
                string filterSql_In = "  typeid not in (select cardid from [EcShopCustomer])";
                string filterSql_not_in = "typeid in(select c.cardid from EcShopCustomer c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!='-1') and c.cardid=typeid)";
                // userCount is concatenated into the TOP clause, and parid like '00001%' limits
                // both halves to btype rows under 00001. An invalid count, such as a negative one,
                // makes the query fail and the catch returns null.
                string sql = "select distinct top " + userCount + " typeid btypeid,UserCode,FullName UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,'-1' as pricetype  from btype b where deleted=0 and soncount=0 and parid like '00001%'\r\n and " + filterSql_In;
                // The second query is joined to the first with UNION, so never-synced and changed
                // customers come back together in one result set.
                sql += "\r\n union select distinct top 50 typeid btypeid,UserCode,FullName UserName,'客户' as UserType,ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,'-1' as pricetype  from btype b where deleted=0 and soncount=0 and parid like '00001%'\r\n and " + filterSql_not_in;
                DataTable dt = db.GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo pi = new UserInfo();
                    pi.UserID = dt.Rows[i]["btypeid"].ToString();
                    pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                    pi.UserName = dt.Rows[i]["UserName"].ToString();
                    pi.UserType = dt.Rows[i]["UserType"].ToString();
                    //如果后台负数，则这里正数
                    pi.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                    pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!items.Contains(pi))
                    {
                        items.Add(pi);
                    }
                }
                return items;
            }
            catch
            {
                // Any exception while running the query or converting a row returns null instead
                // of a partial list, so null means failure while an empty list means nothing to
                // sync.
                return null;
            }
        }

        /// <summary>
        /// 获取需要同步的供应商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> items = new List<UserInfo>();
                // Suppliers are matched against EcShopSupply here, as in the paged supplier
                // lists and the deleted-supplier check.
                string filterSql = "  (typeid not in (select cardid from [EcShopSupply]) or typeid in(select c.cardid from EcShopSupply c where (c.username!=fullname or c.usercode!=btype.usercode or c.pricetype!='-1') and c.cardid=typeid))";
                // Only btype rows under the '00002' parid prefix with deleted=0 and soncount=0 are
                // taken, at most 50 per call and labelled '供货商'. UserMoney is read from ARTotal,
                // as in the customer sync.
                string sql = "select distinct top 50 typeid btypeid,UserCode,FullName UserName,'供货商' as UserType,ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,'-1' as pricetype  from btype where deleted=0 and soncount=0 and parid like '00002%'\r\n and " + filterSql;
                DataTable dt = db.GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo pi = new UserInfo();
                    pi.UserID = dt.Rows[i]["btypeid"].ToString();
                    pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                    pi.UserName = dt.Rows[i]["UserName"].ToString();
                    pi.UserType = dt.Rows[i]["UserType"].ToString();
                    //如果后台负数，则这里正数
                    pi.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                    pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!items.Contains(pi))
                    {
                        items.Add(pi);
                    }
                }
                return items;
            }
            catch
            {
                // Failures return null, the same as in Sync_Customers.
                return null;
            }
        }

        /// <summary>
        /// 获取软件平台已经同步的前台账号
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Returns null with rowCount and pageCount set to 0, whatever the search text or page.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取软件平台还未同步的前台账号
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Likewise returns null with zero counts for every input.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取软件平台已经同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Only this filter differs between the synchronized and unsynchronized customer lists;
            // the b alias matches the 'btype b' source that the helper sets up.
            string filterSQL = @" b.typeid in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件平台还未同步的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Complement of the list above: btype customers whose typeid has no EcShopCustomer
            // row.
            string filterSQL = @" b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件平台已经同步的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The filter uses alias b, which GetSoftSynchronizWareSupplys declares for btype.
            string filterSQL = @" b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件平台未同步的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = @" b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件平台已经同步的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // No alias here, because the employee helper selects from employee without one; a 'b.'
            // prefix would not resolve in that query.
            string filterSQL = @" typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件平台还未同步的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = @" typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 按条件分页获取软件平台的员工
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <returns></returns>
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            // The db object gathers the table, key column, selected columns, LIKE conditions and
            // raw filters, and GetResultToTable runs them for current_page with 20 rows per page,
            // reporting totals through rowCount and pageCount; every setting must come before that
            // call.
            db.PageSize = 20;
            StringHelper sfrom = new StringHelper();
            sfrom.Append(" employee ");
            StringHelper sColumn = new StringHelper();
            sColumn.Append(@"typeid,usercode,fullname");

            db.AddSelect(sfrom.ToString(), "typeid");
            db.ColumnNames = sColumn.ToString();
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Rows whose parid is 'root' are excluded on top of the caller's in or not-in filter.
            db.AddFilter("parid<>'root'");
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<EmployeeInfo> items = new List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo pi = new EmployeeInfo();
                // Only typeid, usercode and fullname are selected, so ParID and Soncount stay
                // unset on these items; the "UserCode" lookup finds the usercode column because
                // DataTable column names are matched without regard to case.
                pi.EtypeID = dt.Rows[i]["typeid"].ToString();
                pi.EUserCode = dt.Rows[i]["UserCode"].ToString();
                pi.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!items.Contains(pi))
                {
                    items.Add(pi);
                }
            }
            return items;
        }

        /// <summary>
        /// 按条件分页获取软件平台的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            StringHelper sfrom = new StringHelper();
            sfrom.Append(" btype b ");
            StringHelper sColumn = new StringHelper();
            // Each row gets the constant stypeid '00001', UserType '供货商', UserCreade 0, an empty
            // UserCardType and pricetype '-1'; UserMoney comes from APTotal.
            sColumn.Append(@"'00001' as stypeid, b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,");
            sColumn.Append(@"APTotal as UserMoney,");
            sColumn.Append(@"0 as UserCreade,");
            sColumn.Append(@"'' as UserCardType,'-1' as pricetype ");

            db.AddSelect(sfrom.ToString(), "typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            // The parid condition is passed the value "00002" through AddWhere, while Sync_Supplys
            // matches with like '00002%'.
            db.AddWhere("b.parid", "00002");
            db.SortColumnNames = "b.typeId desc";
            db.ColumnNames = sColumn.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            db.SortColumnNames = "b.typeId desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> items = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dt.Rows[i]["typeid"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserType = dt.Rows[i]["UserType"].ToString();
                // Supplier money is not negated here, unlike in the customer helper: APTotal 300
                // stays 300.
                pi.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                pi.Stypeid = dt.Rows[i]["stypeid"].ToString();//门店默认值
                pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!items.Contains(pi))
                {
                    items.Add(pi);
                }
            }
            return items;
        }

        /// <summary>
        /// 按条件分页获取软件平台的客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            StringHelper sfrom = new StringHelper();
            sfrom.Append(" btype b ");
            StringHelper sColumn = new StringHelper();
            // Customer rows take UserMoney from ARTotal and use the same constants as the supplier
            // helper, but with UserType '客户'.
            sColumn.Append(@"'00001' as stypeid,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                    ARTotal as UserMoney,0 as UserCreade, '' as UserCardType,'-1' as pricetype ");

            db.AddSelect(sfrom.ToString(), "typeid");
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            // The parid condition is passed the value "00001" through AddWhere, while
            // Sync_Customers matches with the '00001%' prefix.
            db.AddWhere("b.parid", "00001");
            db.SortColumnNames = "b.typeId desc";
            db.ColumnNames = sColumn.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> items = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dt.Rows[i]["typeid"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserType = dt.Rows[i]["UserType"].ToString();
                //如果后台负数，则这里正数
                pi.UserMoney = -(ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString()));
                pi.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                pi.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                pi.Stypeid = dt.Rows[i]["stypeid"].ToString();
                pi.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!items.Contains(pi))
                {
                    items.Add(pi);
                }
            }
            return items;
        }

        /// <summary>
        /// 获取软件平台后台已删除的员工账号
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            // Works in the reverse direction: starts from EcShopEmployee and returns up to 50
            // mirror rows whose CardID has no employee row or points at one with deleted=1.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo pi = new EmployeeInfo();
                pi.EtypeID = dt.Rows[i]["CardID"].ToString();
                pi.EFullName = dt.Rows[i]["UserName"].ToString();
                pi.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Only CardID, UserName and UserCode are copied from the mirror row; ParID and
                // Soncount are blanked and every item gets Status "5".
                pi.ParID = "";
                pi.Soncount = "";
                pi.Status = "5";
                if (!list.Contains(pi))
                {
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取软件平台后台已删除的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // Mirror customers are checked against all of btype with no parid prefix, so a CardID
            // that still exists in btype under any parent is not reported unless that row has
            // deleted=1.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dt.Rows[i]["CardID"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Each reported customer is marked with Status "5", the same marker the employee
                // and supplier checks use.
                pi.Status = "5";
                if (!list.Contains(pi))
                {
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取软件平台后台已删除的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // Same check for EcShopSupply; supplier and customer mirrors both resolve against
            // btype typeid.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo pi = new UserInfo();
                pi.UserID = dt.Rows[i]["CardID"].ToString();
                pi.UserName = dt.Rows[i]["UserName"].ToString();
                pi.UserCode = dt.Rows[i]["UserCode"].ToString();
                pi.Status = "5";
                if (!list.Contains(pi))
                {
                    list.Add(pi);
                }
            }
            return list;
        }
    }
}
