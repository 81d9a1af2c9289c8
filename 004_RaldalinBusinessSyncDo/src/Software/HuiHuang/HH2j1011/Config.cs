/*
 * Reads customers from the btype table for the shop sync, returning both customers not yet in
 * EcShopCustomer and ones whose stored details no longer match. One SQL batch runs two selects, so
 * the DataSet holds new customers in table 0 and changed customers in table 1. Rows from both
 * tables are mapped to UserInfo with the balance sign flipped, added in that order, and any
 * failure is logged and reported as null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1011
{
    public class Config : Base.BaseConfig
    {

        #region 获取软件会员(从购货单位下载)
        /// <summary>
        /// 获取软件会员(从购货单位下载)
        /// </summary>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            try
            {
                List<UserInfo> list = new List<UserInfo>();

                // New customers are capped at 30 per call; for example, a userCount of 100 becomes
                // 30, while the changed-customer query keeps its own fixed limit of 50.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // A customer is new when its btypeid is not yet a cardid in EcShopCustomer; the
                // trailing semicolon ends the first statement of the batch.
                const string filterSQL = " b.btypeid not in (select cardid from [EcShopCustomer]);";//新增
                    // A stored customer counts as changed when its name, code, mapped price type
                    // or balance differs; the balance is compared as -c.UserMoney against ARTotal
                    // because the stored money is the negated receivable.
                    const string filterSQL1 = " b.btypeid in(select c.cardid from EcShopCustomer c where (c.username!=b.bfullname or c.usercode!=b.busercode or  -c.UserMoney!=ARTotal or  c.UserCode!=b.busercode or c.pricetype!=CASE WHEN  x.PRTypeId='0001' THEN '0' WHEN x.PRTypeId='0002' THEN '2' WHEN x.PRTypeId='0003' THEN '3' WHEN x.PRTypeId='0004' THEN '4' ELSE  '-1' END) and c.cardid=b.btypeid);";//修改
                // Only leaf, non-deleted, non-stopped customers are read, and the LEFT JOIN keeps
                // those without a price row. The CASE maps '0001' to '0' and '0002' to '0004' to
                // '2' to '4', and anything else, including a missing price row, to '-1'.
                string sql = @"
                    select distinct top " + userCount + @" b.btypeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType
                    ,b.ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,
                    CASE WHEN  x.PRTypeId='0001' THEN '0' 
                    WHEN x.PRTypeId='0002' THEN '2'
                    WHEN x.PRTypeId='0003' THEN '3'
                    WHEN x.PRTypeId='0004' THEN '4'
                    ELSE
                    '-1'
                    END AS PriceType
                    from btype b 
                    LEFT JOIN xw_P_PtypeBPrice x
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and " + filterSQL + @"
                    select distinct top 50 b.btypeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType
                    ,b.ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,
                    CASE WHEN  x.PRTypeId='0001' THEN '0' 
                    WHEN x.PRTypeId='0002' THEN '2'
                    WHEN x.PRTypeId='0003' THEN '3'
                    WHEN x.PRTypeId='0004' THEN '4'
                    ELSE
                    '-1'
                    END AS PriceType
                    from btype b 
                    LEFT JOIN xw_P_PtypeBPrice x
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and " + filterSQL1;
                // Because the batch holds two selects, the DataSet has two tables: new customers
                // first, then changed ones.
                DataSet ds = db.GetDataSet(sql);
                DataTable dt = ds.Tables[0];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt.Rows[i]["btypeid"].ToString();
                        ui.UserCode = dt.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt.Rows[i]["UserName"].ToString();
                        ui.UserType = dt.Rows[i]["UserType"].ToString();
                        // The receivable is negated; an ARTotal of 120 gives a UserMoney of -120,
                        // matching the comparison in the changed-customer filter.
                        ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt.Rows[i]["PriceType"].ToString();

                        // Duplicates are skipped only as far as UserInfo's own equality defines
                        // them.
                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }
                // Changed customers are appended after the new ones in the same list.
                DataTable dt1 = ds.Tables[1];
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt1.Rows[i]["btypeid"].ToString();
                        ui.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt1.Rows[i]["UserName"].ToString();
                        ui.UserType = dt1.Rows[i]["UserType"].ToString();
                        ui.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        ui.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt1.Rows[i]["PriceType"].ToString();

                        if (!list.Contains(ui))
                        {
                            list.Add(ui);
                        }
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                // Any failure is logged under this caption and null is returned instead of a
                // partial list, so callers must handle null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllSoftWareCustomers";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }
        #endregion

        public Config()
        { 
        }
    }
}
