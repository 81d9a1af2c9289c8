/*
 * Reads product, unit, price-track and promotion data from the ERP database and turns each result
 * row into the model objects used for shop synchronisation. Each Sync or Get method takes an
 * IDataBase and falls back to DatabaseContext.GetSoftDB() when it is null. It then runs fixed SQL
 * and maps columns by name into PriceTrack, CXPrice or ProductInfo lists. Most queries compare the
 * live ERP tables (ptype, PType_Price, PriceTrack_Sale, PromotePrice) with the EcShop* tables that
 * record what was already sent, so a call returns only new, changed or vanished records in small
 * TOP-limited batches. Most product methods also run one extra query per product to read its
 * units, and every product method keeps one entry per product code.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V93
{
    /// <summary>
    /// Implements the BaseProduct overrides for this ERP variant. It declares no fields, so each
    /// call depends only on its arguments and the database contents.
    /// </summary>
    public class Product : Base.BaseProduct
    {

        /// <summary>
        /// Returns customer-specific sale prices that are pending. That is up to 50 rows never
        /// recorded in EcShopPriceTrack, plus up to 50 recorded rows whose price has since changed,
        /// so one call yields at most 100 items.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the default ERP database from DatabaseContext; every method
            // in this class follows the same pattern.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // The first branch keeps only products listed in EcShopSyncUpLoadProducts, customers
            // linked in EcShopCustomer and units whose Rate is 1. Its LEFT JOIN with the IS NULL
            // test keeps price rows that have no EcShopPriceTrack record for that customer,
            // product and stypeid. The second branch also matches the recorded unit and keeps the
            // row only where the stored SalePrice differs from the current price. It takes product
            // and customer codes from the recorded row instead of joining ptype and btype.
            string sql = @"
SELECT TOP 50
        pp.stypeid, pp.ptypeid, p.usercode as pusercode, pp.btypeid, b.usercode AS busercode,
        ISNULL(pp.Price, 0) AS SalePrice,  pp.uid
FROM    PriceTrack_Sale pp
        JOIN ptype p ON pp.PtypeID = p.typeId
        JOIN btype b ON pp.BtypeID = b.typeId
        JOIN EcShopCustomer ecc ON pp.BtypeID = ecc.CardID
        JOIN EcShopSyncUpLoadProducts ecp ON pp.PtypeID = ecp.PtypeID
        JOIN PType_Units_Ext pu ON pp.ptypeid = pu.ptypeid AND pp.UID = pu.UnitsId AND pu.Rate = 1
        LEFT JOIN EcShopPriceTrack ept ON ept.btypeid = pp.BtypeID AND ept.ptypeid = pp.PtypeID AND ept.stypeid = pp.stypeid
WHERE   ept.btypeid IS NULL
UNION ALL
SELECT TOP 50
        pp.stypeid, pp.ptypeid, c.pusercode, pp.btypeid, c.busercode,
        ISNULL(pp.Price, 0) AS SalePrice, pp.uid
FROM    PriceTrack_Sale pp
        JOIN EcShopPriceTrack c ON c.UnitID = pp.uid AND c.btypeid = pp.btypeid AND c.PtypeID = pp.ptypeId AND c.Stypeid = pp.Stypeid AND c.SalePrice != pp.price;
";
            DataTable dt = db.GetDataTable(sql);

            // A null or empty result skips the loop, so the method returns an empty list rather
            // than null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack h = new PriceTrack();
                    h.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    h.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    h.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    h.BUserCode = dt.Rows[i]["busercode"].ToString();
                    h.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    h.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    h.UnitID = dt.Rows[i]["uid"].ToString();
                    // UnitRate is fixed at "1" and UnitName left empty for every row, matching the
                    // first branch's Rate = 1 unit filter.
                    h.UnitRate = "1";
                    h.UnitName = "";
                    // Contains relies on PriceTrack's own equality, so whether two identical rows
                    // collapse into one depends on how that type compares instances.
                    if (!list.Contains(h))
                    {
                        list.Add(h);
                    }

                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 distinct recorded price tracks that no longer have a matching current
        /// sale price in PriceTrack_Sale.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // A recorded row counts as gone when no PriceTrack_Sale row exists for the same
            // customer, product and stypeid whose unit has a Rate equal to the recorded UnitRate.
            // Price is not compared, so a price change alone never lists a row here. The LEFT
            // JOINs to ptype and btype keep rows whose product or customer record has disappeared,
            // with NULL codes.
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
                    FROM PriceTrack_Sale a  
					left join PType_Units_Ext pu ON a.ptypeid=pu.ptypeid AND a.UID=pu.UnitsId
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pu.Rate=pp.UnitRate)
                ";

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack h = new PriceTrack();
                    h.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    // A NULL code from the LEFT JOINs becomes an empty string through DBNull's
                    // ToString. DataTable column lookup ignores case, so names such as
                    // "saleprice", "Stypeid" and "FullName" find the lower-case aliases.
                    h.BUserCode = dt.Rows[i]["busercode"].ToString();
                    h.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    h.ProductNo = dt.Rows[i]["usercode"].ToString();
                    h.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    h.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    h.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Unit id, rate and name come from the recorded EcShopPriceTrack row.
                    // Sync_PriceTrack instead fixes the rate at "1" and leaves the name empty.
                    h.UnitID = dt.Rows[i]["uid"].ToString();
                    h.UnitRate = dt.Rows[i]["rate"].ToString();
                    h.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!list.Contains(h))
                    {
                        list.Add(h);
                    }

                }
            }
            return list;

        }

        /// <summary>
        /// Returns up to 20 promotion prices, newest StartDate first. A row is picked when its
        /// customer and product pair is new to EcShopCXPrice or when its PromotePrice differs from
        /// the one recorded there.
        /// </summary>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<CXPrice> list = new List<CXPrice>();
            // The first test keeps customers with no EcShopCXPrice row for this product; the
            // second keeps those recorded with a different PromotePrice. b.deleted = 0 and
            // b.soncount = 0 put on the customer the same filter that the product queries put on
            // ptype.
            string wherestr = @" (p1.btypeid not in (select btypeid from EcShopCXPrice where btypeid=p1.btypeid and ptypeid=p1.ptypeid)  or p1.btypeid in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=p1.PromotePrice and c.btypeid=p1.btypeid and ptypeid=p1.ptypeid)) and b.deleted=0 and b.soncount=0 ";
            // The comma joins with their conditions in WHERE act as inner joins, so a promotion
            // whose product or customer row is missing is skipped. With TOP 20 and ORDER BY
            // StartDate desc, the most recent promotions come first when more than 20 are pending.
            string sql = "select top 20 p1.btypeid,p1.ptypeid,p1.StartDate AS PromoStartDate,p1.EndDate AS PromoEndDate,p1.PromotePrice as Promoprice,p.usercode AS pusercode,b.usercode AS busercode\r\n from PromotePrice p1\r\n,ptype p\r\n,btype b \r\n where p1.ptypeid=p.typeid and p1.btypeid=b.typeid and   " + wherestr + "   ORDER BY p1.StartDate desc";
            DataTable dt = db.GetDataTable(sql);

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CXPrice h = new CXPrice();
                    h.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    h.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    h.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    h.BUserCode = dt.Rows[i]["busercode"].ToString();
                    h.StartDate = dt.Rows[i]["PromoStartDate"].ToString().ToDateTime();
                    h.EndDate = dt.Rows[i]["PromoEndDate"].ToString().ToDateTime();
                    h.PromotePrice = dt.Rows[i]["Promoprice"].ToString();

                    // As with the price-track lists, Contains depends on CXPrice's equality.
                    if (!list.Contains(h))
                    {
                        list.Add(h);
                    }

                }
            }
            return list;

        }


        /// <summary>
        /// Returns products to upload or re-upload, with units, barcode, PyCode and short name
        /// filled in. It takes up to 20 products never uploaded and up to 20 uploaded ones whose
        /// stored fields differ from the ERP.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {

            if (db == null) db = DatabaseContext.GetSoftDB();
            string typestr = "";

            // When the shop has any productclassids, products are limited to those whose parid is
            // listed in EcShopProductClass. The ids in si.productclassids are not put into the SQL
            // themselves.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                typestr = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }


            string editprostr = "";

            // Product name and Standard are compared only when AppKey and AppSecret both equal
            // these two fixed strings. Otherwise only the code and the prices count as a change.
            // The text ends in "or" so it joins the comparison chain in where2.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                editprostr = " c.ProductName!=a.fullname or   c.Standard!=a.Standard or";
            }
            else
            {
                editprostr = "";
            }

            // where1 picks products absent from both the uploaded list and the SyncDelete list, so
            // a product held in SyncDelete is not offered again as new.
            string where1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
            // where2 picks uploaded products whose stored code, market, cost, retail or any of the
            // ten preset prices differs from PType_Price. With SQL != a NULL on either side gives
            // unknown, so a NULL value alone does not mark a product as changed.
            string where2 = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (" + editprostr + @" c.productno!=a.usercode 
or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2
or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7
or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";
           
            // {0} takes where1 or where2 and {1} the optional class filter. The filter starts with
            // " and", so an empty string still leaves valid SQL. deleted = 0, soncount = 0 and
            // typeid != '00000' narrow the rows, and each branch returns at most 20 ordered by
            // usercode.
            string sql = @"
select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";

            List<ProductInfo> list = new List<ProductInfo>();

            DataSet ds1 = new DataSet();
            DataTable dt = new DataTable();
            // Both formatted queries run as one batch, giving Tables[0] for new products and
            // Tables[1] for changed ones. The code indexes both tables directly, so the database
            // layer has to return one table per statement.
            ds1 = db.GetDataSet(String.Format(sql,where1,typestr)  + ";" + string.Format(sql,where2, typestr));

            dt = ds1.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo h = new ProductInfo();
                    h.ProductID = dt.Rows[i]["typeid"].ToString();
                    h.ProductNo = dt.Rows[i]["usercode"].ToString();
                    h.ProductName = dt.Rows[i]["fullname"].ToString();
                    // Text columns are copied as they are. Price columns go through ToDecimal
                    // after ISNULL has already replaced missing prices with 0.
                    h.Area = dt.Rows[i]["area"].ToString();
                    h.PComment = dt.Rows[i]["comment"].ToString();
                    h.PrePrice1 = dt.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    h.PrePrice2 = dt.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    h.PrePrice3 = dt.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    h.PrePrice4 = dt.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    h.PrePrice5 = dt.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    h.PrePrice6 = dt.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    h.PrePrice7 = dt.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    h.PrePrice8 = dt.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    h.PrePrice9 = dt.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    h.PrePrice10 = dt.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    h.Price = dt.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    h.CostPrice = dt.Rows[i]["CostPrice"].ToString().ToDecimal();
                    h.MktPrice = dt.Rows[i]["Mktprice"].ToString().ToDecimal();
                    h.Standard = dt.Rows[i]["Standard"].ToString();
                    h.Type = dt.Rows[i]["type"].ToString();

                    // One extra query per product lists its unit names and rates in ascending rate
                    // order; the id is quoted with any single quote doubled. For unit rows with
                    // rates 1, 12 and 48, Unit takes the first name, BigUnit gets rate "12" and
                    // BigUnit2 gets "48". BigUnit3 stays "" with rate "0".
                    DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    // The defaults are set before the unit rows are read, so a product with no
                    // unit rows still sends empty names and "0" rates.
                    h.Unit = "";
                    h.BigUnit = "";
                    h.BigUnit2 = "";
                    h.BigUnit3 = "";
                    h.UnitRate = "0";
                    h.UnitRate2 = "0";
                    h.UnitRate3 = "0";
                    
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        // Unit rows are taken by position in ascending rate order:
                        // row 0 is the base unit (name only), rows 1 to 3 fill BigUnit, BigUnit2
                        // and BigUnit3 with their rates. A fifth or later unit is ignored; a
                        // missing one keeps the "" or "0" set above.
                        if (!(dt2.Rows.Count < 4))
                        {
                            h.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                            h.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 3))
                        {
                            h.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                            h.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 2))
                        {
                            h.BigUnit = dt2.Rows[1]["fullname"].ToString();
                            h.UnitRate = dt2.Rows[1]["rate"].ToString();

                        }
                        if (!(dt2.Rows.Count < 1))
                        {
                            h.Unit = dt2.Rows[0]["fullname"].ToString();
                        }
                    }

                    h.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    h.PYCode = dt.Rows[i]["PyCode"].ToString();
                    h.ShortName = dt.Rows[i]["name"].ToString();
                    // Products are keyed by ProductNo, not ProductID, so a later row whose code
                    // matches an earlier one is dropped even if its typeid differs. where1 and
                    // where2 select disjoint typeids, so this matters only when product codes
                    // repeat.
                    if (!list.Exists(x => x.ProductNo == h.ProductNo))
                    {
                        list.Add(h);
                    }

                }
            }


            // The second result set holds uploaded products with changed fields and is mapped
            // field for field like the first, including the unit lookup.
            DataTable dt3 = ds1.Tables[1];
            if (dt3 != null && dt3.Rows.Count > 0)
            {
                for (int i = 0; i < dt3.Rows.Count; i++)
                {
                    ProductInfo h = new ProductInfo();
                    h.ProductID = dt3.Rows[i]["typeid"].ToString();
                    h.ProductNo = dt3.Rows[i]["usercode"].ToString();
                    h.ProductName = dt3.Rows[i]["fullname"].ToString();
                    h.Area = dt3.Rows[i]["area"].ToString();
                    h.PComment = dt3.Rows[i]["comment"].ToString();
                    h.PrePrice1 = dt3.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    h.PrePrice2 = dt3.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    h.PrePrice3 = dt3.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    h.PrePrice4 = dt3.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    h.PrePrice5 = dt3.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    h.PrePrice6 = dt3.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    h.PrePrice7 = dt3.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    h.PrePrice8 = dt3.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    h.PrePrice9 = dt3.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    h.PrePrice10 = dt3.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    h.Price = dt3.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    h.CostPrice = dt3.Rows[i]["CostPrice"].ToString().ToDecimal();
                    h.MktPrice = dt3.Rows[i]["Mktprice"].ToString().ToDecimal();
                    h.Standard = dt3.Rows[i]["Standard"].ToString();
                    h.Type = dt3.Rows[i]["type"].ToString();

                    DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt3.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    h.Unit = "";
                    h.BigUnit = "";
                    h.BigUnit2 = "";
                    h.BigUnit3 = "";
                    h.UnitRate = "0";
                    h.UnitRate2 = "0";
                    h.UnitRate3 = "0";
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        if (!(dt2.Rows.Count < 4))
                        {
                            h.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                            h.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 3))
                        {
                            h.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                            h.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 2))
                        {
                            h.BigUnit = dt2.Rows[1]["fullname"].ToString();
                            h.UnitRate = dt2.Rows[1]["rate"].ToString();

                        }
                        if (!(dt2.Rows.Count < 1))
                        {
                            h.Unit = dt2.Rows[0]["fullname"].ToString();
                        }
                    }

                    h.BarCode = dt3.Rows[i]["EntryCode"].ToString();
                    h.PYCode = dt3.Rows[i]["PyCode"].ToString();
                    h.ShortName = dt3.Rows[i]["name"].ToString();
                    // The code check spans both result sets, so the first table's row wins when a
                    // code appears in both.
                    if (!list.Exists(x => x.ProductNo == h.ProductNo))
                    {
                        list.Add(h);
                    }

                }
            }
            return list;
        }

        /// <summary> 
        /// 获取取消审核的商品（需要更新状态为 未审核 的商品 ）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            // Takes up to 20 live products listed in EcShopSyncUpLoadProducts_SyncDelete, with no
            // class filter and no comparison against stored values. Cost and market price are
            // neither selected nor set, so those ProductInfo fields keep their defaults.
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo h = new ProductInfo();
                    h.ProductID = dt.Rows[i]["typeid"].ToString();
                    h.ProductNo = dt.Rows[i]["usercode"].ToString();
                    h.ProductName = dt.Rows[i]["fullname"].ToString();
                    h.Area = dt.Rows[i]["area"].ToString();
                    h.PComment = dt.Rows[i]["comment"].ToString();
                    h.PrePrice1 = dt.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    h.PrePrice2 = dt.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    h.PrePrice3 = dt.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    h.PrePrice4 = dt.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    h.PrePrice5 = dt.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    h.PrePrice6 = dt.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    h.PrePrice7 = dt.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    h.PrePrice8 = dt.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    h.PrePrice9 = dt.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    h.PrePrice10 = dt.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    h.Price = dt.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    h.Standard = dt.Rows[i]["Standard"].ToString();
                    h.Type = dt.Rows[i]["type"].ToString();

                    // Units are read and placed by position exactly as in Sync_Products, so each
                    // product here carries the same unit data.
                    DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    h.Unit = "";
                    h.BigUnit = "";
                    h.BigUnit2 = "";
                    h.BigUnit3 = "";
                    h.UnitRate = "0";
                    h.UnitRate2 = "0";
                    h.UnitRate3 = "0";
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        if (!(dt2.Rows.Count < 4))
                        {
                            h.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                            h.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 3))
                        {
                            h.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                            h.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                        }
                        if (!(dt2.Rows.Count < 2))
                        {
                            h.BigUnit = dt2.Rows[1]["fullname"].ToString();
                            h.UnitRate = dt2.Rows[1]["rate"].ToString();

                        }
                        if (!(dt2.Rows.Count < 1))
                        {
                            h.Unit = dt2.Rows[0]["fullname"].ToString();
                        }
                    }

                    h.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    h.PYCode = dt.Rows[i]["PyCode"].ToString();
                    h.ShortName = dt.Rows[i]["name"].ToString();
                    // Entries are keyed by ProductNo here too, keeping the first row for each
                    // code.
                    if (!list.Exists(x => x.ProductNo == h.ProductNo))
                    {
                        list.Add(h);
                    }

                }
            }

            return list;
        }


        /// <summary>
        /// Returns price-only updates for products that are already uploaded. It takes up to 20
        /// with no row yet in EcShopSyncUpLoadProductsPrice and up to 20 whose recorded prices
        /// differ from PType_Price.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string typestr = "";
            
           
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                typestr = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }


            // Price state is read from the separate EcShopSyncUpLoadProductsPrice table, apart
            // from the product upload state that Sync_Products compares against.
            string where1 = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";

            // Only cost, market, retail and the ten preset prices are compared, so a name or code
            // change alone never brings a product into this list.
            string where2 = @"
                a.typeId IN (
                SELECT  c.ptypeid
                FROM    EcShopSyncUpLoadProductsPrice c
                WHERE   ( c.CostPrice != d.PreBuyPrice1 OR c.Mktprice != d.TopSalePrice OR c.Price != d.RetailPrice OR 
                          c.PrePrice1 != d.PreSalePrice1 OR c.PrePrice2 != d.PreSalePrice2 OR c.PrePrice3 != d.PreSalePrice3 OR 
                          c.PrePrice4 != d.PreSalePrice4 OR c.PrePrice5 != d.PreSalePrice5 OR c.PrePrice6 != d.PreSalePrice6 OR 
                          c.PrePrice7 != d.PreSalePrice7 OR c.PrePrice8 != d.PreSalePrice8 OR c.PrePrice9 != d.PreSalePrice9 OR 
                          c.PrePrice10 != d.PreSalePrice10) AND c.ptypeid = a.typeid )";

            // The base query itself requires the product to be in EcShopSyncUpLoadProducts, so
            // products never uploaded get no price update. Only codes, names and prices are
            // selected: no units, barcode or text fields.
            string sql = @"
                SELECT TOP 20
                        a.usercode, a.typeid, a.fullname, ISNULL(d.PreBuyPrice1, 0) AS CostPrice,ISNULL(d.TopSalePrice,0) as Mktprice,
                        ISNULL(d.RetailPrice, 0) AS RetailPrice, ISNULL(d.PreSalePrice1, 0) AS PreSalePrice1,
                        ISNULL(d.PreSalePrice2, 0) AS PreSalePrice2, ISNULL(d.PreSalePrice3, 0) AS PreSalePrice3,
                        ISNULL(d.PreSalePrice4, 0) AS PreSalePrice4, ISNULL(d.PreSalePrice5, 0) AS PreSalePrice5,
                        ISNULL(d.PreSalePrice6, 0) AS PreSalePrice6, ISNULL(d.PreSalePrice7, 0) AS PreSalePrice7,
                        ISNULL(d.PreSalePrice8, 0) AS PreSalePrice8, ISNULL(d.PreSalePrice9, 0) AS PreSalePrice9,
                        ISNULL(d.PreSalePrice10, 0) AS PreSalePrice10
                FROM    ptype a ,
                        PType_Price d
                WHERE   d.ptypeid = a.typeid AND a.deleted = 0 AND a.soncount = 0 AND a.typeid != '00000' AND a.typeid IN (
                        SELECT  PtypeID
                        FROM    [EcShopSyncUpLoadProducts] )
                and {0} {1}
                ORDER BY a.usercode ;";

            DataSet ds1 = new DataSet();
            DataTable dt = new DataTable();
            // As in Sync_Products, one batch yields two tables: Tables[0] for products with no
            // price record and Tables[1] for changed prices.
            ds1 = db.GetDataSet(String.Format(sql,where1,typestr)+";" + String.Format(sql, where2, typestr));

            List<ProductInfo> list = new List<ProductInfo>();
            dt = ds1.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo h = new ProductInfo();
                    h.ProductID = dt.Rows[i]["typeid"].ToString();
                    h.ProductNo = dt.Rows[i]["usercode"].ToString();
                    h.ProductName = dt.Rows[i]["fullname"].ToString();
                    h.PrePrice1 = dt.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    h.PrePrice2 = dt.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    h.PrePrice3 = dt.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    h.PrePrice4 = dt.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    h.PrePrice5 = dt.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    h.PrePrice6 = dt.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    h.PrePrice7 = dt.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    h.PrePrice8 = dt.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    h.PrePrice9 = dt.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    h.PrePrice10 = dt.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    h.Price = dt.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    h.CostPrice = dt.Rows[i]["CostPrice"].ToString().ToDecimal();
                    h.MktPrice = dt.Rows[i]["Mktprice"].ToString().ToDecimal();
                    // The price items are keyed by ProductNo like the full product lists, so the
                    // first row for a code is the one kept.
                    if (!list.Exists(x => x.ProductNo == h.ProductNo))
                    {
                        list.Add(h);
                    }

                }
            }
            // The second table holds changed prices and is mapped the same way; it shares the list
            // and the code check with the first.
            DataTable dt2 = ds1.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    ProductInfo h = new ProductInfo();
                    h.ProductID = dt2.Rows[i]["typeid"].ToString();
                    h.ProductNo = dt2.Rows[i]["usercode"].ToString();
                    h.ProductName = dt2.Rows[i]["fullname"].ToString();
                    h.PrePrice1 = dt2.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    h.PrePrice2 = dt2.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    h.PrePrice3 = dt2.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    h.PrePrice4 = dt2.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    h.PrePrice5 = dt2.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    h.PrePrice6 = dt2.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    h.PrePrice7 = dt2.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    h.PrePrice8 = dt2.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    h.PrePrice9 = dt2.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    h.PrePrice10 = dt2.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    h.Price = dt2.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    h.CostPrice = dt2.Rows[i]["CostPrice"].ToString().ToDecimal();
                    h.MktPrice = dt2.Rows[i]["Mktprice"].ToString().ToDecimal();
                    if (!list.Exists(x => x.ProductNo == h.ProductNo))
                    {
                        list.Add(h);
                    }

                }
            }

            return list;
        }


        /// <summary>
        /// Fetches products on demand, with no TOP limit and no comparison against the sync tables.
        /// It returns all live products when ptypeids is empty or "-1", and otherwise only the
        /// listed ids.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string typestr = "";


            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // ToSqlIdList turns input such as "101, '102'" into '101','102', so the IN list
                // always holds quoted text values.
                typestr = "and  a.typeid in (" + ToSqlIdList(ptypeids) + ")";
            }

            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000'  
  " + typestr + " order by a.usercode ";

            // The table is used without a null check here, so the loop expects GetDataTable to
            // return a table even when no rows match.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo h = new ProductInfo();
                h.ProductID = dt.Rows[i]["typeid"].ToString();
                h.ProductNo = dt.Rows[i]["usercode"].ToString();
                h.ProductName = dt.Rows[i]["fullname"].ToString();
                h.Area = dt.Rows[i]["area"].ToString();
                h.PComment = dt.Rows[i]["comment"].ToString();
                h.PrePrice1 = dt.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                h.PrePrice2 = dt.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                h.PrePrice3 = dt.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                h.PrePrice4 = dt.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                h.PrePrice5 = dt.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                h.PrePrice6 = dt.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                h.PrePrice7 = dt.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                h.PrePrice8 = dt.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                h.PrePrice9 = dt.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                h.PrePrice10 = dt.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                h.Price = dt.Rows[i]["RetailPrice"].ToString().ToDecimal();
                h.CostPrice = dt.Rows[i]["CostPrice"].ToString().ToDecimal();
                h.MktPrice = dt.Rows[i]["Mktprice"].ToString().ToDecimal();
                h.Standard = dt.Rows[i]["Standard"].ToString();
                h.Type = dt.Rows[i]["type"].ToString();

                // Because there is no TOP limit, an unfiltered call runs one unit query for every
                // selected product, on top of the main query.
                DataTable dt2 = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                h.Unit = "";
                h.BigUnit = "";
                h.BigUnit2 = "";
                h.BigUnit3 = "";
                h.UnitRate = "0";
                h.UnitRate2 = "0";
                h.UnitRate3 = "0";
                if (dt2 != null && dt2.Rows.Count > 0)
                {
                    if (!(dt2.Rows.Count < 4))
                    {
                        h.BigUnit3 = dt2.Rows[3]["fullname"].ToString();
                        h.UnitRate3 = dt2.Rows[3]["rate"].ToString();
                    }
                    if (!(dt2.Rows.Count < 3))
                    {
                        h.BigUnit2 = dt2.Rows[2]["fullname"].ToString();
                        h.UnitRate2 = dt2.Rows[2]["rate"].ToString();
                    }
                    if (!(dt2.Rows.Count < 2))
                    {
                        h.BigUnit = dt2.Rows[1]["fullname"].ToString();
                        h.UnitRate = dt2.Rows[1]["rate"].ToString();

                    }
                    if (!(dt2.Rows.Count < 1))
                    {
                        h.Unit = dt2.Rows[0]["fullname"].ToString();
                    }
                }


                h.BarCode = dt.Rows[i]["EntryCode"].ToString();
                h.PYCode = dt.Rows[i]["PyCode"].ToString();
                h.ShortName = dt.Rows[i]["name"].ToString();
                // The list is keyed by ProductNo, so a code that repeats across typeids keeps only
                // its first row in usercode order.
                if (!list.Exists(x => x.ProductNo == h.ProductNo))
                {
                    list.Add(h);
                }

            }

            return list;
        }

        /// <summary>
        /// Builds a comma-separated SQL list of quoted ids from a comma-separated string. Each
        /// piece is trimmed of whitespace and then of outer single quotes, and any quote left
        /// inside is doubled, so " 7 ,'8'" gives '7','8'. An empty piece becomes '' and is kept. A
        /// null ids throws at Split, so the only caller runs it after its IsNullOrEmpty check.
        /// </summary>
        private static string ToSqlIdList(string ids)
        {
            List<string> parts = new List<string>();
            foreach (string part in ids.Split(','))
            {
                string id = part.Trim().Trim('\'');
                parts.Add("'" + id.Replace("'", "''") + "'");
            }
            return string.Join(",", parts.ToArray());
        }
    }
}
