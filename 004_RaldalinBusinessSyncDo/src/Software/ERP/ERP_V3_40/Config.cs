/*
 * Reads members, customers and suppliers out of the ERP database and turns them into UserInfo
 * lists for syncing, and pages through them for lookup screens. Each Sync_ method sends one
 * two-statement batch: the first statement finds rows whose id is not yet in the matching EcShop
 * tracking table, and the second finds tracked rows whose name, code or price type no longer
 * match. The two result sets are merged with the new rows first. The GetSoft methods pass an "in"
 * or "not in" filter on the tracking table to private helpers, which set up the passed IDataBase
 * query builder step by step, run one 20-row page and map the rows. GetVchType and
 * GetKtypeInfoByUserCode are small lookups that stand on their own.
 */
using System;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_40
{
    /// <summary>
    /// Overrides BaseConfig for this ERP; every query below targets this ERP's own tables
    /// (nVipCardSign, btype, employee, stock) plus the EcShop tracking tables.
    /// </summary>
    public class Config : Base.BaseConfig
    {
        #region 同步用户信息

        /// <summary>
        /// Returns member (VIP card) records that need uploading: up to userCount new cards, capped
        /// at 30, followed by up to 50 cards whose tracked name or code changed.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> Sync_Users(IDataBase db, ShopInfo si, int userCount)
        {
            // A null db falls back to the soft database connection, so callers may pass null.
            if (db == null) db = DatabaseContext.GetSoftDB();

            System.Collections.Generic.List<UserInfo> users = new System.Collections.Generic.List<UserInfo>();
            // The cap only affects the first statement; the second always uses top 50, so at most
            // 30 + 50 = 80 rows come back. For example, userCount 100 becomes 30, and userCount 0
            // yields an empty first result.
            if (userCount > 30)
            {
                userCount = 30;
            }

            /// userfilter 会员表历史客户
            /// -1 新会员上传
            /// %1 修改会员上传
            string Sql_usersfilter1 = " a.VipCardID not in (select cardid from [EcShopUser]) and a.[deleted] = 0 ";
            // Picks cards that are already tracked but whose tracked username or usercode differs
            // from the current Bname or VipCardCode; both filters also skip deleted cards.
            string Sql_usersfilter2 = @"
                a.vipcardid in(select c.cardid from EcShopUser c where (c.username!=a.Bname or c.usercode!=a.VipCardCode ) and c.cardid=a.vipcardid) and a.[deleted] = 0
            ";

            // userCount is concatenated into the TOP clause, and the trailing semicolon splits the
            // batch so GetDataSet returns two tables. Ordering by CreateDate desc makes TOP keep
            // the newest cards.
            string sql = @"
                select distinct top " + userCount + @" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.BeginMoney as UserMoney,b.TypeName as UserCardType,
                0 as UserCreade from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID 
                where " + Sql_usersfilter1 + @" order by a.CreateDate desc;";
            sql += @"
                select distinct top 50 a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.BeginMoney as UserMoney,b.TypeName as UserCardType,
                0 as UserCreade from nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID 
                where " + Sql_usersfilter2 + @" order by a.CreateDate desc";

            // Tables[0] holds new cards and Tables[1] holds changed cards, in the order the
            // statements appear in sql.
            DataSet ds = db.GetDataSet(sql);

            DataTable dt = ds.Tables[0];
            // Column names here must match the aliases in the SELECT (UserCode, UserName,
            // UserType, UserMoney, UserCardType, UserCreade).
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dt.Rows[i]["vipcardid"].ToString();
                    info.UserCode = dt.Rows[i]["UserCode"].ToString();
                    info.UserName = dt.Rows[i]["UserName"].ToString();
                    info.UserType = dt.Rows[i]["UserType"].ToString();
                    info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // The member query has no price column, so members always get price type "-1".
                    info.PriceType = "-1";
                    // Contains uses UserInfo's Equals, so whether a card appearing in both result
                    // sets is dropped depends on how UserInfo defines equality.
                    if (!users.Contains(info))
                    {
                        users.Add(info);
                    }
                }
            }

            // Changed cards are appended after the new ones, so new records come first in the
            // returned list.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dt2.Rows[i]["vipcardid"].ToString();
                    info.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    info.UserName = dt2.Rows[i]["UserName"].ToString();
                    info.UserType = dt2.Rows[i]["UserType"].ToString();
                    info.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    info.PriceType = "-1";
                    if (!users.Contains(info))
                    {
                        users.Add(info);
                    }
                }
            }

            // Returns an empty list, never null, when neither statement matches.
            return users;
        }

        #endregion

        #region 同步往来单位

        /// <summary>
        ///  获取客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // Returns customers to upload: up to userCount (capped at 30) new ones, then up to 50
            // changed ones. It works like Sync_Users but reads btype, and a price type mismatch
            // also counts as a change. A null db falls back to the soft database.
            if (db == null) db = DatabaseContext.GetSoftDB();

            System.Collections.Generic.List<UserInfo> users = new System.Collections.Generic.List<UserInfo>();

            // Same cap as for members: for example, 45 becomes 30, and the second statement stays
            // at top 50.
            if (userCount > 30)
            {
                userCount = 30;
            }

            /// userfilter 客户历史客户
            /// -1 新客户上传
            /// %1 修改客户上传
            string Sql_usersfilter1 = " b.typeid not in (select cardid from [EcShopCustomer]) ";
            // The CASE maps the ERP price column onto the tracked price type: '1'→'2', '2'→'3',
            // '3'→'4', '4'→'5', anything else (including NULL)→'-1'. For example, price '3' with
            // tracked pricetype '4' is no change, but tracked '2' is.
            string Sql_usersfilter2 = @"
                b.typeid in(select c.cardid from EcShopCustomer c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end) and c.cardid=b.typeid)
            ";

            // Selects non-deleted leaf entries (soncount=0) whose typeid starts with '00001'. A
            // NULL ARTotal becomes 0, and typeId desc breaks ties between rows that share a
            // CreateDate.
            string sql = "select distinct top " + userCount + @" b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype  from btype b where b.deleted=0 and b.soncount=0 and b.typeid like '00001%' 
 and  " + Sql_usersfilter1 + "  order by b.CreateDate desc,b.typeId desc;";

            sql += "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype  from btype b where b.deleted=0 and b.soncount=0 and b.typeid like '00001%' \r\n and  "
                        + Sql_usersfilter2 + "  order by b.CreateDate desc,b.typeId desc";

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
                    // The receivable total is negated, so an ARTotal of 150.00 becomes a UserMoney
                    // of -150.00, and 0 stays 0.
                    info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // pricetype comes from the same CASE mapping, so it is one of '2'..'5' or
                    // '-1'.
                    info.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!users.Contains(info))
                    {
                        users.Add(info);
                    }
                }
            }

            // Changed customers follow the new ones in the result.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo info = new UserInfo();
                    info.UserID = dt2.Rows[i]["typeid"].ToString();
                    info.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    info.UserName = dt2.Rows[i]["UserName"].ToString();
                    info.UserType = dt2.Rows[i]["UserType"].ToString();
                    info.UserMoney = -ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    info.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    info.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    info.PriceType = dt2.Rows[i]["pricetype"].ToString();
                    if (!users.Contains(info))
                    {
                        users.Add(info);
                    }
                }
            }


            return users;
        }

        /// <summary>
        ///  获取供货商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Returns up to 50 new suppliers followed by up to 50 changed suppliers. It takes no
            // count argument, and a null db falls back to the soft database.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // Any exception from the query or the row mapping is caught, so this method returns
            // null on failure, unlike the member and customer syncs, which let exceptions
            // propagate.
            try
            {
                System.Collections.Generic.List<UserInfo> users = new System.Collections.Generic.List<UserInfo>();

                /// userfilter 供货商历史客户
                /// -1 新供货商上传
                /// %1 修改供货商上传
                string Sql_usersfilter1 = " b.typeid not in (select cardid from [EcShopSupply])";
                // The change test matches the customer one: name, code, or the CASE-mapped price
                // type differs from the tracked row.
                string Sql_usersfilter2 = @"
                b.typeid in(select c.cardid from EcShopSupply c where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end) and c.cardid=b.typeid)";

                // Suppliers are leaf btype rows whose typeid starts with '00002' and use APTotal
                // rather than ARTotal; arlimit still feeds UserCreade.
                string sql = "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype  from btype b where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' \r\n and " + Sql_usersfilter1 + "  order by b.CreateDate desc,b.typeId desc;";
                sql += "select distinct top 50 b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype  from btype b where b.deleted=0 and b.soncount=0 and  b.typeid like '00002%' \r\n and " + Sql_usersfilter2 + "  order by b.CreateDate desc,b.typeId desc";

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
                        // Unlike customers, the supplier balance is passed through without
                        // negation, for example APTotal 80.00 stays 80.00.
                        info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        info.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!users.Contains(info))
                        {
                            users.Add(info);
                        }
                    }
                }

                // Changed suppliers are appended after the new ones.
                DataTable dt2 = ds.Tables[1];
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo info = new UserInfo();
                        info.UserID = dt2.Rows[i]["typeid"].ToString();
                        info.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        info.UserName = dt2.Rows[i]["UserName"].ToString();
                        info.UserType = dt2.Rows[i]["UserType"].ToString();
                        info.UserMoney = ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                        info.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        info.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        info.PriceType = dt2.Rows[i]["pricetype"].ToString();
                        if (!users.Contains(info))
                        {
                            users.Add(info);
                        }
                    }
                }
                return users;
            }
            catch (Exception ex)
            {
                // Logs the exception message as an error under this method's caption before
                // returning null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

                return null;
            }
        } 
        #endregion

        /// <summary>
        /// Maps the shop's softordertype onto a voucher type string: "1" gives "300", "2" gives
        /// "11", and any other value, null included, gives "300". The initial value is overwritten
        /// in every branch.
        /// </summary>
        public override string GetVchType(ShopInfo si)
        {
            string vchtype = "300";
            switch (si.softordertype)
            {
                case "1":
                    vchtype = "300";
                    break;
                case "2":
                    vchtype = "11";
                    break;
                default:
                    vchtype = "300";
                    break;
            }
            return vchtype;
        }
        /// <summary>
        /// 获取店铺对应的药事店铺信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="kusercode"></param>
        /// <returns></returns>
        public override KtypeInfo GetKtypeInfoByUserCode(IDataBase db, string kusercode)
        {
            // Looks up a non-deleted leaf stock row by its usercode and fills a KtypeInfo from it.
            // It returns null when no row matches. Unlike the sync methods, it does not fall back
            // when db is null.
            KtypeInfo ktype=new KtypeInfo();
            // kusercode is bound as the @usercode parameter instead of being concatenated into the
            // SQL.
            db.AddInParam("usercode", kusercode);
            string sql = "select typeid,usercode,fullname,soncount,parid from stock where usercode=@usercode and soncount=0 and deleted=0";
            DataTable info = db.GetDataTable(sql);
            // A null table or no rows both lead to a null result, so callers must check for null.
            if (info == null || info.Rows.Count == 0)
            {
                ktype = null;
            }
            else
            {                
                // Only the first row is used if several stock rows share the code.
                ktype.KtypeID = info.Rows[0]["typeid"].ToString();
                ktype.KUserCode=info.Rows[0]["usercode"].ToString();
                ktype.KFullName = info.Rows[0]["fullname"].ToString();
                ktype.Soncount = info.Rows[0]["soncount"].ToString();
                ktype.ParID = info.Rows[0]["parid"].ToString();
                // StypeID is always set to the constant "00001", whatever row was found.
                ktype.StypeID = "00001";
            }
            return ktype;
        }

        #region 软件资料查询-会员

        /// <summary>
        /// Pages through members whose card id is already in EcShopUser. Unlike Sync_Users, this
        /// filter does not exclude deleted cards.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = "a.vipcardid in (select cardid from EcShopUser)";
           return GetSoftSynchronizUser(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through members not yet tracked in EcShopUser, using the same helper as the
        /// tracked list with the opposite filter.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftUnSynchronizedUser(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " a.VipCardID not in (select cardid from [EcShopUser])";
            return  GetSoftSynchronizUser(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        #endregion

        #region 软件资料查询 - 客户

        /// <summary>
        /// Pages through customers already tracked in EcShopCustomer.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = "b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through customers not yet tracked in EcShopCustomer.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        #endregion

        #region 软件资料查询 - 供货商

        /// <summary>
        /// Pages through suppliers already tracked in EcShopSupply.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through suppliers not yet tracked in EcShopSupply.
        /// </summary>
        public override System.Collections.Generic.List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        #endregion

        #region 软件资料查询 - 业务员

        /// <summary>
        /// Pages through employees already tracked in EcShopEmployee; the unqualified typeid refers
        /// to the employee table used by the helper.
        /// </summary>
        public override System.Collections.Generic.List<EmployeeInfo> GetSoftSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " typeid in (select distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through employees not yet tracked in EcShopEmployee.
        /// </summary>
        public override System.Collections.Generic.List<EmployeeInfo> GetSoftUnSynchronizedEmployees(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string Sql_usersfilter1 = " typeid not in (select  distinct cardid from [EcShopEmployee])";
            return GetSoftSynchronizEmployees(db, no, name, Sql_usersfilter1, current_page, out rowCount, out pageCount);
        }

        #endregion

        #region  软件资料方法

        /// <summary>
        /// 获取软件中的业务员
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<EmployeeInfo> GetSoftSynchronizEmployees(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Builds the employee page query on the passed db instance through successive calls,
            // then runs it with GetResultToTable, which also fills rowCount and pageCount. The
            // page size is fixed at 20 rows.
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append(" employee ");
            StringHelper columns = new StringHelper();
            columns.Append("typeid,usercode,fullname");
            // typeid is the key column that the paged query is built on.
            db.AddSelect(tables.ToString(), "typeid");
            // Rows with parid 'root' or '00000' are excluded by these two filters.
            db.AddFilter("parid!='root'");
            db.AddFilter("parid!='00000'");
            db.ColumnNames = columns.ToString();
            // Code and name searches are LIKE conditions on usercode and fullname.
            db.AddWhereByTextBox("usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("fullname", name, QueryOperator.Like);
            // The caller's in/not in tracking filter is added last, alongside the fixed filters.
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<EmployeeInfo> infos = new System.Collections.Generic.List<EmployeeInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo info = new EmployeeInfo();
                info.EtypeID = dt.Rows[i]["typeid"].ToString();
                // DataRow column lookup is case-insensitive, so "UserCode" finds the usercode
                // column.
                info.EUserCode = dt.Rows[i]["UserCode"].ToString();
                info.EFullName = dt.Rows[i]["fullname"].ToString();
                if (!infos.Contains(info))
                {
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// 获取软件中的供货商信息
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Supplier paging uses the same columns and CASE price mapping as Sync_Supplys,
            // restricted to leaf, non-deleted btype rows with the '00002' prefix.
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append(" btype b ");
            StringHelper columns = new StringHelper();
            columns.Append(@" b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
            isnull(b.APTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1'
            then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype");
            db.AddSelect(tables.ToString(), "b.typeid");
            db.AddFilter("b.deleted=0 and b.soncount=0 and  b.typeid like '00002%'");
            db.ColumnNames = columns.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Sorting by typeId desc fixes the page order, so page numbers stay stable between
            // calls.
            db.SortColumnNames = "b.typeId desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<UserInfo> infos = new System.Collections.Generic.List<UserInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["typeid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                // As in Sync_Supplys, the supplier balance is not negated.
                info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                info.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!infos.Contains(info))
                {
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// 获取软件中的客户信息
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Customer paging mirrors Sync_Customers' columns, but deleted and soncount go through
            // AddWhere equality conditions, while the prefix uses a raw filter.
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append(" btype b");
            StringHelper columns = new StringHelper();
            ShopInfo shopSettings = new RaldalinTableLogic().GetShopInfo(db, null);
            columns.Append("b.CreateDate,b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,isnull(b.ARTotal,0) as UserMoney ,'' as UserCardType,b.arlimit as UserCreade,case  when price='1' then '2' when price='2' then '3' when price='3' then '4' when price='4' then '5' else '-1' end as pricetype");
            db.AddSelect(tables.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddFilter("b.typeid like '00001%'");
            db.ColumnNames = columns.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // No sort column is set here, so page order is whatever GetResultToTable uses by
            // default.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<UserInfo> infos = new System.Collections.Generic.List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["typeid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                // Negated, as in Sync_Customers, so a receivable of 150.00 is shown as -150.00.
                info.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                info.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!infos.Contains(info))
                {
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// 获取软件中的会员信息
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<UserInfo> GetSoftSynchronizUser(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Member paging joins each card to its card-type row to get TypeName; a card with no
            // matching type gets an empty UserCardType.
            db.PageSize = 20;
            StringHelper tables = new StringHelper();
            tables.Append("nVipCardSign a left join nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID");
            StringHelper columns = new StringHelper();
            columns.Append(" a.CreateDate,a.vipcardid,a.VipCardCode as UserCode,a.Bname as UserName,'会员' as UserType,a.BeginMoney as UserMoney,b.TypeName as UserCardType,0 as UserCreade");
            // a.vipcardid is the key column for the paged query over the join.
            db.AddSelect(tables.ToString(), "a.vipcardid");
            db.ColumnNames = columns.ToString();
            db.AddWhereByTextBox("a.VipCardCode", no, QueryOperator.Like);
            db.AddWhereByTextBox("a.Bname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Newest cards come first, matching the order used by Sync_Users.
            db.SortColumnNames = "a.CreateDate desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<UserInfo> Infos = new System.Collections.Generic.List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo info = new UserInfo();
                info.UserID = dt.Rows[i]["vipcardid"].ToString();
                info.UserCode = dt.Rows[i]["UserCode"].ToString();
                info.UserName = dt.Rows[i]["UserName"].ToString();
                info.UserType = dt.Rows[i]["UserType"].ToString();
                info.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                info.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                info.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                // Members carry no price level, so PriceType is fixed at "-1" as in Sync_Users.
                info.PriceType = "-1";
                if (!Infos.Contains(info))
                {
                    Infos.Add(info);
                }
            }
            return Infos;
        }
        #endregion
    }
}
