/*
 * Builds the product, price, stock and category lists that a shop sync reads from the accounting
 * database. The Sync_* methods find what still has to be sent: rows not yet recorded in the
 * EcShop* tracking tables, rows whose values differ from the recorded copy, and recorded rows
 * whose source is gone. They work in small batches capped by TOP. Most of them send one batch of
 * two or three SELECTs and read each result table in turn, deduplicating on a business key. The
 * paged Get* methods configure the passed IDataBase's query builder (source, columns, filters,
 * sort) and then call GetResultToTable for one page. Every method maps DataTable rows into model
 * objects with fixed defaults for fields the source does not supply.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.GRASP.Base
{
    /// <summary>
    /// Overrides the shared product-sync base for this back end, reading the ptype (products and
    /// classes), price, btype (customers), stock and GoodsStocks tables, compared against the
    /// EcShop* tracking tables.
    /// </summary>
    public class BaseProduct : Raldalin.Business.SyncDo.Software.BaseProduct
    {
        public override List<Models.Model.CXPrice> Sync_CXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            return null;
        }

        /// <summary>
        /// Finds customer-specific sale prices to upload, at most 50 untracked plus 50 changed
        /// pairs per call. A pair qualifies only if its customer appears in EcShopCustomer, its
        /// product in EcShopSyncUpLoadProducts, and the btype row is a leaf that is not deleted.
        /// </summary>
        public override List<Models.Model.PriceTrack> Sync_PriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // A null db falls back to the default soft database, so callers may omit the
            // connection.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> pts = new List<PriceTrack>();

            // Selects price rows whose customer/product pair has no EcShopPriceTrack row yet, i.e.
            // prices never sent.
            string notFilterSQL = " pp.btypeid not in (select btypeid from [EcShopPriceTrack] where btypeid=b.typeid and ptypeid=p.typeid)";

            // Selects pairs that are already tracked but whose tracked SalePrice no longer equals
            // the current price.saleprice, i.e. prices changed since the last sync.
            string fifterSQL = " pp.btypeId in(select c.btypeid from EcShopPriceTrack c where c.SalePrice!=pp.saleprice and c.btypeid=b.typeid and c.ptypeid=p.typeid)";
            // Two statements in one batch, separated by the semicolon, so GetDataSet returns two
            // tables in this order: untracked pairs first, changed pairs second. A null saleprice
            // becomes 0.
            string sql = "select distinct top 50 pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode  from price pp,ptype p,btype b where pp.ptypeid=p.typeid and  pp.btypeid=b.typeid and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and " + notFilterSQL + " and b.deleted=0 and b.soncount=0;";
            sql += "select distinct top 50 pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode  from price pp,ptype p,btype b where pp.ptypeid=p.typeid and  pp.btypeid=b.typeid and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and " + fifterSQL + " and b.deleted=0 and b.soncount=0";
            DataSet ds = db.GetDataSet(sql);
            
            // Table 0 holds the never-sent pairs; a missing or empty table simply contributes
            // nothing.
            DataTable dtNotEcShopPriceTrack = ds.Tables[0];
            if (dtNotEcShopPriceTrack != null && dtNotEcShopPriceTrack.Rows.Count > 0)
            {
                for (int i = 0; i < dtNotEcShopPriceTrack.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dtNotEcShopPriceTrack.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dtNotEcShopPriceTrack.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dtNotEcShopPriceTrack.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dtNotEcShopPriceTrack.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dtNotEcShopPriceTrack.Rows[i]["saleprice"].ToString();
                    // The price source carries no unit data, so every entry is sent as the base
                    // unit: id "0", rate "1" and a fixed unit name.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // Duplicate filtering depends on how PriceTrack defines equality, because
                    // List.Contains compares with Equals.
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            //单位价不等
            DataTable dtEcShopPriceTrack = ds.Tables[1];
            // Table 1 holds the pairs whose price changed; they are appended after the new pairs
            // using the same mapping.
            if (dtEcShopPriceTrack != null && dtEcShopPriceTrack.Rows.Count > 0)
            {
                for (int i = 0; i < dtEcShopPriceTrack.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dtEcShopPriceTrack.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dtEcShopPriceTrack.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dtEcShopPriceTrack.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dtEcShopPriceTrack.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dtEcShopPriceTrack.Rows[i]["saleprice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            // Returns an empty list, never null, when neither query finds rows.
            return pts;
        }

        /// <summary>
        /// Finds up to 20 tracked prices to remove from the shop: EcShopPriceTrack rows whose
        /// customer/product pair no longer has any row in the price table.
        /// </summary>
        public override List<Models.Model.PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<PriceTrack> pts = new List<PriceTrack>();
            // Left joins keep a tracked row even when its ptype or btype record is gone; usercode
            // and busercode then come back as DBNull and turn into empty strings.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM price a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";
            DataTable dt = db.GetDataTable(sql);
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
                    // Only this method fills Stypeid, taken from the tracking row.
                    pt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            return pts;
        }

        /// <summary>
        /// Collects up to 20 products never uploaded plus up to 20 uploaded products whose code or
        /// prices changed. When the shop has product classes configured, both queries are limited
        /// to products whose parent class is in EcShopProductClass.
        /// </summary>
        public override List<Models.Model.ProductInfo> Sync_Products(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string ptypeids = "";
            // Any non-empty si.productclassids switches on the filter; the class list itself is
            // read from EcShopProductClass, not from this string.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                ptypeids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // A product counts as new only if it is in neither the upload table nor the
            // sync-delete table, so products queued for deletion are not offered again.
            string ptypeids_no = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // The recorded column names are offset from ptype: c.Price compares with preprice4,
            // c.PrePrice4 with preprice5 and c.PrePrice5 with preprice6. A change in any of these,
            // or in the product code, queues the product again.
            string ptypeids_yes = "  a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // {0} receives the new or changed condition and {1} the optional class filter. Leaf
            // (soncount=0), non-deleted rows are kept and the root id '00000' is excluded.
            string hsql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and {0} {1} order by a.usercode ";
            List<ProductInfo> pis = new List<ProductInfo>();

            // Formatting the template twice and concatenating the results gives one batch whose
            // two SELECTs come back as Tables[0] (new) and Tables[1] (changed).
            DataSet dataset = db.GetDataSet(string.Format(hsql, ptypeids_no, ptypeids)+string.Format(hsql, ptypeids_yes, ptypeids));
            DataTable dt = dataset.Tables[0];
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
                // The same offset as the comparison: the shop's PrePrice4 and PrePrice5 come from
                // preprice5 and preprice6, and Price comes from preprice4. For example, preprice5
                // = 12.50 is sent as PrePrice4 = 12.50.
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice6"].ToString());
                // Levels 6 to 10 have no source column and are always sent as zero.
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Deduplicates on ProductNo (usercode), not on typeid, so two ptype rows sharing a
                // usercode produce one entry.
                if (!pis.Exists(p=>p.ProductNo==pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }


            // Changed products are added after new ones. If a usercode appears in both tables, the
            // entry from Tables[0] is kept.
            DataTable dt1 = dataset.Tables[1];
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                pi.ProductName = dt1.Rows[i]["fullname"].ToString();
                pi.Area = dt1.Rows[i]["area"].ToString();
                pi.PComment = dt1.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice5"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice6"].ToString());
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice4"].ToString());
                pi.Standard = dt1.Rows[i]["Standard"].ToString();
                pi.Type = dt1.Rows[i]["type"].ToString();
                pi.Unit = dt1.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt1.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt1.Rows[i]["namepy"].ToString();
                pi.ShortName = dt1.Rows[i]["name"].ToString();
                if (!pis.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Returns up to 20 products listed in EcShopSyncUpLoadProducts_SyncDelete that are still
        /// active leaf products in ptype, mapped with the same price-level layout as Sync_Products.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string sql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete)  order by a.usercode ";
            List<ProductInfo> pis = new List<ProductInfo>();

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
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                if (!pis.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Like Sync_Products, but only for products already uploaded, and it tracks prices alone
        /// against EcShopSyncUpLoadProductsPrice. Returns up to 20 products never price-synced plus
        /// up to 20 with changed prices.
        /// </summary>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string ptypeids = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                ptypeids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // New means the product has no row in the price tracking table yet.
            string ptypeids_no = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // The product code is not compared here, only the six price columns, with the same
            // preprice4/5/6 offsets as Sync_Products.
            string ptypeids_yes = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice5 or c.PrePrice5!=a.preprice6) and c.ptypeid=a.typeid)";
            // Unlike Sync_Products, this template requires the product to be in
            // EcShopSyncUpLoadProducts already, so price sync never runs ahead of the product
            // upload.
            string hsql = @"select top 20 a.typeid,a.usercode,a.fullname, isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";
            List<ProductInfo> pis = new List<ProductInfo>();
            DataSet dataset = db.GetDataSet(string.Format(hsql, ptypeids_no, ptypeids) + string.Format(hsql, ptypeids_yes, ptypeids));
            DataTable dt = dataset.Tables[0];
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
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                if (!pis.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }

            DataTable dt1 = dataset.Tables[1];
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
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice4"].ToString());
                if (!pis.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Reads products chosen by hand: ptypeids is a comma-separated list of type ids, and an
        /// empty value or "-1" means all active leaf products. No TOP limit applies, so the result
        /// can be the whole catalogue.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string ptypeids_yes = "";
            // The "-1" sentinel and an empty string both skip the id filter.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                string[] ids = ptypeids.Split(',');
                for (int i = 0; i < ids.Length; i++)
                {
                    // Each id is trimmed, stripped of surrounding single quotes, has inner quotes
                    // doubled, and is then quoted. For example the input "001, '002'" becomes the
                    // condition a.typeid in ('001','002').
                    ids[i] = "'" + ids[i].Trim().Trim('\'').Replace("'", "''") + "'";
                }
                ptypeids_yes = "and  a.typeid in (" + string.Join(",", ids) + ")";
            }
            string hsql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice5,0) as preprice5,isnull(a.preprice6,0) as preprice6,a.Standard,a.type,a.Area,a.BarCode,a.Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0  and a.typeid!='00000' 
   " + ptypeids_yes + " order by a.usercode ";
            DataTable dt = db.GetDataTable(hsql);
            List<ProductInfo> pis = new List<ProductInfo>();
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
                pi.PrePrice6 = 0.00M;
                pi.PrePrice7 = 0.00M;
                pi.PrePrice8 = 0.00M;
                pi.PrePrice9 = 0.00M;
                pi.PrePrice10 = 0.00M;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                if (!pis.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pis.Add(pi);
                }
            }
            return pis;
        }

        /// <summary>
        /// Lists up to 50 uploaded products that the shop should delete or disable: the ptype row
        /// is a deleted leaf, or the id is no longer an active leaf id, because it vanished or
        /// became a class.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<ProductInfo> pss = new List<ProductInfo>();
            try
            {
                // Only PtypeID and ProductNo are read from the upload table. The rest of each
                // ProductInfo keeps its default values.
                DataTable dt = db.GetDataTable(@"select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and typeid!='00000')");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo ps = new ProductInfo();
                    ps.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    ps.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!pss.Exists(p => p.ProductNo == ps.ProductNo))
                    {
                        pss.Add(ps);
                    }
                }
            }
            catch (Exception ex)
            {
                // Query or mapping errors are logged at Caution level rather than thrown, and the
                // caller gets whatever was collected before the failure, usually an empty list.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "返回管家婆软件删除或停用的商品信息出错";
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteLog( LogType.Caution) ;
            }
            return pss;
        }

        /// <summary>
        /// Builds the stock-quantity changes per product and warehouse (ktypeid) for uploaded
        /// products, up to 30 new pairs, 30 changed pairs and 30 zeroing pairs per call. Entries
        /// are deduplicated on the product code and warehouse id together.
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            string productclassids = string.Empty;
            // As in Sync_Products, a non-empty productclassids limits products to parent classes
            // listed in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassids = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Stage 1 creates #temptable_prostock with pairs not yet in
            // EcShopSyncProductStockCounts, summing GoodsStocks.qty for the pair. Stage 2 appends
            // pairs whose recorded qty differs from the current sum. Stage 3 appends recorded
            // pairs with nonzero qty whose warehouse no longer has GoodsStocks rows for the
            // product, reported with qty 0. The final SELECT returns all three and the temp table
            // is dropped. Because sk.soncount=0 sits in WHERE, a product without stock rows has a
            // null sk and drops out of stages 1 and 2. Stage 3 inserts by column position, so its
            // column order must match stage 1.
            string sql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0  and a.soncount=0 " + productclassids + @" and  
                 sk.soncount=0 and a.typeid!='00000' and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid)
                order by a.typeid desc
                insert into #temptable_prostock 
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0  and a.soncount=0 " + productclassids + @" and  
                 sk.soncount=0 and a.typeid!='00000' and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where c.qty!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) and c.ptypeid=a.typeid and c.ktypeid=sk.typeid) <>0
                order by a.typeid desc
                insert into #temptable_prostock 
                      SELECT top 30 e.[PtypeID] as typeid
                      ,e.[ProductNo] as usercode
                      ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
                      ,e.[KtypeID]
                      ,e.[KUserCode]
                      ,e.[KFullName]
                      ,0 AS [Qty] FROM [EcShopSyncProductStockCounts] e WHERE e.ktypeid NOT IN
                 (select 
                  DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid and sg.ktypeid=e.ktypeid   group by sg.ktypeid)
                  and e.qty!=0
                 select * from #temptable_prostock 
                 drop table #temptable_prostock";
            // Column names come from the SELECT INTO of stage 1. The mixed-case lookups such as
            // "Qty" work because DataTable column lookup ignores case when the name is unique.
            DataTable dt = db.GetDataTable(sql);
            List<GoodsInfo> pss = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // A product may appear once per warehouse, so the key is the product code plus the
                // warehouse id. If stages overlap, the earlier stage's row wins.
                if (!pss.Exists(p => p.ProductNo == pi.ProductNo && p.KTypeID == pi.KTypeID))
                {
                    pss.Add(pi);
                }
            }
            return pss;
        }

        /// <summary>
        /// Returns one page of 20 active leaf products that are neither uploaded nor queued for
        /// deletion, each with its parent class name and a yes/no flag telling whether that class
        /// is selected for sync. rowCount and pageCount come from the builder.
        /// </summary>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page
            , out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
             StringHelper sb_from = new StringHelper();
            sb_from.Append(" ptype a  ");
            StringHelper sb_select = new StringHelper();
            string cType = "";
            // With no class selection stored on the first ecshops row, every product is marked as
            // belonging to a selected class. Otherwise the CASE checks the parent id against
            // EcShopProductClass.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                cType = "(select '是') as isclass";
            }
            else
            {
                cType = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            
            sb_select.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + cType);
            // The source, key column, column list, filters, where-clauses and sort are all set on
            // the same db instance before GetResultToTable runs the paged query, with typeid as
            // key.
            db.AddSelect(sb_from.ToString(), "a.typeid");
            db.ColumnNames = sb_select.ToString();
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            // Name and code text boxes add LIKE conditions through the builder; it decides how
            // empty input is handled.
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // "-1" selects top-level products (parent '00000'); any other class id matches by
            // prefix. For example, "00002" matches parents "00002" and "0000200005".
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(@"a.parid='00000' ");
                }
                else
                {
                    // Single quotes in the class id are doubled before being placed inside the
                    // LIKE literal.
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pss = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // This source has no colour or size variants, so every row gets "-" as colour and
                // an empty size.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!pss.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pss.Add(pi);
                }
            }
            return pss;
        }


        /// <summary>
        /// Returns one page of active leaf products for relation mapping, excluding only products
        /// whose upload row already has IsSetRelational=1. Products uploaded but not yet related
        /// are still listed.
        /// </summary>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page
            , out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" ptype a  ");
            StringHelper sb_select = new StringHelper();
            sb_select.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(sb_from.ToString(), "a.typeid");
            db.ColumnNames = sb_select.ToString();
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(@"a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }

            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pss = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!pss.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pss.Add(pi);
                }
            }
            return pss;
        }

        /// <summary>
        /// Pages through the upload table itself (20 per page, sorted by ProductNo) and returns the
        /// recorded values, not the live ptype values.
        /// </summary>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page
            , out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper sb_select = new StringHelper();
            sb_select.Append("a.*");
            // ptypeid is the paging key here, since the source is the upload table rather than
            // ptype.
            db.AddSelect(sb_from.ToString(), "a.ptypeid");
            db.ColumnNames = sb_select.ToString();
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    // The class filter is applied through a ptype subquery, because the upload
                    // table holds no parent id; "-1" again means top-level products.
                    db.AddFilter(@" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter(@"  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }

            }
            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> pss = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // A DBNull price becomes 0.00; any other value goes through decimal.Parse, which
                // throws if the stored text cannot be read as a decimal.
                pi.Price = (dt.Rows[i]["Price"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["Price"].ToString()));
                pi.PrePrice1 = (dt.Rows[i]["PrePrice1"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString()));
                pi.PrePrice2 = (dt.Rows[i]["PrePrice2"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString()));
                pi.PrePrice3 = (dt.Rows[i]["PrePrice3"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString()));
                pi.PrePrice4 = (dt.Rows[i]["PrePrice4"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString()));
                pi.PrePrice5 = (dt.Rows[i]["PrePrice5"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString()));
                pi.PrePrice6 = (dt.Rows[i]["PrePrice6"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString()));
                pi.PrePrice7 = (dt.Rows[i]["PrePrice7"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString()));
                pi.PrePrice8 = (dt.Rows[i]["PrePrice8"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString()));
                pi.PrePrice9 = (dt.Rows[i]["PrePrice9"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString()));
                pi.PrePrice10 = (dt.Rows[i]["PrePrice10"] is DBNull ? 0.00M : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString()));
                // Deduplicated on ProductNo within the page only, so a page may hold fewer than 20
                // entries.
                if (!pss.Exists(p => p.ProductNo == pi.ProductNo))
                {
                    pss.Add(pi);
                }
            }
            return pss;
        }

        /// <summary>
        /// Returns the top-level product classes: non-deleted ptype rows under '00000' that have
        /// children (soncount&lt;&gt;0).
        /// </summary>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {

            List<ProductClassInfo> pcs = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pcs.Exists(p => p.ClassID == pi.ClassID))
                {
                    pcs.Add(pi);
                }
            }
            return pcs;
        }

        /// <summary>
        /// Returns every non-deleted class row at any depth, with its parent id so the caller can
        /// build the tree.
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {

            List<ProductClassInfo> pcs = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pcs.Exists(p => p.ClassID == pi.ClassID))
                {
                    pcs.Add(pi);
                }
            }
            return pcs;
        }

        /// <summary>
        /// Returns the direct child classes of the given parent id; the productid argument is used
        /// as that parent id.
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {

            List<ProductClassInfo> pcs = new List<ProductClassInfo>();
            // The id is bound as the @parid parameter, not concatenated into the SQL.
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pcs.Exists(p => p.ClassID == pi.ClassID))
                {
                    pcs.Add(pi);
                }
            }
            return pcs;
        }

        /// <summary>
        /// Looks up one non-deleted product by its user code and fills only basic fields. PrePrice4
        /// and the higher levels, and the bar code, are left at their defaults.
        /// </summary>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            db.AddInParam("usercode", pusercode); 
            DataTable dt = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0");
            // Returns null, not an empty object, when no product matches. If several rows match,
            // the first is used.
            if (dt == null || dt.Rows.Count == 0)
                return null;
            pi.Area = dt.Rows[0]["area"].ToString();
            pi.PComment = dt.Rows[0]["comment"].ToString();
            pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice1"].ToString());
            pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice2"].ToString());
            pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice3"].ToString());
            pi.Price = ConvertHelper.ToDecimal(dt.Rows[0]["preprice4"].ToString());
            pi.ProductID = dt.Rows[0]["typeid"].ToString();
            pi.ProductName = dt.Rows[0]["fullname"].ToString();
            // ProductNo is copied from the argument rather than read back from the row.
            pi.ProductNo = pusercode;
            pi.Standard = dt.Rows[0]["standard"].ToString();
            pi.Type = dt.Rows[0]["type"].ToString();
            pi.Unit = dt.Rows[0]["unit1"].ToString(); 
            return pi;
        }

        /// <summary>
        /// Pages through the recorded stock counts (20 per page, sorted by PtypeID), filtered by
        /// product name, product code, warehouse name and warehouse code.
        /// </summary>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page
            , out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" EcShopSyncProductStockCounts a  ");
            // Left join so a count whose product was removed from ptype is still listed, with an
            // empty product name.
            sb_from.Append(" left join ptype b on a.ptypeid= b.typeid");
            StringHelper sb_select = new StringHelper();
            sb_select.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(sb_from.ToString(), "a.PtypeID");
            db.ColumnNames = sb_select.ToString();
            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(@" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter(@"  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            
            db.SortColumnNames = "a.PtypeID";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pss = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo ps = new GoodsInfo();
                ps.ProductID = dt.Rows[i]["ptypeid"].ToString();
                ps.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                ps.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                ps.ProductName = dt.Rows[i]["ProductName"].ToString();
                ps.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                ps.KUserCode = dt.Rows[i]["kusercode"].ToString();
                ps.KFullName = dt.Rows[i]["kfullname"].ToString();
                // No deduplication here: a product appears once for each warehouse row on the
                // page.
                pss.Add(ps);
            }
            return pss;
        }

        /// <summary>
        /// Returns null with zero row and page counts; this source supplies no promotion prices.
        /// </summary>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// Lists price rows whose customer/product pair is already in EcShopPriceTrack, via the
        /// shared paged helper.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// The same helper with the negated condition: pairs not yet tracked.
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Pages through price rows (20 per page) joined to ptype and btype, keyed on ptypeid. Rows
        /// are limited to leaf, non-deleted customers, filtered by product code, and narrowed by
        /// the caller's tracking condition.
        /// </summary>
        private List<Raldalin.Models.Model.PriceTrack> GetSoftSynchronizPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append("Price pp ,ptype p,btype b");
            StringHelper sb_select = new StringHelper();
            sb_select.Append("pp.ptypeid,p.usercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.usercode as busercode ");
            // The joins are given as builder filters because the FROM clause is a comma-separated
            // table list.
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            db.AddFilter("b.deleted=0 and b.soncount=0");
            db.AddSelect(sb_from.ToString(), "pp.ptypeid");
            db.ColumnNames = sb_select.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            // filterSQL is added as raw SQL and must come from the two public wrappers.
            db.AddFilter(filterSQL);
            DataTable dtNotEcShopPriceTrack = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> pts = new List<PriceTrack>();
            if (dtNotEcShopPriceTrack != null && dtNotEcShopPriceTrack.Rows.Count > 0)
            {
                for (int i = 0; i < dtNotEcShopPriceTrack.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dtNotEcShopPriceTrack.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dtNotEcShopPriceTrack.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dtNotEcShopPriceTrack.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dtNotEcShopPriceTrack.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dtNotEcShopPriceTrack.Rows[i]["saleprice"].ToString();
                    // Unit fields use the same fixed base-unit defaults as Sync_PriceTrack.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // As in Sync_PriceTrack, duplicate removal depends on PriceTrack's Equals.
                    if (!pts.Contains(pt))
                    {
                        pts.Add(pt);
                    }
                }
            }
            return pts;
        }
    }
}
