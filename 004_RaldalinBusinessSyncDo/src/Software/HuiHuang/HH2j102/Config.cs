/*
 * Reads customers from the btype table for syncing into EcShopCustomer. It runs two SELECTs in one
 * SQL batch: one for customers not yet synced, capped by userCount, and one for up to 50
 * already-synced customers whose stored values have changed. Rows from both result tables are
 * mapped the same way into UserInfo objects, new customers first. Any exception makes the method
 * return null instead of a list.
 */
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Collections.Generic;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j102
{
    /// <summary>
    /// 辉煌 2j102 配置
    /// </summary>
    public class Config : Base.BaseConfig
    {
        #region 同步顾客
        /// <summary>
        /// 同步顾客
        /// </summary>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            try
            {
                List<UserInfo> list = new List<UserInfo>();

                // The cap applies only to the new-customer query; for example, a userCount of 100
                // becomes TOP 30. The changed-customer query always uses TOP 50.
                if (userCount > 30)
                {
                    userCount = 30;
                }

                // Picks btype rows whose btypeid is not yet a cardid in EcShopCustomer, meaning
                // customers that have never been synced.
                string notCR = " b.btypeid not in (select cardid from [EcShopCustomer])";

                // Picks customers that already have a cardid whose stored name, code, balance or
                // price type differs. Balance is compared as -UserMoney against ARTotal, matching
                // the negation done when mapping. Price type goes through the same CASE as the
                // SELECT, so PRTypeId 0002 compares as '2'.
                string CR = " b.btypeid in(select c.cardid from EcShopCustomer c where (c.username!=b.bfullname or c.usercode!=b.busercode or  -c.UserMoney!=ARTotal or  c.UserCode!=b.busercode or c.pricetype!=CASE WHEN  x.PRTypeId='0001' THEN '0' WHEN x.PRTypeId='0002' THEN '2' WHEN x.PRTypeId='0003' THEN '3' WHEN x.PRTypeId='0004' THEN '4' ELSE  '-1' END) and c.cardid=b.btypeid)";

                // The LEFT JOIN keeps customers with no price row, and their PriceType comes out
                // as '-1'. Only rows with deleted, soncount and isstop all equal to 0 are
                // returned.
                string sql = $@"
                    select distinct top {userCount} b.btypeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and {notCR}";

                // Appending the second SELECT to the same batch makes GetDataSet return two
                // tables. Tables[0] holds new customers and Tables[1] holds changed ones. The IN /
                // NOT IN filters keep a customer out of both.
                sql += $@"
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and {CR}";

                var dt = db.GetDataSet(sql);

                var query = dt.Tables[0];

                if (query != null && query.Rows.Count > 0)
                {
                    for (int i = 0; i < query.Rows.Count; i++)
                    {

                        UserInfo item = new UserInfo();
                        item.UserID = query.Rows[i]["btypeid"].ToString();
                        item.UserCode = query.Rows[i]["UserCode"].ToString();
                        item.UserName = query.Rows[i]["UserName"].ToString();
                        item.UserType = query.Rows[i]["UserType"].ToString();
                        // ARTotal is negated, so an ARTotal of 150 becomes a UserMoney of -150.
                        item.UserMoney = -ConvertHelper.ToDecimal(query.Rows[i]["UserMoney"].ToString());
                        item.UserCardType = query.Rows[i]["UserCardType"].ToString();
                        item.UserCreade = ConvertHelper.ToDecimal(query.Rows[i]["UserCreade"].ToString());
                        item.PriceType = query.Rows[i]["PriceType"].ToString();

                        list.Add(item);
                    }
                }

                var queryCR = dt.Tables[1];

                if (queryCR != null && queryCR.Rows.Count > 0)
                {
                    for (int i = 0; i < queryCR.Rows.Count; i++)
                    {

                        UserInfo item = new UserInfo();
                        item.UserID = queryCR.Rows[i]["btypeid"].ToString();
                        item.UserCode = queryCR.Rows[i]["UserCode"].ToString();
                        item.UserName = queryCR.Rows[i]["UserName"].ToString();
                        item.UserType = queryCR.Rows[i]["UserType"].ToString();
                        item.UserMoney = -ConvertHelper.ToDecimal(queryCR.Rows[i]["UserMoney"].ToString());
                        item.UserCardType = queryCR.Rows[i]["UserCardType"].ToString();
                        item.UserCreade = ConvertHelper.ToDecimal(queryCR.Rows[i]["UserCreade"].ToString());
                        item.PriceType = queryCR.Rows[i]["PriceType"].ToString();

                        list.Add(item);
                    }
                }

                return list;
            }
            catch
            {
                // SQL errors and a missing second result table both end here, so callers must tell
                // null apart from an empty list.
                return null;
            }
        }
        #endregion 同步顾客
    }
}
