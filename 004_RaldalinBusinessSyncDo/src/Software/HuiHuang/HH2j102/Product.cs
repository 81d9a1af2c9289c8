/*
 * Reads products, prices and customer price-follow rows through an IDataBase and turns them into
 * ProductInfo and PriceTrack lists for the EcShop sync tables. Each sync method takes at most 20
 * rows per query. It picks them by comparing the live tables (ptype, xw_P_PtypePrice,
 * xw_P_PriceFollow) against EcShop tables that record what was already uploaded, so repeated calls
 * work through the pending rows in batches. Sync_Products and Sync_Price send two formatted copies
 * of one SQL template in a single batch. They read the new rows from the first result table and
 * the changed rows from the second. Product rows get their units from a separate xw_PtypeUnit
 * query per product, and the two paged price-track lookups share one private query builder.
 */
using System.Collections.Generic;

using System.Data;
using Raldalin.Infrastructure.Utilities;

using Raldalin.Models.Model;

using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j102
{
    /// <summary>
    /// Overrides of Base.BaseProduct for the HH2j102 tables; the class holds no fields, so every
    /// call works only from its arguments and the database.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// Returns price-follow rows that still need pushing: up to 20 with no EcShopPriceTrack row
        /// yet and up to 20 whose recorded SalePrice differs from the current price, so one call
        /// yields at most 40 items.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the shared soft database from DatabaseContext; the other
            // sync methods open with the same fallback.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<PriceTrack> lstpt = new List<PriceTrack>();
            // The first branch keeps only products already in EcShopSyncUpLoadProducts and
            // customers present in EcShopCustomer, and its LEFT JOIN with ept.ptypeid IS NULL
            // finds pairs not yet tracked. The second branch takes product and customer codes from
            // the stored EcShopPriceTrack row rather than from ptype and btype. Each TOP 20
            // applies to its own SELECT, and both branches restrict to UnitID 0 and PRTypeId
            // '0007'.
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
AND pp.PRTypeId = '0007'";

            // UNION ALL returns a single result set, so only Tables[0] is read; the two branches
            // cannot return the same follow row, because one needs a missing tracking row and the
            // other a matching one.
            DataSet ds = db.GetDataSet(sql);
            DataTable dtPrice = ds.Tables[0];
            if (dtPrice != null && dtPrice.Rows.Count > 0) {
                for (int i = 0; i < dtPrice.Rows.Count; i++) {
                    PriceTrack pt = new PriceTrack();
                    // costprice is selected as 0 but never copied; SalePrice is wrapped in isnull
                    // in the SQL, so a missing price arrives as "0" rather than an empty string.
                    pt.PtypeID = dtPrice.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dtPrice.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dtPrice.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dtPrice.Rows[i]["pusercode"].ToString();
                    pt.SalePrice = dtPrice.Rows[i]["SalePrice"].ToString();
                    // Unit fields are fixed to match the UnitID = 0 filter in the query, and the
                    // unit name is a constant string rather than a value read from xw_PtypeUnit.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    lstpt.Add(pt);
                }
            }
            return lstpt;
        }

        /// <summary>
        /// Finds up to 20 EcShopPriceTrack entries whose customer and product pair no longer has
        /// any xw_P_PriceFollow row, for removal. The NOT EXISTS test does not filter on UnitID or
        /// PRTypeId, so a follow row of any unit or price type keeps the entry.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<PriceTrack> lstpt = new List<PriceTrack>();
            // ptype and btype are LEFT joined, so an entry whose product or customer record is
            // gone is still returned; its usercode and busercode come back as DBNull, which
            // ToString turns into empty strings.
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
            DataTable dtPrice = db.GetDataTable(sql);
            if (dtPrice != null && dtPrice.Rows.Count > 0) {
                for (int i = 0; i < dtPrice.Rows.Count; i++) {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dtPrice.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dtPrice.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dtPrice.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dtPrice.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dtPrice.Rows[i]["SalePrice"].ToString();
                    // The query names the column stypeid; DataRow lookup by name falls back to a
                    // case-insensitive match, so "Stypeid" finds it.
                    pt.Stypeid = dtPrice.Rows[i]["Stypeid"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // Contains compares with PriceTrack's Equals, so whether a repeated item is
                    // dropped depends on that type's equality; DISTINCT in the SQL already removes
                    // identical rows.
                    if (!lstpt.Contains(pt)) {
                        lstpt.Add(pt);
                    }
                }
            }
            return lstpt;
        }

        /// <summary>
        /// Collects up to 20 active leaf products never uploaded and up to 20 uploaded products
        /// whose code or any of four prices changed, returning the first group before the second
        /// with product fields and units filled in.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string filterProductClassID = "";
            // Only whether si.productclassids is empty matters here: when it has content, products
            // are limited to those whose parent id appears in EcShopProductClass, whatever the
            // string itself holds.
            if (!si.productclassids.IsNullOrEmpty()) {
                filterProductClassID = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Despite its name, this filter selects products that appear in neither
            // EcShopSyncUpLoadProducts nor EcShopSyncUpLoadProducts_SyncDelete, i.e. ones not
            // uploaded and not marked for deletion.
            string filterdelete = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Selects uploaded products whose stored productno differs from pusercode, or whose
            // stored Price or PrePrice1 to PrePrice3 differ from the current xw_P_PtypePrice value
            // for PRTypeId '0001' to '0004' at UnitID 0. A missing current price is compared as 0.
            string fiterupdate=" a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno != a.pusercode or c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // {0} takes one of the two filters above and {1} the optional class filter. The
            // template starts with a newline, so two formatted copies concatenate into a valid
            // two-statement batch. soncount = 0 keeps only items without children, and isstop and
            // deleted exclude stopped and deleted items.
            string sql = @"
select top 20 a.ptypeid,a.pusercode,a.pfullname,  
isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3,
ISNULL((SELECT top 1 barcode FROM xw_PtypeBarCode WHERE PTypeId=a.ptypeid AND UnitID=0 ),'') AS BarCode,
a.Standard,a.type,a.Area,a.pnamepy,
a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and {0} {1} order by a.pusercode";

            List<ProductInfo> ls = new List<ProductInfo>();

            // Both SELECTs run in one round trip and return two tables in order: Tables[0] from
            // the not-uploaded filter and Tables[1] from the changed filter. Swapping the Format
            // calls would swap which group comes first.
            DataSet ds = db.GetDataSet(string.Format(sql,filterdelete,filterProductClassID)+string.Format(sql,fiterupdate,filterProductClassID));
            DataTable dtProducts = ds.Tables[0];
            if (dtProducts != null && dtProducts.Rows.Count != 0) {
                for (int i = 0; i < dtProducts.Rows.Count; i++) {
                    ProductInfo si2 = new ProductInfo();
                    si2.ProductID = dtProducts.Rows[i]["ptypeid"].ToString();
                    si2.ProductNo = dtProducts.Rows[i]["pusercode"].ToString();
                    si2.ProductName = dtProducts.Rows[i]["pfullname"].ToString();
                    si2.Area = dtProducts.Rows[i]["area"].ToString();
                    si2.PComment = dtProducts.Rows[i]["pcomment"].ToString();
                    si2.PrePrice1 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price1"].ToString());
                    si2.PrePrice2 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price2"].ToString());
                    si2.PrePrice3 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price3"].ToString());
                    si2.PrePrice4 = 0;
                    si2.PrePrice5 = 0;
                    si2.PrePrice6 = 0;
                    si2.PrePrice7 = 0;
                    si2.PrePrice8 = 0;
                    si2.PrePrice9 = 0;
                    si2.PrePrice10 = 0;
                    si2.Price = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price"].ToString());
                    si2.Standard = dtProducts.Rows[i]["Standard"].ToString();
                    si2.Type = dtProducts.Rows[i]["type"].ToString();

                    // One extra query per product fetches its units in ascending URate order; the
                    // id is embedded as a string literal with single quotes doubled.
                    DataTable dtpytpeUnit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dtProducts.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    // These defaults stand for products with fewer than four unit rows: absent
                    // unit names stay empty and absent rates stay "0".
                    si2.Unit = "";
                    si2.BigUnit = "";
                    si2.BigUnit2 = "";
                    si2.BigUnit3 = "";
                    si2.UnitRate = "0";
                    si2.UnitRate2 = "0";
                    si2.UnitRate3 = "0";
                    if (dtpytpeUnit != null && dtpytpeUnit.Rows.Count > 0) {
                        // Unit rows are mapped by position: row 0 is the base unit, and rows 1 to
                        // 3 are the larger units with their rates. The rows are ordered by rate, so the
                        // base unit comes first. Rates for
                        // unit slots that are not present stay "0".
                        if (dtpytpeUnit.Rows.Count >= 4) {
                            si2.BigUnit3 = dtpytpeUnit.Rows[3]["Unit1"].ToString();
                            si2.UnitRate3 = dtpytpeUnit.Rows[3]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 3) {
                            si2.BigUnit2 = dtpytpeUnit.Rows[2]["Unit1"].ToString();
                            si2.UnitRate2 = dtpytpeUnit.Rows[2]["URate"].ToString();
                        }


                        if (dtpytpeUnit.Rows.Count >= 2) {
                            si2.BigUnit = dtpytpeUnit.Rows[1]["Unit1"].ToString();
                            si2.UnitRate = dtpytpeUnit.Rows[1]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 1) {
                            si2.Unit = dtpytpeUnit.Rows[0]["Unit1"].ToString();
                        }
                    }
                    
                    //xw_PtypeBarCode 
                    si2.BarCode = dtProducts.Rows[i]["BarCode"].ToString();
                    si2.PYCode = dtProducts.Rows[i]["pnamepy"].ToString();
                    si2.ShortName = dtProducts.Rows[i]["pname"].ToString();

                    ls.Add(si2);
                }
            }

            // The second result table holds uploaded products whose code or prices changed; they
            // are mapped the same way and appended after the new ones.
            DataTable dtProductsSD = ds.Tables[1];
            if (dtProductsSD != null && dtProductsSD.Rows.Count != 0) {
                for (int i = 0; i < dtProductsSD.Rows.Count; i++) {
                    ProductInfo si2 = new ProductInfo();
                    si2.ProductID = dtProductsSD.Rows[i]["ptypeid"].ToString();
                    si2.ProductNo = dtProductsSD.Rows[i]["pusercode"].ToString();
                    si2.ProductName = dtProductsSD.Rows[i]["pfullname"].ToString();
                    si2.Area = dtProductsSD.Rows[i]["area"].ToString();
                    si2.PComment = dtProductsSD.Rows[i]["pcomment"].ToString();
                    si2.PrePrice1 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price1"].ToString());
                    si2.PrePrice2 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price2"].ToString());
                    si2.PrePrice3 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price3"].ToString());
                    si2.PrePrice4 = 0;
                    si2.PrePrice5 = 0;
                    si2.PrePrice6 = 0;
                    si2.PrePrice7 = 0;
                    si2.PrePrice8 = 0;
                    si2.PrePrice9 = 0;
                    si2.PrePrice10 = 0;
                    si2.Price = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price"].ToString());
                    si2.Standard = dtProductsSD.Rows[i]["Standard"].ToString();
                    si2.Type = dtProductsSD.Rows[i]["type"].ToString();

                    DataTable dtpytpeUnit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dtProductsSD.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    si2.Unit = "";
                    si2.BigUnit = "";
                    si2.BigUnit2 = "";
                    si2.BigUnit3 = "";
                    si2.UnitRate = "0";
                    si2.UnitRate2 = "0";
                    si2.UnitRate3 = "0";
                    // Example: unit rows with rates 1, 12 and 48 give Unit from the first row,
                    // BigUnit with UnitRate "12", BigUnit2 with UnitRate2 "48", and BigUnit3 empty
                    // with UnitRate3 "0". Rows beyond the fourth are ignored.
                    if (dtpytpeUnit != null && dtpytpeUnit.Rows.Count > 0) {
                        if (dtpytpeUnit.Rows.Count >= 4) {
                            si2.BigUnit3 = dtpytpeUnit.Rows[3]["Unit1"].ToString();
                            si2.UnitRate3 = dtpytpeUnit.Rows[3]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 3) {
                            si2.BigUnit2 = dtpytpeUnit.Rows[2]["Unit1"].ToString();
                            si2.UnitRate2 = dtpytpeUnit.Rows[2]["URate"].ToString();
                        }


                        if (dtpytpeUnit.Rows.Count >= 2) {
                            si2.BigUnit = dtpytpeUnit.Rows[1]["Unit1"].ToString();
                            si2.UnitRate = dtpytpeUnit.Rows[1]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 1) {
                            si2.Unit = dtpytpeUnit.Rows[0]["Unit1"].ToString();
                        }
                    }

                    //xw_PtypeBarCode 
                    si2.BarCode = dtProductsSD.Rows[i]["BarCode"].ToString();
                    si2.PYCode = dtProductsSD.Rows[i]["pnamepy"].ToString();
                    si2.ShortName = dtProductsSD.Rows[i]["pname"].ToString();

                    ls.Add(si2);
                }
            }
            return ls;

        }

        /// <summary>
        /// Returns up to 20 active leaf products listed in EcShopSyncUpLoadProducts_SyncDelete,
        /// mapped with the same fields and units as Sync_Products; no class filter is applied here.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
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

            DataTable dtProducts = db.GetDataTable(sql);
            List<ProductInfo> ls = new List<ProductInfo>();
            for (int i = 0; i < dtProducts.Rows.Count; i++) {
                ProductInfo si2 = new ProductInfo();
                si2.ProductID = dtProducts.Rows[i]["ptypeid"].ToString();
                si2.ProductNo = dtProducts.Rows[i]["pusercode"].ToString();
                si2.ProductName = dtProducts.Rows[i]["pfullname"].ToString();
                si2.Area = dtProducts.Rows[i]["area"].ToString();
                si2.PComment = dtProducts.Rows[i]["pcomment"].ToString();
                si2.PrePrice1 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price1"].ToString());
                si2.PrePrice2 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price2"].ToString());
                si2.PrePrice3 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price3"].ToString());
                si2.PrePrice4 = 0;
                si2.PrePrice5 = 0;
                si2.PrePrice6 = 0;
                si2.PrePrice7 = 0;
                si2.PrePrice8 = 0;
                si2.PrePrice9 = 0;
                si2.PrePrice10 = 0;
                si2.Price = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price"].ToString());
                si2.Standard = dtProducts.Rows[i]["Standard"].ToString();
                si2.Type = dtProducts.Rows[i]["type"].ToString();



                // Same per-product unit lookup as in Sync_Products, ordered by URate so the base
                // unit comes first.
                DataTable dtpytpeUnit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dtProducts.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");

                si2.Unit = "";
                si2.BigUnit = "";
                si2.BigUnit2 = "";
                si2.BigUnit3 = "";
                si2.UnitRate = "0";
                si2.UnitRate2 = "0";
                si2.UnitRate3 = "0";
                if (dtpytpeUnit != null && dtpytpeUnit.Rows.Count > 0) {
                    if (dtpytpeUnit.Rows.Count >= 4) {
                        si2.BigUnit3 = dtpytpeUnit.Rows[3]["Unit1"].ToString();
                        si2.UnitRate3 = dtpytpeUnit.Rows[3]["URate"].ToString();
                    }
                    if (dtpytpeUnit.Rows.Count >= 3) {
                        si2.BigUnit2 = dtpytpeUnit.Rows[2]["Unit1"].ToString();
                        si2.UnitRate2 = dtpytpeUnit.Rows[2]["URate"].ToString();
                    }


                    if (dtpytpeUnit.Rows.Count >= 2) {
                        si2.BigUnit = dtpytpeUnit.Rows[1]["Unit1"].ToString();
                        si2.UnitRate = dtpytpeUnit.Rows[1]["URate"].ToString();
                    }
                    if (dtpytpeUnit.Rows.Count >= 1) {
                        si2.Unit = dtpytpeUnit.Rows[0]["Unit1"].ToString();
                    }
                }


                //xw_PtypeBarCode 
                si2.BarCode = dtProducts.Rows[i]["BarCode"].ToString();
                si2.PYCode = dtProducts.Rows[i]["pnamepy"].ToString();
                si2.ShortName = dtProducts.Rows[i]["pname"].ToString();

                ls.Add(si2);
            }
            return ls;

        }

        /// <summary>
        /// Returns up to 20 uploaded products with no EcShopSyncUpLoadProductsPrice entry, followed
        /// by up to 20 whose recorded prices differ from current ones; only id, code, name and
        /// prices are filled.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string filterProductClassID = "";
            if (!si.productclassids.IsNullOrEmpty()) {
                filterProductClassID = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // filterUpdate picks products never recorded in EcShopSyncUpLoadProductsPrice.
            string filterUpdate=" a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
            // filterDelete picks recorded products where Price or PrePrice1 to PrePrice3 no longer
            // equal the current xw_P_PtypePrice values, with missing prices read as 0; unlike
            // Sync_Products, a productno change is not compared.
            string filterDelete=" a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // Rows must also already be in EcShopSyncUpLoadProducts, so price updates follow only
            // uploaded products. The template selects no unit, barcode or descriptive columns,
            // which is why the loops below read prices only.
            string sql = @"
                select top 20 a.ptypeid,a.pusercode,a.pfullname,  
                isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3
 
                from ptype a 
                where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
                a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.pusercode";

            List<ProductInfo> ls = new List<ProductInfo>();
            // Tables[0] comes from filterUpdate and Tables[1] from filterDelete, in the order the
            // two formatted strings are concatenated.
            DataSet ds=db.GetDataSet(string.Format(sql,filterUpdate,filterProductClassID)+string.Format(sql,filterDelete,filterProductClassID));

            DataTable dtProducts = ds.Tables[0];
            if (dtProducts != null && dtProducts.Rows.Count != 0) {
                for (int i = 0; i < dtProducts.Rows.Count; i++) {
                    ProductInfo si2 = new ProductInfo();
                    si2.ProductID = dtProducts.Rows[i]["ptypeid"].ToString();
                    si2.ProductNo = dtProducts.Rows[i]["pusercode"].ToString();
                    si2.ProductName = dtProducts.Rows[i]["pfullname"].ToString();
                    si2.PrePrice1 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price1"].ToString());
                    si2.PrePrice2 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price2"].ToString());
                    si2.PrePrice3 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price3"].ToString());
                    si2.PrePrice4 = 0;
                    si2.PrePrice5 = 0;
                    si2.PrePrice6 = 0;
                    si2.PrePrice7 = 0;
                    si2.PrePrice8 = 0;
                    si2.PrePrice9 = 0;
                    si2.PrePrice10 = 0;
                    si2.Price = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price"].ToString());

                    ls.Add(si2);
                }
            }

            // Products with changed prices are appended after the unrecorded ones.
            DataTable dtProductsSD = ds.Tables[1];
            if (dtProductsSD != null && dtProductsSD.Rows.Count != 0) {
                for (int i = 0; i < dtProductsSD.Rows.Count; i++) {
                    ProductInfo si2 = new ProductInfo();
                    si2.ProductID = dtProductsSD.Rows[i]["ptypeid"].ToString();
                    si2.ProductNo = dtProductsSD.Rows[i]["pusercode"].ToString();
                    si2.ProductName = dtProductsSD.Rows[i]["pfullname"].ToString();
                    si2.PrePrice1 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price1"].ToString());
                    si2.PrePrice2 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price2"].ToString());
                    si2.PrePrice3 = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price3"].ToString());
                    si2.PrePrice4 = 0;
                    si2.PrePrice5 = 0;
                    si2.PrePrice6 = 0;
                    si2.PrePrice7 = 0;
                    si2.PrePrice8 = 0;
                    si2.PrePrice9 = 0;
                    si2.PrePrice10 = 0;
                    si2.Price = ConvertHelper.ToDecimal(dtProductsSD.Rows[i]["Price"].ToString());

                    ls.Add(si2);
                }
            }
            return ls;

        }

        /// <summary>
        /// Returns one page of price-follow rows whose customer and product pair already has an
        /// EcShopPriceTrack row.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no,string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Same page query as the synchronized variant, but it keeps pairs with no EcShopPriceTrack
        /// row.
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Builds a paged query through the IDataBase filter API instead of raw SQL: the FROM list
        /// names three tables and the filters below supply the join conditions. db is dereferenced
        /// with no null fallback, so a caller must pass a live instance; PageSize, filters and
        /// columns are all set on it before GetResultToTable runs.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper strFrom = new StringHelper();
            strFrom.Append(@"xw_P_PriceFollow pp ,ptype p,btype b", new object[0]);
            StringHelper strCloumn = new StringHelper();
            // stypeid is a constant empty string and costprice a constant 0, so these results
            // never carry a stype or a cost.
            strCloumn.Append(@"'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode", new object[0]);
            db.AddFilter(@"pp.ptypeid=p.ptypeid");
            db.AddFilter(@"pp.btypeid=b.btypeid");
            // Same UnitID and PRTypeId restriction as Sync_PriceTrack, so the paged view lists
            // rows of the kind that sync method draws from.
            db.AddFilter(@"pp.UnitID='0'");
            db.AddFilter(@"pp.PRTypeId='0007'");
            db.AddSelect(strFrom.ToString(), "pp.ptypeid");
            db.ColumnNames = strCloumn.ToString();

            // The no argument is matched by equality against the product code p.pusercode.
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.Equal);
            db.AddFilter(filterSQL);

            // Only the requested page is returned; rowCount and pageCount are filled through the
            // out parameters.
            DataTable dtProducts = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> ls = new List<PriceTrack>();
            if (dtProducts != null && dtProducts.Rows.Count > 0) {
                for (int i = 0; i < dtProducts.Rows.Count; i++) {
                    PriceTrack si2 = new PriceTrack();
                    si2.PtypeID = dtProducts.Rows[i]["ptypeid"].ToString();
                    si2.BUserCode = dtProducts.Rows[i]["busercode"].ToString();
                    si2.BtypeID = dtProducts.Rows[i]["btypeid"].ToString();
                    si2.Stypeid = dtProducts.Rows[i]["stypeid"].ToString();
                    si2.ProductNo = dtProducts.Rows[i]["pusercode"].ToString();
                    si2.SalePrice = dtProducts.Rows[i]["SalePrice"].ToString();
                    si2.UnitID = "0";
                    si2.UnitRate = "1";
                    si2.UnitName = "个";
                    if (!ls.Contains(si2)) {
                        ls.Add(si2);
                    }
                }
        }
            return ls;
        }
        /// <summary>
        /// Loads products chosen by hand: ptypeids is a comma-separated id list, and an empty value
        /// or "-1" selects every active leaf product. There is no TOP limit, so the whole matching
        /// set is returned in pusercode order.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si,string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string filterptypeids = "";
            if (!ptypeids.IsNullOrEmpty() && ptypeids != "-1") {
                // QuoteIdList rebuilds the list as quoted, escaped literals before it is placed
                // inside IN (...).
                filterptypeids = "and  a.ptypeid in (" + QuoteIdList(ptypeids) + ")";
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
   " + filterptypeids + " order by a.pusercode";

            DataTable dtProducts = db.GetDataTable(sql);
            // Returns null, not an empty list, when nothing matches, so callers must check for
            // null before iterating.
            if (dtProducts == null || dtProducts.Rows.Count == 0) {
                return null;
            }else
            {
                List<ProductInfo> ls = new List<ProductInfo>();
                for (int i = 0; i < dtProducts.Rows.Count; i++) {
                    ProductInfo si2 = new ProductInfo();
                    si2.ProductID = dtProducts.Rows[i]["ptypeid"].ToString();
                    si2.ProductNo = dtProducts.Rows[i]["pusercode"].ToString();
                    si2.ProductName = dtProducts.Rows[i]["pfullname"].ToString();
                    si2.Area = dtProducts.Rows[i]["area"].ToString();
                    si2.PComment = dtProducts.Rows[i]["pcomment"].ToString();
                    si2.PrePrice1 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price1"].ToString());
                    si2.PrePrice2 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price2"].ToString());
                    si2.PrePrice3 = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price3"].ToString());
                    si2.PrePrice4 = 0;
                    si2.PrePrice5 = 0;
                    si2.PrePrice6 = 0;
                    si2.PrePrice7 = 0;
                    si2.PrePrice8 = 0;
                    si2.PrePrice9 = 0;
                    si2.PrePrice10 = 0;
                    si2.Price = ConvertHelper.ToDecimal(dtProducts.Rows[i]["Price"].ToString());
                    si2.Standard = dtProducts.Rows[i]["Standard"].ToString();
                    si2.Type = dtProducts.Rows[i]["type"].ToString();

                    DataTable dtpytpeUnit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dtProducts.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    si2.Unit = "";
                    si2.BigUnit = "";
                    si2.BigUnit2 = "";
                    si2.BigUnit3 = "";
                    si2.UnitRate = "0";
                    si2.UnitRate2 = "0";
                    si2.UnitRate3 = "0";
                    if (dtpytpeUnit != null && dtpytpeUnit.Rows.Count > 0) {
                        if (dtpytpeUnit.Rows.Count >= 4) {
                            si2.BigUnit3 = dtpytpeUnit.Rows[3]["Unit1"].ToString();
                            si2.UnitRate3 = dtpytpeUnit.Rows[3]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 3) {
                            si2.BigUnit2 = dtpytpeUnit.Rows[2]["Unit1"].ToString();
                            si2.UnitRate2 = dtpytpeUnit.Rows[2]["URate"].ToString();
                        }


                        if (dtpytpeUnit.Rows.Count >= 2) {
                            si2.BigUnit = dtpytpeUnit.Rows[1]["Unit1"].ToString();
                            si2.UnitRate = dtpytpeUnit.Rows[1]["URate"].ToString();
                        }
                        if (dtpytpeUnit.Rows.Count >= 1) {
                            si2.Unit = dtpytpeUnit.Rows[0]["Unit1"].ToString();
                        }
                    }
                    //xw_PtypeBarCode 
                    si2.BarCode = dtProducts.Rows[i]["BarCode"].ToString();
                    si2.PYCode = dtProducts.Rows[i]["pnamepy"].ToString();
                    si2.ShortName = dtProducts.Rows[i]["pname"].ToString();

                    ls.Add(si2);
                }
                return ls;
            }
        }

        /// <summary>
        /// Turns a comma-separated id list into SQL string literals. Each entry is trimmed, and an
        /// entry already wrapped in single quotes is unwrapped with its doubled quotes collapsed,
        /// so quoted and bare input give the same result. Blank entries are skipped; if every entry
        /// is blank, the result is an empty string.
        /// </summary>
        private static string QuoteIdList(string ids)
        {
            List<string> parts = new List<string>();
            foreach (string item in ids.Split(',')) {
                string id = item.Trim();
                // Example: "'B''2'" becomes B''2 once the outer quotes are stripped, then B'2
                // after unescaping.
                if (id.Length >= 2 && id[0] == '\'' && id[id.Length - 1] == '\'') {
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                }
                if (id.Length == 0) {
                    continue;
                }
                // Quotes are doubled again and the value is wrapped, so input "A01, 'B''2' ,,"
                // yields 'A01','B''2'.
                parts.Add("'" + id.Replace("'", "''") + "'");
            }
            return string.Join(",", parts.ToArray());
        }
  
    }
}
