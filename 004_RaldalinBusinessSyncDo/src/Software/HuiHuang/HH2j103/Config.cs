/*
 * Reads active customers from a SQL database and turns them into UserInfo records for shop sync.
 * One command holds two queries: customers whose id is not yet a cardid in EcShopCustomer, and
 * stored customers whose name, code or price type no longer matches the source. Both result tables
 * go through the same row-to-model mapping and are returned as one list, new customers first. Any
 * failure yields null instead of a list, so callers must tell null apart from an empty result.
 */
using System.Collections.Generic;

using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j103
{
    public class Config : Base.BaseConfig
    {
        /// <summary>
        /// 同步客户
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            try
            {
                List<Raldalin.Models.Model.UserInfo> Users = new List<UserInfo>();
                // Caps only the new-customer query; for example, a request for 100 becomes 30. The
                // update query has its own fixed top 50, so one call returns at most 80 rows.
                if (userCount > 30)
                {
                    userCount = 30;
                }
                // Matches source customers whose id has no row in EcShopCustomer yet.
                string strrWhere1 = " b.btypeid not in (select cardid from [EcShopCustomer]) ";
                // Matches already-stored customers where any tracked field differs. The CASE must
                // stay identical to the one in the select list, or the stored price type would be
                // compared against a differently coded value. Because this is "in" and strrWhere1
                // is "not in", no id can appear in both tables.
                string strrWhere2 =
                @" b.btypeid in(select c.cardid from EcShopCustomer c where (c.username!=b.bfullname or c.usercode!=b.busercode "+
                " or  c.UserCode!=b.busercode or c.pricetype!=CASE WHEN  x.PRTypeId='0001' THEN '0' " +
                "WHEN x.PRTypeId='0002' THEN '2' "+
                "WHEN x.PRTypeId='0003' THEN '3' " +
                "WHEN x.PRTypeId='0004' THEN '4'" +
                " ELSE  '-1' END) and c.cardid=b.btypeid)";

                // Both statements keep only rows with deleted=0, soncount=0 and isstop=0. The LEFT
                // JOIN keeps customers without a price row; their PRTypeId is null, so they fall
                // to the ELSE branch and get '-1', while '0001' maps to '0'. DISTINCT drops
                // identical rows the join may repeat.
                string StrSQL = @"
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and "+strrWhere1+@"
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and "+strrWhere2;

                DataSet dt = db.GetDataSet(StrSQL);                

                // Table order follows statement order: table 0 holds new customers and table 1
                // holds changed ones.
                DataTable tbl_1 = dt.Tables[0];
                if (tbl_1 != null && tbl_1.Rows.Count > 0)//新增客户
                {
                    for (int i = 0; i < tbl_1.Rows.Count; i++)
                    {
                        Raldalin.Models.Model.UserInfo Model = new Raldalin.Models.Model.UserInfo();
                        Model.UserID = tbl_1.Rows[i]["btypeid"].ToString();
                        Model.UserCode = tbl_1.Rows[i]["UserCode"].ToString();
                        Model.UserName = tbl_1.Rows[i]["UserName"].ToString();
                        Model.UserType = tbl_1.Rows[i]["UserType"].ToString();
                        // The source total is negated; for example, an ARTotal of 150 is stored as
                        // -150.
                        Model.UserMoney = -Raldalin.Infrastructure.Utilities
                            .ConvertHelper.ToDecimal(tbl_1.Rows[i]["UserMoney"].ToString());
                        Model.UserCardType = tbl_1.Rows[i]["UserCardType"].ToString();
                        // The query always supplies the constant 0 here, so this is always 0.
                        Model.UserCreade = Raldalin.Infrastructure.Utilities
                            .ConvertHelper.ToDecimal(tbl_1.Rows[i]["UserCreade"].ToString());
                        Model.PriceType = tbl_1.Rows[i]["PriceType"].ToString();
                        Users.Add(Model);
                    }
                }
                // Changed customers are mapped exactly like new ones and appended after them.
                DataTable tbl_2 = dt.Tables[1];
                if (tbl_2 != null && tbl_2.Rows.Count > 0)//更新客户
                {
                    for (int i = 0; i < tbl_2.Rows.Count; i++)
                    {
                        Raldalin.Models.Model.UserInfo Model = new Raldalin.Models.Model.UserInfo();
                        Model.UserID = tbl_2.Rows[i]["btypeid"].ToString();
                        Model.UserCode = tbl_2.Rows[i]["UserCode"].ToString();
                        Model.UserName = tbl_2.Rows[i]["UserName"].ToString();
                        Model.UserType = tbl_2.Rows[i]["UserType"].ToString();
                        Model.UserMoney = -Raldalin.Infrastructure.Utilities
                            .ConvertHelper.ToDecimal(tbl_2.Rows[i]["UserMoney"].ToString());
                        Model.UserCardType = tbl_2.Rows[i]["UserCardType"].ToString();
                        Model.UserCreade = Raldalin.Infrastructure.Utilities
                            .ConvertHelper.ToDecimal(tbl_2.Rows[i]["UserCreade"].ToString());
                        Model.PriceType = tbl_2.Rows[i]["PriceType"].ToString();
                        Users.Add(Model);
                    }
                }
                return Users;
            }
            catch
            {
                // Any exception, including a missing table or column, discards all rows read so
                // far.
                return null;
            }
        }
    }
}
