/*
 * Reads products, price tiers, unit ladders and customer price tracks from the ERP database and
 * turns them into ProductInfo and PriceTrack lists for the shop sync. Each method falls back to
 * DatabaseContext.GetSoftDB() when no connection is passed, runs raw SQL, and maps the returned
 * rows by column name. The EcShop* tables hold what was last uploaded, so most queries pick ERP
 * rows absent from them (new), present but with different values (changed), or still listed there
 * but gone from the ERP (to delete). The batch queries cap each result set with TOP, so one call
 * returns one slice of the work. GetSyncSoftProductsHand is the exception: it takes
 * caller-supplied ids, passes them through QuoteTypeIdList before they reach the SQL, and returns
 * every match.
 */
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_V90_SP6
{
    public class Product : Base.BaseProduct
    {
        #region 基础接口
        /// <summary>
        /// Builds the list of customer-specific prices to push. It runs one batch of two unioned
        /// queries, maps each row to a PriceTrack, and returns an empty list when the query fails
        /// or finds nothing.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // 声明往来单位对应价格组
            List<PriceTrack> lpt = new List<PriceTrack>();
            // 声明数据库连接
            DataTable dt = new DataTable();
            // Starts as an empty DataSet rather than null. If GetDataSet throws, ds still has zero
            // tables, the check below yields a null table, and the method returns an empty list
            // instead of failing.
            DataSet ds = new DataSet();
            // 查询语句
            string sql =
                @"SELECT DISTINCT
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
            // 使用执行SQL
            try
            {
                // The first branch takes up to 50 PriceTrack rows with no matching
                // EcShopPriceTrack entry. A match needs the same customer, product, stype and
                // unit. The branch keeps only base units (Rate=1) of products in
                // EcShopSyncUpLoadProducts, for customers in EcShopCustomer that are neither
                // deleted nor parents (soncount=0). The second branch takes up to 50 rows whose
                // stored EcShopPriceTrack sale price no longer equals PriceTrack, so a call can
                // return up to 100 rows.
                ds = db.GetDataSet(sql);
            }
            catch (System.Exception ex)
            {
                // The failure is logged and then swallowed, so the caller sees an empty list
                // rather than an exception.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            // 处理数据
            dt = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            // Covers both a failed query (no tables) and a query that found no rows. In either
            // case the list stays empty.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack spt = new PriceTrack();
                    // Calling ToString on a DBNull cell gives an empty string, so a null column
                    // becomes "" rather than throwing.
                    spt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    spt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    spt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    spt.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    spt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    spt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    spt.UnitID = dt.Rows[i]["uid"].ToString();
                    // Every row gets rate "1" and an empty unit name. The first branch only
                    // selects units whose PType_Units_Ext rate is 1.
                    spt.UnitRate = "1";
                    spt.UnitName = "";
                    // Contains compares items with PriceTrack's Equals, so duplicates are dropped
                    // only as far as that type defines equality.
                    if (!lpt.Contains(spt))
                    {
                        lpt.Add(spt);
                    }
                }
            }
            // Returns at most 100 items, one batch per call. Rows move out of the result once
            // EcShopPriceTrack is updated to match.
            return lpt;
        }

        /// <summary>
        /// Finds up to 20 EcShopPriceTrack rows with no matching PriceTrack row. A match needs the
        /// same customer, product, stype, unit id and unit rate, so a price that was removed, or
        /// whose unit or rate changed, comes back for deletion. ptype and btype are LEFT JOINed, so
        /// a row is still returned when the product or customer record is gone.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // 声明往来单位对应价格组
            List<PriceTrack> lpt = new List<PriceTrack>();
            // 查询语句
            string sql = @"
SELECT DISTINCT TOP 20
        pp.stypeid, pp.ptypeid, p.usercode, pp.btypeid,
        ISNULL(pp.costprice, 0) AS costprice,
        ISNULL(pp.SalePrice, 0) AS SalePrice, b.usercode AS busercode,
        pp.unitid AS uid, pp.UnitRate AS rate, pp.UnitName AS fullname
FROM    EcShopPriceTrack pp
        LEFT JOIN ptype p ON pp.PtypeID = p.typeId
        LEFT JOIN btype b ON pp.BtypeID = b.typeId
WHERE   NOT EXISTS ( SELECT TOP 1
                            1
                     FROM   Pricetrack a
                            LEFT JOIN PType_Units_Ext pu ON a.uid = pu.UnitsId
                            LEFT JOIN PType_Units pn ON a.UID = pn.UnitsId
                     WHERE  a.btypeid = pp.BtypeID
                            AND a.ptypeid = pp.PtypeID
                            AND a.Stypeid = pp.Stypeid
                            AND pn.UnitsId = pp.UnitID
                            AND pu.Rate = pp.UnitRate )
                ";

            // 处理数据
            DataTable dt = db.GetDataTable(sql);
            // This method has no try/catch, so a query failure propagates to the caller, unlike
            // Sync_PriceTrack.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack spt = new PriceTrack();
                    spt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    // When the LEFT JOIN to btype finds nothing, busercode is DBNull and becomes
                    // "".
                    spt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    spt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    spt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // DataRow column lookup falls back to a case-insensitive match, so "saleprice"
                    // and "SalePrice" read the same column. The second assignment below stores the
                    // same value again.
                    spt.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    spt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    spt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    spt.UnitID = dt.Rows[i]["uid"].ToString();
                    // Unit rate and name come from the stored EcShopPriceTrack row, so the delete
                    // request names exactly the unit that was uploaded.
                    spt.UnitRate = dt.Rows[i]["rate"].ToString();
                    // "FullName" resolves to the fullname alias through the same case-insensitive
                    // lookup.
                    spt.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!lpt.Contains(spt))
                    {
                        lpt.Add(spt);
                    }
                }
            }
            return lpt;
        }
        /// <summary>
        /// Collects products that need uploading, in two result sets. The first holds new products,
        /// never uploaded and not marked as deleted. The second holds uploaded products whose code
        /// or any price has changed. Each set is capped at 20 rows, so a call returns at most 40
        /// items, each with up to four unit levels.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Optional class filter. When si.productclassids is non-empty, products are limited to
            // parent classes listed in EcShopProductClass. The ids string itself is not put into
            // the SQL, and a null si throws here.
            string p_where = "";

            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                p_where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Selects products not yet in the upload table and not in the sync-delete table, so
            // deleted items are not re-sent as new.
            string p_where2 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";

            // Selects already-uploaded products whose stored code, market, cost, retail or any of
            // the ten tier prices differs from the current ERP values. Any single difference is
            // enough for the product to be picked.
            string p_where3 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";

            // 查询语句
            string sql =
                @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";
            // 使用执行SQL
            List<ProductInfo> pis = new List<ProductInfo>();
            // The same template is formatted twice, once with the "new" condition and once with
            // the "changed" condition, and the two are sent as one batch that returns two tables.
            // The template's trailing space after "order by a.usercode" keeps the joined
            // statements apart. When the class filter is set, {1} appends " and a.parid in(...)"
            // after the condition.
            DataSet ds = db.GetDataSet(string.Format(sql, p_where2, p_where) + string.Format(sql, p_where3, p_where));
            // Tables[0] holds the new products and Tables[1] the changed ones, in the order the
            // two statements were concatenated.
            DataTable dt = ds.Tables[0];
            // 处理数据
            int k = 0;
            while (k < dt.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt.Rows[k]["usercode"].ToString();
                pi.ProductName = dt.Rows[k]["fullname"].ToString();
                pi.Area = dt.Rows[k]["area"].ToString();
                pi.PComment = dt.Rows[k]["comment"].ToString();
                // The query wraps every price in ISNULL(...,0), so the converter always gets a
                // numeric string here, not an empty one.
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[k]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[k]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[k]["Mktprice"].ToString());
                pi.Standard = dt.Rows[k]["Standard"].ToString();
                pi.Type = dt.Rows[k]["type"].ToString();
                // Issues one extra query for each product row. The query reads that product's
                // units ordered by ascending rate, so row 0 is the smallest unit. The filter on
                // y.PtypeID drops units without an Ext row, making the LEFT JOIN act as an inner
                // join. Quotes in the id are doubled so the string literal stays intact.
                DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[k]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                // Defaults are set first, so levels the product lacks stay "" with rate "0".
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    // These are independent ifs, not else-ifs, so every level up to the row count
                    // is filled. For example, rows with rates 1, 6 and 24 give Unit = row 0,
                    // BigUnit at rate 6, BigUnit2 at rate 24, and BigUnit3 "" with rate "0". Rows
                    // past the fourth are ignored, and the base unit's own rate is not stored.
                    if (dt2.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 2)
                    {
                        pi.BigUnit = dt2.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dt2.Rows[1]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 1)
                    {
                        pi.Unit = dt2.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt.Rows[k]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[k]["PyCode"].ToString();
                pi.ShortName = dt.Rows[k]["name"].ToString();

                // Keeps the first product seen for each ProductNo. Products with the same code but
                // different typeid are collapsed into one.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;

            }
            // Maps the "changed" result set the same way. The shared ProductNo check also stops it
            // from adding a code already taken from the first set.
            DataTable dt3 = ds.Tables[1];
            // 处理数据
            k = 0;
            while (k < dt3.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt3.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt3.Rows[k]["usercode"].ToString();
                pi.ProductName = dt3.Rows[k]["fullname"].ToString();
                pi.Area = dt3.Rows[k]["area"].ToString();
                pi.PComment = dt3.Rows[k]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt3.Rows[k]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt3.Rows[k]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt3.Rows[k]["Mktprice"].ToString());
                pi.Standard = dt3.Rows[k]["Standard"].ToString();
                pi.Type = dt3.Rows[k]["type"].ToString();
                // Same per-product unit lookup and level filling as in the first loop.
                DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt3.Rows[k]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (dt2.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 2)
                    {
                        pi.BigUnit = dt2.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dt2.Rows[1]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 1)
                    {
                        pi.Unit = dt2.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt3.Rows[k]["EntryCode"].ToString();
                pi.PYCode = dt3.Rows[k]["PyCode"].ToString();
                pi.ShortName = dt3.Rows[k]["name"].ToString();

                // The ProductNo check spans both loops, because pis is shared between them.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;

            }
            return pis;
        }

        /// <summary>
        /// Returns up to 20 live, non-parent products listed in
        /// EcShopSyncUpLoadProducts_SyncDelete, mapped like Sync_Products so the shop side can act
        /// on them. si is not used. There is no try/catch, so a query failure reaches the caller.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // 查询语句
            string sql =
                @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
            isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            // 使用执行SQL
            DataTable dt = db.GetDataTable(sql);
            // Unlike the other methods, this query does not select market or cost price, so those
            // ProductInfo fields are left unset.
            List<ProductInfo> pis = new List<ProductInfo>();
            // 处理数据
            int k = 0;
            while (k < dt.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt.Rows[k]["usercode"].ToString();
                pi.ProductName = dt.Rows[k]["fullname"].ToString();
                pi.Area = dt.Rows[k]["area"].ToString();
                pi.PComment = dt.Rows[k]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[k]["RetailPrice"].ToString());
                pi.Standard = dt.Rows[k]["Standard"].ToString();
                pi.Type = dt.Rows[k]["type"].ToString();
                // Same one-query-per-product unit lookup as Sync_Products, ordered by ascending
                // rate.
                DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[k]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                // Fills as many unit levels as rows exist, up to four. Missing levels keep the ""
                // or "0" defaults set above.
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (dt2.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 2)
                    {
                        pi.BigUnit = dt2.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dt2.Rows[1]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 1)
                    {
                        pi.Unit = dt2.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt.Rows[k]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[k]["PyCode"].ToString();
                pi.ShortName = dt.Rows[k]["name"].ToString();
                // Keeps the first row for each ProductNo.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;
            }
            return pis;
        }
        #endregion
        #region 企业查询
        /// <summary>
        /// Price-only sync for products already in EcShopSyncUpLoadProducts. The first set holds
        /// products not yet in EcShopSyncUpLoadProductsPrice. The second holds those whose stored
        /// cost, retail or tier prices differ from PType_Price. Each set is capped at 20, and only
        /// id, code, name and prices are filled.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Same class filter as Sync_Products. It is active whenever si.productclassids is
            // non-empty.
            string p_where = "";

            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                p_where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // The "new" set, for products whose prices have never been recorded in the price
            // table.
            string p_where2 = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";

            // The "changed" set. Unlike Sync_Products, it ignores product code and market price,
            // and compares cost, retail and the ten tiers only.
            string p_where3 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // 查询语句
            string sql =
                @"select  top 20 a.usercode,a.typeid,isnull(d.PreBuyPrice1,0) as CostPrice,a.fullname,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            // 使用执行SQL
            List<ProductInfo> pis = new List<ProductInfo>();
            // Two formatted copies of the template are sent as one batch, giving Tables[0] (new)
            // and Tables[1] (changed).
            DataSet ds = db.GetDataSet(string.Format(sql, p_where2, p_where) + string.Format(sql, p_where3, p_where));
            DataTable dt = ds.Tables[0];
            // 处理数据
            int k = 0;
            while (k < dt.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt.Rows[k]["usercode"].ToString();
                pi.ProductName = dt.Rows[k]["fullname"].ToString();
                // All prices come through ISNULL(...,0), so a missing price is sent as 0.
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[k]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[k]["CostPrice"].ToString());
                // The first occurrence of a ProductNo wins, across both result sets.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;
            }

            // Maps the "changed" set into the same list. Codes already added from the first set
            // are skipped.
            DataTable dt3 = ds.Tables[1];
            // 处理数据
            k = 0;
            while (k < dt3.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt3.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt3.Rows[k]["usercode"].ToString();
                pi.ProductName = dt3.Rows[k]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt3.Rows[k]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt3.Rows[k]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt3.Rows[k]["CostPrice"].ToString());
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;
            }
            return pis;
        }
        #endregion
        #region 第二版同步商品_不带权限
        /// <summary>
        /// Manual sync of chosen products, with no TOP limit. A null or empty ptypeids, or "-1",
        /// returns every live, non-parent product except typeid '00000'. Otherwise only the listed
        /// type ids are returned, and any malformed id makes the result empty. Mapping and unit
        /// levels match Sync_Products.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            // 底层查询
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string p_wh = "";
            // "-1" is treated the same as no list, so no typeid filter is added.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // Turns the raw comma list into quoted SQL literals. A null result means some id
                // failed the character check.
                string idList = QuoteTypeIdList(ptypeids);
                // A rejected list becomes "and 1=0", which returns no rows rather than falling
                // back to all products.
                if (idList != null)
                    p_wh = "and  a.typeid in (" + idList + ")";
                else
                    p_wh = "and 1=0";
            }
            // 查询语句
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' 
  " + p_wh + " order by a.usercode ";

            // 使用执行SQL
            DataTable dt = db.GetDataTable(sql);
            // Rows are ordered by usercode, and the first row per ProductNo is kept.
            List<ProductInfo> pis = new List<ProductInfo>();
            // 处理数据
            int k = 0;
            while (k < dt.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();

                pi.ProductID = dt.Rows[k]["typeid"].ToString();
                pi.ProductNo = dt.Rows[k]["usercode"].ToString();
                pi.ProductName = dt.Rows[k]["fullname"].ToString();
                pi.Area = dt.Rows[k]["area"].ToString();
                pi.PComment = dt.Rows[k]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[k]["PreSalePrice10"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[k]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[k]["Mktprice"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[k]["RetailPrice"].ToString());
                pi.Standard = dt.Rows[k]["Standard"].ToString();
                pi.Type = dt.Rows[k]["type"].ToString();
                // One extra query per product reads its units by ascending rate. For a large list
                // this means one round trip per row.
                DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[k]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                // Fills Unit, then BigUnit to BigUnit3 with their rates, from the first four unit
                // rows.
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (dt2.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 2)
                    {
                        pi.BigUnit = dt2.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dt2.Rows[1]["rate"].ToString();
                    }
                    if (dt2.Rows.Count >= 1)
                    {
                        pi.Unit = dt2.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt.Rows[k]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[k]["PyCode"].ToString();
                pi.ShortName = dt.Rows[k]["name"].ToString();
                // Duplicates by ProductNo are dropped, keeping the first in usercode order.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
                k++;

            }
            return pis;
        }

        /// <summary>
        /// Validates and re-quotes a comma-separated id list for an IN clause. Each part is trimmed
        /// and stripped of one surrounding pair of single quotes, and must then contain only ASCII
        /// letters, digits or underscores. For example, "A01, 'B_2'" becomes "'A01','B_2'", while
        /// "A01;B" or a trailing comma ("A01,") returns null for the whole list.
        /// </summary>
        private static string QuoteTypeIdList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string part in ids.Split(','))
            {
                string id = part.Trim();
                // The length check stops a lone "'" from being stripped to nothing. Such a part
                // then fails the pattern below.
                if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    id = id.Substring(1, id.Length - 2);
                // A single bad part rejects the whole list. Empty parts also fail, because the
                // pattern needs at least one character.
                if (!Regex.IsMatch(id, @"^[0-9A-Za-z_]+$"))
                    return null;
                items.Add("'" + id + "'");
            }
            // Every id gets its own quotes here, so the result can be placed directly inside "in
            // (...)".
            return string.Join(",", items.ToArray());
        }
        #endregion
    }
}
