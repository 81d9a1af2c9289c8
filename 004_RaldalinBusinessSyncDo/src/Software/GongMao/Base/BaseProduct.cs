/*
 * Reads product, customer-price and stock data from the database behind db and turns the rows into
 * model lists for syncing with a shop and for paged lookup screens. The Sync_ methods each return
 * a capped batch of rows, chosen by comparing ptype, price and GoodsStocks with the EcShop
 * tracking tables, so a call returns the same rows until those tables change. The GetSoft… methods
 * set paging, source, columns, filters and sort on db, then call GetResultToTable. Most queries
 * keep only undeleted ptype rows with soncount=0 and drop duplicate product numbers from the list
 * they return.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.GongMao.Base
{
    /// <summary>
    /// Overrides the software-level BaseProduct for this source. Every method reads DataTable
    /// columns by their SQL name or alias, so renaming an alias in a query breaks the matching
    /// indexer lookup, which fails at run time.
    /// </summary>
    public class BaseProduct : Raldalin.Business.SyncDo.Software.BaseProduct
    {
        #region (电商,3级)专用接口

        /// <summary>
        /// Promotion prices are not produced for this source. The method returns null, not an empty
        /// list, so a caller must check for null before enumerating.
        /// </summary>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            return null;
        }
        #endregion
        #region (电商,3级)公共接口
        /// <summary>
        /// Builds customer-specific price entries from the price table joined to ptype and btype.
        /// One batch returns pairs whose customer/product combination has no EcShopPriceTrack row,
        /// followed by pairs whose tracked SalePrice differs from the current price.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the default software database from DatabaseContext; every
            // Sync_ method starts the same way.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> ls = new List<PriceTrack>();

            //没有同步的客再档案和没有同报价档案
            string sql = @" pp.btypeid not in (select btypeid from [EcShopPriceTrack] where btypeid=b.typeid and ptypeid=p.typeid)";

            //同步过的客再档案的客户报价，但价格不一样
            string sql2 = @" pp.btypeId in(select c.btypeid from EcShopPriceTrack c where c.SalePrice!=pp.saleprice and c.btypeid=b.typeid and c.ptypeid=p.typeid)";
            // Each query takes at most 40 distinct rows. It only includes customers listed in
            // EcShopCustomer, products listed in EcShopSyncUpLoadProducts, and undeleted btype
            // rows with soncount=0. isnull turns a missing saleprice into 0.
            string sql3 = @"select distinct top 40 pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode  from price pp,ptype p,btype b where pp.ptypeid=p.typeid and  pp.btypeid=b.typeid and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and  " + sql + " and b.deleted=0 and b.soncount=0";
            // Appending the second SELECT gives one batch of two statements, and GetDataSet
            // returns one table per statement. Tables[0] therefore holds the untracked pairs and
            // Tables[1] the changed ones, so one call yields at most 80 entries.
            sql3 += @"select distinct top 40 pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode  from price pp,ptype p,btype b where pp.ptypeid=p.typeid and  pp.btypeid=b.typeid and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and  " + sql2 + " and b.deleted=0 and b.soncount=0";

            //变化的
            DataSet dt = db.GetDataSet(sql3);
            // First table: pairs that have never been tracked.
            DataTable dtNo = dt.Tables[0];
            if (dtNo != null && dtNo.Rows.Count > 0)
            {
                for (int i = 0; i < dtNo.Rows.Count; i++)
                {
                    PriceTrack pk = new PriceTrack();
                    pk.PtypeID = dtNo.Rows[i]["ptypeid"].ToString();
                    pk.BUserCode = dtNo.Rows[i]["busercode"].ToString();
                    pk.BtypeID = dtNo.Rows[i]["btypeid"].ToString();
                    pk.ProductNo = dtNo.Rows[i]["usercode"].ToString();
                    pk.SalePrice =  dtNo.Rows[i]["saleprice"].ToString();
                    // The unit fields are constants (ID "0", rate "1" and a fixed unit name), so
                    // every entry carries base-unit values whatever units the product itself has.
                    pk.UnitID = "0";
                    pk.UnitRate = "1";
                    pk.UnitName = "个";
                    ls.Add(pk);
                }
            }
            // Second table: tracked pairs with a changed price, mapped the same way. Entries from
            // the two tables are not checked against each other for duplicates.
            DataTable dtNo2 = dt.Tables[1];
            if (dtNo2 != null && dtNo2.Rows.Count > 0)
            {
                for (int i = 0; i < dtNo2.Rows.Count; i++)
                {
                    PriceTrack pk = new PriceTrack();
                    pk.PtypeID = dtNo2.Rows[i]["ptypeid"].ToString();
                    pk.BUserCode = dtNo2.Rows[i]["busercode"].ToString();
                    pk.BtypeID = dtNo2.Rows[i]["btypeid"].ToString();
                    pk.ProductNo = dtNo2.Rows[i]["usercode"].ToString();
                    pk.SalePrice = dtNo2.Rows[i]["saleprice"].ToString();
                    pk.UnitID = "0";
                    pk.UnitRate = "1";
                    pk.UnitName = "个";
                    ls.Add(pk);
                }
            }
            return ls;
        }


        /// <summary>
        /// Lists tracked customer prices whose source row has disappeared from the price table, so
        /// the shop side can remove them. Stypeid is filled in here, which the other PriceTrack
        /// builders do not do.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> ls = new List<PriceTrack>();


            // Takes up to 20 distinct tracked pairs for which NOT EXISTS finds no price row with
            // the same btypeid and ptypeid. The left joins keep a tracked row even when its ptype
            // or btype row is gone; in that case usercode and busercode come back as DBNull, and
            // ToString turns them into empty strings.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1  1 FROM price a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pk = new PriceTrack();
                    pk.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pk.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pk.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pk.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // The column is aliased SalePrice. DataTable column lookup ignores case when
                    // only one column matches, so "saleprice" still finds it.
                    pk.SalePrice =  dt.Rows[i]["saleprice"].ToString();
                    pk.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pk.UnitID = "0";
                    pk.UnitRate = "1";
                    pk.UnitName = "个";
                    // Contains uses PriceTrack's own equality, so duplicates are dropped only if
                    // that type compares by field values.
                    if (!ls.Contains(pk))
                    {
                        ls.Add(pk);
                    }
                }
            }
            return ls;
        }

        /// <summary>
        /// Returns products to upload in one batch. The first set is products never uploaded and
        /// not queued for deletion; the second is uploaded products whose number or main prices
        /// have changed. At most 20 rows come from each set.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string filterClass = "";
            // Only whether productclassids is empty matters here; its value is not used. When it
            // is set, products are limited to those whose parid appears in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // A product counts as new only if it is absent from both the upload table and the
            // sync-delete table. A product queued for deletion is therefore never offered as new.
            string sql = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // An uploaded product reappears when its usercode, preprice4 or preprice1 to preprice3
            // differ from the stored ProductNo, Price or PrePrice1 to PrePrice3. A change only to
            // preprice5, preprice6, the name or the units does not select it.
            string sql2 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.typeid)";
            // {0} takes one of the two selection fragments and {1} the optional class filter. The
            // template caps the result at 20 rows ordered by usercode, excludes typeid '00000',
            // and uses isnull to make missing numeric columns 0.
            string sql3 = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment
 from ptype a 
 where a.deleted=0  and a.soncount=0  and a.typeid!='00000' and {0} {1} order by a.usercode ";

            List<ProductInfo> ls = new List<ProductInfo>();

            // The template is formatted twice and the results are concatenated into one batch. The
            // trailing space after "order by a.usercode" keeps the two statements apart. Tables[0]
            // holds new products and Tables[1] changed ones.
            DataSet dt = db.GetDataSet(String.Format(sql3, sql, filterClass) + string.Format(sql3, sql2, filterClass));
            //没有同步过的商品
            DataTable dtNo = dt.Tables[0];
            for (int i = 0; i < dtNo.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dtNo.Rows[i]["typeid"].ToString();
                pi.ProductNo = dtNo.Rows[i]["usercode"].ToString();
                pi.ProductName = dtNo.Rows[i]["fullname"].ToString();
                pi.Area = dtNo.Rows[i]["area"].ToString();
                pi.PComment = dtNo.Rows[i]["comment"].ToString();
                // The price slots shift. preprice5 fills PrePrice4, preprice6 fills PrePrice5 and
                // preprice4 becomes Price. For example, preprice4=12.5 and preprice5=10 give Price
                // 12.5 and PrePrice4 10, while PrePrice6 to PrePrice10 stay 0.
                pi.PrePrice1 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice4"].ToString());
                pi.Standard = dtNo.Rows[i]["Standard"].ToString();
                pi.Type = dtNo.Rows[i]["type"].ToString();
                pi.Unit = dtNo.Rows[i]["unit1"].ToString();
                pi.BigUnit = dtNo.Rows[i]["unit2"].ToString();
                pi.UnitRate = dtNo.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dtNo.Rows[i]["BarCode"].ToString();
                pi.PYCode = dtNo.Rows[i]["namepy"].ToString();
                pi.ShortName = dtNo.Rows[i]["name"].ToString();
                // A row whose usercode is already in the list is skipped, so the first row for
                // each number wins. When a product is in both tables, the new-product entry is
                // kept.
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }

            //已同步过并修改的商品
            DataTable dtNo2 = dt.Tables[1];
            // Changed products, mapped exactly like the new ones above, so both halves of the list
            // carry the same fields.
            for (int i = 0; i < dtNo2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dtNo2.Rows[i]["typeid"].ToString();
                pi.ProductNo = dtNo2.Rows[i]["usercode"].ToString();
                pi.ProductName = dtNo2.Rows[i]["fullname"].ToString();
                pi.Area = dtNo2.Rows[i]["area"].ToString();
                pi.PComment = dtNo2.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice4"].ToString());
                pi.Standard = dtNo2.Rows[i]["Standard"].ToString();
                pi.Type = dtNo2.Rows[i]["type"].ToString();
                pi.Unit = dtNo2.Rows[i]["unit1"].ToString();
                pi.BigUnit = dtNo2.Rows[i]["unit2"].ToString();
                pi.UnitRate = dtNo2.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dtNo2.Rows[i]["BarCode"].ToString();
                pi.PYCode = dtNo2.Rows[i]["namepy"].ToString();
                pi.ShortName = dtNo2.Rows[i]["name"].ToString();
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }


        /// <summary>
        /// Returns up to 20 products listed in EcShopSyncUpLoadProducts_SyncDelete whose ptype row
        /// is still undeleted, has soncount=0 and is not '00000', ordered by usercode. Fields are
        /// mapped as in Sync_Products, including the shifted price slots.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = @"
            select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
            isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,
            a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment
            from ptype a 
            where a.deleted=0  and a.soncount=0  and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            List<ProductInfo> ls = new List<ProductInfo>();

            DataTable dt = db.GetDataTable(sql);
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
        /// Returns price updates for products that are already uploaded. The first set has no row
        /// yet in EcShopSyncUpLoadProductsPrice; the second has a stored price that no longer
        /// matches. Each set is capped at 20 rows.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string filterClass = "";
            // As in Sync_Products, a non-empty productclassids only switches on the
            // EcShopProductClass parent filter; its value is not used.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterClass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Products with no row yet in the price tracking table.
            string sql = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Tracked products whose Price or PrePrice1 to PrePrice3 differ from preprice4 and
            // preprice1 to preprice3. A change only to preprice5 or preprice6 is not detected
            // here.
            string sql2 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.typeid)";
            // Unlike Sync_Products, this template also requires the product to be in
            // EcShopSyncUpLoadProducts, so prices are only offered for products that were uploaded
            // before.
            string sql3 = @"select top 20 a.typeid,a.usercode,a.fullname, isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6 
 from ptype a 
 where a.deleted=0  and a.soncount=0  and a.typeid!='00000'
and a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            // Both formatted queries run as one batch. Tables[0] holds untracked prices, Tables[1]
            // changed ones, and together they give at most 40 rows.
            DataSet dt = db.GetDataSet(String.Format(sql3, sql, filterClass) + string.Format(sql3, sql2, filterClass));
            //没有同步过的商品
            DataTable dtNo = dt.Tables[0];
            List<ProductInfo> ls = new List<ProductInfo>();
            for (int i = 0; i < dtNo.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dtNo.Rows[i]["typeid"].ToString();
                pi.ProductNo = dtNo.Rows[i]["usercode"].ToString();
                pi.ProductName = dtNo.Rows[i]["fullname"].ToString();
                // Only the id, number, name and prices are filled, with the same slot shift as
                // Sync_Products: preprice5 goes to PrePrice4, preprice6 to PrePrice5 and preprice4
                // to Price.
                pi.PrePrice1 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dtNo.Rows[i]["preprice4"].ToString());
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }

            //已同步过并修改的商品
            DataTable dtNo2 = dt.Tables[1];
            for (int i = 0; i < dtNo2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dtNo2.Rows[i]["typeid"].ToString();
                pi.ProductNo = dtNo2.Rows[i]["usercode"].ToString();
                pi.ProductName = dtNo2.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dtNo2.Rows[i]["preprice4"].ToString());
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        /// <summary>
        /// Returns products picked by hand, given as a comma-separated id list, with no row cap and
        /// no comparison against the upload tables.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string filterClass = "";
            // An empty list or "-1" means no id filter, so every undeleted product with soncount=0
            // other than '00000' is returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // The ids go through AddInParamList, so each one is bound as a parameter on db
                // instead of being written into the SQL text.
                filterClass = "and  a.typeid in (" + AddInParamList(db, "ptypeid", ptypeids) + ")";
            }

            // This query selects neither preprice5 nor preprice6, which is why PrePrice4 and
            // PrePrice5 are set to 0 below instead of being shifted.
            string sql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment
 from ptype a 
 where a.deleted=0  and a.soncount=0  and a.typeid!='00000'
   " + filterClass + " order by a.usercode ";
            DataTable dt = db.GetDataTable(sql);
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
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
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



        private static string AddInParamList(IDataBase db, string prefix, string values)
        {
            List<string> names = new List<string>();
            foreach (string part in values.Split(','))
            {
                string v = part.Trim();
                // The Length >= 2 test leaves a lone quote character as it is instead of trying to
                // strip it as if it were a pair.
                if (v.Length >= 2 && v.StartsWith("'") && v.EndsWith("'"))
                    v = v.Substring(1, v.Length - 2).Replace("''", "'");
                if (v.Length == 0)
                    continue;
                // Numbering by names.Count keeps the suffixes consecutive even when empty items
                // are skipped.
                string name = prefix + names.Count;
                db.AddInParam(name, v);
                names.Add("@" + name);
            }
            return names.Count == 0 ? "null" : string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Lists uploaded products that should be removed from the shop, reading them from the
        /// upload table rather than from ptype.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<ProductInfo> ls = new List<ProductInfo>();
            try
            {
                // Picks up to 50 upload rows whose ptype row is deleted, or whose ptypeid is not
                // among the ptype rows with soncount=0 other than '00000'. That second test covers
                // both a removed ptype row and a row that now has a non-zero soncount.
                DataTable dt = db.GetDataTable("select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and typeid!='00000')");

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    // Only ProductID and ProductNo are filled, and both come from the upload table
                    // because the ptype row may be gone.
                    pi.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        ls.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is written to a text log, and the method returns the list built so
                // far, which may be empty, instead of throwing.
                var logger = LogHelper.GetLogger();
                logger.Caption = "返回管家婆软件删除或停用的商品信息出错";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog(LogType.文本Txt);
            }
            return ls;
        }

        /// <summary>
        /// Returns stock quantities per uploaded product and warehouse that need sending, at most
        /// 30 rows from each of three parts.
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            string classid = string.Empty;
            // A non-empty productclassids adds the EcShopProductClass parent filter to the first
            // two parts only; the third part has no class filter.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                classid = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Three parts fill a temp table, which is then selected and dropped in the same batch.
            // Part one: product and warehouse pairs with no record in
            // EcShopSyncProductStockCounts. Part two: pairs whose recorded qty differs from the
            // current total. Part three: recorded pairs with non-zero qty whose warehouse no
            // longer has any GoodsStocks row for the product, reported with qty 0. The INSERTs
            // match columns by position to the first SELECT INTO.
            string sql0 = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0  and a.soncount=0 and  
                   sk.soncount=0 " + classid + @" and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid) 
 
                insert into #temptable_prostock 
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0  and a.soncount=0 " + classid + @" and  
                   sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select count(1) from EcShopSyncProductStockCounts c where c.qty!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0)  and c.ptypeid=a.typeid and c.ktypeid=sk.typeid)<>0

                insert into #temptable_prostock 
                      SELECT top 30 e.[PtypeID] as typeid
                      ,e.[ProductNo] as usercode
                      ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
                      ,e.[KtypeID]
                      ,e.[KUserCode]
                      ,e.[KFullName]
                      ,0 AS [Qty] FROM [EcShopSyncProductStockCounts] e WHERE e.ktypeid NOT IN
 
                 (select 
                  DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid and sg.ktypeid=e.ktypeid  group by sg.ktypeid)
                 and e.qty!=0
                 select * from #temptable_prostock 
                 drop table #temptable_prostock";

            // qty is the SUM over all GoodsStocks rows for the product and warehouse, or 0 when
            // there are none. Rows of 3 and 2 give 5, and a recorded qty of 4 then puts the pair
            // in part two. The join yields one row per stock line, so the same pair can come back
            // more than once.
            DataTable dt = db.GetDataTable(sql0);
            List<GoodsInfo> ls = new List<GoodsInfo>();
            // The WHERE test sk.soncount=0 fails when sk is NULL, so in parts one and two a
            // product with no GoodsStocks row is not listed, despite the left joins.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                
                // Deduplicating on ProductNo plus KTypeID collapses the repeated pairs produced by
                // the join, keeping the first row of each.
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }

        /// <summary>
        /// Lists one page of products that are not in the upload table and not queued for deletion,
        /// with their parent class name and a class-flag column. db is used as given, without a
        /// null fallback.
        /// </summary>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // The page size is 20. GetResultToTable later runs the query built on db for
            // current_page and returns the totals through rowCount and pageCount.
            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(" ptype a  ");
            StringHelper column = new StringHelper();
            string montage = string.Empty;
            // When the first ecshops row has no productclassids, every row gets the same constant
            // flag. Otherwise the flag depends on whether the product's parid is listed in
            // EcShopProductClass.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                montage = "(select '是') as isclass"; ;
            }
            else
            {
                montage = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            column.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + montage);
            db.AddSelect(fromSql.ToString(), "a.typeid");
            db.ColumnNames = column.ToString();

            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);

            // ProductClass "-1" selects products whose parid is '00000'. Any other value is a
            // prefix match on parid, with single quotes doubled so the value stays inside the
            // literal. For example, "0001" matches parid "0001" and "000100002".
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> ls = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // Color and size are fixed values for every row.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }


        /// <summary>
        /// Same paging and class filter as GetSoftNotSucProducts, but it only excludes products
        /// whose upload row has IsSetRelational=1. Uploaded products without that flag still
        /// appear.
        /// </summary>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(" ptype a  ");
            StringHelper column = new StringHelper();
            column.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(fromSql.ToString(), "a.typeid");
            db.ColumnNames = column.ToString();

            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);

            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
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

        /// <summary>
        /// Pages through EcShopSyncUpLoadProducts itself, 20 rows per page sorted by ProductNo. The
        /// class filter is applied through a subquery on ptype because the upload table has no
        /// parid.
        /// </summary>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper column = new StringHelper();
            column.Append("a.*");
            db.AddSelect(fromSql.ToString(), "a.ptypeid");
            db.ColumnNames = column.ToString();
            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> ls = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // Each stored price is 0 when DBNull, otherwise decimal.Parse of its text, which
                // throws if the text is not a valid number.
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

        /// <summary>
        /// Returns the ptype rows under parid '00000' that have a non-zero soncount and are not
        /// deleted, as class entries, dropping repeated typeids.
        /// </summary>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> products = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!products.Exists(x => x.ClassID == pi.ClassID))
                {
                    products.Add(pi);
                }
            }
            return products;
        }

        /// <summary>
        /// Returns every undeleted ptype row with a non-zero soncount, at any depth, as class
        /// entries.
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {

            List<ProductClassInfo> products = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!products.Exists(x => x.ClassID == pi.ClassID))
                {
                    products.Add(pi);
                }
            }
            return products;
        }

        /// <summary>
        /// Binds productid as the parid parameter and returns the undeleted direct children of that
        /// row that have a non-zero soncount.
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> products = new List<ProductClassInfo>();
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!products.Exists(x => x.ClassID == pi.ClassID))
                {
                    products.Add(pi);
                }
            }
            return products;
        }

        /// <summary>
        /// Looks up an undeleted product by usercode through a bound parameter. It returns null
        /// when nothing matches and otherwise fills the result from the first row only.
        /// </summary>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            db.AddInParam("usercode", pusercode);
            DataTable dt = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                pi.Area = dt.Rows[0]["area"].ToString();
                pi.PComment = dt.Rows[0]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice3"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[0]["preprice4"].ToString());
                pi.ProductID = dt.Rows[0]["typeid"].ToString();
                pi.ProductName = dt.Rows[0]["fullname"].ToString();
                // ProductNo is taken from the argument, not from the row.
                pi.ProductNo = pusercode;
                pi.Standard = dt.Rows[0]["standard"].ToString();
                pi.Type = dt.Rows[0]["type"].ToString();
                pi.Unit = dt.Rows[0]["unit1"].ToString();
                return pi;
            }
        }
        #endregion


        /// <summary>
        /// Pages through the recorded stock counts, 20 rows per page sorted by PtypeID, with
        /// optional LIKE filters on name, number, warehouse name and warehouse code.
        /// </summary>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append(" EcShopSyncProductStockCounts a  ");
            // The left join keeps stock records whose ptype row is gone; ProductName is then
            // empty.
            fromSql.Append(" left join ptype b on a.ptypeid= b.typeid");
            StringHelper column = new StringHelper();
            column.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(fromSql.ToString(), "a.PtypeID");
            db.ColumnNames = column.ToString();
            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.PtypeID";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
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
                // Duplicates are removed only within the current page, by ProductNo plus KTypeID.
                if (!ls.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    ls.Add(pi);
                }
            }
            return ls;
        }


        /// <summary>
        /// Promotion-price paging is not supported for this source; it returns null with both
        /// counts set to 0.
        /// </summary>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Same as the synchronized variant: returns null with zero counts.
        /// </summary>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }


        /// <summary>
        /// Selects price rows whose customer/product pair has an EcShopPriceTrack row.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Selects price rows whose customer/product pair has no EcShopPriceTrack row.
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Shared paged query over price, ptype and btype, 20 rows per page. The caller's filterSQL
        /// decides which pairs are tracked or untracked, and the product usercode is matched with
        /// LIKE against no.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper fromSql = new StringHelper();
            fromSql.Append("price pp ,ptype p,btype b");
            StringHelper column = new StringHelper();
            column.Append("pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode");
            // The joins are written as filters because AddSelect takes a plain table list. They
            // also restrict btype to undeleted rows with soncount=0.
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(fromSql.ToString(), "pp.ptypeid");
            db.ColumnNames = column.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> ls = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pk = new PriceTrack();
                    pk.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pk.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pk.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pk.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pk.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    pk.UnitID = "0";
                    pk.UnitRate = "1";
                    pk.UnitName = "个";
                    // As in Sync_DelPriceTrack, Contains depends on PriceTrack's equality, so
                    // duplicates are removed only if that type compares by value.
                    if (!ls.Contains(pk))
                    {
                        ls.Add(pk);
                    }
                }
            }
            return ls;
        }
    }
}
