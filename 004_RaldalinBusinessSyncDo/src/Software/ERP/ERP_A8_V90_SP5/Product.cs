/*
 * Reads products, prices and customer price tracks from the ERP database and turns the rows into
 * ProductInfo and PriceTrack lists for the shop sync. Each override falls back to
 * DatabaseContext.GetSoftDB when no database is passed in. It then runs SQL that compares the ERP
 * tables (ptype, PType_Price, PriceTrack) with the EcShop* tables that record what was last
 * uploaded, and maps the result rows by column name. The batch queries are capped with TOP 20 or
 * TOP 50. Nothing here writes to the EcShop* tables, so the same batch comes back until those
 * tables change. The product methods load up to four units per product through a second query
 * sorted by rate.
 */
using System;
using System.Linq;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;
using System.Data;
using System.Collections.Generic;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90_SP5
{
    /// <summary>
    /// ERP-specific implementation of BaseProduct. Every method is stateless: it builds SQL, reads
    /// rows and maps them, so calls can run in any order.
    /// </summary>
    public class Product : Base.BaseProduct
    {


        /// <summary>
        /// 更新时获取最新的价格变动
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db means the default ERP connection, so callers may pass null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            #region 

            // Two SELECTs joined by UNION ALL. TOP applies to each branch on its own, so up to 100
            // rows come back. The first branch finds new price entries: the product is already
            // uploaded, the customer is in EcShopCustomer and is a non-deleted row with soncount
            // 0, the unit has Rate=1, and there is no matching EcShopPriceTrack row (the LEFT JOIN
            // leaves ept.btypeid NULL). The second branch finds changed entries, where the
            // recorded SalePrice differs from the current one for the same customer, product,
            // store and unit. Its codes come from the recorded row.
            string sql = @"SELECT DISTINCT
	TOP 50 pp.stypeid,
	pp.ptypeid,
	p.usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode,
	pp.uid
FROM
	PriceTrack pp
  JOIN ptype p on pp.ptypeid = p.typeid
	JOIN btype b on pp.btypeid = b.typeid
	JOIN PType_Units_Ext pu on pp.uid = pu.UnitsId and pp.ptypeid = pu.ptypeid and pu.Rate=1
  join EcShopCustomer ec on ec.CardID=pp.BtypeID
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.PtypeID
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid
	AND ept.ptypeid = p.typeid
	AND ept.stypeid = pp.stypeid
	AND ept.unitid = pp.uid
WHERE
 ept.btypeid is NULL 
AND b.deleted = 0
AND b.soncount = 0
UNION ALL
SELECT DISTINCT
 top 50	pp.stypeid,
	pp.ptypeid,
	c.pusercode as usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode,
	pp.uid
FROM
	PriceTrack pp
  join EcShopPriceTrack c on  c.SalePrice != pp.saleprice
	AND c.btypeid = pp.btypeid
	AND c.PtypeID = pp.ptypeId
	AND c.Stypeid = pp.Stypeid
	AND c.unitid = pp.uid
;";

            #endregion
            DataTable pTable = new DataTable();
            DataSet ds = new DataSet();
            try
            {
                // If the query fails, the message is logged and ds stays the empty DataSet created
                // above. Tables.Count is then 0, so the method returns an empty list instead of
                // throwing.
                ds = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                Raldalin.Infrastructure.Utilities.ILog log = Raldalin.Infrastructure.Utilities.LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(Raldalin.Infrastructure.Utilities.LogType.Error);
            }
            // Guards the empty DataSet left by a failed query. Indexing Tables[0] there would
            // throw.
            pTable = ds.Tables.Count > 0 ? ds.Tables[0] : null;

            PriceTrack priceTrack;
            if (pTable != null && pTable.Rows.Count > 0)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    priceTrack = new PriceTrack();
                    // Columns are read with ToString. A NULL column becomes an empty string,
                    // because DBNull.ToString returns "".
                    priceTrack.PtypeID = pTable.Rows[i]["ptypeid"].ToString();
                    priceTrack.BUserCode = pTable.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = pTable.Rows[i]["btypeid"].ToString();
                    priceTrack.Stypeid = pTable.Rows[i]["stypeid"].ToString();
                    priceTrack.ProductNo = pTable.Rows[i]["usercode"].ToString();
                    priceTrack.SalePrice = pTable.Rows[i]["SalePrice"].ToString();
                    priceTrack.UnitID = pTable.Rows[i]["uid"].ToString();
                    // The rate is set to 1 for every row. The first branch only admits units whose
                    // Rate is 1. No unit name is selected, so the name is left empty.
                    priceTrack.UnitRate = "1";
                    priceTrack.UnitName = "";
                    // Whether two rows with equal values collapse into one depends on how
                    // PriceTrack defines equality, since List.Contains uses Equals.
                    if (!list.Contains(priceTrack))
                        list.Add(priceTrack);
                }
            }
            return list;
        }
        /// <summary>
        /// 更新时获取需要删除的价格变动
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // Finds recorded shop price entries that no longer exist in the ERP, so the shop side
            // can remove them.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // Selects up to 20 EcShopPriceTrack rows that have no PriceTrack row with the same
            // customer, product, store, unit id and unit rate. The LEFT JOINs to ptype and btype
            // keep an entry even when the product or customer row is gone. In that case usercode
            // and busercode are NULL and map to "". The unit id, rate and name come from the
            // recorded row, not from the ERP.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                ,pp.unitid AS uid,pp.UnitRate AS rate,pp.UnitName AS fullname
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT TOP 1 1 
                    FROM Pricetrack a  
					left join PType_Units_Ext pu ON a.uid=pu.UnitsId 
					LEFT JOIN PType_Units pn on a.UID=pn.UnitsId
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pn.UnitsId = pp.UnitID
					AND pu.Rate=pp.UnitRate)
                ";
            // This query is not wrapped in a try/catch, so a database error propagates to the
            // caller.
            DataTable pTable = db.GetDataTable(sql);
            PriceTrack priceTrack;
            if (pTable != null && pTable.Rows.Count > 0)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    priceTrack = new PriceTrack();
                    // Each field is taken straight from the recorded shop row, so the delete
                    // request repeats exactly what was uploaded.
                    priceTrack.PtypeID = pTable.Rows[i]["ptypeid"].ToString();
                    priceTrack.BUserCode = pTable.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = pTable.Rows[i]["btypeid"].ToString();
                    priceTrack.ProductNo = pTable.Rows[i]["usercode"].ToString();
                    priceTrack.SalePrice = pTable.Rows[i]["saleprice"].ToString();
                    priceTrack.Stypeid = pTable.Rows[i]["Stypeid"].ToString();
                    priceTrack.SalePrice = pTable.Rows[i]["SalePrice"].ToString();
                    priceTrack.UnitID = pTable.Rows[i]["uid"].ToString();
                    priceTrack.UnitRate = pTable.Rows[i]["rate"].ToString();
                    // "FullName" matches the alias fullname because DataRow name lookup falls back
                    // to a case-insensitive match. The same holds for "saleprice" and "Stypeid".
                    priceTrack.UnitName = pTable.Rows[i]["FullName"].ToString();
                    if (!list.Contains(priceTrack))
                        list.Add(priceTrack);
                }
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 new and up to 20 changed products, built by one template with two
        /// different filters. The combined SQL is sent as one batch that yields two result tables:
        /// table 0 holds new products and table 1 holds changed ones.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string strParId = "";
            // Any non-empty productclassids turns on the category filter. The filter restricts
            // a.parid to the ids stored in EcShopProductClass, not to the text of productclassids.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                strParId = " and a.parid in(select ProductClassid from EcShopProductClass)";
            string nameStandardCheck = "";
            // Only when AppKey and AppSecret equal these literal values do name and Standard
            // differences also count as a change. The fragment ends in "or" so that it chains onto
            // the product-code check that follows it.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")//添加了产品名称，规格的判断
            {
                nameStandardCheck = @" c.ProductName!=a.fullname or 
                                 c.Standard!=a.Standard or";
            }
            else
            {
                nameStandardCheck = "";
            }
            // A product is new when it appears in neither the upload table nor the sync-delete
            // table. Products queued for deletion are therefore not offered again as new.
            string newProduct = @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts])
                    and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // A product counts as changed when any recorded field differs from the current ptype
            // or PType_Price value. In SQL, != against a NULL on either side is unknown, not true,
            // so a NULL column never flags a change by itself.
            string UpdateProduct = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ("+nameStandardCheck+ @" c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 
                or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 
                or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 
                or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) 
				and c.ptypeid=a.typeid)
            ";
            // {0} takes the new or changed condition and {1} takes the optional category filter.
            // Rows must be non-deleted, have soncount 0 and a typeid other than '00000'. Sorting
            // by usercode makes each batch the 20 lowest codes that match. ISNULL turns missing
            // prices into 0.
            string sql = @"
select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";

            List<ProductInfo> pList = new List<ProductInfo>();
            DataSet ds = new DataSet();
            DataTable pTable = new DataTable();
            // The template already ends in ";", so the joined text contains ";;". The empty
            // statement is harmless. Errors are not caught here.
            ds = db.GetDataSet(string.Format(sql, newProduct, strParId) + ";" +
                string.Format(sql, UpdateProduct, strParId));
            // Table order follows statement order: Tables[0] is the new-product batch.
            pTable = ds.Tables[0];

            if (pTable != null && pTable.Rows.Count > 0)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    ProductInfo pp = new ProductInfo();
                    pp.ProductID = pTable.Rows[i]["typeid"].ToString();
                    pp.ProductNo = pTable.Rows[i]["usercode"].ToString();
                    pp.ProductName = pTable.Rows[i]["fullname"].ToString();
                    pp.Area = pTable.Rows[i]["area"].ToString();
                    pp.PComment = pTable.Rows[i]["comment"].ToString();
                    // ToDecimal parses the text form of the price. ISNULL in the SQL makes missing
                    // prices arrive as "0" rather than "".
                    pp.PrePrice1 = pTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    pp.PrePrice2 = pTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    pp.PrePrice3 = pTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    pp.PrePrice4 = pTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    pp.PrePrice5 = pTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    pp.PrePrice6 = pTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    pp.PrePrice7 = pTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    pp.PrePrice8 = pTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    pp.PrePrice9 = pTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    pp.PrePrice10 = pTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    pp.Price = pTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    pp.CostPrice = pTable.Rows[i]["CostPrice"].ToString().ToDecimal();
                    pp.MktPrice = pTable.Rows[i]["Mktprice"].ToString().ToDecimal();
                    pp.Standard = pTable.Rows[i]["Standard"].ToString();
                    pp.Type = pTable.Rows[i]["type"].ToString();
                    // Units are read per product in ascending rate order. Row 0 is
                    // used as the base unit, and rows 1 to 3 as the larger units with their rates.
                    DataTable dt = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + pTable.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");

                    // Default values for products with fewer than four units. Missing larger units
                    // keep an empty name and rate "0".
                    pp.Unit = "";
                    pp.BigUnit = "";
                    pp.BigUnit2 = "";
                    pp.BigUnit3 = "";
                    pp.UnitRate = "0";
                    pp.UnitRate2 = "0";
                    pp.UnitRate3 = "0";

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Example: a product with units of rate 1, 6 and 24 gives three rows. Row
                        // 0 becomes Unit. BigUnit gets row 1 with rate "6", and BigUnit2 gets row
                        // 2 with rate "24". BigUnit3 stays "" with "0". The rate of row 0 is not
                        // stored.
                        if (dt.Rows.Count >= 4)
                        {
                            pp.BigUnit3 = dt.Rows[3]["fullname"].ToString();
                            pp.UnitRate3 = dt.Rows[3]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 3)
                        {
                            pp.BigUnit2 = dt.Rows[2]["fullname"].ToString();
                            pp.UnitRate2 = dt.Rows[2]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 2)
                        {
                            pp.BigUnit = dt.Rows[1]["fullname"].ToString();
                            pp.UnitRate = dt.Rows[1]["rate"].ToString();
                        }
                        if (dt.Rows.Count >= 1)
                        {
                            pp.Unit = dt.Rows[0]["fullname"].ToString();
                        }
                    }
                    pp.BarCode = pTable.Rows[i]["EntryCode"].ToString();
                    pp.PYCode = pTable.Rows[i]["PyCode"].ToString();
                    pp.ShortName = pTable.Rows[i]["name"].ToString();

                    // Duplicates are removed by ProductNo, and the first row with a given code
                    // wins. The same list also collects the changed batch below, so a code already
                    // taken from the new batch is not added twice.
                    if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                        pList.Add(pp);
                }
            }

            // Tables[1] is the changed-product batch. It is mapped field for field like the new
            // batch.
            DataTable upTable = ds.Tables[1];

            if (upTable != null && upTable.Rows.Count > 0)
            {
                for (int i = 0; i < upTable.Rows.Count; i++)
                {
                    ProductInfo pp = new ProductInfo();
                    pp.ProductID = upTable.Rows[i]["typeid"].ToString();
                    pp.ProductNo = upTable.Rows[i]["usercode"].ToString();
                    pp.ProductName = upTable.Rows[i]["fullname"].ToString();
                    pp.Area = upTable.Rows[i]["area"].ToString();
                    pp.PComment = upTable.Rows[i]["comment"].ToString();
                    pp.PrePrice1 = upTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    pp.PrePrice2 = upTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    pp.PrePrice3 = upTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    pp.PrePrice4 = upTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    pp.PrePrice5 = upTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    pp.PrePrice6 = upTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    pp.PrePrice7 = upTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    pp.PrePrice8 = upTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    pp.PrePrice9 = upTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    pp.PrePrice10 = upTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    pp.Price = upTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    pp.CostPrice = upTable.Rows[i]["CostPrice"].ToString().ToDecimal();
                    pp.MktPrice = upTable.Rows[i]["Mktprice"].ToString().ToDecimal();
                    pp.Standard = upTable.Rows[i]["Standard"].ToString();
                    pp.Type = upTable.Rows[i]["type"].ToString();
                    // Same per-product unit lookup as for new products, with the id escaped in the
                    // same way.
                    DataTable dt = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + upTable.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");

                    // Same defaults as above, so unit fields are never null even when no units
                    // exist.
                    pp.Unit = "";
                    pp.BigUnit = "";
                    pp.BigUnit2 = "";
                    pp.BigUnit3 = "";
                    pp.UnitRate = "0";
                    pp.UnitRate2 = "0";
                    pp.UnitRate3 = "0";

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // The unit slots fill exactly as in the new batch: index 0 is the base
                        // unit, and indexes 1 to 3 become BigUnit, BigUnit2 and BigUnit3.
                        if (dt.Rows.Count >= 4)
                        {
                            pp.BigUnit3 = dt.Rows[3]["fullname"].ToString();
                            pp.UnitRate3 = dt.Rows[3]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 3)
                        {
                            pp.BigUnit2 = dt.Rows[2]["fullname"].ToString();
                            pp.UnitRate2 = dt.Rows[2]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 2)
                        {
                            pp.BigUnit = dt.Rows[1]["fullname"].ToString();
                            pp.UnitRate = dt.Rows[1]["rate"].ToString();
                        }
                        if (dt.Rows.Count >= 1)
                        {
                            pp.Unit = dt.Rows[0]["fullname"].ToString();
                        }
                    }
                    pp.BarCode = upTable.Rows[i]["EntryCode"].ToString();
                    pp.PYCode = upTable.Rows[i]["PyCode"].ToString();
                    pp.ShortName = upTable.Rows[i]["name"].ToString();

                    // Codes already taken from the new batch are skipped, so the returned list
                    // holds at most one entry per ProductNo.
                    if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                        pList.Add(pp);
                }
            }
            return pList;
        }
        /// <summary>
        /// 更新时获取需要删除的产品信息
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Returns up to 20 products listed in EcShopSyncUpLoadProducts_SyncDelete that are
            // still active in the ERP. No category filter is applied.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // TopSalePrice and PreBuyPrice1 are not selected here. CostPrice and MktPrice on the
            // results therefore keep whatever ProductInfo sets by default.
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            // No try/catch, so database errors reach the caller. A null or empty table gives an
            // empty list.
            DataTable pTable = db.GetDataTable(sql);

            List<ProductInfo> pList = new List<ProductInfo>();
            if (pTable != null && pTable.Rows.Count > 0)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    ProductInfo pp = new ProductInfo();
                    pp.ProductID = pTable.Rows[i]["typeid"].ToString();
                    pp.ProductNo = pTable.Rows[i]["usercode"].ToString();
                    pp.ProductName = pTable.Rows[i]["fullname"].ToString();
                    pp.Area = pTable.Rows[i]["area"].ToString();
                    pp.PComment = pTable.Rows[i]["comment"].ToString();
                    pp.PrePrice1 = pTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    pp.PrePrice2 = pTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    pp.PrePrice3 = pTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    pp.PrePrice4 = pTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    pp.PrePrice5 = pTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    pp.PrePrice6 = pTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    pp.PrePrice7 = pTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    pp.PrePrice8 = pTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    pp.PrePrice9 = pTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    pp.PrePrice10 = pTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    pp.Price = pTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    pp.Standard = pTable.Rows[i]["Standard"].ToString();
                    pp.Type = pTable.Rows[i]["type"].ToString();
                    // Same unit lookup as in Sync_Products, so delete requests carry the same unit
                    // layout as uploads did.
                    DataTable dt = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + pTable.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");

                    // The unit fields start empty or "0" before any rows are read.
                    pp.Unit = "";
                    pp.BigUnit = "";
                    pp.BigUnit2 = "";
                    pp.BigUnit3 = "";
                    pp.UnitRate = "0";
                    pp.UnitRate2 = "0";
                    pp.UnitRate3 = "0";

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        // Rows are placed by index after the query's ascending rate order. Row 0
                        // is the base unit name only, without a rate.
                        if (dt.Rows.Count >= 4)
                        {
                            pp.BigUnit3 = dt.Rows[3]["fullname"].ToString();
                            pp.UnitRate3 = dt.Rows[3]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 3)
                        {
                            pp.BigUnit2 = dt.Rows[2]["fullname"].ToString();
                            pp.UnitRate2 = dt.Rows[2]["rate"].ToString();
                        }

                        if (dt.Rows.Count >= 2)
                        {
                            pp.BigUnit = dt.Rows[1]["fullname"].ToString();
                            pp.UnitRate = dt.Rows[1]["rate"].ToString();
                        }
                        if (dt.Rows.Count >= 1)
                        {
                            pp.Unit = dt.Rows[0]["fullname"].ToString();
                        }
                    }
                    pp.BarCode = pTable.Rows[i]["EntryCode"].ToString();
                    pp.PYCode = pTable.Rows[i]["PyCode"].ToString();
                    pp.ShortName = pTable.Rows[i]["name"].ToString();

                    // The first row for each ProductNo is kept and later duplicates are skipped.
                    if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                        pList.Add(pp);
                }
            }

            return pList;
        }

        /// <summary>
        /// 更新时获取最新的价格，这个主要用在价格体系下
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // A price-only sync that covers only products already in EcShopSyncUpLoadProducts. It
            // returns up to 20 products missing from EcShopSyncUpLoadProductsPrice plus up to 20
            // whose recorded prices differ.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string strParId = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                strParId = " and a.parid in(select ProductClassid from EcShopProductClass)";
            // updateProduct and UpdateProduct are separate variables because C# names are
            // case-sensitive. The lower-case one selects products with no price record yet.
            string updateProduct = @" a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Only price columns are compared here. Name, code and standard changes do not put a
            // product into this batch.
            string UpdateProduct = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 
                    or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                    or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";
            // Unlike the Sync_Products template, this one also requires the product to be in
            // EcShopSyncUpLoadProducts, so prices are only sent for products that were already
            // uploaded.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ;";

            DataSet ds = new DataSet();
            DataTable pTable = new DataTable();
            // Again two statements in one batch: Tables[0] is the unrecorded-price batch and
            // Tables[1] the changed-price batch.
            ds = db.GetDataSet(string.Format(sql, updateProduct, strParId) + ";" +
                string.Format(sql, UpdateProduct, strParId));
            List<ProductInfo> pList = new List<ProductInfo>();
            pTable = ds.Tables[0];
            if (pTable != null && pTable.Rows.Count > 0)
            {
                for (int i = 0; i < pTable.Rows.Count; i++)
                {
                    ProductInfo pp = new ProductInfo();
                    // Only identity and price fields are mapped. No units, names of units, barcode
                    // or standard are loaded for a price sync.
                    pp.ProductID = pTable.Rows[i]["typeid"].ToString();
                    pp.ProductNo = pTable.Rows[i]["usercode"].ToString();
                    pp.ProductName = pTable.Rows[i]["fullname"].ToString();
                    pp.PrePrice1 = pTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    pp.PrePrice2 = pTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    pp.PrePrice3 = pTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    pp.PrePrice4 = pTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    pp.PrePrice5 = pTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    pp.PrePrice6 = pTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    pp.PrePrice7 = pTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    pp.PrePrice8 = pTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    pp.PrePrice9 = pTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    pp.PrePrice10 = pTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    pp.Price = pTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    pp.CostPrice = pTable.Rows[i]["CostPrice"].ToString().ToDecimal();
                    pp.MktPrice = pTable.Rows[i]["Mktprice"].ToString().ToDecimal();

                    if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                        pList.Add(pp);
                }
            }
            // The changed-price rows are mapped the same way and merged into the same list.
            DataTable upTable = ds.Tables[1];

            if (upTable != null && upTable.Rows.Count > 0)
            {
                for (int i = 0; i < upTable.Rows.Count; i++)
                {
                    ProductInfo pp = new ProductInfo();
                    pp.ProductID = upTable.Rows[i]["typeid"].ToString();
                    pp.ProductNo = upTable.Rows[i]["usercode"].ToString();
                    pp.ProductName = upTable.Rows[i]["fullname"].ToString();
                    pp.PrePrice1 = upTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                    pp.PrePrice2 = upTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                    pp.PrePrice3 = upTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                    pp.PrePrice4 = upTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                    pp.PrePrice5 = upTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                    pp.PrePrice6 = upTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                    pp.PrePrice7 = upTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                    pp.PrePrice8 = upTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                    pp.PrePrice9 = upTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                    pp.PrePrice10 = upTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                    pp.Price = upTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                    pp.CostPrice = upTable.Rows[i]["CostPrice"].ToString().ToDecimal();
                    pp.MktPrice = upTable.Rows[i]["Mktprice"].ToString().ToDecimal();
                    // Deduplication by ProductNo spans both batches, as in Sync_Products.
                    if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                        pList.Add(pp);
                }
            }
            return pList;
        }
        /// <summary>
        /// Loads the products named in ptypeids, with no TOP limit, for a sync started by hand. A
        /// null or empty value, or "-1", applies no id filter and returns every active product.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string strParId = "";
            // The id list is rebuilt through QuoteIdList, so each id becomes one quoted SQL
            // literal whether or not the caller quoted it.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
                strParId = "and  a.typeid in (" + QuoteIdList(ptypeids) + ")";
            // Same columns and base filters as Sync_Products, but it does not compare against the
            // upload tables, so unchanged products are returned too.
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000'  
  " + strParId + " order by a.usercode ";

            // All matching rows come back in one table sorted by usercode.
            DataTable pTable = db.GetDataTable(sql);

            List<ProductInfo> pList = new List<ProductInfo>();
            for (int i = 0; i < pTable.Rows.Count; i++)
            {
                ProductInfo pp = new ProductInfo();
                pp.ProductID = pTable.Rows[i]["typeid"].ToString();
                pp.ProductNo = pTable.Rows[i]["usercode"].ToString();
                pp.ProductName = pTable.Rows[i]["fullname"].ToString();
                pp.Area = pTable.Rows[i]["area"].ToString();
                pp.PComment = pTable.Rows[i]["comment"].ToString();
                pp.PrePrice1 = pTable.Rows[i]["PreSalePrice1"].ToString().ToDecimal();
                pp.PrePrice2 = pTable.Rows[i]["PreSalePrice2"].ToString().ToDecimal();
                pp.PrePrice3 = pTable.Rows[i]["PreSalePrice3"].ToString().ToDecimal();
                pp.PrePrice4 = pTable.Rows[i]["PreSalePrice4"].ToString().ToDecimal();
                pp.PrePrice5 = pTable.Rows[i]["PreSalePrice5"].ToString().ToDecimal();
                pp.PrePrice6 = pTable.Rows[i]["PreSalePrice6"].ToString().ToDecimal();
                pp.PrePrice7 = pTable.Rows[i]["PreSalePrice7"].ToString().ToDecimal();
                pp.PrePrice8 = pTable.Rows[i]["PreSalePrice8"].ToString().ToDecimal();
                pp.PrePrice9 = pTable.Rows[i]["PreSalePrice9"].ToString().ToDecimal();
                pp.PrePrice10 = pTable.Rows[i]["PreSalePrice10"].ToString().ToDecimal();
                pp.Price = pTable.Rows[i]["RetailPrice"].ToString().ToDecimal();
                pp.CostPrice = pTable.Rows[i]["CostPrice"].ToString().ToDecimal();
                pp.MktPrice = pTable.Rows[i]["Mktprice"].ToString().ToDecimal();
                pp.Standard = pTable.Rows[i]["Standard"].ToString();
                pp.Type = pTable.Rows[i]["type"].ToString();
                // One extra query runs per product. With N products in the list, the method makes
                // N+1 round trips.
                DataTable dt = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + pTable.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");

                // The unit defaults are reset for each product before the slots are filled.
                pp.Unit = "";
                pp.BigUnit = "";
                pp.BigUnit2 = "";
                pp.BigUnit3 = "";
                pp.UnitRate = "0";
                pp.UnitRate2 = "0";
                pp.UnitRate3 = "0";

                if (dt != null && dt.Rows.Count > 0)
                {
                    // Unit slots follow rate order. With only one unit row, Unit is set and every
                    // BigUnit field keeps "" and "0".
                    if (dt.Rows.Count >= 4)
                    {
                        pp.BigUnit3 = dt.Rows[3]["fullname"].ToString();
                        pp.UnitRate3 = dt.Rows[3]["rate"].ToString();
                    }

                    if (dt.Rows.Count >= 3)
                    {
                        pp.BigUnit2 = dt.Rows[2]["fullname"].ToString();
                        pp.UnitRate2 = dt.Rows[2]["rate"].ToString();
                    }

                    if (dt.Rows.Count >= 2)
                    {
                        pp.BigUnit = dt.Rows[1]["fullname"].ToString();
                        pp.UnitRate = dt.Rows[1]["rate"].ToString();
                    }
                    if (dt.Rows.Count >= 1)
                    {
                        pp.Unit = dt.Rows[0]["fullname"].ToString();
                    }
                }
                pp.BarCode = pTable.Rows[i]["EntryCode"].ToString();
                pp.PYCode = pTable.Rows[i]["PyCode"].ToString();
                pp.ShortName = pTable.Rows[i]["name"].ToString();

                // If two ERP products share a usercode, only the first in usercode order is
                // returned.
                if (!pList.Exists(x => x.ProductNo == pp.ProductNo))
                    pList.Add(pp);
            }

            return pList;
        }

        /// <summary>
        /// Turns a comma-separated id list into quoted SQL literals. Each item is trimmed, one pair
        /// of surrounding quotes is removed and its doubled quotes are undone, then every quote is
        /// doubled again and the item is wrapped. Example: "a, 'b', c'd" becomes "'a','b','c''d'".
        /// An empty item such as the middle of "a,,b" becomes ''.
        /// </summary>
        private static string QuoteIdList(string ids)
        {
            return string.Join(",", ids.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .Select(s => "'" + s.Replace("'", "''") + "'")
                .ToArray());
        }

    }
}
