/*
 * Reads up to twenty products that have never been uploaded and up to twenty whose uploaded copy
 * no longer matches the ptype table. It maps both result sets onto ProductInfo objects and returns
 * them as one list with no repeated product number. Both queries come from one SQL template and
 * run as a single batch, so the first result table holds the new products and the second the
 * changed ones. Everything else comes from BaseProduct; only this step is overridden.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ130
{
    public class Product : Raldalin.Business.SyncDo.Software.CMSQ.Base.BaseProduct
    {
        /// <summary>
        /// 同步全部商品
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db,ShopInfo si)
        {
            // A null database falls back to DatabaseContext.GetSoftDB, so callers may pass null.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            string classstr = "";
            // Only whether productclassids is empty is tested. When it is not empty, the class ids
            // come from the EcShopProductClass table, not from the string itself.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                classstr = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // First filter: products whose typeid is in neither the uploaded-products table nor
            // the sync-delete table.
            string strWhere1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))";
            // Second filter: products already uploaded whose stored product number or any of six
            // prices differs from the current ptype row. The stored PrePrice4 and PrePrice5 are
            // compared with preprice5 and preprice6, the same shift used when mapping below.
            string strWhere2 = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // {0} takes one of the two filters and {1} the optional class filter. The top 20 limit
            // applies to each query on its own. isnull turns missing prices and unit rates into 0,
            // but refprice is not wrapped.
            string strsql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.refprice,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> arr_product = new List<ProductInfo>();
            // Formatting the template twice and joining the results gives one batch of two SELECT
            // statements. The DataSet is therefore read as exactly two tables, at index 0 and 1.
            DataSet dss = db.GetDataSet(string.Format(strsql, strWhere1, classstr) + string.Format(strsql, strWhere2, classstr));
            DataTable sql_table1 = dss.Tables[0];
            for (int i = 0; i < sql_table1.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = sql_table1.Rows[i]["typeid"].ToString();
                pi.ProductNo = sql_table1.Rows[i]["usercode"].ToString();
                pi.ProductName = sql_table1.Rows[i]["fullname"].ToString();
                pi.Area = sql_table1.Rows[i]["area"].ToString();
                pi.PComment = sql_table1.Rows[i]["comment"].ToString();
                // A NULL in a column without isnull comes back as DBNull, whose ToString gives an
                // empty string.
                pi.CostPrice = ConvertHelper.ToDecimal(sql_table1.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice3"].ToString());
                // PrePrice4 and PrePrice5 take preprice5 and preprice6, while preprice4 feeds
                // Price below. This keeps the mapping in line with the comparison in the second
                // filter.
                pi.PrePrice4 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice6"].ToString());
                // Levels six to ten have no source column and are always zero.
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice4"].ToString());
                pi.Standard = sql_table1.Rows[i]["Standard"].ToString();
                pi.Type = sql_table1.Rows[i]["type"].ToString();
                pi.Unit = sql_table1.Rows[i]["unit1"].ToString();
                pi.BigUnit = sql_table1.Rows[i]["unit2"].ToString();
                pi.UnitRate = sql_table1.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = sql_table1.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = sql_table1.Rows[i]["BarCode"].ToString();
                pi.PYCode = sql_table1.Rows[i]["namepy"].ToString();
                pi.ShortName = sql_table1.Rows[i]["name"].ToString();

                // Duplicates are matched by ProductNo, not ProductID. Because the new-products
                // table is read first, its row wins over a changed row with the same number. For
                // example, 20 new and 20 changed rows with one usercode shared between them yield
                // 39 products.
                if (!arr_product.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    arr_product.Add(pi);
                }
            }
            // The second table holds the changed products and is mapped field by field in the same
            // way.
            DataTable sql_table2 = dss.Tables[1];
            for (int i = 0; i < sql_table2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = sql_table2.Rows[i]["typeid"].ToString();
                pi.ProductNo = sql_table2.Rows[i]["usercode"].ToString();
                pi.ProductName = sql_table2.Rows[i]["fullname"].ToString();
                pi.Area = sql_table2.Rows[i]["area"].ToString();
                pi.PComment = sql_table2.Rows[i]["comment"].ToString();
                pi.CostPrice = ConvertHelper.ToDecimal(sql_table2.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(sql_table2.Rows[i]["preprice4"].ToString());
                pi.Standard = sql_table2.Rows[i]["Standard"].ToString();
                pi.Type = sql_table2.Rows[i]["type"].ToString();
                pi.Unit = sql_table2.Rows[i]["unit1"].ToString();
                pi.BigUnit = sql_table2.Rows[i]["unit2"].ToString();
                pi.UnitRate = sql_table2.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = sql_table2.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = sql_table2.Rows[i]["BarCode"].ToString();
                pi.PYCode = sql_table2.Rows[i]["namepy"].ToString();
                pi.ShortName = sql_table2.Rows[i]["name"].ToString();

                // A changed product is skipped when its ProductNo already came from the first
                // table or from earlier in this one.
                if (!arr_product.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    arr_product.Add(pi);
                }
            }
            // Insertion order is kept: new products sorted by usercode, then changed products
            // sorted by usercode.
            return arr_product;
        }
    }
}
