/*
 * Declares Config and Order that inherit the CMSQ135 types unchanged, and a Product that gathers
 * products for upload. It reads up to twenty never-uploaded products and up to twenty uploaded
 * products whose number or prices have since changed in ptype. Both queries come from one SQL
 * template and run as a single batch, giving two result tables. Each row becomes a ProductInfo,
 * and the list keeps only the first product seen for each product number.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ140
{
    /// <summary>
    /// Inherits all configuration behaviour from CMSQ135 unchanged.
    /// </summary>
    public class Config : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135.Config
    {
    }
    /// <summary>
    /// Inherits all order behaviour from CMSQ135 unchanged.
    /// </summary>
    public class Order : Raldalin.Business.SyncDo.Software.CMSQ.CMSQ135.Order
    {
    }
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
            // Only whether productclassids is empty is tested. When it is set, the class ids come
            // from the EcShopProductClass table, not from the string.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                classstr = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // First filter: products whose typeid is in neither the uploaded-products table nor
            // the sync-delete table.
            string strWhere1 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))";
            // Second filter: uploaded products whose stored number or any of six prices differs
            // from ptype. The stored PrePrice4 and PrePrice5 are matched against preprice5 and
            // preprice6.
            string strWhere2 = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // {0} takes a filter and {1} the optional class filter. The top 20 limit applies per
            // query. isnull turns missing prices and unit rates into 0, but refprice is not
            // wrapped.
            string strsql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.refprice,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> arr_product = new List<ProductInfo>();
            // The two formatted SELECT statements are joined into one batch, so the DataSet is
            // read as two tables, at index 0 and 1.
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
                // A NULL in a column without isnull gives DBNull, whose ToString is an empty
                // string.
                pi.CostPrice = ConvertHelper.ToDecimal(sql_table1.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(sql_table1.Rows[i]["preprice3"].ToString());
                // PrePrice4 and PrePrice5 take preprice5 and preprice6, while preprice4 becomes
                // Price. This matches the shift used in the second filter.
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
                // BigUnit2 is always empty because the query selects no second large-unit column.
                pi.BigUnit2 = "";
                pi.UnitRate = sql_table1.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = sql_table1.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = sql_table1.Rows[i]["BarCode"].ToString();
                pi.PYCode = sql_table1.Rows[i]["namepy"].ToString();
                pi.ShortName = sql_table1.Rows[i]["name"].ToString();

                // Duplicates are matched by ProductNo, and the first row seen wins. For example,
                // 20 new and 20 changed rows sharing one usercode give 39 products.
                if (!arr_product.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    arr_product.Add(pi);
                }
            }
            // The second table holds the changed products and is mapped the same way as the first.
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
                pi.BigUnit2 = "";
                pi.UnitRate = sql_table2.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = sql_table2.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = sql_table2.Rows[i]["BarCode"].ToString();
                pi.PYCode = sql_table2.Rows[i]["namepy"].ToString();
                pi.ShortName = sql_table2.Rows[i]["name"].ToString();

                // A changed product is dropped if its ProductNo is already in the list from either
                // table.
                if (!arr_product.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    arr_product.Add(pi);
                }
            }
            // The list holds new products by usercode, followed by changed products by usercode.
            return arr_product;
        }
    }
}
