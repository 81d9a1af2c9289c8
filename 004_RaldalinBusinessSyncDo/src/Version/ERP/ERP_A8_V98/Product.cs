/*
 * Builds the list of ERP products that still need to be pushed to the online shop, overriding the
 * ERP_A8_V97 product sync. One batch of two SQL statements reads up to 20 products that were never
 * uploaded and never deleted from the upload tables, and up to 20 uploaded products whose code,
 * prices and, for one key pair, name or standard now differ from the recorded upload. Each row
 * becomes a ProductInfo, and one extra query per product fills in its unit names and rates. Rows
 * from the first result set come first, and a product number already in the list is not added
 * again.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V98
{
    public class Product : Raldalin.Business.SyncDo.Version.ERP.ERP_A8_V97.Product
    {
        /// <summary>
        /// Returns at most 40 products per call, because each of the two queries is capped at 20
        /// rows and de-duplication can only shrink that. si must not be null, since its fields are
        /// read without a check.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the database from DatabaseContext.GetSoftDB, so callers may
            // pass null.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string classtwo = "";
            // A non-empty si.productclassids only switches the class filter on. The ids themselves
            // are not used: the SQL limits a.parid to whatever ProductClassid values are in
            // EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                classtwo = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            string composeWhere = "";
            // Name and standard changes count as updates only when both the shop's AppKey and
            // AppSecret equal the literal pair checked here. Otherwise only the code and price
            // differences are compared.
            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
            {
                // The fragment ends in "or" because it is pasted directly before the usercode
                // comparison inside sql2's parentheses, so it chains into that condition list.
                composeWhere = " c.ProductName!=a.fullname or   c.Standard!=a.Standard or";
            }
            else
            {
                composeWhere = "";
            }

            /*筛选没有同步到电商平台的产品  XX表  其中有同步过的产品 只是在后台删除了  删除在临时表中 所以要在这里做筛选*/
            string sql1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";


            /*筛选产品中商品是否已经同步过的所有需要更新到电商平台的产品名称，productno 条码  市场价 成本价 零售价  批发价1至10是否修改(除过第0个)
             */
            string sql2 = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (" + composeWhere + @" c.productno!=a.usercode 
or c.Mktprice!=d.TopSalePrice or c.CostPrice!=d.PreBuyPrice1 or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2
or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7
or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)
            ";



            // Shared template for both statements. {0} receives sql1 or sql2, and {1} receives the
            // class filter, which begins with "and" so it can follow directly or stay empty. Only
            // non-deleted leaf products (soncount=0) on their default-unit price row are read,
            // ordered by usercode, and ISNULL turns missing prices into 0.
            string sql = @"
select  top 20 a.usercode,a.typeid,a.fullname,ISNULL(d.TopSalePrice,0) AS Mktprice,isnull(d.PreBuyPrice1,0) as CostPrice,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and d.IsDefaultUnit=1 and 
a.deleted=0 and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ;";

            // ProductNo is the key used to keep one entry per product in this list.
            List<ProductInfo> items = new List<ProductInfo>();

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();

            /*
             * 第一：查找EcShopSyncUpLoadProducts同步表中没有已存在的产品
             * 第二：查看ptype表中的产品名称，市场价，成本价，零售价，批发价1至10是否修改
             */

            ds = db.GetDataSet(string.Format(sql, sql1, classtwo) + ";" + string.Format(sql, sql2, classtwo));

            // Both formatted statements are sent as one batch joined by ";". Tables[0] therefore
            // holds products that were never uploaded and Tables[1] holds changed ones, and the
            // code below indexes both.
            dt = ds.Tables[0];
            // An empty first result set is not an error, and processing still moves on to the
            // changed products.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    // typeid is the ERP key used for the unit lookup below. usercode becomes
                    // ProductNo, which is what de-duplication compares.
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.Area = dt.Rows[i]["area"].ToString();
                    pi.PComment = dt.Rows[i]["comment"].ToString();
                    // Prices are read as strings and converted with ConvertHelper.ToDecimal.
                    // Because of the ISNULL defaults in the query, a missing price arrives as "0".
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
                    // Reads this product's units sorted by rate, smallest first. Single quotes in
                    // typeid are doubled so the value stays inside the quoted SQL literal. The
                    // WHERE on y.PtypeID keeps only units that have a matching extension row.
                    DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt.Rows[i]["typeid"].ToString().Replace("'", "''") + "' order by y.rate ");
                    // Defaults for products with fewer than four units are an empty name and a
                    // rate of "0".
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    // Units are mapped by position after sorting. For example, rates 1, 12 and 144
                    // give Unit from row 0, BigUnit with rate 12 and BigUnit2 with rate 144, while
                    // BigUnit3 keeps "" and "0". The base unit's own rate is not stored, and any
                    // row after the fourth is ignored.
                    if (dtUnit != null && dtUnit.Rows.Count > 0)
                    {
                        if (dtUnit.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 2)
                        {
                            pi.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                            pi.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 1)
                        {
                            pi.Unit = dtUnit.Rows[0]["fullname"].ToString();
                        }
                    }

                    // EntryCode is stored as the barcode and name as the short name, alongside
                    // fullname as ProductName.
                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();
                    // Keeps the first entry for a product number, so a repeated usercode within
                    // the same result set is also dropped.
                    if (!items.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        items.Add(pi);
                    }
                }
            }

            // Changed products are mapped exactly like the new ones above. A product number
            // already taken from Tables[0] is skipped, so the entry for the product that was never
            // uploaded wins.
            DataTable dt1 = ds.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt1.Rows[i]["fullname"].ToString();
                    pi.Area = dt1.Rows[i]["area"].ToString();
                    pi.PComment = dt1.Rows[i]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice10"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["RetailPrice"].ToString());
                    pi.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["CostPrice"].ToString());
                    pi.MktPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["Mktprice"].ToString());
                    pi.Standard = dt1.Rows[i]["Standard"].ToString();
                    pi.Type = dt1.Rows[i]["type"].ToString();
                    // This is the same per-product unit lookup, ordered by rate, with single
                    // quotes doubled.
                    DataTable dtUnit = db.GetDataTable("SELECT x.fullname,y.rate FROM PType_Units x LEFT JOIN PType_Units_Ext y ON x.UnitsId=y.UnitsId WHERE y.PtypeID='" + dt1.Rows[i]["typeid"].ToString().Replace("'", "''") + "' order by y.rate ");
                    pi.Unit = "";
                    pi.BigUnit = "";
                    pi.BigUnit2 = "";
                    pi.BigUnit3 = "";
                    pi.UnitRate = "0";
                    pi.UnitRate2 = "0";
                    pi.UnitRate3 = "0";
                    if (dtUnit != null && dtUnit.Rows.Count > 0)
                    {
                        if (dtUnit.Rows.Count >= 4)
                        {
                            pi.BigUnit3 = dtUnit.Rows[3]["fullname"].ToString();
                            pi.UnitRate3 = dtUnit.Rows[3]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 3)
                        {
                            pi.BigUnit2 = dtUnit.Rows[2]["fullname"].ToString();
                            pi.UnitRate2 = dtUnit.Rows[2]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 2)
                        {
                            pi.BigUnit = dtUnit.Rows[1]["fullname"].ToString();
                            pi.UnitRate = dtUnit.Rows[1]["rate"].ToString();
                        }
                        if (dtUnit.Rows.Count >= 1)
                        {
                            pi.Unit = dtUnit.Rows[0]["fullname"].ToString();
                        }
                    }

                    pi.BarCode = dt1.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt1.Rows[i]["PyCode"].ToString();
                    pi.ShortName = dt1.Rows[i]["name"].ToString();
                    // Skips product numbers already listed from either result set.
                    if (!items.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        items.Add(pi);
                    }
                }
            }

            // The list is empty when no product is new or changed under the filters above.
            return items;
        }
    }
}
