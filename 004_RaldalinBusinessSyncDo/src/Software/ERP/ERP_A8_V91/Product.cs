/*
 * Reads products, prices and customer price tracks from the ERP database and maps them into
 * ProductInfo and PriceTrack lists for the shop sync layer. Each query compares ERP tables (ptype,
 * PType_Price, PriceTrack) with the shop-side mirror tables (EcShopSyncUpLoadProducts,
 * EcShopSyncUpLoadProductsPrice, EcShopPriceTrack, EcShopSyncUpLoadProducts_SyncDelete) to find
 * rows that are new, changed or gone. Most queries use TOP, so each call returns at most one
 * fixed-size batch. The methods share no state: each one falls back to GetSoftDB when no database
 * is passed in. Product methods fill unit names and rates through a separate query per product,
 * ordered by rate.
 */
using System;
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V91
{
    /// <summary>
    /// Overrides the BaseProduct sync hooks for this ERP schema. The class has no fields, so any
    /// instance can serve any shop, and the ShopInfo argument supplies the per-shop settings.
    /// </summary>
    public class Product:Base.BaseProduct
    {


        /// <summary>
        /// Returns customer price-track rows that must be pushed to the shop: rows with no mirror
        /// entry yet, plus rows whose sale price no longer matches the mirror. On a query failure
        /// it logs the error and returns an empty list instead of throwing.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // Every method in this class uses this fallback, so callers may pass null to use the
            // default ERP connection.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<PriceTrack> plt = new List<PriceTrack>();


            // The first SELECT keeps only PriceTrack rows for customers in EcShopCustomer and
            // products already in EcShopSyncUpLoadProducts. It keeps only the unit whose
            // PType_Units_Ext rate is 1, only leaf, non-deleted customers, and only rows without
            // an EcShopPriceTrack match on customer, product, stype and unit. The second SELECT
            // takes mirror rows whose SalePrice differs, reading the codes from the mirror. Each
            // branch has its own TOP 50, so one call yields at most 100 rows.
            DataTable dt = new DataTable();
            //商超系统新增的商品价格与客户要同步 商超新增的价格要同步
            string str = @"SELECT DISTINCT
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
  JOIN EcShopPriceTrack c on c.SalePrice != pp.saleprice
	AND c.btypeid = pp.btypeid
	AND c.PtypeID = pp.ptypeId
	AND c.Stypeid = pp.Stypeid
	AND c.unitid = pp.uid;
";

            // Starting from an empty DataSet means that a failed GetDataSet leaves Tables.Count at
            // 0, so the check below yields a null table and an empty result.
            DataSet ds = new DataSet();
            try
            {
                // Only this call is guarded. An exception here is logged under the caption
                // "GetAllPriceTrack" and does not reach the caller.
                ds = db.GetDataSet(str);
            }
            catch (Exception ex)
            {
                // The exception message is appended to a logger entry and written at error level.
                // Execution then continues with the empty DataSet.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }

            // Only the first table is read; the UNION ALL makes both branches arrive in that
            // single table.
            dt = ds.Tables.Count > 0 ? ds.Tables[0] : null;

            if (dt != null && dt.Rows.Count > 0)
            {
                // Each row becomes one PriceTrack. The costprice column is selected but not mapped
                // here.
                for (int j = 0; j < dt.Rows.Count; j++)
                {

                    PriceTrack pt = new PriceTrack();
                    // Customer and product codes come from the usercode aliases. In the second
                    // branch these come from EcShopPriceTrack, not from the ptype or btype tables.
                    pt.PtypeID = dt.Rows[j]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[j]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[j]["btypeid"].ToString();
                    pt.Stypeid = dt.Rows[j]["stypeid"].ToString();
                    pt.ProductNo = dt.Rows[j]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[j]["SalePrice"].ToString();

                    pt.UnitID = dt.Rows[j]["uid"].ToString();
                    // The rate is fixed at "1" because the first branch joins only units with Rate
                    // = 1. The unit name is left empty because neither branch selects it.
                    pt.UnitRate = "1";
                    pt.UnitName = "";
                    // Contains relies on PriceTrack's own equality, so whether duplicate rows are
                    // dropped depends on how that type defines Equals.
                    if (!plt.Contains(pt))
                    {
                        plt.Add(pt);
                    }

                }


            }
            return plt;

        }


        /// <summary>
        /// Returns mirror price-track rows in EcShopPriceTrack that no longer have a matching ERP
        /// PriceTrack entry, so the shop side can remove them. Each call returns at most 20 rows.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();


            List<PriceTrack> plt = new List<PriceTrack>();

            // NOT EXISTS looks for an ERP row with the same customer, product, stype, unit id and
            // unit rate. A mirror row survives when any of the five differ, for example when the
            // ERP unit rate was changed from 6 to 12. The ptype and btype tables are left-joined,
            // so the codes can be NULL when the product or customer has been removed.
            string str = @"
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

            // This query is not wrapped in try/catch, so database errors reach the caller, unlike
            // Sync_PriceTrack.
            DataTable dt = db.GetDataTable(str);

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int j = 0; j < dt.Rows.Count; j++)
                {

                    // A NULL column yields DBNull, whose ToString gives an empty string, so
                    // missing product or customer codes become "" rather than failing.
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[j]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[j]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[j]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[j]["usercode"].ToString();
                    // DataTable column lookup ignores case when names differ only by case, so
                    // "saleprice" and "SalePrice" read the same column. The second assignment
                    // writes the same value again.
                    pt.SalePrice = dt.Rows[j]["saleprice"].ToString();
                    pt.Stypeid = dt.Rows[j]["Stypeid"].ToString();
                    pt.SalePrice = dt.Rows[j]["SalePrice"].ToString();
                    pt.UnitID = dt.Rows[j]["uid"].ToString();
                    // Unit id, rate and name come from the mirror row itself, because the matching
                    // ERP row no longer exists; "FullName" resolves to the fullname alias.
                    pt.UnitRate = dt.Rows[j]["rate"].ToString();
                    pt.UnitName = dt.Rows[j]["FullName"].ToString();
                    // Duplicates are dropped only if PriceTrack equality treats two separate
                    // objects with equal values as equal.
                    if (!plt.Contains(pt))
                    {
                        plt.Add(pt);
                    }

                }


            }
            return plt;
        }




        /// <summary>
        /// Builds the product upload batch: up to 20 ERP products never uploaded, plus up to 20
        /// uploaded products whose code, prices (or, for one credential pair, name and spec) differ
        /// from the mirror. Both batches run in one round trip and are merged, de-duplicated by
        /// ProductNo.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();


            string sqlProductClass = "";
            // When the shop has any product class ids set, the products are limited to parents
            // listed in EcShopProductClass. The ids in si are only tested for emptiness and are
            // not put into the SQL.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlProductClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            string erpAddErrorNo = "";
            // Only when AppKey and AppSecret equal these exact literals are name and spec changes
            // added to the change test. For any other shop, renaming a product in the ERP alone
            // does not mark it for re-upload.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                // The trailing "or" joins this fragment to the usercode comparison that begins the
                // sqlupdate condition, so it must stay at the end of the string.
                erpAddErrorNo = " c.ProductName!=a.fullname or   c.Standard!=a.Standard or";
            }
            else
            {
                erpAddErrorNo = "";
            }
            // A product counts as new only if it is in neither the upload mirror nor the
            // sync-delete table. This keeps products marked for deletion from being uploaded
            // again.
            string sqlnew = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
            // A product counts as changed when a mirror row for it differs in usercode, market,
            // cost, retail or any of the ten preset prices. The != comparisons are false when
            // either side is NULL, so a NULL on one side does not register as a change.
            string sqlupdate = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (" + erpAddErrorNo + @" c.productno!=a.usercode 
or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2
or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7
or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";
            // {0} receives the new or changed condition and {1} the optional class filter. Leaf
            // (soncount = 0), non-deleted products with the root id '00000' excluded are returned
            // in usercode order, TOP 20 per statement.
            string sql = @"
select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";
            List<ProductInfo> plst = new List<ProductInfo>();
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            // The two formatted statements are sent as one batch, so the DataSet holds two tables:
            // index 0 for new products and index 1 for changed products. The extra ";" only adds
            // an empty statement separator.
            ds = db.GetDataSet(string.Format(sql, sqlnew, sqlProductClass) + ";" + string.Format(sql, sqlupdate, sqlProductClass));
            // Table 0 holds products not yet uploaded. Its rows are mapped first, so they win any
            // ProductNo clash with table 1.
            dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = dt.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.ProductName = dt.Rows[i]["fullname"].ToString();


                    p.Area = dt.Rows[i]["area"].ToString();
                    p.PComment = dt.Rows[i]["comment"].ToString();
                    // ConvertHelper.ToDecimal parses the string form. The ISNULL(...,0) in the
                    // query means these columns arrive as numbers, not as empty strings.
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                    p.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                    p.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                    p.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());

                    p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                    p.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                    p.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());

                    p.Standard = dt.Rows[i]["Standard"].ToString();

                    p.Type = dt.Rows[i]["type"].ToString();
                    // Fetches the product's units ordered by ascending rate, so row 0 is the
                    // smallest unit. The typeid is quoted with single quotes doubled before being
                    // placed in the SQL text.
                    DataTable dtU = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    // The unit fields are reset to empty names and rate "0", so a product with
                    // fewer units still sends defined values for the unused slots.
                    p.Unit = "";

                    p.BigUnit = "";

                    p.BigUnit2 = "";

                    p.BigUnit3 = "";
                    p.UnitRate = "0";

                    p.UnitRate2 = "0";

                    p.UnitRate3 = "0";

                    // Each slot is filled from its row index. Example: rates 1, 6 and 24 give Unit
                    // = row 0, BigUnit with rate "6", BigUnit2 with rate "24", and BigUnit3 left
                    // at "" with "0". Any units beyond the fourth are ignored.
                    if (dtU != null && dtU.Rows.Count > 0)
                    {
                        if (dtU.Rows.Count >= 4)
                        {
                            p.BigUnit3 = dtU.Rows[3]["fullname"].ToString();
                            p.UnitRate3 = dtU.Rows[3]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 3)
                        {
                            p.BigUnit2 = dtU.Rows[2]["fullname"].ToString();
                            p.UnitRate2 = dtU.Rows[2]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 2)
                        {
                            p.BigUnit = dtU.Rows[1]["fullname"].ToString();
                            p.UnitRate = dtU.Rows[1]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 1)
                        {
                            // Only the name of the base unit is taken; its rate is not copied,
                            // since the other rates are already stated relative to this unit.
                            p.Unit = dtU.Rows[0]["fullname"].ToString();
                        }
                    }

                    // The barcode comes from EntryCode and the short name from the ptype name
                    // column.
                    p.BarCode = dt.Rows[i]["EntryCode"].ToString();

                    p.PYCode = dt.Rows[i]["PyCode"].ToString();
                    p.ShortName = dt.Rows[i]["name"].ToString();
                    // Products are kept unique by ProductNo (usercode), not by typeid. A second
                    // product sharing a usercode is skipped.
                    if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        plst.Add(p);
                    }


                }

            }

            // Table 1 holds already-uploaded products whose mirror values differ. The mapping
            // below is identical to the one above, so a change to one loop must be made in both.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (var i = 0; i < dt2.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = dt2.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt2.Rows[i]["usercode"].ToString();
                    p.ProductName = dt2.Rows[i]["fullname"].ToString();


                    p.Area = dt2.Rows[i]["area"].ToString();
                    p.PComment = dt2.Rows[i]["comment"].ToString();
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice7"].ToString());
                    p.PrePrice8 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice8"].ToString());
                    p.PrePrice9 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice9"].ToString());
                    p.PrePrice10 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice10"].ToString());

                    p.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["RetailPrice"].ToString());
                    p.CostPrice = ConvertHelper.ToDecimal(dt2.Rows[i]["CostPrice"].ToString());
                    p.MktPrice = ConvertHelper.ToDecimal(dt2.Rows[i]["Mktprice"].ToString());

                    p.Standard = dt2.Rows[i]["Standard"].ToString();

                    p.Type = dt2.Rows[i]["type"].ToString();
                    // The same per-product unit query runs here, so a full batch of 40 products
                    // costs 41 database round trips.
                    DataTable dtU = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt2.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    p.Unit = "";

                    p.BigUnit = "";

                    p.BigUnit2 = "";

                    p.BigUnit3 = "";
                    p.UnitRate = "0";

                    p.UnitRate2 = "0";

                    p.UnitRate3 = "0";

                    if (dtU != null && dtU.Rows.Count > 0)
                    {
                        if (dtU.Rows.Count >= 4)
                        {
                            p.BigUnit3 = dtU.Rows[3]["fullname"].ToString();
                            p.UnitRate3 = dtU.Rows[3]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 3)
                        {
                            p.BigUnit2 = dtU.Rows[2]["fullname"].ToString();
                            p.UnitRate2 = dtU.Rows[2]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 2)
                        {
                            p.BigUnit = dtU.Rows[1]["fullname"].ToString();
                            p.UnitRate = dtU.Rows[1]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 1)
                        {
                            p.Unit = dtU.Rows[0]["fullname"].ToString();
                        }
                    }

                    p.BarCode = dt2.Rows[i]["EntryCode"].ToString();

                    p.PYCode = dt2.Rows[i]["PyCode"].ToString();
                    p.ShortName = dt2.Rows[i]["name"].ToString();
                    // Exists checks the list built from both tables, so a changed product whose
                    // ProductNo already came in as a new product is skipped.
                    if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        plst.Add(p);
                    }


                }

            }
            // The returned list holds at most 40 products, with new ones first and each batch in
            // usercode order.
            return plst;
        }



        /// <summary>
        /// Returns up to 20 non-deleted ERP products listed in EcShopSyncUpLoadProducts_SyncDelete,
        /// mapped like the upload batch. This query applies no class filter and no change test.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            //a.unit1，a.unit2获取是货单位名称
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            // The query selects neither cost price nor market price, so CostPrice and MktPrice
            // keep whatever ProductInfo holds by default.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> plst = new List<ProductInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = dt.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.ProductName = dt.Rows[i]["fullname"].ToString();


                    p.Area = dt.Rows[i]["area"].ToString();
                    p.PComment = dt.Rows[i]["comment"].ToString();
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                    p.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                    p.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                    p.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());

                    p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());

                    p.Standard = dt.Rows[i]["Standard"].ToString();

                    p.Type = dt.Rows[i]["type"].ToString();
                    // The units are looked up per product in the same way as in Sync_Products,
                    // ordered by rate.
                    DataTable dtU = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                    p.Unit = "";

                    p.BigUnit = "";

                    p.BigUnit2 = "";

                    p.BigUnit3 = "";
                    p.UnitRate = "0";

                    p.UnitRate2 = "0";

                    p.UnitRate3 = "0";

                    if (dtU != null && dtU.Rows.Count > 0)
                    {
                        // The slot filling matches Sync_Products: row index 1, 2 and 3 go to
                        // BigUnit, BigUnit2 and BigUnit3 with their rates, and row 0 to Unit.
                        if (dtU.Rows.Count >= 4)
                        {
                            p.BigUnit3 = dtU.Rows[3]["fullname"].ToString();
                            p.UnitRate3 = dtU.Rows[3]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 3)
                        {
                            p.BigUnit2 = dtU.Rows[2]["fullname"].ToString();
                            p.UnitRate2 = dtU.Rows[2]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 2)
                        {
                            p.BigUnit = dtU.Rows[1]["fullname"].ToString();
                            p.UnitRate = dtU.Rows[1]["rate"].ToString();
                        }
                        if (dtU.Rows.Count >= 1)
                        {
                            p.Unit = dtU.Rows[0]["fullname"].ToString();
                        }
                    }

                    p.BarCode = dt.Rows[i]["EntryCode"].ToString();

                    p.PYCode = dt.Rows[i]["PyCode"].ToString();
                    p.ShortName = dt.Rows[i]["name"].ToString();
                    // De-duplication again keys on ProductNo, so rows sharing a usercode collapse
                    // to the first one.
                    if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        plst.Add(p);
                    }


                }

            }
            return plst;
        }



        /// <summary>
        /// Builds a price-only batch for products already in EcShopSyncUpLoadProducts: up to 20
        /// with no entry yet in EcShopSyncUpLoadProductsPrice, plus up to 20 whose cost, retail or
        /// preset prices differ from it. No units or descriptive fields are filled.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string sqlProductClass = "";
            // Same class filter as Sync_Products: the presence of productclassids switches on the
            // EcShopProductClass restriction.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlProductClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Here "new" means absent from the price mirror only. The template below also requires
            // the product to be in the product upload mirror, so prices are never sent for a
            // product that was not uploaded.
            string sqlnew = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // The market price and usercode are not compared, so changing only those in the ERP
            // does not put a product in this batch.
            string sqlupdate = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 
                    or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                    or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";


            // The template matches the one in Sync_Products but has fewer columns. {0} receives
            // the new or changed condition and {1} the class filter.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode; ";


            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            // Both statements go in one batch. Table 0 holds new price entries and table 1 holds
            // changed ones.
            ds = db.GetDataSet(string.Format(sql, sqlnew, sqlProductClass) + ";" + string.Format(sql, sqlupdate, sqlProductClass));
            List<ProductInfo> plst = new List<ProductInfo>();
            dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (var i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = dt.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.ProductName = dt.Rows[i]["fullname"].ToString();

                    // Only the ten preset prices, the retail price and the cost price are mapped.
                    // The other ProductInfo fields stay unset.
                    p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                    p.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                    p.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                    p.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());

                    p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                    p.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                    // The first occurrence of a ProductNo wins, so table 0 entries take precedence
                    // over table 1.
                    if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        plst.Add(p);
                    }


                }

            }
            // Table 1 is mapped with the same field set as table 0.
            DataTable dt2 = ds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (var i = 0; i < dt2.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = dt2.Rows[i]["typeid"].ToString();
                    p.ProductNo = dt2.Rows[i]["usercode"].ToString();
                    p.ProductName = dt2.Rows[i]["fullname"].ToString();

                    p.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice1"].ToString());
                    p.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice2"].ToString());
                    p.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice3"].ToString());
                    p.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice4"].ToString());
                    p.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice5"].ToString());
                    p.PrePrice6 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice6"].ToString());
                    p.PrePrice7 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice7"].ToString());
                    p.PrePrice8 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice8"].ToString());
                    p.PrePrice9 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice9"].ToString());
                    p.PrePrice10 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice10"].ToString());

                    p.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["RetailPrice"].ToString());
                    p.CostPrice = ConvertHelper.ToDecimal(dt2.Rows[i]["CostPrice"].ToString());
                    if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                    {
                        plst.Add(p);
                    }


                }

            }
            // The result holds at most 40 entries, one per distinct ProductNo.
            return plst;
        }






        /// <summary>
        /// 获取选中商品
        /// </summary>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Loads products chosen by hand. ptypeids is a comma-separated list of type ids,
            // turned into an IN filter.
            string sqlProductClass = "";
            // An empty list or "-1" adds no filter, so every leaf, non-deleted product is
            // returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // BuildTypeIdList re-quotes each id, so the IN list is made of string literals.
                sqlProductClass = "and  a.typeid in (" + BuildTypeIdList(ptypeids) + ")";
            }

            //a.unit1，a.unit2获取是货单位名称
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000'  
  " + sqlProductClass + " order by a.usercode ";
            // Unlike the batch methods, this query has no TOP, so the number of rows, and of
            // per-product unit queries, grows with the selection.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> plst = new List<ProductInfo>();
            // The mapping matches Sync_Products, including the market price and barcode fields.
            for (var i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo p = new ProductInfo();
                p.ProductID = dt.Rows[i]["typeid"].ToString();
                p.ProductNo = dt.Rows[i]["usercode"].ToString();
                p.ProductName = dt.Rows[i]["fullname"].ToString();


                p.Area = dt.Rows[i]["area"].ToString();
                p.PComment = dt.Rows[i]["comment"].ToString();
                p.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                p.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                p.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                p.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                p.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                p.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                p.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                p.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                p.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                p.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());

                p.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                p.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                p.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());
                p.Standard = dt.Rows[i]["Standard"].ToString();

                p.Type = dt.Rows[i]["type"].ToString();
                // The unit lookup is the same as in the sync methods: ascending rate, with up to
                // four units used.
                DataTable dtU = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                p.Unit = "";

                p.BigUnit = "";

                p.BigUnit2 = "";

                p.BigUnit3 = "";
                p.UnitRate = "0";

                p.UnitRate2 = "0";

                p.UnitRate3 = "0";

                // Example: a product with a single unit gets Unit set, while the three big-unit
                // slots stay "" with rate "0".
                if (dtU != null && dtU.Rows.Count > 0)
                {
                    if (dtU.Rows.Count >= 4)
                    {
                        p.BigUnit3 = dtU.Rows[3]["fullname"].ToString();
                        p.UnitRate3 = dtU.Rows[3]["rate"].ToString();
                    }
                    if (dtU.Rows.Count >= 3)
                    {
                        p.BigUnit2 = dtU.Rows[2]["fullname"].ToString();
                        p.UnitRate2 = dtU.Rows[2]["rate"].ToString();
                    }
                    if (dtU.Rows.Count >= 2)
                    {
                        p.BigUnit = dtU.Rows[1]["fullname"].ToString();
                        p.UnitRate = dtU.Rows[1]["rate"].ToString();
                    }
                    if (dtU.Rows.Count >= 1)
                    {
                        p.Unit = dtU.Rows[0]["fullname"].ToString();
                    }
                }

                p.BarCode = dt.Rows[i]["EntryCode"].ToString();

                p.PYCode = dt.Rows[i]["PyCode"].ToString();
                p.ShortName = dt.Rows[i]["name"].ToString();
                // Selected products that share a usercode are reduced to the first one in usercode
                // order.
                if (!plst.Exists(x => x.ProductNo == p.ProductNo))
                {
                    plst.Add(p);
                }


            }

            return plst;
        }

        /// <summary>
        /// Turns a raw comma-separated id list into a SQL IN list of quoted literals. Example:
        /// "'A01', B02" becomes "'A01','B02'", and O'K becomes 'O''K'.
        /// </summary>
        private static string BuildTypeIdList(string ptypeids)
        {
            List<string> ids = new List<string>();
            // Each comma-separated part becomes one entry. An empty part between two commas yields
            // the literal '', which matches no typeid.
            foreach (string part in ptypeids.Split(','))
            {
                string id = part.Trim();
                // One pair of surrounding single quotes is removed first, so ids that already
                // arrive quoted are not quoted twice. A lone "'" is shorter than 2 characters and
                // is kept as it is.
                if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    id = id.Substring(1, id.Length - 2);
                // Any single quotes left inside the id are doubled before it is wrapped in quotes,
                // so the id stays one SQL string literal.
                ids.Add("'" + id.Replace("'", "''") + "'");
            }
            // The literals are joined with commas and no spaces, and the result is placed directly
            // inside the IN (...) clause by the caller.
            return string.Join(",", ids.ToArray());
        }
    }
}
