/*
 * Reads ERP customers to send to the shop and maps shop payment methods to ERP accounts,
 * overriding two members of the FZ_NET_II_Top_81 Config. Sync_Customers runs one SQL batch with
 * two statements. The first returns active, undeleted customers with soncount 0 that have no
 * EcShopCustomer row yet. The second returns customers already in EcShopCustomer whose name, code
 * or mapped price type has changed, and both sets become UserInfo objects in that order.
 * GetAtypeInfoByPayTypeNumber resolves a shop payment ID through EcShopPayChange to an Atype
 * TypeID and falls back to the account whose UserCode is 366EC-QTL. It binds values with
 * db.AddInParam, while Sync_Customers formats its row limit and user-type filter straight into the
 * SQL text.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_82
{
    /// <summary>
    /// Adds the two overrides below and takes every other member from FZ_NET_II_Top_81.Config; the
    /// Top_83 and top_90 Config classes inherit it unchanged.
    /// </summary>
    public class Config : FZ_NET_II_Top_81.Config
    {
        /// <summary>
        /// 商城客户主表渠道状态为OA创建。
        /// 现因连锁商城功能故添加新的条件(可导连锁与非连锁客户)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="userCount"></param>
        /// <returns></returns>
        public override List<UserInfo> Sync_Customers(IDataBase db, ShopInfo si, int userCount)
        {
            // A null db falls back to the soft database from DatabaseContext, so callers may pass
            // null.
            if (null == db)
                db = DatabaseContext.GetSoftDB();
            List<UserInfo> li = new List<UserInfo>();
            //把查询总数改为30
            if (userCount > 30)
            {
                // This caps only the new-customer statement, because the changed-customer
                // statement has its own fixed TOP 30, so one call can return up to 60 users; for
                // example, userCount 50 gives at most 30 new plus 30 changed.
                userCount = 30;
            }
            // {0} is the new-customer row limit and {1} is the user-type filter shared by both
            // statements. The CASE maps YSSJ1 to YSSJ6 onto '2' to '7' (YSSJ3 gives '4'), maps
            // LSSJ1 onto '0', and maps anything else, including a missing type-2 BtypeDistribute
            // row, onto '-1'. The second statement repeats this CASE to compare with
            // EcShopCustomer.pricetype, so all copies must change together. UserMoney sums deposit
            // over all BranchBtype rows of the customer and is 0 when there are none.
            string sql = @"
            --新增的
            SELECT DISTINCT TOP {0}
                    b.typeid, b.usercode AS UserCode, b.fullname AS UserName,b.Tel1,
                    '客户' AS UserType, ISNULL(bb.deposit, 0) AS UserMoney,
                    '' AS UserCardType, b.CreditMoney AS UserCreade,
                    CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                         WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                         WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                         WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                         WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                         WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                         WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                         ELSE '-1'
                    END AS pricetype
            FROM    btype b
                    LEFT JOIN (select btypeid, sum(isnull(deposit,0)) as deposit from BranchBtype group by btypeid) bb ON b.typeid = bb.btypeid
                    LEFT JOIN BtypeDistribute d ON b.typeid = d.BtypeId and d.type=2
            WHERE   b.deleted = 0
                    AND b.[stop] = 0
                    AND b.soncount = 0
                    {1}
                    AND typeid NOT IN ( SELECT  cardid
                                        FROM    [EcShopCustomer] );
   
            --有修改的
            SELECT DISTINCT TOP 30
                    b.typeid, b.usercode AS UserCode, b.fullname AS UserName,b.Tel1,
                    '客户' AS UserType, ISNULL(bb.deposit, 0) AS UserMoney,
                    '' AS UserCardType, b.CreditMoney AS UserCreade,
                    CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                         WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                         WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                         WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                         WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                         WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                         WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                         ELSE '-1'
                    END AS pricetype
            FROM    btype b
                    LEFT JOIN (select btypeid, sum(isnull(deposit,0)) as deposit from BranchBtype group by btypeid) bb ON b.typeid = bb.btypeid
                    LEFT JOIN BtypeDistribute d ON b.typeid = d.BtypeId and d.type=2
            WHERE   b.deleted = 0
                    AND b.[stop] = 0
                    AND b.soncount = 0
                    {1}
                    AND typeid IN (
                    SELECT  c.cardid
                    FROM    EcShopCustomer c
                    WHERE   ( c.username != b.fullname
                              OR c.usercode != b.usercode
                              OR c.pricetype != CASE WHEN d.PriceTypeid = 'YSSJ1' THEN '2'
                                                     WHEN d.PriceTypeid = 'YSSJ2' THEN '3'
                                                     WHEN d.PriceTypeid = 'YSSJ3' THEN '4'
                                                     WHEN d.PriceTypeid = 'YSSJ4' THEN '5'
                                                     WHEN d.PriceTypeid = 'YSSJ5' THEN '6'
                                                     WHEN d.PriceTypeid = 'YSSJ6' THEN '7'
                                                     WHEN d.PriceTypeid = 'LSSJ1' THEN '0'
                                                     ELSE '-1'
                                                END
                            )
                            AND c.cardid = typeid ); ";
            //判断是否需同步连锁客户
            if (si.CustomerName == CustomizedEnum.Enable)
            {
                // When the shop's CustomerName setting is Enable, customers with usertype 6 are
                // read as well as usertype 2.
                sql = string.Format(sql, userCount, " AND ( b.usertype = 2 OR b.usertype = 6) ");
            }
            else
            {
                // Otherwise only customers with usertype 2 are read.
                sql = string.Format(sql, userCount, " AND  b.usertype = 2 ");
            }
            // Both statements run as one batch, so the DataSet holds two tables in statement
            // order.
            DataSet ds = db.GetDataSet(sql);
            // Table 0 holds customers that have no EcShopCustomer row yet.
            DataTable dt = ds.Tables[0];
            if (null != dt && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    // UserID carries the ERP typeid, which the changed-customer statement matches
                    // against EcShopCustomer.cardid.
                    user.UserID = dt.Rows[i]["typeid"].ToString();
                    user.UserCode = dt.Rows[i]["UserCode"].ToString();
                    user.UserName = dt.Rows[i]["UserName"].ToString();
                    user.UserType = dt.Rows[i]["UserType"].ToString();
                    user.UserMoney = ConvertHelper.ToDecimal(dt.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dt.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt.Rows[i]["pricetype"].ToString();//价格类型对应
                    // Mobile is taken from the customer's Tel1 column.
                    user.Mobile = dt.Rows[i]["Tel1"].ToString();
                    // A user is added only when List.Contains, using UserInfo's equality, finds no
                    // match already in the list.
                    if (!li.Contains(user))
                    {
                        li.Add(user);
                    }
                }
            }
            // Table 1 holds customers already in EcShopCustomer whose data changed; they are
            // mapped with the same columns and appended after the new ones.
            DataTable dt_change = ds.Tables[1];
            if (null != dt_change && dt_change.Rows.Count > 0)
            {
                for (int i = 0; i < dt_change.Rows.Count; i++)
                {
                    UserInfo user = new UserInfo();
                    user.UserID = dt_change.Rows[i]["typeid"].ToString();
                    user.UserCode = dt_change.Rows[i]["UserCode"].ToString();
                    user.UserName = dt_change.Rows[i]["UserName"].ToString();
                    user.UserType = dt_change.Rows[i]["UserType"].ToString();
                    user.UserMoney = ConvertHelper.ToDecimal(dt_change.Rows[i]["UserMoney"].ToString());
                    user.UserCardType = dt_change.Rows[i]["UserCardType"].ToString();
                    user.UserCreade = ConvertHelper.ToDecimal(dt_change.Rows[i]["UserCreade"].ToString());
                    user.PriceType = dt_change.Rows[i]["pricetype"].ToString();//价格类型对应
                    user.Mobile = dt_change.Rows[i]["Tel1"].ToString();
                    if (!li.Contains(user))
                    {
                        li.Add(user);
                    }
                }
            }
            return li;
        }
        /// <summary>
        /// 通过商城的支付方式编号找到对应的ERP账户信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="atypeid"></param>
        /// <returns></returns>
        public override WebUserChargeLog GetAtypeInfoByPayTypeNumber(IDataBase db, string atypeid)
        {
            WebUserChargeLog user = new WebUserChargeLog();
            // There is no null fallback for db here, so callers must pass one.
            db.AddInParam("atypeid", atypeid);
            string sql = db.GetString("select ErpPayCode from EcShopPayChange where EcsPayID=@atypeid");
            // An empty ErpPayCode result binds the fixed code 366EC-QTL instead of a mapped one.
            if (sql == "")
            {
                db.AddInParam("UserCode", "366EC-QTL");
            }
            else
            {
                db.AddInParam("UserCode", sql);
            }
            // Finds the ERP account for the chosen code; for example, if the shop ID maps to
            // ErpPayCode Y, the TypeID of the Atype row with UserCode Y is returned.
            sql = @"select top 1 TypeID from Atype where UserCode=@UserCode ";
            DataTable dt = db.GetDataTable(sql);
            if (null == dt || dt.Rows.Count == 0)
            {
                // A mapped code with no Atype row falls back to the 366EC-QTL account, the same
                // target used when no mapping exists.
                DataTable dt2 = db.GetDataTable("select top 1 TypeID from Atype where UserCode='366EC-QTL'");
                if (null == dt2 || dt2.Rows.Count == 0)
                {
                    // Null means neither the mapped account nor the fallback account exists;
                    // ImportWebUserPrestoreMoney then uses its own default account.
                    user = null;
                }
                else
                {
                    user.PayTypeNumber = dt2.Rows[0]["TypeID"].ToString();
                }
            }
            else
            {
                // Only PayTypeNumber is filled in, holding the Atype TypeID; every other field
                // keeps its default.
                user.PayTypeNumber = dt.Rows[0]["TypeID"].ToString();
            }
            return user;
        }
    }
}
