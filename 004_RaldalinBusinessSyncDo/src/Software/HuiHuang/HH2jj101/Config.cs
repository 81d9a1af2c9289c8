/*
 * Pulls HuiHuang customers into UserInfo records for the shop's member sync. One SQL batch holds
 * two selects: new customers, capped by the caller's count, and changed customers, capped at 50.
 * The two result tables are appended in that order with no de-duplication. The receivable total is
 * negated into UserMoney, and each customer's price-type id is mapped to a level number.
 */
#region

using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

#endregion

namespace  Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj101
{
    public class Config : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseConfig
    {
        //购物币现有金额+促销期间订单送出的金额；为管家婆系统中的购物币，增加会员的用户信息；
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            try
            {
                List<UserInfo> lst = new List<UserInfo>();
                // The first batch is capped at 30; for example, a request for 50 runs as top 30,
                // while 10 stays 10.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // New customers are btype leaves that are active, undeleted and whose id is not
                // yet a cardid in EcShopCustomer.
                var condition1 = "  b.btypeid not in (select cardid from [EcShopCustomer])";
                // A stored customer counts as changed when its name, code, price type or balance
                // differs. The balance is stored negated, so -c.UserMoney is compared with
                // ARTotal.
                var condition2 = " b.btypeid in(select c.cardid from EcShopCustomer c where (c.username!=b.bfullname or c.usercode!=b.busercode or  -c.UserMoney!=b.ARTotal or c.pricetype!=case  when xb.PRTypeId='0001' then '1' when xb.PRTypeId='0002' then '2' when xb.PRTypeId='0003' then '3' when xb.PRTypeId='0004' then '4' else '-1' end) and c.cardid=b.btypeid)";
                // Price-type ids 0001 to 0004 become '1' to '4'; anything else becomes '-1',
                // including a missing row from the left join. Distinct collapses only identical
                // rows, so a customer with several different price-type rows appears once per
                // distinct pricetype.
                string mySql = @"select distinct top " + userCount
                              + " b.btypeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType,b.ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,case  when xb.PRTypeId='0001' then '1' when xb.PRTypeId='0002' then '2' when xb.PRTypeId='0003' then '3' when xb.PRTypeId='0004' then '4' else '-1' end as pricetype  from btype b left join xw_P_PtypeBPrice xb on  b.btypeid=xb.btypeid  where b.deleted=0 and b.soncount=0 and b.isstop=0 \r\n and " + condition1;
                                mySql += "select distinct top 50 b.btypeid,b.busercode as UserCode,b.bfullname as UserName,'客户' as UserType,b.ARTotal as UserMoney,'' as UserCardType,0 as UserCreade,case  when xb.PRTypeId='0001' then '1' when xb.PRTypeId='0002' then '2' when xb.PRTypeId='0003' then '3' when xb.PRTypeId='0004' then '4' else '-1' end as pricetype  from btype b left join xw_P_PtypeBPrice xb on  b.btypeid=xb.btypeid  where b.deleted=0 and b.soncount=0 and b.isstop=0 \r\n and " + condition2;


                DataSet ds = db.GetDataSet(mySql);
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
                        // For example, an ARTotal of 120 gives a UserMoney of -120.
                        ui.UserMoney = -ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());//购物币现有金额+促销期间订单送出的金额；为管家婆系统中的购物币
                        ui.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt.Rows[i]["pricetype"].ToString();
                        lst.Add(ui);
                    }
                }


                // Changed customers follow the same mapping, and a customer that appears in both
                // tables yields two entries.
                DataTable dt2 = ds.Tables[1];
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo ui = new UserInfo();
                        ui.UserID = dt2.Rows[i]["btypeid"].ToString();
                        ui.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        ui.UserName = dt2.Rows[i]["UserName"].ToString();
                        ui.UserType = dt2.Rows[i]["UserType"].ToString();
                        ui.UserMoney = -ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());//购物币现有金额+促销期间订单送出的金额；为管家婆系统中的购物币
                        ui.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        ui.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        ui.PriceType = dt2.Rows[i]["pricetype"].ToString();
                        lst.Add(ui);
                    }
                }



                return lst;
            }
            catch
            {
                return null;
            }
        }   
    }
}
