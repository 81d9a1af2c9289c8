/*
 * Reads product, price and customer price-track data from the ERP database and turns the rows into
 * PriceTrack and ProductInfo lists for syncing to a shop. Each method takes an IDataBase, falling
 * back to DatabaseContext.GetSoftDB() when it is null, then runs one SQL batch, maps columns by
 * name and skips duplicates before returning. The Ec* tables hold what has already been uploaded,
 * so the queries compare live ERP rows against them to find new, changed or removed records. Every
 * method except the hand-picked lookup caps its rows with TOP, so one call returns a bounded
 * batch. The product methods that fill unit fields run one more query per product to read its
 * units and rates.
 */
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V92
{
    /// <summary>
    /// Implements the BaseProduct sync hooks for this ERP schema. It has no fields, so each call
    /// depends only on its arguments and the database contents.
    /// </summary>
    public class Product : Base.BaseProduct
    {

        /// <summary>
        /// Returns customer price-track rows to push to the shop. These are rows the shop has never
        /// received, plus rows whose sale price differs from the stored copy. Query failures are
        /// logged and yield an empty list rather than an exception.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db is replaced by the default ERP connection, so callers may pass null. Every
            // method in this class starts the same way.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            List<PriceTrack> pts = new List<PriceTrack>();
            DataTable dt = new DataTable();
            // The first SELECT takes up to 50 PriceTrack rows with no EcShopPriceTrack match on
            // customer, product, stype and unit. It keeps only live leaf customers (deleted = 0,
            // soncount = 0) that are shop customers, products already uploaded, and units whose
            // Ext rate is 1. The second SELECT takes up to 50 rows whose stored sale price
            // differs, reading the product and customer codes from the stored copy. UNION ALL
            // keeps both, so one call can return up to 100 rows before de-duplication.
            string q = @"SELECT DISTINCT
	top 50 pp.stypeid,
	pp.ptypeid,
	p.usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode,
	pp.uid
FROM
	PriceTrack pp
	JOIN ptype p ON pp.PtypeID = p.typeId
  JOIN btype b ON pp.BtypeID = b.typeId
  JOIN EcShopCustomer ecc ON pp.BtypeID = ecc.CardID
  JOIN EcShopSyncUpLoadProducts ecp ON pp.PtypeID = ecp.PtypeID
  JOIN PType_Units_Ext pu ON pp.ptypeid = pu.ptypeid AND pp.UID = pu.UnitsId AND pu.Rate = 1
  LEFT JOIN EcShopPriceTrack ept ON ept.btypeid = pp.BtypeID AND ept.ptypeid = pp.PtypeID AND ept.stypeid = pp.stypeid and ept.unitid = pp.uid
WHERE
ept.BtypeID is NULL
and b.deleted = 0
AND b.soncount = 0
UNION ALL
SELECT DISTINCT
	top 50 pp.stypeid,
	pp.ptypeid,
	c.pusercode as usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode,
	pp.uid
FROM
	PriceTrack pp
  JOIN EcShopPriceTrack c on c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.PtypeID = pp.ptypeId	AND c.Stypeid = pp.Stypeid	AND c.unitid = pp.uid;
";
            // Starting with an empty DataSet means a thrown query leaves ds with zero tables. The
            // check below then sees no table and the method returns an empty list.
            DataSet ds = new DataSet();
            try
            {
                ds = db.GetDataSet(q);
            }
            catch (Exception ex)
            {
                // The error is only logged, under the caption GetAllPriceTrack. Control then falls
                // through to the table check, which finds no data.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
            }
            // Covers both a null result from GetDataSet and a result with no tables, so dt is null
            // in either case.
            dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    // ToString() on a DBNull value gives an empty string, so a null column becomes
                    // "" rather than throwing.
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = dt.Rows[i]["uid"].ToString();
                    // Hard-coded to 1, matching the first query half, which joins only unit rows
                    // with Rate = 1.
                    pt.UnitRate = "1";
                    // Neither query half selects a unit name, so the name is left empty.
                    pt.UnitName = "";
                    // List.Contains uses PriceTrack's Equals. Whether two rows with the same
                    // values count as duplicates therefore depends on how that type defines
                    // equality.
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            return pts;
        }


        /// <summary>
        /// 获取客户价格表需要删除的价目表（商城中有，ERP中没有）
        /// eg:     price1(1, 1), price2(2,1), price3(3, 1)  如果erp中有 price1, price2（那么price3需要删除） 
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // Finds shop-side price rows that no longer have a PriceTrack match. It compares
            // customer, product, stype, unit id and unit rate, and returns at most 20. ptype and
            // btype are LEFT JOINed, so a row survives even when its product or customer is gone;
            // its usercode and busercode then come back as "" through DBNull.ToString(). For
            // example, a stored row for unit 3 at rate 12 is returned once the ERP no longer has
            // that unit at that rate for the same customer and product.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            List<PriceTrack> pts = new List<PriceTrack>();
            string q = @"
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

            // Unlike Sync_PriceTrack, this call has no try/catch, so a query failure propagates to
            // the caller.
            DataTable dt = db.GetDataTable(q);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // DataRow lookups by column name ignore case, so "saleprice", "Stypeid" and
                    // "FullName" match the aliases in the query.
                    pt.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    pt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = dt.Rows[i]["uid"].ToString();
                    // Rate and name come from the stored shop row, not from the ERP unit tables,
                    // because the matching ERP unit may no longer exist.
                    pt.UnitRate = dt.Rows[i]["rate"].ToString();
                    pt.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            return pts;
        }


        /// <summary>
        /// 获取需要添加的商品
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // Returns up to 20 products never uploaded and up to 20 uploaded products whose code
            // or prices changed. Both sets are fully mapped, including unit data. Both come from
            // one batch of two SELECTs that share a template and differ only in their filter.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string ProductClass = "";
            // The class filter is switched on only by productclassids being non-empty. The filter
            // itself reads the ids from the EcShopProductClass table, not from the string.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                ProductClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            string sf = "";
            // Only for this exact AppKey/AppSecret pair does a changed full name or Standard also
            // count as a product change. For any other shop only the code and price comparisons in
            // the update filter apply.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                sf = " c.ProductName!=a.fullname or   c.Standard!=a.Standard or";
            }
            else
            {
                sf = "";
            }
            // Selects products that are not in the upload table and not in the sync-delete table,
            // i.e. ones never sent and not marked as removed from the shop.
            string w = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) " +
                "and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";

            // Selects uploaded products whose stored copy c differs from the live data. It
            // compares the optional name/standard test, the product code, the top sale price, the
            // first purchase price, the retail price, or any of the ten preset sale prices.
            string up = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (" + sf + @" c.productno!=a.usercode 
or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2
or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7
or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";

            // Template with {0} for the new-or-changed filter and {1} for the optional class
            // filter. It takes live (deleted = 0), leaf (soncount = 0) products, excludes the
            // '00000' id, and orders by usercode. ISNULL turns missing prices into 0, so the
            // decimal conversions below always see a value.
            string s = @"
select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";


            List<ProductInfo> pis = new List<ProductInfo>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            // Both SELECTs go in one batch, so the returned DataSet is expected to hold two
            // tables: Tables[0] for new products and Tables[1] for changed ones.
            ds = db.GetDataSet(string.Format(s, w, ProductClass) + ";"
               + string.Format(s, up, ProductClass));
            // First table: products not yet uploaded.
            dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();

                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.Area = dt.Rows[i]["area"].ToString();
                    pi.PComment = dt.Rows[i]["comment"].ToString();

                    // Each price arrives as a string from ToString() and goes through
                    // ConvertHelper.ToDecimal, so its parsing rules decide the decimal value.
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

                    // Reads every unit of the product, one extra query per row. Units are ordered
                    // by rate, so the base unit comes first and larger units follow.
                    DataTable ext = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate");
                    // Unit fields start empty and rates start at "0". A product with no unit rows,
                    // or fewer than four, keeps these defaults in the unused slots.
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ext != null && ext.Rows.Count > 0)
                    {
                        // Rows map to slots by position after the rate ordering. For example,
                        // units with rates 1, 6 and 24 give Unit from row 0, BigUnit with rate
                        // "6", BigUnit2 with rate "24", while BigUnit3 stays "" with rate "0".
                        // Rows beyond the fourth are ignored.
                        if (ext.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ext.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ext.Rows[3]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ext.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ext.Rows[2]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 2)
                        {
                            pi.BigUnit = ext.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ext.Rows[1]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 1)
                        {
                            // The base unit's rate is not copied; only its name is stored.
                            pi.Unit = ext.Rows[0]["fullname"].ToString();
                        }
                    }


                    // EntryCode is used as the barcode and name as the short name.
                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();

                    // Products are de-duplicated by ProductNo, not by id. If two ERP products
                    // share a usercode, only the first one in the table is kept.
                    if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pis.Add(pi);
                    }
                }
            }


            // Second table: uploaded products whose code or prices changed. It is mapped field for
            // field like the first table.
            dt = ds.Tables[1];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();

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

                    // The unit query filters on y.PtypeID in WHERE, so units without an Ext row
                    // are left out even though the join is a LEFT JOIN. Quotes in the id are
                    // doubled to keep the literal well formed.
                    DataTable ext = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate");
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ext != null && ext.Rows.Count > 0)
                    {
                        if (ext.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ext.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ext.Rows[3]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ext.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ext.Rows[2]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 2)
                        {
                            pi.BigUnit = ext.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ext.Rows[1]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 1)
                        {
                            pi.Unit = ext.Rows[0]["fullname"].ToString();
                        }
                    }


                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();

                    // The same list is checked here as for the first table. If a ProductNo appears
                    // in both tables, the entry from the new-products table wins.
                    if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pis.Add(pi);
                    }
                }
            }
            return pis;
        }

        /// <summary>
        /// 获取A8-V92取以前开启过商品同步导入商城然后从商城删除的商品
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Returns up to 20 live leaf products listed in the sync-delete table, mapped with
            // names, retail and preset prices and unit data. Only one SELECT runs, so a single
            // DataTable is read.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string s = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            // No try/catch here, so a query failure propagates to the caller.
            DataTable dt = db.GetDataTable(s);
            List<ProductInfo> pis = new List<ProductInfo>();



            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataTable ext;
                    ProductInfo pi = new ProductInfo();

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
                    // The query selects neither PreBuyPrice1 nor TopSalePrice, so CostPrice and
                    // MktPrice keep whatever ProductInfo gives them by default.
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());

                    pi.Standard = dt.Rows[i]["Standard"].ToString();
                    pi.Type = dt.Rows[i]["type"].ToString();

                    // Same per-product unit lookup and slot filling as in Sync_Products.
                    ext = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate");

                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ext != null && ext.Rows.Count > 0)
                    {
                        if (ext.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ext.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ext.Rows[3]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ext.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ext.Rows[2]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 2)
                        {
                            pi.BigUnit = ext.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ext.Rows[1]["rate"].ToString();
                        }
                        if (ext.Rows.Count >= 1)
                        {
                            pi.Unit = ext.Rows[0]["fullname"].ToString();
                        }
                    }
                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();
                    // Duplicates by ProductNo are dropped, keeping the first row in usercode
                    // order.
                    if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pis.Add(pi);
                    }
                }
            }
            return pis;
        }

        /// <summary>
        /// 更新A8-V92价格发生变更的商品
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // Returns uploaded products whose prices must be sent. These are up to 20 products
            // with no price record yet and up to 20 whose recorded prices differ. Only ids, names,
            // cost, retail and the ten preset prices are filled, with no unit lookups.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string ProductClass = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                ProductClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Products whose prices have never been recorded in the price upload table.
            string s = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";

            // Recorded products where any of cost, retail or the ten preset prices differs from
            // the live PType_Price row. Unlike Sync_Products, the product code and top sale price
            // are not compared.
            string up = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 
                    or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                    or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";

            // Both halves also require the product to be in EcShopSyncUpLoadProducts, so only
            // products already in the shop are priced. {0} takes the new-or-changed filter and {1}
            // the optional class filter.
            string sqlFormat = @"select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode; ";

            DataSet ds = new DataSet();

            DataTable dt = new DataTable();

            // One batch with two SELECTs yields Tables[0] (never priced) and Tables[1] (price
            // changed).
            ds = db.GetDataSet(string.Format(sqlFormat, s, ProductClass) + ";" + string.Format(sqlFormat, up, ProductClass));

            List<ProductInfo> pis = new List<ProductInfo>();
            dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();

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
                    // Only price-related fields are set; Area, units, barcode and the other
                    // descriptive fields are left at their defaults.
                    pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());

                    if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pis.Add(pi);
                    }
                }
            }


            // Second table: products with changed prices, mapped the same way.
            dt = ds.Tables[1];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();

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

                    // De-duplication spans both tables, so a ProductNo already taken from
                    // Tables[0] is skipped here.
                    if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pis.Add(pi);
                    }
                }
            }

            return pis;
        }

        /// <summary>
        /// 获取商品列表（通过传入的商品id）
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            // Returns the products for a comma-separated id list, or every live leaf product when
            // the list is empty or "-1". There is no TOP here, so the all-products case returns
            // the whole catalogue, and each row costs one extra unit query.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string w = "";
            // "-1" works as the 'all products' marker, the same as an empty list.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // The id list is rebuilt as quoted SQL literals by ToSqlInList before it goes into
                // the IN clause.
                w = "and  a.typeid in (" + ToSqlInList(ptypeids) + ")";
            }

            string up = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000'  
  " + w + " order by a.usercode ";

            // The result is used without a null check: the loop reads dt.Rows directly.
            DataTable dt = db.GetDataTable(up);

            List<ProductInfo> pis = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();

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

                // Same unit lookup and positional slot filling as the other product methods, one
                // query per returned product.
                DataTable ext = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";

                if (ext != null && ext.Rows.Count > 0)
                {
                    if (ext.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = ext.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = ext.Rows[3]["rate"].ToString();
                    }
                    if (ext.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = ext.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = ext.Rows[2]["rate"].ToString();
                    }
                    if (ext.Rows.Count >= 2)
                    {
                        pi.BigUnit = ext.Rows[1]["fullname"].ToString();
                        pi.UnitRate = ext.Rows[1]["rate"].ToString();
                    }
                    if (ext.Rows.Count >= 1)
                    {
                        pi.Unit = ext.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();

                // Rows arrive ordered by usercode, so the first product for each ProductNo is
                // kept.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Turns a comma-separated id string into a SQL IN-list body. Each item is split on commas,
        /// trimmed of spaces and of outer single quotes, has its inner quotes doubled, and is
        /// wrapped in quotes. For example "a1, 'b2'" becomes 'a1','b2', and "a,,b" gives
        /// 'a','','b', keeping the empty entry.
        /// </summary>
        private static string ToSqlInList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string id in ids.Split(','))
            {
                // Outer single quotes are trimmed first, so ids the caller already quoted are not
                // quoted twice.
                string v = id.Trim().Trim('\'');
                items.Add("'" + v.Replace("'", "''") + "'");
            }
            // The items are joined with commas and no spaces. The caller adds the surrounding
            // parentheses.
            return string.Join(",", items.ToArray());
        }
    }
}
