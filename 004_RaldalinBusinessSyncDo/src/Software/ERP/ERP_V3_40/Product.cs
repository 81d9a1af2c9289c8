/*
 * Reads product, customer-price, promotion-price and stock rows from the ERP tables (ptype, btype,
 * PriceTrack, PromotePrice, GoodsStocks) and maps them into model objects, comparing them with the
 * EcShop* tables that record what has already been synced. The Sync_* methods take a database that
 * may be null, in which case they open the soft database through DatabaseContext. They typically
 * run two SELECTs in one batch and merge the resulting tables into one deduplicated list: first
 * rows with no EcShop record, then rows whose recorded values differ. The paging query methods
 * instead set PageSize, columns, filters and sort on the IDataBase they are given before calling
 * GetResultToTable, which returns one page plus row and page counts. Two private helpers back the
 * synchronized/unsynchronized method pairs, which differ only in the filter string they pass, and
 * BuildTypeIdList turns a comma-separated id string into a quoted SQL list.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_40 {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Raldalin.Business.SyncDo.Software.ERP.Base;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Models.Model;

    /// <summary>
    /// Overrides the BaseProduct hooks for this ERP version. It holds no fields, so each method
    /// works only on the database it is given or opens itself, and calls do not depend on one
    /// another's order.
    /// </summary>
    public class Product : BaseProduct
    {

        #region 中间层

        /// <summary>
        /// 获中间层正价信息
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <param name="si">门店实体</param>
        /// <returns></returns>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            // A null db means the method connects to the soft database itself; a db passed in by
            // the caller is used as it is.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Collects both result tables; new promotion prices come first, then changed ones.
            List<CXPrice> sucList = new List<CXPrice>();
             // The correlated subquery matches EcShopCXPrice on both btypeid and ptypeid, so "not
             // in" is true exactly when this customer/product promotion pair has never been
             // recorded.
             string notExistsFilterSql = " t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
             // Selects pairs that already have a record but whose stored PromotePrice differs from
             // the current one, so edited promotions are sent again.
             string ExistsFilterSql = " t.btypeId in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=t.PromotePrice and c.btypeid=t.btypeid and c.ptypeid=t.ptypeid)";
            // The first statement returns at most 20 unrecorded promotion rows, newest StartDate
            // first, for btype rows with deleted=0 and soncount=0. The trailing semicolon
            // separates it from the statement appended next.
            string sql = @"
            select top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode from PromotePrice t
            ,ptype p ,btype b  where t.PtypeId=p.typeId and  t.BtypeId = b.typeId
            and  " + notExistsFilterSql + "  and b.deleted=0 and b.soncount=0  ORDER BY t.StartDate desc;";
            // The second statement uses the same columns and limits but the changed-price filter,
            // so the batch yields two result tables.
            sql += @"
            select top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode from PromotePrice t
            ,ptype p ,btype b  where t.PtypeId=p.typeId and  t.BtypeId = b.typeId
            and  " + ExistsFilterSql + "  and b.deleted=0 and b.soncount=0  ORDER BY t.StartDate desc";

            // GetDataSet returns one table per SELECT in the batch, so Tables[0] holds unrecorded
            // rows and Tables[1] holds changed rows.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            // An empty first table just skips to the changed rows; the returned list may end up
            // empty.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    CXPrice cxp = new CXPrice();
                    cxp.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    cxp.ProductNo = dt.Rows[i]["UserCode"].ToString();
                    cxp.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    cxp.BUserCode = dt.Rows[i]["busercode"].ToString();
                    // Dates are read as strings and converted by ConvertHelper; promote price
                    // stays a string as returned by the query.
                    cxp.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                    cxp.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                    cxp.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();

                    // Contains uses CXPrice's equality. Each cxp is a new object, so a duplicate
                    // is dropped only if that type compares by value.
                    if (!sucList.Contains(cxp))
                    {
                        sucList.Add(cxp);
                    }
                }
            }

            // Changed rows are appended after the new ones, so the list holds at most 40 entries,
            // and the same duplicate check applies across both tables.
            DataTable ExistsDt = ds.Tables[1];
            if (ExistsDt != null && ExistsDt.Rows.Count > 0)
            {
                for (int i = 0; i < ExistsDt.Rows.Count; i++)
                {
                    CXPrice cxp = new CXPrice();
                    cxp.PtypeID = ExistsDt.Rows[i]["ptypeid"].ToString();
                    cxp.ProductNo = ExistsDt.Rows[i]["UserCode"].ToString();
                    cxp.BtypeID = ExistsDt.Rows[i]["btypeid"].ToString();
                    cxp.BUserCode = ExistsDt.Rows[i]["busercode"].ToString();
                    cxp.StartDate = ConvertHelper.ToDateTime(ExistsDt.Rows[i]["StartDate"].ToString());
                    cxp.EndDate = ConvertHelper.ToDateTime(ExistsDt.Rows[i]["EndDate"].ToString());
                    cxp.PromotePrice = ExistsDt.Rows[i]["PromotePrice"].ToString();

                    if (!sucList.Contains(cxp))
                    {
                        sucList.Add(cxp);
                    }
                }
            }
            return sucList;
        }

        /// <summary>
        /// 获中间层同步价格信息
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <param name="si">门店实体</param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // Same null-db rule as the other Sync_* methods: null opens the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Holds customer price rows from both halves of the UNION ALL below.
            List<PriceTrack> linf = new List<PriceTrack>();
            // The first branch takes up to 50 PriceTrack rows with no EcShopPriceTrack record
            // (LEFT JOIN with ept.btypeid IS NULL). It only covers customers present in
            // EcShopCustomer (CardID equals BtypeID) and products already in
            // EcShopSyncUpLoadProducts. The second branch takes up to 50 rows whose SalePrice
            // differs from the recorded one, and it reads product and customer codes from the
            // recorded row. Each TOP applies to its own branch, so one result table of up to 100
            // rows comes back.
            string sql = @"SELECT DISTINCT
	TOP 50 pp.ptypeid,
	p.usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	PriceTrack pp
	JOIN ptype p on pp.ptypeid = p.typeid
	JOIN btype b on pp.btypeid = b.typeid
  join EcShopCustomer ec on ec.CardID=pp.BtypeID
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.PtypeID
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid
WHERE
ept.btypeid is NULL
AND b.deleted = 0
AND b.soncount = 0
union ALL
SELECT DISTINCT
	top 50 pp.ptypeid,
	c.pusercode as usercode,
	pp.btypeid,
	isnull(pp.costprice, 0) AS costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode
FROM
	PriceTrack pp
  join EcShopPriceTrack c on c.SalePrice!=pp.saleprice and c.btypeid=pp.btypeid and c.PtypeID=pp.ptypeId;";
            // The batch has a single SELECT with UNION ALL, so only Tables[0] is read.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack priceTrack = new PriceTrack();
                    priceTrack.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    priceTrack.BUserCode = dt.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    priceTrack.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // Cost price is selected but not mapped; only SalePrice is carried, as a
                    // string.
                    priceTrack.SalePrice = dt.Rows[i]["SalePrice"].ToString();

                    // Unit fields are fixed for every row rather than read from the database:
                    // UnitID "0", UnitRate "1" and the unit name shown.
                    priceTrack.UnitID = "0";
                    priceTrack.UnitRate = "1";
                    priceTrack.UnitName = "个";

                    // As with CXPrice, this only removes duplicates if PriceTrack defines value
                    // equality.
                    if (!linf.Contains(priceTrack))
                        linf.Add(priceTrack);

                }
            }
            return linf;
        }


        /// <summary>
        /// 获中间层需要删除的同步价格
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <param name="si">门店实体</param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<PriceTrack> linf = new List<PriceTrack>();
            // Finds up to 20 recorded EcShopPriceTrack rows that have no PriceTrack row with the
            // same btypeid, ptypeid and stypeid, i.e. prices the shop side holds but the ERP no
            // longer has. The LEFT JOINs keep such a row even when its ptype or btype row is gone;
            // usercode and busercode then come back as DBNull, and ToString turns them into empty
            // strings.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM PriceTrack a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID AND a.stypeid=pp.stypeid)
                ";
            // A single SELECT, so a DataTable is enough here.
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack priceTrack = new PriceTrack();
                    priceTrack.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    priceTrack.BUserCode = dt.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    priceTrack.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // DataRow column lookup ignores case when the name is unambiguous, so
                    // "saleprice" and "Stypeid" resolve to the SalePrice and stypeid columns.
                    priceTrack.SalePrice = dt.Rows[i]["saleprice"].ToString();

                    // Unlike Sync_PriceTrack, the stypeid is carried so that the record to remove
                    // can be matched on all three keys.
                    priceTrack.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    priceTrack.UnitID = "0";
                    priceTrack.UnitRate = "1";
                    priceTrack.UnitName = "个";
                    if (!linf.Contains(priceTrack))
                        linf.Add(priceTrack);

                }
            }
            return linf;
        }

        /// <summary>
        /// 获取中间层同步的商品资料
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Stays empty unless the shop has product classes configured. In that case it limits
            // products to parents listed in EcShopProductClass; the productclassids text itself is
            // only tested for presence.
            string filterSql = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New products are those in neither the upload table nor the sync-delete table, so
            // products queued for deletion are not offered again as new.
            string notExistsFilterSql = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";

            // Changed products are those whose recorded ProductNo or any recorded price differs.
            // The recorded Price is compared with preprice1 because Price is filled from preprice1
            // below.
            string ExistsFilterSql = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3  or c.PrePrice4!=a.preprice4  or c.PrePrice5!=a.preprice5) and c.ptypeid=a.typeid)";


            // {0} receives the new-or-changed filter and {1} receives the class filter. Each query
            // returns up to 20 products ordered by usercode, and isnull turns a missing price or
            // unit rate into 0.
            string sql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode ;";

            List<ProductInfo> sucList = new List<ProductInfo>();

            // The template is formatted twice and the copies are joined into one batch, giving
            // Tables[0] for new products and Tables[1] for changed ones. At most 40 rows come
            // back.
            DataSet ds = db.GetDataSet(string.Format(sql, notExistsFilterSql, filterSql) + ";" + string.Format(sql, ExistsFilterSql, filterSql));
            DataTable dt = ds.Tables[0];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    {
                        pi.ProductID = dt.Rows[i]["typeid"].ToString();
                        pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                        pi.ProductName = dt.Rows[i]["fullname"].ToString();
                        pi.Area = dt.Rows[i]["area"].ToString();
                        pi.PComment = dt.Rows[i]["comment"].ToString();
                        // ConvertHelper converts the price text; isnull in the SQL already turned
                        // NULL prices into 0.
                        pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                        pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                        pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                        pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                        pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                        // ptype supplies only five price levels here, so levels 6 to 10 are set to
                        // 0.
                        pi.PrePrice6 = 0;
                        pi.PrePrice7 = 0;
                        pi.PrePrice8 = 0;
                        pi.PrePrice9 = 0;
                        pi.PrePrice10 = 0;
                        // Price mirrors PrePrice1, which keeps it consistent with the Price
                        // comparison in ExistsFilterSql.
                        pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                        pi.Standard = dt.Rows[i]["Standard"].ToString();
                        pi.Type = dt.Rows[i]["type"].ToString();
                        pi.Unit = dt.Rows[i]["unit1"].ToString();
                        pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                        pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                        pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                        pi.PYCode = dt.Rows[i]["pycode"].ToString();
                        pi.ShortName = dt.Rows[i]["name"].ToString();

                        // Deduplicates by ProductNo (usercode), not by ProductID. The first
                        // occurrence wins, so if a usercode is in both tables the copy from the
                        // new-products table is kept.
                        if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                        {
                            sucList.Add(pi);
                        }
                    }
                }
            }

            // The changed products go through the same mapping and are appended after the new
            // ones.
            DataTable exitsdt = ds.Tables[1];
            if (exitsdt != null && exitsdt.Rows.Count > 0)
            {
                for (int j = 0; j < exitsdt.Rows.Count; j++)
                {
                    ProductInfo pi = new ProductInfo();
                    {
                        pi.ProductID = exitsdt.Rows[j]["typeid"].ToString();
                        pi.ProductNo = exitsdt.Rows[j]["usercode"].ToString();
                        pi.ProductName = exitsdt.Rows[j]["fullname"].ToString();
                        pi.Area = exitsdt.Rows[j]["area"].ToString();
                        pi.PComment = exitsdt.Rows[j]["comment"].ToString();
                        pi.PrePrice1 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice1"].ToString());
                        pi.PrePrice2 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice2"].ToString());
                        pi.PrePrice3 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice3"].ToString());
                        pi.PrePrice4 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice4"].ToString());
                        pi.PrePrice5 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice5"].ToString());
                        pi.PrePrice6 = 0;
                        pi.PrePrice7 = 0;
                        pi.PrePrice8 = 0;
                        pi.PrePrice9 = 0;
                        pi.PrePrice10 = 0;
                        pi.Price = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice1"].ToString());
                        pi.Standard = exitsdt.Rows[j]["Standard"].ToString();
                        pi.Type = exitsdt.Rows[j]["type"].ToString();
                        pi.Unit = exitsdt.Rows[j]["unit1"].ToString();
                        pi.BigUnit = exitsdt.Rows[j]["unit2"].ToString();
                        pi.UnitRate = exitsdt.Rows[j]["UnitRate1"].ToString();
                        pi.BarCode = exitsdt.Rows[j]["EntryCode"].ToString();
                        pi.PYCode = exitsdt.Rows[j]["pycode"].ToString();
                        pi.ShortName = exitsdt.Rows[j]["name"].ToString();

                        // The same ProductNo check runs across both tables, so a changed product
                        // never repeats a new one with the same usercode.
                        if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                        {
                            sucList.Add(pi);
                        }
                    }
                }
            }
            return sucList;
        }
        /// <summary>
        /// 获取中间层缺失的同步的商品资料
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // Returns up to 20 products that are queued in EcShopSyncUpLoadProducts_SyncDelete but
            // still have deleted=0 in ptype. No class filter is applied, unlike Sync_Products.
            string sql = @"
            select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
            isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,
            a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
            from ptype a 
            where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);

            // The mapping below matches Sync_Products field for field, so both lists carry the
            // same ProductInfo shape.
            List<ProductInfo> sucList = new List<ProductInfo>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    ProductInfo pi = new ProductInfo();
                    {
                        pi.ProductID = dt.Rows[i]["typeid"].ToString();
                        pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                        pi.ProductName = dt.Rows[i]["fullname"].ToString();
                        pi.Area = dt.Rows[i]["area"].ToString();
                        pi.PComment = dt.Rows[i]["comment"].ToString();
                        pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                        pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                        pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                        pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                        pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                        pi.PrePrice6 = 0;
                        pi.PrePrice7 = 0;
                        pi.PrePrice8 = 0;
                        pi.PrePrice9 = 0;
                        pi.PrePrice10 = 0;
                        pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                        pi.Standard = dt.Rows[i]["Standard"].ToString();
                        pi.Type = dt.Rows[i]["type"].ToString();
                        pi.Unit = dt.Rows[i]["unit1"].ToString();
                        pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                        pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                        pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                        pi.PYCode = dt.Rows[i]["pycode"].ToString();
                        pi.ShortName = dt.Rows[i]["name"].ToString();

                        // Duplicate usercodes keep only their first row in usercode order.
                        if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                        {
                            sucList.Add(pi);
                        }
                    }

                }
            }
            return sucList;
        }
        /// <summary>
        /// 获取中间层同步价格的商品资料
        /// </summary>
        /// <param name="db">IDataBase</param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            // This is the same class restriction as in Sync_Products, added only when the shop has
            // class ids configured.
            string filterSql = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Products with no row yet in the price table count as new for price sync.
            string notExistsFilterSql = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";


            // Products with a recorded price row count as changed when Price or any of PrePrice1-5
            // differs from ptype. Price is compared with preprice1 here as well.
            string ExistsFilterSql = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3  or c.PrePrice4!=a.preprice4  or c.PrePrice5!=a.preprice5) and c.ptypeid=a.typeid)";


            // The template also requires the product to be in EcShopSyncUpLoadProducts, so prices
            // are sent only for products whose basic data was uploaded. Each of the two queries
            // returns at most 20 rows.
            string sql = @"
select top 20 a.typeid,a.usercode,a.fullname, isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ;";


            List<ProductInfo> sucList = new List<ProductInfo>();

            // The batch again yields two tables: new price rows, then changed ones.
            DataSet sd = db.GetDataSet(string.Format(sql, notExistsFilterSql, filterSql) + ";" + string.Format(sql, ExistsFilterSql, filterSql));
            DataTable dt = sd.Tables[0];

            // Only ids, names and prices are filled in; unit, barcode and the other fields keep
            // ProductInfo's defaults.
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                {
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    // Price again mirrors PrePrice1.
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    // Deduplicates by ProductNo, with the first occurrence winning.
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }
            }
            // Changed price rows are appended after the new ones, up to 40 in total.
            DataTable exitsdt = sd.Tables[1];

            for (int j = 0; j < exitsdt.Rows.Count; j++)
            {
                ProductInfo pi = new ProductInfo();
                {
                    pi.ProductID = exitsdt.Rows[j]["typeid"].ToString();
                    pi.ProductNo = exitsdt.Rows[j]["usercode"].ToString();
                    pi.ProductName = exitsdt.Rows[j]["fullname"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice5"].ToString());
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(exitsdt.Rows[j]["preprice1"].ToString());
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }
            }

            return sucList;
        }

        /// <summary>
        /// 获取中间层指定ID的商品资料
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <param name="ptypeids">商品ID列表</param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            string PtypeIDsFilter = "";
            // An empty id string, or "-1", leaves the filter off, so every product with deleted=0
            // and soncount=0 is returned, with no TOP limit.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // If the input holds only separators or quotes, for example ",,", the list is
                // empty and the query again falls back to all products.
                string idList = BuildTypeIdList(ptypeids);
                if (idList.Length > 0)
                    PtypeIDsFilter = "and  a.typeid in (" + idList + ")";
            }


            // Same columns as Sync_Products but without TOP or sync-state filters, so it returns
            // exactly the requested ids (or everything) ordered by usercode.
            string sql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' 
  " + PtypeIDsFilter + " order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);

            List<ProductInfo> sucList = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                {
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.Area = dt.Rows[i]["area"].ToString();
                    pi.PComment = dt.Rows[i]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                    pi.PrePrice6 = 0;
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                    pi.Standard = dt.Rows[i]["Standard"].ToString();
                    pi.Type = dt.Rows[i]["type"].ToString();
                    pi.Unit = dt.Rows[i]["unit1"].ToString();
                    pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                    pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                    pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                    pi.PYCode = dt.Rows[i]["pycode"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();

                    // Duplicate usercodes keep only their first row.
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }

            }
            return sucList;
        }

        /// <summary>
        /// Splits on commas, trims spaces and then surrounding single quotes, skips empty pieces,
        /// doubles any inner quote and wraps each id in quotes. For example, "a, 'b',,c'd" becomes
        /// 'a','b','c''d'. Only outer quotes are trimmed, so the inner quote of c'd is kept and
        /// doubled.
        /// </summary>
        private static string BuildTypeIdList(string ids)
        {
            List<string> items = new List<string>();
            foreach (string part in ids.Split(','))
            {
                string id = part.Trim().Trim('\'');
                if (id.Length > 0)
                    items.Add("'" + id.Replace("'", "''") + "'");
            }
            return string.Join(",", items.ToArray());
        }
      
        /// <summary>
        /// 获取中间层同步商品的库存资料
        /// </summary>
        /// <param name="db">默认可以为空，若为空则连接中间层</param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A null db connects to the soft database.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            db.PageSize = 100;
            // The class restriction matches the other Sync_* methods and is added only when class
            // ids are configured.
            string filterSql = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filterSql = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Builds a temp table in three steps. First, up to 30 product/warehouse pairs for
            // uploaded products with no EcShopSyncProductStockCounts record, with qty summed from
            // GoodsStocks. Second, up to 30 recorded pairs whose stored qty differs from that sum.
            // Third, up to 30 recorded pairs with a non-zero stored qty but no GoodsStocks row
            // left, reported as qty 0. The first SELECT INTO fixes the column names, and the later
            // inserts fill them by position. The where on sk.soncount keeps only rows that joined
            // to a stock row.
            string sql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0 and a.soncount=0 " + filterSql + @" and  
                   sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid)  )
                insert into #temptable_prostock 
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                 from ptype a  
                 left join GoodsStocks sg on a.typeid=sg.ptypeid
                 left join stock sk on sk.typeid=sg.ktypeid
                 where
                  a.deleted=0 and a.soncount=0 " + filterSql + @" and  
                   sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select count(1) from EcShopSyncProductStockCounts c where isnull(c.qty,0)!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0)   and c.ptypeid=a.typeid and c.KtypeID=sk.typeid)<>0

                 insert into #temptable_prostock 
                      SELECT top 30 e.[PtypeID]
                      ,e.[ProductNo] as usercode
                      ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
                      ,e.[KtypeID]
                      ,e.[KUserCode]
                      ,e.[KFullName]
                      ,0 AS [Qty] FROM [EcShopSyncProductStockCounts] e WHERE e.ktypeid NOT IN
                   (select 
                  DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid and sg.ktypeid=e.ktypeid  group by sg.ktypeid)
                  and isnull(e.qty,0)!=0
                 select * from #temptable_prostock 
                 drop table #temptable_prostock
";

            // The batch ends with a SELECT from the temp table and then drops it, so at most 90
            // rows come back.
            DataTable dt = db.GetDataTable(sql);

            List<GoodsInfo> sucList = new List<GoodsInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                {
                    // Column names come from the first SELECT INTO, so the third insert's PtypeID
                    // lands in typeid and its Qty in qty.
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                    pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                    pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                    pi.KFullName = dt.Rows[i]["kfullname"].ToString();

                    // A product can join to several GoodsStocks rows in one warehouse. Those rows
                    // share the summed qty, so only the first row per product number and warehouse
                    // is kept.
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                    {
                        sucList.Add(pi);
                    }
                }

            }
            return sucList;
        }

        #endregion

        #region 新增客户中间件数据查询

        /// <summary>
        /// 获取软件的未同步商品
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pq">查询实体</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Uses the caller's db without a null check and sets a page size of 20 for
            // GetResultToTable.
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" ptype a  ");
            StringHelper sb_colums = new StringHelper();

            string classWhere = "";
            // If the first ecshops row has no class ids, every product is shown as belonging to a
            // synced class ('是'). Otherwise a product shows '是' only when its parid is in
            // EcShopProductClass, and '否' when it is not.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                classWhere = "(select '是') as isclass";
            }
            else
            {
                classWhere = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }

            // The parent's fullname is looked up per row by a subquery and is NULL, and so empty
            // text, when no ptype row matches parid.
            sb_colums.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + classWhere);

            db.AddSelect(sb_from.ToString(), "a.typeid");

            db.ColumnNames = sb_colums.ToString();
            // Excludes products already uploaded or queued for deletion, which matches the
            // new-product rule in Sync_Products.
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");

            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // "-1" selects products whose parid is '00000'. Any other value is a prefix match
                // with single quotes doubled, so class "0001" matches parid "0001" and "000101".
                if (pq.ProductClass == "-1")//不存在分类
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }

            db.SortColumnNames = "a.usercode";

            // The row and page counts come back through the out parameters.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<GoodsInfo> sucList = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                    pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                    // Colour and size are fixed placeholders, since ptype supplies neither here.
                    pi.ColorName = "-";
                    pi.SizeName = "";

                    // Deduplicates within the page by usercode.
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }

            }
            return sucList;
        }

        /// <summary>
        /// 获取软件的商品资料
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pq">查询实体</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Uses the caller's db with a page size of 20.
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" ptype a  ");
            StringHelper sb_colums = new StringHelper();
            sb_colums.Append("a.usercode,a.typeid,a.fullname");

            db.AddSelect(sb_from.ToString(), "a.typeid");

            db.ColumnNames = sb_colums.ToString();
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");

            // Excludes only products whose upload row has IsSetRelational=1; products with no
            // upload row, or with another value, stay in the list.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");//未对码的
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            // The class filter follows the same rules as GetSoftNotSucProducts: "-1" means parid
            // '00000', and any other value is a prefix match.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")//不存在分类
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }

            db.SortColumnNames = "a.usercode";

            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> sucList = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    // Colour and size are the same fixed placeholders as in GetSoftNotSucProducts.
                    pi.ColorName = "-";
                    pi.SizeName = "";

                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }

            }
            return sucList;
        }

        /// <summary>
        /// 获取软件的商品同步资料
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pq">查询实体</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages over the upload table itself, with 20 rows per page sorted by ProductNo.
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper sb_colums = new StringHelper();
            sb_colums.Append("a.*");

            db.AddSelect(sb_from.ToString(), "a.ptypeid");

            db.ColumnNames = sb_colums.ToString();

            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            // The class filter goes through ptype, since the upload table is filtered by ptypeid
            // here; "-1" again means parid '00000'.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")//不存在分类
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
            List<ProductInfo> sucList = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                {
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    pi.ProductName = dt.Rows[i]["Productname"].ToString();
                    pi.ProductID = dt.Rows[i]["ptypeid"].ToString();

                    // NULL prices become 0. Any other value goes through decimal.Parse, which uses
                    // the current culture and throws on text it cannot parse.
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

                    // Deduplicates within the page by ProductNo.
                    if (!sucList.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        sucList.Add(pi);
                    }
                }
            }

            return sucList;
        }

        /// <summary>
        /// 获取软件商品的第一级分类的资料
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> sucList = new List<ProductClassInfo>();
            // Takes ptype rows with parid '00000', soncount not 0 and deleted=0 as the first-level
            // classes.
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                {
                    pi.ClassID = dt.Rows[i]["typeid"].ToString();
                    pi.ClassName = dt.Rows[i]["fullname"].ToString();
                    pi.Parid = dt.Rows[i]["parid"].ToString();
                    // Deduplicates by ClassID.
                    if (!sucList.Exists(x => x.ClassID == pi.ClassID))
                    {
                        sucList.Add(pi);
                    }
                }
            }
            return sucList;
        }

        #endregion

        #region 客户中间件接口

        /// <summary>
        /// 获取商品资料详情
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="pusercode">商品编号</param>
        /// <returns></returns>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo sucpi = new ProductInfo();

            // The product number is passed as the @usercode parameter, not concatenated into the
            // SQL.
            db.AddInParam("usercode", pusercode);
            // RetailPrice is the constant 0, so the returned Price is always 0.
            DataTable table = db.GetDataTable("select a.*,a.preprice1,a.preprice2,a.preprice3,0 as RetailPrice from ptype a  where a.usercode=@usercode and a.deleted=0");
            // No matching row gives null instead of an empty ProductInfo; if several rows match,
            // only the first is used.
            if (table == null || table.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                sucpi.Area = table.Rows[0]["area"].ToString();
                sucpi.PComment = table.Rows[0]["comment"].ToString();
                sucpi.PrePrice1 = ConvertHelper.ToDecimal(table.Rows[0]["preprice1"].ToString());
                sucpi.PrePrice2 = ConvertHelper.ToDecimal(table.Rows[0]["preprice2"].ToString());
                sucpi.PrePrice3 = ConvertHelper.ToDecimal(table.Rows[0]["preprice3"].ToString());
                sucpi.Price = ConvertHelper.ToDecimal(table.Rows[0]["RetailPrice"].ToString());
                sucpi.ProductID = table.Rows[0]["typeid"].ToString();
                sucpi.ProductName = table.Rows[0]["fullname"].ToString();
                // ProductNo is taken from the argument, not from the row.
                sucpi.ProductNo = pusercode;
                sucpi.Standard = table.Rows[0]["standard"].ToString();
                sucpi.Type = table.Rows[0]["type"].ToString();
                sucpi.Unit = table.Rows[0]["unit1"].ToString();
                return sucpi;
            }
        }

        /// <summary>
        /// 获软件已同步正价信息
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="no">货号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps promotion rows whose customer/product pair is already in EcShopCXPrice, the
            // inverse of the new-row filter in Sync_CXPrice.
            string filterSql = "t.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获软件未同步正价信息
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="no">货号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps promotion rows with no EcShopCXPrice record, the same test Sync_CXPrice uses
            // for new rows.
            string filterSql = "t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软已同步价格信息
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="no">货号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps customer prices whose pair is already in EcShopPriceTrack.
            string filterSql = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取软未同步价格信息
        /// </summary>
        /// <param name="db">数据库连接</param>
        /// <param name="no">货号</param>
        /// <param name="name">商品名称</param>
        /// <param name="current_page">当前页数</param>
        /// <returns></returns>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps customer prices with no EcShopPriceTrack record.
            string filterSql = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSql, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// Shared by the two PriceTrack paging methods, which differ only in filterSQL. The joins
        /// are expressed as filters on the comma-separated FROM list.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append("PriceTrack pp ,ptype p,btype b");
            StringHelper sb_colums = new StringHelper();
            sb_colums.Append("pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");

            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            // Also limits rows to btypeid values that start with "00001".
            db.AddFilter("pp.btypeid like '00001%'");

            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(sb_from.ToString(), "pp.ptypeid");
            db.ColumnNames = sb_colums.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            // The caller's synced or unsynced filter is added last, after the join and
            // product-number conditions.
            db.AddFilter(filterSQL);
            DataTable dt =db.GetResultToTable(current_page, out rowCount, out pageCount);


            List<PriceTrack> linf = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack priceTrack = new PriceTrack();
                    priceTrack.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    priceTrack.BUserCode = dt.Rows[i]["busercode"].ToString();
                    priceTrack.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    priceTrack.ProductNo = dt.Rows[i]["usercode"].ToString();
                    priceTrack.SalePrice = dt.Rows[i]["SalePrice"].ToString();

                    priceTrack.UnitID = "0";
                    priceTrack.UnitRate = "1";
                    // Unit values are the same fixed defaults as in Sync_PriceTrack.
                    priceTrack.UnitName = "个";

                    // This only removes duplicates if PriceTrack defines value equality.
                    if (!linf.Contains(priceTrack))
                        linf.Add(priceTrack);
                }
            }
            return linf;
        }

        /// <summary>
        /// Shared by the two CXPrice paging methods, which differ only in filterSQL. Pages are 20
        /// rows, newest StartDate first.
        /// </summary>
        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper sb_from = new StringHelper();
            sb_from.Append("PromotePrice t,ptype p ,btype b");
            StringHelper sb_colums = new StringHelper();
            sb_colums.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode");

            db.AddFilter("p.typeId=t.PtypeId");
            db.AddFilter("b.typeId=t.BtypeId");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(sb_from.ToString(), "t.ptypeid");
            db.SortColumnNames = "t.StartDate desc";
            db.ColumnNames = sb_colums.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Like);
            // The caller's filter is added after the joins and the product-number condition.
            db.AddFilter(filterSQL);
            DataTable dt =db.GetResultToTable(current_page, out rowCount, out pageCount);


            List<CXPrice> cx = new List<CXPrice>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                CXPrice cxp = new CXPrice();
                cxp.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                cxp.ProductNo = dt.Rows[i]["UserCode"].ToString();
                cxp.BtypeID = dt.Rows[i]["btypeid"].ToString();
                cxp.BUserCode = dt.Rows[i]["busercode"].ToString();
                cxp.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                cxp.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                cxp.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();

                // As in Sync_CXPrice, this only drops duplicates if CXPrice compares by value.
                if (!cx.Contains(cxp))
                {
                    cx.Add(cxp);
                }
            }

            return cx;
        }

        #endregion
    }
}
