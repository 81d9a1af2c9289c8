/*
 * Finds the customers, suppliers and employees that need syncing between the accounting software's
 * tables (btype, BranchBtype, BtypeDistribute, employee) and the shop tables EcShopCustomer,
 * EcShopSupply and EcShopEmployee, and turns each result row into a UserInfo or EmployeeInfo. The
 * two sync methods send one batch of two SELECTs: one for records not yet in the shop table, and
 * one for records already there whose name, code or price type has changed. The delete methods
 * find shop rows whose source record is gone or flagged deleted. The paged list methods set up the
 * passed IDataBase query builder and read back one page. Customers are btype usertype 2 with
 * BtypeDistribute type 2, suppliers usertype 1 with type 1, and balances are always negated.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Models.Model;


namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_531
{
    /// <summary>
    /// 单位配置（飞腾Ⅱ版双普通套餐（单、双普通 一体化））
    /// </summary>
    public class Config : Base.BaseConfig
    {
        #region 同步往来单位

        /// <summary>
        /// 通过往来单位表查询得到需要新增或更新到电子商城的客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // When no database is passed, the software database from DatabaseContext is used; the
            // sync and delete methods all start this way.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // Caps the batch of new customers at 30: userCount 50 becomes 30, while 10 stays 10.
            // The value goes straight into TOP, so 0 returns no new rows.
            if (userCount > 30)
            {
                userCount = 30;
            }
            // Selects customers whose typeid has no row in EcShopCustomer yet. It is appended
            // right after the trailing "and" of sql.
            string filter = " typeid not in (select cardid from [EcShopCustomer]) ";
            // Selects customers already in EcShopCustomer whose name, code or mapped price type
            // differ from the shop row. It uses the outer aliases b and d, so it only works
            // appended to sqlCount. Its CASE must match the one in the SELECT list: PriceTypeid
            // YSSJ3 maps to '4', so a shop row holding '2' is picked for update. Any unmapped or
            // missing id becomes '-1'.
            string filterCount = @"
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
            //同步往来单位sql语句
            string sql = @"
                select distinct top " + userCount + @" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull(bb.ARTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                LEFT JOIN (select btypeid, sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  ";

            //往来单位是否要更新sql语句
            string sqlCount = @"
                select distinct top 30 b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull(bb.ARTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                LEFT JOIN (select btypeid, sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  ";

            // Both statements go in one batch split by ";". The DataSet's Tables[0] holds new
            // customers and Tables[1] holds changed ones, so the order here sets which table is
            // read below.
            DataSet dr = db.GetDataSet(sql + filter + ";" + sqlCount + filterCount + ";");
            #region  同步往来单位
            DataTable dt = dr.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt.Rows[i]["UserName"].ToString();
                    ui.UserType = dt.Rows[i]["UserType"].ToString();
                    // The receivable is stored negated: an ARTotal sum of 150 becomes UserMoney
                    // -150. A customer with no BranchBtype rows gets 0 through isnull.
                    ui.UserMoney = -1 * ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    // This is the mapped code string from the CASE, not the raw PriceTypeid.
                    ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Contains only removes a duplicate when UserInfo defines its own equality;
                    // otherwise each new instance counts as distinct. BranchBtype is summed per
                    // customer and only one BtypeDistribute type is joined, so each typeid comes
                    // back once.
                    if (!list.Contains(ui))
                    {
                        list.Add(ui);
                    }
                }
            }
            #endregion
            #region  更新往来单位

            // Changed customers are appended after the new ones. The "in" and "not in" filters
            // exclude each other, so the list holds at most userCount new plus 30 changed entries,
            // up to 60.
            DataTable dtCount = dr.Tables[1];
            if (dtCount != null && dtCount.Rows.Count > 0)
            {
                for (int i = 0; i < dtCount.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtCount.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtCount.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtCount.Rows[i]["UserName"].ToString();
                    ui.UserType = dtCount.Rows[i]["UserType"].ToString();
                    ui.UserMoney = -1 * ConvertHelper.ToDecimal(dtCount.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dtCount.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtCount.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dtCount.Rows[i]["pricetype"].ToString();
                    if (!list.Contains(ui))
                    {
                        list.Add(ui);
                    }
                }
            }
            #endregion
            // Returns an empty list, never null, when neither query finds rows. Exceptions from
            // the query propagate, because this method has no catch.
            return list;
        }

        /// <summary>
        /// 同步要创建的供应商列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> list = new List<UserInfo>();
                // The supplier version of the customer filters: EcShopSupply instead of
                // EcShopCustomer, with the same price-type CASE comparison.
                string filter = " typeid not in (select cardid from [EcShopSupply])";
                string filterCount = @"
                    typeid in(select c.cardid from EcShopSupply c
                        where (c.username!=b.fullname or c.usercode!=b.usercode or c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                        WHEN d.PriceTypeid='YSSJ2' THEN '3'
                        WHEN d.PriceTypeid='YSSJ3' THEN '4'
                        WHEN d.PriceTypeid='YSSJ4' THEN '5'
                        WHEN d.PriceTypeid='YSSJ5' THEN '6'
                        WHEN d.PriceTypeid='YSSJ6' THEN '7'
                        WHEN d.PriceTypeid='LSSJ1' THEN '0'
                    ELSE '-1'
                    END) and c.cardid=typeid)
                ";
                // Suppliers are usertype 1 with BtypeDistribute type 1, and their balance is the
                // payable APTotal. Unlike the customer method, TOP is fixed at 30 and this one
                // string serves both statements.
                string sql = @"
                    select distinct top 30  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                    isnull(bb.APTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                    LEFT JOIN (select btypeid, sum(isnull(APTotal,0)) as APTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1
                     where b.deleted=0 and b.soncount=0 and b.usertype=1   
                     and ";

                // Tables[0] holds suppliers missing from EcShopSupply and Tables[1] holds those
                // whose name, code or price type changed, up to 30 each.
                DataSet dr = db.GetDataSet(sql + filter + ";" + sql + filterCount + ";");
                #region  同步要创建的供应商
                DataTable dt = dr.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt.Rows[i]["typeid"].ToString();
                        ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt.Rows[i]["UserName"].ToString();
                        ui.UserType = dt.Rows[i]["UserType"].ToString();
                        // The payable is negated the same way as the customer receivable.
                        ui.UserMoney = -1 * ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }
                #endregion
                #region  更新供应商
                // Changed suppliers are appended after the new ones in the same list.
                DataTable dtCount = dr.Tables[1];
                if (dtCount != null && dtCount.Rows.Count > 0)
                {
                    for (int i = 0; i < dtCount.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dtCount.Rows[i]["typeid"].ToString();
                        ui.UserCode = dtCount.Rows[i]["UserCode"].ToString();
                        ui.UserName = dtCount.Rows[i]["UserName"].ToString();
                        ui.UserType = dtCount.Rows[i]["UserType"].ToString();
                        ui.UserMoney = -1 * ConvertHelper.ToDecimal(dtCount.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dtCount.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dtCount.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dtCount.Rows[i]["pricetype"].ToString();
                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }
                #endregion
                return list;
            }
            catch (Exception err)
            {
                // Any failure, in the query or in a row conversion, is logged with its message and
                // turns into a null return instead of an empty list, so callers must check for
                // null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(err.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// 返回在软件里已经删除了的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> list = new List<EmployeeInfo>();
            // Finds up to 50 EcShopEmployee rows whose CardID has no employee row at all, or whose
            // employee row has deleted=1. UserMoney and UserCreade are selected here but never
            // read.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            // The result table is used without a null check, so this relies on GetDataTable
            // returning a table.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["CardID"].ToString();
                ei.EFullName = dt.Rows[i]["UserName"].ToString();
                ei.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Only the ID, name and code come from the row. The tree fields are set to empty
                // strings.
                ei.ParID = "";
                ei.Soncount = "";
                ei.Status = "5";  //状态为5代表执行删除操作
                if (!list.Contains(ei))
                {
                    list.Add(ei);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取软件中所有被删除的客户
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // The LEFT JOIN with "typeId IS NULL" catches shop customers whose btype row no longer
            // exists, and "deleted = 1" catches rows flagged deleted. No usertype is checked, so
            // the match is on CardID alone. At most 50 rows come back per call.
            string sql = @"
                SELECT  TOP 50 a.CardID, a.UserCode, a.UserName, a.UserMoney, a.UserCreade
                FROM    EcShopCustomer a
                        LEFT JOIN btype b ON a.CardID = b.typeId
                WHERE   b.typeId IS NULL
                        OR b.deleted = 1";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";  //状态为5代表执行删除操作
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }

        /// <summary>
        /// 返回在软件里已经删除了的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> list = new List<UserInfo>();
            // Covers the same two cases as the customer delete query, written with NOT IN and IN
            // against btype, and also returns at most 50 rows per call.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";  //状态为5代表执行删除操作
                if (!list.Contains(ui))
                {
                    list.Add(ui);
                }
            }
            return list;
        }
        #endregion

        #region  客户
        /// <summary>
        /// 软件端往来单位列表接口
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Raw SQL handed to the shared helper as an extra filter, so only customers already
            // present in EcShopCustomer are listed.
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 软件端往来单位列表接口
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The opposite filter: only customers that have no EcShopCustomer row are listed.
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        #endregion

        #region  供货商
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists only suppliers already present in EcShopSupply.
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Lists only suppliers that have no EcShopSupply row.
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Configures the passed IDataBase as a paged query: FROM clause, key column, fixed WHERE
        /// terms, optional LIKE terms on code and name, the caller's raw filter, and a sort. It
        /// then reads one page through GetResultToTable, which also fills rowCount and pageCount.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Unlike the sync methods, there is no fallback here: db must not be null, and this
            // call changes the state of the instance it is given.
            db.PageSize = 20;
            StringHelper strTable = new StringHelper();
            strTable.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");

            StringHelper strCloms = new StringHelper();
            // The balance comes from a correlated subquery instead of a join. The outer isnull
            // turns the NULL sum of a supplier with no BranchBtype rows into 0, matching what the
            // sync query returns.
            strCloms.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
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

            // " b.typeid" is passed as the key column together with the FROM text built above.
            db.AddSelect(strTable.ToString(), " b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = strCloms.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Suppliers are sorted by typeId descending. The customer helper sets no sort.
            db.SortColumnNames = "b.typeId desc";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uiList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                // The payable is negated here too, so the list shows the same sign as the sync
                // methods.
                ui.UserMoney = -1 * ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!uiList.Contains(ui))
                {
                    uiList.Add(ui);
                }
            }
            return uiList;
        }
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            // The customer helper also turns off query logging on db. The supplier helper leaves
            // that setting unchanged.
            db.IsWriteLog = false;

            StringHelper strTable = new StringHelper();
            // Customers join BtypeDistribute type 2, where suppliers join type 1.
            strTable.Append(@"  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");

            StringHelper strCloms = new StringHelper();
            // The receivable subquery returns 0 for a customer with no BranchBtype rows. That
            // value is negated below, so the list matches what Sync_Customers reports.
            strCloms.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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

            db.AddSelect(strTable.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = strCloms.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);  //编号
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);  //姓名/名称
            db.AddFilter(filterSQL);

            // Returns the rows of current_page with 20 rows per page. rowCount and pageCount
            // describe the whole filtered result, not just this page.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> uiList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                // The receivable is negated the same way as in Sync_Customers.
                ui.UserMoney = -1 * ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!uiList.Contains(ui))
                {
                    uiList.Add(ui);
                }
            }
            return uiList;
        }
        #endregion
    }
}
