/*
 * Builds batches of products, price levels, units and customer price-follow rows from the
 * accounting database as ProductInfo and PriceTrack lists for shop synchronisation. Each Sync_
 * method finds pending work by comparing source tables such as ptype, xw_P_PtypePrice and
 * xw_P_PriceFollow with the EcShopSyncUpLoadProducts, EcShopSyncUpLoadProductsPrice and
 * EcShopPriceTrack tables. Rows already recorded there with matching values drop out of later
 * batches. Product methods send two SELECTs in one batch, one for new items and one for changed
 * items, read both result tables, and then run a separate unit query for each product. The paging
 * methods set query-builder state on db before they fetch one page.
 */
using System.Data;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1011
{
    /// <summary>
    /// Holds no fields, so every method gets all its state from its arguments and the database; the
    /// methods do not depend on each other's call order.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 获取要同步的价格跟进数据
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // Falls back to the default soft database when the caller passes none; every Sync_
            // method and GetSyncSoftProductsHand start the same way.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // The first branch returns follow rows whose product is uploaded and whose customer is
            // in EcShopCustomer but which have no EcShopPriceTrack row yet (LEFT JOIN with
            // ept.ptypeid IS NULL). The second returns pairs already tracked whose stored
            // SalePrice differs from the current follow price. Each branch is capped at 20 rows.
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
            // UNION ALL yields a single result table, so only Tables[0] is read, with at most 40
            // rows. A product/customer pair can't appear in both branches, because the first needs
            // a missing EcShopPriceTrack row and the second needs an existing one.
            DataSet set = db.GetDataSet(sql);
            DataTable dt1 = set.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    // ptypeid and btypeid are the pair that EcShopPriceTrack is matched on; the
                    // queried costprice column is not copied into the result.
                    pt.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    pt.SalePrice = dt1.Rows[i]["SalePrice"].ToString();
                    // Both branches only read follow rows with UnitID 0, so the unit fields are
                    // fixed: id "0", rate "1" and a constant unit name.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    list.Add(pt);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取要删除的未生效的价格跟进
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // Selects tracked pairs that no longer have any xw_P_PriceFollow row, up to 20 at a
            // time. The product and customer joins are LEFT joins, so a track row still comes back
            // after its ptype or btype row is gone.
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

            // Unlike Sync_PriceTrack this reads a single table directly; an empty result returns
            // an empty list, not null.
            DataTable dt1 = db.GetDataTable(sql);
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    // When a left join finds no match, the column holds DBNull and ToString gives
                    // an empty string. For example, a track row whose customer was deleted yields
                    // BUserCode "".
                    pt.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    // The names "saleprice" and "Stypeid" differ in case from the SQL aliases;
                    // DataTable column lookup falls back to a case-insensitive match, so both
                    // still resolve.
                    pt.SalePrice = dt1.Rows[i]["saleprice"].ToString();
                    pt.Stypeid = dt1.Rows[i]["Stypeid"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // DISTINCT in the query already collapses identical rows; this check skips any
                    // row that PriceTrack's own equality treats as already in the list.
                    if (!list.Contains(pt))//如果已经存在则不再添加
                    {
                        list.Add(pt);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取要同步的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string productclassfilter = "";
            // When si.productclassids is non-empty, the filter limits products to those whose
            // parid is listed in EcShopProductClass. Otherwise no class restriction applies.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassfilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Selects new products: never uploaded and not queued in the sync-delete table.
            string filter1 = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeid not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Selects changed products: already uploaded, but the stored product number or any of
            // the four stored prices differs from the current value. For example, an uploaded
            // Price of 10 against a current list price of 12 makes the product match, as does a
            // renamed pusercode.
            string filter2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno != a.pusercode or c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";
            // {0} takes filter1 or filter2 and {1} takes the optional class filter. The base
            // conditions keep only rows with isstop 0, deleted 0 and soncount 0, excluding the
            // fixed ptypeid. Each statement returns at most 20 rows ordered by pusercode.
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
            List<ProductInfo> list = new List<ProductInfo>();
            // Both statements go to the server in one batch and come back as two tables: Tables[0]
            // holds the new products and Tables[1] the changed ones. The template's leading line
            // break separates the second SELECT from the first statement's ORDER BY.
            DataSet set = db.GetDataSet(string.Format(sql, filter1, productclassfilter) + string.Format(sql, filter2, productclassfilter));
            DataTable dt1 = set.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                    pi.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    pi.ProductName = dt1.Rows[i]["pfullname"].ToString();
                    pi.Area = dt1.Rows[i]["area"].ToString();

                    pi.PComment = dt1.Rows[i]["pcomment"].ToString();
                    // Price and Price1 to Price3 come from the first UnitID 0 row of four PRTypeId
                    // values in xw_P_PtypePrice, or 0 when a row is missing; PrePrice4 to
                    // PrePrice10 have no source and are always 0.
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                    pi.PrePrice4 = 0;
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    pi.Standard = dt1.Rows[i]["Standard"].ToString();
                    pi.Type = dt1.Rows[i]["type"].ToString();
                    //获取产品单位
                    DataTable dt2 = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt1.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    // These defaults are what is sent for a product with no unit rows: empty unit
                    // names and rates of "0".
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    // The first unit row is the base unit and its rate is not stored. Rows 2 to 4
                    // fill BigUnit, BigUnit2 and BigUnit3 with their rates, and any rows past the
                    // fourth are ignored. The query orders the rows by rate, so the base unit comes
                    // first. With one row, only Unit is set
                    // and all rates stay "0".
                    if (dt2 != null && dt2.Rows.Count > 0)
                    {
                        if (dt2.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = dt2.Rows[3]["Unit1"].ToString();
                            pi.UnitRate3 = dt2.Rows[3]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = dt2.Rows[2]["Unit1"].ToString();
                            pi.UnitRate2 = dt2.Rows[2]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 2)
                        {
                            pi.BigUnit = dt2.Rows[1]["Unit1"].ToString();
                            pi.UnitRate = dt2.Rows[1]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 1)
                        {
                            pi.Unit = dt2.Rows[0]["Unit1"].ToString();
                        }
                    }
                    // BarCode is the first UnitID 0 barcode, or "" when none exists, as the
                    // query's ISNULL makes it.
                    pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt1.Rows[i]["pnamepy"].ToString();
                    pi.ShortName = dt1.Rows[i]["pname"].ToString();
                    list.Add(pi);
                }
            }
            // The changed products get the same mapping as the new ones. No product appears in
            // both tables, because filter1 needs it absent from EcShopSyncUpLoadProducts and
            // filter2 needs it present.
            DataTable dt2_1 = set.Tables[1];

            if (dt2_1 != null && dt2_1.Rows.Count > 0)
            {
                for (int i = 0; i < dt2_1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt2_1.Rows[i]["ptypeid"].ToString();
                    pi.ProductNo = dt2_1.Rows[i]["pusercode"].ToString();
                    pi.ProductName = dt2_1.Rows[i]["pfullname"].ToString();
                    pi.Area = dt2_1.Rows[i]["area"].ToString();

                    pi.PComment = dt2_1.Rows[i]["pcomment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt2_1.Rows[i]["Price1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt2_1.Rows[i]["Price2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt2_1.Rows[i]["Price3"].ToString());
                    pi.PrePrice4 = 0;
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt2_1.Rows[i]["Price"].ToString());
                    pi.Standard = dt2_1.Rows[i]["Standard"].ToString();
                    pi.Type = dt2_1.Rows[i]["type"].ToString();
                    //获取产品单位
                    DataTable dt4 = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt2_1.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (dt4 != null && dt4.Rows.Count > 0)
                    {
                        if (dt4.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = dt4.Rows[3]["Unit1"].ToString();
                            pi.UnitRate3 = dt4.Rows[3]["URate"].ToString();
                        }
                        if (dt4.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = dt4.Rows[2]["Unit1"].ToString();
                            pi.UnitRate2 = dt4.Rows[2]["URate"].ToString();
                        }
                        if (dt4.Rows.Count >= 2)
                        {
                            pi.BigUnit = dt4.Rows[1]["Unit1"].ToString();
                            pi.UnitRate = dt4.Rows[1]["URate"].ToString();
                        }
                        if (dt4.Rows.Count >= 1)
                        {
                            pi.Unit = dt4.Rows[0]["Unit1"].ToString();
                        }
                    }
                    pi.BarCode = dt2_1.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt2_1.Rows[i]["pnamepy"].ToString();
                    pi.ShortName = dt2_1.Rows[i]["pname"].ToString();
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取要删除的未开启门店的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Selects up to 20 active products queued in EcShopSyncUpLoadProducts_SyncDelete, with
            // the same columns as Sync_Products but without the class filter. Products that are
            // stopped or deleted in ptype are not returned even if they are queued.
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
            where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and  a.ptypeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete)  order by a.pusercode ";
            List<ProductInfo> list = new List<ProductInfo>();
            // Reads a single table; the loop uses dt1.Rows directly, with no null or empty check
            // before it.
            DataTable dt1 = db.GetDataTable(sql);
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                pi.ProductName = dt1.Rows[i]["pfullname"].ToString();
                pi.Area = dt1.Rows[i]["area"].ToString();

                pi.PComment = dt1.Rows[i]["pcomment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                pi.Standard = dt1.Rows[i]["Standard"].ToString();
                pi.Type = dt1.Rows[i]["type"].ToString();
                //获取产品单位
                DataTable dt2 = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt1.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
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
                        pi.BigUnit3 = dt2.Rows[3]["Unit1"].ToString();
                        pi.UnitRate3 = dt2.Rows[3]["URate"].ToString();
                    }
                    if (dt2.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dt2.Rows[2]["Unit1"].ToString();
                        pi.UnitRate2 = dt2.Rows[2]["URate"].ToString();
                    }
                    if (dt2.Rows.Count >= 2)
                    {
                        pi.BigUnit = dt2.Rows[1]["Unit1"].ToString();
                        pi.UnitRate = dt2.Rows[1]["URate"].ToString();
                    }
                    if (dt2.Rows.Count >= 1)
                    {
                        pi.Unit = dt2.Rows[0]["Unit1"].ToString();
                    }
                }
                pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt1.Rows[i]["pnamepy"].ToString();
                pi.ShortName = dt1.Rows[i]["pname"].ToString();
                list.Add(pi);
            }
            return list;
        }

        /// <summary>
        /// 获取要同步的商品价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string productclassfilter = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassfilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Selects uploaded products whose prices have never been sent, meaning they have no
            // row in EcShopSyncUpLoadProductsPrice.
            string filter1 = " a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
            // Selects products whose price row is present but any of the four stored prices
            // differs from the current list value. Unlike Sync_Products, a changed product number
            // alone does not match.
            string filter2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice1!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice2!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) or c.PrePrice3!=isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0)))";
            // The template only covers products already in EcShopSyncUpLoadProducts, so price sync
            // never sends products that haven't been uploaded. Barcode, unit and text columns are
            // not queried.
            string sql = @"
                select top 20 a.ptypeid,a.pusercode,a.pfullname,  
                isnull((select top 1 price from xw_P_PtypePrice where PRTypeId='0001' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0002' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price1,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0003' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price2,
                isnull((select  top 1 price from xw_P_PtypePrice where PRTypeId='0004' AND UnitID=0 and Ptypeid=a.ptypeid),0) as Price3
 
                from ptype a 
                where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
                a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.pusercode";
            List<ProductInfo> list = new List<ProductInfo>();
            // The two statements run as one batch, giving Tables[0] for never-priced products and
            // Tables[1] for changed prices; each is capped at 20 rows.
            DataSet set = db.GetDataSet(string.Format(sql, filter1, productclassfilter) + string.Format(sql, filter2, productclassfilter));
            DataTable dt1 = set.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                    pi.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    pi.ProductName = dt1.Rows[i]["pfullname"].ToString();
                    // Only the id, number, name and price fields are set here; unit, barcode and
                    // other text fields keep whatever ProductInfo's defaults are.
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                    pi.PrePrice4 = 0;
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    list.Add(pi);
                }
            }
            // Same price-only mapping for the changed-price table; the two filters are mutually
            // exclusive, so no product appears twice.
            DataTable dt2 = set.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt2.Rows[i]["ptypeid"].ToString();
                    pi.ProductNo = dt2.Rows[i]["pusercode"].ToString();
                    pi.ProductName = dt2.Rows[i]["pfullname"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["Price3"].ToString());
                    pi.PrePrice4 = 0;
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["Price"].ToString());
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// Loads products for a manual sync, either the listed ids or every active product. There
        /// is no TOP limit, and every returned product costs one extra unit query.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string filter = "";
            // An empty value or "-1" means no id filter, so all active products are returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                List<string> quotedIds = new List<string>();
                foreach (string id in ptypeids.Split(','))
                {
                    // Each piece is trimmed of spaces and then single quotes, re-escaped and
                    // re-quoted. For example, " 001,'002', " becomes '001','002'; the trailing
                    // empty piece is dropped.
                    string value = id.Trim().Trim('\'');
                    if (value.Length > 0)
                    {
                        quotedIds.Add("'" + value.Replace("'", "''") + "'");
                    }
                }
                filter = "and  a.ptypeid in (" + string.Join(",", quotedIds.ToArray()) + ")";
            }
            // Same columns and base conditions as Sync_Products, but without the upload-state
            // filters, so products that were already uploaded are returned again.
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
   " + filter + " order by a.pusercode";
            DataTable dt1 = db.GetDataTable(sql);
            // Returns null, not an empty list, when nothing matches, so callers must check for
            // null before iterating.
            if (dt1 == null || dt1.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                List<ProductInfo> list = new List<ProductInfo>();
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["ptypeid"].ToString();
                    pi.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    pi.ProductName = dt1.Rows[i]["pfullname"].ToString();
                    pi.Area = dt1.Rows[i]["area"].ToString();

                    pi.PComment = dt1.Rows[i]["pcomment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["Price3"].ToString());
                    pi.PrePrice4 = 0;
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());
                    pi.Standard = dt1.Rows[i]["Standard"].ToString();
                    pi.Type = dt1.Rows[i]["type"].ToString();
                    //获取产品单位
                    DataTable dt2 = db.GetDataTable("SELECT x.Unit1,x.URate FROM xw_PtypeUnit x   WHERE x.PtypeID='" + dt1.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' ORDER BY x.URate ");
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
                            pi.BigUnit3 = dt2.Rows[3]["Unit1"].ToString();
                            pi.UnitRate3 = dt2.Rows[3]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = dt2.Rows[2]["Unit1"].ToString();
                            pi.UnitRate2 = dt2.Rows[2]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 2)
                        {
                            pi.BigUnit = dt2.Rows[1]["Unit1"].ToString();
                            pi.UnitRate = dt2.Rows[1]["URate"].ToString();
                        }
                        if (dt2.Rows.Count >= 1)
                        {
                            pi.Unit = dt2.Rows[0]["Unit1"].ToString();
                        }
                    }
                    pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt1.Rows[i]["pnamepy"].ToString();
                    pi.ShortName = dt1.Rows[i]["pname"].ToString();
                    list.Add(pi);
                }
                return list;
            }
        }

        /// <summary>
        /// Lists price-follow rows whose product/customer pair already has an EcShopPriceTrack row,
        /// one page at a time through the shared helper below.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter, current_page, out  rowCount, out pageCount);
        }

        /// <summary>
        /// Lists price-follow rows whose pair has no EcShopPriceTrack row yet; this is the
        /// complement of GetSoftSynchronizedPriceTrack, and both share the same base filters.
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filter = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter, current_page, out  rowCount, out pageCount);
        }

        /// <summary>
        /// Builds the paged query from state set on db, so every setter must run before
        /// GetResultToTable. There is no fallback to GetSoftDB here, so db must be non-null.
        /// rowCount and pageCount come back from the paging call.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows; current_page chooses which page GetResultToTable returns.
            db.PageSize = 20;
            StringHelper sb1 = new StringHelper();
            sb1.Append("xw_P_PriceFollow pp ,ptype p,btype b");
            StringHelper sb2 = new StringHelper();
            // stypeid is selected as an empty literal, so Stypeid is always "" in these results.
            // This keeps the column set aligned with what Sync_DelPriceTrack reads.
            sb2.Append("'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode");
            // The three tables are listed comma-separated in the FROM text, so these filters act
            // as the join conditions; without them the query would return a cross product.
            db.AddFilter("pp.ptypeid=p.ptypeid");
            db.AddFilter("pp.btypeid=b.btypeid");
            db.AddFilter("pp.UnitID='0'");
            db.AddFilter("pp.PRTypeId='0007'");
            // pp.ptypeid is passed with the FROM text; what AddSelect does with it is defined by
            // IDataBase.
            db.AddSelect(sb1.ToString(), "pp.ptypeid");
            db.ColumnNames = sb2.ToString();
            // Adds the product-number condition from no; the name argument is not used in building
            // this query.
            db.AddWhereByTextBox("p.pusercode", no);
            db.AddFilter(filterSQL);
            // Runs the assembled query for current_page and fills rowCount and pageCount for the
            // caller's pager.
            DataTable dt1 = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> pt = new List<PriceTrack>();
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    PriceTrack pt1 = new PriceTrack();
                    pt1.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    pt1.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    pt1.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    pt1.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                    pt1.ProductNo = dt1.Rows[i]["pusercode"].ToString();
                    pt1.SalePrice = dt1.Rows[i]["SalePrice"].ToString();
                    pt1.UnitID = "0";
                    pt1.UnitRate = "1";
                    pt1.UnitName = "个";
                    // Skips rows that PriceTrack's equality treats as already listed, so a page
                    // may hold fewer than 20 entries.
                    if (!pt.Contains(pt1))
                    {
                        pt.Add(pt1);
                    }
                }
            }
            return pt;
        }
    }
}
