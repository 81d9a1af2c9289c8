/*
 * Reads products, prices and customer price-follow rows from the source software's database and
 * converts them into ProductInfo and PriceTrack lists for syncing with the shop. Pending work is
 * found by comparing the source tables ptype, xw_P_PtypePrice and xw_P_PriceFollow with the EcShop
 * record tables. Rows absent from a record table count as new, rows whose stored prices differ
 * count as changed, and record rows with no source row count as to be deleted. The automatic
 * methods cap each query at TOP 20, so one call returns only part of what is pending. Methods that
 * return full product details run a further query on xw_PtypeUnit for each row, and every price
 * read from the source tables is a base-unit price (UnitID 0).
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj101
{
    /// <summary>
    /// Overrides the BaseProduct hooks for this source database. It holds no fields, so all state
    /// lives in the tables it queries and, for the paging helper, in the IDataBase instance passed
    /// in.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 同步价格表
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db,ShopInfo si)
        {
            // Collects customer-specific price rows that are new or changed since they were last
            // recorded in EcShopPriceTrack.
            List<PriceTrack> data = new List<PriceTrack>();
            // Two halves joined by UNION ALL, each capped at TOP 20, so up to 40 rows can return.
            // The first finds new pairs: a base-unit, type '0007' follow row whose customer is in
            // EcShopCustomer and product in EcShopSyncUpLoadProducts, with no EcShopPriceTrack row
            // (the LEFT JOIN leaves ept.ptypeid NULL). The second finds changed pairs, where the
            // stored SalePrice differs from the current price, and it takes the codes from the
            // track row. Neither half has ORDER BY, so which 20 rows come back is left to the
            // server.
            string sql = @"SELECT DISTINCT
	TOP 20 pp.ptypeid,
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
	TOP 20 pp.ptypeid,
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
AND pp.PRTypeId = '0007'
";
            // A UNION is a single statement, so the whole result arrives in Tables[0]. The
            // costprice column is selected but not read below.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                // Each result row maps to one PriceTrack. An empty result gives an empty list,
                // never null.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    m.BUserCode = dt.Rows[i]["busercode"].ToString();
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    m.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // The unit fields are fixed to the base unit with rate 1 because both query
                    // halves read only UnitID 0 prices.
                    m.UnitID = "0";
                    m.UnitRate = "1";
                    m.UnitName = "个";
                    data.Add(m);
                }
            }
            return data;
        }
        /// <summary>
        /// Finds price tracks to withdraw: up to 20 EcShopPriceTrack rows whose product and
        /// customer pair no longer has any row in xw_P_PriceFollow. The existence test has no
        /// UnitID or price-type filter, so a pair stays as long as any follow row exists for it.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the soft database from DatabaseContext, so callers may omit
            // the connection.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> data = new List<PriceTrack>();
            // The LEFT JOINs keep track rows whose product or customer is gone from ptype or
            // btype. Their codes come back as DBNull, which ToString turns into an empty string.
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
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[j]["ptypeid"].ToString();
                    m.BUserCode = dt.Rows[j]["busercode"].ToString();
                    m.BtypeID = dt.Rows[j]["btypeid"].ToString();
                    m.ProductNo = dt.Rows[j]["usercode"].ToString();
                    // DataRow lookups by name fall back to a case-insensitive match, so
                    // "saleprice" and "Stypeid" resolve to the SalePrice and stypeid columns.
                    m.SalePrice = dt.Rows[j]["saleprice"].ToString();
                    m.Stypeid = dt.Rows[j]["Stypeid"].ToString();
                    m.UnitID = "0";
                    m.UnitRate = "1";
                    m.UnitName = "个";
                    // Contains uses PriceTrack's Equals. Each m is a freshly created object, so
                    // rows are dropped here only if that type compares by value.
                    if (!data.Contains(m))
                    {
                        data.Add(m);
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// 已开启自动同步模式  同步产品数据
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // Builds the product batch for automatic sync: new products first, then products whose
            // stored prices have drifted from the current ones.
            string productclassids = "";
            // Only whether si.productclassids is set matters; its text never enters the SQL. When
            // set, the restriction covers every class listed in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // New products are those in neither EcShopSyncUpLoadProducts nor
            // EcShopSyncUpLoadProducts_SyncDelete, so a product queued for deletion is not offered
            // again as new.
            string addsql = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.PtypeID not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed products are uploaded ones where any of the four stored prices (Price,
            // PrePrice1 to PrePrice3) differs from the current base-unit price of type '0001' to
            // '0004'. A missing current price counts as 0. Because addsql requires absence from
            // the upload table and this condition requires presence, no product can appear in both
            // result sets.
            string updatesql = @" a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";
            // {0} takes a bare condition right after "and", while {1} is either empty or starts
            // with its own " and", so they must be filled in that order. Only leaf items
            // (soncount=0) that are neither stopped nor deleted qualify, never '00000', and TOP 20
            // with ORDER BY pusercode picks the 20 lowest codes per set.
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
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and {0} {1} order by a.pusercode ";
            List<ProductInfo> data = new List<ProductInfo>();
            // Formatting the template twice and concatenating the results sends one batch that
            // yields two result tables. Tables[0] holds new products and Tables[1] changed ones,
            // so up to 40 products come back per call.
            DataSet ds = db.GetDataSet(string.Format(sql, addsql, productclassids) + string.Format(sql, updatesql, productclassids));
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count != 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var product = new ProductInfo();
                    product.ProductID = dt.Rows[i]["ptypeid"].ToString();
                    product.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    product.ProductName = dt.Rows[i]["pfullname"].ToString();
                    product.Area = dt.Rows[i]["area"].ToString();//产地 	
                    product.PComment = dt.Rows[i]["pcomment"].ToString();
                    // Price types '0002' to '0004' map to PrePrice1 to PrePrice3, and '0001' maps
                    // to Price. PrePrice4 to PrePrice10 have no source column and are always zero.
                    product.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                    product.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                    product.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                    product.PrePrice4 = 0;
                    product.PrePrice5 = 0;
                    product.PrePrice6 = 0;
                    product.PrePrice7 = 0;
                    product.PrePrice8 = 0;
                    product.PrePrice9 = 0;
                    product.PrePrice10 = 0;
                    product.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    product.Standard = dt.Rows[i]["Standard"].ToString();
                    product.Type = dt.Rows[i]["type"].ToString();
                    // There is one query per product row. The unit rows are ordered by rate, so
                    // the smallest unit comes first. Row 0 is taken
                    // as the base unit, and rows 1 to 3 as the larger units with their rates. Any
                    // rows past the fourth are ignored.
                    DataTable dtunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x " +
                        "  WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    // Unit names start empty and rates start at "0", so missing levels stay empty
                    // with rate "0". For example, units piece (rate 1), box (rate 10) and case
                    // (rate 100) give Unit piece, BigUnit box with UnitRate "10", BigUnit2 case
                    // with UnitRate2 "100", and BigUnit3 empty with UnitRate3 "0". The base unit's
                    // own rate is not kept.
                    product.Unit = "";
                    product.BigUnit = "";
                    product.BigUnit2 = "";
                    product.BigUnit3 = "";
                    product.UnitRate = "0";
                    product.UnitRate2 = "0";
                    product.UnitRate3 = "0";
                    if (dtunit != null && dtunit.Rows.Count > 0)
                    {
                        if (dtunit.Rows.Count >= 4)
                        {
                            product.BigUnit3 = dtunit.Rows[3]["Unit1"].ToString();
                            product.UnitRate3 = dtunit.Rows[3]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 3)
                        {
                            product.BigUnit2 = dtunit.Rows[2]["Unit1"].ToString();
                            product.UnitRate2 = dtunit.Rows[2]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 2)
                        {
                            product.BigUnit = dtunit.Rows[1]["Unit1"].ToString();
                            product.UnitRate = dtunit.Rows[1]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 1)
                        {
                            product.Unit = dtunit.Rows[0]["Unit1"].ToString();
                        }
                    }
                    // BarCode is the first base-unit barcode from the main query, or an empty
                    // string when the product has none.
                    product.BarCode = dt.Rows[i]["BarCode"].ToString();
                    product.PYCode = dt.Rows[i]["pnamepy"].ToString();
                    product.ShortName = dt.Rows[i]["pname"].ToString();
                    data.Add(product);
                }
            }
            // The second table gets the same mapping for changed products, appended after the new
            // ones, so the list keeps a new-then-changed order.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count != 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    var product = new ProductInfo();
                    product.ProductID = dt2.Rows[i]["ptypeid"].ToString();
                    product.ProductNo = dt2.Rows[i]["pusercode"].ToString();
                    product.ProductName = dt2.Rows[i]["pfullname"].ToString();
                    product.Area = dt2.Rows[i]["area"].ToString();//产地 	
                    product.PComment = dt2.Rows[i]["pcomment"].ToString();
                    product.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price1"].ToString());
                    product.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price2"].ToString());
                    product.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price3"].ToString());
                    product.PrePrice4 = 0;
                    product.PrePrice5 = 0;
                    product.PrePrice6 = 0;
                    product.PrePrice7 = 0;
                    product.PrePrice8 = 0;
                    product.PrePrice9 = 0;
                    product.PrePrice10 = 0;
                    product.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["Price"].ToString());
                    product.Standard = dt2.Rows[i]["Standard"].ToString();
                    product.Type = dt2.Rows[i]["type"].ToString();
                    // Same per-product unit lookup as in the first loop, with any apostrophe in
                    // the product id doubled inside the quoted literal.
                    DataTable dtunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x " +
                        "  WHERE x.PtypeID='" + dt2.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    product.Unit = "";
                    product.BigUnit = "";
                    product.BigUnit2 = "";
                    product.BigUnit3 = "";
                    product.UnitRate = "0";
                    product.UnitRate2 = "0";
                    product.UnitRate3 = "0";
                    if (dtunit != null && dtunit.Rows.Count > 0)
                    {
                        if (dtunit.Rows.Count >= 4)
                        {
                            product.BigUnit3 = dtunit.Rows[3]["Unit1"].ToString();
                            product.UnitRate3 = dtunit.Rows[3]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 3)
                        {
                            product.BigUnit2 = dtunit.Rows[2]["Unit1"].ToString();
                            product.UnitRate2 = dtunit.Rows[2]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 2)
                        {
                            product.BigUnit = dtunit.Rows[1]["Unit1"].ToString();
                            product.UnitRate = dtunit.Rows[1]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 1)
                        {
                            product.Unit = dtunit.Rows[0]["Unit1"].ToString();
                        }
                    }
                    product.BarCode = dt2.Rows[i]["BarCode"].ToString();
                    product.PYCode = dt2.Rows[i]["pnamepy"].ToString();
                    product.ShortName = dt2.Rows[i]["pname"].ToString();
                    data.Add(product);
                }
            }         
            return data;
        }
        /// <summary>
        /// Returns up to 20 products queued in EcShopSyncUpLoadProducts_SyncDelete that are still
        /// active leaf items. They are mapped as in Sync_Products but with no product-class
        /// restriction, and only one result table is read.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Same null-db fallback as Sync_DelPriceTrack.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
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
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> data = new List<ProductInfo>();
            // The rows are read directly with no empty check; an empty result simply skips the
            // loop and returns an empty list.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var product = new ProductInfo();
                product.ProductID = dt.Rows[i]["ptypeid"].ToString();
                product.ProductNo = dt.Rows[i]["pusercode"].ToString();
                product.ProductName = dt.Rows[i]["pfullname"].ToString();
                product.Area = dt.Rows[i]["area"].ToString();//产地 	
                product.PComment = dt.Rows[i]["pcomment"].ToString();
                product.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                product.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                product.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                product.PrePrice4 = 0;
                product.PrePrice5 = 0;
                product.PrePrice6 = 0;
                product.PrePrice7 = 0;
                product.PrePrice8 = 0;
                product.PrePrice9 = 0;
                product.PrePrice10 = 0;
                product.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                product.Standard = dt.Rows[i]["Standard"].ToString();
                product.Type = dt.Rows[i]["type"].ToString();
                // Units come from the same ascending-rate lookup. Each level below reads its own
                // row index, so the order in which the blocks run does not change the outcome.
                DataTable dtunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x " +
                    "  WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                product.Unit = "";
                product.BigUnit = "";
                product.BigUnit2 = "";
                product.BigUnit3 = "";
                product.UnitRate = "0";
                product.UnitRate2 = "0";
                product.UnitRate3 = "0";
                if (dtunit != null && dtunit.Rows.Count > 0)
                {
                    if (dtunit.Rows.Count >= 4)
                    {
                        product.BigUnit3 = dtunit.Rows[3]["Unit1"].ToString();
                        product.UnitRate3 = dtunit.Rows[3]["URate"].ToString();
                    }
                    if (dtunit.Rows.Count >= 3)
                    {
                        product.BigUnit2 = dtunit.Rows[2]["Unit1"].ToString();
                        product.UnitRate2 = dtunit.Rows[2]["URate"].ToString();
                    }
                    if (dtunit.Rows.Count >= 2)
                    {
                        product.BigUnit = dtunit.Rows[1]["Unit1"].ToString();
                        product.UnitRate = dtunit.Rows[1]["URate"].ToString();
                    }
                    if (dtunit.Rows.Count >= 1)
                    {
                        product.Unit = dtunit.Rows[0]["Unit1"].ToString();
                    }
                }
                product.BarCode = dt.Rows[i]["BarCode"].ToString();
                product.PYCode = dt.Rows[i]["pnamepy"].ToString();
                product.ShortName = dt.Rows[i]["pname"].ToString();
                data.Add(product);
            }
            return data;
        }
        /// <summary>
        /// 已开启自动同步模式  同步产品价格数据
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // Builds the price-only batch for products that have already been uploaded.
            string productclassids = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Here "new" means recorded in EcShopSyncUpLoadProducts, which the template requires,
            // but absent from EcShopSyncUpLoadProductsPrice. Prices are therefore offered only
            // after the product itself has been recorded.
            string addsql = " a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Same drift test as in Sync_Products, but against the prices stored in
            // EcShopSyncUpLoadProductsPrice. Again, presence versus absence keeps the two result
            // sets apart.
            string updatesql = @" a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";
            // The template selects only ids, names and the four prices, so no barcode or unit
            // lookup is needed.
            string sql = @"select top 20 a.ptypeid,a.pusercode,a.pfullname,  
isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3
 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.pusercode ";
            List<ProductInfo> data = new List<ProductInfo>();
            // As in Sync_Products, two statements in one batch yield Tables[0] for never-priced
            // products and Tables[1] for changed prices, each capped at 20.
            DataSet ds = db.GetDataSet(string.Format(sql, addsql, productclassids) + string.Format(sql, updatesql, productclassids));
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count != 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Only the identity and price fields are set; the other ProductInfo fields
                    // keep their defaults.
                    var product = new ProductInfo();
                    product.ProductID = dt.Rows[i]["ptypeid"].ToString();
                    product.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    product.ProductName = dt.Rows[i]["pfullname"].ToString();
                    product.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                    product.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                    product.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                    product.PrePrice4 = 0;
                    product.PrePrice5 = 0;
                    product.PrePrice6 = 0;
                    product.PrePrice7 = 0;
                    product.PrePrice8 = 0;
                    product.PrePrice9 = 0;
                    product.PrePrice10 = 0;
                    product.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    data.Add(product);
                }
            }
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count != 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    var product = new ProductInfo();
                    product.ProductID = dt2.Rows[i]["ptypeid"].ToString();
                    product.ProductNo = dt2.Rows[i]["pusercode"].ToString();
                    product.ProductName = dt2.Rows[i]["pfullname"].ToString();
                    product.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price1"].ToString());
                    product.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price2"].ToString());
                    product.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price3"].ToString());
                    product.PrePrice4 = 0;
                    product.PrePrice5 = 0;
                    product.PrePrice6 = 0;
                    product.PrePrice7 = 0;
                    product.PrePrice8 = 0;
                    product.PrePrice9 = 0;
                    product.PrePrice10 = 0;
                    product.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["Price"].ToString());
                    data.Add(product);
                }
            }
            return data;
        }

        /// <summary>
        /// 获取同正式数据库产品信息。 手动上传产品时使用
        /// | ptypeIds  = 空时全部否则指定 （逗号分隔格式）
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db,ShopInfo si,string ptypeids)
        {
            // The manual upload reads ptype directly without consulting any EcShop record table,
            // so products that were already uploaded are returned too.
            string ptypeids_wsql = "";
            // A null or empty list, or the value "-1", selects every product. There is then no TOP
            // limit, so the whole active leaf catalogue is loaded and each row adds a unit query.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids)&& ptypeids!="-1")
            {
                // Each id is trimmed of spaces and surrounding single quotes, has any inner quote
                // doubled, and is wrapped in quotes. For example, " 001,'002' " gives '001','002',
                // and the clause becomes and a.ptypeid in ('001','002'). An empty piece, as from a
                // trailing comma, becomes '' in the list.
                var ids = ptypeids.Split(',').Select(id => "'" + id.Trim().Trim('\'').Replace("'", "''") + "'");
                ptypeids_wsql = "and  a.ptypeid in ("+ string.Join(",", ids) + ")";         
            }
            string sql = @"select  a.ptypeid,a.pusercode,a.pfullname,  
isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
ISNULL((SELECT top 1  barcode FROM xw_PtypeBarCode WHERE PTypeId=a.ptypeid AND UnitID=0 ),'') AS BarCode,
a.Standard,a.type,a.Area,a.pnamepy,
a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' 
   "+ptypeids_wsql+" order by a.pusercode";
            DataTable dt = db.GetDataTable(sql);
            // No rows returns null rather than an empty list, unlike the sync methods, so callers
            // must check for null.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }            
            List<ProductInfo> data = new List<ProductInfo>();
            // The field mapping and unit lookup match Sync_Products row for row.
            for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var product = new ProductInfo();
                    product.ProductID = dt.Rows[i]["ptypeid"].ToString();
                    product.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    product.ProductName = dt.Rows[i]["pfullname"].ToString();
                    product.Area = dt.Rows[i]["area"].ToString();//产地 	
                    product.PComment = dt.Rows[i]["pcomment"].ToString();
                    product.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                    product.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                    product.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                    product.PrePrice4 = 0;
                    product.PrePrice5 = 0;
                    product.PrePrice6 = 0;
                    product.PrePrice7 = 0;
                    product.PrePrice8 = 0;
                    product.PrePrice9 = 0;
                    product.PrePrice10 = 0;
                    product.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    product.Standard = dt.Rows[i]["Standard"].ToString();
                    product.Type = dt.Rows[i]["type"].ToString();
                    DataTable dtunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x " +
                        "  WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    product.Unit = "";
                    product.BigUnit = "";
                    product.BigUnit2 = "";
                    product.BigUnit3 = "";
                    product.UnitRate = "0";
                    product.UnitRate2 = "0";
                    product.UnitRate3 = "0";
                    if (dtunit != null && dtunit.Rows.Count > 0)
                    {
                        if (dtunit.Rows.Count >= 4)
                        {
                            product.BigUnit3 = dtunit.Rows[3]["Unit1"].ToString();
                            product.UnitRate3 = dtunit.Rows[3]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 3)
                        {
                            product.BigUnit2 = dtunit.Rows[2]["Unit1"].ToString();
                            product.UnitRate2 = dtunit.Rows[2]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 2)
                        {
                            product.BigUnit = dtunit.Rows[1]["Unit1"].ToString();
                            product.UnitRate = dtunit.Rows[1]["URate"].ToString();
                        }
                        if (dtunit.Rows.Count >= 1)
                        {
                            product.Unit = dtunit.Rows[0]["Unit1"].ToString();
                        }
                    }
                    product.BarCode = dt.Rows[i]["BarCode"].ToString();
                    product.PYCode = dt.Rows[i]["pnamepy"].ToString();
                    product.ShortName = dt.Rows[i]["pname"].ToString();
                    data.Add(product);
                }         
            return data;
        }
        /// <summary>
        /// 浏览已经同步过的价格数据
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db,string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The correlated subquery is true exactly when EcShopPriceTrack has a row for the same
            // customer and product, so this lists pairs that have already been sent.
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// 浏览未同步过的价格数据
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db,string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The negated form lists pairs that have no EcShopPriceTrack row yet. Both filters go
            // through the same paging helper.
            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Builds a paged query through the IDataBase query builder instead of raw SQL. The table
        /// list, filters, columns and the caller's filter are all registered on db before
        /// GetResultToTable runs. That call returns one page of 20 rows and sets rowCount and
        /// pageCount.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            var from = new StringHelper();
            // The three tables are listed comma-separated, with the join conditions added as
            // filters below. Leaving out either join filter would turn the query into a cross
            // join.
            from.Append("xw_P_PriceFollow pp ,ptype p,btype b");
            var tables = new StringHelper();
            // stypeid is a constant empty string because the price-follow table has no such
            // column. This keeps the columns aligned with what Sync_DelPriceTrack returns.
            tables.Append("'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode");
            db.AddFilter("pp.ptypeid=p.ptypeid");
            db.AddFilter("pp.btypeid=b.btypeid");
            // The base-unit and type '0007' conditions match those in Sync_PriceTrack, so browsing
            // shows the same kind of rows that automatic sync sends.
            db.AddFilter("pp.UnitID='0'");
            db.AddFilter("pp.PRTypeId='0007'");
            db.AddSelect(from.ToString(), "pp.ptypeid");
            db.ColumnNames = tables.ToString();
            // The product-number text filters p.pusercode with a Like comparison.
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> data = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    m.BUserCode = dt.Rows[i]["busercode"].ToString();
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    m.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    m.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    m.UnitID = "0";
                    m.UnitRate = "1";
                    m.UnitName = "个";
                    // Same Contains check as in Sync_DelPriceTrack, relying on PriceTrack's
                    // equality.
                    if (!data.Contains(m))
                    {
                        data.Add(m);
                    }
                }
            }
            return data;
        }
    }
}
