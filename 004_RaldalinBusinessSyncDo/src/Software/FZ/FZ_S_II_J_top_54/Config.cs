/*
 * Reads customers (btype.usertype=2), suppliers (usertype=1) and employees from the accounting
 * database and turns them into UserInfo or EmployeeInfo lists, matching btype or employee typeid
 * against the cardid column of the EcShopCustomer, EcShopSupply and EcShopEmployee tables. The two
 * sync methods send two queries in one batch. The first query finds leaf, undeleted records that
 * have no EcShop row yet. The second finds records that do have one but whose stored name, code or
 * mapped price type differs, and the results are read from Tables[0] and Tables[1] in that order.
 * The delete methods list EcShop rows whose source record is gone or flagged deleted, and the
 * paging methods choose an in or not-in filter and hand it to a helper that configures the passed
 * IDataBase and runs a 20-row page query.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_54
{
    /// <summary>
    /// The price-type CASE maps PriceTypeid YSSJ1..YSSJ6 to '2'..'7' and LSSJ1 to '0'. Any other
    /// value, including NULL when the LEFT JOIN finds no BtypeDistribute row, gives '-1'. The same
    /// mapping is written out in every customer and supplier query below, including inside the
    /// change-detection subqueries, so all copies must stay identical or synced rows would keep
    /// showing up as changed.
    /// </summary>
    public class Config : Software.FZ.Base.BaseConfig
    {
        #region 客户信息

        /// <summary>
        /// Returns new customers first, then changed customers, so the list can hold up to 60
        /// entries (30 from each query). A null db falls back to the software database. Query
        /// errors are not caught here and reach the caller, unlike in Sync_Supplys.
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> UserInfos = new List<UserInfo>();
            // The cap applies only to the new-customer query. For example, userCount 100 becomes
            // TOP 30, userCount 10 stays TOP 10, and 0 returns no new customers.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // userCount is an int, so only its number is placed after TOP. soncount=0 keeps only
            // btype rows without children, and the price type comes only from a distribute row
            // with type=2. The balance is the SUM of BranchBtype.ARTotal for that typeid, which is
            // NULL when the customer has no BranchBtype rows.
            string sqlCustomerN1 = "\r\n                select distinct top " + userCount + @" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                (SELECT SUM(ARTotal)  FROM  BranchBtype  WHERE  BtypeID = b.typeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  " + " typeid not in (select cardid from [EcShopCustomer]) ";
            // Change-detection query, fixed at TOP 30 whatever userCount is. It keeps typeids that
            // already have an EcShopCustomer row whose username, usercode or pricetype differs
            // from the current btype values and CASE result. Because it uses "in" and the first
            // query uses "not in" on the same table, no typeid can appear in both results. For
            // example, a customer renamed in btype but still stored under its old name appears
            // here.
            string sqlCustomerN2 = @"
                select distinct top 30 b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                (SELECT SUM(ARTotal)  FROM  BranchBtype  WHERE  BtypeID = b.typeid) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  " + @"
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
            // Both statements run as one batch, so Tables[0] holds the new customers and Tables[1]
            // the changed ones. Swapping the order of the concatenation would swap which loop
            // handles which set.
            var ds = db.GetDataSet(sqlCustomerN1 + ";" + sqlCustomerN2 + ";");
            var dt = ds.Tables[0];
            //新增
            if (dt != null && dt.Rows.Count > 0)
            {
                // Every row is mapped the same way in both loops. UserType is the literal text
                // produced by the query, and UserCardType is always an empty string.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                    userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                    userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                    userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                    // The balance is negated: an ARTotal sum of 150 gives UserMoney -150. When SUM
                    // is NULL, the cell is DBNull, whose ToString is an empty string, so the
                    // result then depends on ConvertHelper.ToDecimal.
                    userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Duplicates are skipped only as far as UserInfo's equality treats the new
                    // instance as equal to one already in the list.
                    if (!UserInfos.Contains(userInfo))
                    {
                        UserInfos.Add(userInfo);
                    }
                }
            }
            //修改
            var dt2 = ds.Tables[1];
            // Changed customers are appended after the new ones with the same mapping, so callers
            // cannot tell the two groups apart from the entries alone.
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserID = dt2.Rows[i]["typeid"].ToString();
                    userInfo.UserCode = dt2.Rows[i]["UserCode"].ToString();
                    userInfo.UserName = dt2.Rows[i]["UserName"].ToString();
                    userInfo.UserType = dt2.Rows[i]["UserType"].ToString();
                    userInfo.UserMoney = -ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                    userInfo.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                    userInfo.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                    userInfo.PriceType = dt2.Rows[i]["pricetype"].ToString();
                    if (!UserInfos.Contains(userInfo))
                    {
                        UserInfos.Add(userInfo);
                    }
                }
            }
            return UserInfos;
        }

        #endregion

        #region  供货商信息

        /// <summary>
        /// Supplier version of Sync_Customers. Both queries are fixed at TOP 30, and it filters on
        /// usertype=1 and distribute type=1 and uses APTotal. Any exception is caught, logged and
        /// turned into a null return, so callers must handle null as well as an empty list.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> UserInfos = new List<UserInfo>();
                // Unlike the customer query, the balance here comes from a LEFT JOIN on
                // BranchBtype totals grouped per supplier, so each supplier appears once with
                // its summed APTotal.
                string sqlSupplyN1 = @"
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
                    LEFT JOIN (select btypeid, sum(APTotal) as APTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1
                     where b.deleted=0 and b.soncount=0 and b.usertype=1   
                     and " + " typeid not in (select cardid from [EcShopSupply])";


                // Changed suppliers are typeids already in EcShopSupply whose stored name, code or
                // mapped price type differs from the current values. The "in" test here and the
                // "not in" test in the first query make the two results disjoint.
                string sqlSupplyN2 = @"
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
                    LEFT JOIN (select btypeid, sum(APTotal) as APTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1
                     where b.deleted=0 and b.soncount=0 and b.usertype=1   
                     and " + @"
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
                // Following the batch order, Tables[0] holds the new suppliers and Tables[1] the
                // changed ones.
                var ds = db.GetDataSet(sqlSupplyN1 + ";" + sqlSupplyN2 + ";");
                var dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo userInfo = new UserInfo();
                        userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                        userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                        userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                        userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                        // isnull in the query turns a supplier with no BranchBtype rows into 0,
                        // and negation turns an APTotal sum of 200 into UserMoney -200.
                        userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!UserInfos.Contains(userInfo))
                        {
                            UserInfos.Add(userInfo);
                        }
                    }
                }
                var dtUpdate = ds.Tables[1];
                if (dtUpdate != null && dtUpdate.Rows.Count > 0)
                {
                    for (int i = 0; i < dtUpdate.Rows.Count; i++)
                    {
                        UserInfo userInfo = new UserInfo();
                        userInfo.UserID = dtUpdate.Rows[i]["typeid"].ToString();
                        userInfo.UserCode = dtUpdate.Rows[i]["UserCode"].ToString();
                        userInfo.UserName = dtUpdate.Rows[i]["UserName"].ToString();
                        userInfo.UserType = dtUpdate.Rows[i]["UserType"].ToString();
                        userInfo.UserMoney = -ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserMoney"].ToString());
                        userInfo.UserCardType = dtUpdate.Rows[i]["UserCardType"].ToString();
                        userInfo.UserCreade = ConvertHelper.ToDecimal(dtUpdate.Rows[i]["UserCreade"].ToString());
                        userInfo.PriceType = dtUpdate.Rows[i]["pricetype"].ToString();
                        if (!UserInfos.Contains(userInfo))
                        {
                            UserInfos.Add(userInfo);
                        }
                    }
                }

                return UserInfos;
            }
            catch (System.Exception ex)
            {
                // The exception does not propagate: only its message is written to the error log,
                // under the caption text, before null is returned.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        #endregion

        #region 删除信息(6.1.0.0起)

        /// <summary>
        /// 获取所有同步删除的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> EmployeeInfos = new List<EmployeeInfo>();
            // Returns at most 50 EcShopEmployee rows per call. A row qualifies when its CardID has
            // no employee row at all, or when the matching employee row has deleted=1. UserMoney
            // and UserCreade are selected but not read below.
            string sqlEmployee = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            System.Data.DataTable dt = db.GetDataTable(sqlEmployee);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo employeeInfo = new EmployeeInfo();
                employeeInfo.EtypeID = dt.Rows[i]["CardID"].ToString();
                employeeInfo.EFullName = dt.Rows[i]["UserName"].ToString();
                employeeInfo.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Only the id, name and code come from the row. ParID and Soncount are blanked,
                // and Status is "5", the same value the customer and supplier delete lists use.
                employeeInfo.ParID = "";
                employeeInfo.Soncount = "";
                employeeInfo.Status = "5";
                if (!EmployeeInfos.Contains(employeeInfo))
                {
                    EmployeeInfos.Add(employeeInfo);
                }
            }
            return EmployeeInfos;
        }

        /// <summary>
        /// Returns at most 50 EcShopCustomer rows per call whose CardID is missing from btype or
        /// points to a btype row with deleted=1. The btype check does not look at usertype.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> UserInfos = new List<UserInfo>();
            string sqlCustomerN1 = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";
            System.Data.DataTable dt = db.GetDataTable(sqlCustomerN1);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["CardID"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only UserID, UserName, UserCode and Status are filled; every other UserInfo
                // field keeps its default.
                userInfo.Status = "5";
                if (!UserInfos.Contains(userInfo))
                {
                    UserInfos.Add(userInfo);
                }
            }
            return UserInfos;
        }

        /// <summary>
        /// Supplier version of the customer delete list: at most 50 EcShopSupply rows whose CardID
        /// is missing from btype or marked deleted there.
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> UserInfos = new List<UserInfo>();
            string sqlSuppy = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            System.Data.DataTable dt = db.GetDataTable(sqlSuppy);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["CardID"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userInfo.Status = "5";
                if (!UserInfos.Contains(userInfo))
                {
                    UserInfos.Add(userInfo);
                }
            }
            return UserInfos;
        }

        #endregion

        #region 信息管理

        /// <summary>
        /// The four paging entry points differ only in the filter text. "Synchronized" means the
        /// typeid has a row in the EcShop table, "unsynchronized" means it has none. The filter is
        /// passed unchanged to the helper and refers to the alias b used in its FROM text.
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// db must be non-null here, because unlike the sync methods there is no fallback to the
        /// software database. The page size, FROM and column text, equality conditions, LIKE
        /// conditions on code and name, the caller's filter and the sort order are all set on this
        /// db instance before GetResultToTable returns the requested page and fills rowCount and
        /// pageCount.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");

            StringHelper columnName = new StringHelper();
            // A correlated subquery with a double isnull gives 0 for a supplier with no
            // BranchBtype rows, or with only NULL APTotal values. Mapping negates it, as in
            // Sync_Supplys.
            columnName.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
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
            db.AddSelect(fromSql.ToString(), " b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = columnName.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Suppliers are paged in descending typeid order. The customer helper sets no
            // SortColumnNames.
            db.SortColumnNames = "b.typeId desc";
            System.Data.DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> UserInfos = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!UserInfos.Contains(userInfo))
                {
                    UserInfos.Add(userInfo);
                }
            }
            return UserInfos;
        }

        /// <summary>
        /// Same as the supplier helper, but for usertype=2, distribute type=2 and ARTotal. It also
        /// sets IsWriteLog to false on db. Like the supplier helper, it needs a non-null db.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.IsWriteLog = false;
            StringHelper fromSql = new StringHelper();
            fromSql.Append("  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");

            StringHelper columnName = new StringHelper();
            columnName.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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
            db.AddSelect(fromSql.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = columnName.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            // filterSQL is raw SQL text from the public wrappers above and depends on the alias b
            // declared in fromSql.
            db.AddFilter(filterSQL);
            System.Data.DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> UserInfos = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                // For example, ARTotal rows of 100 and 50 sum to 150 in SQL and give UserMoney
                // -150.
                userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!UserInfos.Contains(userInfo))
                {
                    UserInfos.Add(userInfo);
                }
            }
            return UserInfos;
        }

        #endregion
    }
}
