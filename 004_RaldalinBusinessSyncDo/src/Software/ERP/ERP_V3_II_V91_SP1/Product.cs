/*
 * Reads an ERP database through IDataBase and turns its rows into PriceTrack and ProductInfo lists
 * for the sync layer. It covers new or changed customer prices, customer prices to delete, new or
 * changed products, products to delete, price-only changes, and a hand-picked product list. Each
 * method uses DatabaseContext.GetSoftDB when no database is passed, runs raw SQL, and maps result
 * columns by name. Changes are found by comparing live ERP tables (ptype, PType_Price, PriceTrack)
 * with Ec* mirror tables of what was uploaded. Most queries cap each call with TOP, so rows keep
 * qualifying on later calls until the mirror tables match. The product methods share one unit
 * lookup: a query per product, ordered by rate.
 */
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V91_SP1
{
    /// <summary>
    /// ERP-specific overrides of BaseProduct; the class holds no fields, so every method depends
    /// only on the database and shop settings passed in.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// Returns up to 100 customer price rows to upload. The first SELECT finds PriceTrack rows
        /// with no EcShopPriceTrack counterpart, and the second finds rows whose recorded sale
        /// price differs. Each part is capped at 50 and they are joined with UNION ALL.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the default ERP connection, and every other method in this
            // class does the same.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> pl = new List<PriceTrack>();

            DataTable dt = new DataTable();
            DataSet dst = new DataSet();
            // In the first branch, the LEFT JOIN plus "ept.btypeid is NULL" keeps only rows never
            // mirrored. pu.Rate=1 keeps only the unit whose rate is 1, and only customers in
            // EcShopCustomer and products in EcShopSyncUpLoadProducts qualify. The second branch
            // takes usercode and busercode from EcShopPriceTrack itself, so it needs no ptype or
            // btype join.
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
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid	AND ept.stypeid = pp.stypeid	AND ept.unitid = pp.uid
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
  join EcShopPriceTrack c on  c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.PtypeID = pp.ptypeId	AND c.Stypeid = pp.Stypeid	AND c.unitid = pp.uid
;";
            try
            {
                // A failed query is logged and swallowed. dst then stays the empty DataSet created
                // above, Tables.Count is 0, and the method returns an empty list instead of
                // throwing.
                dst = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }

            // Guards against a null DataSet or one with no result table before rows are read.
            dt = (dst != null && dst.Tables.Count > 0) ? dst.Tables[0] : null;
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pm = new PriceTrack();
                    pm.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pm.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pm.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pm.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    pm.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pm.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pm.UnitID = dt.Rows[i]["uid"].ToString();
                    // UnitRate is fixed at "1", in line with the first branch's Rate=1 filter.
                    // UnitName is left empty because the query selects no unit name.
                    pm.UnitRate = "1";//单位系数
                    pm.UnitName = "";
                    // Each pm is a new object, so whether Contains drops repeated rows depends on
                    // how PriceTrack defines equality.
                    if (!pl.Contains(pm)) pl.Add(pm);
                }
            }

            return pl;
        }

        //删除价格
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> pl = new List<PriceTrack>();

            // The LEFT JOINs to ptype and btype keep mirror rows whose product or customer no
            // longer matches. Their usercode and busercode come back NULL and become empty strings
            // through DBNull.ToString. The NOT EXISTS also fails to match when only the unit rate
            // changed, so a rate change shows up here as a delete.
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
                    FROM Pricetrack a  
					left join PType_Units_Ext pu ON a.uid=pu.UnitsId 
					LEFT JOIN PType_Units pn on a.UID=pn.UnitsId
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pn.UnitsId = pp.UnitID
					AND pu.Rate=pp.UnitRate)
                ";

            // Unlike Sync_PriceTrack, this query has no try/catch, so a database error reaches the
            // caller.
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pm = new PriceTrack();
                    pm.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pm.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pm.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pm.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // DataRow column lookups fall back to case-insensitive matching, so
                    // "saleprice", "SalePrice", "Stypeid" and "FullName" all resolve to the
                    // aliases in the query.
                    pm.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    pm.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pm.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pm.UnitID = dt.Rows[i]["uid"].ToString();
                    pm.UnitRate = dt.Rows[i]["rate"].ToString();
                    pm.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!pl.Contains(pm)) pl.Add(pm);
                }
            }
            return pl;
        }

        /// <summary>
        /// Runs two SELECTs from one template in a single batch. Table 0 holds products in neither
        /// EcShopSyncUpLoadProducts nor EcShopSyncUpLoadProducts_SyncDelete. Table 1 holds uploaded
        /// products whose usercode, market, cost, retail or any of the ten pre-prices differ from
        /// the mirror. Both are merged into one list keyed by ProductNo.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            // Stays empty unless the shop has product classes set, and {1} then adds nothing to
            // the WHERE clause.
            string whprdclass = "";

            // productclassids only acts as a switch here. The filter takes its class ids from the
            // EcShopProductClass table, not from the string itself.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                whprdclass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            //非预开品
            string whnotUnOpenSync = @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";

            //添加修改后的处理

            string whmodifyok = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            //detail table
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";

            List<ProductInfo> pl = new List<ProductInfo>();
            // The two formatted statements differ only in {0}. Joined into one batch, they return
            // two result sets: Tables[0] for new products and Tables[1] for changed ones, each at
            // most 20, so at most 40 products. Example: a product whose RetailPrice went from 10
            // to 12 while the mirror's Price is still 10 matches whmodifyok and lands in
            // Tables[1].
            DataSet dst = db.GetDataSet(string.Format(sql, whnotUnOpenSync, whprdclass) + string.Format(sql, whmodifyok, whprdclass));

            #region  非预开品
            // New products are read first, so they win any ProductNo clash with the changed set
            // below.
            DataTable dtdetails = dst.Tables[0];
            for (int i = 0; i < dtdetails.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dtdetails.Rows[i]["typeid"].ToString();
                pm.ProductNo = dtdetails.Rows[i]["usercode"].ToString();
                pm.ProductName = dtdetails.Rows[i]["fullname"].ToString();
                pm.Area = dtdetails.Rows[i]["area"].ToString();
                pm.PComment = dtdetails.Rows[i]["comment"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dtdetails.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dtdetails.Rows[i]["RetailPrice"].ToString());
                pm.CostPrice = ConvertHelper.ToDecimal(dtdetails.Rows[i]["CostPrice"].ToString());
                pm.MktPrice = ConvertHelper.ToDecimal(dtdetails.Rows[i]["Mktprice"].ToString());
                pm.Standard = dtdetails.Rows[i]["Standard"].ToString();
                pm.Type = dtdetails.Rows[i]["type"].ToString();
                // One extra query per product fetches its units. Single quotes in typeid are
                // doubled to keep it inside the literal. ORDER BY y.rate puts the smallest rate
                // first, and that unit becomes Unit.
                DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dtdetails.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                // Defaults of "" and "0" make sure products with fewer than four units still have
                // every unit field set.
                pm.Unit = "";
                pm.BigUnit = "";
                pm.BigUnit2 = "";
                pm.BigUnit3 = "";
                pm.UnitRate = "0";
                pm.UnitRate2 = "0";
                pm.UnitRate3 = "0";

                if (dtUnit != null && dtUnit.Rows.Count > 0)
                {
                    // Rows map by index. Example: rates 1, 12 and 144 give Unit = row 0's name,
                    // BigUnit with UnitRate "12", and BigUnit2 with UnitRate2 "144", while
                    // BigUnit3 stays "" and UnitRate3 stays "0". Rows past the fourth are ignored,
                    // and the first unit's own rate is not stored.
                    if (dtUnit.Rows.Count >= 4)
                    {
                        pm.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                        pm.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 3)
                    {
                        pm.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                        pm.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 2)
                    {
                        pm.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                        pm.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 1)
                    {
                        pm.Unit = dtUnit.Rows[0]["fullname"].ToString();
                    }
                }

                // EntryCode feeds BarCode, PyCode feeds PYCode, and the short name column feeds
                // ShortName.
                pm.BarCode = dtdetails.Rows[i]["EntryCode"].ToString();
                pm.PYCode = dtdetails.Rows[i]["PyCode"].ToString();
                pm.ShortName = dtdetails.Rows[i]["name"].ToString();

                // Deduplication is by ProductNo (usercode), not by typeid, and the first row seen
                // is kept.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }
            #endregion

            #region 修改后的

            // A typeid cannot be in both tables, because one requires absence from
            // EcShopSyncUpLoadProducts and the other presence. Two typeids sharing a usercode
            // still collapse to the one added first.
            DataTable dtdetailsmodify = dst.Tables[1];
            for (int i = 0; i < dtdetailsmodify.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dtdetailsmodify.Rows[i]["typeid"].ToString();
                pm.ProductNo = dtdetailsmodify.Rows[i]["usercode"].ToString();
                pm.ProductName = dtdetailsmodify.Rows[i]["fullname"].ToString();
                pm.Area = dtdetailsmodify.Rows[i]["area"].ToString();
                pm.PComment = dtdetailsmodify.Rows[i]["comment"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["RetailPrice"].ToString());
                pm.CostPrice = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["CostPrice"].ToString());
                pm.MktPrice = ConvertHelper.ToDecimal(dtdetailsmodify.Rows[i]["Mktprice"].ToString());
                pm.Standard = dtdetailsmodify.Rows[i]["Standard"].ToString();
                pm.Type = dtdetailsmodify.Rows[i]["type"].ToString();
                // The unit lookup and index mapping are the same as for new products above.
                DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dtdetailsmodify.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pm.Unit = "";
                pm.BigUnit = "";
                pm.BigUnit2 = "";
                pm.BigUnit3 = "";
                pm.UnitRate = "0";
                pm.UnitRate2 = "0";
                pm.UnitRate3 = "0";
                if (dtUnit != null && dtUnit.Rows.Count > 0)
                {
                    if (dtUnit.Rows.Count >= 4)
                    {
                        pm.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                        pm.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 3)
                    {
                        pm.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                        pm.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 2)
                    {
                        pm.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                        pm.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 1)
                    {
                        pm.Unit = dtUnit.Rows[0]["fullname"].ToString();
                    }
                }

                pm.BarCode = dtdetailsmodify.Rows[i]["EntryCode"].ToString();
                pm.PYCode = dtdetailsmodify.Rows[i]["PyCode"].ToString();
                pm.ShortName = dtdetailsmodify.Rows[i]["name"].ToString();

                // Same ProductNo rule, so a changed product is dropped if a new product with the
                // same usercode was already added.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }
            #endregion
            return pl;
        }


        /// <summary>
        /// Returns up to 20 products listed in EcShopSyncUpLoadProducts_SyncDelete that are still
        /// present in ptype with deleted=0 and soncount=0. The query selects no PreBuyPrice1 or
        /// TopSalePrice, so CostPrice and MktPrice keep their ProductInfo defaults.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
            isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000'and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";


            // Only one result set is needed here, so GetDataTable is used instead of GetDataSet.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> pl = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dt.Rows[i]["typeid"].ToString();
                pm.ProductNo = dt.Rows[i]["usercode"].ToString();
                pm.ProductName = dt.Rows[i]["fullname"].ToString();
                pm.Area = dt.Rows[i]["area"].ToString();
                pm.PComment = dt.Rows[i]["comment"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pm.Standard = dt.Rows[i]["Standard"].ToString();
                pm.Type = dt.Rows[i]["type"].ToString();
                // The per-product unit lookup works as in Sync_Products: the lowest rate goes to
                // Unit, and the next three rows go to BigUnit, BigUnit2 and BigUnit3.
                DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pm.Unit = "";
                pm.BigUnit = "";
                pm.BigUnit2 = "";
                pm.BigUnit3 = "";
                pm.UnitRate = "0";
                pm.UnitRate2 = "0";
                pm.UnitRate3 = "0";
                if (dtUnit != null && dtUnit.Rows.Count > 0)
                {
                    if (dtUnit.Rows.Count >= 4)
                    {
                        pm.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                        pm.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 3)
                    {
                        pm.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                        pm.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 2)
                    {
                        pm.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                        pm.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 1)
                    {
                        pm.Unit = dtUnit.Rows[0]["fullname"].ToString();
                    }
                }

                pm.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pm.PYCode = dt.Rows[i]["PyCode"].ToString();
                pm.ShortName = dt.Rows[i]["name"].ToString();

                // Duplicates by ProductNo are skipped, keeping the first row in usercode order.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }

            return pl;

        }

        /// <summary>
        /// Covers price-only changes, and only for products already in EcShopSyncUpLoadProducts.
        /// Table 0 has those with no EcShopSyncUpLoadProductsPrice row yet. Table 1 has those whose
        /// cost, retail or any pre-price differs from that row. Usercode and market price are not
        /// compared here, and only ID, number, name and price fields are filled.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            string whprdclass = "";

            // Same class-filter switch as Sync_Products, reading class ids from
            // EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                whprdclass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            //非预开品
            string whnotUnOpenSync = @" a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";

            //添加修改后的处理

            string whmodifyok = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            //detail table
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            List<ProductInfo> pl = new List<ProductInfo>();
            // Two result sets in one batch, each capped at 20, which are read below as dt1 and
            // dt2.
            DataSet dst = db.GetDataSet(string.Format(sql, whnotUnOpenSync, whprdclass) + string.Format(sql, whmodifyok, whprdclass));

            #region  非预开品
            // Uploaded products that have no price mirror row yet.
            DataTable dt1 = dst.Tables[0];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dt1.Rows[i]["typeid"].ToString();
                pm.ProductNo = dt1.Rows[i]["usercode"].ToString();
                pm.ProductName = dt1.Rows[i]["fullname"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["RetailPrice"].ToString());
                pm.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["CostPrice"].ToString());

                // The first occurrence of a ProductNo wins, so rows from dt1 take precedence over
                // dt2.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }
            #endregion

            #region 修改后的
            // Uploaded products whose current prices differ from the price mirror.
            DataTable dt2 = dst.Tables[1];
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dt2.Rows[i]["typeid"].ToString();
                pm.ProductNo = dt2.Rows[i]["usercode"].ToString();
                pm.ProductName = dt2.Rows[i]["fullname"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dt2.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["RetailPrice"].ToString());
                pm.CostPrice = ConvertHelper.ToDecimal(dt2.Rows[i]["CostPrice"].ToString());

                // Skips any ProductNo already taken from dt1 or earlier in dt2.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }
            #endregion
            return pl;
        }

        /// <summary>
        /// 获取同步软件系统的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            // Unlike the sync methods, this query has no TOP cap, so it returns every matching
            // product at once.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string wh = "";
            // A null or empty ptypeids, or the value "-1", means no id filter: all non-deleted
            // ptype rows with soncount 0 are returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // The ids pass through BuildTypeIdList, so each one enters the IN list as a quoted
                // literal.
                wh = "and  a.typeid in (" + BuildTypeIdList(ptypeids) + ")";
            }

            //detail table
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' 
  " + wh + " order by a.usercode ";

            // Product rows come back ordered by usercode, and the deduplication below follows that
            // order.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> pl = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pm = new ProductInfo();
                pm.ProductID = dt.Rows[i]["typeid"].ToString();
                pm.ProductNo = dt.Rows[i]["usercode"].ToString();
                pm.ProductName = dt.Rows[i]["fullname"].ToString();
                pm.Area = dt.Rows[i]["area"].ToString();
                pm.PComment = dt.Rows[i]["comment"].ToString();
                pm.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pm.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pm.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pm.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pm.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pm.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pm.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pm.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pm.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pm.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pm.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pm.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                pm.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());
                pm.Standard = dt.Rows[i]["Standard"].ToString();
                pm.Type = dt.Rows[i]["type"].ToString();
                // The same unit lookup and index mapping as in Sync_Products fill the unit fields.
                DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pm.Unit = "";
                pm.BigUnit = "";
                pm.BigUnit2 = "";
                pm.BigUnit3 = "";
                pm.UnitRate = "0";
                pm.UnitRate2 = "0";
                pm.UnitRate3 = "0";
                if (dtUnit != null && dtUnit.Rows.Count > 0)
                {
                    if (dtUnit.Rows.Count >= 4)
                    {
                        pm.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                        pm.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 3)
                    {
                        pm.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                        pm.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 2)
                    {
                        pm.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                        pm.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                    }
                    if (dtUnit.Rows.Count >= 1)
                    {
                        pm.Unit = dtUnit.Rows[0]["fullname"].ToString();
                    }
                }

                pm.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pm.PYCode = dt.Rows[i]["PyCode"].ToString();
                pm.ShortName = dt.Rows[i]["name"].ToString();

                // Only the first product with a given ProductNo is kept.
                if (!pl.Exists(x => x.ProductNo == pm.ProductNo))
                {
                    pl.Add(pm);
                }
            }
            return pl;
        }

        /// <summary>
        /// Turns a comma-separated id list into an SQL IN list. Purely numeric ids are quoted as
        /// they are. Every other id is quoted, with its single quotes doubled. For example, "12,
        /// 'A''B', x" becomes '12','A''B','x'.
        /// </summary>
        private static string BuildTypeIdList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string part in ids.Split(','))
            {
                string id = part.Trim();
                // An empty id starts as non-numeric, so it goes down the quoting path and becomes
                // ''. Example: "1,,2" gives '1','','2'.
                bool numeric = id.Length > 0;
                foreach (char c in id)
                {
                    // Any character outside 0 to 9, including a sign, a decimal point or inner
                    // spaces, makes the id non-numeric.
                    if (c < '0' || c > '9') { numeric = false; break; }
                }
                if (numeric)
                {
                    items.Add("'" + id + "'");
                    continue;
                }
                // One surrounding pair of quotes is stripped and inner doubled quotes are undone
                // before re-escaping, so pre-quoted input is not escaped twice. Example:
                // "'O''Neil'" becomes O'Neil, then 'O''Neil'. A lone "'" is too short to strip and
                // becomes ''''.
                if (id.Length >= 2 && id[0] == '\'' && id[id.Length - 1] == '\'')
                {
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                }
                // Doubling every remaining quote keeps the id inside its literal, so it cannot end
                // the string early.
                items.Add("'" + id.Replace("'", "''") + "'");
            }
            // Items are joined with commas and no spaces, ready for the "a.typeid in (...)"
            // clause.
            return string.Join(",", items.ToArray());
        }


    }
}
