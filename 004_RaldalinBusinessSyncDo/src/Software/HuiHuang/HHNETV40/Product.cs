/*
 * Reads this software's product, price, promotion and stock tables, compares them with the EcShop*
 * tables that record what was last synced, and maps the rows that still need work into CXPrice,
 * PriceTrack, GoodsInfo, ProductInfo or ProductClassInfo models. The Sync_* methods run fixed SQL
 * capped by TOP n, so each call yields one batch of new, changed or removed rows, and a row stops
 * qualifying once its tracking table holds matching values. The paged Get* methods instead set the
 * source, columns, filters and sort on the passed IDataBase and only then call GetResultToTable,
 * so that order must be kept. The batch methods and GetSyncSoftProductsHand fall back to
 * DatabaseContext.GetSoftDB() when db is null; the paged and class lookups use db as given. Most
 * lists are de-duplicated in C# on product number, class id or product/stock pair, keeping the
 * first row met.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HHNETV40
{
    /// <summary>
    /// Each override reads ptype (products, plus class nodes where soncount &lt;&gt; 0), btype,
    /// PriceTrack, PromotePrice, GoodsStocks and Stock; leaf rows are those with soncount = 0, and
    /// most product queries skip typeid '00000'.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 软件促销价比对择数据
        /// 比对规则:已同步且促销价相同为相同,
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            // A null db is replaced by the software database from DatabaseContext; the other batch
            // methods open with the same fallback.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            var list = new List<CXPrice>();
            // Picks at most 20 promotion rows, newest start date first, whose btype/ptype pair
            // either has no EcShopCXPrice row yet or has one whose PromotePrice differs. Example:
            // a pair priced 8.50 in PromotePrice and 9.00 in EcShopCXPrice is returned; once
            // EcShopCXPrice holds 8.50 it no longer qualifies. Only non-deleted leaf btype rows
            // count.
            string sql = @"
SELECT TOP 20
        p1.btypeid btypeid ,
        p1.ptypeid ptypeid ,
        p1.StartDate PromoStartDate ,
        p1.EndDate PromoEndDate ,
        p1.PromotePrice Promoprice ,
        p.usercode pusercode ,
        b.usercode busercode
FROM    PromotePrice p1 ,
        ptype p ,
        btype b
WHERE   p1.ptypeid = p.typeid
        AND p1.btypeid = b.typeid
        AND ( p1.btypeid NOT IN ( SELECT    btypeid
                                  FROM      EcShopCXPrice
                                  WHERE     btypeid = p1.btypeid
                                            AND ptypeid = p1.ptypeid )
              OR p1.btypeid IN ( SELECT c.btypeid
                                 FROM   EcShopCXPrice c
                                 WHERE  c.PromotePrice != p1.PromotePrice
                                        AND c.btypeid = p1.btypeid
                                        AND ptypeid = p1.ptypeid )
            )
        AND b.deleted = 0
        AND b.soncount = 0
ORDER BY p1.StartDate DESC
";
            DataTable dt = db.GetDataTable(sql);
            // A null or empty result yields an empty list rather than null, so callers can iterate
            // without checks.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var newi = new CXPrice();
                    // Ids and the price stay as strings; only the two dates go through
                    // ConvertHelper.ToDateTime, which receives the column's string form.
                    newi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    newi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    newi.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    newi.BUserCode = dt.Rows[i]["busercode"].ToString();
                    newi.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["PromoStartDate"].ToString());
                    newi.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["PromoEndDate"].ToString());
                    newi.PromotePrice = dt.Rows[i]["Promoprice"].ToString();
                    // Duplicate filtering relies on how CXPrice defines equality; the SQL has no
                    // DISTINCT, so repeated promotion rows reach this check.
                    if (!list.Contains(newi))
                    {
                        list.Add(newi);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 软件卡/商品价格比对择数据
        /// 比对规则:已同步且价格相同(特指售价,成本价忽略)为相同,
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            var list = new List<PriceTrack>();
            // Selects up to 50 distinct price rows for btype ids listed in EcShopCustomer.cardid
            // and products already in EcShopSyncUpLoadProducts, where the pair is missing from
            // EcShopPriceTrack or its sale price differs. Both sides go through ISNULL(...,0), so
            // a NULL sale price on one side and 0 on the other count as equal. Example: stored
            // 12.00, current 11.50 → returned. Cost price is selected but takes no part in the
            // comparison.
            string sql =
                @"
SELECT DISTINCT TOP 50
        pp.ptypeid ,
        p.usercode pusercode,
        pp.btypeid ,
        ISNULL(pp.costprice,0) AS costprice ,
        ISNULL(pp.saleprice, 0) AS saleprice ,
        b.usercode busercode
FROM    PriceTrack pp ,
        ptype p ,
        btype b
WHERE   pp.ptypeid = p.typeid
        AND pp.btypeid = b.typeid
        AND pp.btypeid IN ( SELECT  cardid
                            FROM    EcShopCustomer )
        AND pp.ptypeid IN ( SELECT  ptypeid
                            FROM    EcShopSyncUpLoadProducts )
        AND ( pp.btypeid NOT IN ( SELECT    btypeid
                                  FROM      [EcShopPriceTrack]
                                  WHERE     btypeid = b.typeid
                                            AND ptypeid = p.typeid )
              OR pp.btypeId IN (
              SELECT    c.btypeid
              FROM      EcShopPriceTrack c
              WHERE     ISNULL(c.SalePrice, 0) != ISNULL(pp.saleprice, 0)
                        AND c.btypeid = b.typeid
                        AND c.ptypeid = p.typeid )
            )
        AND b.deleted = 0
        AND b.soncount = 0
";
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // costprice is read by the query but not copied into the model; only the sale
                    // price is carried.
                    var se = new PriceTrack();
                    se.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    se.BUserCode = dt.Rows[i]["busercode"].ToString();
                    se.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    se.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    // Every track row is sent as one base unit: unit id "0", rate "1" and a fixed
                    // unit name; no unit data is read from the database.
                    se.UnitID = "0";
                    se.UnitRate = "1";
                    se.UnitName = "个";
                    // Duplicate filtering depends on PriceTrack's equality; DISTINCT in the SQL
                    // already removes identical rows.
                    if (!list.Contains(se))
                    {
                        list.Add(se);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 已同步但软件中已不存在的卡/商品价格数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            var list = new List<PriceTrack>();
            // Finds up to 20 rows in EcShopPriceTrack whose btypeid/ptypeid pair no longer exists
            // in PriceTrack, i.e. synced prices that should be removed. The LEFT JOINs keep the
            // row even when the product or btype record itself is gone; then pusercode or
            // busercode comes back NULL, and ToString() on DBNull gives an empty string.
            string sql =
                @"
  SELECT DISTINCT TOP 20
            pp.stypeid ,
            pp.ptypeid ,
            p.usercode pusercode,
            pp.btypeid ,
            ISNULL(pp.costprice, 0) AS costprice ,
            ISNULL(pp.SalePrice, 0) AS SalePrice ,
            b.usercode AS busercode
  FROM      EcShopPriceTrack pp
            LEFT JOIN ptype p ON pp.PtypeID = p.typeId
            LEFT JOIN btype b ON pp.BtypeID = b.typeId
  WHERE     NOT EXISTS ( SELECT TOP 1
                                1
                         FROM   PriceTrack a
                         WHERE  a.btypeid = pp.BtypeID
                                AND a.ptypeid = pp.PtypeID )
";

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var se = new PriceTrack();
                    se.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    se.BUserCode = dt.Rows[i]["busercode"].ToString();
                    se.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    // The query spells SalePrice and stypeid with different casing; DataRow column
                    // lookup falls back to a case-insensitive match, so these names still resolve.
                    se.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    se.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    se.UnitID = "0";
                    se.UnitRate = "1";
                    se.UnitName = "个";
                    if (!list.Contains(se))
                    {
                        list.Add(se);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 软件库存数比对择数据
        /// 比对规则:已同步且库存数量相同为相同,
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // PageSize is set on the db object passed in; the SQL below caps its own rows with
            // TOP.
            db.PageSize = 100;
            string where = string.Empty;
            // si must not be null here. When si.productclassids is non-empty, products are limited
            // to those whose parent class is in EcShopProductClass, and the same fragment is
            // spliced into the first two passes.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Builds the batch in a temp table in three passes of up to 30 + 30 + 50 = 110 rows:
            // pairs never recorded, recorded pairs whose quantity differs, and recorded non-zero
            // pairs whose stock no longer has any GoodsStocks row. Quantity is SUM(qty) for the
            // pair, 0 when none. The sk.soncount = 0 test also drops products with no stock row,
            // since a NULL never equals 0. SELECT ... INTO fixes the columns and the INSERTs fill
            // them by position, so their order must stay ptypeid, pusercode, pfullname, ktypeid,
            // kusercode, kfullname, qty.
            string sql =
                @"
SELECT TOP 30
        a.typeid ptypeid ,
        a.usercode pusercode ,
        ISNULL(a.fullname, a.typeid + '的商品') AS pfullname ,
        sk.typeid ktypeid ,
        sk.usercode kusercode ,
        sk.fullname kfullname ,
        ISNULL(( SELECT SUM(qty)
                 FROM   GoodsStocks
                 WHERE  PtypeID = a.typeid
                        AND KtypeID = sk.typeid
               ), 0) AS qty
INTO    #temptable_prostock
FROM    ptype a
        LEFT JOIN goodsstocks sg ON a.typeid = sg.ptypeid
        LEFT JOIN Stock sk ON sk.typeid = sg.ktypeid
WHERE   a.deleted = 0
        AND a.soncount = 0 " + where + @"
        AND a.typeid != '00000'
        AND sk.soncount = 0
        AND a.typeid IN ( SELECT DISTINCT
                                    PtypeId
                          FROM      EcShopSyncUpLoadProducts )
        AND a.typeid NOT IN ( SELECT    ptypeid
                              FROM      [EcShopSyncProductStockCounts]
                              WHERE     ktypeid = sk.typeid
                                        AND ptypeid = a.typeid )  

INSERT  INTO #temptable_prostock
        SELECT TOP 30
                a.typeid ptypeid ,
                a.usercode pusercode ,
                ISNULL(a.fullname, a.typeid + '的商品') AS pfullname ,
                sk.typeid ktypeid ,
                sk.usercode kusercode ,
                sk.fullname kfullname ,
                ISNULL(( SELECT SUM(qty)
                         FROM   GoodsStocks
                         WHERE  PtypeID = a.typeid
                                AND KtypeID = sk.typeid
                       ), 0) AS qty
        FROM    ptype a
                LEFT JOIN goodsstocks sg ON a.typeid = sg.ptypeid
                LEFT JOIN Stock sk ON sk.typeid = sg.ktypeid
        WHERE   a.deleted = 0
                AND a.soncount = 0 " + where + @"
                AND a.typeid != '00000'
                AND sk.soncount = 0
                AND a.typeid IN ( SELECT DISTINCT
                                            PtypeId
                                  FROM      EcShopSyncUpLoadProducts )
                AND EXISTS ( SELECT 1
                             FROM   EcShopSyncProductStockCounts c
                             WHERE  ISNULL(c.qty, 0) != ISNULL(( SELECT
                                                              SUM(qty)
                                                              FROM
                                                              GoodsStocks
                                                              WHERE
                                                              PtypeID = a.typeid
                                                              AND KtypeID = sk.typeid
                                                              ), 0)
                                    AND c.ptypeid = a.typeid
                                    AND c.ktypeid = sk.typeid ) 
INSERT  INTO #temptable_prostock
        SELECT TOP 50
                e.[PtypeID] ,
                e.[ProductNo] AS pusercode ,
                ISNULL(e.[ProductName], e.[PtypeID] + '的商品') AS pfullname ,
                e.[KtypeID] ,
                e.[KUserCode] ,
                e.[KFullName] ,
                0 AS [Qty]
        FROM    [EcShopSyncProductStockCounts] e
        WHERE   e.ktypeid NOT IN ( SELECT 
        DISTINCT                            sg.ktypeid
                                   FROM     GoodsStocks sg
                                   WHERE    sg.ptypeid = e.ptypeid
                                            AND sg.ktypeid = e.ktypeid
                                   GROUP BY sg.ktypeid )
                AND ISNULL(e.qty, 0) != 0
SELECT  *
FROM    #temptable_prostock 
DROP TABLE #temptable_prostock
";

            List<GoodsInfo> list = new List<GoodsInfo>();
            // Example: a pair stored with qty 5 whose GoodsStocks rows now sum 3 + 4 = 7 comes
            // from the second pass with qty 7. A pair stored with qty 12 with no GoodsStocks row
            // left comes from the third pass with qty 0 and stops qualifying once 0 is stored.
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new GoodsInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                se.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                se.KUserCode = dt.Rows[i]["kusercode"].ToString();
                se.KFullName = dt.Rows[i]["kfullname"].ToString();
                // The LEFT JOIN to goodsstocks can repeat a product/stock pair, so only the first
                // row per ProductNo and KTypeID is kept.
                if (!list.Exists(x => x.ProductNo == se.ProductNo && x.KTypeID == se.KTypeID))
                {
                    list.Add(se);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 new products and up to 20 changed products, fetched in one round trip.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string additionSQL = "";
            // Same class restriction as Sync_Counts: applied only when si.productclassids is
            // non-empty, and si must not be null.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                additionSQL = " and a.ParId in(select ProductClassid from EcShopProductClass)";
            }

            // New means the product is neither in EcShopSyncUpLoadProducts nor in
            // EcShopSyncUpLoadProducts_SyncDelete, so products queued for sync deletion are not
            // offered again as new.
            string newFilterSQL =
                @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts])  and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed means the uploaded record differs from ptype in product number or in any of
            // the first three prices, with the stored Price compared to preprice1. A NULL on
            // either side makes a != test unknown, so a NULL price alone does not mark a product
            // changed. Example: stored PrePrice2 10, current preprice2 11 → selected.
            string modifyFilterSQL =
                       @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.typeid)";

            // {0} takes one of the two filters and {1} the class restriction. The template opens
            // with a line break, which keeps the two formatted copies apart as separate statements
            // once concatenated. BarCode is a literal empty string, so products from here never
            // carry a barcode.
            string sql =
                @"
SELECT TOP 20
        a.typeid ptypeid ,
        a.usercode pusercode ,
        a.fullname pfullname ,
        a.unit1 ,
        a.unit2 ,
        ISNULL(a.UnitRate1, 0) AS UnitRate1 ,
        ISNULL(a.preprice5, 0) AS preprice5 ,
        ISNULL(a.preprice4, 0) AS preprice4 ,
        ISNULL(a.preprice1, 0) AS preprice1 ,
        ISNULL(a.preprice2, 0) AS preprice2 ,
        ISNULL(a.preprice3, 0) AS preprice3 ,
        a.Standard ,
        a.type ,
        a.Area ,
        '' BarCode ,
        a.PyCode pnamepy ,
        a.Name pname ,
        a.Comment pcomment
FROM    ptype a
WHERE   a.deleted = 0
        AND a.soncount = 0
        AND a.typeid != '00000'
and {0} {1} order by a.usercode ";

            List<ProductInfo> list = new List<ProductInfo>();
            // Table 0 holds the new-products statement's rows and table 1 the changed-products
            // rows, in concatenation order; swapping the two strings would swap which mapping
            // below each set receives.
            var dss = db.GetDataSet(string.Format(sql, newFilterSQL, additionSQL) + string.Format(sql, modifyFilterSQL, additionSQL));
            DataTable dt = dss.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.Area = dt.Rows[i]["area"].ToString();
                se.PComment = dt.Rows[i]["pcomment"].ToString();
                // New products map preprice1–4 directly, CostPrice from preprice5 and Price from
                // preprice1; PrePrice5–10 are zeroed.
                se.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                se.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                se.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                se.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                se.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                se.PrePrice5 = 0;
                se.PrePrice6 = 0;
                se.PrePrice7 = 0;
                se.PrePrice8 = 0;
                se.PrePrice9 = 0;
                se.PrePrice10 = 0;
                se.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                se.Standard = dt.Rows[i]["Standard"].ToString();
                se.Type = dt.Rows[i]["type"].ToString();
                se.Unit = dt.Rows[i]["unit1"].ToString();
                se.BigUnit = dt.Rows[i]["unit2"].ToString();
                se.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                se.BarCode = dt.Rows[i]["BarCode"].ToString();
                se.PYCode = dt.Rows[i]["pnamepy"].ToString();
                se.ShortName = dt.Rows[i]["pname"].ToString();
                // Table 0 is processed first, so if both tables hold the same ProductNo, the
                // new-product mapping wins.
                if (!list.Exists(x => x.ProductNo == se.ProductNo))
                {
                    list.Add(se);
                }
            }

            // Changed products are mapped differently: PrePrice4 is zeroed, CostPrice is left
            // unset and Price comes from preprice4.
            DataTable dt2 = dss.Tables[1];
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductID = dt2.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt2.Rows[i]["pusercode"].ToString();
                se.ProductName = dt2.Rows[i]["pfullname"].ToString();
                se.Area = dt2.Rows[i]["area"].ToString();
                se.PComment = dt2.Rows[i]["pcomment"].ToString();
                se.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                se.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice2"].ToString());
                se.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice3"].ToString());
                se.PrePrice4 = 0;
                se.PrePrice5 = 0;
                se.PrePrice6 = 0;
                se.PrePrice7 = 0;
                se.PrePrice8 = 0;
                se.PrePrice9 = 0;
                se.PrePrice10 = 0;
                se.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice4"].ToString());
                se.Standard = dt2.Rows[i]["Standard"].ToString();
                se.Type = dt2.Rows[i]["type"].ToString();
                se.Unit = dt2.Rows[i]["unit1"].ToString();
                se.BigUnit = dt2.Rows[i]["unit2"].ToString();
                se.UnitRate = dt2.Rows[i]["UnitRate1"].ToString();
                se.BarCode = dt2.Rows[i]["BarCode"].ToString();
                se.PYCode = dt2.Rows[i]["pnamepy"].ToString();
                se.ShortName = dt2.Rows[i]["pname"].ToString();
                if (!list.Exists(x => x.ProductNo == se.ProductNo))
                {
                    list.Add(se);
                }
            }
            return list;
        }

        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // Returns up to 20 live leaf products whose typeid is queued in
            // EcShopSyncUpLoadProducts_SyncDelete. It applies no class restriction, and the
            // mapping below matches the changed-products mapping of Sync_Products, with Price from
            // preprice4.
            string sql =
                @"
SELECT TOP 20
        a.typeid ptypeid ,
        a.usercode pusercode ,
        a.fullname pfullname ,
        a.unit1 ,
        a.unit2 ,
        ISNULL(a.UnitRate1, 0) AS UnitRate1 ,
        ISNULL(a.preprice4, 0) AS preprice4 ,
        ISNULL(a.preprice1, 0) AS preprice1 ,
        ISNULL(a.preprice2, 0) AS preprice2 ,
        ISNULL(a.preprice3, 0) AS preprice3 ,
        a.Standard ,
        a.type ,
        a.Area ,
        '' BarCode ,
        a.PyCode pnamepy ,
        a.Name pname ,
        a.Comment pcomment
FROM    ptype a
WHERE   a.deleted = 0
        AND a.soncount = 0
        AND a.typeid != '00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete)
ORDER BY a.usercode 
";
            List<ProductInfo> list = new List<ProductInfo>();
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.Area = dt.Rows[i]["area"].ToString();
                se.PComment = dt.Rows[i]["pcomment"].ToString();
                se.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                se.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                se.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                se.PrePrice4 = 0;
                se.PrePrice5 = 0;
                se.PrePrice6 = 0;
                se.PrePrice7 = 0;
                se.PrePrice8 = 0;
                se.PrePrice9 = 0;
                se.PrePrice10 = 0;
                se.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                se.Standard = dt.Rows[i]["Standard"].ToString();
                se.Type = dt.Rows[i]["type"].ToString();
                se.Unit = dt.Rows[i]["unit1"].ToString();
                se.BigUnit = dt.Rows[i]["unit2"].ToString();
                se.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                se.BarCode = dt.Rows[i]["BarCode"].ToString();
                se.PYCode = dt.Rows[i]["pnamepy"].ToString();
                se.ShortName = dt.Rows[i]["pname"].ToString();
                if (!list.Exists(x => x.ProductNo == se.ProductNo))
                {
                    list.Add(se);
                }
            }
            return list;
        }

        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string additionSQL = "";
            // Same class restriction as Sync_Products; si must not be null.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                additionSQL = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Keeps uploaded products with no row yet in EcShopSyncUpLoadProductsPrice, or whose
            // stored prices differ from preprice1–3, with Price compared to preprice1. The OR is
            // wrapped in parentheses so it stays inside the AND chain; without them a changed
            // product would pass regardless of the deleted, soncount and uploaded tests. Example:
            // stored Price 10, current preprice1 12 → returned.
            string filterSQL =
                @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])  or a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.typeid))";

            string sql =
                @"
SELECT TOP 20
        a.typeid ptypeid ,
        a.usercode pusercode ,
        a.fullname pfullname ,
        a.unit1 ,
        a.unit2 ,
        ISNULL(a.UnitRate1, 0) AS UnitRate1 ,
        ISNULL(a.preprice4, 0) AS preprice4 ,
        ISNULL(a.preprice5, 0) AS costPrice ,
        ISNULL(a.preprice1, 0) AS preprice1 ,
        ISNULL(a.preprice2, 0) AS preprice2 ,
        ISNULL(a.preprice3, 0) AS preprice3 ,
        a.Standard ,
        a.type ,
        a.Area ,
        '' BarCode ,
        a.PyCode pnamepy ,
        a.Name pname ,
        a.Comment pcomment
FROM    ptype a
WHERE   a.deleted = 0
        AND a.soncount = 0
        AND a.typeid != '00000'
and a.typeid in (select  PtypeID from [EcShopSyncUpLoadProducts]) and 
   " + filterSQL + additionSQL + @" order by a.usercode ";
            List<ProductInfo> list = new List<ProductInfo>();
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                se.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                se.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                // Price and PrePrice1 both come from preprice1, cost from the preprice5 column
                // aliased costPrice, and PrePrice4 from preprice4; unit, area and name details
                // beyond ProductName are not filled.
                se.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["costPrice"].ToString());
                se.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                se.PrePrice5 = 0;
                se.PrePrice6 = 0;
                se.PrePrice7 = 0;
                se.PrePrice8 = 0;
                se.PrePrice9 = 0;
                se.PrePrice10 = 0;
                se.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                if (!list.Exists(x => x.ProductNo == se.ProductNo))
                {
                    list.Add(se);
                }
            }
            return list;
        }

        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string additionSQL = "";
            // An empty list or "-1" applies no id filter, so the first 20 live leaf products by
            // user code are returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                var paramNames = new List<string>();
                foreach (string item in ptypeids.Split(','))
                {
                    string id = item.Trim();
                    // Each id is trimmed and, when wrapped in single quotes, unwrapped with
                    // doubled quotes collapsed, so quoted and bare lists both work. Example:
                    // "'01', 'A''B'" gives 01 and A'B. The length test keeps a lone quote from
                    // being cut to a negative length.
                    if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    {
                        id = id.Substring(1, id.Length - 2).Replace("''", "'");
                    }
                    // Names are numbered from the list size before adding, giving ptypeid0,
                    // ptypeid1 and so on in input order, so the ids travel as parameters instead
                    // of SQL text.
                    string paramName = "ptypeid" + paramNames.Count;
                    db.AddInParam(paramName, id);
                    paramNames.Add("@" + paramName);
                }
                // Example: two ids give "and a.typeid in (@ptypeid0,@ptypeid1)"; TOP 20 still caps
                // the result when more ids are passed.
                additionSQL = "and a.typeid in (" + string.Join(",", paramNames) + ")";
            }

            string sql =
                @"
SELECT TOP 20
        a.typeid ptypeid ,
        a.usercode pusercode ,
        a.fullname pfullname ,
        a.unit1 ,
        a.unit2 ,
        ISNULL(a.UnitRate1, 0) AS UnitRate1 ,
        ISNULL(a.preprice4, 0) AS preprice4 ,
        ISNULL(a.preprice1, 0) AS preprice1 ,
        ISNULL(a.preprice2, 0) AS preprice2 ,
        ISNULL(a.preprice3, 0) AS preprice3 ,
        a.Standard ,
        a.type ,
        a.Area ,
        '' BarCode ,
        a.PyCode pnamepy ,
        a.Name pname ,
        a.Comment pcomment
FROM    ptype a
WHERE   a.deleted = 0
        AND a.soncount = 0
        AND a.typeid != '00000' " + additionSQL + " order by a.usercode ";
            List<ProductInfo> list = new List<ProductInfo>();
            DataTable dt = db.GetDataTable(sql);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.Area = dt.Rows[i]["area"].ToString();
                se.PComment = dt.Rows[i]["pcomment"].ToString();
                se.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                se.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                se.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                se.PrePrice4 = 0;
                se.PrePrice5 = 0;
                se.PrePrice6 = 0;
                se.PrePrice7 = 0;
                se.PrePrice8 = 0;
                se.PrePrice9 = 0;
                se.PrePrice10 = 0;
                // Mapped like the changed products in Sync_Products: Price from preprice4,
                // PrePrice4–10 zeroed.
                se.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                se.Standard = dt.Rows[i]["Standard"].ToString();
                se.Type = dt.Rows[i]["type"].ToString();
                se.Unit = dt.Rows[i]["unit1"].ToString();
                se.BigUnit = dt.Rows[i]["unit2"].ToString();
                se.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                se.BarCode = dt.Rows[i]["BarCode"].ToString();
                se.PYCode = dt.Rows[i]["pnamepy"].ToString();
                se.ShortName = dt.Rows[i]["pname"].ToString();
                if (!list.Exists(x => x.ProductNo == se.ProductNo))
                {
                    list.Add(se);
                }
            }
            return list;
        }

        /// <summary>
        /// 返回管家婆软件中直接删除或停用需要删除的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            var list = new List<ProductInfo>();
            try
            {
                // A synced product qualifies when its ptype row is marked deleted or has
                // disappeared from ptype altogether; unlike the other batch queries, no TOP cap
                // limits the rows.
                DataTable dt = db.GetDataTable(@"
                SELECT  *
                FROM    EcShopSyncUpLoadProducts s
                WHERE   PtypeID IN ( SELECT typeid
                                     FROM   ptype
                                     WHERE  deleted = 1
                                            AND soncount = 0
                                            AND ptypeid != '00000' )
                        OR NOT EXISTS ( SELECT  typeid
                                        FROM    ptype
                                        WHERE   ptype.typeid = s.ptypeid )
                ");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var se = new ProductInfo();
                    // Only the id and product number are filled, and both come from the synced
                    // record, since the ptype row may no longer exist.
                    se.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    se.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!list.Exists(x => x.ProductNo == se.ProductNo))
                    {
                        list.Add(se);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure is logged as an error, and the method returns whatever rows were
                // collected before it (possibly none) rather than throwing.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            return list;
        }

        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page,
                                                              out int rowCount, out int pageCount)
        {
            // No null fallback here, so db must be supplied. Source, columns, filters and sort are
            // all set on db before GetResultToTable runs the page and reports rowCount and
            // pageCount.
            db.PageSize = 20;

            StringHelper s = new StringHelper();
            s.Append(" ptype a  ");

            StringHelper stringHelper = new StringHelper();
            string sql_select;
            // isclass marks whether the product's parent class is among the synced classes. If the
            // top 1 ecshops row has no class list, every product gets '是'. Otherwise a product
            // gets '是' when EcShopProductClass holds its parent and '否' when it does not.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                sql_select = "(select '是') as isclass";
            }
            else
            {
                sql_select =
                    "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            stringHelper.Append("a.usercode as pusercode,a.typeid as ptypeid,a.fullname as pfullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," +
                                sql_select);
            stringHelper.Append(",a.usercode,a.typeid,a.fullname");

            db.AddSelect(s.ToString(), "a.typeid");
            db.ColumnNames = stringHelper.ToString();

            // Lists products not yet uploaded and not queued for sync deletion, the same rule as
            // the new-products query in Sync_Products.
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddFilter("a.typeid != '00000'");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);

            // A class of "-1" means products directly under the root (parid '00000'). Any other
            // value matches every parid beginning with it, with quotes doubled because it is
            // spliced into the SQL text; example: "0001" matches parid 0001 and 000101.
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new GoodsInfo();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                se.IsProductClass = dt.Rows[i]["isclass"].ToString();
                se.ColorName = "-";
                se.SizeName = "";
                // De-duplication runs per page only, so a ProductNo repeated on another page is
                // not caught.
                if (!goodsInfos.Exists(x => x.ProductNo == se.ProductNo))
                {
                    goodsInfos.Add(se);
                }
            }
            return goodsInfos;
        }

        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount,
                                                out int pageCount)
        {
            // Same paging pattern as GetSoftNotSucProducts, with only user code, id and full name
            // selected.
            db.PageSize = 20;

            StringHelper s = new StringHelper();
            s.Append(" ptype a  ");

            StringHelper stringHelper = new StringHelper();
            stringHelper.Append("a.usercode pusercode,a.typeid ptypeid,a.fullname pfullname");

            db.AddSelect(s.ToString(), "a.typeid");
            db.ColumnNames = stringHelper.ToString();
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.typeid!='00000'");
            // Excludes only products already linked (IsSetRelational = 1); uploaded but unlinked
            // products and ones never uploaded are both listed.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new GoodsInfo();
                se.ProductNo = dt.Rows[i]["pusercode"].ToString();
                se.ProductName = dt.Rows[i]["pfullname"].ToString();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ColorName = "-";
                se.SizeName = "";
                if (!goodsInfos.Exists(x => x.ProductNo == se.ProductNo))
                {
                    goodsInfos.Add(se);
                }
            }
            return goodsInfos;
        }

        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page,
                                                       out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper s = new StringHelper();
            s.Append(" EcShopSyncUpLoadProducts a  ");

            StringHelper stringHelper = new StringHelper();
            stringHelper.Append("a.*");

            // Pages over the synced product records rather than ptype, so names and prices come
            // from what was last uploaded; the class filter reaches ptype through a subquery on
            // ptypeid.
            db.AddSelect(s.ToString(), "a.ptypeid");
            db.ColumnNames = stringHelper.ToString();

            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<ProductInfo> prodtcts = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductInfo();
                se.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                se.ProductName = dt.Rows[i]["Productname"].ToString();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // DBNull becomes 0; any other value is turned to text and parsed with
                // decimal.Parse, which throws on text that is not a number in the current culture.
                se.Price = dt.Rows[i]["Price"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["Price"].ToString());
                se.PrePrice1 = dt.Rows[i]["PrePrice1"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString());
                se.PrePrice2 = dt.Rows[i]["PrePrice2"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString());
                se.PrePrice3 = dt.Rows[i]["PrePrice3"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString());
                se.PrePrice4 = dt.Rows[i]["PrePrice4"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString());
                se.PrePrice5 = dt.Rows[i]["PrePrice5"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString());
                se.PrePrice6 = dt.Rows[i]["PrePrice6"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString());
                se.PrePrice7 = dt.Rows[i]["PrePrice7"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString());
                se.PrePrice8 = dt.Rows[i]["PrePrice8"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString());
                se.PrePrice9 = dt.Rows[i]["PrePrice9"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString());
                se.PrePrice10 = dt.Rows[i]["PrePrice10"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString());
                if (!prodtcts.Exists(x => x.ProductNo == se.ProductNo))
                {
                    prodtcts.Add(se);
                }
            }
            return prodtcts;
        }

        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            // Top-level classes: children of the root '00000' that themselves have children
            // (soncount <> 0) and are not deleted.
            DataTable dt = db.GetDataTable("select typeid ptypeid,fullname pfullname,parid from ptype where parid='00000' and soncount<>0 and [deleted]=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductClassInfo();
                se.ClassID = dt.Rows[i]["ptypeid"].ToString();
                se.ClassName = dt.Rows[i]["pfullname"].ToString();
                se.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == se.ClassID))
                {
                    list.Add(se);
                }
            }

            return list;
        }

        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            // Every non-deleted node with children, at any depth; Parid lets a caller rebuild the
            // tree from this flat list.
            DataTable dt = db.GetDataTable("select typeid ptypeid,fullname pfullname,parid from ptype where soncount<>0 and [deleted]=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductClassInfo();
                se.ClassID = dt.Rows[i]["ptypeid"].ToString();
                se.ClassName = dt.Rows[i]["pfullname"].ToString();
                se.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == se.ClassID))
                {
                    list.Add(se);
                }
            }

            return list;
        }

        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // The parent id goes in as a parameter; only child nodes that have children of their
            // own are returned, so leaf products under the parent are not.
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid ptypeid,fullname pfullname,parid from ptype where parid=@parid and soncount<>0  and [deleted]=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new ProductClassInfo();
                se.ClassID = dt.Rows[i]["ptypeid"].ToString();
                se.ClassName = dt.Rows[i]["pfullname"].ToString();
                se.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == se.ClassID))
                {
                    list.Add(se);
                }
            }

            return list;
        }

        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            var pri = new ProductInfo();
            db.AddInParam("usercode", pusercode);
            // Looks up a non-deleted product by user code; with no match the method returns null,
            // and with several matches the first row is used.
            DataTable dt = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0 ");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            pri.Area = dt.Rows[0]["area"].ToString();
            pri.PComment = dt.Rows[0]["comment"].ToString();
            pri.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice1"].ToString());
            pri.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice2"].ToString());
            pri.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice3"].ToString());
            pri.ProductID = dt.Rows[0]["typeid"].ToString();
            pri.ProductName = dt.Rows[0]["fullname"].ToString();
            // ProductNo is copied from the argument rather than the row; Price and PrePrice4
            // onward are left at their defaults.
            pri.ProductNo = pusercode;
            pri.Standard = dt.Rows[0]["standard"].ToString();
            pri.Type = dt.Rows[0]["type"].ToString();
            pri.Unit = dt.Rows[0]["unit1"].ToString();
            pri.BigUnit = dt.Rows[0]["Unit2"].ToString();
            pri.UnitRate = dt.Rows[0]["UnitRate1"].ToString();
            pri.UnitRate2 = dt.Rows[0]["UnitRate2"].ToString();
            return pri;
        }

        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page,
                                                      out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper s = new StringHelper();
            s.Append(" EcShopSyncProductStockCounts a  ");
            // The LEFT JOIN keeps recorded counts whose product is gone from ptype, with an empty
            // ProductName; a product-name filter tests p.fullname, so such records drop out when
            // that filter is used.
            s.Append(" left join ptype p on a.ptypeid= p.typeid");

            StringHelper stringHelper = new StringHelper();
            stringHelper.Append("a.[PtypeID],a.[ProductNo],p.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");

            db.AddSelect(s.ToString(), "a.PtypeID");
            db.ColumnNames = stringHelper.ToString();

            db.AddWhereByTextBox("p.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.PtypeID";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> goodsInfos = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new GoodsInfo();
                se.ProductID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                se.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                se.ProductName = dt.Rows[i]["ProductName"].ToString();
                se.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                se.KUserCode = dt.Rows[i]["kusercode"].ToString();
                se.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Keyed on product number plus stock id, matching Sync_Counts, since one product
                // has a record per stock.
                if (!goodsInfos.Exists(x => x.ProductNo == se.ProductNo && x.KTypeID == se.KTypeID))
                {
                    goodsInfos.Add(se);
                }
            }
            return goodsInfos;
        }

        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page,
                                                              out int rowCount, out int pageCount)
        {
            // Synchronized and unsynchronized promotions share one query and differ only in this
            // filter: whether EcShopCXPrice already holds the btype/ptype pair.
            string filterSQL =
                @"a.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name,
                                                                 int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL =
                @"a.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name,
                                                       int current_page, out int rowCount, out int pageCount)
        {
            // Same split for price tracks, keyed on whether EcShopPriceTrack holds the pair.
            string filterSQL =
                @"pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page,
                                                                 out int rowCount, out int pageCount)
        {

            string filterSQL =
                @"pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name,
                                                       string filterSQL, int current_page, out int rowCount,
                                                       out int pageCount)
        {
            db.PageSize = 20;
            StringHelper s_from = new StringHelper();
            // The FROM list is comma-separated, so both join conditions below are added as filters
            // alongside the other conditions.
            s_from.Append("PriceTrack pp ,ptype p,btype b");

            StringHelper s_select = new StringHelper();
            // stypeid is a literal empty string, so Stypeid on these results is always empty.
            s_select.Append("'' stypeid,pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");

            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            // Only btype ids starting with 00001 are kept, and, as in Sync_PriceTrack, the btype
            // must appear in EcShopCustomer.cardid and the product in EcShopSyncUpLoadProducts.
            db.AddFilter("pp.btypeid like '00001%'");
            db.AddFilter("pp.btypeid in (select cardid from EcShopCustomer)");
            db.AddFilter("pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts)");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(s_from.ToString(), "pp.ptypeid");
            db.ColumnNames = s_select.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            // The caller's synced or unsynced filter is added last, after the user-code search.
            db.AddFilter(filterSQL);

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<PriceTrack> plist = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var se = new PriceTrack();
                    se.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    se.BUserCode = dt.Rows[i]["busercode"].ToString();
                    se.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    se.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    se.ProductNo = dt.Rows[i]["usercode"].ToString();
                    se.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    se.UnitID = "0";
                    se.UnitRate = "1";
                    se.UnitName = "个";
                    if (!plist.Contains(se))
                    {
                        plist.Add(se);
                    }
                }
            }
            return plist;
        }

        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name,
                                                       string filterSQL, int current_page, out int rowCount,
                                                       out int pageCount)
        {
            db.PageSize = 20;
            StringHelper s_from = new StringHelper();
            s_from.Append("Ptype p,PromotePrice a,Btype b");

            StringHelper s_select = new StringHelper();
            // isnull turns a missing promotion price into 0; the StartDate, EndDate and
            // PromotePrice reads below match these lower-case names case-insensitively.
            s_select.Append("p.UserCode,\tp.TypeId as PtypeId,b.TypeId as bTypeId,a.startdate,b.UserCode AS busercode,a.enddate,isnull(promoteprice,0) as promoteprice");

            db.AddFilter("a.PtypeId=p.TypeId");
            db.AddFilter("a.BtypeId=b.TypeId");
            // Keeps btype ids starting with 00001 or 00002, plus the exact id 00000.
            db.AddFilter("(a.BtypeId like '00001%' Or a.BtypeId like '00002%' Or a.BtypeId='00001' Or a.BtypeId='00002' Or a.BtypeId='00000')");
            db.AddSelect(s_from.ToString(), "a.ptypeid");
            db.SortColumnNames = "p.UserCode";
            db.ColumnNames = s_select.ToString();

            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<CXPrice> cxpList = new List<CXPrice>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var se = new CXPrice();
                se.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                se.ProductNo = dt.Rows[i]["UserCode"].ToString();
                se.BtypeID = dt.Rows[i]["btypeid"].ToString();
                se.BUserCode = dt.Rows[i]["busercode"].ToString();
                se.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                se.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                se.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();
                // Duplicate filtering depends on CXPrice equality, as in Sync_CXPrice.
                if (!cxpList.Contains(se))
                {
                    cxpList.Add(se);

                }
            }
            return cxpList;
        }
    }
}
