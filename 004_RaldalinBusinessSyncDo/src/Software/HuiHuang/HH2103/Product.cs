/*
 * Reads products, prices, unit lists and customer price-tracking rows from the accounting database
 * and turns them into ProductInfo and PriceTrack models for the sync layer. Most methods build one
 * SQL batch, run it through IDataBase, and copy the row values into models as strings or decimals.
 * The EcShop* tables record what has already been uploaded, so their contents decide which rows
 * each query returns. The batched product and price queries return two result tables, one for
 * items never uploaded and one for uploaded items whose current price differs from the stored one.
 * Each method falls back to DatabaseContext.GetSoftDB() when it is given no database.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2103
{
    /// <summary>
    /// Overrides the BaseProduct sync hooks for this schema; it holds no fields, so each call
    /// depends only on its arguments and the database contents.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// Returns customer-specific sale prices (price type '0007', base unit 0) that still need
        /// sending: new pairs that have no tracking row yet, plus tracked pairs whose price has
        /// changed since.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db means the default software database; every public method here repeats this
            // fallback.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // The first SELECT takes customer/product pairs that are not yet in EcShopPriceTrack
            // (the LEFT JOIN yields NULL), keeping only customers in EcShopCustomer and products
            // in EcShopSyncUpLoadProducts. The second SELECT takes tracked pairs whose stored
            // SalePrice no longer equals the current price. TOP 40 limits only the first SELECT,
            // and UNION ALL keeps duplicates between the two. The costprice column is a constant 0
            // and is not read below.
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

            // A UNION returns a single result set, so only Tables[0] is read.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // The loop breaks once i reaches 61, so at most 61 rows (indexes 0 to 60)
                    // become models, even if the changed-price half of the union returns more.
                    if (i > 60)
                    {
                        break;
                    }
                    PriceTrack model = new PriceTrack();
                    model.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    model.BUserCode = dt.Rows[i]["busercode"].ToString();
                    model.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    model.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Tracked prices always come from UnitID 0 in the query, so the model is given
                    // that unit with a fixed rate of 1 and a fixed unit name.
                    model.UnitID = "0";
                    model.UnitRate = "1";
                    model.UnitName = "个";
                    list.Add(model);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 tracking rows whose customer/product pair no longer exists in
        /// xw_P_PriceFollow, which are the price-tracking entries to remove on the shop side.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // The ptype and btype joins are LEFT joins, so a tracking row whose product or
            // customer record is gone is still returned; its usercode or busercode is then DBNull,
            // and ToString() on DBNull gives an empty string.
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
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack model = new PriceTrack();
                    model.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    model.BUserCode = dt.Rows[i]["busercode"].ToString();
                    model.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    // The query aliases pusercode as usercode here, unlike the other queries, so
                    // the column name must match that alias.
                    model.ProductNo = dt.Rows[i]["usercode"].ToString();
                    model.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    model.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    model.UnitID = "0";
                    model.UnitRate = "1";
                    model.UnitName = "个";
                    // A model is added only if the list does not already contain an equal
                    // PriceTrack, under whatever equality that type defines.
                    if (!list.Contains(model))
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 40 products to upload: up to 20 never uploaded and up to 20 already
        /// uploaded whose stored prices differ from the current ones. Each model carries prices,
        /// barcode and up to four units.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string parwhere = "";
            // Only whether productclassids is empty matters; when it is set, the product's parent
            // class must appear in the EcShopProductClass table, and the value itself is not put
            // into the SQL.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                parwhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // The first condition picks products that appear neither in the uploaded table nor in
            // the SyncDelete table.
            string sql1 = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeId not in (select PtypeID from EcShopSyncUpLoadProducts_SyncDelete))";
            // The second condition picks uploaded products where any of the four stored prices
            // (Price, PrePrice1 to PrePrice3) differs from the current unit-0 price of type '0001'
            // to '0004'. A missing price counts as 0 through isnull.
            string sql2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // {0} takes one of the two conditions above and {1} the optional class filter. Only
            // leaf products (soncount=0) that are neither stopped nor deleted are selected,
            // excluding the ptypeid '00000' row.
            string configPip1Sql = @"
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


            // Filling the template twice and joining the strings sends two SELECT statements in
            // one batch, so the DataSet holds two tables: Tables[0] for new products and Tables[1]
            // for changed ones. The processing below relies on that order.
            string sql = string.Format(configPip1Sql, sql1, parwhere) + string.Format(configPip1Sql, sql2, parwhere);
            List<ProductInfo> list = new List<ProductInfo>();
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo model = new ProductInfo();
                    model.ProductID = dt.Rows[i]["ptypeid"].ToString();
                    model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    model.ProductName = dt.Rows[i]["pfullname"].ToString();
                    model.Area = dt.Rows[i]["area"].ToString();
                    model.PComment = dt.Rows[i]["pcomment"].ToString();
                    // Price type '0001' goes to Price and types '0002' to '0004' go to PrePrice1
                    // to PrePrice3. PrePrice4 to PrePrice10 have no source here and are set to 0.
                    model.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                    model.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                    model.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                    model.PrePrice4 = 0;
                    model.PrePrice5 = 0;
                    model.PrePrice6 = 0;
                    model.PrePrice7 = 0;
                    model.PrePrice8 = 0;
                    model.PrePrice9 = 0;
                    model.PrePrice10 = 0;
                    model.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    model.Standard = dt.Rows[i]["Standard"].ToString();
                    model.Type = dt.Rows[i]["type"].ToString();

                    // One extra query runs per product. The id is quoted with each single quote
                    // doubled, so an id such as A'1 becomes 'A''1' in the SQL.
                    DataTable ptypeunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    model.Unit = "";
                    model.BigUnit = "";
                    model.BigUnit2 = "";
                    model.BigUnit3 = "";
                    model.UnitRate = "0";
                    model.UnitRate2 = "0";
                    model.UnitRate3 = "0";
                    // Row 0 is taken as the base unit and rows 1 to 3 as successively larger
                    // units. The query orders the rows by rate, so the base unit comes first. Rows
                    // past the fourth are ignored. With
                    // no rows, the names stay empty and the rates stay "0".
                    if (ptypeunit != null && ptypeunit.Rows.Count > 0)
                    {
                        if (ptypeunit.Rows.Count >= 4)
                        {
                            model.BigUnit3 = ptypeunit.Rows[3]["Unit1"].ToString();
                            model.UnitRate3 = ptypeunit.Rows[3]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 3)
                        {
                            model.BigUnit2 = ptypeunit.Rows[2]["Unit1"].ToString();
                            model.UnitRate2 = ptypeunit.Rows[2]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 2)
                        {
                            model.BigUnit = ptypeunit.Rows[1]["Unit1"].ToString();
                            model.UnitRate = ptypeunit.Rows[1]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 1)
                        {
                            model.Unit = ptypeunit.Rows[0]["Unit1"].ToString();
                        }
                    }

                    model.BarCode = dt.Rows[i]["BarCode"].ToString();
                    model.PYCode = dt.Rows[i]["pnamepy"].ToString();
                    model.ShortName = dt.Rows[i]["pname"].ToString();
                    list.Add(model);

                }
            }
            // The second table holds the changed-price products. They are mapped exactly like the
            // first table, so both parts appear in one list, new products first.
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo model = new ProductInfo();
                    model.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                    model.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    model.ProductName = dt1.Rows[i]["pfullname"].ToString();
                    model.Area = dt1.Rows[i]["area"].ToString();
                    model.PComment = dt1.Rows[i]["pcomment"].ToString();
                    model.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                    model.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                    model.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                    model.PrePrice4 = 0;
                    model.PrePrice5 = 0;
                    model.PrePrice6 = 0;
                    model.PrePrice7 = 0;
                    model.PrePrice8 = 0;
                    model.PrePrice9 = 0;
                    model.PrePrice10 = 0;
                    model.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    model.Standard = dt1.Rows[i]["Standard"].ToString();
                    model.Type = dt1.Rows[i]["type"].ToString();

                    // Example: unit rows (piece, 1), (box, 10), (case, 100) give Unit=piece,
                    // BigUnit=box with UnitRate "10", BigUnit2=case with UnitRate2 "100", and
                    // BigUnit3 empty with UnitRate3 "0". The base unit's own rate is not stored.
                    DataTable ptypeunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt1.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    model.Unit = "";
                    model.BigUnit = "";
                    model.BigUnit2 = "";
                    model.BigUnit3 = "";
                    model.UnitRate = "0";
                    model.UnitRate2 = "0";
                    model.UnitRate3 = "0";
                    if (ptypeunit != null && ptypeunit.Rows.Count > 0)
                    {
                        if (ptypeunit.Rows.Count >= 4)
                        {
                            model.BigUnit3 = ptypeunit.Rows[3]["Unit1"].ToString();
                            model.UnitRate3 = ptypeunit.Rows[3]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 3)
                        {
                            model.BigUnit2 = ptypeunit.Rows[2]["Unit1"].ToString();
                            model.UnitRate2 = ptypeunit.Rows[2]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 2)
                        {
                            model.BigUnit = ptypeunit.Rows[1]["Unit1"].ToString();
                            model.UnitRate = ptypeunit.Rows[1]["URate"].ToString();
                        }
                        if (ptypeunit.Rows.Count >= 1)
                        {
                            model.Unit = ptypeunit.Rows[0]["Unit1"].ToString();
                        }
                    }

                    model.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    model.PYCode = dt1.Rows[i]["pnamepy"].ToString();
                    model.ShortName = dt1.Rows[i]["pname"].ToString();
                    list.Add(model);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 active leaf products listed in EcShopSyncUpLoadProducts_SyncDelete,
        /// with the same price, barcode and unit mapping as Sync_Products. There is no class filter
        /// and no price comparison.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string configPip1Sql = @"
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

            DataTable dt = db.GetDataTable(configPip1Sql);

            List<ProductInfo> list = new List<ProductInfo>();
            // Unlike the other methods, this loop reads dt without a null check, and it returns an
            // empty list when no rows match.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo model = new ProductInfo();
                model.ProductID = dt.Rows[i]["ptypeid"].ToString();
                model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                model.ProductName = dt.Rows[i]["pfullname"].ToString();
                model.Area = dt.Rows[i]["area"].ToString();
                model.PComment = dt.Rows[i]["pcomment"].ToString();
                model.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                model.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                model.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                model.PrePrice4 = 0;
                model.PrePrice5 = 0;
                model.PrePrice6 = 0;
                model.PrePrice7 = 0;
                model.PrePrice8 = 0;
                model.PrePrice9 = 0;
                model.PrePrice10 = 0;
                model.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                model.Standard = dt.Rows[i]["Standard"].ToString();
                model.Type = dt.Rows[i]["type"].ToString();

                DataTable ptypeunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                model.Unit = "";
                model.BigUnit = "";
                model.BigUnit2 = "";
                model.BigUnit3 = "";
                model.UnitRate = "0";
                model.UnitRate2 = "0";
                model.UnitRate3 = "0";
                if (ptypeunit != null && ptypeunit.Rows.Count > 0)
                {
                    if (ptypeunit.Rows.Count >= 4)
                    {
                        model.BigUnit3 = ptypeunit.Rows[3]["Unit1"].ToString();
                        model.UnitRate3 = ptypeunit.Rows[3]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 3)
                    {
                        model.BigUnit2 = ptypeunit.Rows[2]["Unit1"].ToString();
                        model.UnitRate2 = ptypeunit.Rows[2]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 2)
                    {
                        model.BigUnit = ptypeunit.Rows[1]["Unit1"].ToString();
                        model.UnitRate = ptypeunit.Rows[1]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 1)
                    {
                        model.Unit = ptypeunit.Rows[0]["Unit1"].ToString();
                    }
                }

                model.BarCode = dt.Rows[i]["BarCode"].ToString();
                model.PYCode = dt.Rows[i]["pnamepy"].ToString();
                model.ShortName = dt.Rows[i]["pname"].ToString();
                list.Add(model);
            }

            return list;
        }

        /// <summary>
        /// Returns up to 40 price-only updates, limited to products already in
        /// EcShopSyncUpLoadProducts. The first result table holds products that have no
        /// price-upload record, and the second holds those whose recorded prices differ from the
        /// current ones.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string parwhere = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {

                parwhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // This and the next condition use EcShopSyncUpLoadProductsPrice rather than the
            // product-upload table, so price sync is tracked apart from product sync.
            string sql1 = " a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
            string sql2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";

            // The template selects only the id, number, name and the four price types. Models
            // built from it leave area, barcode, units and other descriptive fields unset.
            string configPip1Sql = @"
                select top 20 a.ptypeid,a.pusercode,a.pfullname,  
                isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3
 
                from ptype a 
                where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
                a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.pusercode";


            // As in Sync_Products, the two filled templates form one batch, giving two result
            // tables in the same order.
            string sql = string.Format(configPip1Sql, sql1, parwhere) + string.Format(configPip1Sql, sql2, parwhere);
            List<ProductInfo> list = new List<ProductInfo>();
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo model = new ProductInfo();
                    model.ProductID = dt.Rows[i]["ptypeid"].ToString();
                    model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    model.ProductName = dt.Rows[i]["pfullname"].ToString();
                    model.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                    model.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                    model.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                    model.PrePrice4 = 0;
                    model.PrePrice5 = 0;
                    model.PrePrice6 = 0;
                    model.PrePrice7 = 0;
                    model.PrePrice8 = 0;
                    model.PrePrice9 = 0;
                    model.PrePrice10 = 0;
                    model.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                    list.Add(model);

                }
            }
            // Changed-price rows are appended after the rows with no price record, with the same
            // field mapping.
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo model = new ProductInfo();
                    model.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                    model.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    model.ProductName = dt1.Rows[i]["pfullname"].ToString();
                    model.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                    model.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                    model.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                    model.PrePrice4 = 0;
                    model.PrePrice5 = 0;
                    model.PrePrice6 = 0;
                    model.PrePrice7 = 0;
                    model.PrePrice8 = 0;
                    model.PrePrice9 = 0;
                    model.PrePrice10 = 0;
                    model.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    list.Add(model);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns full product models for a manual sync, either for a given list of ids or, when
        /// ptypeids is empty or "-1", for every active leaf product, with no TOP limit.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string where = "";
            // The id filter applies only when ptypeids is non-empty and not "-1". Each
            // comma-separated id is re-quoted by ToQuotedIdList before it goes into the IN list.
            if(!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids!="-1")
            {
                where = "and  a.ptypeid in (" + ToQuotedIdList(ptypeids) + ")";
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
   " + where + " order by a.pusercode";
            DataTable dt = db.GetDataTable(sql);
            // Returns null rather than an empty list when nothing matches, so callers must check
            // for null.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            List<ProductInfo> list = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo model = new ProductInfo();
                model.ProductID = dt.Rows[i]["ptypeid"].ToString();
                model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                model.ProductName = dt.Rows[i]["pfullname"].ToString();
                model.Area = dt.Rows[i]["area"].ToString();
                model.PComment = dt.Rows[i]["pcomment"].ToString();
                model.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["Price1"].ToString());
                model.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["Price2"].ToString());
                model.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["Price3"].ToString());
                model.PrePrice4 = 0;
                model.PrePrice5 = 0;
                model.PrePrice6 = 0;
                model.PrePrice7 = 0;
                model.PrePrice8 = 0;
                model.PrePrice9 = 0;
                model.PrePrice10 = 0;
                model.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                model.Standard = dt.Rows[i]["Standard"].ToString();
                model.Type = dt.Rows[i]["type"].ToString();

                DataTable ptypeunit = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                model.Unit = "";
                model.BigUnit = "";
                model.BigUnit2 = "";
                model.BigUnit3 = "";
                model.UnitRate = "0";
                model.UnitRate2 = "0";
                model.UnitRate3 = "0";
                if (ptypeunit != null && ptypeunit.Rows.Count > 0)
                {
                    if (ptypeunit.Rows.Count >= 4)
                    {
                        model.BigUnit3 = ptypeunit.Rows[3]["Unit1"].ToString();
                        model.UnitRate3 = ptypeunit.Rows[3]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 3)
                    {
                        model.BigUnit2 = ptypeunit.Rows[2]["Unit1"].ToString();
                        model.UnitRate2 = ptypeunit.Rows[2]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 2)
                    {
                        model.BigUnit = ptypeunit.Rows[1]["Unit1"].ToString();
                        model.UnitRate = ptypeunit.Rows[1]["URate"].ToString();
                    }
                    if (ptypeunit.Rows.Count >= 1)
                    {
                        model.Unit = ptypeunit.Rows[0]["Unit1"].ToString();
                    }
                }

                model.BarCode = dt.Rows[i]["BarCode"].ToString();
                model.PYCode = dt.Rows[i]["pnamepy"].ToString();
                model.ShortName = dt.Rows[i]["pname"].ToString();
                list.Add(model);

            }

            return list;

        }

        /// <summary>
        /// Builds a SQL IN-list body from a comma-separated id string. Each part is trimmed, one
        /// pair of surrounding single quotes is removed (and doubled quotes inside are undone),
        /// then the id is quoted again with inner quotes doubled. Example: "A01, 'B''2'" gives
        /// 'A01','B''2'. Empty parts become '' entries.
        /// </summary>
        private static string ToQuotedIdList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string part in ids.Split(','))
            {
                string id = part.Trim();
                // Removing quotes that the caller already added keeps an already-quoted id from
                // being quoted twice. A lone quote character (length 1) is not treated as a quoted
                // id.
                if (id.Length >= 2 && id[0] == '\'' && id[id.Length - 1] == '\'')
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                // Escaping after unquoting means each id ends up as exactly one SQL string
                // literal, whichever form it came in.
                items.Add("'" + id.Replace("'", "''") + "'");
            }
            return string.Join(",", items.ToArray());
        }

        /// <summary>
        /// Pages through price-follow rows whose customer/product pair already has an
        /// EcShopPriceTrack row.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through price-follow rows whose customer/product pair has no EcShopPriceTrack row
        /// yet; it differs from the synchronized variant only in the NOT IN filter.
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {

            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// Sets up a paged query on the db object's query builder (page size, tables, join and type
        /// filters, columns, number filter, and the caller's filter), then reads one page. All
        /// settings must be made before GetResultToTable, because that call runs whatever the
        /// builder holds.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Each page holds 20 rows; rowCount and pageCount come back from GetResultToTable.
            db.PageSize = 20;
            string tbl = "xw_P_PriceFollow pp ,ptype p,btype b";
            string cols = "'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode";
            db.AddFilter("pp.ptypeid=p.ptypeid");
            db.AddFilter("pp.btypeid=b.btypeid");
            db.AddFilter("pp.UnitID='0'");
            db.AddFilter("pp.PRTypeId='0007'");
            db.AddSelect(tbl, "pp.ptypeid");
            db.ColumnNames = cols;
            // Adds a LIKE condition on the product number from the no argument.
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            // current_page selects which page of the filtered, joined rows is returned.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> list = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack model = new PriceTrack();
                    model.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    model.BUserCode = dt.Rows[i]["busercode"].ToString();
                    model.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    model.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    model.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    model.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    model.UnitID = "0";
                    model.UnitRate = "1";
                    model.UnitName = "个";
                    // The stypeid column is the constant '' in cols, so Stypeid is always empty
                    // here. Duplicates are skipped by the same Contains check as in
                    // Sync_DelPriceTrack.
                    if (!list.Contains(model))
                    {
                        list.Add(model);
                    }
                }
            }
            return list;
        }
       

    }
}
