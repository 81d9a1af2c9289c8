/*
 * Reads products, customer prices, promotion prices and stock from the local accounting tables
 * (ptype, btype, price, PromoNDX, GoodsStocks and others) and returns them as model lists, either
 * as sync batches or as paged search results. The Sync_ methods compare local rows with the
 * Ec-prefixed record tables and return only rows that are new or changed, capped by TOP 20 or TOP
 * 50 per call. When their db argument is null, they fall back to DatabaseContext.GetSoftDB. The
 * search methods cast db to IQuery and set its page size, tables, columns, filters and sort order
 * before calling GetResultToTable, which also fills rowCount and pageCount. Every method removes
 * duplicates in memory before returning.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Business.SyncDo.Interface;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software
{
    /// <summary>
    /// Abstract base for IProduct. Every member is virtual, so a subclass can replace any single
    /// query while inheriting the rest.
    /// </summary>
    public abstract class BaseProduct : IProduct
    {
        /// <summary>
        /// 获取单品折扣信息(未返回供搜索结果)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.CXPrice> Sync_CXPrice(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // A null connection is replaced by the default one, so callers may pass null. The same
            // fallback opens every Sync_ method.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();

            List<Models.Model.CXPrice> listPrice = new List<Models.Model.CXPrice>();
            // Keeps a customer/product pair only if EcShopCXPrice has no row for that pair, or has
            // one whose PromotePrice differs from the detail's Promoprice. Only customers that are
            // not deleted, not stopped and have soncount 0 qualify. Example: if EcShopCXPrice
            // holds 9.50 for a pair and PromoDly now holds 8.80, the pair is returned again.
            string filterSql = " (p1.btypeid not in (select btypeid from EcShopCXPrice where btypeid=p1.btypeid and ptypeid=p2.ptypeid)  or p1.btypeid in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=p2.Promoprice and c.btypeid=p1.btypeid and ptypeid=p2.ptypeid)) and b.deleted=0 and b.soncount=0 and b.isstop=0";
            // Joins promotion headers with status 1 to their detail lines by vchcode, then to
            // product and customer for their user codes. TOP 20 with the newest PromoStartDate
            // first limits each call to one batch of at most 20 rows.
            string sql = @"select top 20 p1.btypeid,p2.ptypeid,p1.PromoStartDate,p1.PromoEndDate,p2.Promoprice,p.pusercode,b.busercode from PromoNDX p1
,PromoDly p2
,ptype p
,btype b 
 where p1.status=1 and  p1.vchcode=p2.vchcode and p2.ptypeid=p.ptypeid and p1.btypeid=b.btypeid and   "
   + filterSql + "   ORDER BY p1.PromoStartDate desc";


            // A null or empty table produces an empty list rather than an error.
            DataTable tb = db.GetDataTable(sql);
            if (tb != null && tb.Rows.Count > 0)
            {
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    // Each row becomes one CXPrice. The ids, codes and price are kept as the
                    // database's text form, and the two dates are parsed through ConvertHelper.
                    Models.Model.CXPrice p = new Models.Model.CXPrice();
                    p.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                    p.ProductNo = tb.Rows[i]["pusercode"].ToString();
                    p.BtypeID = tb.Rows[i]["btypeid"].ToString();
                    p.BUserCode = tb.Rows[i]["busercode"].ToString();
                    p.StartDate = ConvertHelper.ToDateTime(tb.Rows[i]["PromoStartDate"].ToString());
                    p.EndDate = ConvertHelper.ToDateTime(tb.Rows[i]["PromoEndDate"].ToString());
                    p.PromotePrice = tb.Rows[i]["Promoprice"].ToString();
                    // Contains relies on CXPrice's own equality to decide whether an entry is
                    // already present.
                    if (!listPrice.Contains(p))
                    {
                        listPrice.Add(p);
                    }
                }
            }

            return listPrice;
        }


        /// <summary>
        /// 获取产品价格(未返回给搜索结果)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.PriceTrack> Sync_PriceTrack(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns customer-specific sale prices that still need to be sent.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            List<Models.Model.PriceTrack> listPrice = new List<Models.Model.PriceTrack>();
            // A price row is pending when EcShopPriceTrack has no entry for its customer/product
            // pair, or the recorded SalePrice differs. Both sides are compared with nulls treated
            // as 0. Example: a local null price and a recorded 0 compare equal, so the row is not
            // resent. As with promotions, only customers that are not deleted, not stopped and
            // have soncount 0 count.
            string filterSql = " (pp.btypeid not in (select btypeid from [EcShopPriceTrack] where btypeid=b.btypeid and ptypeid=p.ptypeid) or pp.btypeId in(select c.btypeid from EcShopPriceTrack c where isnull(c.SalePrice,0)!=isnull(pp.saleprice,0) and c.btypeid=b.btypeid  and c.ptypeid=p.ptypeid)) and b.deleted=0 and b.soncount=0 and b.isstop=0";
            // Restricts price rows to customers whose id appears as cardid in EcShopCustomer and
            // to products already in EcShopSyncUpLoadProducts. DISTINCT TOP 50 caps the batch.
            // isnull turns a missing saleprice into 0 before it reaches the model.
            DataTable tb = db.GetDataTable("select distinct top 50 pp.ptypeid,p.pusercode,pp.btypeid,pp.costprice,isnull(pp.saleprice,0) as saleprice,b.busercode  from price pp,ptype p,btype b  where pp.ptypeid= p.ptypeid and  pp.btypeid=b.btypeid and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and  " + filterSql);
            if (tb != null && tb.Rows.Count > 0)
            {
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    Models.Model.PriceTrack p = new Models.Model.PriceTrack();
                    p.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = tb.Rows[i]["busercode"].ToString();
                    p.BtypeID = tb.Rows[i]["btypeid"].ToString();
                    p.ProductNo = tb.Rows[i]["pusercode"].ToString();
                    // SalePrice stays a string, formatted as the database returns the value.
                    p.SalePrice = tb.Rows[i]["saleprice"].ToString();
                    // Every price is reported against a single fixed unit: id "0", rate "1" and
                    // the unit name "个".
                    p.UnitID = "0";
                    p.UnitRate = "1";
                    p.UnitName = "个";
                    if (!listPrice.Contains(p))
                    {
                        listPrice.Add(p);
                    }
                }
            }

            return listPrice;
        }



        /// <summary>
        /// Finds price records already sent (EcShopPriceTrack) that no longer have a matching
        /// PriceTrack row with the same customer, product and stypeid. These are the entries to
        /// remove on the other side, at most 20 per call.
        /// </summary>
        public virtual List<Models.Model.PriceTrack> Sync_DelPriceTrack(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            List<Models.Model.PriceTrack> listPrice = new List<Models.Model.PriceTrack>();

            // The left joins keep a record even when its product or customer no longer exists. In
            // that case pusercode or busercode comes back as DBNull, and ToString turns it into an
            // empty string.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.pusercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.busercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.ptypeId
                left join btype b ON pp.BtypeID=b.btypeId
                WHERE NOT Exists (SELECT TOP 1 1 FROM PriceTrack a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID AND a.stypeid=pp.stypeid)
                ";

            DataTable tb = db.GetDataTable(sql);
            if (tb != null && tb.Rows.Count > 0)
            {
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    Models.Model.PriceTrack p = new Models.Model.PriceTrack();
                    p.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = tb.Rows[i]["busercode"].ToString();
                    p.BtypeID = tb.Rows[i]["btypeid"].ToString();
                    p.ProductNo = tb.Rows[i]["pusercode"].ToString();
                    p.SalePrice = tb.Rows[i]["saleprice"].ToString();
                    // Stypeid is carried only by the deletion and search results, so the receiver
                    // can identify the exact PriceTrack row that disappeared.
                    p.Stypeid = tb.Rows[i]["Stypeid"].ToString();
                    p.UnitID = "0";
                    p.UnitRate = "1";
                    p.UnitName = "个";
                    if (!listPrice.Contains(p))
                    {
                        listPrice.Add(p);
                    }
                }
            }

            return listPrice;
        }


        /// <summary>
        /// 获取单品库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.GoodsInfo> Sync_Counts(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns per-warehouse stock quantities that differ from the last recorded upload.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            ((IQuery)db).PageSize = 100;
            string filterSql = string.Empty;
            // With product classes configured on the shop, only products whose parent class is
            // listed in EcShopProductClass are considered. The clause is spliced into the {0} slot
            // of the query below.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and p.parid in(select ProductClassid from EcShopProductClass)";
            }


            // The first branch sums GoodsStocks per uploaded product and warehouse. It keeps the
            // pair only when no EcShopSyncProductStockCounts row has the same total, because that
            // total is part of the join condition. Example: stock rows 3 and 5 give 8. A recorded
            // Qty of 8 matches and the pair is skipped, while a recorded 6 fails the join and the
            // pair is sent with Qty 8. The second branch returns recorded counts that are nonzero
            // but have no stock rows left, reporting Qty 0. TOP 50 belongs to the first SELECT
            // only.
            string sql = @"
                SELECT  TOP 50  p.PTypeID as pTypeid, P.PUserCode, P.PFullName, GD.KtypeId, SK.KUserCode AS KUserCode,
                        SK.KFullName AS KFullName,sum(GD.Qty) as Qty
                FROM    GoodsStocks GD
                        JOIN dbo.Stock SK ON SK.KTypeID = gd.KtypeId
                        JOIN dbo.Ptype P ON P.PTypeID = GD.PtypeId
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
                Group By P.PtypeId,P.PUserCode,P.PFullName,GD.KtypeID,SK.KUserCode,SK.KFullName
                UNION ALL
                SELECT EC.PtypeID AS Typeid,ec.ProductNo AS UserCode,EC.ProductName AS FullName,
                EC.KtypeID,EC.KUserCode,EC.KFullName,0 AS Qty FROM  EcShopSyncProductStockCounts  EC
                LEFT JOIN dbo.GoodsStocks GD ON EC.PtypeID = GD.PtypeId AND EC.KtypeID = GD.KtypeId
                WHERE GD.PtypeId IS NULL AND EC.Qty<>0
                ORDER BY pTypeId";

            // The result columns take their names from the first SELECT of the UNION, so both
            // branches are read through the same names. DataTable column lookup ignores case,
            // which lets "ptypeid" find pTypeid.
            DataTable tb = db.GetDataTable(string.Format(sql, filterSql));

            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                // ToDecimal parses the summed quantity from its text form.
                pi.Qty = ConvertHelper.ToDecimal(tb.Rows[i]["Qty"].ToString());
                pi.KTypeID = tb.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = tb.Rows[i]["kusercode"].ToString();
                pi.KFullName = tb.Rows[i]["kfullname"].ToString();
                // One entry per product number and warehouse pair; a later row for the same pair
                // is dropped.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    list.Add(pi);
                }
            }

            return list;

        }


        /// <summary>
        /// 获取单品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> Sync_Products(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns products that have never been uploaded and uploaded products whose number or
            // prices have changed, in two result sets.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            string filterSql = "";
            // With product classes configured on the shop, both result sets are limited to
            // products whose parent is in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New products are those in neither the upload table nor the sync-delete table. A
            // product marked for deletion is therefore never offered again as new.
            string filterSql1 = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeid not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed products are uploaded ones whose stored product number, Price (compared with
            // preprice4) or PrePrice1 to PrePrice3 differs from ptype.
            string filterSql2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.pusercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.ptypeid)";

            // {0} receives the new-or-changed condition and {1} the optional class clause that
            // begins with "and". Each statement takes the first 20 active products with soncount
            // 0, ordered by product code, and excludes ptypeid '00000'.
            string sql = @"select top 20 a.ptypeid,a.pusercode,a.pfullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,a.Standard,a.type,a.Area,a.BarCode,a.pnamepy,a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and {0} {1} order by a.pusercode ";

            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            // The two formatted statements are concatenated into one batch, so GetDataSet returns
            // two tables. Table 0 holds new products and table 1 holds changed products, up to 20
            // of each.
            DataSet ds = db.GetDataSet(string.Format(sql, filterSql1, filterSql) + string.Format(sql, filterSql2, filterSql));
            // New products are added first, so if a product number appears in both tables, the
            // new-product entry is the one kept.
            DataTable tb = ds.Tables[0];
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.Area = tb.Rows[i]["area"].ToString();
                pi.PComment = tb.Rows[i]["pcomment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice3"].ToString());
                // Only three extra price levels are read; PrePrice4 to PrePrice10 are always sent
                // as 0.
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // The model's main Price comes from ptype.preprice4.
                pi.Price = ConvertHelper.ToDecimal(tb.Rows[i]["preprice4"].ToString());
                pi.Standard = tb.Rows[i]["Standard"].ToString();
                pi.Type = tb.Rows[i]["type"].ToString();
                pi.Unit = tb.Rows[i]["unit1"].ToString();
                pi.BigUnit = tb.Rows[i]["unit2"].ToString();
                pi.UnitRate = tb.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = tb.Rows[i]["BarCode"].ToString();
                pi.PYCode = tb.Rows[i]["pnamepy"].ToString();
                pi.ShortName = tb.Rows[i]["pname"].ToString();

                // Deduplication is by product number, not by ptypeid.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }

            // The changed products go through the same mapping as table 0 and the same
            // product-number check, so they add only numbers not already listed.
            tb = ds.Tables[1];

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.Area = tb.Rows[i]["area"].ToString();
                pi.PComment = tb.Rows[i]["pcomment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(tb.Rows[i]["preprice4"].ToString());
                pi.Standard = tb.Rows[i]["Standard"].ToString();
                pi.Type = tb.Rows[i]["type"].ToString();
                pi.Unit = tb.Rows[i]["unit1"].ToString();
                pi.BigUnit = tb.Rows[i]["unit2"].ToString();
                pi.UnitRate = tb.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = tb.Rows[i]["BarCode"].ToString();
                pi.PYCode = tb.Rows[i]["pnamepy"].ToString();
                pi.ShortName = tb.Rows[i]["pname"].ToString();

                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }


            return list;

        }



        /// <summary>
        /// 获取单品[已停用或删除，用于本地系统手动操作]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> Sync_DelProducts_UnOpenSync(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns products listed in the sync-delete table that are still active, not deleted
            // and have soncount 0 locally. It fills them the same way as Sync_Products, at most 20
            // per call ordered by product code.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();

            // Unlike Sync_Products, this query has no class filter, so shop class settings do not
            // narrow it.
            string sql = @"select top 20 a.ptypeid,a.pusercode,a.pfullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,a.Standard,a.type,a.Area,a.BarCode,a.pnamepy,a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and  a.ptypeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.pusercode ";

            DataTable tb = db.GetDataTable(sql);


            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.Area = tb.Rows[i]["area"].ToString();
                pi.PComment = tb.Rows[i]["pcomment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(tb.Rows[i]["preprice4"].ToString());
                pi.Standard = tb.Rows[i]["Standard"].ToString();
                pi.Type = tb.Rows[i]["type"].ToString();
                pi.Unit = tb.Rows[i]["unit1"].ToString();
                pi.BigUnit = tb.Rows[i]["unit2"].ToString();
                pi.UnitRate = tb.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = tb.Rows[i]["BarCode"].ToString();
                pi.PYCode = tb.Rows[i]["pnamepy"].ToString();
                pi.ShortName = tb.Rows[i]["pname"].ToString();

                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }


            return list;

        }


        /// <summary>
        /// 单品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> Sync_Price(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns prices of already uploaded products that are missing from, or differ from,
            // the price record table EcShopSyncUpLoadProductsPrice.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();

            string filterSql = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // A product is pending when EcShopSyncUpLoadProductsPrice has no row for it, or its
            // recorded Price or PrePrice1 to PrePrice3 differs from ptype's preprice4 or preprice1
            // to preprice3.
            string filterSql2 = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])  or a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where ( c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.ptypeid))";

            // The optional class clause is appended directly after the pending condition because
            // it starts with " and". At most 20 products per call are returned, in product code
            // order.
            string sql = @"select top 20 a.ptypeid,a.pusercode,a.pfullname,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3  
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and 
a.ptypeid in (select  PtypeID from [EcShopSyncUpLoadProducts]) and 
   " + filterSql2 +
   filterSql + " order by a.pusercode ";

            DataTable tb = db.GetDataTable(sql);
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // Only the price fields and identity are filled; unit, barcode and description
                // stay at their defaults.
                pi.Price = ConvertHelper.ToDecimal(tb.Rows[i]["preprice4"].ToString());
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取手动同步的产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> GetSyncSoftProductsHand(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si, string ptypeids)
        {
            // Loads the products chosen for a manual sync, or all eligible products when no
            // selection is given, with no row cap.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();

            string filterSql = "";
            // An empty value or "-1" means no selection, and the query then returns every active
            // product with soncount 0 except '00000'.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                List<string> ids = new List<string>();
                foreach (string id in ptypeids.Split(','))
                {
                    // Each id is trimmed of spaces and surrounding single quotes, remaining quotes
                    // are doubled, and the result is re-quoted. Example: "001, '002'" becomes
                    // "'001'" and "'002'".
                    ids.Add("'" + id.Trim().Trim('\'').Replace("'", "''") + "'");
                }
                // The quoted ids form an IN list appended to the WHERE clause, for example and
                // a.ptypeid in ('001','002').
                filterSql = "and  a.ptypeid in (" + string.Join(",", ids.ToArray()) + ")";
            }



            string sql = @"select  a.ptypeid,a.pusercode,a.pfullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,a.Standard,a.type,a.Area,a.BarCode,a.pnamepy,a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000'  " + filterSql + " order by a.pusercode ";

            DataTable tb = db.GetDataTable(sql);


            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.Area = tb.Rows[i]["area"].ToString();
                pi.PComment = tb.Rows[i]["pcomment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(tb.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(tb.Rows[i]["preprice4"].ToString());
                pi.Standard = tb.Rows[i]["Standard"].ToString();
                pi.Type = tb.Rows[i]["type"].ToString();
                pi.Unit = tb.Rows[i]["unit1"].ToString();
                pi.BigUnit = tb.Rows[i]["unit2"].ToString();
                pi.UnitRate = tb.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = tb.Rows[i]["BarCode"].ToString();
                pi.PYCode = tb.Rows[i]["pnamepy"].ToString();
                pi.ShortName = tb.Rows[i]["pname"].ToString();

                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }


            }


            return list;

        }


        /// <summary>
        /// 获取需删除的产品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> Sync_DelProducts(Infrastructure.Utilities.DataBase.IDataBase db, Models.Model.ShopInfo si)
        {
            // Returns uploaded products that should be removed remotely, at most 50 per call,
            // reading identity only.
            if (db == null)
                db = Raldalin.Business.SyncDo.DatabaseContext.GetSoftDB();
            List<Models.Model.ProductInfo> list = new List<Models.Model.ProductInfo>();

            try
            {

                // Selects upload records whose product is now deleted in ptype, or whose id is no
                // longer found among ptype rows with soncount 0, excluding '00000'.
                DataTable tb = db.GetDataTable("select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select ptypeid from ptype  where  deleted=1 and  soncount=0 and ptypeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and ptypeid!='00000')");

                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    Models.Model.ProductInfo pi = new Models.Model.ProductInfo();
                    pi.ProductID = tb.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = tb.Rows[i]["ProductNo"].ToString();

                    // Only ProductID and ProductNo are set, since these records only identify what
                    // to delete.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure is written to the system log with the exception message instead of
                // being thrown. The caller then receives whatever was collected before the error,
                // which is empty if the query itself failed.
                ILog op = LogHelper.GetLogger();
                op.Caption = "返回管家婆软件删除或停用的商品信息出错";
                op.Content.AppendNewLine(ex.Message);
                op.WriteLog(LogType.sys);
            }
            return list;

        }


        /// <summary>
        /// 获取未同步的商品[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.GoodsInfo> GetSoftNotSucProducts(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            // Paged search over local products that are not yet in the upload table. db must be
            // non-null here, because it is cast to IQuery without the GetSoftDB fallback.
            StringHelper strTable = new StringHelper();

            strTable.Append(" ptype a  ");

            StringHelper strColumn = new StringHelper();
            string s_isclass = String.Empty;
            // When the first ecshops row has no productclassids, every product is flagged '是' in
            // the isclass column. Otherwise the flag is '是' when the parent class is listed in
            // EcShopProductClass and '否' when it is not.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                s_isclass = "(select '是') as isclass";
            }
            else
            {
                s_isclass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // The class name comes from a subquery on the parent ptype row. It is null when no
            // parent row matches, and ToString then yields an empty string.
            strColumn.Append("a.pusercode,a.ptypeid,a.pfullname,(select b.pfullname from ptype b where b.ptypeid=a.parid) as productclassname," + s_isclass);

            ((IQuery)db).AddSelect(strTable.ToString(), "a.ptypeid");
            ((IQuery)db).ColumnNames = strColumn.ToString();

            ((IQuery)db).AddFilter("a.ptypeId not in (select PtypeID from  EcShopSyncUpLoadProducts)");
            ((IQuery)db).AddWhere("a.isstop ", "0");
            ((IQuery)db).AddWhere("a.deleted ", "0");
            ((IQuery)db).AddWhere("a.soncount ", "0");

            ((IQuery)db).AddWhereByTextBox("a.pfullname", pq.Productname, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.pusercode", pq.ProductNo, QueryOperator.Like);

            // Class filter: "-1" selects products whose parent is '00000'. Any other value matches
            // parent ids starting with that value, with quotes doubled, so child classes are
            // included. Example: "0001" matches parid "000100002".
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    ((IQuery)db).AddFilter("a.parid='00000' ");
                }
                else
                {
                    ((IQuery)db).AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            ((IQuery)db).SortColumnNames = "a.pusercode";
            // The IQuery settings made above are applied here. The call returns one page of 20
            // rows and reports the total row and page counts through the out parameters.
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> list = new List<GoodsInfo>();

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductClassName = tb.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = tb.Rows[i]["isclass"].ToString();

                // Fixed placeholders: no color ("-") and no size.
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
        /// 查询商品[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.GoodsInfo> GetSoftProducts(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            // Paged search over all active products with soncount 0, excluding '00000' and any
            // product already marked IsSetRelational=1 in the upload table.
            StringHelper strTable = new StringHelper();

            strTable.Append(" ptype a  ");

            StringHelper strColumn = new StringHelper();

            strColumn.Append("a.pusercode,a.ptypeid,a.pfullname");

            ((IQuery)db).AddSelect(strTable.ToString(), "a.ptypeid");
            ((IQuery)db).ColumnNames = strColumn.ToString();

            ((IQuery)db).AddWhere("a.isstop ", "0");
            ((IQuery)db).AddWhere("a.deleted ", "0");
            ((IQuery)db).AddWhere("a.soncount ", "0");
            ((IQuery)db).AddFilter("a.ptypeid!='00000'");
            ((IQuery)db).AddFilter("a.ptypeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            ((IQuery)db).AddWhereByTextBox("a.pfullname", pq.Productname, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.pusercode", pq.ProductNo, QueryOperator.Like);
            // Same class rule as GetSoftNotSucProducts: "-1" means parent '00000', otherwise a
            // parent-id prefix match.
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    ((IQuery)db).AddFilter("a.parid='00000' ");
                }
                else
                {
                    ((IQuery)db).AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            ((IQuery)db).SortColumnNames = "a.pusercode";
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> list = new List<GoodsInfo>();

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = tb.Rows[i]["pusercode"].ToString();
                pi.ProductName = tb.Rows[i]["pfullname"].ToString();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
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
        /// 查同步成功商品[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.ProductInfo> GetSoftProductBySync(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            StringHelper strTable = new StringHelper();

            // Paged search over the upload table itself, returning the values recorded at the last
            // sync rather than the current ptype values.
            strTable.Append(" EcShopSyncUpLoadProducts a  ");

            StringHelper strColumn = new StringHelper();

            strColumn.Append("a.*");

            ((IQuery)db).AddSelect(strTable.ToString(), "a.ptypeid");
            ((IQuery)db).ColumnNames = strColumn.ToString();

            ((IQuery)db).AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            // The class filter is applied through ptype, because the upload table is matched to
            // classes only by ptypeid.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    ((IQuery)db).AddFilter(" a.ptypeid in (select ptypeid from ptype where parid='00000') ");
                }
                else
                {
                    ((IQuery)db).AddFilter("  a.ptypeid in (select ptypeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            ((IQuery)db).SortColumnNames = "a.ProductNo";
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<ProductInfo> list = new List<ProductInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = tb.Rows[i]["ProductNo"].ToString();
                pi.ProductName = tb.Rows[i]["Productname"].ToString();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                // A null price becomes 0. Any other value is parsed with decimal.Parse, which
                // throws if the stored text is not a valid number in the current culture.
                pi.Price = tb.Rows[i]["Price"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["Price"].ToString());
                pi.PrePrice1 = tb.Rows[i]["PrePrice1"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice1"].ToString());
                pi.PrePrice2 = tb.Rows[i]["PrePrice2"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice2"].ToString());
                pi.PrePrice3 = tb.Rows[i]["PrePrice3"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice3"].ToString());
                pi.PrePrice4 = tb.Rows[i]["PrePrice4"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice4"].ToString());
                pi.PrePrice5 = tb.Rows[i]["PrePrice5"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice5"].ToString());
                pi.PrePrice6 = tb.Rows[i]["PrePrice6"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice6"].ToString());
                pi.PrePrice7 = tb.Rows[i]["PrePrice7"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice7"].ToString());
                pi.PrePrice8 = tb.Rows[i]["PrePrice8"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice8"].ToString());
                pi.PrePrice9 = tb.Rows[i]["PrePrice9"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice9"].ToString());
                pi.PrePrice10 = tb.Rows[i]["PrePrice10"] is System.DBNull ? 0 : decimal.Parse(tb.Rows[i]["PrePrice10"].ToString());

                // Entries are deduplicated by product number within the returned page only.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }

            }


            return list;

        }

        /// <summary>
        /// 获取关联的商品库存分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftProductStockFirstBranch(IDataBase db)
        {
            // Lists branches whose parent is '00000' and that have children (soncount not 0) and
            // are not deleted.
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            DataTable tb = db.GetDataTable("select BranchID as typeid,fullname,parid from Branch where parid='00000' and soncount<>0 and deleted=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["typeid"].ToString();
                pi.ClassName = tb.Rows[i]["fullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取未关联的商品库存分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftAllProductStockBranch(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            // Same as the first-level branch list but at every level of the tree, keeping only
            // branches with children that are not deleted.
            DataTable tb = db.GetDataTable("select  BranchID as typeid,fullname,parid from Branch where soncount<>0  and deleted=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["typeid"].ToString();
                pi.ClassName = tb.Rows[i]["fullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }


        /// <summary>
        /// 获取未关联的商品子库存分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftChildProductBranchStockByID(IDataBase db, string branchid)
        {
            // Lists warehouses (Stock rows) whose branch has the given parent id. branchid is
            // bound as the @parid parameter rather than concatenated into the SQL.
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            ((IQuery)db).AddInParam("parid", branchid);
            // The WHERE condition on b.parid discards warehouses without a matching branch, so the
            // left join acts like an inner join. Both the warehouse and its branch must not be
            // deleted.
            DataTable tb = db.GetDataTable(@"SELECT a.TypeID,a.FullName,b.ParID FROM dbo.Stock a LEFT JOIN dbo.Branch b
            ON a.BranchID=b.BranchID WHERE  b.parid=@parid and b.deleted=0 AND a.Deleted=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["typeid"].ToString();
                pi.ClassName = tb.Rows[i]["fullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取商品软件一级商品类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            // Lists classes (ptype rows with children and Ptypetype 0, not deleted) directly under
            // '00000'.
            DataTable tb = db.GetDataTable("select ptypeid,pfullname,parid from ptype where parid='00000' and soncount<>0 and Ptypetype=0 and [deleted]=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["ptypeid"].ToString();
                pi.ClassName = tb.Rows[i]["pfullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取软件的所有商品类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();

            // Lists product classes at every level: ptype rows with children, Ptypetype 0 and not
            // deleted.
            DataTable tb = db.GetDataTable("select ptypeid,pfullname,parid from ptype where soncount<>0 and Ptypetype=0  and [deleted]=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["ptypeid"].ToString();
                pi.ClassName = tb.Rows[i]["pfullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }


        /// <summary>
        /// 获取未关联的商品下一级分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public virtual List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            ((IQuery)db).AddInParam("parid", productid);
            // Lists the immediate child classes of productid, bound as @parid. Rows without
            // children (soncount 0) are left out.
            DataTable tb = db.GetDataTable("select ptypeid,pfullname,parid from ptype where parid=@parid and soncount<>0 and Ptypetype=0  and [deleted]=0");

            for (int i = 0; i < tb.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = tb.Rows[i]["ptypeid"].ToString();
                pi.ClassName = tb.Rows[i]["pfullname"].ToString();
                pi.Parid = tb.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }
            }

            return list;
        }

        /// <summary>
        ///  获取商品信息
        /// </summary>
        /// <param name="pusercode"></param>
        /// <returns></returns>
        public virtual ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            // Looks up one active, non-deleted product by its user code.
            ProductInfo pi = new ProductInfo();
            ((IQuery)db).AddInParam("pusercode", pusercode);
            DataTable tb = db.GetDataTable("select * from ptype where pusercode=@pusercode and isstop=0 and deleted=0 ");
            // Returns null, not an empty object, when no product matches. Callers must check for
            // null.
            if (tb == null || tb.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // If several rows share the code, only the first row returned is used.
                pi.Area = tb.Rows[0]["area"].ToString();
                pi.PComment = tb.Rows[0]["pcomment"].ToString();
                pi.ProductID = tb.Rows[0]["ptypeid"].ToString();
                pi.ProductName = tb.Rows[0]["pfullname"].ToString();
                // ProductNo is taken from the argument rather than the row.
                pi.ProductNo = pusercode;
                pi.Standard = tb.Rows[0]["standard"].ToString();
                pi.Type = tb.Rows[0]["type"].ToString();
            }

            return pi;
        }

        /// <summary>
        /// Paged search over recorded stock counts. The product name is taken from ptype through a
        /// left join, so a removed product yields an empty name.
        /// </summary>
        public virtual List<Models.Model.GoodsInfo> GetProductSotckBySync(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            StringHelper strTable = new StringHelper();

            // Only the table source is built here; the join clause is part of the same string
            // passed to AddSelect.
            strTable.Append(" EcShopSyncProductStockCounts a  ");
            strTable.Append(" left join ptype b on a.ptypeid= b.ptypeid");
            StringHelper strColumn = new StringHelper();

            strColumn.Append("a.[PtypeID],a.[ProductNo],b.pfullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");

            ((IQuery)db).AddSelect(strTable.ToString(), "a.PtypeID");
            ((IQuery)db).ColumnNames = strColumn.ToString();

            ((IQuery)db).AddWhereByTextBox("b.pfullname", pq.Productname, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            // Same class rule as the other searches, applied through a ptype subquery.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    ((IQuery)db).AddFilter(" a.ptypeid in (select ptypeid from ptype where parid='00000') ");
                }
                else
                {
                    ((IQuery)db).AddFilter("  a.ptypeid in (select ptypeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            ((IQuery)db).SortColumnNames = "a.PtypeID";
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = tb.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = tb.Rows[i]["ProductNo"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(tb.Rows[i]["Qty"].ToString());
                pi.ProductName = tb.Rows[i]["ProductName"].ToString();
                pi.KTypeID = tb.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = tb.Rows[i]["kusercode"].ToString();
                pi.KFullName = tb.Rows[i]["kfullname"].ToString();
                // Deduplication is per product number and warehouse pair, so one product can
                // appear once per warehouse.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    list.Add(pi);
                }


            }


            return list;

        }


        /// <summary>
        /// 获取单品折扣信息[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Already synced means EcShopCXPrice holds a row for the same customer and product.
            // The condition refers to alias t from GetSoftSynchronizCXPrice.
            string filterSql = "t.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取单品折扣信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {

            // The complement of the synced condition: pairs with no EcShopCXPrice row.
            string filterSql = "t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// 获取已同步产品价格[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Already synced means EcShopPriceTrack holds the customer/product pair. The condition
            // refers to alias pp from GetSoftSynchronizPriceTrack.
            string filterSql = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// 获取未同步产品价格[查询结果]
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public virtual List<Models.Model.PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The complement of the synced condition: pairs not yet in EcShopPriceTrack.
            string filterSql = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// Paged list of uploaded products marked IsSetRelational=1. It returns only their number,
        /// name and ptypeid for spec handling.
        /// </summary>
        public virtual List<Models.Model.Products.ProductSpecInfo> GetHaveSetPorductSpec(IDataBase db, Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            StringHelper strTable = new StringHelper();

            strTable.Append(" EcShopSyncUpLoadProducts a  ");

            StringHelper strColumn = new StringHelper();

            strColumn.Append("a.*");

            ((IQuery)db).AddSelect(strTable.ToString(), "a.ptypeid");
            ((IQuery)db).ColumnNames = strColumn.ToString();

            ((IQuery)db).AddWhere("a.IsSetRelational", "1");

            ((IQuery)db).AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            ((IQuery)db).AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            ((IQuery)db).SortColumnNames = "a.ProductNo";
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<Models.Model.Products.ProductSpecInfo> list = new List<Models.Model.Products.ProductSpecInfo>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.Products.ProductSpecInfo pi = new Models.Model.Products.ProductSpecInfo();
                pi.ProductNo = tb.Rows[i]["ProductNo"].ToString();
                pi.ProductName = tb.Rows[i]["ProductName"].ToString();
                pi.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                // Deduplicated by product number within the page.
                if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    list.Add(pi);
                }

            }


            return list;

        }





        /// <summary>
        /// 获取产品价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSql"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<Models.Model.PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSql, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            StringHelper strTable = new StringHelper();

            // Joins price rows to products and customers with comma joins. The join conditions are
            // added below as filters.
            strTable.Append("PriceTrack pp ,ptype p,btype b");
            StringHelper strColumn = new StringHelper();

            // Products and customers are read through typeid and usercode columns here, unlike the
            // ptypeid/pusercode columns used by the Sync_ queries.
            strColumn.Append("pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");

            ((IQuery)db).AddFilter("pp.ptypeid=p.typeid");
            ((IQuery)db).AddFilter("pp.btypeid=b.typeid");

            ((IQuery)db).AddFilter("pp.btypeid like '00001%'");
            ((IQuery)db).AddFilter("pp.btypeid in (select cardid from EcShopCustomer)");
            ((IQuery)db).AddFilter("pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts)");
            ((IQuery)db).AddWhere("b.deleted", "0");
            ((IQuery)db).AddWhere("b.soncount", "0");

            ((IQuery)db).AddSelect(strTable.ToString(), "stypeid");
            ((IQuery)db).ColumnNames = strColumn.ToString();
            ((IQuery)db).AddWhereByTextBox("p.UserCode", no, QueryOperator.Like);

            ((IQuery)db).AddFilter(filterSql);
            // Combines the fixed filters with the caller's synced or unsynced condition, searches
            // by product code with LIKE, and returns one page of 20. The paging key is stypeid.
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<Models.Model.PriceTrack> list = new List<Models.Model.PriceTrack>();

            // An empty page yields an empty list, while the out counts still come from the query.
            if (tb != null && tb.Rows.Count > 0)
            {
                for (int i = 0; i < tb.Rows.Count; i++)
                {
                    Models.Model.PriceTrack p = new Models.Model.PriceTrack();
                    p.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = tb.Rows[i]["busercode"].ToString();
                    p.BtypeID = tb.Rows[i]["btypeid"].ToString();
                    p.Stypeid = tb.Rows[i]["stypeid"].ToString();
                    // ProductNo comes from the usercode column selected from ptype.
                    p.ProductNo = tb.Rows[i]["usercode"].ToString();
                    p.SalePrice = tb.Rows[i]["SalePrice"].ToString();
                    p.UnitID = "0";
                    p.UnitRate = "1";
                    p.UnitName = "个";
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }


                }

            }
            return list;
        }

        /// <summary>
        /// 获取单品折扣信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSql"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<Models.Model.CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSql, int current_page, out int rowCount, out int pageCount)
        {
            ((IQuery)db).PageSize = 20;
            StringHelper strTable = new StringHelper();

            // The derived table numbers PromotePrice rows within each product, customer, start
            // date and end date group, cheapest first. Filtering idenx = 1 below keeps one row per
            // group. Example: 8.50 and 9.00 for the same group keep only 8.50.
            strTable.Append("(select ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate 	order by  PromotePrice) as idenx from  PromotePrice) t ");

            strTable.Append(",ptype p ");

            strTable.Append(", btype b ");

            StringHelper strColumn = new StringHelper();

            // The busercode alias lets this page be read with the same column names as the sync
            // batch.
            strColumn.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode");

            ((IQuery)db).AddWhere("t.idenx", "1");
            ((IQuery)db).AddFilter("p.typeId=t.PtypeId");
            ((IQuery)db).AddFilter("b.typeId=t.BtypeId");
            ((IQuery)db).AddWhere("b.deleted", "0");
            ((IQuery)db).AddWhere("b.soncount", "0");

            ((IQuery)db).AddSelect(strTable.ToString(), "t.ptypeid");
            ((IQuery)db).SortColumnNames = "t.StartDate desc";
            ((IQuery)db).ColumnNames = strColumn.ToString();
            ((IQuery)db).AddWhereByTextBox("p.UserCode", no, QueryOperator.Like);

            ((IQuery)db).AddFilter(filterSql);
            // One page of 20, newest StartDate first, filtered by the caller's synced or unsynced
            // condition and by a LIKE match on the product code.
            DataTable tb = ((IQuery)db).GetResultToTable(current_page, out rowCount, out pageCount);

            List<Models.Model.CXPrice> list = new List<Models.Model.CXPrice>();
            for (int i = 0; i < tb.Rows.Count; i++)
            {
                Models.Model.CXPrice p = new Models.Model.CXPrice();
                p.PtypeID = tb.Rows[i]["ptypeid"].ToString();
                p.ProductNo = tb.Rows[i]["UserCode"].ToString();
                p.BtypeID = tb.Rows[i]["btypeid"].ToString();
                p.BUserCode = tb.Rows[i]["busercode"].ToString();
                p.StartDate = ConvertHelper.ToDateTime(tb.Rows[i]["StartDate"].ToString());

                p.EndDate = ConvertHelper.ToDateTime(tb.Rows[i]["EndDate"].ToString());
                p.PromotePrice = tb.Rows[i]["PromotePrice"].ToString();
                // As in Sync_CXPrice, Contains relies on CXPrice's own equality to decide whether
                // an entry is already present.
                if (!list.Contains(p))
                {
                    list.Add(p);
                }


            }


            return list;
        }
    }
}
