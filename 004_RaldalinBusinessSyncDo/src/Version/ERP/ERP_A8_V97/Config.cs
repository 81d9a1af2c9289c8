/*
 * Finds member point balances that need sending to the shop by running two queries in one batch
 * and merging both result tables into one list. The first table holds shop members whose points
 * were never recorded. The second holds members whose current points differ from the recorded
 * value. For each member, the current points are the card's opening points plus its total points.
 */
#region

using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

#endregion

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97
{
    public class Config : Version.ERP.ERP_A8_V96.Config
    {
        #region IDataProcess 成员

        /// <summary>
        /// Returns up to 30 never-recorded members first, then up to 30 changed ones. A null db
        /// falls back to the default ERP database.
        /// </summary>
        public override List<UserInfo> GetUserIntegral(IDataBase db)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<UserInfo> list = new List<UserInfo>();
            // Lists members linked to a shop user (EcShopUser) who have no EcShopIntegral row.
            // Their before value is 0, so the difference equals the full current points. The
            // newest 30 card ids come first.
            string sql2 = @"SELECT top 30
	a.VipCardID,a.VipCardCode,a.Bname,a.vipCardTypeID,'0' as BeforeIntegral,
   (a.BeginCent+totalCent)as AfterIntegral,(a.BeginCent+a.totalCent) as Difference,b.TypeName
FROM
	nVipCardSign a
LEFT JOIN nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID
LEFT JOIN EcShopUser c on a.VipCardID=c.CardID
LEFT JOIN EcShopIntegral d on a.VipCardID=d.cardID
where c.CardID is not NULL  and d.ID is NULL ORDER BY a.VipCardID DESC;";
            // The first query ends with a semicolon, so this second statement joins the same batch
            // and its results arrive as a second table. The difference is the current points minus
            // the recorded points. For example, opening 100 plus total 50 against a recorded 120
            // gives an after value of 150 and a difference of 30.
            sql2 += @"SELECT top 30
	a.VipCardID,a.VipCardCode,a.Bname,a.vipCardTypeID,d.integral as BeforeIntegral,
(a.BeginCent+totalCent)as AfterIntegral,(a.BeginCent+a.totalCent-d.integral) as Difference,b.TypeName
FROM
	nVipCardSign a
LEFT JOIN nVipCardSet b on a.VipCardTypeID=b.VipCardTypeID
LEFT JOIN EcShopUser c on a.VipCardID=c.CardID
LEFT JOIN EcShopIntegral d on a.VipCardID=d.cardID
where c.CardID is not NULL  
and d.ID is NOT NULL
and (a.BeginCent+a.totalCent)!=d.integral
 ORDER BY a.VipCardID DESC";
            System.Data.DataSet ds = db.GetDataSet(sql2);
            // Tables[0] holds the first query's rows, the members who have never been recorded.
            System.Data.DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    UserInfo model = new UserInfo();
                    model.UserID = dt.Rows[i]["VipCardID"].ToString();
                    model.UserCode = dt.Rows[i]["VipCardCode"].ToString();
                    model.UserName = dt.Rows[i]["Bname"].ToString();
                    model.UserCardTypeID = dt.Rows[i]["vipCardTypeID"].ToString();
                    model.UserCardType = dt.Rows[i]["TypeName"].ToString();
                    model.BeforeIntegral = ConvertHelper.ToDecimal(dt.Rows[i]["BeforeIntegral"].ToString());
                    model.AfterIntegral = ConvertHelper.ToDecimal(dt.Rows[i]["AfterIntegral"].ToString());
                    model.Difference = ConvertHelper.ToDecimal(dt.Rows[i]["Difference"].ToString());
                    list.Add(model);
                }
            }
            // Tables[1] holds the changed members, appended after the new ones, so the list can
            // hold up to 60 entries.
            System.Data.DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    UserInfo model = new UserInfo();
                    model.UserID = dt2.Rows[i]["VipCardID"].ToString();
                    model.UserCode = dt2.Rows[i]["VipCardCode"].ToString();
                    model.UserName = dt2.Rows[i]["Bname"].ToString();
                    model.UserCardTypeID = dt2.Rows[i]["vipCardTypeID"].ToString();
                    model.UserCardType = dt2.Rows[i]["TypeName"].ToString();
                    model.BeforeIntegral = ConvertHelper.ToDecimal(dt2.Rows[i]["BeforeIntegral"].ToString());
                    model.AfterIntegral = ConvertHelper.ToDecimal(dt2.Rows[i]["AfterIntegral"].ToString());
                    model.Difference = ConvertHelper.ToDecimal(dt2.Rows[i]["Difference"].ToString());
                    list.Add(model);
                }
            }
            
            return list;
        }
        #endregion
    }
}
