/*
 * Reads customer and supplier records from the software's btype table, maps each row into
 * UserInfo, and finds employees, customers and suppliers that the EcShop mirror tables still hold
 * but the software has removed. Sync_Customers and Sync_Supplys send two SELECTs in one batch. The
 * first returns rows not yet in the mirror table, and the second returns mirrored rows whose name,
 * code or price level have since changed. The paging methods each build a filter string and pass
 * it to one of two private helpers, which configure the IDataBase query builder and read a single
 * page of 20 rows. Customers are btype rows with usertype 2 joined to BtypeDistribute type 2;
 * suppliers use usertype 1 and type 1. Balances are negated when mapped.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
#endregion

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_53
{
    /// <summary>
    /// FZ_S_II_Top_53版本软件配置相关
    /// </summary>
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 返回软件里客户信息(要赊销和现付的)
        /// </summary>
        /// <returns>客户列表</returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // When the caller passes no connection, the software database from DatabaseContext is
            // used instead.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<UserInfo> userInfoList = new List<UserInfo>();
            // Caps the first batch at 30 rows, so 100 becomes 30 while 10 stays 10. A value of 0
            // is not raised and yields TOP 0, which leaves the first result set empty.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // Matches btype rows whose typeid has no cardid in EcShopCustomer, i.e. customers that
            // were never mirrored.
            string filtertypeid = " typeid not in (select cardid from [EcShopCustomer]) ";
            // Matches mirrored customers whose stored username, usercode or pricetype no longer
            // equals the software's values. It refers to the outer aliases b and d, so it only
            // works when appended to a query that defines them. Its CASE must stay identical to
            // the one in the select list, or rows would be reported as changed when they are not.
            string filterWhere = @"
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

            // The CASE maps PriceTypeid YSSJ1 through YSSJ6 to '2' through '7' and LSSJ1 to '0',
            // so YSSJ3 gives '4'. Any other value gives '-1', including NULL when the LEFT JOIN
            // finds no BtypeDistribute row. The balance sums ARTotal over all BranchBtype rows of
            // the customer, and isnull turns "no branch rows" into 0. Only leaf rows (soncount=0)
            // that are not deleted and have usertype 2 qualify.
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
                LEFT JOIN (select btypeid,sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  " + filtertypeid + @"";
            // Uses the same projection and joins as sql but a fixed TOP 30 and filterWhere, so it
            // returns mirrored customers whose data changed.
            string sql1 = @"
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
                LEFT JOIN (select btypeid,sum(isnull(ARTotal,0)) as ARTotal from BranchBtype group by btypeid) bb ON b.typeid=bb.btypeid
                LEFT JOIN BtypeDistribute d
                ON b.typeid=d.BtypeId and d.type=2
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and  " + filterWhere + @"";
            // Both statements run in one round trip, separated by ';'. The concatenation order
            // fixes the meaning of the table indexes: Tables[0] holds new customers and Tables[1]
            // holds changed ones.
            DataSet ds = db.GetDataSet(sql+";"+sql1+";");

            DataTable dt = ds.Tables[0];

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                    userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                    userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                    userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                    // The receivable total is stored negated, so an ARTotal of 150.00 becomes a
                    // UserMoney of -150.00. The value passes through its string form into
                    // ConvertHelper.ToDecimal.
                    userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Contains compares by UserInfo's Equals, so duplicates are skipped only as
                    // far as that equality treats two freshly built objects as the same.
                    if (!userInfoList.Contains(userInfo))
                    {
                        userInfoList.Add(userInfo);
                    }
                }
            }
            // filtertypeid uses "not in" and filterWhere uses "in" against the same mirror table,
            // so a typeid can appear in at most one of the two tables. Changed customers are
            // appended after the new ones.
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    UserInfo userInfo = new UserInfo();
                    userInfo.UserID = dt1.Rows[i]["typeid"].ToString();
                    userInfo.UserCode = dt1.Rows[i]["UserCode"].ToString();
                    userInfo.UserName = dt1.Rows[i]["UserName"].ToString();
                    userInfo.UserType = dt1.Rows[i]["UserType"].ToString();
                    userInfo.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                    userInfo.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                    userInfo.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                    userInfo.PriceType = dt1.Rows[i]["pricetype"].ToString();
                    if (!userInfoList.Contains(userInfo))
                    {
                        userInfoList.Add(userInfo);
                    }
                }
            }
            // The list holds at most userCount (30 or less) plus 30 entries, and is empty when
            // neither query matches. Exceptions are not caught here and reach the caller.
            return userInfoList;
        }

        /// <summary>
        /// 返回软件里供应商信息
        /// </summary>
        /// <returns>供应商列表</returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> userInfoList = new List<UserInfo>();
                // These filters are the supplier counterparts of the customer filters and check
                // against EcShopSupply instead of EcShopCustomer.
                string filtertypeid = " typeid not in (select cardid from [EcShopSupply])";
                string filterWhere = @"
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
                // This text ends in "and " and is used twice, once followed by filtertypeid and
                // once by filterWhere, so both supplier batches are capped at 30. The balance sums
                // APTotal instead of ARTotal, and the rows are limited to usertype 1 with
                // BtypeDistribute type 1.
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
                // Tables[0] holds unmirrored suppliers and Tables[1] holds mirrored suppliers
                // whose name, code or price level changed.
                var ds = db.GetDataSet(sql + filtertypeid + ";" + sql + filterWhere+ ";");
                
                DataTable dt = ds.Tables[0];
 
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo userInfo = new UserInfo();
                        userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                        userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                        userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                        userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                        // The payable total is negated, so an APTotal of 80 becomes a UserMoney of
                        // -80.
                        userInfo.UserMoney =- ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                        if (!userInfoList.Contains(userInfo))
                        {
                            userInfoList.Add(userInfo);
                        }
                    }
                }
                DataTable dt1 = ds.Tables[1];
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo userInfo = new UserInfo();
                        userInfo.UserID = dt1.Rows[i]["typeid"].ToString();
                        userInfo.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        userInfo.UserName = dt1.Rows[i]["UserName"].ToString();
                        userInfo.UserType = dt1.Rows[i]["UserType"].ToString();
                        userInfo.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        userInfo.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        userInfo.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        userInfo.PriceType = dt1.Rows[i]["pricetype"].ToString();
                        if (!userInfoList.Contains(userInfo))
                        {
                            userInfoList.Add(userInfo);
                        }
                    }
                }
                return userInfoList;
            }
            catch (Exception ex)
            {
                // Any failure, including one in the query, is logged with its message and the
                // method returns null instead of an empty list. Callers must therefore tell a
                // failure apart from "nothing to sync".
                ILog logHelper = LogHelper.GetLogger();
                logHelper.Caption = "返回软件里所有供货商信息";
                logHelper.Content.AppendNewLine(ex.Message);
                logHelper.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// 获取销售已删除没有同步的员工
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> employeeInfoList = new List<EmployeeInfo>();
            // Returns up to 50 mirrored employees whose CardID is either missing from employee or
            // belongs to an employee row flagged deleted=1.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n"
                + " OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo employeeInfo = new EmployeeInfo();
                employeeInfo.EtypeID = dt.Rows[i]["CardID"].ToString();
                employeeInfo.EFullName = dt.Rows[i]["UserName"].ToString();
                employeeInfo.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Each entry gets an empty ParID and Soncount and Status "5", the same status the
                // customer and supplier deletion queries set.
                employeeInfo.ParID = "";
                employeeInfo.Soncount = "";
                employeeInfo.Status = "5";
                if (!employeeInfoList.Contains(employeeInfo))
                {
                    employeeInfoList.Add(employeeInfo);
                }
            }
            return employeeInfoList;
        }

        /// <summary>
        /// 查询软件中已删除的客户
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> userInfoList = new List<UserInfo>();
            // Returns up to 50 mirrored customers whose CardID is missing from btype or points to
            // a deleted btype row. usertype is not checked here, so any non-deleted btype row with
            // that typeid counts as still present.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n"
             + " OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["CardID"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Only the ID, name, code and the status "5" are filled; the other UserInfo fields
                // keep their defaults.
                userInfo.Status = "5";
                if (!userInfoList.Contains(userInfo))
                {
                    userInfoList.Add(userInfo);
                }
            }
            return userInfoList;
        }

        /// <summary>
        /// 查询软件中已删除的供应商
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> userInfoList = new List<UserInfo>();
            // Applies the same deletion test as the customer query, but against EcShopSupply; it
            // also returns at most 50 rows.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n"
             + " OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";

            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["CardID"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                // The status "5" matches the value used in the customer and employee deletion
                // lists.
                userInfo.Status = "5";
                if (!userInfoList.Contains(userInfo))
                {
                    userInfoList.Add(userInfo);
                }
            }
            return userInfoList;
        }
        /// <summary>
        /// 查询软件中已同步的单位往来
        /// </summary>
        /// <param name="no">编码</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">页码</param>
        /// <param name="rowCount">总条数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>单位往来列表</returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The filter is passed to AddFilter as raw SQL, and the alias b refers to btype in the
            // helper's FROM clause.
            string filtersql = "b.typeid in (select cardid from EcShopCustomer)";

            return GetSoftSynchronizCustomers(db, no, name, filtersql, current_page, out rowCount, out  pageCount);
        }

        /// <summary>
        /// 查询软件中没有同步的单位往来
        /// </summary>
        /// <param name="no">编码</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">页码</param>
        /// <param name="rowCount">总条数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>单位往来列表</returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // This is the complement of the synced filter, so together the two filters split every
            // qualifying customer between the two lists.
            string filtersql = " b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filtersql, current_page, out rowCount, out  pageCount);
        }

        /// <summary>
        /// 查询软件中已同步的供应商
        /// </summary>
        /// <param name="no">编码</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">页码</param>
        /// <param name="rowCount">总条数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>供应商列表</returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The distinct inside the IN list does not change which rows match.
            string filtersql = " b.typeid in (select distinct cardid from [EcShopSupply])";

            return GetSoftSynchronizWareSupplys(db, no, name, filtersql, current_page, out rowCount, out  pageCount);
        }

        /// <summary>
        /// 查询软件中没有同步的供应商
        /// </summary>
        /// <param name="no">编码</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">页码</param>
        /// <param name="rowCount">总条数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>供应商列表</returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // This is the complement of the synced supplier filter above.
            string filtersql = " b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filtersql, current_page, out rowCount, out  pageCount);
        }

        /// <summary>
        /// Builds and runs a paged supplier query on the given db. It has no null fallback, unlike
        /// the sync methods, so a null db fails at the first property access. Because the select,
        /// where, filter and sort are set on the db object itself, that object carries this query's
        /// state.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");
            StringHelper selectSql = new StringHelper();
            // UserMoney comes from a correlated subquery instead of a join. The outer isnull
            // returns 0 when a supplier has no BranchBtype rows.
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
            // The FROM text and b.typeid go to AddSelect. The fixed conditions, the search terms
            // and the caller's filter are then added to that same builder before the page is read.
            db.AddSelect(fromSql.ToString(), " b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = selectSql.ToString();
            // The code and name search text are handed to AddWhereByTextBox, whose matching rule
            // is defined by IDataBase.
            db.AddWhereByTextBox("b.usercode", no);
            db.AddWhereByTextBox("b.fullname", name);
            db.AddFilter(filterSQL);
            // The sort is descending by typeId; the customer helper sets no sort, so its order is
            // left to the query builder.
            db.SortColumnNames = "b.typeId desc";
            // Reads the requested page and fills rowCount and pageCount with the totals of the
            // whole filtered query.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> userInfoList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                // As in Sync_Supplys, the payable total is negated, so 80 becomes -80.
                userInfo.UserMoney =- ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userInfoList.Contains(userInfo))
                {
                    userInfoList.Add(userInfo);
                }
            }
            return userInfoList;

        }

        /// <summary>
        /// Mirrors the supplier helper but uses usertype 2, BtypeDistribute type 2 and ARTotal. It
        /// also switches off the db's query logging through IsWriteLog and does not set a sort
        /// order.
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            db.IsWriteLog = false;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(@"  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");
            StringHelper selectSql = new StringHelper();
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
            db.AddSelect(fromSql.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = selectSql.ToString();
            db.AddWhereByTextBox("b.usercode", no);
            db.AddWhereByTextBox("b.fullname", name);
            db.AddFilter(filterSQL);

            // Only the page selected by current_page is fetched; the out parameters report the
            // totals across all pages.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<UserInfo> userInfoList = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo userInfo = new UserInfo();
                userInfo.UserID = dt.Rows[i]["typeid"].ToString();
                userInfo.UserCode = dt.Rows[i]["UserCode"].ToString();
                userInfo.UserName = dt.Rows[i]["UserName"].ToString();
                userInfo.UserType = dt.Rows[i]["UserType"].ToString();
                // The receivable total is negated in the same way as in Sync_Customers, so a
                // customer who owes 150 shows -150.
                userInfo.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                userInfo.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                userInfo.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                userInfo.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userInfoList.Contains(userInfo))
                {
                    userInfoList.Add(userInfo);
                }
            }
            return userInfoList;

        }
    }
}
