/*
 * Builds the list of products to push to the shop from the ptype table. One SQL batch returns two
 * result sets, each capped at 20 rows: products never uploaded, and products whose user code or
 * prices differ from the copy recorded at upload. Rows from both sets are mapped onto ProductInfo
 * in the same way and gathered into one list. Any row whose product number is already in the list
 * is skipped, so the first occurrence wins and new products take precedence over changed ones.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ120
{
    /// <summary>
    /// 商品
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 同步商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null database falls back to the software database, so callers may pass null.
            if (db == null) db = DatabaseContext.GetSoftDB();

            // Stays empty unless the shop has product classes set. The condition only checks
            // whether si.productclassids has a value; the class list itself is read from the
            // EcShopProductClass table.
            string productclassids = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            //未同步过则全部查询;修改的则查询;被删除的无须同步
            string where_new = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))";
            // A product counts as changed when its user code or any compared price differs from
            // the row recorded at upload. The pairs follow the same mapping used below, for
            // example the stored Price against preprice4 and the stored PrePrice4 against
            // preprice5.
            string where_update = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";

            // The template keeps only leaf, undeleted products other than typeid '00000' and
            // orders them by user code. It wraps prices and unit rates in isnull so missing values
            // read as 0. The {0} slot takes the new or changed condition, and {1} takes the
            // optional class filter.
            string sql = "select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.refprice,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,\r\nisnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment \r\nfrom ptype a \r\nwhere a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";

            List<ProductInfo> basedatainfo = new List<ProductInfo>();

            // Formatting the template twice and concatenating the results yields one batch with
            // two SELECTs. The DataSet therefore holds new products in Tables[0] and changed
            // products in Tables[1], so one call returns at most 40 products, fewer after
            // duplicates are dropped.
            DataSet ds = db.GetDataSet(string.Format(sql, where_new, productclassids) + string.Format(sql, where_update, productclassids));

            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                // Price levels are shifted: preprice5 and preprice6 fill PrePrice4 and PrePrice5,
                // preprice4 becomes Price below, and PrePrice6 to PrePrice10 are always zero.
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                // Unit rates are kept as strings; the isnull in the query makes them "0" rather
                // than empty when unset.
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dt.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();

                // The check runs over the shared list, so it also drops repeated user codes within
                // the same result set.
                if (!basedatainfo.Exists(x => x.ProductNo == pi.ProductNo))//千万不能删，不删则报主键冲突
                {
                    basedatainfo.Add(pi);
                }
            }

            // Changed products go through the same mapping. Because basedatainfo already holds the
            // new products, a user code present in both sets keeps the entry from Tables[0].
            DataTable dt1 = ds.Tables[1];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                pi.ProductName = dt1.Rows[i]["fullname"].ToString();
                pi.Area = dt1.Rows[i]["area"].ToString();
                pi.PComment = dt1.Rows[i]["comment"].ToString();
                pi.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice4"].ToString());
                pi.Standard = dt1.Rows[i]["Standard"].ToString();
                pi.Type = dt1.Rows[i]["type"].ToString();
                pi.Unit = dt1.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt1.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dt1.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt1.Rows[i]["namepy"].ToString();
                pi.ShortName = dt1.Rows[i]["name"].ToString();

                if (!basedatainfo.Exists(x => x.ProductNo == pi.ProductNo))//千万不能删，不删则报主键冲突
                {
                    basedatainfo.Add(pi);
                }

            }
            // An empty list means nothing is new or changed under the current filters.
            return basedatainfo;
        }
    }
}
