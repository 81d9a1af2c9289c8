/*
 * Reads product and price rows from the ERP tables ptype and PType_Price and turns them into
 * ProductInfo lists for the caller. Sync_Products and Sync_Price each send two SELECTs in one
 * batch: one for products with no upload record, and one for recorded products whose stored values
 * no longer match the live ERP values. They read the two result tables in that order.
 * Sync_DelProducts_UnOpenSync and GetSyncSoftProductsHand run a single SELECT. All methods except
 * Sync_Price run a second query per product to fill the unit slots, and all four skip a row whose
 * ProductNo was already added. QuoteTypeIds builds the quoted id list for the hand-picked query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_Top_90
{
    /// <summary>
    /// Overrides the base product reader; it holds no fields, so each call works only on the
    /// database handle and shop passed in.
    /// </summary>
    public class Product : Raldalin.Business.SyncDo.Software.ERP.Base.BaseProduct
    {

        /// <summary>
        /// Returns up to 40 leaf products: at most 20 never recorded in either upload table, and at
        /// most 20 recorded ones whose code or prices changed. Example: if 25 products have no
        /// record, top 20 by usercode returns the first 20, and the other 5 stay out until the
        /// first 20 gain an upload record, since this method only reads those tables.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)//同步产品
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();//不是穿进来的默认用新商派数据库
            }
            string productclassids = string.Empty;//产品类别字符串
            if (ValidationHelper.IsNullOrEmpty(si.productclassids) == false)//这里为"-1"的时候 执行sql 没有返回结果.erp上传时只有全部同步，没有按类型/指定商品上传
            {
                // The value of si.productclassids never goes into the SQL; only its being
                // non-empty switches on this subquery, which limits products to parents listed in
                // EcShopProductClass. The leading " and" lets it follow the {0} filter directly.
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // First filter: the typeid appears in neither EcShopSyncUpLoadProducts nor
            // EcShopSyncUpLoadProducts_SyncDelete, so products listed in the _SyncDelete table
            // stay out of this set; Sync_DelProducts_UnOpenSync reads those instead.
            string sql2 = @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";

            // Second filter: a recorded product counts as changed when its stored productno
            // differs from usercode, or its stored Price or any of PrePrice1 to PrePrice10 differs
            // from the live PType_Price value. The subquery refers to the aliases a and d, so it
            // only works inside the template below. With SQL != a NULL on either side makes that
            // comparison unknown, not true.
            string sql3 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // {0} takes one of the two filters and {1} the optional class filter. Only rows with
            // deleted=0 and soncount=0 are read, and typeid '00000' is skipped. Top 20 with order
            // by usercode makes each batch the 20 lowest codes that still match.
            string sql = @"
                select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
                isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,d.PreBuyPrice1,a.comment,a.PyCode,a.EntryCode ,a.name 
                from ptype a,PType_Price d 
                where d.ptypeid=a.typeid and
                a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";
            // Result list, filled from table one first and then table two.
            List<ProductInfo> dt = new List<ProductInfo>();

            // The two formatted SELECTs are concatenated into one batch, so the DataSet holds two
            // tables in statement order: Tables[0] answers sql2 and Tables[1] answers sql3.
            // Swapping the two format calls would swap which set wins in the dedup below.
            DataSet ds = db.GetDataSet(string.Format(sql, sql2, productclassids) + string.Format(sql, sql3, productclassids));
            DataTable area = ds.Tables[0];
            #region 表一      没有同步或者上传商品，加载出来的
            int i = 0;
            while (i < area.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area.Rows[i]["typeid"].ToString();
                pi.ProductNo = area.Rows[i]["usercode"].ToString();
                pi.ProductName = area.Rows[i]["fullname"].ToString();
                pi.Area = area.Rows[i]["area"].ToString();
                pi.PComment = area.Rows[i]["comment"].ToString();
                // The price columns are wrapped in ISNULL in the query, so a missing PType_Price
                // value arrives as 0 before ConvertHelper.ToDecimal parses its text.
                pi.PrePrice1 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area.Rows[i]["RetailPrice"].ToString());
                pi.Standard = area.Rows[i]["Standard"].ToString();
                pi.Type = area.Rows[i]["type"].ToString();
                // CostPrice comes from PreBuyPrice1.
                pi.CostPrice = ConvertHelper.ToDecimal(area.Rows[i]["PreBuyPrice1"].ToString());

                // One extra query per product row: unit names joined to their rates for this
                // typeid. Single quotes in the id are doubled so the id stays inside the string
                // literal. Because the WHERE clause tests y.PtypeID, only units that have a
                // matching PType_Units_Ext row come back.
                DataTable dtPType_Units = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + area.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate, x.UnitsId ");

                // Defaults for a product with no unit rows are empty names and rate text "0"; the
                // blocks below overwrite only the slots that have rows.
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                // A null table or zero rows leaves every default in place.
                if (dtPType_Units != null && dtPType_Units.Rows.Count > 0)
                {
                    // The unit slots are filled by row position in the unit query. Row 0 is the
                    // base unit, and rows 1 to 3 are the larger units with their rates. The query
                    // orders by rate, so the base unit comes first and the larger units follow.
                    if (dtPType_Units.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtPType_Units.Rows[3]["fullname"].ToString();
                        // Rates are copied as the text of the rate column, not parsed into
                        // numbers.
                        pi.UnitRate3 = dtPType_Units.Rows[3]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtPType_Units.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtPType_Units.Rows[2]["rate"].ToString();
                    }
                    // Example: rows (piece, 1), (box, 12), (case, 144) give Unit=piece,
                    // BigUnit=box, UnitRate="12", BigUnit2=case and UnitRate2="144", while
                    // BigUnit3 stays empty and UnitRate3 stays "0". The base row's own rate is not
                    // stored, and any fifth or later row is ignored.
                    if (dtPType_Units.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtPType_Units.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtPType_Units.Rows[1]["rate"].ToString();
                    }

                    if (dtPType_Units.Rows.Count >= 1)
                    {
                        pi.Unit = dtPType_Units.Rows[0]["fullname"].ToString();
                    }

                }
                // EntryCode goes to BarCode, PyCode to PYCode and name to ShortName.
                pi.BarCode = area.Rows[i]["EntryCode"].ToString();
                pi.PYCode = area.Rows[i]["PyCode"].ToString();
                pi.ShortName = area.Rows[i]["name"].ToString();

                // Dedup is by ProductNo (usercode), not typeid: a later row whose code is already
                // in dt is dropped. Products that share a code, including several with an empty
                // code, therefore yield only the first one. Because table one is read first, a
                // code found in both tables keeps its table-one version.
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion
            // Second result set: recorded products whose code or prices changed. The mapping
            // repeats table one field for field, so a change to one copy of this mapping has to be
            // made in the other copies in this class too.
            DataTable area2 = ds.Tables[1];
            #region 表二
            i = 0;
            while (i < area2.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area2.Rows[i]["typeid"].ToString();
                pi.ProductNo = area2.Rows[i]["usercode"].ToString();
                pi.ProductName = area2.Rows[i]["fullname"].ToString();
                pi.Area = area2.Rows[i]["area"].ToString();
                pi.PComment = area2.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area2.Rows[i]["RetailPrice"].ToString());
                // CostPrice is set before Standard here, but it reads the same PreBuyPrice1
                // column, so the result matches table one.
                pi.CostPrice = ConvertHelper.ToDecimal(area2.Rows[i]["PreBuyPrice1"].ToString());
                pi.Standard = area2.Rows[i]["Standard"].ToString();
                pi.Type = area2.Rows[i]["type"].ToString();

                // Same per-product unit lookup and slot filling as in table one.
                DataTable dtPType_Units = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + area2.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate, x.UnitsId ");

                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtPType_Units != null && dtPType_Units.Rows.Count > 0)
                {
                    if (dtPType_Units.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtPType_Units.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtPType_Units.Rows[3]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtPType_Units.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtPType_Units.Rows[2]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtPType_Units.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtPType_Units.Rows[1]["rate"].ToString();
                    }

                    if (dtPType_Units.Rows.Count >= 1)
                    {
                        pi.Unit = dtPType_Units.Rows[0]["fullname"].ToString();
                    }

                }
                pi.BarCode = area2.Rows[i]["EntryCode"].ToString();
                pi.PYCode = area2.Rows[i]["PyCode"].ToString();
                pi.ShortName = area2.Rows[i]["name"].ToString();

                // A code already added from table one, or earlier in this table, is skipped.
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion
            // Holds at most 40 entries, fewer after dedup.
            return dt;
        }

        /// <summary>
        /// Returns up to 20 leaf, non-deleted products whose typeid is listed in
        /// EcShopSyncUpLoadProducts_SyncDelete, mapped like Sync_Products. The si argument is not
        /// read, so no class filter applies, and only one SELECT runs.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)//同步产品
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();//不是穿进来的默认用新商派数据库
            }

           
            // This SELECT has no PreBuyPrice1 or TopSalePrice column, and the loop below assigns
            // neither CostPrice nor MktPrice.
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
            isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            // A single statement, so GetDataTable returns one table rather than a DataSet.
            DataTable area = db.GetDataTable(sql);
            List<ProductInfo> dt = new List<ProductInfo>();

            #region 表一      没有同步或者上传商品，加载出来的
            int i = 0;
            while (i < area.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area.Rows[i]["typeid"].ToString();
                pi.ProductNo = area.Rows[i]["usercode"].ToString();
                pi.ProductName = area.Rows[i]["fullname"].ToString();
                pi.Area = area.Rows[i]["area"].ToString();
                pi.PComment = area.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area.Rows[i]["RetailPrice"].ToString());
                pi.Standard = area.Rows[i]["Standard"].ToString();
                pi.Type = area.Rows[i]["type"].ToString();

                // Same per-product unit lookup; each returned product costs one extra round trip.
                DataTable dtPType_Units = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + area.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate, x.UnitsId ");

                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtPType_Units != null && dtPType_Units.Rows.Count > 0)
                {
                    if (dtPType_Units.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtPType_Units.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtPType_Units.Rows[3]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtPType_Units.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtPType_Units.Rows[2]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtPType_Units.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtPType_Units.Rows[1]["rate"].ToString();
                    }

                    if (dtPType_Units.Rows.Count >= 1)
                    {
                        pi.Unit = dtPType_Units.Rows[0]["fullname"].ToString();
                    }

                }
                pi.BarCode = area.Rows[i]["EntryCode"].ToString();
                pi.PYCode = area.Rows[i]["PyCode"].ToString();
                pi.ShortName = area.Rows[i]["name"].ToString();
                // Dedup by ProductNo as in Sync_Products.
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion

            // At most 20 entries.
            return dt;
        }

        /// <summary>
        /// Returns price-only records for up to 40 leaf products that already have a row in
        /// EcShopSyncUpLoadProducts. At most 20 have no row in EcShopSyncUpLoadProductsPrice, and
        /// at most 20 have stored prices that differ from the ERP. Units, Area, comment, barcode
        /// and the other descriptive fields are not assigned, and no unit query runs.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)//同步产品
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();//不是穿进来的默认用新商派数据库
            }
            string productclassids = string.Empty;//产品类别字符串
            if (ValidationHelper.IsNullOrEmpty(si.productclassids) == false)//这里为"-1"的时候 执行sql 没有返回结果.erp上传时只有全部同步，没有按类型/指定商品上传
            {
                // As in Sync_Products, only the emptiness of si.productclassids matters; the
                // subquery reads EcShopProductClass.
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // First set: products with no price record yet.
            string sql2 = @" a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Second set: a price record exists but the cost (PreBuyPrice1), market
            // (TopSalePrice), retail or any of PrePrice1 to PrePrice10 differs. Unlike
            // Sync_Products, the product code is not compared.
            string sql3 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.CostPrice!=d.PreBuyPrice1 or c.Mktprice!=d.TopSalePrice or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // Unlike the product template, this one also requires the typeid to be in
            // EcShopSyncUpLoadProducts, so a product gets price records only after it has a
            // product record. Cost and market price come back as 0 when NULL.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice ,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";
            List<ProductInfo> dt = new List<ProductInfo>();
            // Again a batch of two SELECTs: Tables[0] is the new-price set and Tables[1] the
            // changed-price set.
            DataSet ds = db.GetDataSet(string.Format(sql, sql2, productclassids) + string.Format(sql, sql3, productclassids));
            DataTable area = ds.Tables[0];
            #region 表一      没有同步或者上传商品，加载出来的
            int i = 0;
            while (i < area.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area.Rows[i]["typeid"].ToString();
                pi.ProductNo = area.Rows[i]["usercode"].ToString();
                pi.ProductName = area.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(area.Rows[i]["CostPrice"].ToString());
                // Mktprice is the aliased TopSalePrice column.
                pi.MktPrice = ConvertHelper.ToDecimal(area.Rows[i]["Mktprice"].ToString());               
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion
            // Changed-price rows; a code already taken from table one is not added twice.
            DataTable area2 = ds.Tables[1];
            #region 表二
            i = 0;
            while (i < area2.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area2.Rows[i]["typeid"].ToString();
                pi.ProductNo = area2.Rows[i]["usercode"].ToString();
                pi.ProductName = area2.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area2.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area2.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(area2.Rows[i]["CostPrice"].ToString());
		pi.MktPrice = ConvertHelper.ToDecimal(area2.Rows[i]["Mktprice"].ToString());
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion
            // Up to 40 entries.
            return dt;
        }

        /// <summary>
        /// Loads products chosen by hand, with no top limit. A call with no id filter reads every
        /// leaf, non-deleted product except '00000' and runs one unit query per product. The upload
        /// tables are not consulted and si is not read.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();//不是穿进来的默认用新商派数据库
            }
            string typeIDS = string.Empty;//产品类别字符串
            // A null or empty ptypeids, or the value "-1", leaves typeIDS empty, which means no id
            // filter.
            if (ValidationHelper.IsNullOrEmpty(ptypeids) == false && ptypeids != "-1")
            {
                // QuoteTypeIds rebuilds the id list into quoted literals before it is spliced into
                // the IN clause.
                typeIDS = "and  a.typeid in (" + QuoteTypeIds(ptypeids) + ")";
            }
            string sql = @"select a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0 and a.typeid!='00000' 
  " + typeIDS + " order by a.usercode ";
            // One table only; dedup still applies within it.
            DataTable area = db.GetDataTable(sql);
            List<ProductInfo> dt = new List<ProductInfo>();
            #region 表一      没有同步或者上传商品，加载出来的
            int i = 0;
            while (i < area.Rows.Count)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = area.Rows[i]["typeid"].ToString();
                pi.ProductNo = area.Rows[i]["usercode"].ToString();
                pi.ProductName = area.Rows[i]["fullname"].ToString();
                pi.Area = area.Rows[i]["area"].ToString();
                pi.PComment = area.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(area.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(area.Rows[i]["RetailPrice"].ToString());
                pi.Standard = area.Rows[i]["Standard"].ToString();
                pi.Type = area.Rows[i]["type"].ToString();
                // Per-product unit lookup as in the other methods.
                DataTable dtPType_Units = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + area.Rows[i]["typeid"].ToString().Replace("'", "''") + "' ORDER BY y.rate, x.UnitsId ");

                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (dtPType_Units != null && dtPType_Units.Rows.Count > 0)
                {
                    if (dtPType_Units.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = dtPType_Units.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = dtPType_Units.Rows[3]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = dtPType_Units.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = dtPType_Units.Rows[2]["rate"].ToString();
                    }
                    if (dtPType_Units.Rows.Count >= 2)
                    {
                        pi.BigUnit = dtPType_Units.Rows[1]["fullname"].ToString();
                        pi.UnitRate = dtPType_Units.Rows[1]["rate"].ToString();
                    }

                    if (dtPType_Units.Rows.Count >= 1)
                    {
                        pi.Unit = dtPType_Units.Rows[0]["fullname"].ToString();
                    }

                }
                pi.BarCode = area.Rows[i]["EntryCode"].ToString();
                pi.PYCode = area.Rows[i]["PyCode"].ToString();
                pi.ShortName = area.Rows[i]["name"].ToString();
                // For duplicate usercode values, the first row in usercode order is kept.
                if (dt.Exists(x => x.ProductNo == pi.ProductNo) == false)
                {
                    dt.Add(pi);
                }
                i++;
            }
            #endregion            
            // The list size is bounded only by the number of matching products.
            return dt;
        }

        /// <summary>
        /// Turns a comma-separated id list into SQL string literals joined by commas. Example:
        /// "A01, 'B''02',,C'3" gives 'A01','B''02','C''3'. Blanks are dropped, and an item already
        /// in quotes is unwrapped and unescaped first so it is not quoted twice. Then every single
        /// quote is doubled and the item is wrapped. If every item is blank, the result is an empty
        /// string.
        /// </summary>
        private static string QuoteTypeIds(string ptypeids)
        {
            return string.Join(",", ptypeids.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).Select(x =>
            {
                // The length check keeps a lone "'" from being unwrapped; it is escaped to ''''
                // instead.
                if (x.Length >= 2 && x.StartsWith("'") && x.EndsWith("'"))
                {
                    // Turning '' back into ' before the final Replace keeps an already escaped
                    // quote from being doubled again.
                    x = x.Substring(1, x.Length - 2).Replace("''", "'");
                }
                return "'" + x.Replace("'", "''") + "'";
            }).ToArray());
        }


    }
}
