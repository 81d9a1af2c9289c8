/*
 * Collects up to 40 products from the ptype table for upload to the shop. Up to 20 have never been
 * uploaded, and up to 20 have a code or price that differs from the copy stored in
 * EcShopSyncUpLoadProducts. Both SELECTs come from one template and run as a single batch. They
 * fill two tables that are mapped to ProductInfo the same way. When the shop has product classes
 * set, both SELECTs are limited to those classes, and a product number is never added twice.
 */
using System.Collections.Generic;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2jj110
{
    public class Product : Base.BaseProduct
    {

        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> Sync_Products(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // Falls back to the software database when the caller passes no connection.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string parid = "";
            // The leading " and" lets this clause follow the main filter; with no classes set it
            // stays empty and no class restriction applies.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                parid = " and a.parid in(select ProductClassid from EcShopProductClass)"; //只同步当前设置商品分类了的商品
            }
            // New products are those not yet in the upload table and not in the sync-delete table,
            // so products recorded there are not offered again.
            string filter0 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed products are already uploaded, but the stored code or a stored price differs
            // from the current one. The pairing matches the mapping below: for example, stored
            // Price is compared with preprice4 and stored PrePrice4 with preprice5.
            string filter1 = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // {0} takes the new or changed filter and {1} the optional class clause. Each SELECT
            // returns at most 20 rows ordered by usercode and skips deleted records, records with
            // children and typeid '00000'.
            string sql = "select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,\r\nisnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment \r\nfrom ptype a \r\nwhere a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> products = new List<ProductInfo>();
            // The two formatted SELECTs are joined into one batch, so Tables[0] holds new products
            // and Tables[1] holds changed ones, in that order.
            DataSet ds = db.GetDataSet(string.Format(sql, filter0, parid) + string.Format(sql, filter1, parid));
            DataTable dt = ds.Tables[0];
            for (int product_schedule = 0; product_schedule < dt.Rows.Count; product_schedule++)
            {

                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[product_schedule]["typeid"].ToString();
                pi.ProductNo = dt.Rows[product_schedule]["usercode"].ToString();
                pi.ProductName = dt.Rows[product_schedule]["fullname"].ToString();
                pi.Area = dt.Rows[product_schedule]["area"].ToString();
                pi.PComment = dt.Rows[product_schedule]["comment"].ToString();
                // Cost price, PrePrice6 to PrePrice10 and BigUnit2 are not read from ptype and are
                // set to zero or empty.
                pi.CostPrice = 0;
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice3"].ToString());
                // The prices shift by one: preprice5 and preprice6 fill PrePrice4 and PrePrice5,
                // and preprice4 becomes the main Price below.
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[product_schedule]["preprice4"].ToString());
                pi.Standard = dt.Rows[product_schedule]["Standard"].ToString();
                pi.Type = dt.Rows[product_schedule]["type"].ToString();
                pi.Unit = dt.Rows[product_schedule]["unit1"].ToString();
                pi.BigUnit = dt.Rows[product_schedule]["unit2"].ToString();
                pi.BigUnit2 = "";
                // Unit rates stay strings; the query already turns NULL into 0.
                pi.UnitRate = dt.Rows[product_schedule]["UnitRate1"].ToString();
                pi.UnitRate2 = dt.Rows[product_schedule]["UnitRate2"].ToString();
                pi.BarCode = dt.Rows[product_schedule]["BarCode"].ToString();
                pi.PYCode = dt.Rows[product_schedule]["namepy"].ToString();
                pi.ShortName = dt.Rows[product_schedule]["name"].ToString();
                // The first row with a given ProductNo wins. New products are added first, so a
                // code found in both tables, say "A01", keeps its Tables[0] version.
                if (!products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    products.Add(pi);
                }
            }
            // Changed products are mapped exactly like new ones above; any change to one mapping
            // must be mirrored in the other.
            DataTable dt1 = ds.Tables[1];
            for (int product_schedule = 0; product_schedule < dt1.Rows.Count; product_schedule++)
            {

                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt1.Rows[product_schedule]["typeid"].ToString();
                pi.ProductNo = dt1.Rows[product_schedule]["usercode"].ToString();
                pi.ProductName = dt1.Rows[product_schedule]["fullname"].ToString();
                pi.Area = dt1.Rows[product_schedule]["area"].ToString();
                pi.PComment = dt1.Rows[product_schedule]["comment"].ToString();
                pi.CostPrice = 0;
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt1.Rows[product_schedule]["preprice4"].ToString());
                pi.Standard = dt1.Rows[product_schedule]["Standard"].ToString();
                pi.Type = dt1.Rows[product_schedule]["type"].ToString();
                pi.Unit = dt1.Rows[product_schedule]["unit1"].ToString();
                pi.BigUnit = dt1.Rows[product_schedule]["unit2"].ToString();
                pi.BigUnit2 = "";
                pi.UnitRate = dt1.Rows[product_schedule]["UnitRate1"].ToString();
                pi.UnitRate2 = dt1.Rows[product_schedule]["UnitRate2"].ToString();
                pi.BarCode = dt1.Rows[product_schedule]["BarCode"].ToString();
                pi.PYCode = dt1.Rows[product_schedule]["namepy"].ToString();
                pi.ShortName = dt1.Rows[product_schedule]["name"].ToString();
                // A changed product is skipped when a new product with the same code was already
                // added.
                if (!products.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    products.Add(pi);
                }
            }
            return products;
        }

    }
}
