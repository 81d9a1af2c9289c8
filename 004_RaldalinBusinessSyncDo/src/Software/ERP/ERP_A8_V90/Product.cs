/*
 * Reads product master data and prices from the ERP database through IDataBase and turns each row
 * into a ProductInfo for upload to an online shop. Three overrides decide what still needs syncing
 * by comparing live ptype and PType_Price rows with the snapshot tables EcShopSyncUpLoadProducts,
 * EcShopSyncUpLoadProducts_SyncDelete and EcShopSyncUpLoadProductsPrice, each query capped at 20
 * rows. The fourth returns chosen or all products on demand. Loaders that return full product data
 * make one extra query per product to fetch up to four units sorted by rate. Each result list is
 * deduplicated by ProductNo, keeping the first row seen, and ids written into SQL text pass
 * through SqlEscape or ToSqlInList.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V90
{
    /// <summary>
    /// ERP-specific product source. Every override replaces a null db with
    /// DatabaseContext.GetSoftDB(). The methods here only read; they never write to the snapshot
    /// tables, so a returned product stays selectable until those tables change.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 上传商品资料 
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the ERP database, so callers may pass null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            //门店指定的品类
            string pClass = "";  //品类
            // productclassids only switches the filter on; the allowed categories are read from
            // the EcShopProductClass table, not from the ids in the shop record. pClass starts
            // with " and" so it can follow the main condition directly, or be left empty.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                pClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // New products: not yet recorded as uploaded and not queued for deletion. The
            // parentheses keep the two NOT IN tests together as one term when inserted as {0} into
            // the AND chain.
            string wh = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
            // Changed products: the correlated subquery finds the snapshot row for the same typeid
            // and compares it with the outer PType_Price row d, so this text only works inside the
            // shared query below. Cost and market price are not compared here; Sync_Price compares
            // those.
            string wh2 = @"
                 a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 
                    or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 
                    or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";
            // Template formatted twice: {0} takes wh or wh2 and {1} the optional category filter.
            // ISNULL turns missing prices into 0 before conversion. Rows with deleted set, a
            // non-zero soncount, or typeid '00000' are left out.
            string sql = @"select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";
            // Both statements run in one round trip; Tables[0] holds the new products and
            // Tables[1] the changed ones, in that order.
            DataSet dt = db.GetDataSet(string.Format(sql, wh, pClass) + ";" + string.Format(sql, wh2, pClass));
            List<ProductInfo> list = new List<ProductInfo>();
            // New products are mapped in full: names, all prices, units, barcode and short name.
            DataTable s_dt = dt.Tables[0];  //读入为登记商品
            if (s_dt != null && s_dt.Rows.Count > 0)
            {
                for (int i = 0; i < s_dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    // Values are read through ToString, so a DBNull field such as a missing area
                    // or comment becomes an empty string.
                    pi.ProductID = s_dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = s_dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = s_dt.Rows[i]["fullname"].ToString();
                    pi.Area = s_dt.Rows[i]["area"].ToString();
                    pi.PComment = s_dt.Rows[i]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice10"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(s_dt.Rows[i]["RetailPrice"].ToString());
                    pi.CostPrice = ConvertHelper.ToDecimal(s_dt.Rows[i]["CostPrice"].ToString());
                    pi.MktPrice = ConvertHelper.ToDecimal(s_dt.Rows[i]["Mktprice"].ToString());
                    pi.Standard = s_dt.Rows[i]["Standard"].ToString();
                    pi.Type = s_dt.Rows[i]["type"].ToString();
                    // One extra query per product returns its units with their rates, lowest rate
                    // first. Because the WHERE tests y.PtypeID, only units that have an extension
                    // row for this product come back.
                    DataTable ss = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + SqlEscape(s_dt.Rows[i]["typeid"].ToString()) + "' ORDER BY y.rate ");
                    // Defaults kept when the product has fewer than four units: empty names and
                    // rate "0".
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ss != null && ss.Rows.Count > 0)
                    {
                        // Units map by position after the rate sort: row 0 becomes Unit (its rate
                        // is not kept), rows 1 to 3 fill BigUnit, BigUnit2 and BigUnit3 with their
                        // rates, and further rows are ignored. Example: rates 1, 12 and 144 give
                        // UnitRate "12" and UnitRate2 "144", while BigUnit3 stays empty with
                        // UnitRate3 "0". The checks are independent, so their order does not
                        // matter.
                        if (ss.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ss.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ss.Rows[3]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ss.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ss.Rows[2]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 2)
                        {
                            pi.BigUnit = ss.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ss.Rows[1]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 1)
                        {
                            pi.Unit = ss.Rows[0]["fullname"].ToString();
                        }
                    }
                    // EntryCode is sent as the barcode and name as the short name.
                    pi.BarCode = s_dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = s_dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = s_dt.Rows[i]["name"].ToString();
                    // The first row with a given ProductNo wins. Exists scans the list linearly,
                    // which stays small because of the 20-row caps.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            // Second result set: uploaded products whose code or sale prices changed. Rows go
            // through the same mapping and unit lookup as the first set.
            DataTable u_dt = dt.Tables[1];  //修改后的资料
            if (u_dt != null && u_dt.Rows.Count > 0)
            {
                for (int i = 0; i < u_dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = u_dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = u_dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = u_dt.Rows[i]["fullname"].ToString();
                    pi.Area = u_dt.Rows[i]["area"].ToString();
                    pi.PComment = u_dt.Rows[i]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice10"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(u_dt.Rows[i]["RetailPrice"].ToString());
                    pi.Standard = u_dt.Rows[i]["Standard"].ToString();
                    pi.Type = u_dt.Rows[i]["type"].ToString();
                    // Same unit lookup as above, keyed by this row's escaped typeid.
                    DataTable ss = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + SqlEscape(u_dt.Rows[i]["typeid"].ToString()) + "' ORDER BY y.rate ");
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ss != null && ss.Rows.Count > 0)
                    {
                        // Same positional mapping: rows 1 to 3 by ascending rate fill the larger
                        // units, row 0 the base unit.
                        if (ss.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ss.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ss.Rows[3]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ss.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ss.Rows[2]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 2)
                        {
                            pi.BigUnit = ss.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ss.Rows[1]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 1)
                        {
                            pi.Unit = ss.Rows[0]["fullname"].ToString();
                        }
                    }
                    pi.BarCode = u_dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = u_dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = u_dt.Rows[i]["name"].ToString();
                    // Skipped when the list already holds the same ProductNo, including an entry
                    // added from the new-product set.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            // Empty list, not null, when both result sets are empty.
            return list;
        }

        /// <summary>
        /// 删除不能跟随软件同步删除的商品
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            // Sync_Products excludes these typeids through its wh condition, so a product on the
            // delete list is returned here and not as a new product there.
            string sql = @"
            select  top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
            // A null or empty table yields an empty list.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.Area = dt.Rows[i]["area"].ToString();
                    pi.PComment = dt.Rows[i]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                    pi.Standard = dt.Rows[i]["Standard"].ToString();
                    pi.Type = dt.Rows[i]["type"].ToString();
                    // Same unit query and positional mapping as in Sync_Products: units sorted by
                    // rate, the first four used.
                    DataTable ss = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + SqlEscape(dt.Rows[i]["typeid"].ToString()) + "' ORDER BY y.rate ");
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (ss != null && ss.Rows.Count > 0)
                    {
                        if (ss.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = ss.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = ss.Rows[3]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = ss.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = ss.Rows[2]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 2)
                        {
                            pi.BigUnit = ss.Rows[1]["fullname"].ToString();
                            pi.UnitRate = ss.Rows[1]["rate"].ToString();
                        }
                        if (ss.Rows.Count >= 1)
                        {
                            pi.Unit = ss.Rows[0]["fullname"].ToString();
                        }
                    }
                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();
                    // Duplicates by ProductNo keep the first row in usercode order.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 表示已经上传的商品信息的更改价格的内容，需要重新上传
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            //门店指定的品类
            string pClass = "";  //品类
            // Same category switch as in Sync_Products: on when the shop has productclassids, with
            // categories read from EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                pClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Products that have no row in the price snapshot yet.
            string wh = "  a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
            // d is the outer PType_Price row, and one mismatch is enough. Example: a stored Price
            // of 10 against a current RetailPrice of 12 puts the product in the second result set.
            string wh2 = @"
                 a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 
                    or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 
                    or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";
            // The fixed test on EcShopSyncUpLoadProducts limits both statements to products
            // already uploaded; {0} adds the price condition and {1} the category filter.
            string sql = @"
                select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice, isnull(d.PreSalePrice1,0) as PreSalePrice1,
                isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,
                isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,
                isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10 
                from ptype a,PType_Price d 
                where d.ptypeid=a.typeid and
                a.deleted=0 and a.soncount=0  and a.typeid!='00000' and 
                a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ;";
            // Batched like Sync_Products: Tables[0] for missing price snapshots, Tables[1] for
            // changed prices.
            DataSet dt = db.GetDataSet(string.Format(sql, wh, pClass) + ";" + string.Format(sql, wh2, pClass));
            List<ProductInfo> list = new List<ProductInfo>();
            DataTable s_dt = dt.Tables[0];  //读入为登记商品
            for (int i = 0; i < s_dt.Rows.Count; i++)
            {

                // Only identity and price fields are set; each price arrives already defaulted to
                // 0 by ISNULL.
                ProductInfo pi = new ProductInfo();
                pi.ProductID = s_dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = s_dt.Rows[i]["usercode"].ToString();
                pi.ProductName = s_dt.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(s_dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(s_dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(s_dt.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(s_dt.Rows[i]["Mktprice"].ToString());
                // The first entry per ProductNo wins, so a row from the missing-snapshot set takes
                // precedence over a changed-price row with the same code.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }
            // Changed-price rows, mapped with the same fields as the first set.
            DataTable u_dt = dt.Tables[1];  //修改后的
            for (int i = 0; i < u_dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = u_dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = u_dt.Rows[i]["usercode"].ToString();
                pi.ProductName = u_dt.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(u_dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(u_dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(u_dt.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(u_dt.Rows[i]["Mktprice"].ToString());
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }
            // Up to 40 entries, fewer after duplicates are removed.
            return list;
        }

        /// <summary>
        /// 手动获取商品资料 
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="ptypeids">指定获取商品</param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string pClass = "";
            // Here pClass holds a typeid filter, not a category filter; "-1" skips it like an
            // empty value.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids)&& ptypeids!="-1")
            {
                // ToSqlInList quotes and escapes each id. Example: "A01, B02" becomes and a.typeid
                // in ('A01','B02').
                pClass = "and  a.typeid in (" + ToSqlInList(ptypeids) + ")";
            }
            // Same columns and base conditions as Sync_Products, with the filter concatenated
            // instead of formatted; ordered by usercode.
            string sql = @"select   a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0  and a.typeid!='00000'
  " + pClass + " order by a.usercode ";
            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
            // Each row is mapped in full, including cost and market price.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["CostPrice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[i]["Mktprice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                // One unit query per returned product, so an unfiltered call issues as many extra
                // queries as there are eligible products.
                DataTable ss = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + SqlEscape(dt.Rows[i]["typeid"].ToString()) + "' ORDER BY y.rate ");
                pi.Unit = "";
                pi.BigUnit = "";
                pi.BigUnit2 = "";
                pi.BigUnit3 = "";
                pi.UnitRate = "0";
                pi.UnitRate2 = "0";
                pi.UnitRate3 = "0";
                if (ss != null && ss.Rows.Count > 0)
                {
                    if (ss.Rows.Count >= 4)
                    {
                        pi.BigUnit3 = ss.Rows[3]["fullname"].ToString();
                        pi.UnitRate3 = ss.Rows[3]["rate"].ToString();
                    }
                    if (ss.Rows.Count >= 3)
                    {
                        pi.BigUnit2 = ss.Rows[2]["fullname"].ToString();
                        pi.UnitRate2 = ss.Rows[2]["rate"].ToString();
                    }
                    if (ss.Rows.Count >= 2)
                    {
                        pi.BigUnit = ss.Rows[1]["fullname"].ToString();
                        pi.UnitRate = ss.Rows[1]["rate"].ToString();
                    }
                    if (ss.Rows.Count >= 1)
                    {
                        pi.Unit = ss.Rows[0]["fullname"].ToString();
                    }
                }
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Keeps the first product for each ProductNo.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }
            return list;
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 将逗号分隔的编号转为带引号的SQL列表
        /// </summary>
        private static string ToSqlInList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string id in ids.Split(','))
            {
                // Spaces are trimmed before quotes so that " 'B02' " loses both: the reverse order
                // would stop at the leading space and keep the quotes.
                string item = id.Trim().Trim('\'');
                if (item.Length > 0)
                {
                    items.Add("'" + SqlEscape(item) + "'");
                }
            }
            // Items are joined without spaces, for example 'A01','B02'.
            return string.Join(",", items);
        }
    }
}
