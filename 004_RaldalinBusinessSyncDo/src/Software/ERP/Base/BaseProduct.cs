/*
 * Reads products, prices, promotions, customer price tracks and stock from the ERP tables (ptype,
 * PType_Price, btype, PriceTrack, PromotePrice, GoodsStocks, Stock) and turns the rows into model
 * lists for syncing. Most Sync_ methods compare live ERP rows with the Ec* bookkeeping tables that
 * record what was sent. They return rows never sent or whose values no longer match, in small
 * TOP-limited batches, so repeated calls work through the backlog. The paged query methods do not
 * run SQL strings directly; they load builder state onto the passed IDataBase (PageSize,
 * AddSelect, ColumnNames, AddWhere, AddFilter, SortColumnNames) and only then call
 * GetResultToTable. Every mapping loop skips rows that duplicate an entry already in the list.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Raldalin.Models.Model;

using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.Base
{
    /// <summary>
    /// Overrides the base product hooks with this ERP's SQL. It keeps no fields of its own; all
    /// state lives in the IDataBase instance each method receives, and the paged methods add
    /// filters to that instance before running it.
    /// </summary>
    public class BaseProduct : Raldalin.Business.SyncDo.Software.BaseProduct
    {
        /// <summary>
        /// 获取符合的促销价信息列表
        /// </summary>
        /// <param name="si">系统配置</param>
        /// <returns></returns>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            // A null db is replaced with the soft database connection, so callers may pass null
            // here and in the other Sync_ methods that do the same.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<CXPrice> cxprice = new List<CXPrice>();
            // Selects promotions whose customer and product pair has no row yet in EcShopCXPrice,
            // meaning they have never been synced.
            var fitlerSQL = " t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid) ";
            // Selects pairs already stored in EcShopCXPrice whose stored PromotePrice differs from
            // the current one, so a price edited in the ERP is sent again.
            var fitlerSQL1 = @"
                btypeId in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=t.PromotePrice and c.btypeid=t.btypeid and c.ptypeid=t.ptypeid)
            ";
            // The CTE numbers PromotePrice rows within each product, customer, start date and end
            // date group, ordered by price. Keeping idenx=1 keeps only the lowest price per group.
            // For example, prices of 9.5 and 8 for the same product, customer and dates leave only
            // the 8 row. Only customers with deleted=0 and soncount=0 pass, and TOP 20 with
            // StartDate desc takes the newest 20 per statement.
            var sql = @"
                with t as(
                select  ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate order by  PromotePrice) as idenx from  PromotePrice
                ) select top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode from t
                , ptype p   
                , btype b   
                 where t.idenx=1 and p.typeId=t.PtypeId and b.typeId=t.BtypeId  
                 and {0} and b.deleted=0 and b.soncount=0  ORDER BY t.StartDate desc;";

            // The template is formatted once per filter and the two statements are joined with
            // ";". One round trip therefore returns two tables: Tables[0] holds new promotions and
            // Tables[1] holds changed ones, up to 40 rows in all.
            DataSet dt = db.GetDataSet(string.Format(sql, fitlerSQL) + ";" + string.Format(sql, fitlerSQL1));
            DataTable d = dt.Tables[0];
            if (d != null && d.Rows.Count > 0)
            {
                for (int r = 0; r < d.Rows.Count; r++)
                {
                    var c = new CXPrice();
                    c.PtypeID = d.Rows[r]["ptypeid"].ToString();
                    c.ProductNo = d.Rows[r]["UserCode"].ToString();
                    c.BtypeID = d.Rows[r]["btypeid"].ToString();
                    c.BUserCode = d.Rows[r]["busercode"].ToString();
                    // Dates pass through their string form into ConvertHelper.ToDateTime, while
                    // PromotePrice below stays a string.
                    c.StartDate = ConvertHelper.ToDateTime(d.Rows[r]["StartDate"].ToString());
                    c.EndDate = ConvertHelper.ToDateTime(d.Rows[r]["EndDate"].ToString());
                    c.PromotePrice = d.Rows[r]["PromotePrice"].ToString();
                    // A duplicate is judged by CXPrice's own equality through List.Contains, and
                    // an entry that matches one already added is skipped.
                    if (!cxprice.Contains(c))
                    {
                        cxprice.Add(c);
                    }
                }
            }

            // Changed promotions are appended after the new ones, using the same column mapping as
            // the first table.
            DataTable d1 = dt.Tables[1];
            if (d1 != null && d1.Rows.Count > 0)
            {
                for (int r = 0; r < d1.Rows.Count; r++)
                {
                    var c = new CXPrice();
                    c.PtypeID = d1.Rows[r]["ptypeid"].ToString();
                    c.ProductNo = d1.Rows[r]["UserCode"].ToString();
                    c.BtypeID = d1.Rows[r]["btypeid"].ToString();
                    c.BUserCode = d1.Rows[r]["busercode"].ToString();
                    c.StartDate = ConvertHelper.ToDateTime(d1.Rows[r]["StartDate"].ToString());
                    c.EndDate = ConvertHelper.ToDateTime(d1.Rows[r]["EndDate"].ToString());
                    c.PromotePrice = d1.Rows[r]["PromotePrice"].ToString();
                    if (!cxprice.Contains(c))
                    {
                        cxprice.Add(c);
                    }
                }
            }
            // Returns an empty list rather than null when neither query yields rows.
            return cxprice;
        }

        /// <summary>
        /// 获取客户调价信息列表
        /// </summary>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // Falls back to the soft database when db is null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> cxtrack = new List<PriceTrack>();
            // The first half finds PriceTrack rows for customers present in EcShopCustomer
            // (matched on CardID) and products already uploaded. Its LEFT JOIN to EcShopPriceTrack
            // on customer, product and stypeid keeps only rows with no stored copy. The second
            // half finds stored copies whose SalePrice differs from the live one, and takes the
            // product and customer codes from that stored copy. Each half is capped at TOP 50, so
            // up to 100 rows come back. A NULL cost or sale price is read as 0.
            var sql = @"SELECT DISTINCT
	TOP 50 pp.stypeid,
	pp.ptypeid,
	p.usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	PriceTrack pp
	JOIN ptype p on pp.ptypeid = p.typeid
	join btype b on pp.btypeid = b.typeid
  join EcShopCustomer ec on pp.BtypeID=ec.CardID
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.PtypeID
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid	AND ept.stypeid = pp.stypeid
WHERE
ept.btypeid is NULL
AND b.deleted = 0
AND b.soncount = 0
union ALL
SELECT DISTINCT
	TOP 50 pp.stypeid,
	pp.ptypeid,
	c.pusercode as usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode
FROM
	PriceTrack pp
  JOIN EcShopPriceTrack c on c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.PtypeID = pp.ptypeId	AND c.Stypeid = pp.Stypeid
";

            // Starting from an empty DataSet lets the failure path below still reach the table
            // check and return an empty list.
            DataSet dt = new DataSet();
            DataTable d = new DataTable();
            // A query failure is logged under the caption GetAllPriceTrack instead of being
            // thrown, so the caller sees no rows.
            try
            {
                dt = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            // The Tables.Count check turns both a null result and an empty DataSet into d = null,
            // which skips the loop.
            d = dt != null && dt.Tables.Count > 0 ? dt.Tables[0] : null;
            if (d != null && d.Rows.Count > 0)
            {
                for (int r = 0; r < d.Rows.Count; r++)
                {
                    var c = new PriceTrack();
                    c.PtypeID = d.Rows[r]["ptypeid"].ToString();
                    c.BUserCode = d.Rows[r]["busercode"].ToString();
                    c.BtypeID = d.Rows[r]["btypeid"].ToString();
                    c.Stypeid = d.Rows[r]["stypeid"].ToString();
                    c.ProductNo = d.Rows[r]["usercode"].ToString();
                    c.SalePrice = d.Rows[r]["SalePrice"].ToString();
                    // Every track gets the same fixed unit values: id "0", rate "1" and the unit
                    // name literal, because the query reads no unit columns.
                    c.UnitID = "0";
                    c.UnitRate = "1";
                    c.UnitName = "个";

                    // Relies on PriceTrack equality through Contains to drop a row equal to one
                    // already added.
                    if (!cxtrack.Contains(c))
                    {
                        cxtrack.Add(c);
                    }
                }
            }
            return cxtrack;
        }

        //返回删除的客户调价信息列表
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // Falls back to the soft database when db is null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> cxtrack = new List<PriceTrack>();
            // Works in the reverse direction from Sync_PriceTrack. It lists stored
            // EcShopPriceTrack rows that no longer have a PriceTrack row with the same customer,
            // product and stypeid, which marks them as removed in the ERP. ptype and btype are
            // LEFT joined, so a vanished product or customer gives NULL codes, and ToString turns
            // those into empty strings. Prices come from the stored copy, and the batch is capped
            // at 20.
            var sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT TOP 1 1 FROM PriceTrack a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID AND a.stypeid=pp.stypeid)
                ";
            // Checks for a null table before the loop, so an empty or missing result gives an
            // empty list.
            DataTable d = db.GetDataTable(sql);
            if (d != null && d.Rows.Count > 0)
            {
                for (int r = 0; r < d.Rows.Count; r++)
                {
                    var c = new PriceTrack();
                    c.PtypeID = d.Rows[r]["ptypeid"].ToString();
                    c.BUserCode = d.Rows[r]["busercode"].ToString();
                    c.BtypeID = d.Rows[r]["btypeid"].ToString();
                    c.ProductNo = d.Rows[r]["usercode"].ToString();
                    c.SalePrice = d.Rows[r]["saleprice"].ToString();
                    c.Stypeid = d.Rows[r]["Stypeid"].ToString();
                    c.UnitID = "0";
                    c.UnitRate = "1";
                    c.UnitName = "个";
                    if (!cxtrack.Contains(c))
                    {
                        cxtrack.Add(c);
                    }
                }
            }
            return cxtrack;
        }

        /// <summary>
        /// 商品同步
        /// </summary>
        /// <param name="si">系统配置</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // The outer try catches anything the inner handlers let through, logs it, and returns
            // null.
            try
            {
                if (db == null) db = DatabaseContext.GetSoftDB();
                var classfitler = "";
                // Only whether productclassids is empty matters here; the ids themselves are not
                // read. The filter instead limits products to those whose parent class appears in
                // EcShopProductClass.
                if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                {
                    classfitler = " and a.parid in(select ProductClassid from EcShopProductClass)";
                }
                // New products are those in neither the uploaded table nor the SyncDelete table,
                // so products marked for deletion are not offered again as new.
                var fitlerSQL = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";

                // Changed products are uploaded products where the stored code, market price,
                // cost, retail price or any of the ten pre-sale prices differs from the live ptype
                // and PType_Price values.
                var fitlerSQL1 = @"
                    a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
                ";
                // {0} takes one of the two filters and {1} takes the optional class filter. Only
                // live leaf products (deleted=0, soncount=0) other than typeid '00000' are read.
                // Each statement returns at most 20 rows ordered by usercode, and NULL prices
                // become 0.
                var sql = @"
                select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
                isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,
                isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,
                isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
                from ptype a,PType_Price d 
                where d.ptypeid=a.typeid and
                a.deleted=0 and a.soncount=0 and a.typeid!='00000' and {0} {1}
                order by a.usercode ;";
                DataSet dt = new DataSet();
                DataTable d = new DataTable();
                try
                {
                    // Both statements go in one batch, so Tables[0] holds new products and
                    // Tables[1] holds changed ones.
                    dt = db.GetDataSet(string.Format(sql, fitlerSQL, classfitler) + ";" + string.Format(sql, fitlerSQL1, classfitler));
                }
                catch (Exception ex)
                {
                    // A failed query is logged with a timeout caption.
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "GetSyncSoftProductsTimeOut";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
                List<ProductInfo> listpi = new List<ProductInfo>();
                d = dt.Tables[0];
                if (d != null && d.Rows.Count > 0)
                {
                    for (int r = 0; r < d.Rows.Count; r++)
                    {
                        // Each row has its own try, so a row that fails to convert is logged with
                        // its index appended to the caption and skipped while later rows continue.
                        try
                        {
                            var rpi = new ProductInfo();
                            rpi.ProductID = d.Rows[r]["typeid"].ToString();
                            rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                            rpi.ProductName = d.Rows[r]["fullname"].ToString();
                            rpi.Area = d.Rows[r]["area"].ToString();
                            rpi.PComment = d.Rows[r]["comment"].ToString();
                            // Prices are converted from their string form through
                            // ConvertHelper.ToDecimal. UnitRate further down stays a string.
                            rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                            rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                            rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                            rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                            rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                            rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                            rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                            rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                            rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                            rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                            rpi.CostPrice = ConvertHelper.ToDecimal(d.Rows[r]["CostPrice"].ToString());
                            rpi.MktPrice = ConvertHelper.ToDecimal(d.Rows[r]["Mktprice"].ToString());
                            rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                            rpi.Standard = d.Rows[r]["Standard"].ToString();
                            rpi.Type = d.Rows[r]["type"].ToString();
                            rpi.Unit = d.Rows[r]["unit1"].ToString();
                            rpi.BigUnit = d.Rows[r]["unit2"].ToString();
                            rpi.UnitRate = d.Rows[r]["UnitRate1"].ToString();
                            rpi.BarCode = d.Rows[r]["EntryCode"].ToString();
                            rpi.PYCode = d.Rows[r]["PyCode"].ToString();
                            rpi.ShortName = d.Rows[r]["name"].ToString();
                            // Duplicates are judged by ProductNo. Because new products are read
                            // first, a product present in both tables keeps its entry from
                            // Tables[0].
                            if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }

                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + r;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                }

                // Changed products are appended with the same mapping as new ones; only the order
                // of the three price assignments differs.
                d = dt.Tables[1];
                if (d != null && d.Rows.Count > 0)
                {
                    for (int r = 0; r < d.Rows.Count; r++)
                    {
                        try
                        {
                            var rpi = new ProductInfo();
                            rpi.ProductID = d.Rows[r]["typeid"].ToString();
                            rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                            rpi.ProductName = d.Rows[r]["fullname"].ToString();
                            rpi.Area = d.Rows[r]["area"].ToString();
                            rpi.PComment = d.Rows[r]["comment"].ToString();
                            rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                            rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                            rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                            rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                            rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                            rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                            rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                            rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                            rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                            rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                            rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                            rpi.CostPrice = ConvertHelper.ToDecimal(d.Rows[r]["CostPrice"].ToString());
                            rpi.MktPrice = ConvertHelper.ToDecimal(d.Rows[r]["Mktprice"].ToString());
                            rpi.Standard = d.Rows[r]["Standard"].ToString();
                            rpi.Type = d.Rows[r]["type"].ToString();
                            rpi.Unit = d.Rows[r]["unit1"].ToString();
                            rpi.BigUnit = d.Rows[r]["unit2"].ToString();
                            rpi.UnitRate = d.Rows[r]["UnitRate1"].ToString();
                            rpi.BarCode = d.Rows[r]["EntryCode"].ToString();
                            rpi.PYCode = d.Rows[r]["PyCode"].ToString();
                            rpi.ShortName = d.Rows[r]["name"].ToString();
                            if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + r;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                }
                // An empty result returns null, not an empty list, so callers of this method must
                // check for null.
                if (listpi.Count == 0) return null;
                return listpi;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProducts";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// 删除的商品信息不同步（删除后在云库中预设页面显示已同步数量要对应页面显示的总数减1）
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Falls back to the soft database when db is null.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // Selects up to 20 live leaf products that are listed in
            // EcShopSyncUpLoadProducts_SyncDelete. This query reads no cost or market price
            // columns, so CostPrice and MktPrice keep their default values on the returned
            // objects.
            var sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,
            isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,
            isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            // The loop reads d.Rows without a null check, so it depends on GetDataTable returning
            // a table.
            DataTable d = db.GetDataTable(sql);
            List<ProductInfo> listpi = new List<ProductInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                // A row that fails to convert is logged with its index and skipped.
                try
                {
                    var rpi = new ProductInfo();
                    rpi.ProductID = d.Rows[r]["typeid"].ToString();
                    rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                    rpi.ProductName = d.Rows[r]["fullname"].ToString();
                    rpi.Area = d.Rows[r]["area"].ToString();
                    rpi.PComment = d.Rows[r]["comment"].ToString();
                    rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                    rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                    rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                    rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                    rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                    rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                    rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                    rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                    rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                    rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                    rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                    rpi.Standard = d.Rows[r]["Standard"].ToString();
                    rpi.Type = d.Rows[r]["type"].ToString();
                    rpi.Unit = d.Rows[r]["unit1"].ToString();
                    rpi.BigUnit = d.Rows[r]["unit2"].ToString();
                    rpi.UnitRate = d.Rows[r]["UnitRate1"].ToString();
                    rpi.BarCode = d.Rows[r]["EntryCode"].ToString();
                    rpi.PYCode = d.Rows[r]["PyCode"].ToString();
                    rpi.ShortName = d.Rows[r]["name"].ToString();
                    if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }

                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "GetSyncSoftProducts" + r;
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
            // Returns an empty list rather than null when no rows match.
            return listpi;
        }

        /// <summary>
        /// 商品变价通知
        /// </summary>
        /// <param name="si">系统配置</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // Any failure not caught below is logged under GetSyncSoftProductsPrice and returns
            // null.
            try
            {
                if (db == null) db = DatabaseContext.GetSoftDB();
                var classfitler = "";
                // As in Sync_Products, a non-empty productclassids only switches on the
                // EcShopProductClass parent filter.
                if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                {
                    classfitler = " and a.parid in(select ProductClassid from EcShopProductClass)";
                }
                // New price rows are products with no entry yet in EcShopSyncUpLoadProductsPrice.
                var fitlerSQL = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
                // Changed price rows compare cost, retail and the ten pre-sale prices. Unlike
                // Sync_Products, this check ignores the product code and market price.
                var fitlerSQL1 = @"
                    a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 
                    or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                    or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
                ";
                // The extra IN clause on EcShopSyncUpLoadProducts limits price notices to products
                // that have already been uploaded. Each statement is still capped at 20 rows
                // ordered by usercode.
                var sql = @"
select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1}
 order by a.usercode ;";
                DataSet dt = new DataSet();
                DataTable d = new DataTable();
                try
                {
                    // Runs the new and changed statements in one batch, returning two tables.
                    dt = db.GetDataSet(string.Format(sql, fitlerSQL, classfitler) + ";" + string.Format(sql, fitlerSQL1, classfitler));
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "GetSyncSoftProductsPriceTimeOut";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
                List<ProductInfo> listpi = new List<ProductInfo>();
                d = dt.Tables[0];
                if (d != null && d.Rows.Count > 0)
                {
                    for (int r = 0; r < d.Rows.Count; r++)
                    {
                        try
                        {
                            // Only id, code, name and prices are filled, because the query selects
                            // no unit, barcode or descriptive columns.
                            var rpi = new ProductInfo();
                            rpi.ProductID = d.Rows[r]["typeid"].ToString();
                            rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                            rpi.ProductName = d.Rows[r]["fullname"].ToString();
                            rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                            rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                            rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                            rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                            rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                            rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                            rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                            rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                            rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                            rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                            rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                            rpi.CostPrice = ConvertHelper.ToDecimal(d.Rows[r]["CostPrice"].ToString());
                            // Duplicates are judged by ProductNo, so a product in both tables
                            // keeps its entry from Tables[0].
                            if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }

                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProductsPrice" + r;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                }

                d = dt.Tables[1];
                if (d != null && d.Rows.Count > 0)
                {
                    for (int r = 0; r < d.Rows.Count; r++)
                    {
                        try
                        {
                            var rpi = new ProductInfo();
                            rpi.ProductID = d.Rows[r]["typeid"].ToString();
                            rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                            rpi.ProductName = d.Rows[r]["fullname"].ToString();
                            rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                            rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                            rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                            rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                            rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                            rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                            rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                            rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                            rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                            rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                            rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                            rpi.CostPrice = ConvertHelper.ToDecimal(d.Rows[r]["CostPrice"].ToString());
                            if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }

                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProductsPrice" + r;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                }
                // Returns null when both tables are empty, the same as Sync_Products.
                if (listpi.Count > 0) return listpi;
                return null;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProductsPrice";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }

        }

        /// <summary>
        /// 手动同步
        /// </summary>
        /// <param name="si">系统配置</param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            try
            {
                // Falls back to the soft database when db is null.
                if (db == null) db = DatabaseContext.GetSoftDB();
                var classfitler = "";
                // An empty ptypeids or the value "-1" adds no id filter, so every live leaf
                // product is returned.
                if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
                {
                    // Each comma-separated id is trimmed of spaces and single quotes and bound as
                    // its own parameter (@ptypeid0, @ptypeid1, ...). For example, "'A1', 'B2'"
                    // becomes A1 and B2, and the ids are never spliced into the SQL text.
                    var ids = ptypeids.Split(',');
                    var paramNames = new List<string>();
                    for (int i = 0; i < ids.Length; i++)
                    {
                        var paramName = "ptypeid" + i;
                        db.AddInParam(paramName, ids[i].Trim().Trim('\'').Trim());
                        paramNames.Add("@" + paramName);
                    }
                    // Builds an IN list from the parameter names, for example "and a.typeid in
                    // (@ptypeid0,@ptypeid1)".
                    classfitler = "and  a.typeid in (" + string.Join(",", paramNames.ToArray()) + ")";
                }
                // This query has no TOP, so a manual sync returns every matching product in one
                // list.
                var sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0 and a.typeid!='00000' 
  " + classfitler + " order by a.usercode ";

                DataTable d = new DataTable();
                try
                {
                    d = db.GetDataTable(sql);
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "GetSyncSoftProductsTimeOut";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
                // Returns null when no row matches and a list otherwise. Per-row conversion
                // failures are logged and skipped inside the loop.
                if (d != null && d.Rows.Count > 0)
                {
                    List<ProductInfo> listpi = new List<ProductInfo>();

                    for (int r = 0; r < d.Rows.Count; r++)
                    {
                        try
                        {
                            var rpi = new ProductInfo();
                            rpi.ProductID = d.Rows[r]["typeid"].ToString();
                            rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                            rpi.ProductName = d.Rows[r]["fullname"].ToString();
                            rpi.Area = d.Rows[r]["area"].ToString();
                            rpi.PComment = d.Rows[r]["comment"].ToString();
                            rpi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice1"].ToString());
                            rpi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice2"].ToString());
                            rpi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice3"].ToString());
                            rpi.PrePrice4 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice4"].ToString());
                            rpi.PrePrice5 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice5"].ToString());
                            rpi.PrePrice6 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice6"].ToString());
                            rpi.PrePrice7 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice7"].ToString());
                            rpi.PrePrice8 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice8"].ToString());
                            rpi.PrePrice9 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice9"].ToString());
                            rpi.PrePrice10 = ConvertHelper.ToDecimal(d.Rows[r]["PreSalePrice10"].ToString());
                            rpi.Price = ConvertHelper.ToDecimal(d.Rows[r]["RetailPrice"].ToString());
                            rpi.CostPrice = ConvertHelper.ToDecimal(d.Rows[r]["CostPrice"].ToString());
                            rpi.MktPrice = ConvertHelper.ToDecimal(d.Rows[r]["Mktprice"].ToString());
                            rpi.Standard = d.Rows[r]["Standard"].ToString();
                            rpi.Type = d.Rows[r]["type"].ToString();
                            rpi.Unit = d.Rows[r]["unit1"].ToString();
                            rpi.BigUnit = d.Rows[r]["unit2"].ToString();
                            rpi.UnitRate = d.Rows[r]["UnitRate1"].ToString();
                            rpi.BarCode = d.Rows[r]["EntryCode"].ToString();
                            rpi.PYCode = d.Rows[r]["PyCode"].ToString();
                            rpi.ShortName = d.Rows[r]["name"].ToString();
                            if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }

                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + r;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                    return listpi;
                }
                return null;
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProducts";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
                return null;
            }
        }

        /// <summary>
        /// 返回已经删除或者停用的商品信息
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            // Falls back to the soft database when db is null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<ProductInfo> listpi = new List<ProductInfo>();
            try
            {
                // Finds up to 50 uploaded products whose ptype row is missing or marked deleted=1.
                // Only PtypeID and ProductNo are read, so the other ProductInfo fields stay at
                // their defaults.
                var sql = @"
                SELECT TOP 50
                        a.PtypeID,a.ProductNo
                FROM    EcShopSyncUpLoadProducts a
                        LEFT JOIN ptype b ON a.PtypeID = b.typeId
                WHERE   b.typeid IS NULL
                        OR b.deleted = 1";
                DataTable d = db.GetDataTable(sql);
                for (int r = 0; r < d.Rows.Count; r++)
                {
                    var rpi = new ProductInfo();
                    rpi.ProductID = d.Rows[r]["PtypeID"].ToString();
                    rpi.ProductNo = d.Rows[r]["ProductNo"].ToString();
                    if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo)) { listpi.Add(rpi); }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            return listpi;
        }

        /// <summary>
        /// 获取库存信息列表
        /// </summary>
        /// <param name="si">系统配置</param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // Falls back to the soft database when db is null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            var classfitler = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                // The class filter goes into {0}, which sits only in the first part's WHERE
                // clause, so the two zero-quantity parts are not limited by class.
                classfitler = " and p.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Three parts, each capped at TOP 20. The first part gives the summed stock per
            // product and warehouse wherever that sum differs from
            // EcShopSyncProductStockCounts.Qty or no stored row exists. For example, stock rows of
            // 3 and 2 against a stored 4 give Qty 5. The second part sends 0 for stored non-zero
            // counts where stock rows exist but sum to zero. The third part sends 0 for stored
            // non-zero counts whose stock row has vanished. Only uploaded products are covered in
            // the first part.
            var sql = @"
SELECT  TOP 20  p.TypeID as Typeid, P.UserCode, P.FullName, GD.KtypeId, SK.UserCode AS KUserCode,
        SK.FullName AS KFullName,sum(GD.Qty) as Qty
FROM    GoodsStocks GD
        JOIN dbo.Stock SK ON SK.TypeID = gd.KtypeId
        JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
        JOIN dbo.EcShopSyncUpLoadProducts EP ON GD.PtypeId = EP.PtypeID
        LEFT JOIN EcShopSyncProductStockCounts EC ON GD.KtypeId = EC.KtypeID
                                                     AND GD.PtypeId = ec.PtypeID
                                                     AND (
                                                     select SUM(qty) from GoodsStocks TGD
                                                     where TGD.PtypeId=GD.PtypeId and TGD.KtypeId=GD.KtypeId                                                     
                                                     ) = ec.Qty
WHERE   P.deleted = 0
        {0}
        AND p.soncount = 0
        AND ec.PtypeID IS NULL
Group By P.typeId,P.UserCode,P.FullName,GD.KtypeID,SK.UserCode,SK.FullName
UNION ALL
SELECT TOP 20 EC.PtypeID AS Typeid,ec.ProductNo AS UserCode,EC.ProductName AS FullName,
EC.KtypeID,EC.KUserCode,EC.KFullName,0 AS Qty FROM  EcShopSyncProductStockCounts  EC
LEFT JOIN dbo.GoodsStocks GD ON EC.PtypeID = GD.PtypeId AND EC.KtypeID = GD.KtypeId and GD.Qty=0
WHERE GD.PtypeId IS not NULL AND EC.Qty<>0
AND (select SUM(qty) from GoodsStocks TGD where TGD.PtypeId=EC.PtypeID and TGD.KtypeId=EC.KtypeID) = 0
UNION ALL
SELECT TOP 20 EC.PtypeID AS Typeid,ec.ProductNo AS UserCode,EC.ProductName AS FullName,
EC.KtypeID,EC.KUserCode,EC.KFullName,0 AS Qty FROM  EcShopSyncProductStockCounts  EC
LEFT JOIN dbo.GoodsStocks GD ON EC.PtypeID = GD.PtypeId AND EC.KtypeID = GD.KtypeId 
WHERE GD.PtypeId IS NULL AND EC.Qty<>0
ORDER BY TypeId";
            // Fills the class filter placeholder before running the single combined query.
            sql = string.Format(sql, classfitler);
            DataTable d = db.GetDataTable(sql);
            List<GoodsInfo> listpi = new List<GoodsInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new GoodsInfo();
                rpi.ProductID = d.Rows[r]["typeid"].ToString();
                rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                rpi.Qty = ConvertHelper.ToDecimal(d.Rows[r]["Qty"].ToString());
                rpi.KTypeID = d.Rows[r]["ktypeid"].ToString();
                rpi.KUserCode = d.Rows[r]["kusercode"].ToString();
                rpi.KFullName = d.Rows[r]["kfullname"].ToString();
                // Duplicates are judged by product code plus warehouse id. When the same pair
                // appears twice, the row that comes first after the combined ORDER BY TypeId wins.
                if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo && x.KTypeID == rpi.KTypeID))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 已经通知尚未上传的商品
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            //如果软件端没有设置只传商品分类以下的商品则在sql语句上添加判断商品分类的字段
            db.PageSize = 20;
            // Uses a page size of 20 and selects from ptype alias a.
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append(" ptype a  ");
            StringHelper sqlWhere = new StringHelper();
            string class_sql;
            // If the first ecshops row has no productclassids, every product is flagged '是'.
            // Otherwise a product is flagged '是' only when its parent class is listed in
            // EcShopProductClass, and '否' when it is not.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                class_sql = "(select '是') as isclass";
            }
            else
            {
                class_sql = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // The column list adds the parent class's fullname through a correlated subquery, plus
            // the isclass flag built above.
            sqlWhere.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + class_sql);
            // AddSelect receives the FROM clause and a.typeid as the key column, and ColumnNames
            // sets the select list. These must be set before GetResultToTable runs.
            db.AddSelect(sqlFrom.ToString(), "a.typeid");
            db.ColumnNames = sqlWhere.ToString();
            // Lists products that are neither uploaded nor marked for sync deletion, which is the
            // same "new" rule used by Sync_Products.
            db.AddFilter(@"a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.typeid!='00000'");
            // Name and code filters are LIKE matches built from the query form's text.
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // A ProductClass of "-1" selects products whose parid is '00000'. Any other value
                // is a prefix match on parid, for example "00012" matches parids starting with
                // 00012.
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    // Single quotes in the class value are doubled, so O'B becomes O''B and stays
                    // inside the string literal.
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }

            db.SortColumnNames = "a.usercode";
            // Returns the requested page and passes the total row and page counts out through
            // rowCount and pageCount.
            DataTable d = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> listpi = new List<GoodsInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new GoodsInfo();
                rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                rpi.ProductName = d.Rows[r]["fullname"].ToString();
                rpi.ProductID = d.Rows[r]["typeid"].ToString();
                rpi.ProductClassName = d.Rows[r]["productclassname"].ToString();
                rpi.IsProductClass = d.Rows[r]["isclass"].ToString();
                // This ERP has no colour or size data, so each row gets a fixed "-" for the colour
                // name and an empty size name.
                rpi.ColorName = "-";
                rpi.SizeName = "";
                // Duplicates are judged by ProductNo within the page.
                if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 商品查询返回已同步所有商品信息
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages 20 live leaf products at a time from ptype.
            db.PageSize = 20;
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append(" ptype a  ");
            StringHelper sqlWhere = new StringHelper();
            sqlWhere.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(sqlFrom.ToString(), "a.typeid");
            db.ColumnNames = sqlWhere.ToString();
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.typeid!='00000'");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // Leaves out only uploaded products marked IsSetRelational=1. Uploaded products
            // without that flag still appear.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            // The class filter follows the same "-1" or prefix rule as GetSoftNotSucProducts, with
            // quotes doubled.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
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
            DataTable d = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> listpi = new List<GoodsInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new GoodsInfo();
                rpi.ProductNo = d.Rows[r]["usercode"].ToString();
                rpi.ProductName = d.Rows[r]["fullname"].ToString();
                rpi.ProductID = d.Rows[r]["typeid"].ToString();
                // Colour and size get the same fixed placeholders as in GetSoftNotSucProducts.
                rpi.ColorName = "-";
                rpi.SizeName = "";
                if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 商品查询返回已同步商品信息
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through the uploaded copies in EcShopSyncUpLoadProducts rather than live ptype
            // rows, keyed on ptypeid and sorted by ProductNo.
            db.PageSize = 20;
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append(" EcShopSyncUpLoadProducts a");
            StringHelper sqlWhere = new StringHelper();
            sqlWhere.Append("a.*");
            db.AddSelect(sqlFrom.ToString(), "a.ptypeid");
            db.ColumnNames = sqlWhere.ToString();
            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // The stored table has no class column, so the class filter checks ptypeid against
                // ptype rows whose parid is '00000' or starts with the given prefix.
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }

            db.SortColumnNames = "a.ProductNo";
            DataTable d = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> listpi = new List<ProductInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new ProductInfo();
                rpi.ProductNo = d.Rows[r]["ProductNo"].ToString();
                rpi.ProductName = d.Rows[r]["Productname"].ToString();
                rpi.ProductID = d.Rows[r]["ptypeid"].ToString();
                // A DBNull price becomes 0. Otherwise decimal.Parse reads the string with the
                // current culture and throws FormatException on text it cannot parse.
                rpi.Price = d.Rows[r]["Price"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["Price"].ToString());
                rpi.PrePrice1 = d.Rows[r]["PrePrice1"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice1"].ToString());
                rpi.PrePrice2 = d.Rows[r]["PrePrice2"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice2"].ToString());
                rpi.PrePrice3 = d.Rows[r]["PrePrice3"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice3"].ToString());
                rpi.PrePrice4 = d.Rows[r]["PrePrice4"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice4"].ToString());
                rpi.PrePrice5 = d.Rows[r]["PrePrice5"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice5"].ToString());
                rpi.PrePrice6 = d.Rows[r]["PrePrice6"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice6"].ToString());
                rpi.PrePrice7 = d.Rows[r]["PrePrice7"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice7"].ToString());
                rpi.PrePrice8 = d.Rows[r]["PrePrice8"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice8"].ToString());
                rpi.PrePrice9 = d.Rows[r]["PrePrice9"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice9"].ToString());
                rpi.PrePrice10 = d.Rows[r]["PrePrice10"] is DBNull ? 0 : decimal.Parse(d.Rows[r]["PrePrice10"].ToString());
                if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 获取商品大类
        /// </summary>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            // Lists ptype rows whose parid is '00000' that have children (soncount<>0) and are not
            // deleted.
            List<ProductClassInfo> listpi = new List<ProductClassInfo>();
            DataTable d = db.GetDataTable("select typeid,fullname,parid from ptype where parid='00000' and soncount<>0  and deleted=0");
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new ProductClassInfo();
                rpi.ClassID = d.Rows[r]["typeid"].ToString();
                rpi.ClassName = d.Rows[r]["fullname"].ToString();
                rpi.Parid = d.Rows[r]["parid"].ToString();
                // Duplicates are judged by ClassID.
                if (!listpi.Exists(x => x.ClassID == rpi.ClassID))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 获取商品所有分类
        /// </summary>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            // Lists every ptype row with children that is not deleted, at all depths, with no
            // paging.
            List<ProductClassInfo> listpi = new List<ProductClassInfo>();
            DataTable d = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new ProductClassInfo();
                rpi.ClassID = d.Rows[r]["typeid"].ToString();
                rpi.ClassName = d.Rows[r]["fullname"].ToString();
                rpi.Parid = d.Rows[r]["parid"].ToString();
                if (!listpi.Exists(x => x.ClassID == rpi.ClassID))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        /// <summary>
        /// 根据分类ID获取下级商品分类列表
        /// </summary>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            // Returns only the direct child classes of the given parid, bound as a parameter, not
            // deeper descendants.
            List<ProductClassInfo> listpi = new List<ProductClassInfo>();
            db.AddInParam("parid", productid);
            DataTable d = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new ProductClassInfo();
                rpi.ClassID = d.Rows[r]["typeid"].ToString();
                rpi.ClassName = d.Rows[r]["fullname"].ToString();
                rpi.Parid = d.Rows[r]["parid"].ToString();
                if (!listpi.Exists(x => x.ClassID == rpi.ClassID))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }

        //获取商品的详细信息
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            // The usercode is bound as @usercode and the product row is joined to its PType_Price
            // row; only products with deleted=0 match.
            db.AddInParam("usercode", pusercode);
            DataTable d = db.GetDataTable("select a.*,b.PreSalePrice1,b.PreSalePrice2,b.PreSalePrice3,b.RetailPrice from ptype a,PType_Price b where a.usercode=@usercode and a.typeid=b.ptypeid and a.deleted=0 ");
            // Returns null when no live product has that code.
            if (d == null || d.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // Only the first matching row is used, and only pre-sale prices 1 to 3 and the
                // retail price are read.
                pi.Area = d.Rows[0]["area"].ToString();
                pi.PComment = d.Rows[0]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(d.Rows[0]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(d.Rows[0]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(d.Rows[0]["PreSalePrice3"].ToString());
                pi.Price = ConvertHelper.ToDecimal(d.Rows[0]["RetailPrice"].ToString());
                pi.ProductID = d.Rows[0]["typeid"].ToString();
                pi.ProductName = d.Rows[0]["fullname"].ToString();
                // ProductNo is set from the argument, not from the row.
                pi.ProductNo = pusercode;
                pi.Standard = d.Rows[0]["standard"].ToString();
                pi.Type = d.Rows[0]["type"].ToString();
                pi.Unit = d.Rows[0]["unit1"].ToString();
                return pi;
            }
        }

        /// <summary>
        /// 商品库存查询返回所有商品库存信息
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages 20 stored stock rows at a time from EcShopSyncProductStockCounts.
            db.PageSize = 20;
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append(" EcShopSyncProductStockCounts a  ");
            // The LEFT JOIN to ptype supplies the product name. A stored row whose product is gone
            // still appears, with an empty name.
            sqlFrom.Append(" left join ptype b on a.ptypeid= b.typeid");

            StringHelper sqlWhere = new StringHelper();
            sqlWhere.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(sqlFrom.ToString(), "a.PtypeID");
            db.ColumnNames = sqlWhere.ToString();
            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            // The warehouse name and code filters use the ProductStock and StockCode fields of the
            // query.
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // Class filtering checks ptypeid against ptype parids, as in GetSoftProductBySync.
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
            DataTable d = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> listpi = new List<GoodsInfo>();
            for (int r = 0; r < d.Rows.Count; r++)
            {
                var rpi = new GoodsInfo();
                rpi.ProductID = d.Rows[r]["ptypeid"].ToString();
                rpi.ProductNo = d.Rows[r]["ProductNo"].ToString();
                rpi.Qty = ConvertHelper.ToDecimal(d.Rows[r]["Qty"].ToString());
                rpi.ProductName = d.Rows[r]["ProductName"].ToString();
                rpi.KTypeID = d.Rows[r]["ktypeid"].ToString();
                rpi.KUserCode = d.Rows[r]["kusercode"].ToString();
                rpi.KFullName = d.Rows[r]["kfullname"].ToString();
                // Duplicates are judged by product code plus warehouse id, the same pair used in
                // Sync_Counts.
                if (!listpi.Exists(x => x.ProductNo == rpi.ProductNo && x.KTypeID == rpi.KTypeID))
                {
                    listpi.Add(rpi);
                }
            }
            return listpi;
        }


        /// <summary>
        /// 获取尚未同步货品消息列表
        /// </summary>
        /// <returns></returns>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps promotion rows whose customer has no EcShopCXPrice entry for the same product;
            // the paging and mapping are left to the shared helper.
            var filterSQL = @"t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已经同步货品消息列表
        /// </summary>
        /// <returns></returns>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The mirror of the unsynchronized filter: it keeps rows that do have a stored
            // EcShopCXPrice entry.
            var filterSQL = @"t.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps track rows that have an EcShopPriceTrack entry for the same customer and
            // product; stypeid is not compared here.
            var filterSQL = @"pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The negation of the synchronized filter above, passed to the same helper.
            var filterSQL = @"pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// Builds a paged join of PriceTrack, ptype and btype through AddFilter join conditions.
        /// The caller's filterSQL is added last, and the no parameter is applied as a LIKE match on
        /// the product code.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append("PriceTrack pp ,ptype p,btype b");
            StringHelper sqlWhere = new StringHelper();
            sqlWhere.Append("pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            // Only customer ids beginning with '00001' are listed, and only customers with
            // deleted=0 and soncount=0.
            db.AddFilter("pp.btypeid like '00001%'");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            // stypeid is passed as the key column for paging.
            db.AddSelect(sqlFrom.ToString(), "stypeid");
            db.ColumnNames = sqlWhere.ToString();


            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> trackPriceList = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int r = 0; r < dt.Rows.Count; r++)
                {
                    var c = new PriceTrack();
                    c.PtypeID = dt.Rows[r]["ptypeid"].ToString();
                    c.BUserCode = dt.Rows[r]["busercode"].ToString();
                    c.BtypeID = dt.Rows[r]["btypeid"].ToString();
                    c.Stypeid = dt.Rows[r]["stypeid"].ToString();
                    c.ProductNo = dt.Rows[r]["usercode"].ToString();
                    c.SalePrice = dt.Rows[r]["SalePrice"].ToString();
                    // Each row gets the same fixed unit values used by Sync_PriceTrack.
                    c.UnitID = "0";
                    c.UnitRate = "1";
                    c.UnitName = "个";

                    // Relies on PriceTrack equality through Contains to skip repeats within the
                    // page.
                    if (!trackPriceList.Contains(c))
                    {
                        trackPriceList.Add(c);
                    }
                }
            }

            return trackPriceList;


        }

        /// <summary>
        /// Pages through PromotePrice rows joined to ptype and btype, numbering them with
        /// row_number in a derived table alias t, and sorts by StartDate descending. The caller's
        /// filterSQL decides whether synced or unsynced rows are returned.
        /// </summary>
        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sqlFrom = new StringHelper();
            sqlFrom.Append("(select ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate \torder by  PromotePrice) as idenx from  PromotePrice) t ");
            sqlFrom.Append(",ptype p ");
            sqlFrom.Append(", btype b ");
            StringHelper sqlWhere = new StringHelper();
            sqlWhere.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode");
            db.AddFilter("p.typeId=t.PtypeId");
            db.AddFilter("b.typeId=t.BtypeId");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(sqlFrom.ToString(), "t.ptypeid");
            db.SortColumnNames = "t.StartDate desc";
            db.ColumnNames = sqlWhere.ToString();
            // The product code text is a LIKE filter, and filterSQL is added after it.
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<CXPrice> cxPriceList = new List<CXPrice>();
            for (int r = 0; r < dt.Rows.Count; r++)
            {
                var c = new CXPrice();
                c.PtypeID = dt.Rows[r]["ptypeid"].ToString();
                c.ProductNo = dt.Rows[r]["UserCode"].ToString();
                c.BtypeID = dt.Rows[r]["btypeid"].ToString();
                c.BUserCode = dt.Rows[r]["busercode"].ToString();
                c.StartDate = ConvertHelper.ToDateTime(dt.Rows[r]["StartDate"].ToString());
                c.EndDate = ConvertHelper.ToDateTime(dt.Rows[r]["EndDate"].ToString());
                c.PromotePrice = dt.Rows[r]["PromotePrice"].ToString();
                // Duplicates are judged by CXPrice equality through Contains.
                if (!cxPriceList.Contains(c))
                {
                    cxPriceList.Add(c);
                }
            }

            return cxPriceList;


        }
    }
}
