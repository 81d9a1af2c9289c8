/*
 * Reads master data from the source database (branches, employees, partners in btype, stock, VIP
 * cards, departments) and maps each row into the shared info models used by the sync layer. The
 * single lookups register a named parameter on the passed IDataBase, run one query and return one
 * object or null. The Sync_ methods pull bounded batches of records that are missing from, or
 * differ from, the EcShop mapping tables. The paged helpers build a filtered query on the db
 * object and return one 20-row page. The delete methods list mapped records whose source row is
 * gone or flagged. Parameters and filters are stored on the db object, so each one is added before
 * the query call that uses it.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.FZ.Base
{
    /// <summary>
    /// Overrides the base configuration with queries for this source schema. Several overrides
    /// return null instead of a list, so callers of those members must handle null.
    /// </summary>
    public class BaseConfig : Raldalin.Business.SyncDo.Software.BaseConfig
    {
        #region  websoft


        /// <summary>
        /// Returns null without querying db, so callers get no child stores for any parid.
        /// </summary>
        public override List<StypeInfo> GetStypeInfoListByParID(IDataBase db, string parid)
        {
            return null;
        }


        /// <summary>
        /// 获取门店列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<StypeInfo> GetStypeInfoList(IDataBase db)
        {
            List<StypeInfo> list = new List<StypeInfo>();
            string sql = "";

// One batch of three slices, each capped at 20 rows and tagged by a literal status column. Status
// 1 is for leaf, non-deleted branches not yet in EcShopStype. Status 2 is for mapped branches
// whose code or name differs from the stored copy. Status 5 is for stored EcShopStype entries
// whose branch is missing from Branch or marked deleted. UNION ALL keeps every row of each slice,
// so up to 60 rows come back.
sql=@"
                SELECT TOP 20 BranchID as typeid,UserCode,FullName,soncount,parid , 1 as status
                from Branch where   deleted=0 and  soncount=0 
                AND BranchID not IN (SELECT typeid FROM EcShopStype)
                UNION ALL
                SELECT TOP 20 BranchID,UserCode,FullName,soncount,parid, 2 as status from Branch a where   deleted=0 and  soncount=0
                AND BranchID IN (SELECT typeId FROM EcShopStype b WHERE a.UserCode!=b.usercode OR a.FullName!=b.fullname)
                UNION ALL
                SELECT TOP 20 typeId,UserCode,FullName,soncount,parid, 5 as status from EcShopStype where 1=1
                AND typeid NOT IN (SELECT BranchID FROM Branch)
                OR  typeid IN (SELECT BranchID FROM Branch WHERE [Deleted]=1)
                ";
            // Result column names come from the first SELECT, which aliases BranchID as typeid and
            // names the literal status. DataRow lookups by name fall back to a case-insensitive
            // match, so "typeId" and "Status" below still resolve.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                StypeInfo info = new StypeInfo();
                info.StypeID = dt.Rows[i]["typeId"].ToString();
                info.SFullName = dt.Rows[i]["FullName"].ToString();
                info.SUserCode = dt.Rows[i]["UserCode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();
                // Status is the literal 1, 2 or 5 from the slice the row came from, kept as text.
                info.Status = dt.Rows[i]["Status"].ToString();
                list.Add(info);
            }

        
            return list;

        }



        /// <summary>
        /// 获取门店的价格类型对应关系
        /// </summary>
        /// <returns></returns>
        public override List<StypePrice>  GetStypePriceListByTypeID(IDataBase db,int type)
        {
            //系统没有价格类型 所以这里可以为null
            List<StypePrice> list = null;

            // Returns null; callers receive no price-type mapping for any type value.
            return list;

         
        }
        /// <summary>
        /// 获取业务周期
        /// </summary>
        /// <returns></returns>
        public override string GetPeriod(IDataBase db)
        {
            try
            {
                // Takes the SubValue of the first sysdata row whose SubName is 'period', as text.
                string sql = "select top 1 SubValue from sysdata where SubName='period'";
                DataTable dt = db.GetDataTable(sql);
                // A missing table or an empty result yields "0", the same value returned on
                // failure.
                if (dt == null || dt.Rows.Count == 0)
                {
                    return "0";

                }
                return dt.Rows[0]["SubValue"].ToString();
            }
            catch (Exception ex)
            {
                // Any exception from the query is logged with its message only, then "0" is
                // returned. Callers cannot tell a missing setting from a failure except through
                // the log.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回Period值";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                
                return "0";
            }
        }

        /// <summary>
        /// 获取默认资金帐户
        /// </summary>
        /// <returns></returns>
        public override DataTable  GetDefaultAtype(IDataBase db)
        {
            // Returns null without querying, so no default account table is available from this
            // source.
            return null;
        }


        /// <summary>
        /// 单据类型
        /// </summary>
        /// <param name="si"></param>
        /// <returns></returns>
        public override string GetVchType(ShopInfo si)
        {
            //单据类型。出库单[8] 销售单[11]
            string type = "8";

            // Maps softordertype "1" to "8" and "2" to "11". Any other value, including null (a
            // null switch string falls to default), yields "8", the same as the initial value.
            switch (si.softordertype)
            {
                case "1":
                    type = "8";
                    break;
                case "2":
                    type = "11";
                    break;
                default:
                    type = "8";
                    break;
            }

            return type;
        }

        /// <summary>
        /// 获取软件系统的业务员
        /// </summary>
        /// <returns></returns>
        public override List<EmployeeInfo> GetEmployeeInfoListByParID(IDataBase db, string parid)
        {
            List<EmployeeInfo> list = new List<EmployeeInfo>();

            // The parameter is registered before the SQL is chosen. Both branches reference
            // @parid, so it is needed either way.
            db.AddInParam("parid", parid);
            string sql = "";
            // The two statements differ only in the extra parid!='0' condition used when parid
            // equals "00000".
            if (parid != "00000")
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and Parid=@parid";
            }
            else
            {
                sql = "select typeid,UserCode,FullName,soncount,Parid from employee where   deleted=0   and parid=@parid  and parid!='0'";
            }
            // Returns only non-deleted employees directly under parid, without walking further
            // down the tree. Soncount is copied so callers can see whether an entry has children.
            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo info = new EmployeeInfo();
                info.EtypeID = dt.Rows[i]["typeid"].ToString();
                info.EFullName = dt.Rows[i]["fullname"].ToString();
                info.EUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();


                list.Add(info);
            }

            return list;

        }

        /// <summary>
        /// 通过usercode来找EmployeeInfo
        /// </summary>
        /// <param name="UserCode"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByUserCode(IDataBase db, string UserCode)
        {
            EmployeeInfo info = new EmployeeInfo();

            db.AddInParam("UserCode", UserCode);
            // Only leaf (soncount=0), non-deleted employees qualify. TOP 1 picks a single row if
            // several share the code.
            string sql = "select top 1 typeId,dtypeid,UserCode,FullName,soncount,Parid from Employee where UserCode=@UserCode and soncount=0 and deleted=0";

            DataTable dt = db.GetDataTable(sql);
            // No match replaces the pre-built object with null, so callers test for null rather
            // than for empty fields.
            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;

            }
            else
            {
                info.EtypeID = dt.Rows[0]["typeId"].ToString();
                info.EUserCode = dt.Rows[0]["UserCode"].ToString();
                // Unlike the id lookup further down, this lookup also fills Dtypeid.
                info.Dtypeid = dt.Rows[0]["dtypeid"].ToString();
                info.EFullName = dt.Rows[0]["FullName"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
                info.ParID = dt.Rows[0]["Parid"].ToString();


            }



            return info;
        }
        /// <summary>
        /// 获取软件系统的伙伴单位
        /// </summary>
        /// <returns></returns>
        public override List<BtypeInfo> GetBtypeInfoListByParID(IDataBase db, string parid)
        {
            List<BtypeInfo> list = new List<BtypeInfo>();

            db.AddInParam("parid", parid);
            // Unlike the employee and stock lists, there is no special case for a parid of
            // "00000"; only non-deleted usertype 2 rows directly under parid are returned.
            string sql = "select typeId,UserCode,FullName,soncount,parid from btype where deleted=0 and usertype=2 and parid=@parid"; //usertype=2为客户
            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                BtypeInfo info = new BtypeInfo();
                info.BtypeID = dt.Rows[i]["typeId"].ToString();
                info.BFullName = dt.Rows[i]["FullName"].ToString();
                info.BUserCode = dt.Rows[i]["UserCode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();


                list.Add(info);
            }

            return list;

        }
        public override List<KtypeInfo> GetKtypeInfoListByParID(IDataBase db, string parid)
        {
            List<KtypeInfo> list = new List<KtypeInfo>();

            db.AddInParam("parid", parid);
            string sql = "";
            // Both statements exclude the row whose typeid is '00000'. When parid is "00000", the
            // query also adds parid!='0'.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0   and parid=@parid and typeid!='00000'";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from stock where   deleted=0  and typeid!='00000'  and parid=@parid and parid!='0'";
            }

            DataTable dt = db.GetDataTable(sql);

            // Column names are read in lower case; the case-insensitive fallback matches typeId,
            // UserCode and FullName from the SELECT.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                KtypeInfo info = new KtypeInfo();
                info.KtypeID = dt.Rows[i]["typeid"].ToString();
                info.KFullName = dt.Rows[i]["fullname"].ToString();
                info.KUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();

                list.Add(info);
            }

            return list;

        }

        /// <summary>
        /// 通过typeid找KtypeInfo
        /// </summary>
        /// <param name="ktypeid"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByKTypeID(IDataBase db, string ktypeid)
        {

            KtypeInfo info = new KtypeInfo();

            db.AddInParam("ktypeid", ktypeid);
            // No deleted or soncount condition applies here, so deleted or group stock entries are
            // still returned by id.
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where typeid=@ktypeid";

            DataTable dt = db.GetDataTable(sql);

            // An empty result turns the pre-built object into null.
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
        /// 通过usercode来找KtypeInfo
        /// </summary>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {

            KtypeInfo info = new KtypeInfo();

            db.AddInParam("usercode", kusercode);
            // Restricted to leaf, non-deleted stock. With no TOP or ORDER BY, if several rows
            // share the code, the first row the database returns is used.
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
                // StypeID gets the fixed "00001" for every match; it is not read from the stock
                // row.
                info.StypeID = "00001";



            }

            return info;
        }

        /// <summary>
        /// 通过typeid找BtypeInfo
        /// </summary>
        /// <param name="btypeid"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByBTypeID(IDataBase db, string btypeid)
        {

            BtypeInfo info = new BtypeInfo();

            db.AddInParam("btypeid", btypeid);
            // Matches by id with no usertype, deleted or soncount condition, so customers and
            // suppliers both qualify, deleted ones included.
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
        /// 通过usercode来找BtypeInfo
        /// </summary>
        /// <param name="usercode"></param>
        /// <returns></returns>
        public override BtypeInfo GetBtypeInfoByUserCode(IDataBase db, string usercode)
        {

            BtypeInfo info = new BtypeInfo();

            db.AddInParam("usercode", usercode);
            // Only leaf, non-deleted partners match, of any usertype. With duplicate codes, the
            // first row returned is used.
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


        /// <summary>
        /// 通过typeid找EmployeeInfo
        /// </summary>
        /// <param name="etypeid"></param>
        /// <returns></returns>
        public override EmployeeInfo GetEmployeeInfoByETypeID(IDataBase db, string etypeid)
        {

            EmployeeInfo info = new EmployeeInfo();

            db.AddInParam("etypeid", etypeid);
            // Asking for "00000" yields null, just like an id that does not exist. Deleted
            // employees are still returned.
            string sql = "select typeid,usercode,fullname,soncount,parid from employee where typeid=@etypeid and typeid<>'00000' ";

            DataTable dt = db.GetDataTable(sql);

            if (dt == null || dt.Rows.Count == 0)
            {
                info = null;

            }
            else
            {
                // Dtypeid is not selected here, so it stays at its default on this path.
                info.ParID = dt.Rows[0]["parid"].ToString();
                info.EtypeID = dt.Rows[0]["typeid"].ToString();
                info.EUserCode = dt.Rows[0]["usercode"].ToString();
                info.EFullName = dt.Rows[0]["fullname"].ToString();
                info.Soncount = dt.Rows[0]["soncount"].ToString();
            }



            return info;


        }

        /// <summary>
        /// 返回软件里新增或修改的仓库
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<KtypeInfo> Sync_Stock(IDataBase db)
        {

            // A null db falls back to the source database connection, so callers may pass null.
            // The same fallback appears in every Sync_ method and in every delete method.
            if (db == null) db = DatabaseContext.GetSoftDB();


            // Two statements run as one batch, and GetDataSet returns one table per statement. The
            // first holds new leaf stock not yet in EcShopStock. The second holds mapped stock
            // whose stored KUserCode differs from the current one. Each is capped at 20 rows.
            string sql = @"
                select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
                and (typeid not in (select ktypeid from [EcShopStock]));";
            
            sql += @"
                select top 20 typeId,UserCode,FullName,soncount,parid from stock where deleted=0 and soncount=0  
                and ( typeId in(select c.ktypeid from EcShopStock c where c.KUserCode!=UserCode and c.ktypeid=typeid))";
            
            DataSet ds = db.GetDataSet(sql);

            List<KtypeInfo> list = new List<KtypeInfo>();
            DataTable dtNew = ds.Tables[0];
            if (dtNew != null && dtNew.Rows.Count > 0)
            {
                for (int j = 0; j < dtNew.Rows.Count; j++)
                {
                    KtypeInfo info = new KtypeInfo();
                    info.KFullName = dtNew.Rows[j]["FullName"].ToString();
                    info.KtypeID = dtNew.Rows[j]["typeId"].ToString();
                    info.KUserCode = dtNew.Rows[j]["UserCode"].ToString();
                    info.ParID = dtNew.Rows[j]["parid"].ToString();
                    info.Soncount = dtNew.Rows[j]["soncount"].ToString();

                    // Duplicates are dropped by KUserCode, not by id. Because new rows are added
                    // first, a stock present in both tables is kept only as its new-row copy. Two
                    // different stocks sharing a code keep only the first one seen.
                    if (!list.Exists(x => x.KUserCode == info.KUserCode))
                    {
                        list.Add(info);
                    }
                }

            }
           // Tables[1] exists because the batch above has exactly two SELECTs; changing the SQL to
           // one statement would make this index fail.
           DataTable dtModify = ds.Tables[1];
            if (dtModify != null && dtModify.Rows.Count > 0)
            {
                for (int j = 0; j < dtModify.Rows.Count; j++)
                {
                    KtypeInfo info = new KtypeInfo();
                    info.KFullName = dtModify.Rows[j]["FullName"].ToString();
                    info.KtypeID = dtModify.Rows[j]["typeId"].ToString();
                    info.KUserCode = dtModify.Rows[j]["UserCode"].ToString();
                    info.ParID = dtModify.Rows[j]["parid"].ToString();
                    info.Soncount = dtModify.Rows[j]["soncount"].ToString();

                    if (!list.Exists(x => x.KUserCode == info.KUserCode))
                    {
                        list.Add(info);
                    }
                }

            }
            return list;
        }

        /// <summary>
        /// 返回软件所有会员信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Users(IDataBase db,ShopInfo si,int userCount)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();


            List<UserInfo> list = new List<UserInfo>();

            // Caps the first query at 30 rows. A request for 50 runs as top 30 and a request for
            // 10 as top 10. The changed-members query always uses top 30, so at most 60 rows come
            // back.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // New members are cards absent from EcShopUser that are not deleted and have cardState
            // '1'.
            string sql1 = " a.cardid not in (select cardid from [EcShopUser]) and a.deleted='0' and cardState='1' ";
            // Changed members are mapped cards whose stored username or usercode no longer equals
            // HolderName or CardNo. This filter checks deleted but not cardState.
            string sql2 = " a.cardid in(select c.cardid from EcShopUser c where (c.username!=a.HolderName or c.usercode!=a.CardNo ) and c.cardid=a.cardid and a.deleted='0')";
            // userCount is an int after capping, so only a number is concatenated into the TOP
            // clause.
            string sqlu = @"
            select distinct top " + userCount + @" a.cardid,a.CardNo as UserCode,a.HolderName as UserName,'会员' as UserType,a.SaveMoney as UserMoney,b.Name as UserCardType,0 as UserCreade
            from VIPCards a left join VIPCardTypes b on a.cardtypeid=b.OrderID 
            where " + sql1 + ";";
            sqlu += @"
            select distinct top 30 a.cardid,a.CardNo as UserCode,a.HolderName as UserName,'会员' as UserType,a.SaveMoney as UserMoney,b.Name as UserCardType,0 as UserCreade
            from VIPCards a left join VIPCardTypes b on a.cardtypeid=b.OrderID 
            where " + sql2;
            DataSet ds = db.GetDataSet(sqlu);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dt.Rows[i]["cardid"].ToString();
                    info.UserCode = dt.Rows[i]["UserCode"].ToString();
                    info.UserName = dt.Rows[i]["UserName"].ToString();
                    info.UserType = dt.Rows[i]["UserType"].ToString();
                    // SaveMoney goes through text and ConvertHelper.ToDecimal; it is not negated,
                    // unlike the customer and supplier totals.
                    info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // Members carry no price type, so "-1" is set. Customers and suppliers with no
                    // distribute row get the same value from the CASE expression.
                    info.PriceType = "-1";
                    // Contains depends on the equality UserInfo defines. Whether a card present in
                    // both tables is added twice therefore rests on that type.
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }
            }
            // Changed members are appended after new ones, so the list holds new entries first.
            DataTable dtModify = ds.Tables[1];
            if (dtModify != null && dtModify.Rows.Count > 0)
            {
                for (int i = 0; i < dtModify.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dtModify.Rows[i]["cardid"].ToString();
                    info.UserCode = dtModify.Rows[i]["UserCode"].ToString();
                    info.UserName = dtModify.Rows[i]["UserName"].ToString();
                    info.UserType = dtModify.Rows[i]["UserType"].ToString();
                    info.UserMoney = ConvertHelper.ToDecimal(dtModify.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dtModify.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dtModify.Rows[i]["UserCreade"].ToString());
                    info.PriceType = "-1";
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }
            }
            
            return list;
        }

        /// <summary>
        /// 返回软件里所有客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db,ShopInfo si,int userCount)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();

            // Same cap as for members: userCount above 30 becomes 30. The changed-customers query
            // below is fixed at top 30.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // New customers are btype ids absent from EcShopCustomer.
            string sql1 = " typeid not in (select cardid from [EcShopCustomer]) ";
            // The changed filter refers to aliases b and d, so it only works when appended to a
            // query that defines both. It flags a mapped customer when the stored name, code or
            // mapped price type differs. Keeping this CASE identical to the one in the select list
            // is what makes an unchanged price type compare equal.
            string sqlModify = @"
                     typeid in(select c.cardid from EcShopCustomer c
                        where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                        WHEN d.PriceTypeid='YSSJ2' THEN '3'
                        WHEN d.PriceTypeid='YSSJ3' THEN '4'
                        WHEN d.PriceTypeid='YSSJ4' THEN '5'
                        WHEN d.PriceTypeid='YSSJ5' THEN '6'
                        WHEN d.PriceTypeid='YSSJ6' THEN '7'
                        WHEN d.PriceTypeid='LSSJ1' THEN '0'
                        ELSE '-1'
                        END) and c.cardid=typeid)
                ";
            // UserMoney sums ARTotal over the customer's BranchBtype rows. The ISNULLs turn null
            // amounts and a customer with no rows into 0. The LEFT JOIN on BtypeDistribute type 2
            // supplies the price type: PriceTypeid 'YSSJ3' maps to '4', 'LSSJ1' maps to '0', and a
            // missing row (d null) falls to '-1'.
            string sqla = @"
                select distinct top " + userCount + @" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                (select isnull(sum(isnull( bb.ARTotal,0)),0) from BranchBtype bb where b.typeid=bb.btypeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                 WHEN d.PriceTypeid='YSSJ2' THEN '3'
                 WHEN d.PriceTypeid='YSSJ3' THEN '4'
                 WHEN d.PriceTypeid='YSSJ4' THEN '5'
                 WHEN d.PriceTypeid='YSSJ5' THEN '6'
                 WHEN d.PriceTypeid='YSSJ6' THEN '7'
                 WHEN d.PriceTypeid='LSSJ1' THEN '0'
                ELSE '-1'
                END AS pricetype
                from btype b
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.[stop]=0 and b.soncount=0 and b.usertype=2   
                 and  " + sql1 ;

            string sql2 = @"
                select distinct top 30 b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                (select isnull(sum(isnull( bb.ARTotal,0)),0) from BranchBtype bb where b.typeid=bb.btypeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                 WHEN d.PriceTypeid='YSSJ2' THEN '3'
                 WHEN d.PriceTypeid='YSSJ3' THEN '4'
                 WHEN d.PriceTypeid='YSSJ4' THEN '5'
                 WHEN d.PriceTypeid='YSSJ5' THEN '6'
                 WHEN d.PriceTypeid='YSSJ6' THEN '7'
                 WHEN d.PriceTypeid='LSSJ1' THEN '0'
                ELSE '-1'
                END AS pricetype
                from btype b
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.[stop]=0 and b.soncount=0 and b.usertype=2   
                 and  " + sqlModify;

            // Builds one batch of two SELECTs: table 0 holds new customers and table 1 holds
            // changed ones.
            string sql = sqla + ""+ ";" + sql2 + ""+ ";"; 
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dt.Rows[i]["typeid"].ToString();
                    info.UserCode = dt.Rows[i]["UserCode"].ToString();
                    info.UserName = dt.Rows[i]["UserName"].ToString();
                    info.UserType = dt.Rows[i]["UserType"].ToString();
                    // The summed ARTotal is negated before sync. A total of 150 becomes -150, and
                    // 0 stays 0.
                    info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // PriceType comes straight from the CASE result, one of '0', '2' to '7', or
                    // '-1'.
                    info.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }
            }
            // Changed customers are appended after new ones; the same negation and mapping apply.
            DataTable dtModify = ds.Tables[1];
            if (dtModify != null && dtModify.Rows.Count > 0)
            {
                for (int i = 0; i < dtModify.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dtModify.Rows[i]["typeid"].ToString();
                    info.UserCode = dtModify.Rows[i]["UserCode"].ToString();
                    info.UserName = dtModify.Rows[i]["UserName"].ToString();
                    info.UserType = dtModify.Rows[i]["UserType"].ToString();
                    info.UserMoney = -ConvertHelper.ToDecimal(dtModify.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dtModify.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dtModify.Rows[i]["UserCreade"].ToString());
                    info.PriceType = dtModify.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }
            }

            return list;

        }
       


        /// <summary>
        /// 返回软件里所有供货商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db,ShopInfo si)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            // The try covers the query and the row mapping, so any failure in either ends in the
            // catch below.
            try
            {
                List<UserInfo> list = new List<UserInfo>();
                // New suppliers are btype ids absent from EcShopSupply.
                string sql1 = " typeid not in (select cardid from [EcShopSupply])";
                // Same change test as for customers, against EcShopSupply. It relies on the b and
                // d aliases of the select it is appended to.
                string sql2 = @"
                    typeid in(select c.cardid from EcShopSupply c
                        where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                        WHEN d.PriceTypeid='YSSJ2' THEN '3'
                        WHEN d.PriceTypeid='YSSJ3' THEN '4'
                        WHEN d.PriceTypeid='YSSJ4' THEN '5'
                        WHEN d.PriceTypeid='YSSJ5' THEN '6'
                        WHEN d.PriceTypeid='YSSJ6' THEN '7'
                        WHEN d.PriceTypeid='LSSJ1' THEN '0'
                    ELSE '-1'
                    END) and c.cardid=typeid)
                ";



                // One select prefix is reused for both halves, so both are capped at 30 and there
                // is no row-count parameter. Suppliers are usertype 1 and use BtypeDistribute type
                // 1, where customers use 2. UserMoney sums APTotal instead of ARTotal.
                string sqlu = @"
                    select distinct top 30  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    (select isnull(sum(isnull( bb.APTotal,0)),0) from BranchBtype bb where b.typeid=bb.btypeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                    CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                     WHEN d.PriceTypeid='YSSJ2' THEN '3'
                     WHEN d.PriceTypeid='YSSJ3' THEN '4'
                     WHEN d.PriceTypeid='YSSJ4' THEN '5'
                     WHEN d.PriceTypeid='YSSJ5' THEN '6'
                     WHEN d.PriceTypeid='YSSJ6' THEN '7'
                     WHEN d.PriceTypeid='LSSJ1' THEN '0'
                    ELSE '-1'
                    END AS pricetype
                    from btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1
                     where b.deleted=0 and b.[stop]=0 and b.soncount=0 and b.usertype=1   
                     and ";

                // The prefix ends with "and ", so each filter completes its WHERE clause. The
                // result is two statements: new suppliers, then changed ones.
                string sql = sqlu + sql1 + ";" + sqlu + sql2 + ";";
                DataSet ds = db.GetDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo info = new UserInfo();
                        info.UserID = dt.Rows[i]["typeid"].ToString();
                        info.UserCode = dt.Rows[i]["UserCode"].ToString();
                        info.UserName = dt.Rows[i]["UserName"].ToString();
                        info.UserType = dt.Rows[i]["UserType"].ToString();
                        // As with customers, the summed APTotal is negated: 80 becomes -80.
                        info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        info.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }
                DataTable dtModify = ds.Tables[1];
                if (dtModify != null && dtModify.Rows.Count > 0)
                {
                    for (int i = 0; i < dtModify.Rows.Count; i++)
                    {
                        UserInfo info = new UserInfo();
                        info.UserID = dtModify.Rows[i]["typeid"].ToString();
                        info.UserCode = dtModify.Rows[i]["UserCode"].ToString();
                        info.UserName = dtModify.Rows[i]["UserName"].ToString();
                        info.UserType = dtModify.Rows[i]["UserType"].ToString();
                        info.UserMoney = -ConvertHelper.ToDecimal(dtModify.Rows[i]["UserMoney"].ToString());
                        info.UserCardType = dtModify.Rows[i]["UserCardType"].ToString();
                        info.UserCreade = ConvertHelper.ToDecimal(dtModify.Rows[i]["UserCreade"].ToString());
                        info.PriceType = dtModify.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(info))
                        {
                            list.Add(info);
                        }
                    }
                }


                return list;
            }
            catch (Exception ex)
            {
                // On failure the message is logged and null is returned instead of a list, so
                // callers must tell null apart from an empty list.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return null;
            }

        }
        /// <summary>
        /// 返回软件里所有业务员信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> Sync_Employees(IDataBase db)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> list = new List<EmployeeInfo>();

            // UNION, not UNION ALL, removes rows that are identical across both halves. Each half
            // is capped at 10, so at most 20 rows come back. The first half finds leaf employees
            // outside EcShopEmployee. The second finds mapped ones whose stored UserCode differs;
            // only UserCode is compared.
            string sql = @"
 select distinct top 10 typeid,UserCode,FullName,soncount,Parid 
from employee 
where deleted=0 and parid!='0' 
    and soncount='0' 
    and (typeid not in (
        select cardid 
        from [EcShopEmployee]))  
union 
select distinct top 10 typeid,UserCode,FullName,soncount,Parid 
from employee e
where deleted=0 and parid!='0' 
    and soncount='0' and typeid in (
    select c.cardid 
    from EcShopEmployee c 
    where c.UserCode!=e.UserCode and c.cardid=e.typeid)";
           

            DataTable dt = db.GetDataTable(sql);

            if (dt != null && dt.Rows.Count > 0)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    EmployeeInfo info = new EmployeeInfo();

                    info.EtypeID = dt.Rows[i]["typeid"].ToString();
                    // Lower-case names resolve through the case-insensitive column lookup.
                    info.EFullName = dt.Rows[i]["fullname"].ToString();
                    info.EUserCode = dt.Rows[i]["usercode"].ToString();
                    info.ParID = dt.Rows[i]["Parid"].ToString();
                    info.Soncount = dt.Rows[i]["soncount"].ToString();

                    // Contains uses EmployeeInfo's equality, unlike the KUserCode check in
                    // Sync_Stock.
                    if (!list.Contains(info))
                    {
                        list.Add(info);
                    }
                }


            }

            return list;

        }

        #endregion

        /// <summary>
        /// The public paged queries differ only in the filter passed to their shared helper. "in"
        /// lists records already present in the mapping table; "not in" lists the rest.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The filter uses alias a, which the member helper's table expression defines for
            // VIPCards.
            string filterSQL = "a.cardid in (select cardid from EcShopUser)";
            List<UserInfo> list = GetSoftSynchronizUser(db,no,name,filterSQL,current_page,out rowCount,out pageCount);
            return list;
        }

        public override List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " a.cardid not in (select cardid from [EcShopUser])";
            List<UserInfo> list = GetSoftSynchronizUser(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }

        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
         {
             // The filter uses alias b, which the customer helper's table expression defines for
             // btype.
             string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";
             List<UserInfo> list = GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
             return list;
        }

        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            List<UserInfo> list = GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }

        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Alias b matches the supplier helper's btype table; distinct in the subquery does not
            // change the in test.
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";
            List<UserInfo> list = GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }

        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            List<UserInfo> list = GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }

        public override List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // typeid is unqualified because the employee helper queries the employee table without
            // an alias.
            string filterSQL = " typeid in (select distinct cardid from [EcShopEmployee])";
            List<EmployeeInfo> list = GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }

        public override List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            List<EmployeeInfo> list = GetSoftSynchronizEmployees(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
            return list;
        }
        private List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Conditions are stored on db one by one: page size, equality conditions, raw filters,
            // the table and key column, the selected columns, then the search terms. The stored
            // query runs only in GetResultToTable.
            db.PageSize = 20;
            StringHelper tableNames = new StringHelper();
            tableNames.Append(" employee ");
            StringHelper columnNames = new StringHelper();
            columnNames.Append(" typeid,UserCode,FullName,soncount,Parid");
            db.AddWhere("deleted", "0");
            db.AddWhere("soncount", "0");
            // Raw SQL fragments go through AddFilter; plain column equalities go through AddWhere
            // with string values.
            db.AddFilter("parid!='0'");
            db.AddSelect(tableNames.ToString(), "typeid");
            db.ColumnNames = columnNames.ToString();

            // Search text for code and name is added with the Like operator; the mapping-table
            // filter is added last.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);

            // Returns the rows of current_page and reports the total row count and page count
            // through the out parameters, which the public wrappers pass straight to their
            // callers.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<EmployeeInfo> list = new List<EmployeeInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo info = new EmployeeInfo();
                info.EtypeID = dt.Rows[i]["typeid"].ToString();
                info.EFullName = dt.Rows[i]["fullname"].ToString();
                info.EUserCode = dt.Rows[i]["usercode"].ToString();
                info.ParID = dt.Rows[i]["parid"].ToString();
                info.Soncount = dt.Rows[i]["soncount"].ToString();

                // Deduplication depends on EmployeeInfo's equality.
                if (!list.Contains(info))
                {
                    list.Add(info);
                }
            }
            return list;

        }
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name,  string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows, the same as in the other three paged helpers.
            db.PageSize = 20;
            StringHelper tableNames = new StringHelper();
            tableNames.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");
            StringHelper columnNames = new StringHelper();
            // The balance is summed across all branches in a subquery, so there is one row per
            // supplier however many branches it has. This sums APTotal, the same balance
            // Sync_Supplys reads.
            columnNames.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    (select isnull(sum(isnull( bb.APTotal,0)),0) from BranchBtype bb where b.typeid=bb.btypeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                    CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                     WHEN d.PriceTypeid='YSSJ2' THEN '3'
                     WHEN d.PriceTypeid='YSSJ3' THEN '4'
                     WHEN d.PriceTypeid='YSSJ4' THEN '5'
                     WHEN d.PriceTypeid='YSSJ5' THEN '6'
                     WHEN d.PriceTypeid='YSSJ6' THEN '7'
                     WHEN d.PriceTypeid='LSSJ1' THEN '0'
                    ELSE '-1'
                    END AS pricetype");
            // typeid is qualified as b.typeid because the LEFT JOIN also brings in BtypeDistribute
            // columns.
            db.AddSelect(tableNames.ToString(), " b.typeid");
            db.AddWhere("b.deleted", "0");
            // stop is added as a raw filter comparing to '0', alongside the AddWhere equalities.
            db.AddFilter(" b.[stop]='0'");
            db.AddWhere("b.soncount", "0");
            // usertype 1 limits the page to suppliers; the customer helper uses 2.
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = columnNames.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Only this helper sets a sort, with the highest typeId first.
            db.SortColumnNames = "b.typeId desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["typeid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                // The sign is flipped here just as in Sync_Supplys, so paged and batch results
                // agree.
                info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                info.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(info))
                {
                    list.Add(info);
                }

            }
            return list;

        }
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            // Only this helper turns off db logging before building its query.
            db.IsWriteLog = false;
            StringHelper tableNames = new StringHelper();
            // The join uses type 2, matching Sync_Customers, so prices agree between the paged and
            // batch views.
            tableNames.Append(@"  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");
            StringHelper columnNames = new StringHelper();
            columnNames.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                (select isnull(sum(isnull( bb.ARTotal,0)),0) from BranchBtype bb where b.typeid=bb.btypeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                 WHEN d.PriceTypeid='YSSJ2' THEN '3'
                 WHEN d.PriceTypeid='YSSJ3' THEN '4'
                 WHEN d.PriceTypeid='YSSJ4' THEN '5'
                 WHEN d.PriceTypeid='YSSJ5' THEN '6'
                 WHEN d.PriceTypeid='YSSJ6' THEN '7'
                 WHEN d.PriceTypeid='LSSJ1' THEN '0'
                ELSE '-1'
                END AS pricetype");
            db.AddSelect(tableNames.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddFilter(" b.[stop]='0'");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = columnNames.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["typeid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                // ARTotal is negated as in Sync_Customers.
                info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                info.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!list.Contains(info))
                {
                    list.Add(info);
                }

            }
            return list;

        }
        /// <summary>
        /// Unlike Sync_Users, this helper adds no deleted or cardState condition, so deleted or
        /// inactive cards also appear in the paged member lists.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizUser(IDataBase db,string no,string name,string filterSQL,int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tableNames = new StringHelper();
            // The LEFT JOIN keeps cards without a card type; their UserCardType reads as an empty
            // string.
            tableNames.Append(" VIPCards a left join VIPCardTypes b on a.cardtypeid=b.OrderID");
            StringHelper columnNames = new StringHelper();
            columnNames.Append(" a.cardid,a.CardNo as UserCode,a.HolderName as UserName,'会员' as UserType,a.SaveMoney as UserMoney,b.Name as UserCardType,0 as UserCreade");
            db.AddSelect(tableNames.ToString(), "a.cardid");
            db.ColumnNames = columnNames.ToString();


            db.AddWhereByTextBox("a.CardNo", no, QueryOperator.Like);
            db.AddWhereByTextBox("a.HolderName", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> list = new List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["cardid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                // Member money is not negated, matching Sync_Users.
                info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // The fixed "-1" price type matches the batch member sync.
                info.PriceType = "-1";
                if (!list.Contains(info))
                {
                    list.Add(info);
                }

            }
            return list;

        }
       /// <summary>
        /// 返回软件里已删除的业务员
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> list = new List<EmployeeInfo>();

            // Returns up to 50 mapped employees whose typeid is no longer in employee, or whose
            // source row is deleted or stopped. The check runs from the mapping table, so only ids
            // that were synced before can appear.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1 OR b.[stop]=1)";


            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo info = new EmployeeInfo();
                info.EtypeID = dt.Rows[i]["CardID"].ToString();
                info.EFullName = dt.Rows[i]["UserName"].ToString();
                info.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // ParID and Soncount are left empty because the mapping table is the only source
                // here.
                info.ParID = "";
                info.Soncount = "";
                info.Status = "5";//5状态表示此用户在系统数据中已被删除
       
                if (!list.Contains(info))
                {
                    list.Add(info);
                }
            }


            return list;

        }

        /// <summary>
        /// 返回软件里已删除的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();

            // Checks EcShopCustomer against btype without a usertype condition. Any btype row with
            // the id counts as present unless it is deleted or stopped.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1 OR b.[stop]=1))";


            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                // Only the id, name and code are filled. Money, credit and price type keep their
                // defaults for deleted entries.
                info.UserID = dt.Rows[i]["CardID"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.Status = "5";//5状态表示此用户在系统数据中已被删除
                if (!list.Contains(info))
                {
                    list.Add(info);
                }
            }


            return list;

        }

        /// <summary>
        /// 返回软件里已删除的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();

            // Same test against EcShopSupply, capped at 50 rows.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1 OR b.[stop]=1)) ";


            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["CardID"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.Status = "5";//5状态表示此用户在系统数据中已被删除
                if (!list.Contains(info))
                {
                    list.Add(info);
                }
            }


            return list;

        }

        #region OA业务
        public override List<DtypeInfo> GetDtypeInfoListByParID(IDataBase db, string parid)
        {
            // The parameter is registered before either statement is chosen, since both use
            // @parid.
            db.AddInParam("parid", parid);
            string sql = "";
            // When parid is "00000", the query also excludes rows whose parid is 'root'.
            if (parid != "00000")
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from Department where  deleted=0 and  parid=@parid";
            }
            else
            {
                sql = "select typeId,UserCode,FullName,soncount,parid from Department where  deleted=0  and parid=@parid  and parid!='root'";

            }

            DataTable dt = db.GetDataTable(sql);

            // Row mapping is done by the inherited ConvertDTypeDTToList.
            return ConvertDTypeDTToList(dt);
        }

        /// <summary>
        /// 通过typeid找StypeInfo
        /// </summary>
        /// <param name="stypeid"></param>
        /// <returns></returns>
        public override StypeInfo GetStypeInfoBySTypeID(IDataBase db, string stypeid)
        {

            db.AddInParam("stypeid", stypeid);
            // BranchID is aliased as typeid, the same column name the other branch queries return.
            // No deleted condition applies.
            string sql = "select BranchID as typeid,usercode,fullname,soncount,parid from Branch where BranchID=@stypeid";

            DataTable dt = db.GetDataTable(sql);
            List<StypeInfo> infoList = ConvertSTypeDataTableToList(dt);
            // Returns the first converted row, or null when the id matched nothing.
            if (infoList.Count == 0)
            {
                return null;
            }
            return infoList[0];


        }

        /// <summary>
        /// 通过typeid找DtypeInfo
        /// </summary>
        /// <param name="dtypeid"></param>
        /// <returns></returns>
        public override DtypeInfo GetDtypeInfoByDTypeID(IDataBase db, string dtypeid)
        {

            db.AddInParam("dtypeid", dtypeid);
            // Matches by id only, so deleted departments are still returned.
            string sql = "select typeid,usercode,fullname,soncount,parid from Department where typeid=@dtypeid";

            DataTable dt = db.GetDataTable(sql);

            // As with branches, this returns the first row or null.
            List<DtypeInfo> infoList = ConvertDTypeDTToList(dt);
            if (infoList.Count == 0)
            {
                return null;
            }
            return infoList[0];


        }
        #endregion

        public override List<UserInfo> GetAllSoftWareDeleteUserTest(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();

            // Lists up to 50 EcShopUser entries whose card is missing, has cardstate 0, or is
            // deleted. The LEFT JOIN with b.CardID IS NULL catches missing cards in the same pass
            // as the flag checks.
            string sql = @"
                SELECT TOP 50
                        a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopUser a
                        LEFT JOIN vipcards b ON a.CardID = b.CardID
                WHERE   b.CardID IS NULL OR b.[cardstate] = 0 or b.[deleted]=1";


            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                // Only the id, name and code are filled, as in the other delete lists.
                info.UserID = dt.Rows[i]["CardID"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.Status = "5";//5状态表示此用户在系统数据中已被删除
                if (!list.Contains(info))
                {
                    list.Add(info);
                }
            }
            return list;
        }
    }
}
