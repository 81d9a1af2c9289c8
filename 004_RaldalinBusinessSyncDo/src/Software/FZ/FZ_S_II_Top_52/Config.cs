/*
 * Reads customers (btype usertype 2), suppliers (usertype 1) and employees from the software
 * database and compares them with the EcShopCustomer, EcShopSupply and EcShopEmployee mirror
 * tables, which are keyed by cardid. The Sync_ methods run two SELECTs in one batch. The first
 * returns rows missing from the mirror, and the second returns mirrored rows whose name, code or
 * mapped price type has changed. The delete methods return mirror rows whose source row is gone or
 * flagged deleted, with Status "5". The paged list methods pass a synced or unsynced filter to two
 * private helpers, which load query state onto the supplied IDataBase and then call
 * GetResultToTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_52 {
    /// <summary>
    /// The PriceTypeid-to-digit CASE is repeated in several query strings below, including the
    /// sql_m comparisons. A change to that mapping has to be made in each of them, or the compared
    /// value and the selected value will disagree.
    /// </summary>
    public class Config : Base.BaseConfig {
        /// <summary>
        ///  客户顶置优化项
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount) {
            // A null db falls back to the software database from DatabaseContext.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> userArray = new List<UserInfo>();
            // Caps the new-customer query at 30 rows, so 50 becomes 30 and 10 stays 10. Zero or
            // negative values are not adjusted and go straight into TOP.
            if (userCount > 30) {
                userCount = 30;
            }

            // Predicate for customers that have no row in EcShopCustomer yet. It is appended after
            // the trailing "and" of a base query.
            string sql_u = " typeid not in (select cardid from [EcShopCustomer]) ";
            // Predicate for mirrored customers whose stored name, code or price type no longer
            // matches btype. It refers to the outer aliases b and d, so it only works appended to
            // a query that defines them. The c.cardid=typeid condition ties each mirror row to the
            // current btype row.
            string sql_m = @"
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

            // Base customer query, ending in "and" so a predicate must follow. It selects only
            // undeleted leaf rows (soncount 0) of usertype 2. UserMoney is ARTotal summed over all
            // BranchBtype rows of the customer, or 0 when there are none. The CASE turns
            // PriceTypeid into a digit string: 'YSSJ3' gives '4', while a missing BtypeDistribute
            // row or an unlisted code gives '-1'.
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

            // Same query as sql but with a fixed TOP 30. It is used for changed customers, so
            // userCount does not limit that part.
            string ssize = @"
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
            
            // Both statements run in one batch. Tables[0] holds the new customers and Tables[1]
            // the changed ones, in the order they are concatenated here.
            DataSet dt = db.GetDataSet(sql+sql_u+";"+ssize + sql_m+";");
            //进销存
            DataTable dt_insertUser = dt.Tables[0];
            // An empty or missing first result skips straight to the changed rows.
            if (dt_insertUser != null && dt_insertUser.Rows.Count > 0) {
                for (int i = 0; i < dt_insertUser.Rows.Count; i++) {
                    UserInfo u = new UserInfo();
                    u.UserID = dt_insertUser.Rows[i]["typeid"].ToString();
                    u.UserCode = dt_insertUser.Rows[i]["UserCode"].ToString();
                    u.UserName = dt_insertUser.Rows[i]["UserName"].ToString();
                    u.UserType = dt_insertUser.Rows[i]["UserType"].ToString();
                    // The balance is stored negated, so an ARTotal of 150 becomes -150 and 0 stays
                    // 0.
                    u.UserMoney = -ConvertHelper.ToDecimal(dt_insertUser.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dt_insertUser.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(dt_insertUser.Rows[i]["UserCreade"].ToString());
                    u.PriceType = dt_insertUser.Rows[i]["pricetype"].ToString();
                    // Contains only removes duplicates if UserInfo defines equality; BranchBtype
                    // is summed per customer and one BtypeDistribute type is joined.
                    if (!userArray.Contains(u)) {
                        userArray.Add(u);
                    }

                }
            }

            //进销存
            DataTable dt_m = dt.Tables[1];
            // Changed customers are appended after the new ones with the same field mapping. sql_u
            // and sql_m are mutually exclusive on typeid, so a customer can appear in at most one
            // of the two tables.
            if (dt_m != null && dt_m.Rows.Count > 0) {
                for (int i = 0; i < dt_m.Rows.Count; i++) {
                    UserInfo u = new UserInfo();
                    u.UserID = dt_m.Rows[i]["typeid"].ToString();
                    u.UserCode = dt_m.Rows[i]["UserCode"].ToString();
                    u.UserName = dt_m.Rows[i]["UserName"].ToString();
                    u.UserType = dt_m.Rows[i]["UserType"].ToString();
                    u.UserMoney = -ConvertHelper.ToDecimal(dt_m.Rows[i]["UserMoney"].ToString());
                    u.UserCardType = dt_m.Rows[i]["UserCardType"].ToString();
                    u.UserCreade = ConvertHelper.ToDecimal(dt_m.Rows[i]["UserCreade"].ToString());
                    u.PriceType = dt_m.Rows[i]["pricetype"].ToString();
                    if (!userArray.Contains(u)) {
                        userArray.Add(u);
                    }

                }
            }
            // The list holds at most 60 entries (the clamped count plus 30). It is empty, not
            // null, when nothing matched.
            return userArray;
        }

        /// <summary>
        /// 商品供应商顶置优化
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si) {
            // Supplier counterpart of Sync_Customers, with the same null-db fallback. Unlike
            // Sync_Customers, any exception here is logged and turned into a null return.
            if (db == null) db = DatabaseContext.GetSoftDB();
            try {
                List<UserInfo> userArray = new List<UserInfo>();

                string sql_u = " typeid not in (select cardid from [EcShopSupply])";
                string sql_m = @"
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
                // Base supplier query: usertype 1, BtypeDistribute type 1 and APTotal in place of
                // ARTotal, with a fixed TOP 30 and a trailing "and". It is reused for both
                // statements, so each part returns up to 30 rows.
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

                
                
                // Tables[0] receives suppliers missing from EcShopSupply, and Tables[1] receives
                // mirrored suppliers whose name, code or price type changed.
                DataSet dt = db.GetDataSet(sql + sql_u + ";" + sql + sql_m + ";");
                //进销存
                DataTable dt_insertUser = dt.Tables[0];
                if (dt_insertUser != null && dt_insertUser.Rows.Count > 0) {
                    for (int i = 0; i < dt_insertUser.Rows.Count; i++) {
                        UserInfo u = new UserInfo();
                        u.UserID = dt_insertUser.Rows[i]["typeid"].ToString();
                        u.UserCode = dt_insertUser.Rows[i]["UserCode"].ToString();
                        u.UserName = dt_insertUser.Rows[i]["UserName"].ToString();
                        u.UserType = dt_insertUser.Rows[i]["UserType"].ToString();
                        // APTotal is negated the same way, so 80 in BranchBtype is stored as -80.
                        u.UserMoney = -ConvertHelper.ToDecimal(dt_insertUser.Rows[i]["UserMoney"].ToString());
                        u.UserCardType = dt_insertUser.Rows[i]["UserCardType"].ToString();
                        u.UserCreade = ConvertHelper.ToDecimal(dt_insertUser.Rows[i]["UserCreade"].ToString());
                        u.PriceType = dt_insertUser.Rows[i]["pricetype"].ToString();
                        if (!userArray.Contains(u)) {
                            userArray.Add(u);
                        }

                    }
                }

                //进销存
                DataTable dt_m = dt.Tables[1];
                if (dt_m != null && dt_m.Rows.Count > 0) {
                    for (int i = 0; i < dt_m.Rows.Count; i++) {
                        UserInfo u = new UserInfo();
                        u.UserID = dt_m.Rows[i]["typeid"].ToString();
                        u.UserCode = dt_m.Rows[i]["UserCode"].ToString();
                        u.UserName = dt_m.Rows[i]["UserName"].ToString();
                        u.UserType = dt_m.Rows[i]["UserType"].ToString();
                        u.UserMoney = -ConvertHelper.ToDecimal(dt_m.Rows[i]["UserMoney"].ToString());
                        u.UserCardType = dt_m.Rows[i]["UserCardType"].ToString();
                        u.UserCreade = ConvertHelper.ToDecimal(dt_m.Rows[i]["UserCreade"].ToString());
                        u.PriceType = dt_m.Rows[i]["pricetype"].ToString();
                        if (!userArray.Contains(u)) {
                            userArray.Add(u);
                        }

                    }
                }

                return userArray;
            } catch (Exception ex) {
                // Logs only the exception message under a fixed caption. Callers get null instead
                // of a list and must check for it.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }

        }


        /// <summary>
        /// 获取已经被删除的员工
        /// </summary>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db) {
            // Employee rows come from EcShopEmployee rather than the employee table, so only
            // employees already mirrored can be returned.
            if (db == null) db = DatabaseContext.GetSoftDB();
            
            List<EmployeeInfo> employeeArray = new List<EmployeeInfo>();

            // Picks up to 50 mirror rows whose CardID no longer exists in employee, or whose
            // employee row has deleted=1.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            

            DataTable dt = db.GetDataTable(sql);
            // The result table is iterated directly, so an empty table yields an empty list.
            for(int i=0;i<dt.Rows.Count;i++){
                EmployeeInfo e = new EmployeeInfo();
                e.EtypeID = dt.Rows[i]["CardID"].ToString();
                e.EFullName = dt.Rows[i]["UserName"].ToString();
                e.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Parent and child-count fields are left empty, and Status is "5" for each
                // returned employee.
                e.ParID = "";
                e.Soncount = "";
                e.Status = "5";
                if (!employeeArray.Contains(e)) {
                    employeeArray.Add(e);
                }
            }
            return employeeArray;
        }


        /// <summary>
        /// 获取已经被删除的客户
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db) {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> employeeArray = new List<UserInfo>();

            // Same rule for customers against btype. The subqueries do not filter on usertype, so
            // any btype row with that typeid counts as present.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";



            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++) {
                UserInfo e = new UserInfo();
                e.UserID=dt.Rows[i]["CardID"].ToString();
                e.UserName = dt.Rows[i]["UserName"].ToString();
                e.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only ID, name, code and Status are set here. The money and price fields are not
                // filled for deleted records.
                e.Status = "5";
                if (!employeeArray.Contains(e)) {
                    employeeArray.Add(e);
                }
            }
            return employeeArray;
        }

        /// <summary>
        /// 获取已经被删除的供货商
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db) {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> employeeArray = new List<UserInfo>();

            // Supplier version of the same check against EcShopSupply, again matching btype on
            // typeid alone and returning up to 50 rows.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";



            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++) {
                UserInfo e = new UserInfo();
                e.UserID = dt.Rows[i]["CardID"].ToString();
                e.UserName = dt.Rows[i]["UserName"].ToString();
                e.UserCode = dt.Rows[i]["UserCode"].ToString();
                e.Status = "5";
                if (!employeeArray.Contains(e)) {
                    employeeArray.Add(e);
                }
            }
            return employeeArray;
        }

        /// <summary>
        /// 查询已经同步的经销商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db,string no,string name,int current_page, out int rowCount, out int pageCount) {
            // This filter selects customers already mirrored in EcShopCustomer and is passed to
            // the shared paged helper.
            string filterSQL = "b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// 查询未同步的经销商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db,string no,string name, int current_page, out int rowCount,out int pageCount) {
            // Inverse filter: customers with no EcShopCustomer row.
            string filterSQL = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL,current_page,out rowCount,out pageCount);
        }

        /// <summary>
        /// 查询已经同步的供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db,string no,string name, int current_page, out int rowCount,out int pageCount) {
            // Filter for suppliers already in EcShopSupply, handed to the paged supplier helper.
            string filterSQL = " b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 查询未同步的供应商信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db,string no,string name, int current_page, out int rowCount,out int pageCount) {
            // Inverse filter: suppliers with no EcShopSupply row.
            string filterSQL = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        

        /// <summary>
        /// Builds a paged supplier query by setting state on db and then calling GetResultToTable.
        /// There is no null fallback here, so db must be supplied. Pages hold 20 rows.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL,int current_page, out int rowCount, out int pageCount) {

            db.PageSize = 20;
            StringHelper sh=new StringHelper();
            // FROM clause that joins the supplier price assignment (BtypeDistribute type 1).
            sh.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");

            //Select
            StringHelper MSql = new StringHelper();
            // UserMoney uses a correlated subquery instead of a join. A supplier with no
            // BranchBtype rows gets 0 through the outer isnull.
            MSql.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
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

            db.AddSelect(sh.ToString()," b.typeid");
            
            //Where
            db.AddWhere("b.deleted", "0");
            // Fixed conditions restrict results to undeleted leaf suppliers of usertype 1.
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");

            db.ColumnNames =MSql.ToString();

            // Code and name search values are applied with Like. The synced or unsynced predicate
            // is added after them as a raw filter.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);

            // Sorts newest typeid first; the customer helper sets no sort order.
            db.SortColumnNames = "b.typeId desc";
            DataTable dt= db.GetResultToTable(current_page, out rowCount, out pageCount);


            List<UserInfo> userList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++) {
                UserInfo u = new UserInfo();
                u.UserID = dt.Rows[i]["typeid"].ToString();
                u.UserCode = dt.Rows[i]["UserCode"].ToString();
                u.UserName = dt.Rows[i]["UserName"].ToString();
                u.UserType = dt.Rows[i]["UserType"].ToString();
                // The balance is negated as in Sync_Supplys, so paged results and sync results use
                // the same sign.
                u.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                u.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                u.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                u.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userList.Contains(u)) {
                    userList.Add(u);
                }

            }
            return userList;
        }


        

        /// <summary>
        /// Customer counterpart of the supplier helper, using usertype 2 and ARTotal. It also turns
        /// off db logging before building the query.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount) {

            db.PageSize = 20;
            db.IsWriteLog = false;
            //Join
            StringHelper sh = new StringHelper();
            // FROM clause that joins the customer price assignment (BtypeDistribute type 2).
            sh.Append(@"  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");

            //Select
            StringHelper MSql = new StringHelper();
            MSql.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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

            db.AddSelect(sh.ToString(),"b.typeid");

            //Where
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = MSql.ToString();

            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Like);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // Runs the paged query for current_page with 20 rows per page and returns the counts
            // through rowCount and pageCount.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);


            List<UserInfo> userList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++) {
                UserInfo u = new UserInfo();
                u.UserID = dt.Rows[i]["typeid"].ToString();
                u.UserCode = dt.Rows[i]["UserCode"].ToString();
                u.UserName = dt.Rows[i]["UserName"].ToString();
                u.UserType = dt.Rows[i]["UserType"].ToString();
                // Same negated balance as in Sync_Customers.
                u.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                u.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                u.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                u.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userList.Contains(u)) {
                    userList.Add(u);
                }

            }
            return userList;
        }


    }
}
