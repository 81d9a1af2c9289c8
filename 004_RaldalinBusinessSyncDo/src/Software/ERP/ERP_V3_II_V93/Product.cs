/*
 * Overrides both price-tracking queries of the inherited product sync, each reading rows from the
 * given database, or from DatabaseContext.GetSoftDB when null is passed, and turning every row
 * into a string-valued PriceTrack. Sync_PriceTrack returns customer prices missing from
 * EcShopPriceTrack plus prices that differ from it, while Sync_DelPriceTrack returns
 * EcShopPriceTrack rows that no longer have a matching PriceTrack entry. The two methods share no
 * state and build a new list on every call.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using DataTable = System.Data.DataTable;
using DataSet = System.Data.DataSet;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V93
{

    /// <summary>
    /// 商品,继承了从ERPA8系统的商品同步
    /// 商品资料同步方法最好都写到这里
    /// 商品定价补充了单位
    /// 
    /// </summary>
    public class Product : ERP_A8_V93.Product
    {
        #region 商品定价
        /// <summary>
        /// 同步客户商品专销价格
        /// 商品资料补充了单位
        /// </summary>
        /// <param name="si"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            //默认软件库数据提取
            db = db ?? DatabaseContext.GetSoftDB();
            // Stays empty and is still returned when the query fails or yields no rows.
            List<PriceTrack> list = new List<PriceTrack>();

            DataTable dt = new DataTable();
            // If GetDataSet throws, ds remains this empty DataSet with zero tables, so dt becomes
            // null below and an empty list is returned.
            DataSet ds = new DataSet();
            // The first branch takes up to 50 PriceTrack rows for customers in EcShopCustomer and
            // products in EcShopSyncUpLoadProducts. It keeps only units with Rate 1 and
            // non-deleted customers with soncount 0, and only rows with no EcShopPriceTrack entry
            // for the same customer, product, stype and unit. The second branch takes up to 50
            // rows whose SalePrice differs from the stored entry, using its stored codes, so UNION
            // ALL gives at most 100 rows.
            string sql = @"SELECT DISTINCT
	TOP 50 pp.stypeid,
	pp.ptypeid,
	p.usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode,
	pp.uid
FROM
	PriceTrack pp
  JOIN ptype p on pp.ptypeid = p.typeid
	JOIN btype b on pp.btypeid = b.typeid
	JOIN PType_Units_Ext pu on pp.uid = pu.UnitsId and pp.ptypeid = pu.ptypeid and pu.Rate=1
  join EcShopCustomer ec on ec.CardID=pp.BtypeID
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.PtypeID
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid	AND ept.stypeid = pp.stypeid	AND ept.unitid = pp.uid
WHERE
 ept.btypeid is NULL 
AND b.deleted = 0
AND b.soncount = 0
UNION ALL
SELECT DISTINCT
 top 50	pp.stypeid,
	pp.ptypeid,
	c.pusercode as usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode,
	pp.uid
FROM
	PriceTrack pp
  join EcShopPriceTrack c on  c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.PtypeID = pp.ptypeId	AND c.Stypeid = pp.Stypeid	AND c.unitid = pp.uid
;";
            // A failed query is logged as an error under the caption GetAllPriceTrack and then
            // swallowed, so callers see an empty list instead of an exception.
            try
            {
                ds = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString(); //商品内码
                    m.BUserCode = dt.Rows[i]["busercode"].ToString(); //客户编号
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString(); //客户内码
                    m.Stypeid = dt.Rows[i]["stypeid"].ToString();//软件客户群内码
                    m.ProductNo = dt.Rows[i]["usercode"].ToString(); //商品编号
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString(); //专销价格
                    m.UnitID = dt.Rows[i]["uid"].ToString();
                    // The query only joins units whose Rate is 1, so the rate is fixed to "1" and
                    // no unit name is read.
                    m.UnitRate = "1";
                    m.UnitName = "";

                    // List.Contains uses PriceTrack's Equals, so whether repeated rows are skipped
                    // depends on how PriceTrack defines equality.
                    if (!list.Contains(m))
                    {
                        list.Add(m);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 同步客户商品专销价格
        /// 商品同步方法,实现从同某库同步到电商库的操作
        /// 商品资料补充了单位
        /// </summary>
        /// <param name="si"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            //默认软件库数据提取
            db = db ?? DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // Takes up to 20 EcShopPriceTrack rows with no PriceTrack row for the same customer,
            // product, stype and unit id whose unit rate equals the stored UnitRate. For example,
            // a stored row with rate 12 is returned once PriceTrack no longer has that unit at
            // rate 12. Because ptype and btype are left-joined, their codes may be NULL, and
            // DBNull.ToString gives an empty string.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                ,pp.unitid AS uid,pp.UnitRate AS rate,pp.UnitName AS fullname
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1
                    FROM Pricetrack a  
					left join PType_Units_Ext pu ON a.uid=pu.UnitsId 
					LEFT JOIN PType_Units pn on a.UID=pn.UnitsId
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pn.UnitsId = pp.UnitID
					AND pu.Rate=pp.UnitRate)
                ";

            // Unlike Sync_PriceTrack, there is no try/catch here, so a query error propagates to
            // the caller.
            var dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString(); //商品内码
                    m.BUserCode = dt.Rows[i]["busercode"].ToString(); //客户编号
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString(); //客户内码
                    m.ProductNo = dt.Rows[i]["usercode"].ToString(); //商品编号
                    m.SalePrice = dt.Rows[i]["saleprice"].ToString(); //专销价格
                    m.Stypeid = dt.Rows[i]["Stypeid"].ToString(); //软件客户群内码
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString(); //专销价格
                    m.UnitID = dt.Rows[i]["uid"].ToString();
                    // Rate and unit name come from the stored EcShopPriceTrack row. DataRow lookup
                    // falls back to a case-insensitive match, so "FullName" finds the fullname
                    // alias.
                    m.UnitRate = dt.Rows[i]["rate"].ToString();
                    m.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!list.Contains(m))
                    {
                        list.Add(m);
                    }
                }
            }
            return list;
        }
        #endregion
    }
}
