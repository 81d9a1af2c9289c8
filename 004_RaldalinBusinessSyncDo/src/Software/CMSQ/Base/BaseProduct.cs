/*
 * Reads product, price, stock and product-class rows from the ptype, price, btype, GoodsStocks and
 * Stock tables and maps them into ProductInfo, GoodsInfo, PriceTrack and ProductClassInfo lists.
 * The Sync_ methods compare live rows against EcShop* tables holding earlier product, price and
 * stock values, and return small batches (TOP 20 or TOP 50) of new, changed or removed items. The
 * paged Get* methods configure the IQuery interface of the passed db (page size, select, filters,
 * sort) and then call GetResultToTable, so every builder call has to come before that call. Both
 * promotional-price methods return null.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.CMSQ.Base
{
    /// <summary>
    /// Overrides the generic product-sync base. Most Sync_ methods fall back to
    /// DatabaseContext.GetSoftDB() when db is null, but the paged and class methods use db as
    /// given, so it must be non-null and implement IQuery.
    /// </summary>
    public class BaseProduct : Business.SyncDo.Software.BaseProduct
    {
        #region 重写超类方法

        /// <summary>
        /// Always returns null rather than an empty list, so callers must null-check before
        /// iterating.
        /// </summary>
        public override List<Models.Model.CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            return null;
        }
        /// <summary>
        /// Also returns null instead of a list. Only deletions of tracked prices are produced, by
        /// Sync_DelPriceTrack.
        /// </summary>
        public override List<Models.Model.PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            return null;
        }
        /// <summary>
        /// SQL管家婆没有记录单价记录明细功能。所以用找不到相应的基础档案来判断是否已经被删除
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<Models.Model.PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db is replaced by the default software database, so callers may pass null
            // here.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            List<Models.Model.PriceTrack> ls = new List<Models.Model.PriceTrack>();
            // Selects tracked (btypeid, ptypeid) pairs from EcShopPriceTrack that have no row left
            // in Price. ptype and btype are left-joined, so a pair whose product or unit record is
            // gone still appears, with usercode and busercode as NULL, which ToString turns into
            // "". At most 20 distinct rows come back per call.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT TOP 1 1
                    FROM Price a  
                    WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID)
                ";
            DataTable dt = db.GetDataTable(sql);
            // A null table or zero rows leaves ls empty, so the method returns an empty list,
            // never null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Models.Model.PriceTrack pt = new Models.Model.PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    // Stypeid is copied here but not in GetSoftSynchronizPriceTrack, which builds
                    // the same type from the Price table.
                    pt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    // The unit is fixed to id "0", rate "1" and a single base unit name, because
                    // these rows carry no unit information.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!ls.Contains(pt))
                    {
                        ls.Add(pt);
                    }
                }
            }
            return ls;
        }
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string strFilter = "";
            // When the shop has any product class ids, only products whose parent class appears in
            // EcShopProductClass are returned. The ids in si.productclassids are not used in the
            // SQL, only whether they are empty. si must be non-null here.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                strFilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New products are those whose typeid appears in neither the uploaded-products table
            // nor the sync-delete table.
            string upSQL = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed products are those already uploaded whose stored code or prices differ from
            // ptype. The column pairing matches the mapping below: Price↔preprice4,
            // PrePrice1..3↔preprice1..3, PrePrice4↔preprice5 and PrePrice5↔preprice6. For example,
            // a stored Price of 10 against a current preprice4 of 12 puts the product in this set.
            string updataSQL = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // The template takes the selection condition as {0} and the optional class filter as
            // {1}. Each use returns at most 20 active leaf products (deleted=0, soncount=0, typeid
            // not '00000'), ordered by usercode.
            string oldsql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.refprice,a.unit2,a.unit3,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.UnitRate2,0) as UnitRate2,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> ls = new List<ProductInfo>();

            // Both SELECT statements are concatenated into one batch, so the DataSet holds two
            // tables. Tables[0] holds new products and Tables[1] holds changed ones, so one call
            // can return up to 40 rows.
            DataSet ds = db.GetDataSet(string.Format(oldsql, upSQL, strFilter) + string.Format(oldsql, updataSQL, strFilter));

            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();
                // CostPrice comes from refprice. Every price passes through
                // ConvertHelper.ToDecimal on the string form, and the isnull(...,0) in the SQL
                // keeps NULL prices from arriving as "".
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["refprice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                // The ptype price columns are shifted: preprice5 feeds PrePrice4 and preprice6
                // feeds PrePrice5, because preprice4 is used as the main Price. PrePrice6 to
                // PrePrice10 have no source and are set to 0.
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
                pi.BigUnit2 = dt.Rows[i]["unit3"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dt.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Rows are de-duplicated by ProductNo. A product code already added from an
                // earlier row, including from the new-products table, is skipped.
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            // Changed products are mapped the same way. A code already returned as new is not
            // added a second time.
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
                pi.BigUnit2 = dt1.Rows[i]["unit3"].ToString();
                pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                pi.UnitRate2 = dt1.Rows[i]["UnitRate2"].ToString();
                pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt1.Rows[i]["namepy"].ToString();
                pi.ShortName = dt1.Rows[i]["name"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }
        /// <summary>
        /// 未启用商品条码功能，删除商品，推送此方法
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null) { db = DatabaseContext.GetSoftDB(); }

            // Returns up to 20 products that still exist and are active in ptype but whose typeid
            // is listed in the sync-delete table. Unlike Sync_Products, it takes no class filter
            // and maps neither CostPrice nor the third unit.
            string strsql = @"
            select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
            isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,
            a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
            from ptype a 
            where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            DataTable dt = db.GetDataTable(strsql);
            List<ProductInfo> ls = new List<ProductInfo>();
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
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }
        /// <summary>
        /// Price-only variant of Sync_Products. It returns products already uploaded whose prices
        /// are either not yet in the price-upload table or differ from it, mapping only ids, name,
        /// barcode and prices.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string strFilter = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                strFilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Products not yet recorded in EcShopSyncUpLoadProductsPrice count as new for price
            // sync.
            string upSQL = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Uses the same price pairing as Sync_Products (PrePrice4↔preprice5,
            // PrePrice5↔preprice6) but does not compare the product code.
            string updataSQL = "a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // Restricts both batches to products already present in EcShopSyncUpLoadProducts, so
            // prices are only produced for products that were synced as products first.
            string oldsql = @"select top 20 a.typeid,a.usercode,a.fullname, isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.BarCode
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";
            List<ProductInfo> ls = new List<ProductInfo>();
            // Runs both templates as one batch. Tables[0] holds products new to price sync and
            // Tables[1] holds products with changed prices, each up to 20 rows.
            DataSet ds = db.GetDataSet(string.Format(oldsql, upSQL, strFilter) + string.Format(oldsql, updataSQL, strFilter));

            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            DataTable dt1 = ds.Tables[1];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                pi.ProductName = dt1.Rows[i]["fullname"].ToString();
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
                pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            // Returns the active leaf products for an explicit id list, with no TOP limit. An
            // empty value or "-1" means no id filter, so every active leaf product is returned.
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            string strFilter = "";
            // ptypeids is a comma-separated list. Entries may be wrapped in single quotes, which
            // are removed.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                string[] ids = ptypeids.Split(',');
                StringBuilder names = new StringBuilder();
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i].Trim();
                    // A quoted entry is unwrapped and doubled quotes are collapsed. For example,
                    // "'01', '0''2'" gives the ids "01" and "0'2". An entry shorter than two
                    // characters or not quoted on both sides is used as trimmed.
                    if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    {
                        id = id.Substring(1, id.Length - 2).Replace("''", "'");
                    }
                    if (names.Length > 0)
                    {
                        names.Append(",");
                    }
                    // Each id is bound as its own parameter, @ptypeid0, @ptypeid1 and so on, on
                    // the same db object. The parameters must be registered before GetDataTable
                    // runs the statement that names them.
                    names.Append("@ptypeid" + i);
                    (db as IQuery).AddInParam("ptypeid" + i, id);
                }
                // For two ids the filter reads "and  a.typeid in (@ptypeid0,@ptypeid1)", appended
                // after the fixed conditions.
                strFilter = "and  a.typeid in (" + names.ToString() + ")";
            }

            string oldsql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0  and a.typeid!='00000' 
   " + strFilter + " order by a.usercode ";

            DataTable dt = db.GetDataTable(oldsql);
            List<ProductInfo> ls = new List<ProductInfo>();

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
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        /// <summary>
        /// Lists uploaded products that must be removed: those whose ptype row is now deleted, and
        /// those whose typeid no longer matches any leaf row other than '00000', for example a
        /// product that gained child items.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            List<ProductInfo> ls = new List<ProductInfo>();
            try
            {
                // Returns at most 50 rows per call, reading ProductID and ProductNo from the
                // upload table itself, since ptype may no longer have them.
                DataTable dt = db.GetDataTable(@"select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and typeid!='00000')");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        ls.Add(pi);
                    }
                }
            }
            catch (Exception e1)
            {
                // Any failure is logged as a sync error and swallowed. The caller then receives
                // whatever was collected before the failure, possibly an empty list, but never
                // null.
                var Log = LogHelper.GetLogger();
                Log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                Log.Content.AppendNewLine(e1.Message);
                Log.WriteLog(LogType.SyncError);
            }
            return ls;
        }

        /// <summary>
        /// 获取管家婆软件盘库的商品
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null) { db = DatabaseContext.GetSoftDB(); }
            (db as IQuery).PageSize = 100;
            // As in Sync_Products, the class restriction depends only on whether the shop has
            // class ids and reads the allowed classes from EcShopProductClass.
            string strFilter = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                strFilter = " and p.parid in(select ProductClassid from EcShopProductClass)";
            }
            // The union has three parts. First, summed stock per uploaded active leaf product and
            // warehouse, where no EcShopSyncProductStockCounts row holds that same total. Second,
            // recorded nonzero counts with no stock row left, reported as 0. Third, recorded
            // nonzero counts whose stock row now has Qty 0, also reported as 0. For example, a
            // recorded 5 with current rows summing to 3 yields 3, and a recorded 5 with the rows
            // gone yields 0.
            string spName = @"
            SELECT  TOP 50  p.TypeID as Typeid, P.UserCode, P.FullName, GD.KtypeId, SK.UserCode AS KUserCode,
                    SK.FullName AS KFullName,sum(GD.Qty) as Qty
            FROM    GoodsStocks GD
                    JOIN dbo.Stock SK ON SK.TypeID = gd.KtypeId
                    JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
                    JOIN dbo.EcShopSyncUpLoadProducts EP ON GD.PtypeId = EP.PtypeID
                    LEFT JOIN EcShopSyncProductStockCounts EC ON GD.KtypeId = EC.KtypeID
                                                                 AND GD.PtypeId = ec.PtypeID
                                                                 AND (
                                                                 select SUM(qty) from GoodsStocks TGD
                                                                 where TGD.PtypeId=GD.PtypeId and TGD.KtypeId=GD.KtypeId                                                     
                                                                 ) = ec.Qty
            WHERE   P.deleted = 0
                    {0}
                    AND p.soncount = 0
                    AND ec.PtypeID IS NULL
            Group By P.typeId,P.UserCode,P.FullName,GD.KtypeID,SK.UserCode,SK.FullName
            UNION ALL
            SELECT EC.PtypeID AS Typeid,ec.ProductNo AS UserCode,EC.ProductName AS FullName,
            EC.KtypeID,EC.KUserCode,EC.KFullName,0 AS Qty FROM  EcShopSyncProductStockCounts  EC
            LEFT JOIN dbo.GoodsStocks GD ON EC.PtypeID = GD.PtypeId AND EC.KtypeID = GD.KtypeId
            WHERE GD.PtypeId IS NULL AND EC.Qty<>0
            UNION ALL
            SELECT EC.PtypeID AS Typeid,ec.ProductNo AS UserCode,EC.ProductName AS FullName,
            EC.KtypeID,EC.KUserCode,EC.KFullName,0 AS Qty FROM  EcShopSyncProductStockCounts  EC
            LEFT JOIN dbo.GoodsStocks GD ON EC.PtypeID = GD.PtypeId AND EC.KtypeID = GD.KtypeId and GD.Qty=0
            WHERE GD.PtypeId IS NOT NULL AND EC.Qty<>0
            ORDER BY TypeId";

            // {0} receives the class filter, and only the first part of the union uses it.
            DataTable dt = db.GetDataTable(string.Format(spName, strFilter));
            List<GoodsInfo> ls = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // De-duplication is per product code and warehouse id, so one product can appear
                // once for each warehouse. When two parts produce the same pair, the row met first
                // in the TypeId ordering is kept.
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        //获取软件端未推送的商品（支持按柜台查询）.如需条码的，请重载该方法，并复制代码，然后使用相关表；
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
            // Pages through active leaf products (20 per page) that are in neither the uploaded
            // table nor the sync-delete table. db is used without a null fallback and must
            // implement IQuery.
            StringHelper sbfrom = new StringHelper();
            sbfrom.Append(" ptype a  ");
            StringHelper sb = new StringHelper();
            string isclass = ""; ;
            // Only the first ecshops row is checked. If its productclassids is empty, every
            // product is marked '是' (yes) as belonging to a synced class.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                isclass = "(select '是') as isclass";
            }
            else
            {
                // Otherwise a product is marked '是' only when its parent class appears in
                // EcShopProductClass, and '否' (no) otherwise.
                isclass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // productclassname is taken from the parent ptype row through a scalar subquery. It is
            // NULL, mapped to "", when there is no parent row.
            sb.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + isclass + "");

            (db as IQuery).AddSelect(sbfrom.ToString(), "a.typeid");
            (db as IQuery).ColumnNames = sb.ToString();
            (db as IQuery).AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            (db as IQuery).AddWhere("a.deleted ", "0");
            (db as IQuery).AddWhere("a.soncount ", "0");
            (db as IQuery).AddFilter("a.typeid!='00000'");
            (db as IQuery).AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // A ProductClass of "-1" selects products directly under the root '00000'. Any other
            // value is matched as a prefix of parid, with single quotes doubled before being
            // placed in the filter.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    (db as IQuery).AddFilter("a.parid='00000' ");
                }
                else
                {
                    (db as IQuery).AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            (db as IQuery).SortColumnNames = "a.usercode";
            // Runs the configured query for current_page and returns the total row count and page
            // count through the out parameters.
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> ls = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // Colour is fixed to "-" and size to "", because these products have no colour or
                // size variants.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;

        }

        //获取管家婆全部商品资料（未推送、已推送，不包含停用的）
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
            // Lists active leaf products, whether uploaded or not, but leaves out those whose
            // upload row has IsSetRelational=1. Unlike GetSoftNotSucProducts, typeid '00000' is
            // not excluded here.
            StringHelper sbfrom = new StringHelper();
            sbfrom.Append(" ptype a  ");
            StringHelper sb = new StringHelper();
            sb.Append("a.usercode,a.typeid,a.fullname");

            (db as IQuery).AddSelect(sbfrom.ToString(), "a.typeid");
            (db as IQuery).ColumnNames = sb.ToString();
            (db as IQuery).AddWhere("a.deleted ", "0");
            (db as IQuery).AddWhere("a.soncount ", "0");
            (db as IQuery).AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            (db as IQuery).AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // Same class handling as GetSoftNotSucProducts: "-1" means the root level, and any
            // other value is a parid prefix.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    (db as IQuery).AddFilter("a.parid='00000' ");
                }
                else
                {
                    (db as IQuery).AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            (db as IQuery).SortColumnNames = "a.usercode";
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> ls = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        //获取管家婆已推送的商品
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
            // Pages through the uploaded-products table itself. Names, codes and prices come from
            // the stored upload rows, not from ptype.
            StringHelper sbfrom = new StringHelper();
            sbfrom.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper sb = new StringHelper();
            sb.Append("a.*");

            (db as IQuery).AddSelect(sbfrom.ToString(), "a.ptypeid");
            (db as IQuery).ColumnNames = sb.ToString();
            // Class filtering goes through ptype, because the upload table only holds ptypeid.
            // "-1" selects products whose parent is the root '00000'.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    (db as IQuery).AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    (db as IQuery).AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            (db as IQuery).AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            (db as IQuery).SortColumnNames = "a.ProductNo";
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> ls = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // A NULL stored price becomes 0. Any other value is parsed with decimal.Parse,
                // which throws if the stored text is not a number.
                pi.Price = dt.Rows[i]["Price"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["Price"].ToString());
                pi.PrePrice1 = dt.Rows[i]["PrePrice1"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString());
                pi.PrePrice2 = dt.Rows[i]["PrePrice2"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString());
                pi.PrePrice3 = dt.Rows[i]["PrePrice3"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString());
                pi.PrePrice4 = dt.Rows[i]["PrePrice4"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString());
                pi.PrePrice5 = dt.Rows[i]["PrePrice5"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString());
                pi.PrePrice6 = dt.Rows[i]["PrePrice6"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString());
                pi.PrePrice7 = dt.Rows[i]["PrePrice7"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString());
                pi.PrePrice8 = dt.Rows[i]["PrePrice8"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString());
                pi.PrePrice9 = dt.Rows[i]["PrePrice9"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString());
                pi.PrePrice10 = dt.Rows[i]["PrePrice10"] is DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString());
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }
        //获取软件的商品类别--第一级类
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> ls = new List<ProductClassInfo>();

            // Top-level classes are ptype rows under the root '00000' that have children
            // (soncount<>0) and are not deleted. db must be non-null.
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!ls.Exists(x => x.ClassID == pi.ClassID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        /// <summary>
        /// 获取管家婆有下级节点的商品类别
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> ls = new List<ProductClassInfo>();
            // Returns every non-deleted ptype row that has children, at any depth, so callers can
            // build the full class tree from Parid.
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!ls.Exists(x => x.ClassID == pi.ClassID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }
        /// <summary>
        /// 根据父类节点，获取管家婆有下级节点的商品类别
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> ls = new List<ProductClassInfo>();
            (db as IQuery).AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!ls.Exists(x => x.ClassID == pi.ClassID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        //获取商品价格
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            (db as IQuery).AddInParam("usercode", pusercode);
            // Looks up a non-deleted product by its user code through a bound parameter, and uses
            // the first row when several match.
            DataTable dt1 = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0");
            // Returns null, not an empty object, when no such product exists.
            if (dt1 == null || dt1.Rows.Count == 0)
            {
                return null;
            }
            pi.Area = dt1.Rows[0]["area"].ToString();
            pi.PComment = dt1.Rows[0]["comment"].ToString();
            // Only PrePrice1 to PrePrice3 and Price (from preprice4) are filled. The other price
            // fields and the second unit are left at their defaults.
            pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[0]["preprice1"].ToString());
            pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[0]["preprice2"].ToString());
            pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[0]["preprice3"].ToString());
            pi.Price = ConvertHelper.ToDecimal(dt1.Rows[0]["preprice4"].ToString());
            pi.ProductID = dt1.Rows[0]["typeid"].ToString();
            pi.ProductName = dt1.Rows[0]["fullname"].ToString();
            pi.ProductNo = pusercode;
            pi.Standard = dt1.Rows[0]["standard"].ToString();
            pi.Type = dt1.Rows[0]["type"].ToString();
            pi.Unit = dt1.Rows[0]["unit1"].ToString();
            return pi;
        }

        //获取已经启用控制的库存,可修改方法，如果要使用条码，可重载
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
            // Lists the stock totals recorded in EcShopSyncProductStockCounts, 20 per page. The
            // name comes from ptype through a left join, so it is "" when the product row is gone.
            StringHelper sbfrom = new StringHelper();
            sbfrom.Append(" EcShopSyncProductStockCounts a  ");
            sbfrom.Append(" left join ptype b on a.ptypeid= b.typeid");
            StringHelper sb = new StringHelper();
            sb.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");

            (db as IQuery).AddSelect(sbfrom.ToString(), "a.PtypeID");
            (db as IQuery).ColumnNames = sb.ToString();
            (db as IQuery).AddWhereByTextBox("b.fullname", pq.Productname, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.ProductNo", pq.ProductNo, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.KFullName", pq.ProductStock, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            (db as IQuery).AddWhereByTextBox("a.KUserCode", pq.StockCode, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            // "-1" limits results to products directly under the root '00000'. Any other class
            // value is a parid prefix with quotes doubled.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    (db as IQuery).AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    (db as IQuery).AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            (db as IQuery).SortColumnNames = "a.PtypeID";
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> ls = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {

                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.ProductName = dt.Rows[i]["ProductName"].ToString();
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Every row is added, with no de-duplication, because each product may have one
                // row per warehouse.
                ls.Add(pi);
            }
            return ls;
        }

        /// <summary>
        /// Returns null with zero counts, so callers see no rows and no pages.
        /// </summary>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        /// <summary>
        /// Also returns null with zero counts.
        /// </summary>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps Price rows whose (btypeid, ptypeid) pair already exists in EcShopPriceTrack.
            string filter = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps Price rows whose (btypeid, ptypeid) pair is not yet in EcShopPriceTrack. This
            // is the exact complement of the filter above.
            string filter = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// 该方法仅为了走通程序的最基本的流程，没有使用往来单位调价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            (db as IQuery).PageSize = 20;
            // Joins price, ptype and btype through the filters added below, keeping only prices
            // for non-deleted leaf btype rows. Results are sorted by ptypeid and paged 20 per
            // page.
            StringHelper sbfrom = new StringHelper();
            sbfrom.Append("price pp ,ptype p,btype b");
            StringHelper sb = new StringHelper();
            sb.Append("pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode");
            (db as IQuery).AddFilter("pp.ptypeid=p.typeid");
            (db as IQuery).AddFilter("pp.btypeid=b.typeid");
            (db as IQuery).AddWhere("b.deleted", "0");
            (db as IQuery).AddWhere("b.soncount", "0");
            (db as IQuery).AddSelect(sbfrom.ToString(), "pp.ptypeid");
            (db as IQuery).ColumnNames = sb.ToString();
            (db as IQuery).AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            (db as IQuery).AddFilter(filterSQL);
            // dt is checked for null, so a null table gives an empty list while rowCount and
            // pageCount still come from the query.
            DataTable dt = (db as IQuery).GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> ls = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    // The unit is fixed to id "0", rate "1" and a single base unit name, as in
                    // Sync_DelPriceTrack. Both PriceTrack sources therefore describe prices in the
                    // base unit.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!ls.Contains(pt))
                    {
                        ls.Add(pt);
                    }
                }
            }
            return ls;
        }

        #endregion
    }
}
