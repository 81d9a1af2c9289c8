/*
 * Reads customers, suppliers and employees from the software's btype and employee tables and turns
 * them into UserInfo and EmployeeInfo lists for syncing with the EcShopCustomer, EcShopSupply and
 * EcShopEmployee tables. In btype, customers are usertype 2 and suppliers usertype 1, and the sync
 * and paged reads take only rows that are not deleted and have soncount 0. Each sync method runs
 * two statements in one batch and merges the results in that order: rows with no EcShop entry yet,
 * then synced rows whose name, code or price type has changed. The delete methods work the other
 * way round: they list EcShop rows whose source record is gone or flagged deleted, each with
 * Status "5". The paged helpers store select, where, filter and sort settings on the db object and
 * then fetch one page of 20.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_jia_Top51
{
    /// <summary>
    /// Every price-type CASE in this class maps PriceTypeid YSSJ1 to YSSJ6 onto '2' to '7' and
    /// LSSJ1 onto '0'. Any other value becomes '-1', and so does a row with no matching
    /// BtypeDistribute row, because the left join then gives NULL.
    /// </summary>
    public class Config : Base.BaseConfig
    {

        /// <summary>
        /// 返回客户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si">ShopInfo</param>
        /// <param name="userCount">获取数据总量</param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // A null db falls back to the software database from DatabaseContext. The paged
            // helpers at the end have no such fallback.
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> uis = new List<UserInfo>();


            // This caps only the count of new customers, because the changed-customer query has
            // its own fixed TOP 30. For example, userCount 100 becomes 30, so at most 30 + 30 rows
            // come back; userCount 10 stays 10, giving at most 10 + 30. A userCount of 0 gives TOP
            // 0, so only changed customers are returned.
            if (userCount > 30)
            {
                userCount = 30;
            }

            // The first query ends in "and", and this text completes its WHERE clause. It keeps
            // customers whose typeid has no EcShopCustomer cardid yet.
            string filters = " typeid not in (select cardid from [EcShopCustomer]) ";
            // This is a correlated condition for the second query: b and d belong to the outer
            // query's row. A customer is picked when its EcShopCustomer row differs in username,
            // usercode or mapped price type. The CASE here must match the one in the select list,
            // or rows whose stored price type agrees would still be flagged. A NULL on either side
            // makes that != not true, so a NULL alone does not pick the row.
            string filters2 = @"
                     typeid in(select c.cardid from EcShopCustomer c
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

            // Selects new customers, limited by the capped userCount. The balance is ARTotal
            // summed per btypeid in a derived table, and isnull makes it 0 when there is no
            // BranchBtype row. Only BtypeDistribute rows of type 2 are joined for the price type.
            string sql2 = @"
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

            // This select is the same as sql2 except that its TOP is a fixed 30 instead of
            // userCount. Changed customers are therefore fetched whatever the cap on new ones.
            string sql3 = @"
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
            // Both statements run in one batch, so Tables[0] holds new customers and Tables[1]
            // holds changed ones; swapping the order would swap what the two loops below read.
            // There is no try/catch here, unlike Sync_Supplys, so a database error reaches the
            // caller.
            DataSet ds = db.GetDataSet(sql2 + filters + ";" + sql3 + filters2 + ";");


            DataTable dtcustomers = ds.Tables[0];

            if (dtcustomers != null && dtcustomers.Rows.Count > 0)
            {
                for (int i = 0; i < dtcustomers.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtcustomers.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtcustomers.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtcustomers.Rows[i]["UserName"].ToString();
                    ui.UserType = dtcustomers.Rows[i]["UserType"].ToString();
                    // The summed ARTotal is negated. An ARTotal of 150.00 gives UserMoney -150.00,
                    // and a customer with no branch rows reads 0 from the query.
                    ui.UserMoney = -ConvertHelper.ToDecimal(dtcustomers.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dtcustomers.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtcustomers.Rows[i]["UserCreade"].ToString());
                    // Holds the code mapped by the CASE; for example, PriceTypeid YSSJ3 arrives
                    // here as "4".
                    ui.PriceType = dtcustomers.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                    // Contains compares entries with UserInfo's own equality. BranchBtype is
                    // summed per customer and one BtypeDistribute type is joined, so each typeid
                    // comes back once.
                    if (!uis.Contains(ui))
                    {
                        uis.Add(ui);
                    }
                }

            }
            // Changed customers are appended after the new ones. A typeid cannot be in both
            // tables, because one filter is NOT IN EcShopCustomer and the other is IN.
            DataTable dtmodify = ds.Tables[1];

            if (dtmodify != null && dtmodify.Rows.Count > 0)
            {
                for (int i = 0; i < dtmodify.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtmodify.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtmodify.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtmodify.Rows[i]["UserName"].ToString();
                    ui.UserType = dtmodify.Rows[i]["UserType"].ToString();
                    // The balance is negated here too, so it has the opposite sign of the ARTotal
                    // sum.
                    ui.UserMoney = -ConvertHelper.ToDecimal(dtmodify.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dtmodify.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtmodify.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dtmodify.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                    if (!uis.Contains(ui))
                    {
                        uis.Add(ui);
                    }
                }

            }

            // The list can be empty but is never null, and it lists new customers first, then
            // changed ones.
            return uis;
        }

        /// <summary>
        /// 返回供货商信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si">ShopInfo</param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Supplys(IDataBase db, ShopInfo si)
        {
            // Follows the same steps as Sync_Customers, with three changes for suppliers: usertype
            // 1, BtypeDistribute type 1, and APTotal in place of ARTotal.
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Any failure, whether in the query or in reading a column, is logged and becomes a
            // null return rather than an exception. Callers must therefore check for null.
            try
            {
                List<UserInfo> uis = new List<UserInfo>();
                // Completes the WHERE clause for suppliers that have no EcShopSupply entry yet.
                string filters = " typeid not in (select cardid from [EcShopSupply])";
                // Picks suppliers already in EcShopSupply whose name, code or mapped price type
                // has changed. As in the customer version, b and d come from the outer query's
                // row.
                string filters2 = @"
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
                // The same select serves both statements, and each is capped at TOP 30. A call
                // therefore returns at most 60 suppliers, and there is no count parameter.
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
                // The same string is used twice, each time with a different filter: Tables[0]
                // holds new suppliers and Tables[1] holds changed ones.
                DataSet ds = db.GetDataSet(sql + filters + ";" + sql + filters2 + ";");
                DataTable dtsups = ds.Tables[0];



                if (dtsups != null && dtsups.Rows.Count > 0)
                {
                    for (int i = 0; i < dtsups.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dtsups.Rows[i]["typeid"].ToString();
                        ui.UserCode = dtsups.Rows[i]["UserCode"].ToString();
                        ui.UserName = dtsups.Rows[i]["UserName"].ToString();
                        ui.UserType = dtsups.Rows[i]["UserType"].ToString();
                        // The summed APTotal is negated; an APTotal of 80 gives UserMoney -80.
                        ui.UserMoney = -ConvertHelper.ToDecimal(dtsups.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dtsups.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dtsups.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dtsups.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                        if (!uis.Contains(ui))
                        {
                            uis.Add(ui);
                        }
                    }

                }
                // Changed suppliers are added after the new ones.
                DataTable dtmodif = ds.Tables[1];

                if (dtmodif != null && dtmodif.Rows.Count > 0)
                {
                    for (int i = 0; i < dtmodif.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dtmodif.Rows[i]["typeid"].ToString();
                        ui.UserCode = dtmodif.Rows[i]["UserCode"].ToString();
                        ui.UserName = dtmodif.Rows[i]["UserName"].ToString();
                        ui.UserType = dtmodif.Rows[i]["UserType"].ToString();
                        ui.UserMoney = -ConvertHelper.ToDecimal(dtmodif.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dtmodif.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dtmodif.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dtmodif.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                        if (!uis.Contains(ui))
                        {
                            uis.Add(ui);
                        }
                    }

                }

                return uis;
            }
            catch (Exception ex)
            {
                // Only the exception message is written, under LogType.DB, with a caption naming
                // supplier retrieval.
                ILog log = LogHelper.GetLogger();
                log.Caption = @"返回软件里所有供货商信息";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.DB);
                // Null signals failure; an empty list means the queries ran but found nothing.
                return null;
            }



        }

        /// <summary>
        /// 获取软件已删除的员工(分批次返回)
        /// </summary>
        /// <param name="db">IDataBase</param>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            // A null db falls back to the software database.
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<EmployeeInfo> eis = new List<EmployeeInfo>();
            // Picks up to 50 EcShopEmployee rows whose CardID has no employee row or matches a
            // deleted one. There is no ORDER BY or offset, so each call returns a batch from the
            // current match set, and other rows are reached only as earlier ones leave that set.
            // UserMoney and UserCreade are selected but not read below.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)
 OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Only the ID, name and code come from the row; ParID and Soncount are set to
                // empty strings.
                EmployeeInfo ei = new EmployeeInfo();
                ei.EtypeID = dt.Rows[i]["CardID"].ToString();
                ei.EFullName = dt.Rows[i]["UserName"].ToString();
                ei.EUserCode = dt.Rows[i]["UserCode"].ToString();
                ei.ParID = "";
                ei.Soncount = "";
                // Status "5" is set on every entry, as in the customer and supplier delete lists.
                ei.Status = "5";
                // An entry is skipped when it equals, by EmployeeInfo's own equality, one already
                // added.
                if (!eis.Contains(ei))
                {
                    eis.Add(ei);
                }

            }
            return eis;
        }



        /// <summary>
        /// 获取软件已删除的客户(分批次返回)
        /// </summary>
        /// <param name="db">IDataBase</param>
        public override List<UserInfo> GetAllSoftWareDeleteCustomers(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> uis = new List<UserInfo>();
            // Uses the same batching as the employee query, but against EcShopCustomer and btype.
            // btype is not filtered by usertype here, so a cardid that matches a non-deleted btype
            // row of any usertype counts as present.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopCustomer a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1))";

            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Only the ID, name, code and Status are set here. UserMoney, UserCreade and
                // PriceType keep UserInfo's defaults, unlike in the sync methods.
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                ui.Status = "5";
                if (!uis.Contains(ui))
                {
                    uis.Add(ui);
                }

            }
            return uis;
        }

        /// <summary>
        /// 获取软件已删除的供应商(分批次返回)
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <returns></returns>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<UserInfo> uis = new List<UserInfo>();
            // Mirrors the customer delete query for EcShopSupply, returning at most 50 rows per
            // call, again with no usertype filter on btype.
            string sql = @"SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)
 OR a.CardID IN (SELECT typeid  FROM btype b WHERE ( b.[deleted]=1)) ";

            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dt.Rows[i]["CardID"].ToString();
                ui.UserName = dt.Rows[i]["UserName"].ToString();
                ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                // Status "5" marks each returned supplier, in the same way as the customer list.
                ui.Status = "5";
                if (!uis.Contains(ui))
                {
                    uis.Add(ui);
                }

            }
            return uis;
        }





        #region 未启用

        /// <summary>
        /// 已同步的客户信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">客户编号</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Selects customers whose typeid already has an EcShopCustomer entry; the shared
            // helper does the paging.
            string filterSQL = @"b.typeid in (select cardid from EcShopCustomer)";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }


        /// <summary>
        /// 未同步客户信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">客户编号</param>
        /// <param name="name">客户名</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedCustomers(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The opposite filter: customers with no EcShopCustomer entry. Together with the
            // method above, it splits customers into two sets that do not overlap.
            string filterSQL = @" b.typeid not in (select cardid from [EcShopCustomer])";
            return GetSoftSynchronizCustomers(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// 已同步的供应商信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">供应商编号</param>
        /// <param name="name">供应商名称</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {

            // Selects suppliers whose typeid is among the EcShopSupply cardids; distinct does not
            // change what IN matches.
            string filterSQL = @" b.typeid in (select distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }


        /// <summary>
        ///  未同步的供应商信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">供应商编号</param>
        /// <param name="name">供应商名称</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        public override List<UserInfo> GetSoftUnSynchronizedWareSupplys(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {

            // The opposite filter, for suppliers with no EcShopSupply entry.
            string filterSQL = @" b.typeid not in (select  distinct cardid from [EcShopSupply])";
            return GetSoftSynchronizWareSupplys(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 已同步的供应商信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">供应商编号</param>
        /// <param name="name">供应商名称</param>
        /// <param name="filterSQL">filterSQL</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizWareSupplys(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // db serves as a query builder: each setting below is stored on it, and only
            // GetResultToTable runs the query, so every setting must come before that call. db is
            // not defaulted here, so a null db throws at this line.
            db.PageSize = 20;

            StringHelper sh1 = new StringHelper();
            // The FROM part joins btype to its supplier-side BtypeDistribute rows (type 1), which
            // supply the price type.
            sh1.Append(@" btype b
                    LEFT JOIN BtypeDistribute d
                    ON b.typeid=d.BtypeId and d.type=1");

            StringHelper sh2 = new StringHelper();
            // The balance is summed across all BranchBtype rows, one row per entry, so paging does
            // not see duplicates. It reads APTotal, as Sync_Supplys does.
            sh2.Append(@"  b.typeid,b.usercode as UserCode,b.fullname as UserName,'供货商' as UserType,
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
            // Registers the FROM text together with b.typeid.
            db.AddSelect(sh1.ToString(), " b.typeid");
            // The base conditions match Sync_Supplys: not deleted, soncount 0, usertype 1.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "1");
            db.ColumnNames = sh2.ToString();
            // The caller's search terms go to b.usercode and b.fullname through AddWhereByTextBox.
            db.AddWhereByTextBox("b.usercode", no);
            db.AddWhereByTextBox("b.fullname", name);
            // Adds the synced or unsynced condition passed in by the public wrapper.
            db.AddFilter(filterSQL);
            // Sorts by typeid in descending order.
            db.SortColumnNames = "b.typeId desc";


            // Runs the built query for current_page; rowCount and pageCount come back through the
            // out parameters.
            DataTable dtsups = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<UserInfo> uis = new List<UserInfo>();


            for (int i = 0; i < dtsups.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dtsups.Rows[i]["typeid"].ToString();
                ui.UserCode = dtsups.Rows[i]["UserCode"].ToString();
                ui.UserName = dtsups.Rows[i]["UserName"].ToString();
                ui.UserType = dtsups.Rows[i]["UserType"].ToString();
                // As in Sync_Supplys, the balance is stored with its sign negated.
                ui.UserMoney = -ConvertHelper.ToDecimal(dtsups.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dtsups.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dtsups.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dtsups.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                if (!uis.Contains(ui))
                {
                    uis.Add(ui);
                }
            }

            return uis;
        }


        /// <summary>
        /// 已同步的客户信息
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <param name="no">客户编号</param>
        /// <param name="name">客户名称</param>
        /// <param name="filterSQL">filterSQL</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">数据总条数</param>
        /// <param name="pageCount">数据总页数</param>
        /// <returns></returns>
        private List<UserInfo> GetSoftSynchronizCustomers(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Uses the same builder steps as the supplier helper, with pages of 20. This helper
            // also turns IsWriteLog off, which the supplier helper does not. No sort column is set
            // here, unlike the supplier helper.
            db.PageSize = 20;
            db.IsWriteLog = false;
            StringHelper sh1 = new StringHelper();
            // The FROM part joins the customer-side BtypeDistribute rows (type 2).
            sh1.Append("  btype b  LEFT JOIN BtypeDistribute d ON b.typeid=d.BtypeId and d.type=2");

            StringHelper sh2 = new StringHelper();
            // The balance comes from a correlated subquery for each row. The inner isnull counts a
            // NULL ARTotal as 0, and the outer isnull gives 0 when the customer has no BranchBtype
            // rows. Two rows of 100 and 50 give 150, which becomes UserMoney -150 below.
            sh2.Append(@" b.typeid,b.usercode as UserCode,b.fullname as UserName,'客户' as UserType,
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
            // Registers the FROM text together with b.typeid.
            db.AddSelect(sh1.ToString(), "b.typeid");
            // The base conditions match Sync_Customers: not deleted, soncount 0, usertype 2.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddWhere("b.usertype", "2");
            db.ColumnNames = sh2.ToString();
            db.AddWhereByTextBox("b.usercode", no);
            db.AddWhereByTextBox("b.fullname", name);
            // Adds the synced or unsynced condition passed in by the public wrapper.
            db.AddFilter(filterSQL);

            // Runs the query for current_page and fills rowCount and pageCount.
            DataTable dtcustomers = db.GetResultToTable(current_page, out rowCount, out pageCount);


            List<UserInfo> uis = new List<UserInfo>();

            for (int i = 0; i < dtcustomers.Rows.Count; i++)
            {
                UserInfo ui = new UserInfo();
                ui.UserID = dtcustomers.Rows[i]["typeid"].ToString();
                ui.UserCode = dtcustomers.Rows[i]["UserCode"].ToString();
                ui.UserName = dtcustomers.Rows[i]["UserName"].ToString();
                ui.UserType = dtcustomers.Rows[i]["UserType"].ToString();
                // The ARTotal sum is negated, as in Sync_Customers.
                ui.UserMoney = -ConvertHelper.ToDecimal(dtcustomers.Rows[i]["UserMoney"].ToString());
                ui.UserCardType = dtcustomers.Rows[i]["UserCardType"].ToString();
                ui.UserCreade = ConvertHelper.ToDecimal(dtcustomers.Rows[i]["UserCreade"].ToString());
                ui.PriceType = dtcustomers.Rows[i]["pricetype"].ToString();//0xx_0_1_价格体系 
                if (!uis.Contains(ui))
                {
                    uis.Add(ui);
                }

            }
            // Returns the mapped rows of the page in the order the query returned them.
            return uis;
        }


        #endregion
    }


}
