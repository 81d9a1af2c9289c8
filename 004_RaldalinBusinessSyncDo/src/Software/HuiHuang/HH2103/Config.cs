/*
 * Overrides Sync_Customers to read customer rows from the btype table, left-joined to
 * xw_P_PtypeBPrice, and turn them into UserInfo objects. It sends one batch of two SELECTs. The
 * first returns btype rows whose btypeid is not yet in EcShopCustomer, up to userCount rows with a
 * maximum of 30. The second returns up to 50 rows already in EcShopCustomer whose stored name,
 * code or mapped price type no longer match. Both result sets are mapped the same way and appended
 * in that order, so new customers come before changed ones. Any exception gives null rather than a
 * partial list.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2103
{
    public class Config : Base.BaseConfig
    {
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            try
            {
                List<UserInfo> Users = new List<UserInfo>();
                // Caps the first query: a request for 100 becomes TOP 30, while 0 gives TOP 0 and
                // so no new customers.
                if (userCount>30)
                {
                    userCount = 30;
                }
                // Selects customers not yet mirrored; EcShopCustomer.cardid is matched against
                // btype.btypeid.
                string Where = " b.btypeid not in (select cardid from [EcShopCustomer])";
                // Selects mirrored customers that changed. The stored pricetype is compared with
                // the same CASE mapping used in the SELECT, so stored and fresh values are in the
                // same encoding.
                string UpWhere = " b.btypeid in(select c.cardid from EcShopCustomer c where (c.username!=b.bfullname or c.usercode!=b.busercode  or  c.UserCode!=b.busercode or c.pricetype!=CASE WHEN  x.PRTypeId='0001' THEN '0' WHEN x.PRTypeId='0002' THEN '2' WHEN x.PRTypeId='0003' THEN '3' WHEN x.PRTypeId='0004' THEN '4' ELSE  '-1' END) and c.cardid=b.btypeid)";
                // Maps PRTypeId 0001 to '0', 0002 to '2', 0003 to '3' and 0004 to '4'. Any other
                // value maps to '-1', including NULL when the LEFT JOIN finds no price row. Only
                // rows with deleted=0, soncount=0 and isstop=0 are taken. UserType, UserCardType
                // and UserCreade are constant columns.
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and " + Where;
                // Appending the second statement lets one GetDataSet call return both result sets.
                // Its TOP 50 is fixed and does not follow userCount.
                sql += @"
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
                    ON b.btypeid=x.BTypeId where b.deleted=0 and b.soncount=0 and b.isstop=0 and " + UpWhere;

                // Tables are read by position, 0 for new and 1 for changed customers. If the
                // DataSet holds fewer tables, the indexing throws and the catch returns null.
                DataSet dt = db.GetDataSet(sql);

                DataTable dt1 = dt.Tables[0];
                if (dt1 != null && dt1.Rows.Count > 0)
                {
                    for (int i = 0; i < dt1.Rows.Count; i++)
                    {
                        UserInfo User = new UserInfo();
                        // UserID carries btypeid, the key the EcShopCustomer lookups compare
                        // against cardid.
                        User.UserID = dt1.Rows[i]["btypeid"].ToString();
                        User.UserCode = dt1.Rows[i]["UserCode"].ToString();
                        User.UserName = dt1.Rows[i]["UserName"].ToString();
                        User.UserType = dt1.Rows[i]["UserType"].ToString();
                        // The sign of ARTotal is flipped, so an ARTotal of 150.5 gives a UserMoney
                        // of -150.5.
                        User.UserMoney = -ConvertHelper.ToDecimal(dt1.Rows[i]["UserMoney"].ToString());
                        User.UserCardType = dt1.Rows[i]["UserCardType"].ToString();
                        User.UserCreade = ConvertHelper.ToDecimal(dt1.Rows[i]["UserCreade"].ToString());
                        User.PriceType = dt1.Rows[i]["PriceType"].ToString();
                        Users.Add(User);
                    }
                }
                // Uses the same column mapping as the first loop, including the negated UserMoney;
                // keep the two loops in step when columns change.
                DataTable dt2 = dt.Tables[1];
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    for (int i = 0; i < dt2.Rows.Count; i++)
                    {
                        UserInfo User = new UserInfo();
                        User.UserID = dt2.Rows[i]["btypeid"].ToString();
                        User.UserCode = dt2.Rows[i]["UserCode"].ToString();
                        User.UserName = dt2.Rows[i]["UserName"].ToString();
                        User.UserType = dt2.Rows[i]["UserType"].ToString();
                        User.UserMoney = -ConvertHelper.ToDecimal(dt2.Rows[i]["UserMoney"].ToString());
                        User.UserCardType = dt2.Rows[i]["UserCardType"].ToString();
                        User.UserCreade = ConvertHelper.ToDecimal(dt2.Rows[i]["UserCreade"].ToString());
                        User.PriceType = dt2.Rows[i]["PriceType"].ToString();
                        Users.Add(User);
                    }
                }

                // When neither query matches, the result is an empty list, not null.
                return Users;
            }
            catch { return null; }
        }
    }
}
