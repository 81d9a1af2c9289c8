/*
 * Reads products, prices and customer price-follow records from the HH2j103 back-office database
 * and turns them into ProductInfo and PriceTrack lists for the shop sync layer. Most Sync_ methods
 * compare the back-office tables (ptype, xw_P_PtypePrice, xw_P_PriceFollow) with Ec-prefixed
 * tables of what was already uploaded, so a row is returned only while it is new, changed or
 * queued for deletion. Product queries run as two SELECTs in one batch, and the two result tables
 * are appended into one list, new items first. Each product row triggers its own unit query, whose
 * rows map by position onto base and larger units. The paged price-track lookups configure filters
 * directly on the passed db through IQuery.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j103
{
    /// <summary>
    /// Back-office adapter that overrides BaseProduct's query methods with SQL written for this
    /// database's product, price and customer tables.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 查询需要同步的价格并跟踪列表 
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the connection from DatabaseContext.GetSoftDB(); the same
            // fallback opens every Sync_ method and the hand-picked product lookup.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> l_product = new List<PriceTrack>();
            // The first branch picks price-follow rows of price type '0007' for unit 0 whose
            // customer is an e-shop customer, whose product is already uploaded, and that have no
            // EcShopPriceTrack row yet, capped by TOP 40. The second branch, joined by UNION ALL
            // with no cap, picks pairs already tracked whose stored SalePrice differs from the
            // current follow price. A pair can match only one branch, since the first needs a
            // missing track row and the second an existing one. costprice is always 0.
            string sql = @"SELECT DISTINCT
	TOP 40 pp.ptypeid,
	p.pusercode,
	pp.btypeid,
	0 AS costprice,
	isnull(pp.price, 0) AS SalePrice,
	b.busercode
FROM
	xw_P_PriceFollow pp
	join ptype p on p.ptypeid = pp.ptypeid
	join btype b on b.btypeid = pp.btypeid
  join EcShopCustomer ec on ec.CardID=pp.btypeid
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.ptypeid
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.btypeid and ept.ptypeid=pp.ptypeid
WHERE   
pp.UnitID = 0
AND pp.PRTypeId = '0007'
AND ept.ptypeid is NULL
union ALL
SELECT DISTINCT
	 pp.ptypeid,
	c.pusercode,
	pp.btypeid,
	0 AS costprice,
	isnull(pp.price, 0) AS SalePrice,
	c.busercode
FROM
	xw_P_PriceFollow pp
	join EcShopPriceTrack c on c.SalePrice != pp.price	AND c.btypeid = pp.btypeid and c.ptypeid=pp.ptypeid
WHERE
pp.UnitID = 0
AND pp.PRTypeId = '0007'";
            // Only the first result table is read; the UNION puts both branches into it.
            DataSet ds_data = db.GetDataSet(sql);
            DataTable dt_price = ds_data.Tables[0];
            // A null table or zero rows leaves the list empty, so the method returns an empty list
            // rather than null.
            if (dt_price != null && dt_price.Rows.Count > 0)
            {
                for (int i = 0; i < dt_price.Rows.Count; i++)
                {
                    // Stops after index 60, so at most 61 entries are returned; a long second
                    // branch is trimmed here rather than in SQL. With no ORDER BY, which rows are
                    // kept depends on the order the server returns them.
                    if (i > 60)
                        break;
                    PriceTrack d_product = new PriceTrack();
                    d_product.PtypeID = dt_price.Rows[i]["ptypeid"].ToString();
                    d_product.BUserCode = dt_price.Rows[i]["busercode"].ToString();
                    d_product.BtypeID = dt_price.Rows[i]["btypeid"].ToString();
                    d_product.ProductNo = dt_price.Rows[i]["pusercode"].ToString();
                    d_product.SalePrice = dt_price.Rows[i]["SalePrice"].ToString();
                    // The follow price is read for UnitID 0, so every entry carries unit id "0",
                    // rate "1" and one fixed unit name.
                    d_product.UnitID = "0";
                    d_product.UnitRate = "1";
                    d_product.UnitName = "个";
                    l_product.Add(d_product);
                }
            }

            return l_product;
           
        }

        /// <summary>
        /// 查询需要删除的价格并跟踪列表 
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> l_product = new List<PriceTrack>();
            // Selects up to 20 tracked pairs that no longer have any xw_P_PriceFollow row,
            // whatever its price type or unit, i.e. tracks to remove from the shop. The LEFT JOINs
            // keep a track even when its product or customer record is gone; then usercode and
            // busercode are DBNull and ToString() yields an empty string.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.pusercode AS usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.busercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.ptypeId
                left join btype b ON pp.BtypeID=b.btypeId
                WHERE NOT Exists (SELECT top 1 1 FROM xw_P_PriceFollow a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";

            DataTable dt_price = db.GetDataTable(sql);
            if (dt_price != null && dt_price.Rows.Count > 0)
            {
                for (int i = 0; i < dt_price.Rows.Count; i++)
                {
                    PriceTrack d_product = new PriceTrack();
                    d_product.PtypeID = dt_price.Rows[i]["ptypeid"].ToString();
                    d_product.BUserCode = dt_price.Rows[i]["busercode"].ToString();
                    d_product.BtypeID = dt_price.Rows[i]["btypeid"].ToString();
                    d_product.ProductNo = dt_price.Rows[i]["usercode"].ToString();
                    // DataTable column lookup falls back to a case-insensitive match, so
                    // "saleprice" finds the SalePrice alias.
                    d_product.SalePrice = dt_price.Rows[i]["saleprice"].ToString();
                    d_product.Stypeid = dt_price.Rows[i]["Stypeid"].ToString();
                    d_product.UnitID = "0";
                    d_product.UnitRate = "1";
                    d_product.UnitName = "个";
                    // Skips an entry only when PriceTrack's own equality comparison matches one
                    // already in the list. The SQL DISTINCT also spans stypeid, so two tracks for
                    // one pair with different stypeid values both reach this check.
                    if (l_product.Contains(d_product))
                    {
                        continue;
                    }
                    l_product.Add(d_product);
                }
            }

            // Returns an empty list when no track needs removing.
            return l_product;
        }

        /// <summary>
        /// 查询需要同步的商品  
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
          
            String filterSql = "";

            // The class filter switches on only when the shop has class ids configured. It then
            // limits products to parent classes listed in the EcShopProductClass table, not to the
            // ids held in si.productclassids.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New-product selector: never uploaded and not queued in the delete table, so a
            // product waiting for deletion is not sent again as new.
            string filterInsertSql = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";

            // Changed-product selector: already uploaded, and either the user code or one of the
            // four stored prices (types '0001' to '0004', unit 0) differs from the current value.
            // ISNULL turns a missing price row into 0, so a stored 0 matches a product with no
            // price row.
            string filterUpdateSql = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.ProductNo ! = a.pusercode OR c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // Template with {0} as the new/changed selector and {1} as the class filter. Each run
            // returns at most 20 products that are not stopped or deleted, have soncount 0 and are
            // not id '00000', ordered by user code. Price maps type '0001', Price1 to Price3 map
            // '0002' to '0004', Price4 to Price6 map '0104' to '0106', and BarCode takes one
            // unit-0 barcode or ''.
            string sql = @"
select top 20 a.ptypeid,a.pusercode,a.pfullname,  
isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0104' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price4,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0105' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price5,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0106' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price6,
ISNULL((SELECT top 1 barcode FROM xw_PtypeBarCode WHERE PTypeId=a.ptypeid AND UnitID=0 ),'') AS BarCode,
a.Standard,a.type,a.Area,a.pnamepy,
a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and {0} {1} order by a.pusercode";
            List<ProductInfo> l_product = new List<ProductInfo>();

            // Formatting the template twice and concatenating the two strings gives one batch of
            // two SELECTs. The DataSet therefore holds the new-product table at index 0 and the
            // changed-product table at index 1, so one call returns up to 40 products.
            DataSet ds_product = db.GetDataSet(String.Format(sql, filterInsertSql, filterSql)
                 + String.Format(sql, filterUpdateSql, filterSql));

            DataTable dt_product = ds_product.Tables[0];
            if (dt_product != null && dt_product.Rows.Count > 0)
            {
                for (int i = 0; i < dt_product.Rows.Count; i++)
                {
                    ProductInfo d_product = new ProductInfo();
                    d_product.ProductID = dt_product.Rows[i]["ptypeid"].ToString();
                    d_product.ProductNo = dt_product.Rows[i]["pusercode"].ToString();
                    d_product.ProductName = dt_product.Rows[i]["pfullname"].ToString();
                    d_product.Area = dt_product.Rows[i]["area"].ToString();
                    d_product.PComment = dt_product.Rows[i]["pcomment"].ToString();
                    // Each price arrives as text; the ISNULL in SQL means the column is never
                    // DBNull, so ToDecimal always receives a number's text.
                    d_product.PrePrice1 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price1"].ToString());
                    d_product.PrePrice2 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price2"].ToString());
                    d_product.PrePrice3 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price3"].ToString());
                    d_product.PrePrice4 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price4"].ToString());
                    d_product.PrePrice5 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price5"].ToString());
                    d_product.PrePrice6 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price6"].ToString());
                    // New products carry all six extra price types from the query; slots 7 to 10
                    // are always zero.
                    d_product.PrePrice7 = 0;
                    d_product.PrePrice8 = 0;
                    d_product.PrePrice9 = 0;
                    d_product.PrePrice10 = 0;
                    d_product.Price = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price"].ToString());
                    d_product.Standard = dt_product.Rows[i]["Standard"].ToString();
                    d_product.Type = dt_product.Rows[i]["type"].ToString();
                    // One extra round trip per product, ordered by URate ascending so the smallest
                    // rate comes first. Single quotes in the id are doubled before it is placed
                    // inside the SQL string literal.
                    DataTable dt_unitrate = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt_product.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    // Example: unit rows (piece, 1) and (box, 12) give Unit "piece", BigUnit "box"
                    // and UnitRate "12", while BigUnit2 and BigUnit3 stay empty with rates "0".
                    d_product.Unit = "";
                    d_product.BigUnit = "";
                    d_product.BigUnit2 = "";
                    d_product.BigUnit3 = "";
                    d_product.UnitRate = "0";
                    d_product.UnitRate2 = "0";
                    d_product.UnitRate3 = "0";
                    if (dt_unitrate != null && dt_unitrate.Rows.Count > 0)
                    {

                        // Unit rows map by position. Row 0 is the base unit, and rows 1 to 3 fill
                        // BigUnit, BigUnit2 and BigUnit3 with their rates. Any row past the fourth
                        // is ignored. The query orders the rows by rate, so the base unit comes first.
                        // With no unit rows, the empty
                        // names and rate "0" set above remain.
                        if (dt_unitrate.Rows.Count >= 4)
                        {
                            d_product.BigUnit3 = dt_unitrate.Rows[3]["Unit1"].ToString();
                            d_product.UnitRate3 = dt_unitrate.Rows[3]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 3)
                        {
                            d_product.BigUnit2 = dt_unitrate.Rows[2]["Unit1"].ToString();
                            d_product.UnitRate2 = dt_unitrate.Rows[2]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 2)
                        {
                            d_product.BigUnit = dt_unitrate.Rows[1]["Unit1"].ToString();
                            d_product.UnitRate = dt_unitrate.Rows[1]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 1)
                        {
                            // The base unit's own rate is not copied; only the larger units carry
                            // rates.
                            d_product.Unit = dt_unitrate.Rows[0]["Unit1"].ToString();
                        }
                    }

                    d_product.BarCode = dt_product.Rows[i]["BarCode"].ToString();
                    d_product.PYCode = dt_product.Rows[i]["pnamepy"].ToString();
                    d_product.ShortName = dt_product.Rows[i]["pname"].ToString();
                    l_product.Add(d_product);
                }
            }

            // Changed products come from the second SELECT of the batch.
            DataTable dt_product_update = ds_product.Tables[1];
            if (dt_product_update != null && dt_product_update.Rows.Count > 0)
            {
                for (int i = 0; i < dt_product_update.Rows.Count; i++)
                {
                    ProductInfo d_product = new ProductInfo();
                    d_product.ProductID = dt_product_update.Rows[i]["ptypeid"].ToString();
                    d_product.ProductNo = dt_product_update.Rows[i]["pusercode"].ToString();
                    d_product.ProductName = dt_product_update.Rows[i]["pfullname"].ToString();
                    d_product.Area = dt_product_update.Rows[i]["area"].ToString();
                    d_product.PComment = dt_product_update.Rows[i]["pcomment"].ToString();
                    d_product.PrePrice1 = ConvertHelper.ToDecimal(dt_product_update.Rows[i]["Price1"].ToString());
                    d_product.PrePrice2 = ConvertHelper.ToDecimal(dt_product_update.Rows[i]["Price2"].ToString());
                    d_product.PrePrice3 = ConvertHelper.ToDecimal(dt_product_update.Rows[i]["Price3"].ToString());
                    // Unlike the new-product rows, PrePrice4 to PrePrice6 are set to 0 here even
                    // though the query also returned Price4 to Price6. Only Price and PrePrice1 to
                    // PrePrice3 are carried, the same four prices the change selector compares.
                    d_product.PrePrice4 = 0;
                    d_product.PrePrice5 = 0;
                    d_product.PrePrice6 = 0;
                    d_product.PrePrice7 = 0;
                    d_product.PrePrice8 = 0;
                    d_product.PrePrice9 = 0;
                    d_product.PrePrice10 = 0;
                    d_product.Price = ConvertHelper.ToDecimal(dt_product_update.Rows[i]["Price"].ToString());
                    d_product.Standard = dt_product_update.Rows[i]["Standard"].ToString();
                    d_product.Type = dt_product_update.Rows[i]["type"].ToString();
                    // Same per-product unit lookup and positional mapping as for new products.
                    DataTable dt_unitrate = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt_product_update.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    d_product.Unit = "";
                    d_product.BigUnit = "";
                    d_product.BigUnit2 = "";
                    d_product.BigUnit3 = "";
                    d_product.UnitRate = "0";
                    d_product.UnitRate2 = "0";
                    d_product.UnitRate3 = "0";
                    if (dt_unitrate != null && dt_unitrate.Rows.Count > 0)
                    {

                        if (dt_unitrate.Rows.Count >= 4)
                        {
                            d_product.BigUnit3 = dt_unitrate.Rows[3]["Unit1"].ToString();
                            d_product.UnitRate3 = dt_unitrate.Rows[3]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 3)
                        {
                            d_product.BigUnit2 = dt_unitrate.Rows[2]["Unit1"].ToString();
                            d_product.UnitRate2 = dt_unitrate.Rows[2]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 2)
                        {
                            d_product.BigUnit = dt_unitrate.Rows[1]["Unit1"].ToString();
                            d_product.UnitRate = dt_unitrate.Rows[1]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 1)
                        {
                            d_product.Unit = dt_unitrate.Rows[0]["Unit1"].ToString();
                        }
                    }

                    d_product.BarCode = dt_product_update.Rows[i]["BarCode"].ToString();
                    d_product.PYCode = dt_product_update.Rows[i]["pnamepy"].ToString();
                    d_product.ShortName = dt_product_update.Rows[i]["pname"].ToString();
                    l_product.Add(d_product);
                }
            }
            // New products come first, then changed ones. One product cannot be in both, since one
            // selector needs it absent from EcShopSyncUpLoadProducts and the other needs it
            // present.
            return l_product;
        }
        /// <summary>
        /// 查询需要删除的商品  
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Picks up to 20 products queued in EcShopSyncUpLoadProducts_SyncDelete that are still
            // active in the back office, with the base price and price types '0002' to '0004'. The
            // shop's class filter is not applied here.
            string sql = @"
            select top 20 a.ptypeid,a.pusercode,a.pfullname,  
            isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
            isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
            isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
            isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
            ISNULL((SELECT top 1  barcode FROM xw_PtypeBarCode WHERE PTypeId=a.ptypeid AND UnitID=0 ),'') AS BarCode,
            a.Standard,a.type,a.Area,a.pnamepy,
            a.pname,a.pcomment 
            from ptype a 
            where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and  a.ptypeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.pusercode ";
            List<ProductInfo> l_product = new List<ProductInfo>();

            // Rows map like the changed-product rows in Sync_Products: four prices, slots 4 to 10
            // zeroed, and one unit lookup per product.
            DataTable dt_product = db.GetDataTable(sql);

            for (int i = 0; i < dt_product.Rows.Count; i++)
            {
                ProductInfo d_product = new ProductInfo();
                d_product.ProductID = dt_product.Rows[i]["ptypeid"].ToString();
                d_product.ProductNo = dt_product.Rows[i]["pusercode"].ToString();
                d_product.ProductName = dt_product.Rows[i]["pfullname"].ToString();
                d_product.Area = dt_product.Rows[i]["area"].ToString();
                d_product.PComment = dt_product.Rows[i]["pcomment"].ToString();
                d_product.PrePrice1 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price1"].ToString());
                d_product.PrePrice2 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price2"].ToString());
                d_product.PrePrice3 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price3"].ToString());
                d_product.PrePrice4 = 0;
                d_product.PrePrice5 = 0;
                d_product.PrePrice6 = 0;
                d_product.PrePrice7 = 0;
                d_product.PrePrice8 = 0;
                d_product.PrePrice9 = 0;
                d_product.PrePrice10 = 0;
                d_product.Price = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price"].ToString());
                d_product.Standard = dt_product.Rows[i]["Standard"].ToString();
                d_product.Type = dt_product.Rows[i]["type"].ToString();
                DataTable dt_unitrate = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt_product.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                d_product.Unit = "";
                d_product.BigUnit = "";
                d_product.BigUnit2 = "";
                d_product.BigUnit3 = "";
                d_product.UnitRate = "0";
                d_product.UnitRate2 = "0";
                d_product.UnitRate3 = "0";
                if (dt_unitrate != null && dt_unitrate.Rows.Count > 0)
                {

                    if (dt_unitrate.Rows.Count >= 4)
                    {
                        d_product.BigUnit3 = dt_unitrate.Rows[3]["Unit1"].ToString();
                        d_product.UnitRate3 = dt_unitrate.Rows[3]["URate"].ToString();
                    }
                    if (dt_unitrate.Rows.Count >= 3)
                    {
                        d_product.BigUnit2 = dt_unitrate.Rows[2]["Unit1"].ToString();
                        d_product.UnitRate2 = dt_unitrate.Rows[2]["URate"].ToString();
                    }
                    if (dt_unitrate.Rows.Count >= 2)
                    {
                        d_product.BigUnit = dt_unitrate.Rows[1]["Unit1"].ToString();
                        d_product.UnitRate = dt_unitrate.Rows[1]["URate"].ToString();
                    }
                    if (dt_unitrate.Rows.Count >= 1)
                    {
                        d_product.Unit = dt_unitrate.Rows[0]["Unit1"].ToString();
                    }
                }

                d_product.BarCode = dt_product.Rows[i]["BarCode"].ToString();
                d_product.PYCode = dt_product.Rows[i]["pnamepy"].ToString();
                d_product.ShortName = dt_product.Rows[i]["pname"].ToString();
                l_product.Add(d_product);
            }

            return l_product;
        }
        /// <summary>
        /// 查询需要价格更新的商品 
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // Same class filter as in Sync_Products, driven by whether si.productclassids is
            // empty.
            String filterSql = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Price-new selector: the product has no row yet in EcShopSyncUpLoadProductsPrice.
            string filterInsertSql = " a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";

            // Price-changed selector: the stored Price or PrePrice1 to PrePrice3 differ from
            // current types '0001' to '0004', with a missing price read as 0.
            string filterUpdateSql = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // Both selectors also require the product to be in EcShopSyncUpLoadProducts, so price
            // sync covers only products already uploaded. No unit, barcode or descriptive columns
            // are fetched because only prices are mapped.
            string sql = @"
                select top 20 a.ptypeid,a.pusercode,a.pfullname,  
                isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0104' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price4,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0105' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price5,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0106' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price6
 
                from ptype a 
                where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
                a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.pusercode";
            List<ProductInfo> l_product = new List<ProductInfo>();
            (db as IQuery).IsWriteLog = true;
            // The line above sets IsWriteLog on the db object before the batch runs, and nothing
            // in this method resets it. The two formatted SELECTs again give one DataSet with two
            // tables.
            var ds = db.GetDataSet(String.Format(sql, filterInsertSql, filterSql)
                 + String.Format(sql, filterUpdateSql, filterSql));

            // Index 0 holds price-new products and index 1 holds price-changed products, each
            // capped at 20.
            DataTable InsertDataTable = ds.Tables[0];

            if (InsertDataTable != null && InsertDataTable.Rows.Count > 0)
            {
                for (int i = 0; i < InsertDataTable.Rows.Count; i++)
                {
                    ProductInfo d_product = new ProductInfo();
                    d_product.ProductID = InsertDataTable.Rows[i]["ptypeid"].ToString();
                    d_product.ProductNo = InsertDataTable.Rows[i]["pusercode"].ToString();
                    d_product.ProductName = InsertDataTable.Rows[i]["pfullname"].ToString();
                    d_product.PrePrice1 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price1"].ToString());
                    d_product.PrePrice2 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price2"].ToString());
                    d_product.PrePrice3 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price3"].ToString());
                    // New rows take types '0104' to '0106' into PrePrice4 to PrePrice6; the
                    // changed rows below zero those slots.
                    d_product.PrePrice4 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price4"].ToString());
                    d_product.PrePrice5 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price5"].ToString());
                    d_product.PrePrice6 = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price6"].ToString());
                    d_product.PrePrice7 = 0;
                    d_product.PrePrice8 = 0;
                    d_product.PrePrice9 = 0;
                    d_product.PrePrice10 = 0;
                    d_product.Price = ConvertHelper.ToDecimal(InsertDataTable.Rows[i]["Price"].ToString());
                    l_product.Add(d_product);
                }
            }
            
            DataTable dt_pricesetup = ds.Tables[1];
            if (dt_pricesetup != null && dt_pricesetup.Rows.Count > 0)
            {
                for (int i = 0; i < dt_pricesetup.Rows.Count; i++)
                {
                    ProductInfo d_product = new ProductInfo();
                    d_product.ProductID = dt_pricesetup.Rows[i]["ptypeid"].ToString();
                    d_product.ProductNo = dt_pricesetup.Rows[i]["pusercode"].ToString();
                    d_product.ProductName = dt_pricesetup.Rows[i]["pfullname"].ToString();
                    d_product.PrePrice1 = ConvertHelper.ToDecimal(dt_pricesetup.Rows[i]["Price1"].ToString());
                    d_product.PrePrice2 = ConvertHelper.ToDecimal(dt_pricesetup.Rows[i]["Price2"].ToString());
                    d_product.PrePrice3 = ConvertHelper.ToDecimal(dt_pricesetup.Rows[i]["Price3"].ToString());
                    d_product.PrePrice4 = 0;
                    d_product.PrePrice5 = 0;
                    d_product.PrePrice6 = 0;
                    d_product.PrePrice7 = 0;
                    d_product.PrePrice8 = 0;
                    d_product.PrePrice9 = 0;
                    d_product.PrePrice10 = 0;
                    d_product.Price = ConvertHelper.ToDecimal(dt_pricesetup.Rows[i]["Price"].ToString());
                    l_product.Add(d_product);
                }
            }
            // Price-new products come first, then price-changed ones. The two selectors exclude
            // each other, so no product appears twice.
            return l_product;
        }

        /// <summary>
        /// Loads products chosen by hand. ptypeids is a comma-separated id list. An empty value or
        /// "-1" applies no id filter and loads every product that is not stopped or deleted and has
        /// soncount 0, with no TOP limit.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            String filterSql = "";
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // Each id is quoted through QuoteIdList before it joins the IN list.
                filterSql = "and  a.ptypeid in (" + QuoteIdList(ptypeids) + ")";
            }
            string sql = @"select  a.ptypeid,a.pusercode,a.pfullname,  
isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
ISNULL((SELECT top 1 barcode FROM xw_PtypeBarCode WHERE PTypeId=a.ptypeid AND UnitID=0 ),'') AS BarCode,
a.Standard,a.type,a.Area,a.pnamepy,
a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000'
   " + filterSql + " order by a.pusercode";
            DataTable ds_data = db.GetDataTable(sql);

            // Returns null, not an empty list, when nothing matches, so callers must check for
            // null.
            if (ds_data == null || ds_data.Rows.Count == 0)
                return null;

            List<ProductInfo> l_product = new List<ProductInfo>();


            var dt_product = ds_data;
            if (dt_product != null && dt_product.Rows.Count > 0)
            {
                for (int i = 0; i < dt_product.Rows.Count; i++)
                {
                    ProductInfo d_product = new ProductInfo();
                    d_product.ProductID = dt_product.Rows[i]["ptypeid"].ToString();
                    d_product.ProductNo = dt_product.Rows[i]["pusercode"].ToString();
                    d_product.ProductName = dt_product.Rows[i]["pfullname"].ToString();
                    d_product.Area = dt_product.Rows[i]["area"].ToString();
                    d_product.PComment = dt_product.Rows[i]["pcomment"].ToString();
                    d_product.PrePrice1 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price1"].ToString());
                    d_product.PrePrice2 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price2"].ToString());
                    d_product.PrePrice3 = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price3"].ToString());
                    // Like the changed-product rows, only Price and PrePrice1 to PrePrice3 are
                    // filled; slots 4 to 10 are zero.
                    d_product.PrePrice4 = 0;
                    d_product.PrePrice5 = 0;
                    d_product.PrePrice6 = 0;
                    d_product.PrePrice7 = 0;
                    d_product.PrePrice8 = 0;
                    d_product.PrePrice9 = 0;
                    d_product.PrePrice10 = 0;
                    d_product.Price = ConvertHelper.ToDecimal(dt_product.Rows[i]["Price"].ToString());
                    d_product.Standard = dt_product.Rows[i]["Standard"].ToString();
                    d_product.Type = dt_product.Rows[i]["type"].ToString();
                    // Same per-product unit lookup and positional mapping as in Sync_Products.
                    DataTable dt_unitrate = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt_product.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    d_product.Unit = "";
                    d_product.BigUnit = "";
                    d_product.BigUnit2 = "";
                    d_product.BigUnit3 = "";
                    d_product.UnitRate = "0";
                    d_product.UnitRate2 = "0";
                    d_product.UnitRate3 = "0";
                    if (dt_unitrate != null && dt_unitrate.Rows.Count > 0)
                    {

                        if (dt_unitrate.Rows.Count >= 4)
                        {
                            d_product.BigUnit3 = dt_unitrate.Rows[3]["Unit1"].ToString();
                            d_product.UnitRate3 = dt_unitrate.Rows[3]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 3)
                        {
                            d_product.BigUnit2 = dt_unitrate.Rows[2]["Unit1"].ToString();
                            d_product.UnitRate2 = dt_unitrate.Rows[2]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 2)
                        {
                            d_product.BigUnit = dt_unitrate.Rows[1]["Unit1"].ToString();
                            d_product.UnitRate = dt_unitrate.Rows[1]["URate"].ToString();
                        }
                        if (dt_unitrate.Rows.Count >= 1)
                        {
                            d_product.Unit = dt_unitrate.Rows[0]["Unit1"].ToString();
                        }
                    }

                    d_product.BarCode = dt_product.Rows[i]["BarCode"].ToString();
                    d_product.PYCode = dt_product.Rows[i]["pnamepy"].ToString();
                    d_product.ShortName = dt_product.Rows[i]["pname"].ToString();
                    l_product.Add(d_product);
                }
            }
            return l_product;
        }

        /// <summary>
        /// Turns a comma-separated id list into quoted SQL literals. Each piece is trimmed of
        /// spaces, then of surrounding single quotes, has inner quotes doubled, and is wrapped in
        /// quotes. Example: "001, '002'" splits into "001" and " '002'" and becomes "'001','002'".
        /// Empty pieces, as in "001,,", become '' literals.
        /// </summary>
        private static string QuoteIdList(string ids)
        {
            return string.Join(",", ids.Split(',').Select(id => "'" + id.Trim().Trim('\'').Replace("'", "''") + "'"));
        }

        /// <summary>
        /// Pages price-follow records whose customer/product pair already has an EcShopPriceTrack
        /// row. The name parameter is passed through.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The subquery matches on both ids, so the IN test holds exactly when a track row
            // exists for the pair.
            string filterSql = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return this.GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Negated form: holds only when no track row exists for the pair.
            string filterSql = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return this.GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Builds a paged query on db's IQuery interface: 20 rows per page, comma-joined tables
        /// whose join conditions are added as filters, rows of price type '0007' for unit 0, a
        /// fuzzy match of no against the product user code, and the caller's tracked or untracked
        /// filter. GetResultToTable returns the requested page and reports the total rows and pages
        /// through the out parameters.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
 
            StringHelper t_tablenames = new StringHelper();
            t_tablenames.Append("xw_P_PriceFollow pp ,ptype p,btype b");
            StringHelper t_columnnames = new StringHelper();
            // stypeid comes back as an empty literal and costprice as 0, so the columns match the
            // fields read into PriceTrack below.
            t_columnnames.Append("'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode");
            (db as IQuery).AddFilter("pp.ptypeid=p.ptypeid");
            (db as IQuery).AddFilter("pp.btypeid=b.btypeid");
            (db as IQuery).AddFilter("pp.UnitID='0'");
            (db as IQuery).AddFilter("pp.PRTypeId='0007'");
            (db as IQuery).AddSelect(t_tablenames.ToString(), "pp.ptypeid");
            (db as IQuery).ColumnNames = t_columnnames.ToString();
            #region

            (db as IQuery).AddWhereByTextBox("p.pusercode", no, Raldalin.Infrastructure.Utilities.QueryOperator.Fuzzy);
            (db as IQuery).AddFilter(filterSQL);
            #endregion
            // Every filter and setting lives on db itself, so all of them must be added before
            // this call.
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);

            List<PriceTrack> l_product = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack d_product = new PriceTrack();
                    d_product.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    d_product.BUserCode = dt.Rows[i]["busercode"].ToString();
                    d_product.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    d_product.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    d_product.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    d_product.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Same fixed unit id, rate and unit name as in Sync_PriceTrack, since only
                    // unit-0 follow prices are selected.
                    d_product.UnitID = "0";
                    d_product.UnitRate = "1";
                    d_product.UnitName = "个";
                    // Duplicates are dropped only when PriceTrack's equality comparison treats two
                    // entries as equal.
                    if (!l_product.Contains(d_product))
                    {
                        l_product.Add(d_product);
                    }
                }
            }
            return l_product;
        }
    }
}
