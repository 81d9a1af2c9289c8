/*
 * Reads product, price, stock and category rows from the accounting database (ptype, btype, stock,
 * GoodsStocks, TrackSalePrice) and maps them into ProductInfo, PriceTrack, GoodsInfo and
 * ProductClassInfo lists for a web shop sync. The Sync_ methods find pending work by comparing
 * live rows with the EcShop* record tables. A row missing from a record table counts as new, and a
 * row whose values differ from its record counts as changed. Their queries carry TOP limits, so
 * one call returns one batch. The paged Get methods build their query on the passed IDataBase
 * through AddSelect, ColumnNames, AddFilter, AddWhere and SortColumnNames, then read one page with
 * GetResultToTable. Nothing here writes to the record tables, and most lists are deduplicated in
 * memory, keeping the first row seen for a key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.QFBJ.Base
{
    /// <summary>
    /// 全峰软件的基础接口实现类
    /// </summary>
    public class BaseProduct : Software.BaseProduct
    {
        #region 上传

        /// <summary>
        /// Promotion prices are not read from this database: the method returns null rather than an
        /// empty list, so callers must accept null.
        /// </summary>
        public override List<Raldalin.Models.Model.CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            return null;
        }
        /// <summary>
        /// 上传前端同步之后商品价格单位换算等变动的产品列表
        /// </summary>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db is replaced by the database from DatabaseContext.GetSoftDB. Every Sync_
            // method below that queries does the same, so callers may pass null there. The paged
            // Get methods have no such fallback.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<Raldalin.Models.Model.PriceTrack> ptlist = new List<Raldalin.Models.Model.PriceTrack>();
            // First filter, for new pairs: customer/product pairs with no row yet in
            // EcShopPriceTrack. Through the join, b.typeid and p.typeid equal pp.btypeid and
            // pp.ptypeid, so the correlated subquery checks exactly this pair.
            var sql1 = " pp.btypeid not in (select btypeid from [EcShopPriceTrack] where btypeid=b.typeid and ptypeid=p.typeid ) ";
            // Second filter, for changed pairs: pairs already recorded in EcShopPriceTrack whose
            // recorded SalePrice no longer equals the current TrackSalePrice price.
            var sql2 = " pp.ptypeId in(select c.ptypeid from EcShopPriceTrack c where c.SalePrice!=pp.saleprice and c.btypeid=b.typeid and c.ptypeid=p.typeid)";
            // Shared template, where {0} takes one of the two filters. Only client rows
            // (b.isclient=1) qualify, and only when the customer is listed in EcShopCustomer and
            // the product is already in EcShopSyncUpLoadProducts. A null SalePrice reads as 0.
            // Each statement ends with a semicolon so the two formatted copies can be concatenated
            // into one batch.
            var sql = @"select distinct top 50 pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.SalePrice,0) as SalePrice,b.usercode as busercode  from TrackSalePrice pp,ptype p ,btype b where pp.ptypeid=p.typeid and pp.btypeid=b.typeid  and b.isclient=1   and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and {0};";

            // Both statements run in one round trip and come back as two tables, each capped at 50
            // rows, so one call yields at most 100 records.
            DataSet listds = db.GetDataSet(string.Format(sql, sql1) + string.Format(sql, sql2));
            // Tables[0] belongs to the first statement, the never-uploaded pairs.
            DataTable listdt = listds.Tables[0];
            if (listdt != null && listdt.Rows.Count > 0)
            {
                for (int i = 0; i < listdt.Rows.Count; i++)
                {
                    // Every record is sent in the base unit: UnitID "0", rate "1" and the fixed
                    // unit name. The price is copied as text exactly as the DataRow formats it.
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = listdt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = listdt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = listdt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = listdt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = listdt.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // A row is skipped only when the list already holds an item that PriceTrack's
                    // own equality treats as equal. Whether repeated rows are merged therefore
                    // depends on how PriceTrack defines Equals.
                    if (!ptlist.Contains(pt))
                    {
                        ptlist.Add(pt);
                    }
                }
            }
            
            // Tables[1] holds the changed-price pairs. They are appended after the new ones and
            // mapped the same way.
            DataTable dt2 = listds.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt2.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt2.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt2.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt2.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt2.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!ptlist.Contains(pt))
                    {
                        ptlist.Add(pt);
                    }
                }
            }

            // The list is empty, never null, when neither query finds anything.
            return ptlist;
        }

        /// <summary>
        /// 获取软件已经删除的关系列表
        /// </summary>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Raldalin.Models.Model.PriceTrack> ptlist = new List<Raldalin.Models.Model.PriceTrack>();
            // Finds recorded pairs in EcShopPriceTrack that no longer have any TrackSalePrice row,
            // that is, prices removed from the accounting data since they were uploaded; at most
            // 20 per call. The left joins keep a record even when its product or customer row is
            // gone. In that case usercode and busercode are DBNull, and ToString turns them into
            // empty strings.
            var sqlprice = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM TrackSalePrice a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";
            DataTable pricedt = db.GetDataTable(sqlprice);
            if (pricedt != null && pricedt.Rows.Count > 0)
            {
                for (int i = 0; i < pricedt.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = pricedt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = pricedt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = pricedt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = pricedt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = pricedt.Rows[i]["saleprice"].ToString();
                    // Stypeid is filled only by this method among the PriceTrack readers in this
                    // class.
                    pt.Stypeid = pricedt.Rows[i]["Stypeid"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!ptlist.Contains(pt))
                    {
                        ptlist.Add(pt);
                    }
                }
            }

            return ptlist;
        }

        /// <summary>
        /// 获取上传的软件商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<Raldalin.Models.Model.ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            
            // The ids in si.productclassids are not used directly. A non-empty value only switches
            // on a filter against the EcShopProductClass table, keeping products whose parent
            // class (parid) is listed there. si must therefore be non-null.
            var sqlproductclass = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlproductclass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // New products: never uploaded and not on the sync-delete list, so a product moved to
            // that list is not picked up again as new.
            var sqlType = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
            // Changed products: already uploaded, but the product code, retail price or any of
            // preprice1 to preprice4 differs from the uploaded record.
            var sqlType2 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.retailprice or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice4  ) and c.ptypeid=a.typeid)";

            // Template for both variants. It keeps only live (deleted=0) leaf rows (soncount=0, so
            // classes are excluded), skips typeid '00000', which other queries use as the root
            // parid, and takes at most 20 rows ordered by usercode. Null prices and rate become 0
            // through isnull, and e_name is returned as Namepy.
            var sql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.retailprice,0) as retailprice,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4, a.Standard,a.type,a.Area,a.BarCode,a.e_name as Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode ";


            DataSet dts = new DataSet();
            DataTable dt = new DataTable();
            // The two formatted statements are joined with ';' and run as one batch. Tables[0]
            // holds new products and Tables[1] changed ones, so one call yields at most 40 rows.
            dts = db.GetDataSet(string.Format(sql, sqlType, sqlproductclass) + ";" + string.Format(sql, sqlType2, sqlproductclass));
            List<ProductInfo> list = new List<ProductInfo>();
            dt = dts.Tables[0];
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
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                    // Only four preferential price columns are read from ptype, so levels 5 to 10
                    // are always sent as 0.
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["retailprice"].ToString());
                    pi.Standard = dt.Rows[i]["Standard"].ToString();
                    pi.Type = dt.Rows[i]["type"].ToString();
                    pi.Unit = dt.Rows[i]["unit1"].ToString();
                    pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                    pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                    pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt.Rows[i]["namepy"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();
                    // Deduplication is by ProductNo (usercode). If two live rows share a code,
                    // only the first in usercode order is kept in this call.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            // Changed products are appended after new ones. A changed row whose code matches one
            // already taken from Tables[0] is dropped.
            DataTable dt1 = dts.Tables[1];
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
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice4"].ToString());
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["retailprice"].ToString());
                    pi.Standard = dt1.Rows[i]["Standard"].ToString();
                    pi.Type = dt1.Rows[i]["type"].ToString();
                    pi.Unit = dt1.Rows[i]["unit1"].ToString();
                    pi.BigUnit = dt1.Rows[i]["unit2"].ToString();
                    pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                    pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt1.Rows[i]["namepy"].ToString();
                    pi.ShortName = dt1.Rows[i]["name"].ToString();
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            // Returns an empty list, not null, when nothing is pending.
            return list;

        }

        /// <summary>
        /// 获取软件同步过但商品未开启商城销售的产品
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Selects live leaf products that are on the EcShopSyncUpLoadProducts_SyncDelete list,
            // at most 20 per call and with no class filter. The column list matches Sync_Products,
            // so the same field mapping follows.
            var sql = @"
            select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.retailprice,0) as retailprice,isnull(a.preprice1,0) as preprice1,
            isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4, a.Standard,a.type,a.Area,a.BarCode,a.e_name as Namepy,
            a.name,a.comment 
            from ptype a 
            where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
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
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["retailprice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                // Same rule as the other product lists: the first row for each ProductNo wins.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }
            return list;

        }

        /// <summary>
        /// 获取上传的软件商品的价格
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Same optional class filter as in Sync_Products, driven only by whether
            // si.productclassids is non-empty.
            var sqlproductclass = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlproductclass = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // New price records: uploaded products that have no row yet in
            // EcShopSyncUpLoadProductsPrice.
            var sqlType = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Changed price records: the stored retail price or any of preprice1 to preprice4
            // differs from ptype. A change of product code alone does not select a row here.
            var sqlType2 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.retailprice or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3 or c.PrePrice4!=a.preprice4  ) and c.ptypeid=a.typeid)";

            // Both variants also require the product to be in EcShopSyncUpLoadProducts, so prices
            // are only produced for products already uploaded. Only id, code, name and price
            // columns are selected, and the loops below fill just those fields.
            var sql = @"
select top 20 a.typeid,a.usercode,a.fullname, isnull(a.retailprice,0) as retailprice,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            DataSet dts = new DataSet();
            DataTable dt = new DataTable();
            // One batch with two result tables, new price records first, each capped at 20 rows.
            dts = db.GetDataSet(string.Format(sql, sqlType, sqlproductclass) + ";" + string.Format(sql, sqlType2, sqlproductclass));
            List<ProductInfo> list = new List<ProductInfo>();
            dt = dts.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["retailprice"].ToString());
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            // Changed price rows follow the new ones. A code already taken from Tables[0] is not
            // added twice.
            DataTable dt1 = dts.Tables[1];
            if (dt1 != null && dt1.Rows.Count > 0)
            {

                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt1.Rows[i]["fullname"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["preprice4"].ToString());
                    pi.PrePrice5 = 0;
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["retailprice"].ToString());
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 获取历史已上传的商品列表
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            var sqlprotypeid = "";
            // An empty ptypeids, or the value "-1", means no id filter. Every live leaf product is
            // then returned, with no TOP limit.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids)&&ptypeids!="-1")
            {
                // Each comma-separated id is trimmed of spaces and of surrounding single quotes,
                // remaining quotes are doubled, and the id is wrapped in quotes. For input "001,
                // '002'" the clause becomes and a.typeid in ('001','002').
                var quotedIds = ptypeids.Split(',').Select(id => "'" + id.Trim().Trim('\'').Replace("'", "''") + "'");
                sqlprotypeid = "and  a.typeid in ("+string.Join(",", quotedIds)+")";
            }

            // No EcShop* record table is consulted, so products are returned whether or not they
            // were uploaded before. The columns match Sync_Products.
            var sql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.retailprice,0) as retailprice,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4 ,a.Standard,a.type,a.Area,a.BarCode,a.e_name as Namepy,a.name,a.comment 
from ptype a 
where a.deleted=0  and a.soncount=0 and a.typeid!='00000'  
   " + sqlprotypeid+ " order by a.usercode " ;


            DataTable dt = db.GetDataTable(sql);
            List<ProductInfo> list = new List<ProductInfo>();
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
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["retailprice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();

                // The first row per ProductNo is kept. Because of the usercode ordering,
                // duplicates of a code come next to each other.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }
            return list;

        }

        /// <summary>
        /// 获取已经删除的产品
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<ProductInfo> list = new List<ProductInfo>();
            // Any exception is logged as an error and swallowed. The method then returns whatever
            // was collected before the failure, which is an empty list if the query itself failed.
            try
            {
                // Picks up to 50 upload records of two kinds. Some point to a leaf product now
                // flagged deleted. Others have a ptypeid that matches no leaf row other than
                // '00000', because the row was removed or now has children. ProductID and
                // ProductNo come from the upload record, so ProductNo is the code that was
                // uploaded, not the current one.
                DataTable dt1 = db.GetDataTable("select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and typeid!='00000')");

                for (int i = 0; i < dt1.Rows.Count; i++)
                {

                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt1.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt1.Rows[i]["ProductNo"].ToString();
                    // Only the id and code are filled. Other ProductInfo fields are left unset,
                    // and the first record per ProductNo wins.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {

                var log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.ERROR);
            }
            return list;
        }

        /// <summary>
        /// 获取商品的库存
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            var sqlprotypeid = string.Empty;
            // Same class filter switch as in Sync_Products. It applies to the first two statements
            // of the batch but not to the third.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sqlprotypeid = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // One batch builds #temptable_prostock in three steps and returns its rows. Step one
            // uses SELECT INTO, which creates the temp table, to take up to 30 product/warehouse
            // pairs that have no EcShopSyncProductStockCounts record yet. Qty is the SUM over all
            // GoodsStocks rows for the pair, or 0 if the sum is null. Because sk.soncount=0 sits
            // in WHERE after the left joins, only products with a stock row in a leaf warehouse
            // survive. Rows are taken by typeid descending.
            var sql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.deleted=0  and a.soncount=0 " + sqlprotypeid + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid)
                order by a.typeid desc

                INSERT INTO  #temptable_prostock  
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.deleted=0  and a.soncount=0 " + sqlprotypeid + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where c.qty!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) and c.ptypeid=a.typeid and c.ktypeid=sk.typeid)<>0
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



           

            // Step two adds up to 30 recorded pairs whose stored qty differs from the current sum.
            // Step three adds up to 30 recorded pairs with non-zero stored qty that no longer have
            // any GoodsStocks row, reporting them with Qty 0. One call therefore returns at most
            // 90 rows, and the temp table is dropped at the end of the batch.
            DataTable dt = db.GetDataTable(sql);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                // Qty goes through text into ConvertHelper.ToDecimal. The SQL already turns a
                // missing sum into 0.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());

                // The temp table's ktypeid, kusercode and kfullname names come from step one's
                // aliases. The later INSERTs have no column list and fill these columns by
                // position.
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();

                // The left join gives one row per GoodsStocks row, so a pair with several stock
                // rows appears several times with the same summed qty. TOP 30 counts those
                // repeats. Keying on ProductNo plus KTypeID keeps one entry per product and
                // warehouse.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    list.Add(pi);
                }
            }
            return list;
        }

        #endregion

        #region 库存管理

        /// <summary>
        /// 获取支持管家婆电子商务一不上传的商品列表
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Builds a paged query on the passed db, 20 rows per page over ptype, keyed by typeid.
            // db must be non-null here.
            db.PageSize = 20;
            StringHelper sh = new StringHelper();
            sh.Append(" ptype a  ");
            StringHelper scoulmn = new StringHelper();
            var sqlisclass = string.Empty;
            // The isclass column depends on the first ecshops row. When its productclassids is
            // empty, every product is marked '是'. Otherwise only products whose parent class is in
            // EcShopProductClass get '是', and the rest get '否'.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                sqlisclass = @"(select '是') as isclass";
            }
            else
            {
                sqlisclass = @"(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // productclassname is the full name of the parent ptype row, looked up by parid, so it
            // is null for a parent that is not found.
            scoulmn.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + sqlisclass);
            db.AddSelect(sh.ToString(), "a.typeid");
            db.ColumnNames = scoulmn.ToString();
            // Only products never uploaded and not on the sync-delete list are listed, the same
            // rule as the new-product filter of Sync_Products.
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // ProductClass "-1" selects top-level products, whose parid is '00000'. Any other
            // value matches products whose parid starts with that string, after single quotes are
            // doubled. For example, "0001" gives a.parid like '0001%'.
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
            // GetResultToTable returns the requested page and reports total rows and pages through
            // the out parameters. Those counts come from the query, so the list can be shorter
            // than a page when codes repeat.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // Every row gets ColorName "-" and an empty SizeName.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }

            }
            return list;

        }

        /// <summary>
        ///  获取管家婆商品列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq">关键字查询</param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh = new StringHelper();
            sh.Append(" ptype a  ");
            StringHelper scoulmn = new StringHelper();
            scoulmn.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(sh.ToString(), "a.typeid");
            db.ColumnNames = scoulmn.ToString();

            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            // Only uploaded products whose record has IsSetRelational=1 are excluded. Uploaded
            // products without that flag are still listed, together with never-uploaded ones.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // Same class rule as above: "-1" means parid '00000', anything else a quote-escaped
            // prefix match on parid.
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
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }

            }
            return list;

        }

        /// <summary>
        /// 获取已经同步的产品
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh = new StringHelper();
            // Pages through the upload records in EcShopSyncUpLoadProducts rather than through
            // ptype. Names and prices are the values stored in those records.
            sh.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper scoulmn = new StringHelper();
            scoulmn.Append("a.*");
            db.AddSelect(sh.ToString(), "a.ptypeid");
            db.ColumnNames = scoulmn.ToString();


            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // The record is linked back to ptype through ptypeid so the same "-1" or prefix
                // class rule can be applied to its parid.
                if (pq.ProductClass=="-1")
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
            List<ProductInfo> list = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // Each price column reads as 0 when DBNull. Otherwise it is parsed with
                // decimal.Parse under the current culture, so all ten price levels come from the
                // record.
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

                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }

            }
            return list;

        }

        /// <summary>
        /// 获取第一级商品分类
        /// </summary>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // Top-level classes: non-deleted rows under the root parid '00000' that have children
            // (soncount<>0).
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and deleted=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                // The first row per ClassID is kept. The same rule holds in the two class readers
                // below.
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }

        /// <summary>
        /// 获取所有商品分类
        /// </summary>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // Every non-deleted row with children counts as a class, at any depth. Parid is kept
            // so the tree can be rebuilt from the flat list.
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }
        /// <summary>
        /// Returns the direct child classes of the class whose id arrives as productid. Leaf
        /// products under it are left out by soncount&lt;&gt;0.
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // The id is bound as @parid instead of being placed in the SQL text.
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }

        /// <summary>
        /// 根据编号获取产品的详细信息
        /// </summary>
        /// <param name="pusercode"></param>
        /// <returns></returns>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            // Looks up by usercode through a bound parameter, and only non-deleted rows count.
            db.AddInParam("usercode", pusercode);
            DataTable dt = db.GetDataTable("select * from ptype where usercode=@usercode and deleted=0");
            // Returns null when no product matches. If several rows share the code, only the first
            // returned is used.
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
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice4"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[0]["retailprice"].ToString());
                pi.ProductID = dt.Rows[0]["typeid"].ToString();
                pi.ProductName = dt.Rows[0]["fullname"].ToString();
                // ProductNo is the requested code itself, and CostPrice is read from recPrice.
                // Fields not assigned here, such as PrePrice5 to PrePrice10 and the unit rate, are
                // left unset.
                pi.ProductNo = pusercode;
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[0]["recPrice"].ToString());
                pi.Standard = dt.Rows[0]["standard"].ToString();
                pi.Type = dt.Rows[0]["type"].ToString();
                pi.Unit = dt.Rows[0]["unit1"].ToString();
                return pi;
            }
        }

        /// <summary>
        /// 获取已经同步的产品库存
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sh = new StringHelper();
            // Pages through stored stock records. The left join supplies the current product name
            // from ptype, which becomes empty when the product row is gone.
            sh.Append(" EcShopSyncProductStockCounts a  ");
            sh.Append(" left join ptype b on a.ptypeid= b.typeid");
            StringHelper scoulmn = new StringHelper();
            scoulmn.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(sh.ToString(), "a.PtypeID");
            db.ColumnNames = scoulmn.ToString();


            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            // Warehouse name and code searches run against the stored KFullName and KUserCode
            // columns.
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
            List<GoodsInfo> list = new List<GoodsInfo>();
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

                // One entry per product code and warehouse, matching the key used by Sync_Counts.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    list.Add(pi);
                }

            }
            return list;

        }

        /// <summary>
        /// 分页获取已同步促销单代码和名称
        /// </summary>
        /// <param name="no">单号</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">当前页码</param>
        /// <param name="rowCount">剩余总记录数</param>
        /// <param name="pageCount">剩余总页数</param>
        /// <returns>同步列表</returns>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // No promotion data: both counts are 0 and the result is null, not an empty list. The
            // unsynchronized variant below behaves the same.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 分页获取未同步促销单代码和名称
        /// </summary>
        /// <param name="no">单号</param>
        /// <param name="name">名称</param>
        /// <param name="current_page">当前页码</param>
        /// <param name="rowCount">剩余总记录数</param>
        /// <param name="pageCount">剩余总页数</param>
        /// <returns>非同步列表</returns>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 分页获取已同步的产品价格
        /// </summary>
        /// <param name="no">商品编号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页码</param>
        /// <param name="rowCount">剩余总记录数</param>
        /// <param name="pageCount">剩余总页数</param>
        /// <returns>已同步的产品价格</returns>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Synchronized means EcShopPriceTrack has a record for the same customer and product.
            // The unsynchronized variant below uses not in with the same correlated subquery.
            string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);

        }

        /// <summary>
        /// 分页获取未同步的产品价格
        /// </summary>
        /// <param name="no">商品编号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页码</param>
        /// <param name="rowCount">剩余总记录数</param>
        /// <param name="pageCount">剩余总页数</param>
        /// <returns>未同步的产品价格</returns>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Unsynchronized pairs are those with no EcShopPriceTrack record, the same set as the
            // new-pair filter in Sync_PriceTrack without the EcShopCustomer and upload-list
            // limits.
            string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Shared by the two paged price-track lists, with filterSQL deciding between synchronized
        /// and unsynchronized. The FROM text is a comma join of TrackSalePrice, ptype and btype.
        /// The two AddFilter conditions join them, and only client rows are kept. Pages are 20
        /// rows, keyed by pp.ptypeid. Only the product code p.usercode is searched, with LIKE.
        /// </summary>
        private List<Raldalin.Models.Model.PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper fromsb = new StringHelper();
            fromsb.Append("TrackSalePrice pp,ptype p ,btype b");
            StringHelper scolumn = new StringHelper();
            scolumn.Append("pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.SalePrice,0) as SalePrice,b.usercode as busercode");
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            db.AddWhere("b.isclient", "1");
            db.AddSelect(fromsb.ToString(), "pp.ptypeid");
            db.ColumnNames = scolumn.ToString();

            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            // The caller's filter is added last, after the join and client conditions already
            // placed on the same db object.
            db.AddFilter(filterSQL);

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> list = new List<PriceTrack>();

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // As in Sync_PriceTrack, every pair is reported in the base unit with rate
                    // "1".
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // Whether a repeated row is skipped depends on PriceTrack's equality, as in
                    // the upload methods above.
                    if (!list.Contains(pt))
                    {
                        list.Add(pt);
                    }
                }
            }

            return list;
        }

        #endregion
    }
}
