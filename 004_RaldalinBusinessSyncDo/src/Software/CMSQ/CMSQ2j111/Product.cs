/*
 * Gathers up to 40 product records from the software's ptype table that need uploading and maps
 * them to ProductInfo. Two copies of one SELECT template are sent as a single batch. The first
 * finds products never uploaded or deleted, and the second finds uploaded products whose code or
 * prices have changed. Both result tables go through the same mapping, and any product number that
 * is already in the list is skipped.
 */
namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQ2j111
{
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// 商品业务
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 查询需要同步的软件商品
        /// </summary>
        /// <param name="db">数据库操作接口</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // When no database is supplied, the software database from DatabaseContext is used.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sqlPclassFilter = "";
            // When the shop has product class ids, only products whose parid is listed in
            // EcShopProductClass are kept; the ids themselves are not put into the SQL.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlPclassFilter = string.Format(" and a.parid in(select ProductClassid from EcShopProductClass)");
            }

            // New products are those whose typeid appears neither in EcShopSyncUpLoadProducts nor
            // in EcShopSyncUpLoadProducts_SyncDelete.
            string typeFilter = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))"; ;
            // Changed products are those whose uploaded row differs from the current ptype row.
            // The stored Price is compared with preprice4, PrePrice4 with preprice5 and PrePrice5
            // with preprice6, which matches the field mapping below.
            string typeFilter2 = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // The template keeps leaf products (soncount=0) that are not deleted and not typeid
            // '00000', at most 20 per query, ordered by usercode. isnull turns missing prices and
            // unit rates into 0. The trailing space after usercode keeps the second appended
            // SELECT separated from the first.
            string sql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> pis = new List<ProductInfo>();
            // The combined batch returns two tables: Tables[0] holds the new products and
            // Tables[1] holds the changed products.
            DataSet ds = db.GetDataSet(string.Format(sql, typeFilter, sqlPclassFilter) + string.Format(sql, typeFilter2, sqlPclassFilter));
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                // The price columns are shifted here: preprice5 and preprice6 become PrePrice4 and
                // PrePrice5.
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice6"].ToString());
                // Price levels 6 to 10 have no source column and are always zero.
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // The main Price comes from preprice4, not from a PrePrice slot.
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dt.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Products are de-duplicated by ProductNo, so a later row with the same usercode
                // is dropped.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            // Changed products are mapped exactly like new ones.
            DataTable dtDV = ds.Tables[1];
            for (int i = 0; i < dtDV.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dtDV.Rows[i]["typeid"].ToString();
                pi.ProductNo = dtDV.Rows[i]["usercode"].ToString();
                pi.ProductName = dtDV.Rows[i]["fullname"].ToString();
                pi.Area = dtDV.Rows[i]["area"].ToString();
                pi.PComment = dtDV.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dtDV.Rows[i]["preprice4"].ToString());
                pi.Standard = dtDV.Rows[i]["Standard"].ToString();
                pi.Type = dtDV.Rows[i]["type"].ToString();
                pi.Unit = dtDV.Rows[i]["unit1"].ToString();
                pi.BigUnit = dtDV.Rows[i]["unit2"].ToString();
                pi.UnitRate = dtDV.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dtDV.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dtDV.Rows[i]["BarCode"].ToString();
                pi.PYCode = dtDV.Rows[i]["namepy"].ToString();
                pi.ShortName = dtDV.Rows[i]["name"].ToString();
                // The ProductNo check spans both tables, so a changed product whose usercode
                // matches a new one from Tables[0] is not added.
                if (!pis.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            return pis;
        }
    }
}
