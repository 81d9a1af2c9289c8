/*
 * Reads the local ERP database and builds the lists that the shop sync pushes out. These lists are
 * customer price rows that are new, changed or gone; products that are new, changed or queued for
 * removal; price-only changes; and a hand-picked product set. Each method falls back to the soft
 * database when no connection is passed, runs one SQL text (two result sets where it splits
 * never-sent rows from changed ones), and maps each row into a PriceTrack or ProductInfo model.
 * Change detection compares live ERP tables with the EcShop* snapshot tables; nothing here writes
 * to them, so a row keeps matching until those tables change. Most queries are capped with TOP, so
 * one call returns a batch; the hand sync has no cap.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91
{
    /// <summary>
    /// ERP-specific overrides of the base product sync; the class holds no fields and keeps no
    /// state between calls, and every query it runs is a SELECT.
    /// </summary>
    public class Product : Raldalin.Business.SyncDo.Software.ERP.Base.BaseProduct
    {

        #region 商品价格

        /// <summary>
        /// 获取本地软件商品价格更改商品
        /// </summary>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.PriceTrack> Sync_PriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db means the default soft database is used, so a caller can either share one
            // open connection across calls or pass null.
            if (null == db) db = DatabaseContext.GetSoftDB();

            List<Raldalin.Models.Model.PriceTrack> ProductPrice = new List<Raldalin.Models.Model.PriceTrack>();
            DataTable dt = new DataTable();
            // This empty DataSet is what remains if the query throws, so the table check below
            // sees zero tables and the method returns an empty list instead of failing.
            DataSet ds = new DataSet();
            // Two halves, each capped at 50 rows, so one call returns at most 100. The first finds
            // PriceTrack rows with no EcShopPriceTrack snapshot yet, limited to base units
            // (Rate=1), customers in EcShopCustomer, uploaded products and non-deleted leaf btype
            // records. The second finds rows whose snapshot exists for the same btype, ptype,
            // stype and unit but with a different sale price. Both halves must keep the same eight
            // columns in the same order for UNION ALL.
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
            // Only the query is guarded; a failure is logged under the caption GetAllPriceTrack
            // with the exception message, and the method then goes on with whatever ds holds.
            try
            {
                ds = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.ERROR);
            }
            // A null result or one with no tables gives dt = null and the mapping loop is skipped,
            // so the caller gets an empty list.
            dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.PriceTrack pi = new Raldalin.Models.Model.PriceTrack();
                    pi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pi.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pi.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pi.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // The sale price stays as the text of the SQL value; isnull in the query turns
                    // a missing price into 0.
                    pi.SalePrice = dt.Rows[i]["SalePrice"].ToString();

                    pi.UnitID = dt.Rows[i]["uid"].ToString();
                    // The rate is set to 1 to match the first half's Rate=1 unit join, and the
                    // unit name is left empty; neither is read from the row.
                    pi.UnitRate = "1";
                    pi.UnitName = "";
                    // List.Contains uses PriceTrack's own Equals, so how duplicates collapse
                    // depends on that type; DISTINCT in the SQL already drops identical rows
                    // within each half.
                    if (!ProductPrice.Contains(pi))
                    {
                        ProductPrice.Add(pi);
                    }
                }
            }
            return ProductPrice;

        }

        /// <summary>
        /// 获取本地软件删除的商品价格加载到ERP
        /// </summary>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.PriceTrack> Sync_DelPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // Same null-db fallback as Sync_PriceTrack, but there is no try/catch here, so an
            // exception from the query is not caught in this method and reaches the caller.
            if (null == db) db = DatabaseContext.GetSoftDB();

            List<Raldalin.Models.Model.PriceTrack> ProductPrice = new List<Raldalin.Models.Model.PriceTrack>();
            // Works from the snapshot side. It returns up to 20 EcShopPriceTrack rows for which no
            // PriceTrack row has the same btype, ptype, stype, unit id and unit rate. Because the
            // rate is part of the match, changing a unit's rate in the ERP also makes the old
            // snapshot row appear here. The left joins to ptype and btype keep snapshot rows whose
            // product or customer record is gone; their usercode columns then come back as NULL.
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
            DataTable dt = db.GetDataTable(sql);
            // A null table or one with no rows returns the empty list.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.PriceTrack pi = new Raldalin.Models.Model.PriceTrack();
                    pi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    // NULL columns from the left joins become empty strings, because
                    // DBNull.ToString() returns an empty string.
                    pi.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pi.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // DataRow column lookup by name ignores case, so saleprice, SalePrice and
                    // FullName resolve to the query's SalePrice and fullname columns.
                    pi.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    pi.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pi.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pi.UnitID = dt.Rows[i]["uid"].ToString();
                    // Unit id, rate and name are read from the snapshot row, not from the ERP unit
                    // tables.
                    pi.UnitRate = dt.Rows[i]["rate"].ToString();
                    pi.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!ProductPrice.Contains(pi))
                    {
                        ProductPrice.Add(pi);
                    }
                }
            }
            return ProductPrice;

        }
        #endregion


        #region 获取同步更新的商品\关闭未打开网店同步项的商品\特价促销


        /// <summary>
        /// Returns up to 40 products in two batches. The first batch is products never uploaded and
        /// not queued for deletion. The second is uploaded products whose code or any price differs
        /// from the EcShopSyncUpLoadProducts snapshot. Each product also gets up to four unit names
        /// and rates from its own extra query, so one call runs up to 41 queries.
        /// </summary>
        public override List<Raldalin.Models.Model.ProductInfo> Sync_Products(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            if (null == db) db = DatabaseContext.GetSoftDB();

            string strproductclassids = "";
            // Only whether productclassids is set matters; its value is not used, and the filter
            // limits a.parid to the class IDs stored in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))//过滤商品类型
            {
                strproductclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // where1 picks products that have no upload snapshot row and are not on the
            // sync-delete list.
            string where1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // where2 picks products whose snapshot row differs from live data in user code, top
            // sale price, first purchase price, retail price or any of the ten preset sale prices.
            // With plain != in SQL, a NULL on either side does not count as a difference for that
            // column.
            string where2 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // The template is formatted once per filter, and the two SELECTs are sent as one
            // batch; the trailing space after order by a.usercode separates them when the strings
            // are joined. Each SELECT takes only non-deleted leaf products with a PType_Price row,
            // capped at 20. Because the text goes through string.Format, any literal brace added
            // to it must be doubled.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";
            List<Raldalin.Models.Model.ProductInfo> Products = new List<Raldalin.Models.Model.ProductInfo>();
            // Tables[0] holds the where1 result and Tables[1] the where2 result, in the order the
            // two statements were concatenated.
            DataSet ds = db.GetDataSet(string.Format(sql, where1, strproductclassids) + string.Format(sql, where2, strproductclassids));

            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();

                // Units are ordered by rate, so row 0 is taken as
                // the base unit and rows 1 to 3 as bigger units with their rates. With more than
                // four units, the rest are dropped. The typeid is quoted with doubled apostrophes.
                DataTable dtb = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                // Defaults for products with fewer than four units: names stay empty and rates
                // stay "0", so a product with a single unit fills only Unit.
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtb != null && dtb.Rows.Count > 0)
                {
                    // Example: units piece (rate 1), box (12) and case (48) give Unit piece,
                    // BigUnit box with UnitRate 12, and BigUnit2 case with UnitRate2 48, while
                    // BigUnit3 stays empty and UnitRate3 stays 0. The checks run from four down to
                    // one, but each writes different fields, so their order does not change the
                    // result.
                    if (dtb.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtb.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtb.Rows[3]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtb.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtb.Rows[2]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtb.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtb.Rows[1]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 1)
                    {
                        pi.Unit = dtb.Rows[0]["fullname"].ToString();
                    }
                }

                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();

                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Dedup is by ProductNo and the first row wins; the never-uploaded batch is read
                // first, so a user code found in both batches keeps its where1 version.
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }
            // Second result set, the changed products, mapped the same way and added to the same
            // list, so each row is checked against codes already taken.
            DataTable dta = ds.Tables[1];
            for (int i = 0; i < dta.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dta.Rows[i]["typeid"].ToString();
                pi.ProductNo = dta.Rows[i]["usercode"].ToString();
                pi.ProductName = dta.Rows[i]["fullname"].ToString();
                pi.Area = dta.Rows[i]["area"].ToString();
                pi.PComment = dta.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dta.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dta.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dta.Rows[i]["Mktprice"].ToString());
                pi.Standard = dta.Rows[i]["Standard"].ToString();
                pi.Type = dta.Rows[i]["type"].ToString();

                // Same per-product unit lookup and slot filling as for the first batch.
                DataTable dtb = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dta.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtb != null && dtb.Rows.Count > 0)
                {
                    if (dtb.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtb.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtb.Rows[3]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtb.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtb.Rows[2]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtb.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtb.Rows[1]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 1)
                    {
                        pi.Unit = dtb.Rows[0]["fullname"].ToString();
                    }
                }

                pi.BarCode = dta.Rows[i]["EntryCode"].ToString();

                pi.PYCode = dta.Rows[i]["PyCode"].ToString();
                pi.ShortName = dta.Rows[i]["name"].ToString();
                // A changed product whose user code was already added from the first batch is
                // skipped here.
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }

            return Products;
        }

        /// <summary>
        /// 关闭未打开网店全部同步选择键的商品触发删除
        /// </summary>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.ProductInfo> Sync_DelProducts_UnOpenSync(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // Returns up to 20 live leaf products listed in EcShopSyncUpLoadProducts_SyncDelete,
            // mapped like Sync_Products so the caller has full product data for the removal. No
            // class filter applies here, and there is a single batch.
            if (null == db) db = DatabaseContext.GetSoftDB();

            // This query selects neither TopSalePrice nor PreBuyPrice1, so MktPrice and CostPrice
            // are not set on these models.
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
            isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            List<Raldalin.Models.Model.ProductInfo> Products = new List<Raldalin.Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();

                // Same unit lookup as Sync_Products: units in ascending rate order, filling up to
                // four slots.
                DataTable dtb = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtb != null && dtb.Rows.Count > 0)
                {
                    if (dtb.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtb.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtb.Rows[3]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtb.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtb.Rows[2]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtb.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtb.Rows[1]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 1)
                    {
                        pi.Unit = dtb.Rows[0]["fullname"].ToString();
                    }
                }

                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();

                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Dedup by ProductNo, first row wins; rows come ordered by user code.
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }
            return Products;
        }
        #endregion

        #region 只修改价格的商品

        /// <summary>
        /// Price-only sync for products already in EcShopSyncUpLoadProducts. It returns up to 20
        /// that have no row in the price snapshot table, then up to 20 whose cost, retail or preset
        /// prices differ from that snapshot. Only ID, code, name and prices are filled; units and
        /// descriptive fields are not read, so no extra queries run per product.
        /// </summary>
        public override List<Raldalin.Models.Model.ProductInfo> Sync_Price(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            if (null == db) db = DatabaseContext.GetSoftDB();

            string strproductclassids = "";
            // Same class filter as Sync_Products: whether productclassids is set switches on the
            // EcShopProductClass restriction.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))//过滤商品类型
            {
                strproductclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            string where1 = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Unlike where2 in Sync_Products, this compares only prices, not user code or top sale
            // price, and it reads EcShopSyncUpLoadProductsPrice instead of the product snapshot.
            string where2 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // Shared by both batches. It requires the product to be in the upload snapshot
            // already. As in Sync_Products, the trailing space lets the two formatted statements
            // run as one batch.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            List<Raldalin.Models.Model.ProductInfo> Products = new List<Raldalin.Models.Model.ProductInfo>();
            DataSet ds = db.GetDataSet(string.Format(sql, where1, strproductclassids) + string.Format(sql, where2, strproductclassids));

            // Tables[0] is the batch with no price snapshot, Tables[1] the batch with changed
            // prices.
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                // Dedup by ProductNo across both batches; the first occurrence is kept.
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }
            DataTable dta = ds.Tables[1];
            for (int i = 0; i < dta.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dta.Rows[i]["typeid"].ToString();
                pi.ProductNo = dta.Rows[i]["usercode"].ToString();
                pi.ProductName = dta.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dta.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dta.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dta.Rows[i]["CostPrice"].ToString());
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }

            return Products;
        }

        #endregion

        #region 手动同步商品

        /// <summary>
        /// Hand-triggered sync. With ptypeids null, empty or "-1" it returns every live leaf
        /// product with no row cap; otherwise it returns only the listed type IDs. No snapshot
        /// comparison or class filter is applied, and each product still costs one extra unit
        /// query.
        /// </summary>
        public override List<Raldalin.Models.Model.ProductInfo> GetSyncSoftProductsHand(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si, string ptypeids)
        {
            if (null == db) db = DatabaseContext.GetSoftDB();

            string wherestr = "";

            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")//同步指定商品ID
            {
                // ToTypeIdList turns the input into quoted, escaped literals; for example
                // 1001,1002 yields and  a.typeid in ('1001','1002').
                wherestr = "and  a.typeid in (" + ToTypeIdList(ptypeids) + ")";
            }

            // There is no TOP here, so the row count and the number of unit queries both grow with
            // the product table when no IDs are given.
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' 
  " + wherestr + " order by a.usercode ";

            List<Raldalin.Models.Model.ProductInfo> Products = new List<Raldalin.Models.Model.ProductInfo>();
            DataTable dt = db.GetDataTable(sql);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();

                // Same unit lookup and slot filling as in Sync_Products.
                DataTable dtb = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtb != null && dtb.Rows.Count > 0)
                {
                    if (dtb.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtb.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtb.Rows[3]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtb.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtb.Rows[2]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtb.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtb.Rows[1]["rate"].ToString();
                    }
                    if (dtb.Rows.Count >= 1)
                    {
                        pi.Unit = dtb.Rows[0]["fullname"].ToString();
                    }
                }

                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();

                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Dedup by ProductNo, as in the automatic sync methods.
                if (!Products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    Products.Add(pi);
                }
            }
            return Products;
        }

        /// <summary>
        /// Turns a comma-separated ID list into SQL string literals. Each part is trimmed. If a
        /// part is already wrapped in apostrophes, the wrapper is removed and doubled apostrophes
        /// inside are undone; then every apostrophe is doubled and the value is wrapped again.
        /// Example: 1001, '10''02' ,x gives '1001','10''02','x', so quoted and bare input produce
        /// the same literal.
        /// </summary>
        private static string ToTypeIdList(string ptypeids)
        {
            List<string> ids = new List<string>();
            foreach (string part in ptypeids.Split(','))
            {
                string id = part.Trim();
                // The length check keeps a lone apostrophe from counting as both the opening and
                // the closing quote.
                if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                {
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                }
                // An unquoted apostrophe is escaped too: 10'02 becomes '10''02'.
                ids.Add("'" + id.Replace("'", "''") + "'");
            }
            // Parts are joined with commas and no spaces, in input order, and duplicates are not
            // removed.
            return string.Join(",", ids.ToArray());
        }

        #endregion
    }
}
