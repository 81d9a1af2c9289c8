/*
 * Reads the ERP's stock and price tables and turns them into lists for the shop sync. Sync_Counts
 * returns per-warehouse stock quantities that differ from the stored snapshot in
 * EcShopSyncProductStockCounts. Sync_PriceTrack returns customer sale prices that are new or that
 * differ from EcShopPriceTrack. Both accept an optional database and fall back to the soft
 * database when none is given. Each query branch is capped with TOP, so one call returns a bounded
 * batch, and neither method keeps state between calls.
 */
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_top_54
{
    /// <summary>
    /// Overrides the base product sync with SQL written against this edition's Ptype, stock and
    /// price tables.
    /// </summary>
    public class Product : Base.BaseProduct
    {
         /// <summary>
        /// 商品即时库存量 ok
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="si">店铺信息</param>
        /// <returns>GoodsInfo集合</returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A null db leaves the choice to the context, which supplies the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            db.PageSize = 100;
            string filterStr = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterStr = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Three branches are joined with UNION ALL, each with its own TOP, so at most 140 rows
            // come back. The first takes grouped stock per product code, colour, size and
            // warehouse for uploaded products where no stored row has the same ProductNo,
            // warehouse and quantity, which yields new and changed non-zero stock. The second
            // returns stored non-zero rows whose current summed quantity is now 0. The third
            // returns stored non-zero rows with no current stock row at all. Both zero branches
            // send Qty 0 with empty colour and size.
            string sql = @"
                --新增和修改的库存记录
               SELECT    p.TypeID, P.UserCode, P.FullName, C.Name AS ColorText, S.Name AS SizeText,
                                    P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo, KtypeId, SK.UserCode AS KUserCode,
                                    SK.FullName AS KFullName, SUM(gsd.Qty) Qty
               INTO    #TempA
                          FROM      Goodsstockdetail gsd
                                    JOIN GoodsStocks gs ON gsd.OrderId = gs.OrderId
                                    JOIN stock sk ON gs.ktypeid = sk.typeid
                                    JOIN dbo.Ptype P ON P.TypeID = gs.PtypeId
                                    JOIN dbo.Color C ON C.ColorID = gsd.ColorId
                                    JOIN dbo.Size S ON S.SizeId = gsd.SizeId
                          WHERE     1 = 1
                GROUP BY            p.TypeID, P.FullName, P.UserCode, C.Name, S.Name, gs.KtypeId, SK.UserCode, SK.FullName
                CREATE INDEX  test_idx ON #TempA(ProductNo,KtypeId,Qty) ;  
                SELECT  C.Name AS ColorText, S.Name AS SizeText,
                                            P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo,sum(gd.qty) as qty
                INTO    #TempB
                                    FROM    Goodsstockdetail GD
                                            JOIN GoodsStocks GS ON GD.OrderId = GS.OrderId
                                            JOIN dbo.Ptype P ON P.TypeID = GS.PtypeId
                                            JOIN dbo.Color C ON C.ColorID = GD.ColorId
                                            JOIN dbo.Size S ON S.SizeId = GD.SizeId
                                    GROUP BY P.FullName, P.UserCode, C.Name, S.Name
                CREATE INDEX  test_idx1 ON #TempB(ProductNo) ;  

                SELECT TOP 100
                        A.TypeID, A.UserCode, A.FullName, A.Qty, A.KtypeId, A.KUserCode, A.KFullName, A.ColorText, A.SizeText
                FROM    #TempA A
                        JOIN dbo.EcShopSyncUpLoadProducts EP ON A.TypeID = EP.PtypeID
                        LEFT JOIN dbo.EcShopSyncProductStockCounts EC ON A.ProductNo = EC.ProductNo AND A.KtypeId = EC.KtypeID AND A.Qty = EC.Qty
                WHERE   EC.PtypeID IS NULL AND A.Qty <> 0
                UNION ALL
                --库存为0的记录
                SELECT TOP 20
                        EC.PtypeID AS typeid, EC.[ProductNo] AS usercode, EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID],
                        EC.[KUserCode], EC.[KFullName], '' AS ColorText, '' AS SizeText
                FROM    EcShopSyncProductStockCounts EC
                        LEFT JOIN ( SELECT  C.Name AS ColorText, S.Name AS SizeText, GS.KtypeId,
                                            P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo,sum(gd.qty) as qty
                                    FROM    Goodsstockdetail GD
                                            JOIN GoodsStocks GS ON GD.OrderId = GS.OrderId
                                            JOIN dbo.Ptype P ON P.TypeID = GS.PtypeId
                                            JOIN dbo.Color C ON C.ColorID = GD.ColorId
                                            JOIN dbo.Size S ON S.SizeId = GD.SizeId
                                    GROUP BY P.FullName, P.UserCode, C.Name, S.Name, GS.KtypeId ) A ON EC.ProductNo = A.ProductNo AND EC.KtypeID = A.KtypeId and a.qty=0
                WHERE   A.ProductNo IS not NULL AND EC.Qty <> 0 
                UNION ALL
                --库存为0的记录（ERP出库库存为0后会删除库存记录)

                SELECT TOP 20
                        EC.PtypeID AS typeid, EC.[ProductNo] AS usercode, EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID],
                        EC.[KUserCode], EC.[KFullName], '' AS ColorText, '' AS SizeText
                FROM    EcShopSyncProductStockCounts EC
                        LEFT JOIN #TempA A ON EC.ProductNo = A.ProductNo AND EC.KtypeID = A.KtypeId
                WHERE   A.ProductNo IS NULL AND EC.Qty <> 0;
                DROP TABLE #TempA 
                DROP TABLE #TempB ";

            // Lookups below such as "typeid" and "kusercode" still find the SQL aliases, because
            // DataTable column names match case-insensitively when no exact-case name exists.
            DataTable dt = db.GetDataTable(string.Format(sql, filterStr));
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                // First-branch rows carry colour and size, so the code is rebuilt: UserCode "A1",
                // colour "Red" and size "M" give "A1~Red~M". Zero-stock rows have empty texts, and
                // their usercode is already the stored full ProductNo, so it is used as it is.
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                }

                // The zero-stock branches always give 0 here.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Only the first row for each ProductNo and warehouse pair is kept. The
                // changed-stock branch comes first in the union, so a real quantity wins over a
                // zero row for the same key. Exists scans the whole list, so the cost grows with
                // the square of the row count, which the 140-row cap bounds.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// 商品售价
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="si">店铺信息</param>
        /// <returns>PriceTrack集合</returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<PriceTrack> list = new List<PriceTrack>();

            // Returns two result sets. The first lists up to 10 new prices: rows for uploaded
            // products and EcShopCustomer customers whose btype id starts with '00002', that are
            // not deleted or stopped, have no children and have no EcShopPriceTrack row yet. The
            // second lists up to 10 stored EcShopPriceTrack rows whose sale price no longer equals
            // PriceTrace, and takes usercode and busercode from the stored row.
            string selectSql = @"
                SELECT DISTINCT
	TOP 10 pp.ptypeid,
	p.usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	PriceTrace pp
 	join ptype p on pp.ptypeid = p.typeid
	join btype b on pp.btypeid = b.typeid
  join EcShopCustomer ec on ec.CardID=pp.btypeid
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.ptypeid
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid
WHERE
b.typeid LIKE '00002%'
AND b.deleted = 0
AND b.stop = 0
AND b.soncount = 0
AND ept.btypeid is NULL
SELECT DISTINCT
	TOP 10 pp.ptypeid,
	c.PUserCode as usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode
FROM
	PriceTrace pp
  join EcShopPriceTrack c on c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.ptypeid = pp.ptypeid 

                ";
            // Tables[0] holds the new prices and Tables[1] the changed prices, following the order
            // of the two SELECTs.
            DataSet ds = db.GetDataSet(selectSql);
            DataTable dtSelect = ds.Tables[0];
            if (dtSelect != null && dtSelect.Rows.Count > 0)
            {
                for (int i = 0; i < dtSelect.Rows.Count; i++)
                {
                    // A new price is stored per product, so each row is expanded over every colour
                    // and size of that product. For example, 2 colours and 3 sizes give 6 entries
                    // with the same price, while a product with no colours or no sizes yields
                    // none.
                    Raldalin.Models.Model.Products.ColorSize colorSize = Raldalin.Business.SyncDo.BsCode.Common.GetColorSizeByPId(db, dtSelect.Rows[i]["ptypeid"].ToString());
                    for (int j = 0; j < colorSize.Colors.Count; j++)
                    {
                        for (int k = 0; k < colorSize.Sizes.Count; k++)
                        {
                            PriceTrack priceTrack = new PriceTrack();
                            priceTrack.PtypeID = dtSelect.Rows[i]["ptypeid"].ToString();
                            priceTrack.ProductNo = dtSelect.Rows[i]["usercode"].ToString() + "~" + colorSize.Colors[j].Name + "~" + colorSize.Sizes[k].Name;
                            priceTrack.BUserCode = dtSelect.Rows[i]["busercode"].ToString();
                            priceTrack.BtypeID = dtSelect.Rows[i]["btypeid"].ToString();
                            priceTrack.SalePrice = dtSelect.Rows[i]["SalePrice"].ToString();
                            // Unit id 0, rate 1 and unit name 个 are fixed for every entry.
                            priceTrack.UnitID = "0";
                            priceTrack.UnitRate = "1";
                            priceTrack.UnitName = "个";
                            list.Add(priceTrack);
                        }
                    }
                }
            }

            // Read without checking the table count, so the query must keep returning two result
            // sets.
            DataTable dtChanged = ds.Tables[1];
            if (dtChanged != null && dtChanged.Rows.Count > 0)
            {
                for (int i = 0; i < dtChanged.Rows.Count; i++)
                {
                    PriceTrack priceTrack = new PriceTrack();
                    priceTrack.PtypeID = dtChanged.Rows[i]["ptypeid"].ToString();
                    // Changed prices reuse the stored usercode, which already carries the
                    // colour-size suffix, so each changed row is sent once as it is.
                    priceTrack.ProductNo = dtChanged.Rows[i]["usercode"].ToString();
                    priceTrack.BUserCode = dtChanged.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = dtChanged.Rows[i]["btypeid"].ToString();
                    priceTrack.SalePrice = dtChanged.Rows[i]["SalePrice"].ToString();
                    priceTrack.UnitID = "0";
                    priceTrack.UnitRate = "1";
                    priceTrack.UnitName = "个";
                    list.Add(priceTrack);
                }
            }

            return list;
        }
    }
}
