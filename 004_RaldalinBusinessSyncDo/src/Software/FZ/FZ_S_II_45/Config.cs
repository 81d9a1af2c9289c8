/*
 * Reads customer, supplier and employee records from the software database and turns them into
 * UserInfo or EmployeeInfo lists for syncing with the EcShop tables. The Sync_ methods pick rows
 * that still need sending: rows absent from EcShopCustomer or EcShopSupply, or rows present there
 * whose price code no longer matches. The paged public methods differ only in a filter string.
 * They hand it to one customer helper or one supplier helper, which configures the IDataBase query
 * builder and reads one page of 20. The GetAllSoftWareDelete methods work the other way, listing
 * up to 50 EcShop rows whose source record is gone or flagged deleted.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_45
{
    public class Config : Raldalin.Business.SyncDo.Software.FZ.Base.BaseConfig
    {
        /// <summary>
        /// 返回软件里所有客户信息
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // Callers may pass null, and the method then falls back to
            // DatabaseContext.GetSoftDB(). The Sync_ and delete methods share this fallback, but
            // the two paged helpers further down do not.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            var userInfos = new List<UserInfo>();
            // This only caps from above: a request for 100 becomes 30, while 10 stays 10. The
            // value is an int, so only a number is spliced into the TOP clause.
            if (userCount > 30) { userCount = 30; }
            // New customers are btype rows whose typeid has no cardid in EcShopCustomer yet.
            string filterSQL = @" 
                typeid not in (select cardid from [EcShopCustomer])";
            // Price-changed customers are already in EcShopCustomer, but their stored pricetype
            // differs from what the CASE now yields. The subquery uses d and typeid from the outer
            // query, so it is evaluated per outer row. For example, a stored '2' with
            // d.PriceTypeid now 'YSSJ3' computes '4' and so matches.
            string filterPriceSQL = @"
                typeid in(select c.cardid from EcShopCustomer c
                    where (c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                    WHEN d.PriceTypeid='YSSJ2' THEN '3'
                    WHEN d.PriceTypeid='YSSJ3' THEN '4'
                    WHEN d.PriceTypeid='YSSJ4' THEN '5'
                    WHEN d.PriceTypeid='YSSJ5' THEN '6'
                    WHEN d.PriceTypeid='YSSJ6' THEN '7'
                    WHEN d.PriceTypeid='LSSJ1' THEN '0'
                    ELSE '-1'
                END) and c.cardid=typeid)
            ";
            // Customer rows are btype entries with deleted=0, soncount=0 and usertype 2,
            // left-joined to BtypeDistribute for the price code. The CASE turns that code into a
            // string: 'YSSJ1' gives '2' and 'LSSJ1' gives '0'. Any other code, or a missing
            // BtypeDistribute row, gives '-1'.
            string sql = @"
                select top " + userCount + @" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull(b.ARTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                ON b.typeid=d.BtypeId
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and " + filterSQL;
            // This is the same select with the price filter, but its TOP is a fixed 50 and ignores
            // userCount, so one call can return up to 30 plus 50 rows.
            string pricesql = @"
                select top 50 b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull(b.ARTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
                ON b.typeid=d.BtypeId
                 where b.deleted=0 and b.soncount=0 and b.usertype=2   
                 and " + filterPriceSQL;
            // Both statements run in one batch and their result sets come back in statement order,
            // so Tables[0] holds new customers and Tables[1] holds price-changed ones. Tables[1]
            // is indexed without a count check, so the batch must return two tables.
            DataSet dataSet = db.GetDataSet(sql + ";" + pricesql + ";");
            DataTable dt = dataSet.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt.Rows[i]["UserName"].ToString();
                    ui.UserType = dt.Rows[i]["UserType"].ToString();
                    // UserMoney is the negated ARTotal, with NULL read as 0: an ARTotal of 150
                    // becomes -150, and NULL becomes 0. UserCreade is not negated.
                    ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                    // Duplicates are skipped through UserInfo's own equality, because
                    // List.Contains uses Equals. A btype with several BtypeDistribute rows comes
                    // back once per join row.
                    if (!userInfos.Contains(ui))
                    {
                        userInfos.Add(ui);
                    }
                }
            }

            // The two filters are exclusive on typeid (NOT IN versus IN EcShopCustomer), so this
            // loop appends the price-changed customers after the new ones.
            DataTable dtprice = dataSet.Tables[1];
            if (dtprice != null && dtprice.Rows.Count > 0)
            {
                for (int i = 0; i < dtprice.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtprice.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtprice.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtprice.Rows[i]["UserName"].ToString();
                    ui.UserType = dtprice.Rows[i]["UserType"].ToString();
                    ui.UserMoney = -ConvertHelper.ToDecimal(dtprice.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dtprice.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtprice.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dtprice.Rows[i]["pricetype"].ToString();
                    if (!userInfos.Contains(ui))
                    {
                        userInfos.Add(ui);
                    }
                }
            }
            // The result is never null; it is empty when neither query returns rows.
            return userInfos;
        }

        /// <summary>
        /// 返回软件里所有供货商信息
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // Any failure in the query or the mapping is logged and turns into a null result
            // instead of an exception, so callers of this method must check for null.
            try
            {
                var userInfos = new List<UserInfo>();
                // Suppliers combine both conditions in one OR filter: never sent, or sent with a
                // price code that has since changed. This checks EcShopSupply, and the query is
                // capped at 50 rows.
                string filterSQL = @" (typeid not in (select cardid from [EcShopSupply]) or  typeid in(select c.cardid from EcShopSupply c
  where ( c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
 WHEN d.PriceTypeid='YSSJ2' THEN '3'
 WHEN d.PriceTypeid='YSSJ3' THEN '4'
 WHEN d.PriceTypeid='YSSJ4' THEN '5'
 WHEN d.PriceTypeid='YSSJ5' THEN '6'
 WHEN d.PriceTypeid='YSSJ6' THEN '7'
 WHEN d.PriceTypeid='LSSJ1' THEN '0'
ELSE '-1'
END) and c.cardid=typeid))";
                // Suppliers are btype rows with deleted=0, soncount=0 and usertype 1. Their
                // balance comes from APTotal instead of ARTotal, and the price-code CASE is the
                // same as for customers.
                string sql = @"select top 50 b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
isnull(b.APTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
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
ON b.typeid=d.BtypeId
 where b.deleted=0 and b.soncount=0 and b.usertype=1   
 and  " + filterSQL;
                // There is one query and one table here, and dt is used without a null check.
                DataTable dt = db.GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt.Rows[i]["UserName"].ToString();
                    ui.UserType = dt.Rows[i]["UserType"].ToString();
                    // The negation works as for customers: an APTotal of 80 becomes -80.
                    ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                    if (!userInfos.Contains(ui))
                    {
                        userInfos.Add(ui);
                    }
                }
                return userInfos;
            }
            catch (Exception ex)
            {
                // The log gets a fixed caption and only the exception message, written at Error
                // level; the stack trace is not recorded.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "返回软件里所有供货商信息";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// 返回已经同步的客户信息（可以进行分页查询）
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name,
            int current_page, out int rowCount, out int pageCount)
        {
            // Only the filter string differs between the paged public methods; the helper adds the
            // shared conditions. Here a customer counts as synchronized when its typeid appears as
            // a cardid in EcShopCustomer.
            string filterSQL = @"b.typeid in (select cardid from EcShopCustomer)";

            return this.GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 返回未同步的客户信息（可以进行分页查询）
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name,
            int current_page, out int rowCount, out int pageCount)
        {
            // This is the opposite filter: customers whose typeid has no EcShopCustomer row.
            string filterSQL = @" b.typeid not in (select cardid from [EcShopCustomer])";
            return this.GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 返回已经同步的供应商信息（可以进行分页查询）
        /// </summary>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name,
            int current_page, out int rowCount, out int pageCount)
        {
            // The supplier variants test against EcShopSupply; DISTINCT inside IN does not change
            // which rows match.
            string filterSQL = @" b.typeid in (select distinct cardid from [EcShopSupply])";
            return this.GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 返回未同步的供应商信息（可以进行分页查询）
        /// </summary>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name,
            int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = @" b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return this.GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }


        /// <summary>
        /// 按条件分页返回供应商信息
        /// </summary>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // This builds a paged query on the passed IDataBase. db is not null-checked here, so
            // callers must supply one. Pages hold 20 rows, and this overwrites any earlier
            // PageSize on that instance.
            db.PageSize = 20;
            StringHelper fromtable = new StringHelper();
            fromtable.Append(@" btype b LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId");
            StringHelper strselect = new StringHelper();
            strselect.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
                            isnull(b.APTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                            CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                             WHEN d.PriceTypeid='YSSJ2' THEN '3'
                             WHEN d.PriceTypeid='YSSJ3' THEN '4'
                             WHEN d.PriceTypeid='YSSJ4' THEN '5'
                             WHEN d.PriceTypeid='YSSJ5' THEN '6'
                             WHEN d.PriceTypeid='YSSJ6' THEN '7'
                             WHEN d.PriceTypeid='LSSJ1' THEN '0'
                            ELSE '-1'
                            END AS pricetype");
            // All builder settings are made before GetResultToTable, the call that fetches the
            // page.
            db.AddSelect(fromtable.ToString(), " b.typeid");
            // The fixed conditions match Sync_Supplys: deleted 0, soncount 0, usertype 1.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = strselect.ToString();
            // The code and name boxes are applied with QueryOperator.Equal, so a search must match
            // b.usercode or b.fullname exactly, not part of it.
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Equal);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            // Supplier pages are ordered by typeid descending; the customer helper sets no sort
            // column.
            db.SortColumnNames = "b.typeId desc";
            // rowCount and pageCount come back from this same call through the out parameters, for
            // the caller's pager.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var userInfos = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userInfos.Contains(ui))
                {
                    userInfos.Add(ui);
                }
            }
            return userInfos;
        }

        /// <summary>
        /// 按条件分页返回客户信息
        /// </summary>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL,
             int current_page, out int rowCount, out int pageCount)
        {
            // This mirrors the supplier helper, using usertype 2, ARTotal and the customer label,
            // and it sets no SortColumnNames.
            db.PageSize = 20;
            StringHelper fromtable = new StringHelper();
            fromtable.Append(@"  btype b LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId");
            StringHelper strselect = new StringHelper();
            strselect.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
                isnull(b.ARTotal,0) as UserMoney,'' as UserCardType,b.CreditMoney as UserCreade, 
                CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'
                 WHEN d.PriceTypeid='YSSJ2' THEN '3'
                 WHEN d.PriceTypeid='YSSJ3' THEN '4'
                 WHEN d.PriceTypeid='YSSJ4' THEN '5'
                 WHEN d.PriceTypeid='YSSJ5' THEN '6'
                 WHEN d.PriceTypeid='YSSJ6' THEN '7'
                 WHEN d.PriceTypeid='LSSJ1' THEN '0'
                ELSE '-1'
                END AS pricetype");
            db.AddSelect(fromtable.ToString(), "b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = strselect.ToString();
            db.AddWhereByTextBox("b.usercode", no, QueryOperator.Equal);
            db.AddWhereByTextBox("b.fullname", name, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            var userInfos = new List<UserInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["typeid"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserType = dt.Rows[i]["UserType"].ToString();
                ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                if (!userInfos.Contains(ui))
                {
                    userInfos.Add(ui);
                }
            }
            return userInfos;
        }


        /// <summary>
        /// 在外网, 软件里删除的
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // This lists EcShop employee records that must be removed because their source
            // employee no longer exists.
            List<EmployeeInfo> results = new List<EmployeeInfo>();
            // The query picks up to 50 EcShopEmployee rows whose CardID either no longer exists as
            // an employee typeid or belongs to an employee with deleted=1.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo ei = new EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["CardID"].ToString();
                ei.EFullName = dt.Rows[i]["UserName"].ToString();
                ei.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // Only the id, name and code are known here, so ParID and Soncount are left empty
                // and every entry gets Status "5". UserMoney and UserCreade are selected but not
                // read.
                ei.ParID = "";
                ei.Soncount = "";
                ei.Status = "5";
                if (!results.Contains(ei))
                {
                    results.Add(ei);
                }
            }
            return results;
        }
        /// <summary>
        ///  返回外网删除的会员
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<UserInfo> results = new List<UserInfo>();
            // The same rule applies to customers, checked against btype: an EcShopCustomer row
            // qualifies when its CardID is missing from btype or marked deleted=1. The btype check
            // has no usertype condition.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ei = new UserInfo();
                ei.UserID = dt.Rows[i]["CardID"].ToString();
                ei.UserName = dt.Rows[i]["UserName"].ToString();
                ei.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Each entry carries only the id, name, code and Status "5".
                ei.Status = "5";
                if (!results.Contains(ei))
                {
                    results.Add(ei);
                }
            }
            return results;
        }
        /// <summary>
        /// 返回外网需要删除的供货商
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<UserInfo> results = new List<UserInfo>();
            // This is the supplier version of the same query, checking EcShopSupply against btype,
            // again capped at 50 rows per call.
            string sql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ei = new UserInfo();
                ei.UserID = dt.Rows[i]["CardID"].ToString();
                ei.UserName = dt.Rows[i]["UserName"].ToString();
                ei.UserCode = dt.Rows[i]["UserCode"].ToString();
                ei.Status = "5";
                if (!results.Contains(ei))
                {
                    results.Add(ei);
                }
            }
            return results;
        }
    }
}
