/*
 * Reads customers, suppliers and employees from the accounting database tables (btype, employee,
 * BranchBtype, BtypeDistribute) and compares them with the EcShopCustomer, EcShopSupply and
 * EcShopEmployee tables to decide what needs syncing. The two sync methods each send one batch of
 * two SELECT statements. The first finds records with no row in the matching EcShop table, the
 * second finds records whose name, code or mapped price type no longer match. Both result sets go
 * into one list. The delete methods list EcShop rows whose source row is gone or flagged deleted,
 * marked with Status "5". The paged lookups pass an IN or NOT IN condition to two private helpers,
 * which set up the query on the db object and then call GetResultToTable.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_51
{
    /// <summary>
    /// Price type is derived the same way in every query here: YSSJ1 through YSSJ6 map to '2'
    /// through '7', LSSJ1 maps to '0', and anything else, including no BtypeDistribute row, maps to
    /// '-1'. For example, PriceTypeid 'YSSJ3' yields '4'. Account balances are negated when copied
    /// into UserMoney.
    /// </summary>
    public class Config : Base.BaseConfig
    {
        #region 同步客户

        /// <summary>
        /// 同步客户
        /// </summary>
        /// <returns>客户List</returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // With no connection passed in, the method opens its own through
            // DatabaseContext.GetSoftDB(), so callers may pass null.
            if(db == null)
                db = DatabaseContext.GetSoftDB();
            var list = new List<UserInfo>();
            // Selects customers that have no row in EcShopCustomer yet, meaning customers that
            // have never been synced.
            var filterSql = " typeid not in (select cardid from [EcShopCustomer]) ";
            // Selects already synced customers whose EcShopCustomer row (matched by cardid)
            // differs in name, code or the price type mapped by the same CASE. The CASE must match
            // the one in the SELECT lists below, or unchanged customers would be reported again on
            // every run.
            var otherSql = @"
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
            // Ends in a dangling "and" so that filterSql can be appended as the last WHERE
            // condition. The TOP count comes from userCount, so userCount 0 returns no new
            // customers. Distinct leaf (soncount=0), non-deleted rows with usertype 2 are read.
            // UserMoney is the ARTotal summed over all BranchBtype rows of the customer, or 0 when
            // there are none.
            var aSql = @"
                select distinct top "+userCount+@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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
            // Same query as aSql, but with a fixed limit of 30, used for the set of changed
            // customers.
            string custLatelySql = @"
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
            // Joining the two statements with ";" makes GetDataSet return two tables. Tables[0]
            // holds new customers and Tables[1] holds changed ones. The order of the concatenation
            // decides which table holds which set.
            var result = db.GetDataSet((aSql + filterSql +";"+ custLatelySql + otherSql + ";"));
            // Skips the loop when the first result set is empty.
            if (result.Tables[0] != null && result.Tables[0].Rows.Count > 0)
            {
                for (var i = 0; i < result.Tables[0].Rows.Count; i++)
                {
                    // UserMoney is the negated receivable. A summed ARTotal of 150 becomes -150,
                    // and a customer with no BranchBtype rows gets 0.
                    var uif = new UserInfo
                    {
                        UserID = result.Tables[0].Rows[i]["typeid"].ToString(),
                        UserCode = result.Tables[0].Rows[i]["UserCode"].ToString(),
                        UserName = result.Tables[0].Rows[i]["UserName"].ToString(),
                        UserType = result.Tables[0].Rows[i]["UserType"].ToString(),
                        UserMoney =
                            -ConvertHelper.ToDecimal(result.Tables[0].Rows[i]["UserMoney"].ToString()),
                        UserCardType = result.Tables[0].Rows[i]["UserCardType"].ToString(),
                        UserCreade =
                            ConvertHelper.ToDecimal(result.Tables[0].Rows[i]["UserCreade"].ToString()),
                        PriceType = result.Tables[0].Rows[i]["pricetype"].ToString()
                    };
                    // Adds the entry only if the list holds no equal UserInfo, where equality is
                    // whatever UserInfo defines.
                    if (!list.Contains(uif)) list.Add(uif);
                }
            }
            // Changed customers. No customer can be in both tables, since one set requires NOT IN
            // EcShopCustomer and the other requires IN.
            if (result.Tables[1] != null && result.Tables[1].Rows.Count > 0)
            {
                for (var i = 0; i < result.Tables[1].Rows.Count; i++)
                {
                    var uif = new UserInfo
                    {
                        UserID = result.Tables[1].Rows[i]["typeid"].ToString(),
                        UserCode = result.Tables[1].Rows[i]["UserCode"].ToString(),
                        UserName = result.Tables[1].Rows[i]["UserName"].ToString(),
                        UserType = result.Tables[1].Rows[i]["UserType"].ToString(),
                        UserMoney =
                            -ConvertHelper.ToDecimal(result.Tables[1].Rows[i]["UserMoney"].ToString()),
                        UserCardType = result.Tables[1].Rows[i]["UserCardType"].ToString(),
                        UserCreade =
                            ConvertHelper.ToDecimal(result.Tables[1].Rows[i]["UserCreade"].ToString()),
                        PriceType = result.Tables[1].Rows[i]["pricetype"].ToString()
                    };
                    if (!list.Contains(uif)) list.Add(uif);
                }
            }
            // Returns new customers first, then changed ones. The list is empty when neither query
            // matched.
            return list;
        }

        #endregion

        #region 同步供应商

        /// <summary>
        /// 同步供应商
        /// </summary>
        /// <returns>供应商List</returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Falls back to the accounting database connection when db is null, as in
            // Sync_Customers.
            if(db == null)
                db = DatabaseContext.GetSoftDB();
            // Unlike the customer sync, any failure is caught and logged, and null is returned
            // instead of a list. Callers must tell null (error) apart from an empty list (nothing
            // to sync).
            try
            {
                var list = new List<UserInfo>();
                // Suppliers with no EcShopSupply row yet, meaning suppliers that have never been
                // synced.
                var filterSql = " typeid not in (select cardid from [EcShopSupply])";
                // Synced suppliers whose name, code or mapped price type differ from their
                // EcShopSupply row.
                var otherSql = @"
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
                // Supplier variant of the customer query: usertype 1, BtypeDistribute type 1, and
                // payables (APTotal) instead of receivables. It is used for both statements, so
                // each set is capped at 30 rows, and userCount has no counterpart here.
                var aSql = @"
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
                // Same two-statement batch as for customers: Tables[0] holds new suppliers and
                // Tables[1] holds changed ones.
                var dt = db.GetDataSet(aSql + filterSql + ";" + aSql + otherSql + ";");
                // The guard below only covers a null or empty table.
                var result = dt.Tables[0];
                if (result != null && result.Rows.Count > 0)
                {
                    for (var i = 0; i < result.Rows.Count; i++)
                    {
                        // UserMoney is the negated payable total. An APTotal sum of 80 gives -80.
                        var uif = new UserInfo
                        {
                            UserID = result.Rows[i]["typeid"].ToString(),
                            UserCode = result.Rows[i]["UserCode"].ToString(),
                            UserName = result.Rows[i]["UserName"].ToString(),
                            UserType = result.Rows[i]["UserType"].ToString(),
                            UserMoney =
                                -ConvertHelper.ToDecimal(result.Rows[i]["UserMoney"].ToString()),
                            UserCardType = result.Rows[i]["UserCardType"].ToString(),
                            UserCreade =
                                ConvertHelper.ToDecimal(result.Rows[i]["UserCreade"].ToString()),
                            PriceType = result.Rows[i]["pricetype"].ToString()
                        };
                        // Adds the supplier only if no equal UserInfo is already in the list.
                        if (!list.Contains(uif)) list.Add(uif);
                    }
                }
                // Second result set: suppliers already in EcShopSupply whose data changed.
                var result1 = dt.Tables[1];
                if (result1 != null && result1.Rows.Count > 0)
                {
                    for (var i = 0; i < result1.Rows.Count; i++)
                    {
                        var uif = new UserInfo
                        {
                            UserID = result1.Rows[i]["typeid"].ToString(),
                            UserCode = result1.Rows[i]["UserCode"].ToString(),
                            UserName = result1.Rows[i]["UserName"].ToString(),
                            UserType = result1.Rows[i]["UserType"].ToString(),
                            UserMoney =
                                -ConvertHelper.ToDecimal(result1.Rows[i]["UserMoney"].ToString()),
                            UserCardType = result1.Rows[i]["UserCardType"].ToString(),
                            UserCreade =
                                ConvertHelper.ToDecimal(result1.Rows[i]["UserCreade"].ToString()),
                            PriceType = result1.Rows[i]["pricetype"].ToString()
                        };
                        // The IN and NOT IN filters keep the two sets disjoint, so this check only
                        // matters for repeated rows within a set.
                        if (!list.Contains(uif)) list.Add(uif);
                    }
                }
                // New suppliers come first in the list, then changed ones.
                return list;
            }
            catch(System.Exception ex)
            {
                // The exception message is written with LogType.Infomation under a fixed caption.
                // The stack trace is not logged.
                var logger = LogHelper.GetLogger();
                logger.Caption = "返回软件里所有供货商信息";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Infomation);
                // Null signals failure to the caller.
                return null;
            }
        }

        #endregion

        #region 获取软件中的基础数据

        /// <summary>
        /// 获取软件已被删除的员工
        /// </summary>
        /// <returns>员工List</returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            // Opens the default accounting connection when none is passed.
            if(db == null)
                db = DatabaseContext.GetSoftDB();
            var empList = new List<EmployeeInfo>();
            // Returns up to 50 EcShopEmployee rows whose CardID either has no employee row at all
            // or belongs to an employee flagged deleted=1. These are synced employees that should
            // be removed on the other side.
            var filterSql =
                "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            // A single table result. A query that matches nothing gives an empty list.
            var dt = db.GetDataTable(filterSql);
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var emp = new EmployeeInfo();
                emp.EtypeID = dt.Rows[i]["CardID"].ToString();
                emp.EFullName = dt.Rows[i]["UserName"].ToString();
                emp.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Hierarchy fields are blanked because only the identity of the removed employee
                // is needed.
                emp.ParID = "";
                emp.Soncount = "";
                // Status "5" is the value every delete method in this class sets on removed
                // records.
                emp.Status = "5";
                // Keeps only the first of any equal EmployeeInfo entries.
                if (!empList.Contains(emp)) empList.Add(emp);
            }
            return empList;
        }

        /// <summary>
        /// 获取软件已被删除的客户
        /// </summary>
        /// <returns>客户List</returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            // Uses the default accounting connection when db is null.
            if(db == null)
                db = DatabaseContext.GetSoftDB();
            var custList = new List<UserInfo>();
            // Up to 50 EcShopCustomer rows whose CardID is missing from btype or belongs to a
            // btype row with deleted=1. The check does not filter on usertype, so a matching btype
            // row of any type counts as present.
            var filterSql =
                "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";
            var dt = db.GetDataTable(filterSql);
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var cust = new UserInfo();
                // Only the ID, name and code are filled. Money, credit and price type stay at the
                // UserInfo defaults.
                cust.UserID = dt.Rows[i]["CardID"].ToString();
                cust.UserName = dt.Rows[i]["UserName"].ToString();
                cust.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Status "5" marks the customer as deleted, as in the other delete methods.
                cust.Status = "5";
                // Skips an entry equal to one already collected.
                if (!custList.Contains(cust)) custList.Add(cust);
            }
            return custList;
        }

        /// <summary>
        /// 获取软件已被删除的供货商
        /// </summary>
        /// <returns>供货商List</returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            // Opens the default connection when db is null.
            if(db == null)
                db = DatabaseContext.GetSoftDB();
            var supList = new List<UserInfo>();
            // Same rule as for customers, applied to EcShopSupply: up to 50 rows whose btype
            // source is missing or flagged deleted.
            var filterSql =
                "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            var dt = db.GetDataTable(filterSql);
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var sup = new UserInfo();
                // Only identity fields are copied. The selected UserMoney and UserCreade columns
                // are not read.
                sup.UserID = dt.Rows[i]["CardID"].ToString();
                sup.UserName = dt.Rows[i]["UserName"].ToString();
                sup.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Status "5" flags the supplier as deleted.
                sup.Status = "5";
                // Adds the supplier only if no equal entry is already listed.
                if (!supList.Contains(sup)) supList.Add(sup);
            }
            return supList;
        }

        /// <summary>
        /// 获取软件中已经同步的客户
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Limits the paged customer query to customers that already have an EcShopCustomer
            // row.
            var otherSql = @"b.typeid in (select cardid from EcShopCustomer)";
            // Paging, search text and page totals are handled by the shared helper. rowCount and
            // pageCount come back from it.
            return GetSoftSynchronizCustomers(db, no, name, otherSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件中未被同步的客户
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Limits the paged query to customers with no EcShopCustomer row.
            var otherSql = @" b.typeid not in (select cardid from [EcShopCustomer])";
            // Same helper as the synced list, differing only in this IN / NOT IN condition.
            return GetSoftSynchronizCustomers(db, no, name, otherSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件中已经同步的供货商
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Limits the paged supplier query to suppliers already in EcShopSupply.
            var otherSql = @" b.typeid in (select distinct cardid from [EcShopSupply])";
            // The shared supplier helper builds the rest of the query and fills the page counts.
            return GetSoftSynchronizWareSupplys(db, no, name, otherSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软件中未被同步的供货商
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Limits the query to suppliers not yet in EcShopSupply.
            var otherSql = @" b.typeid not in (select  distinct cardid from [EcShopSupply])";
            // Shares everything else with the synced supplier list.
            return GetSoftSynchronizWareSupplys(db, no, name, otherSql, current_page, out rowCount, out pageCount);
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// 按条件分页查询供货商
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db,string no,string name,string filterSQL,int current_page, out int rowCount, out int pageCount)
        {
            // Uses the db object passed in with no null fallback. Every setting below is applied
            // to that object before GetResultToTable runs, so a page holds at most 20 rows.
            db.PageSize = 20;
            var fromSql = new StringHelper();
            // Supplier price types come from BtypeDistribute rows with type 1. The LEFT JOIN keeps
            // suppliers without such a row, and they get price type '-1'.
            fromSql.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");
            var selectSql = new StringHelper();
            // UserMoney is computed per row by a subquery instead of a grouped join. The outer
            // isnull turns "no BranchBtype rows" into 0.
            selectSql.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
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
            // Passes the FROM clause and b.typeid to the query builder. The column list is set
            // separately through ColumnNames.
            db.AddSelect(fromSql.ToString(), " b.typeid");
            // These three conditions restrict results to non-deleted leaf rows of supplier type
            // (usertype 1).
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = selectSql.ToString();
            // Applies the code and name search text with a LIKE operator.
            db.AddWhereByTextBox("b.usercode", no,QueryOperator.LIKE);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.LIKE);
            // Appends the IN / NOT IN condition chosen by the public caller.
            db.AddFilter(filterSQL);
            // Newest typeid first. The customer helper sets no sort order.
            db.SortColumnNames = "b.typeId desc";
            // Runs the paged query for current_page and returns the total row and page counts
            // through the out parameters.
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var custList = new List<UserInfo>();
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var cust = new UserInfo();
                cust.UserID = dt.Rows[i]["typeid"].ToString();
                cust.UserCode = dt.Rows[i]["UserCode"].ToString();
                cust.UserName = dt.Rows[i]["UserName"].ToString();
                cust.UserType = dt.Rows[i]["UserType"].ToString();
                // Payable totals are negated here as in Sync_Supplys. A summed APTotal of 40
                // appears as -40.
                cust.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                cust.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                cust.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                cust.PriceType = dt.Rows[i]["pricetype"].ToString();
                // Keeps the first of any equal entries on the page.
                if (!custList.Contains(cust)) custList.Add(cust);
            }
            return custList;
        }

        /// <summary>
        /// 按条件分页查询客户
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Same page size of 20 as the supplier helper, and also uses the passed db object
            // directly.
            db.PageSize = 20;
            // Turns off query logging on the db object. Only this helper does so.
            db.IsWriteLog = false;
            var fromSql = new StringHelper();
            // Customer price types come from BtypeDistribute rows with type 2.
            fromSql.Append(@"  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");
            var selectSql = new StringHelper();
            // UserMoney is the summed receivable (ARTotal), or 0 when the customer has no
            // BranchBtype rows.
            selectSql.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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
            // Sets the FROM clause and b.typeid on the query builder.
            db.AddSelect(fromSql.ToString(), "b.typeid");
            // Restricts results to non-deleted leaf rows of customer type (usertype 2).
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = selectSql.ToString();
            // Applies the code and name search text with a LIKE operator.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.LIKE);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.LIKE);
            // Adds the synced or unsynced condition chosen by the public caller.
            db.AddFilter(filterSQL);
            // No sort column is set, so the row order is left to the query builder's default.
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var custList = new List<UserInfo>();
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                var cust = new UserInfo();
                cust.UserID = dt.Rows[i]["typeid"].ToString();
                cust.UserCode = dt.Rows[i]["UserCode"].ToString();
                cust.UserName = dt.Rows[i]["UserName"].ToString();
                cust.UserType = dt.Rows[i]["UserType"].ToString();
                // The receivable is negated. An ARTotal sum of 150 appears as -150.
                cust.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                cust.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                cust.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                cust.PriceType = dt.Rows[i]["pricetype"].ToString();
                // Adds the customer only if no equal UserInfo is already on the page.
                if (!custList.Contains(cust)) custList.Add(cust);
            }
            return custList;
        } 

        #endregion
    }
}
