/*
 * Reads products, product prices and customer-specific price-track rows from an ERP SQL Server
 * database and maps them to ProductInfo and PriceTrack lists for syncing. Each method uses the
 * given IDataBase, or DatabaseContext.GetSoftDB when it is null, and runs SELECTs that compare
 * live ERP tables (ptype, PType_Price, PriceTrack) with EcShop snapshot tables to pick new,
 * changed or removed records. Most queries carry a TOP cap, so a caller receives one batch per
 * call. Product methods then run one extra query per product to fill up to four unit names and
 * rates. The methods share no state, so they can be called in any order.
 */
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V92
{
    /*
     * 功能：ERP_V3_II_V92产品及价格同步类
     */
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// Returns customer price rows to push. Rows in the result come either from PriceTrack with
        /// no snapshot in EcShopPriceTrack yet, or from rows whose snapshot sale price no longer
        /// matches. Query failures are logged and give an empty list instead of an exception.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<PriceTrack> gps = new List<PriceTrack>();
            DataTable dtSourceList = new DataTable();
            DataSet ds = new DataSet();
            // The first branch keeps only rows whose customer is an EcShopCustomer card, undeleted
            // and a leaf (soncount = 0), whose product is already in EcShopSyncUpLoadProducts, and
            // whose unit has rate 1. LEFT JOIN with ept.btypeid IS NULL keeps only rows that have
            // no snapshot for the same customer, product, stypeid and unit. The second branch
            // joins the snapshot on the same four keys and keeps rows whose sale price differs,
            // taking product and customer codes from the snapshot. Each branch has its own TOP 50,
            // so one call returns up to 100 rows.
            string strSql = @"SELECT DISTINCT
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

            // If GetDataSet throws, ds keeps the empty DataSet created above. Tables.Count is then
            // 0, dtSourceList becomes null, and the method returns an empty list rather than
            // failing.
            try
            {
                ds = db.GetDataSet(strSql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            // The null test on ds also covers a GetDataSet that returns null instead of throwing.
            dtSourceList = ds != null && ds.Tables.Count > 0 ? ds.Tables[0] : null;
            if (dtSourceList != null && dtSourceList.Rows.Count > 0)
            {
                for (int i = 0; i < dtSourceList.Rows.Count; i++)
                {
                    PriceTrack g = new PriceTrack();
                    g.PtypeID = dtSourceList.Rows[i]["ptypeid"].ToString();

                    g.BUserCode = dtSourceList.Rows[i]["busercode"].ToString();

                    g.BtypeID = dtSourceList.Rows[i]["btypeid"].ToString();

                    g.Stypeid = dtSourceList.Rows[i]["stypeid"].ToString();
                    // ProductNo holds ptype.usercode for new rows and the snapshot's pusercode for
                    // changed rows, because both branches alias it as usercode.
                    g.ProductNo = dtSourceList.Rows[i]["usercode"].ToString();
                    g.SalePrice = dtSourceList.Rows[i]["SalePrice"].ToString();
                    g.UnitID = dtSourceList.Rows[i]["uid"].ToString();
                    // The result has no unit rate or unit name columns, so UnitRate is fixed at 1
                    // and UnitName at an empty string.
                    g.UnitRate = "1";
                    g.UnitName = "";
                    // Duplicate detection here goes through PriceTrack's own equality. The product
                    // methods below compare ProductNo instead.
                    if (!gps.Contains(g))
                    {
                        gps.Add(g);
                    }
                }
            }
            // Returns an empty list, not null, when there were no rows or the query failed.
            return gps;
        }

        /// <summary>
        /// 获取要删除的价格(SqlServer方式)
        /// </summary>
        /// <param name="db">数据库</param>
        /// <param name="si">配置信息</param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // Returns snapshot price rows in EcShopPriceTrack that have no live PriceTrack
            // counterpart, as prices to remove. At most 20 rows come back per call. There is no
            // try/catch here, so a query error reaches the caller.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            List<PriceTrack> gps = new List<PriceTrack>();

            // A live row counts as a match only if customer, product and stypeid are equal, and
            // its unit id and that unit's rate both equal the snapshot's UnitID and UnitRate. For
            // example, a snapshot stored with rate 12 is returned for deletion once the live
            // unit's rate becomes 24. The LEFT JOINs to ptype and btype keep a snapshot row even
            // when its product or customer no longer exists. In that case usercode and busercode
            // are DBNull, which ToString turns into empty strings.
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
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack g = new PriceTrack();
                    g.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    g.BUserCode = dt.Rows[i]["busercode"].ToString();
                    g.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    g.ProductNo = dt.Rows[i]["usercode"].ToString();
                    g.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    g.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    g.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Unit id, rate and name come from the snapshot's own columns, aliased uid,
                    // rate and fullname. DataTable column lookup ignores case, so "FullName" finds
                    // the fullname column.
                    g.UnitID = dt.Rows[i]["uid"].ToString();
                    g.UnitRate = dt.Rows[i]["rate"].ToString();
                    g.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!gps.Contains(g))
                    {
                        gps.Add(g);
                    }
                }
            }
            return gps;
        }

        /// <summary>
        /// 获取同步产品list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // Builds one batch of two SELECTs. The first returns products never uploaded and not
            // queued for deletion. The second returns uploaded products whose code or any price
            // differs from the EcShopSyncUpLoadProducts snapshot. Each SELECT takes up to 20
            // products ordered by usercode, so a call yields at most 40.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            #region 组装sql语句
            // When si.productclassids is non-empty, both SELECTs are limited to products whose
            // parent class id is listed in EcShopProductClass. The class ids are read from that
            // table, not from the string. When it is empty, no class filter applies.
            string productIds = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productIds = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // A product is new only if its typeid is absent from both the uploaded table and the
            // EcShopSyncUpLoadProducts_SyncDelete queue. This way, queued deletions are not
            // re-uploaded.
            string sql1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // The correlated subquery compares the snapshot with live values. It compares
            // usercode, TopSalePrice (sent as MktPrice), PreBuyPrice1 (CostPrice), RetailPrice
            // (Price) and PreSalePrice1 to PreSalePrice10. Any single difference selects the
            // product. A NULL on either side makes that comparison unknown, so that comparison
            // alone does not select it.
            string sql2 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where ( c.productno!=a.usercode or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // {0} receives the new-or-changed condition and {1} the optional class filter. Only
            // leaf, undeleted products other than typeid '00000' that have a PType_Price row are
            // eligible. Missing prices become 0 through isnull.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";

            #endregion
            List<ProductInfo> pis = new List<ProductInfo>();
            // Both formatted statements are sent as one batch. GetDataSet is relied on to return
            // their results as Tables[0] (new products) and Tables[1] (changed products), in that
            // order.
            DataSet ds = db.GetDataSet(string.Format(sql, sql1, productIds) + string.Format(sql, sql2, productIds));
            // There is no try/catch or null check here, unlike Sync_PriceTrack, so a failed query
            // or missing table surfaces as an exception to the caller.
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    Area = dt.Rows[i]["area"].ToString(),  //产地
                    PComment = dt.Rows[i]["comment"].ToString(),  //备注
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString()),  //采购成本价
                    MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString()),  //市场价
                    Standard = dt.Rows[i]["Standard"].ToString(),  //规格
                    Type = dt.Rows[i]["type"].ToString()  //型号
                };
                // Lists the product's units with their rates, smallest rate first. The filter on
                // y.PtypeID discards unmatched left-join rows, so only units with a rate row for
                // this product appear. Single quotes in the typeid are doubled so the value stays
                // inside the quoted literal.
                var dts = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                // Defaults so that a product with fewer than four units sends empty names and rate
                // "0" for the unused slots.
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";

                if (dts != null && dts.Rows.Count > 0)
                {
                    // The four checks are independent, so every slot up to the row count is
                    // filled, whatever their order. For example, with rates 1, 6 and 24, Unit gets
                    // the rate-1 name, BigUnit/UnitRate get 6, and BigUnit2/UnitRate2 get 24,
                    // while BigUnit3 stays "" and UnitRate3 stays "0". The smallest unit's own
                    // rate is not stored, and rows past the fourth are ignored.
                    if (dts.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dts.Rows[3]["fullname"].ToString(); ;  //第三换算单位
                        pi.UnitRate3 = dts.Rows[3]["rate"].ToString();  //第三换算比例
                    }
                    if (dts.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dts.Rows[2]["fullname"].ToString(); ;  //第二换算单位
                        pi.UnitRate2 = dts.Rows[2]["rate"].ToString();  //第二换算比例
                    }
                    if (dts.Rows.Count >= 2)
                    {
                        pi.BigUnit = dts.Rows[1]["fullname"].ToString(); ;  //大换算单位
                        pi.UnitRate = dts.Rows[1]["rate"].ToString();  //大换算比例
                    }
                    if (dts.Rows.Count >= 1)
                    {
                        pi.Unit = dts.Rows[0]["fullname"].ToString(); ;  //小换算单位
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();  //条码编号
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();   //拼音码
                pi.ShortName = dt.Rows[i]["name"].ToString();//简名
                // The first product with a given ProductNo wins. A later row with the same
                // usercode, even from the second table, is dropped.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            // Changed products are mapped exactly like new ones and go into the same list, so the
            // ProductNo check spans both result sets.
            dt = ds.Tables[1];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    Area = dt.Rows[i]["area"].ToString(),  //产地
                    PComment = dt.Rows[i]["comment"].ToString(),  //备注
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString()),  //采购成本价
                    MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString()),  //市场价
                    Standard = dt.Rows[i]["Standard"].ToString(),  //规格
                    Type = dt.Rows[i]["type"].ToString()  //型号
                };
                // Same per-product unit lookup as for new products. Each product costs one extra
                // database round trip.
                var dts = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";

                if (dts != null && dts.Rows.Count > 0)
                {
                    if (dts.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dts.Rows[3]["fullname"].ToString(); ;  //第三换算单位
                        pi.UnitRate3 = dts.Rows[3]["rate"].ToString();  //第三换算比例
                    }
                    if (dts.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dts.Rows[2]["fullname"].ToString(); ;  //第二换算单位
                        pi.UnitRate2 = dts.Rows[2]["rate"].ToString();  //第二换算比例
                    }
                    if (dts.Rows.Count >= 2)
                    {
                        pi.BigUnit = dts.Rows[1]["fullname"].ToString(); ;  //大换算单位
                        pi.UnitRate = dts.Rows[1]["rate"].ToString();  //大换算比例
                    }
                    if (dts.Rows.Count >= 1)
                    {
                        pi.Unit = dts.Rows[0]["fullname"].ToString(); ;  //小换算单位
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();  //条码编号
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();   //拼音码
                pi.ShortName = dt.Rows[i]["name"].ToString();//简名
                // Products from the changed set whose usercode already appeared among new products
                // are skipped.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            return pis;
        }

        /// <summary>
        /// 获取要删除的产品list
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Returns up to 20 products queued in EcShopSyncUpLoadProducts_SyncDelete that are
            // still live in the ERP: undeleted, leaf, and not typeid '00000'. The query has no
            // class filter. It selects neither TopSalePrice nor PreBuyPrice1, so MktPrice and
            // CostPrice keep the ProductInfo defaults.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
            isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000'and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            // An empty result gives an empty list. The loop reads dt without a null test, so a
            // null table would throw.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> pis = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    Area = dt.Rows[i]["area"].ToString(),  //产地
                    PComment = dt.Rows[i]["comment"].ToString(),  //备注
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    Standard = dt.Rows[i]["Standard"].ToString(),  //规格
                    Type = dt.Rows[i]["type"].ToString(),  //型号
                };
                // Same unit lookup and slot filling as in Sync_Products.
                var dts = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";

                if (dts != null && dts.Rows.Count > 0)
                {
                    if (dts.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dts.Rows[3]["fullname"].ToString(); ;  //第三换算单位
                        pi.UnitRate3 = dts.Rows[3]["rate"].ToString();  //第三换算比例
                    }
                    if (dts.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dts.Rows[2]["fullname"].ToString(); ;  //第二换算单位
                        pi.UnitRate2 = dts.Rows[2]["rate"].ToString();  //第二换算比例
                    }
                    if (dts.Rows.Count >= 2)
                    {
                        pi.BigUnit = dts.Rows[1]["fullname"].ToString(); ;  //大换算单位
                        pi.UnitRate = dts.Rows[1]["rate"].ToString();  //大换算比例
                    }
                    if (dts.Rows.Count >= 1)
                    {
                        pi.Unit = dts.Rows[0]["fullname"].ToString(); ;  //小换算单位
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();  //条码编号
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();   //拼音码
                pi.ShortName = dt.Rows[i]["name"].ToString();//简名
                // Keeps only the first product per ProductNo.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Price-only counterpart of Sync_Products, limited to products already uploaded. The first
        /// table holds uploaded products with no row in EcShopSyncUpLoadProductsPrice. The second
        /// holds those whose price snapshot differs. No unit lookup is made, and only id, code,
        /// name and prices are filled.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string productIds = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                // Same optional class restriction as in Sync_Products, applied to both SELECTs.
                productIds = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Uploaded products that have no price snapshot yet are treated as new.
            string sql1 = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Compares cost, retail and the ten preset prices only. Unlike Sync_Products, a change
            // in TopSalePrice or usercode alone does not select the product here.
            string sql2 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // The fixed condition on EcShopSyncUpLoadProducts means a product must have been
            // uploaded before its prices are sent. Each SELECT is capped at 20 rows, ordered by
            // usercode.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            List<ProductInfo> pis = new List<ProductInfo>();
            // As in Sync_Products, Tables[0] holds the first formatted statement's rows and
            // Tables[1] the second's. Any database error propagates to the caller.
            DataSet ds = db.GetDataSet(string.Format(sql, sql1, productIds) + string.Format(sql, sql2, productIds));
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString()),  //采购成本价

                };
                // The first occurrence of each ProductNo is kept.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            // Changed-price products are appended to the same list, so duplicates across both
            // tables are skipped.
            dt = ds.Tables[1];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString()),  //采购成本价

                };
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            return pis;
        }


        /// <summary>
        /// Loads products chosen by hand from a comma-separated typeid list. An empty list or "-1"
        /// selects every eligible product. This query has no TOP cap and no snapshot comparison, so
        /// it returns all matches in one call.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string productIds = "";
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // Each id is trimmed, stripped of surrounding single quotes, has inner quotes
                // doubled, and is wrapped in quotes. For example, "A01, 'B02'" becomes "and
                // a.typeid in ('A01','B02')". An empty entry such as the one in "A01,," becomes ''
                // and matches nothing.
                productIds = "and  a.typeid in (" + string.Join(",", ptypeids.Split(',').Select(id => "'" + id.Trim().Trim('\'').Replace("'", "''") + "'")) + ")";
            }
            // Eligibility is the same as in Sync_Products: leaf, undeleted, not '00000', with a
            // PType_Price row. Only the id list narrows the result.
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' 
  " + productIds + " order by a.usercode ";
            // Any database error reaches the caller, and an empty result gives an empty list.
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> pis = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo()
                {
                    ProductID = dt.Rows[i]["typeid"].ToString(),  //商品订单Id
                    ProductNo = dt.Rows[i]["usercode"].ToString(),  //商品编号 
                    ProductName = dt.Rows[i]["fullname"].ToString(),  //商品名称
                    Area = dt.Rows[i]["area"].ToString(),  //产地
                    PComment = dt.Rows[i]["comment"].ToString(),  //备注
                    PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString()),  //商品单价
                    PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString()),  //商品价格2
                    PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString()),  //商品价格3
                    PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString()),  //商品价格4
                    PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString()),  //商品价格5
                    PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString()),  //商品价格6
                    PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString()),  //商品价格7
                    PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString()),  //商品价格8
                    PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString()),  //商品价格9
                    PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString()),  //商品价格10
                    Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString()),  //商品价格
                    CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString()),  //采购成本价
                    MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString()),  //市场价
                    Standard = dt.Rows[i]["Standard"].ToString(),  //规格
                    Type = dt.Rows[i]["type"].ToString()  //型号
                };
                // Unit lookup runs once per returned product, so with "-1" and no cap it runs once
                // for every eligible product.
                var dts = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";

                if (dts != null && dts.Rows.Count > 0)
                {
                    if (dts.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dts.Rows[3]["fullname"].ToString(); ;  //第三换算单位
                        pi.UnitRate3 = dts.Rows[3]["rate"].ToString();  //第三换算比例
                    }
                    if (dts.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dts.Rows[2]["fullname"].ToString(); ;  //第二换算单位
                        pi.UnitRate2 = dts.Rows[2]["rate"].ToString();  //第二换算比例
                    }
                    if (dts.Rows.Count >= 2)
                    {
                        pi.BigUnit = dts.Rows[1]["fullname"].ToString(); ;  //大换算单位
                        pi.UnitRate = dts.Rows[1]["rate"].ToString();  //大换算比例
                    }
                    if (dts.Rows.Count >= 1)
                    {
                        pi.Unit = dts.Rows[0]["fullname"].ToString(); ;  //小换算单位
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();  //条码编号
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();   //拼音码
                pi.ShortName = dt.Rows[i]["name"].ToString();//简名
                // Products sharing a usercode collapse to the first one in usercode order.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            return pis;
        }
    }
}
