/*
 * Reads customer, supplier and employee records from the software database and works out which
 * ones still have to be sent to, or removed from, the EcShopCustomer, EcShopSupply and
 * EcShopEmployee tables. The two sync methods each send one batch of two SELECT statements. The
 * first result table holds records not yet present on the shop side. The second holds records
 * already present whose name, code or mapped price type has changed. The two delete methods list
 * shop-side rows whose source record is gone or flagged deleted, and mark each with Status "5".
 * Every method uses DatabaseContext.GetSoftDB() when it is given a null db.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_61
{
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 返回软件里所有客户信息
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db,ShopInfo si, int userCount)
        {
            // A null db is replaced with the default software database, so callers may pass null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> result = new List<UserInfo>();

            //查询上传数量默认不超过30 
            if (userCount > 30)
            {
                userCount = 30;
            }


            // Appended after the trailing "and" of sqlstr, this keeps only customers whose typeid
            // is not yet a cardid in EcShopCustomer.
            string strFilter = " typeid not in (select cardid from [EcShopCustomer]) ";

            // Appended after strSql, this keeps customers that already have a shop row
            // (c.cardid=typeid) but differ in name, code or price type. It repeats the same CASE
            // mapping so that c.pricetype is compared against the translated code and not the raw
            // PriceTypeid.
            string strCFilter = "\r\n                     typeid in(select c.cardid from EcShopCustomer c\r\n                        where (c.username!=b.fullname or c.usercode!=b.usercode  or c.pricetype!=CASE WHEN d.PriceTypeid='YSSJ1' THEN '2'\r\n                        WHEN d.PriceTypeid='YSSJ2' THEN '3'\r\n                        WHEN d.PriceTypeid='YSSJ3' THEN '4'\r\n                        WHEN d.PriceTypeid='YSSJ4' THEN '5'\r\n                        WHEN d.PriceTypeid='YSSJ5' THEN '6'\r\n                        WHEN d.PriceTypeid='YSSJ6' THEN '7'\r\n                        WHEN d.PriceTypeid='LSSJ1' THEN '0'\r\n                        ELSE '-1'\r\n                        END) and c.cardid=typeid)\r\n                ";

            // PriceTypeid is translated to a code: YSSJ1..YSSJ6 become '2'..'7', LSSJ1 becomes
            // '0', and anything else, including a missing BtypeDistribute row, becomes '-1'.
            // ARTotal is summed over all BranchBtype rows per btypeid, with NULL treated as 0.
            // Only leaf records (soncount=0) that are not deleted are read.
            string sqlstr = @"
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



            // Same projection as sqlstr, with TOP fixed at 30, used for the changed-customer
            // query.
            string strSql = @"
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

            // Both statements go to the database in one call, so ds holds two tables: index 0 for
            // new records and index 1 for changed records. The order of concatenation fixes that
            // index order.
            DataSet ds = db.GetDataSet(sqlstr + strFilter + ";" + strSql + strCFilter + ";");

            DataTable dt = ds.Tables[0];
            int i = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dt.Rows[i]["typeid"].ToString();
                    ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                    ui.UserName = dt.Rows[i]["UserName"].ToString();
                    ui.UserType = dt.Rows[i]["UserType"].ToString();
                    // The summed receivable is stored negated. For example, an ARTotal of 120.50
                    // becomes a UserMoney of -120.50.
                    ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dt.Rows[i]["pricetype"].ToString();

                    // Skips a row when result.Contains reports an equal UserInfo is already
                    // present. This matters mostly when the second table repeats a record from the
                    // first.
                    if (!result.Contains(ui))
                    {
                        result.Add(ui);
                    }
                }
            }
            // Table 1 exists as long as both statements ran, even if it has no rows.
            DataTable dtc = ds.Tables[1];

            if (dtc != null && dtc.Rows.Count > 0)
            {
                for (i = 0; i < dtc.Rows.Count; i++)
                {
                    UserInfo ui = new UserInfo();
                    ui.UserID = dtc.Rows[i]["typeid"].ToString();
                    ui.UserCode = dtc.Rows[i]["UserCode"].ToString();
                    ui.UserName = dtc.Rows[i]["UserName"].ToString();
                    ui.UserType = dtc.Rows[i]["UserType"].ToString();
                    ui.UserMoney = -ConvertHelper.ToDecimal(dtc.Rows[i]["UserMoney"].ToString());
                    ui.UserCardType = dtc.Rows[i]["UserCardType"].ToString();
                    ui.UserCreade = ConvertHelper.ToDecimal(dtc.Rows[i]["UserCreade"].ToString());
                    ui.PriceType = dtc.Rows[i]["pricetype"].ToString();
                    if (!result.Contains(ui))
                    {
                        result.Add(ui);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns new and changed suppliers (btype rows with usertype=1 and BtypeDistribute
        /// type=1), using APTotal as the balance. Any exception is logged and turned into a null
        /// return, unlike Sync_Customers, which lets exceptions reach the caller.
        /// </summary>
        public override List<UserInfo> Sync_Supplys(IDataBase db,ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            try
            {
                List<UserInfo> result = new List<UserInfo>();

                // Keeps suppliers whose typeid is not yet a cardid in EcShopSupply.
                string strFilter = " typeid not in (select cardid from [EcShopSupply])";
                // Keeps suppliers that already have an EcShopSupply row but whose name, code or
                // mapped price type differs. The price-type mapping is the same as in the select
                // list.
                string strCFilter = @"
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

                // This one query text is used for both statements, so both the new and the changed
                // supplier lists are capped at 30 rows.
                string sqlstr = @"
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



                // Result table 0 holds new suppliers and table 1 holds changed ones.
                DataSet ds = db.GetDataSet(sqlstr + strFilter + ";" + sqlstr + strCFilter + ";");

                DataTable dt = ds.Tables[0];
                int i = 0;
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt.Rows[i]["typeid"].ToString();
                        ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt.Rows[i]["UserName"].ToString();
                        ui.UserType = dt.Rows[i]["UserType"].ToString();
                        // The payable total is negated in the same way as the customer receivable.
                        ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt.Rows[i]["pricetype"].ToString();

                        if (!result.Contains(ui))
                        {
                            result.Add(ui);
                        }
                    }
                }
                DataTable dtc = ds.Tables[1];

                if (dtc != null && dtc.Rows.Count > 0)
                {
                    for (i = 0; i < dtc.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dtc.Rows[i]["typeid"].ToString();
                        ui.UserCode = dtc.Rows[i]["UserCode"].ToString();
                        ui.UserName = dtc.Rows[i]["UserName"].ToString();
                        ui.UserType = dtc.Rows[i]["UserType"].ToString();
                        ui.UserMoney = -ConvertHelper.ToDecimal(dtc.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dtc.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dtc.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dtc.Rows[i]["pricetype"].ToString();

                        if (!result.Contains(ui))
                        {
                            result.Add(ui);
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回软件里所有供货商信息";
                log.Content.AppendNewLine(e.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// Lists up to 50 EcShopEmployee rows whose CardID no longer exists in employee or points
        /// to a deleted employee. Each one becomes an EmployeeInfo marked for removal.
        /// </summary>
        public override List<EmployeeInfo> GetAllSoftWareDeleteEmployees(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<EmployeeInfo> result = new List<EmployeeInfo>();

            // The two OR branches cover a source row that was physically removed and one that was
            // flagged deleted=1.
            string strSql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopEmployee a WHERE a.CardID not IN (SELECT typeid  FROM employee b)\r\n OR a.CardID IN (SELECT typeid  FROM employee b WHERE b.[deleted]=1)";

            DataTable dt = db.GetDataTable(strSql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                EmployeeInfo instance = new EmployeeInfo();
                instance.EtypeID = dt.Rows[i]["CardID"].ToString();

                instance.EFullName = dt.Rows[i]["UserName"].ToString();
                instance.EUserCode = dt.Rows[i]["UserCode"].ToString();
                // ParID and Soncount are set to empty strings, and Status "5" is the same value
                // the supplier delete list uses.
                instance.ParID = "";
                instance.Soncount = "";
                instance.Status = "5";
                if (!result.Contains(instance))
                {
                    result.Add(instance);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists up to 50 EcShopSupply rows whose CardID is missing from btype or marked deleted
        /// there. Each one becomes a UserInfo with Status "5".
        /// </summary>
        public override List<UserInfo> GetAllSoftWareDeleteSupplys(IDataBase db)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> result = new List<UserInfo>();
            // The btype lookup does not filter on usertype, so any btype row with a matching
            // typeid counts as existing.
            string strSql = "SELECT TOP 50 a.CardID,a.UserCode,a.UserName,a.UserMoney,a.UserCreade FROM EcShopSupply a WHERE a.CardID not IN (SELECT typeid  FROM btype b)\r\n OR a.CardID IN (SELECT typeid  FROM btype b WHERE b.[deleted]=1) ";
            DataTable dt = db.GetDataTable(strSql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                UserInfo instance = new UserInfo();
                instance.UserID = dt.Rows[i]["CardID"].ToString();
                instance.UserName = dt.Rows[i]["UserName"].ToString();
                instance.UserCode = dt.Rows[i]["UserCode"].ToString();
                instance.Status = "5";
                // Duplicates are skipped by result.Contains, as in the other methods, so the list
                // keeps the query's row order.
                if (!result.Contains(instance))
                {
                    result.Add(instance);
                }
            }
            return result;
        }
    }
}
