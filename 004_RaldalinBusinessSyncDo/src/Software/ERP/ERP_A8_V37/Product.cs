/*
 * Reads products, promotion prices, price tracks, stock counts and product classes from the
 * accounting database and turns the rows into the model objects used by the shop sync layer. The
 * Sync_ methods build SQL that compares source tables (Pub_Ptype, Pub_PType_Price, SCM_* tables)
 * with the EcShop* tables that record what was already synced. They return only new or changed
 * records in small batches, often as two result sets read one after the other: records never
 * synced, then records whose values now differ. The listing methods instead set up the query
 * builder on the IDataBase passed in (PageSize, AddSelect, ColumnNames, filters, SortColumnNames)
 * and then call GetResultToTable, so each page depends on the builder state set just before that
 * call. Most methods remove duplicate rows in memory before returning.
 */
namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V37
{
    using Raldalin.Business.SyncDo.Software.ERP.Base;
    using Raldalin.Infrastructure.Utilities;
    using Raldalin.Infrastructure.Utilities.DataBase;
    using Raldalin.Models.Model;
    using System;
    using System.Collections.Generic;
    using System.Data;

    /// <summary>
    /// Overrides of BaseProduct with no fields of its own. Each call builds its own SQL, so the
    /// only state shared between calls is the IDataBase object the caller passes in, whose builder
    /// settings the paging methods change.
    /// </summary>
    public class Product : BaseProduct
    {

        /// <summary>
        /// 获取需要同步的活动信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="si">店铺信息</param>
        /// <returns></returns>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            // A null db falls back to DatabaseContext.GetSoftDB(), so callers may pass null for
            // the default connection.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<CXPrice> list = new List<CXPrice>();

            // Filter for promotions not yet synced: the product has no EcShopCXPrice row with the
            // same btypeid. Because t.BtypeId is always '0', this in effect looks for
            // EcShopCXPrice rows stored with btypeid '0'.
            string sql_1 = "t.ptypeid not in (select ptypeId from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid) ";

            // Filter for promotions already synced whose stored PromotePrice no longer equals the
            // current lowest price. It and sql_1 exclude each other, so a product and btypeid pair
            // falls under at most one of them.
            string sql_2 = @"
                t.ptypeId in(select c.ptypeId from EcShopCXPrice c where c.PromotePrice!=t.PromotePrice and c.btypeid=t.btypeid and c.ptypeid=t.ptypeid)
            ";

            // The CTE joins each promotional sale bill line to its product and numbers rows within
            // each product, start date and end date, ordered by Price. Keeping idenx = 1 leaves
            // the lowest price per date range. For example, lines at 9.5 and 8.0 for the same
            // product and range give idenx 1 to 8.0, and the 9.5 row is dropped. {0} takes the
            // sync filter and {1} takes extra text, which is empty in this method. At most 20 rows
            // come back, newest start date first, and busercode is always an empty string.
            string sql = @"
            with t as(
            select distinct b.ptypeid,'0' AS BtypeId,begindate AS StartDate,EndDate,Price PromotePrice,row_number() OVER(PARTITION BY b.ptypeid,'0',begindate,EndDate order by  Price) as idenx 
            from  SCM_BillDetail_PromotionalSalebill a
            LEFT JOIN Pub_Ptype b ON  a.PID=b._id
            ) 
            SELECT distinct top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,'' as busercode --b.UserCode as busercode 
            from t 
            left join Pub_Ptype p on t.ptypeid=p.ptypeid
            where t.idenx=1
            and {0}
            {1}
            ORDER BY t.StartDate desc;";


            // Both formatted statements are joined with ';' into one batch, so GetDataSet returns
            // two tables: Tables[0] for promotions never synced and Tables[1] for changed ones.
            // Each is capped at 20 rows, so one call yields at most 40 promotions.
            DataSet dt = db.GetDataSet(string.Format(sql, sql_1, "") + ";" + string.Format(sql, sql_2, ""));



            // First result set: promotions with no matching EcShopCXPrice row yet.
            DataTable first = dt.Tables[0];
            if (first != null && first.Rows.Count > 0)
            {
                for (int i = 0; i < first.Rows.Count; i++)
                {
                    CXPrice p = new CXPrice();
                    p.PtypeID = first.Rows[i]["ptypeid"].ToString();
                    p.ProductNo = first.Rows[i]["UserCode"].ToString();
                    p.BtypeID = first.Rows[i]["btypeid"].ToString();
                    p.BUserCode = first.Rows[i]["busercode"].ToString();
                    // StartDate and EndDate go through their string form into
                    // ConvertHelper.ToDateTime rather than being cast from the DataRow value.
                    p.StartDate = ConvertHelper.ToDateTime(first.Rows[i]["StartDate"].ToString());
                    p.EndDate = ConvertHelper.ToDateTime(first.Rows[i]["EndDate"].ToString());
                    p.PromotePrice = first.Rows[i]["PromotePrice"].ToString();
                    // Contains compares by CXPrice's equality, and each row is a newly created
                    // object.
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }
            }

            // Second result set: promotions whose price changed. These rows are appended after the
            // new ones with the same column mapping.
            DataTable second = dt.Tables[1];
            if (second != null && second.Rows.Count > 0)
            {
                for (int i = 0; i < second.Rows.Count; i++)
                {
                    CXPrice p = new CXPrice();
                    p.PtypeID = second.Rows[i]["ptypeid"].ToString();
                    p.ProductNo = second.Rows[i]["UserCode"].ToString();
                    p.BtypeID = second.Rows[i]["btypeid"].ToString();
                    p.BUserCode = second.Rows[i]["busercode"].ToString();
                    p.StartDate = ConvertHelper.ToDateTime(second.Rows[i]["StartDate"].ToString());
                    p.EndDate = ConvertHelper.ToDateTime(second.Rows[i]["EndDate"].ToString());
                    p.PromotePrice = second.Rows[i]["PromotePrice"].ToString();
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }
            }



            // An empty list, not null, is returned when nothing needs syncing.
            return list;
        }


        /// <summary>
        /// 获取需要同步的价格跟踪信息
        /// </summary>
        /// <param name="db">数据库对象</param>
        /// <param name="si">店铺信息</param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            // Falls back to the default database when no db is given.
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // The two SELECTs are merged with UNION ALL, and each has its own TOP 50, so up to 100
            // rows come back. Both keep only leaf customers (soncount = 0) whose btypeid starts
            // with '00001', that are listed in EcShopCustomer, and whose product is already in
            // EcShopSyncUpLoadProducts. The first part keeps tracks with no EcShopPriceTrack row
            // for the same customer, product and stypeid (LEFT JOIN then IS NULL). The second part
            // keeps tracks whose stored SalePrice differs from the current LastBuyDiscountPrice.
            string sql = @"SELECT DISTINCT
	TOP 50 pp.sid AS stypeid,
	p.ptypeid,
	p.usercode,
	b.btypeid,
	isnull(pp.LastBuyDiscount, 0) AS costprice,
	isnull(pp.LastBuyDiscountPrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	SCM_Bill_PriceTrack pp
  JOIN pub_ptype p on pp.pid = p._id
  JOIN pub_btype b on pp.bid = b._id
  join EcShopCustomer ec on ec.CardID=b.btypeid
  JOIN EcShopSyncUpLoadProducts esup on esup.ptypeid=p.ptypeid
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.btypeid	AND ept.ptypeid = p.ptypeid	AND ept.stypeid = pp.sid
WHERE
 b.btypeid LIKE '00001%'
AND ept.btypeid is NULL
AND b.soncount = 0
UNION ALL
SELECT DISTINCT
	TOP 50 pp.sid AS stypeid,
	p.ptypeid,
	p.usercode,
	b.btypeid,
	isnull(pp.LastBuyDiscount, 0) AS costprice,
	isnull(pp.LastBuyDiscountPrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	SCM_Bill_PriceTrack pp
  JOIN pub_ptype p on pp.pid = p._id
  JOIN pub_btype b on pp.bid = b._id
  join EcShopCustomer ec on ec.CardID=b.btypeid
  JOIN EcShopSyncUpLoadProducts esup on esup.ptypeid=p.ptypeid
  JOIN EcShopPriceTrack c on c.SalePrice != pp.LastBuyDiscountPrice	AND c.btypeid = b.btypeid	AND c.PtypeID = p.PtypeID	AND c.Stypeid = pp.sid
WHERE
b.btypeid LIKE '00001%'
AND b.soncount = 0;";


            DataSet dt = new DataSet();
            DataTable ResTable = new DataTable();
            // A failing query is logged under the caption GetAllPriceTrack and not rethrown;
            // execution continues with dt as it was before the call.
            try
            {
                dt = db.GetDataSet(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllPriceTrack";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
            }
            // UNION ALL gives a single table, so both new and changed tracks are read from
            // Tables[0].
            ResTable = dt.Tables[0];
            if (ResTable != null && ResTable.Rows.Count > 0)
            {
                for (int i = 0; i < ResTable.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = ResTable.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = ResTable.Rows[i]["busercode"].ToString();
                    p.BtypeID = ResTable.Rows[i]["btypeid"].ToString();
                    p.Stypeid = ResTable.Rows[i]["stypeid"].ToString();
                    p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                    p.SalePrice = ResTable.Rows[i]["SalePrice"].ToString();
                    // Every track is sent in one fixed unit: UnitID "0", rate "1" and a fixed unit
                    // name, whatever unit the source bill used.
                    p.UnitID = "0";
                    p.UnitRate = "1";
                    p.UnitName = "个";
                    // Contains uses PriceTrack's equality on newly created objects.
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// 返回管家婆软件删除价格跟踪信息
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            // Falls back to the default database when no db is given.
            if (db == null) db = DatabaseContext.GetSoftDB();

            List<PriceTrack> list = new List<PriceTrack>();
            // Lists tracks already synced into EcShopPriceTrack that no longer have a matching
            // SCM_Bill_PriceTrack row for the same customer, product and stypeid, so the shop side
            // can remove them. The left joins turn ptypeid and btypeid into internal _id values.
            // If the product or customer has been removed from Pub_Ptype or Pub_Btype, those ids
            // are null, the NOT EXISTS subquery finds nothing, and the row is returned. At most 20
            // rows are returned per call.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join Pub_Ptype p ON pp.PtypeID=p.PtypeID
                left join Pub_Btype b ON pp.BtypeID=b.BtypeID
                WHERE NOT Exists (SELECT TOP 1 1 FROM SCM_Bill_PriceTrack a  WHERE a.bid = b._id AND a.pid = p._ID AND a.sid=pp.stypeid)
                ";
            // There is no try block here, so a query failure reaches the caller.
            DataTable ResTable = db.GetDataTable(sql);
            if (ResTable != null && ResTable.Rows.Count > 0)
            {
                for (int i = 0; i < ResTable.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = ResTable.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = ResTable.Rows[i]["busercode"].ToString();
                    p.BtypeID = ResTable.Rows[i]["btypeid"].ToString();
                    p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                    p.SalePrice = ResTable.Rows[i]["saleprice"].ToString();
                    // Stypeid comes from the synced table, so the removal refers to exactly the
                    // row that was stored earlier.
                    p.Stypeid = ResTable.Rows[i]["Stypeid"].ToString();
                    // Uses the same fixed unit values as Sync_PriceTrack, so removals match what
                    // was sent.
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
        /// 获取需要同步的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            try
            {
                // Falls back to the default database when no db is given.
                if (db == null)
                    db = DatabaseContext.GetSoftDB();
                string sessionclassid = "";
                // Only the presence of si.productclassids matters, not its content. When it is
                // set, products are limited to those whose parent class id appears in
                // EcShopProductClass; otherwise no class limit applies.
                if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                {
                    sessionclassid = " and a.parid in(select ProductClassid from EcShopProductClass)";
                }

                string UpdateStandardType = "";
                string sql_fields_add = "";
                // When the shop's AppKey and AppSecret equal the fixed pair checked here, changes
                // to the name, highestprice or memberprice also count as changes, and the query
                // adds mktprice, memberprice and PreSalePrice10 (taken from memberprice).
                // Otherwise only PreSalePrice10 = 0 is added. The reads of MktPrice and
                // memberprice further down sit behind the same test, because those columns exist
                // only in this case.
                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                {
                    UpdateStandardType = @" OR c.ProductName!=a.FullName or d.highestprice!=c.mktprice or d.memberprice!=c.PrePrice10";
                    sql_fields_add = @" , isnull(d.highestprice,0) AS mktprice,isnull(d.memberprice,0) as memberprice,isnull(d.memberprice,0) as PreSalePrice10";

                }
                else
                {
                    sql_fields_add = @",0 as PreSalePrice10";
                }
              
// Products never uploaded and not marked in EcShopSyncUpLoadProducts_SyncDelete count as new. A
// product in the delete table is therefore not offered again here.
string sql_1 = @" (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeid not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
// Products already uploaded count as changed when the product number, the retail price or
// PrePrice1 to PrePrice6 differ from the stored copy. When the key pair above matches, name,
// market price and member price (stored as PrePrice10) are compared too.
string sql_2 = @"
                    a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode " + UpdateStandardType + @" or c.Price!=d.RetailPrice or c.PrePrice1!=d.PrePrice1 or c.PrePrice2!=d.PrePrice2 or c.PrePrice3!=d.PrePrice3 or c.PrePrice4!=d.PrePrice4 or c.PrePrice5!=d.PrePrice5 or c.PrePrice6!=d.PrePrice6 ) and c.ptypeid=a.ptypeid)
                ";
                
                // Only leaf products (soncount = 0) are taken, and the root '00000' is excluded.
                // The unit2 and UnitRate1 subqueries each take the same single row from
                // pub_ptype_utype. PreSalePrice7 to
                // PreSalePrice9 are always 0.
                string sql = @"
                select  top 20 a.usercode,a.ptypeid AS typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,e.FullName as unit1,(SELECT TOP 1 pu.fullname FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS unit2, (SELECT TOP 1 pp.rate FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS UnitRate1,a.Standard,a.type,a.Area,
				isnull(d.PrePrice1,0) as PreSalePrice1,isnull(d.PrePrice2,0) as PreSalePrice2,isnull(d.PrePrice3,0) as PreSalePrice3,isnull(d.PrePrice4,0) as PreSalePrice4,
				isnull(d.PrePrice5,0) as PreSalePrice5,isnull(d.PrePrice6,0) as PreSalePrice6,0 as PreSalePrice7,0 as PreSalePrice8,
				0 as PreSalePrice9,a.comment,'' as PyCode,a.BarCode as EntryCode ,'' as name " + sql_fields_add + @"
				from Pub_Ptype a
				left join Pub_PType_Price d  ON d.pid=a._id
				left join Pub_UType e ON e._ID=a.baseUnitID
				where a.soncount=0 and a.ptypeid!='00000' and {0} {1}
                order by a.usercode ;";
                DataSet dt = new DataSet();
                DataTable ResTable = new DataTable();
                try
                {
                    // Two statements go in one batch with the same class filter, giving Tables[0]
                    // for new products and Tables[1] for changed ones. Each holds at most 20 rows
                    // ordered by usercode.
                    dt = db.GetDataSet(string.Format(sql, sql_1, sessionclassid) + ";" + string.Format(sql, sql_2, sessionclassid));
                }
                catch (Exception ex2)
                {
                    // A failing batch is logged under GetSyncSoftProductsTimeOut and not rethrown
                    // here; the code below then reads dt as it stands.
                    ILog log2 = LogHelper.GetLogger();
                    log2.Caption = "GetSyncSoftProductsTimeOut";
                    log2.Content.AppendNewLine(ex2.Message);
                    log2.WriteLog();
                }
                List<ProductInfo> list = new List<ProductInfo>();
                // New products are read first, so when the same usercode appears in both tables,
                // the row from the new-products table is the one kept.
                ResTable = dt.Tables[0];
                if (ResTable != null && ResTable.Rows.Count > 0)
                {
                    for (int i = 0; i < ResTable.Rows.Count; i++)
                    {
                        // Each row is mapped inside its own try, so one bad row is logged with its
                        // index in the caption and skipped while the rest are still read.
                        try
                        {
                            ProductInfo p = new ProductInfo();
                            p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                            p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                            p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                            p.Area = ResTable.Rows[i]["area"].ToString();
                            p.PComment = ResTable.Rows[i]["comment"].ToString();
                            // Prices are turned into decimals from their string form through
                            // ConvertHelper. PreSalePrice7 to PreSalePrice9 are selected as
                            // constant 0 in the query.
                            p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                            p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                            p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                            p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                            p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                            p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                            p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                            p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                            p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                            p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                            p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                            // Must test the same condition as the query builder above, since
                            // MktPrice and memberprice are only selected in that case.
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            { 
                                p.MktPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["MktPrice"].ToString());
                                p.MemberPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["memberprice"].ToString());
                            } 

                            p.Standard = ResTable.Rows[i]["Standard"].ToString();
                            p.Type = ResTable.Rows[i]["type"].ToString();
                            p.Unit = ResTable.Rows[i]["unit1"].ToString();
                            // BigUnit and UnitRate come from the same pub_ptype_utype row: the one
                            // with the lowest rate, ties broken by uid. A product with no extra
                            // unit gets empty strings for both.
                            p.BigUnit = ResTable.Rows[i]["unit2"].ToString();
                            p.UnitRate = ResTable.Rows[i]["UnitRate1"].ToString();
                            p.BarCode = ResTable.Rows[i]["EntryCode"].ToString();
                            p.PYCode = ResTable.Rows[i]["PyCode"].ToString();
                            p.ShortName = ResTable.Rows[i]["name"].ToString();
                            // Removes duplicates by ProductNo (usercode), not by ProductID.
                            if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                            {
                                list.Add(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + i;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog();
                        }
                    }
                }

                // Changed products, mapped the same way and appended after the new ones.
                ResTable = dt.Tables[1];
                if (ResTable != null && ResTable.Rows.Count > 0)
                {
                    for (int i = 0; i < ResTable.Rows.Count; i++)
                    {
                        try
                        {
                            ProductInfo p = new ProductInfo();
                            p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                            p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                            p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                            p.Area = ResTable.Rows[i]["area"].ToString();
                            p.PComment = ResTable.Rows[i]["comment"].ToString();
                            p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                            p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                            p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                            p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                            p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                            p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                            p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                            p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                            p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                            p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                            p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                p.MktPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["MktPrice"].ToString());
                                p.MemberPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["memberprice"].ToString());
                            } 

                            p.Standard = ResTable.Rows[i]["Standard"].ToString();
                            p.Type = ResTable.Rows[i]["type"].ToString();
                            p.Unit = ResTable.Rows[i]["unit1"].ToString();
                            p.BigUnit = ResTable.Rows[i]["unit2"].ToString();
                            p.UnitRate = ResTable.Rows[i]["UnitRate1"].ToString();
                            p.BarCode = ResTable.Rows[i]["EntryCode"].ToString();
                            p.PYCode = ResTable.Rows[i]["PyCode"].ToString();
                            p.ShortName = ResTable.Rows[i]["name"].ToString();
                            if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                            {
                                list.Add(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + i;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog();
                        }
                    }
                }

                // Returns null rather than an empty list when nothing qualifies, so callers must
                // check for null.
                if (list.Count == 0)
                    return null;
                return list;
            }
            catch (Exception ex)
            {
                // Any exception not handled by a per-row try ends here, is logged under
                // GetSyncSoftProducts, and null is returned, the same result as having nothing to
                // sync.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProducts";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return null;
            }
        }

        /// <summary>
        /// 获取需要同步的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            // Falls back to the default database when no db is given.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

                // Returns leaf products listed in EcShopSyncUpLoadProducts_SyncDelete that still
                // exist in Pub_Ptype, up to 20 ordered by usercode, with the same columns as
                // Sync_Products. PreSalePrice10 is always 0, there is no key-pair branch, and no
                // class filter is applied.
                string sql = @"
            select  top 20 a.usercode,a.ptypeid AS typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,e.FullName as unit1,(SELECT TOP 1 pu.fullname FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS unit2, (SELECT TOP 1 pp.rate FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS UnitRate1,a.Standard,a.type,a.Area,
			isnull(d.PrePrice1,0) as PreSalePrice1,isnull(d.PrePrice2,0) as PreSalePrice2,isnull(d.PrePrice3,0) as PreSalePrice3,isnull(d.PrePrice4,0) as PreSalePrice4,
			isnull(d.PrePrice5,0) as PreSalePrice5,isnull(d.PrePrice6,0) as PreSalePrice6,0 as PreSalePrice7,0 as PreSalePrice8,
			0 as PreSalePrice9,0 as PreSalePrice10,a.comment,'' as PyCode,a.BarCode as EntryCode ,'' as name 
			from Pub_Ptype a
			left join Pub_PType_Price d  ON d.pid=a._id
			left join Pub_UType e ON e._ID=a.baseUnitID
			where a.soncount=0 and a.ptypeid!='00000' and  a.ptypeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode";
                // There is no try around the query, so a database error reaches the caller; only
                // per-row mapping errors are caught below.
                DataTable ResTable = db.GetDataTable(sql);
                List<ProductInfo> list = new List<ProductInfo>();
                for (int i = 0; i < ResTable.Rows.Count; i++)
                {
                    try
                    {
                        ProductInfo p = new ProductInfo();
                        p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                        p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                        p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                        p.Area = ResTable.Rows[i]["area"].ToString();
                        p.PComment = ResTable.Rows[i]["comment"].ToString();
                        p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                        p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                        p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                        p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                        p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                        p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                        p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                        p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                        p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                        p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                        p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                        p.Standard = ResTable.Rows[i]["Standard"].ToString();
                        p.Type = ResTable.Rows[i]["type"].ToString();
                        p.Unit = ResTable.Rows[i]["unit1"].ToString();
                        p.BigUnit = ResTable.Rows[i]["unit2"].ToString();
                        p.UnitRate = ResTable.Rows[i]["UnitRate1"].ToString();
                        p.BarCode = ResTable.Rows[i]["EntryCode"].ToString();
                        p.PYCode = ResTable.Rows[i]["PyCode"].ToString();
                        p.ShortName = ResTable.Rows[i]["name"].ToString();
                        // Keeps the first row for each ProductNo.
                        if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                        {
                            list.Add(p);
                        }
                    }
                    catch (Exception ex)
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Caption = "GetSyncSoftProducts" + i;
                        log.Content.AppendNewLine(ex.Message);
                        log.WriteLog();
                    }
                }
                // Returns an empty list, not null, when nothing matches, unlike Sync_Products.
                return list;
        }
        /// <summary>
        /// 获取需要同步的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            try
            {
                // Falls back to the default database when no db is given.
                if (db == null)
                    db = DatabaseContext.GetSoftDB();
                string sessionclassid = "";
                // The shop's class setting narrows the set only by its presence, as in
                // Sync_Products.
                if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                {
                    sessionclassid = " and a.parid in(select ProductClassid from EcShopProductClass)";
                }

                string UpdateStandardType = "";
                string sql_fields_add = "";
                // The same key-pair test as in Sync_Products adds the name, market price and
                // member price to both the change check and the selected columns.
                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                {
                    UpdateStandardType = @" OR c.ProductName!=a.FullName or d.highestprice!=c.mktprice or d.memberprice!=c.PrePrice10";
                    sql_fields_add = @" , isnull(d.highestprice,0) AS mktprice,isnull(d.memberprice,0) as memberprice,isnull(d.memberprice,0) as PreSalePrice10";

                }
                else
                {
                    sql_fields_add = @",0 as PreSalePrice10";
                }
       // Products that have never been sent through the price sync: no row yet in
       // EcShopSyncUpLoadProductsPrice.
       string sql_1 =@" a.ptypeid not in (select PtypeID from EcShopSyncUpLoadProductsPrice) ";
            
			// Products whose price-sync copy differs in product number, retail price, PrePrice1 to
			// PrePrice6, or the extra fields above. The comparison is against
			// EcShopSyncUpLoadProductsPrice, not the product upload table.
			string sql_2 =@"
				a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.productno!=a.usercode " + UpdateStandardType + @" or c.Price!=d.RetailPrice or c.PrePrice1!=d.PrePrice1 or c.PrePrice2!=d.PrePrice2 or c.PrePrice3!=d.PrePrice3 or c.PrePrice4!=d.PrePrice4 or c.PrePrice5!=d.PrePrice5 or c.PrePrice6!=d.PrePrice6 ) and c.ptypeid=a.ptypeid)	
                ";
                // Only products already in EcShopSyncUpLoadProducts qualify. The class restriction
                // on EcShopProductClass comes only through sessionclassid, when the shop has
                // productclassids set.
                string sql = @"
                select  top 20 a.usercode,a.ptypeid AS typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,e.FullName as unit1,(SELECT TOP 1 pu.fullname FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS unit2, (SELECT TOP 1 pp.rate FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS UnitRate1,a.Standard,a.type,a.Area,
				isnull(d.PrePrice1,0) as PreSalePrice1,isnull(d.PrePrice2,0) as PreSalePrice2,isnull(d.PrePrice3,0) as PreSalePrice3,isnull(d.PrePrice4,0) as PreSalePrice4,
				isnull(d.PrePrice5,0) as PreSalePrice5,isnull(d.PrePrice6,0) as PreSalePrice6,0 as PreSalePrice7,0 as PreSalePrice8,
				0 as PreSalePrice9,a.comment,'' as PyCode,a.BarCode as EntryCode ,'' as name  " + sql_fields_add + @"
				from Pub_Ptype a
				left join Pub_PType_Price d  ON d.pid=a._id
				left join Pub_UType e ON e._ID=a.baseUnitID
				where a.soncount=0 and a.ptypeid!='00000' and -- a.deleted=0 and
				a.ptypeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and
                {0} {1}
                order by a.usercode ;";
                DataSet dt = new DataSet();
                DataTable ResTable = new DataTable();
                try
                {
                    // One batch with two statements: Tables[0] holds up to 20 products new to
                    // price sync, and Tables[1] holds up to 20 whose prices changed.
                    dt = db.GetDataSet(string.Format(sql, sql_1, sessionclassid) + ";" + string.Format(sql, sql_2, sessionclassid));
                }
                catch (Exception ex2)
                {
                    // A failing batch is logged under GetSyncSoftProductsPriceTimeOut; execution
                    // then carries on to read dt.
                    ILog log2 = LogHelper.GetLogger();
                    log2.Caption = "GetSyncSoftProductsPriceTimeOut";
                    log2.Content.AppendNewLine(ex2.Message);
                    log2.WriteLog();
                }
                List<ProductInfo> list = new List<ProductInfo>();
                ResTable = dt.Tables[0];
                if (ResTable != null && ResTable.Rows.Count > 0)
                {
                    for (int i = 0; i < ResTable.Rows.Count; i++)
                    {
                        try
                        {
                            // Only the identity fields and prices are filled; unit, area, barcode
                            // and comment are not read in this method.
                            ProductInfo p = new ProductInfo();
                            p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                            p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                            p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                            p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                            p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                            p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                            p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                            p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                            p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                            p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                            p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                            p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                            p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                            p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                            // Same key-pair test as the query, so the MktPrice and memberprice
                            // columns are read only when they were selected.
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                p.MktPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["MktPrice"].ToString());
                                p.MemberPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["memberprice"].ToString());
                            } 

                            // Keeps one entry per ProductNo; the new-products table is read first,
                            // so its row is kept on a clash.
                            if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                            {
                                list.Add(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProductsPrice" + i;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog();
                        }
                    }
                }
                // Second table: changed prices, appended after the new ones.
                ResTable = dt.Tables[1];
                if (ResTable != null && ResTable.Rows.Count > 0)
                {
                    for (int i = 0; i < ResTable.Rows.Count; i++)
                    {
                        try
                        {
                            ProductInfo p = new ProductInfo();
                            p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                            p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                            p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                            p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                            p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                            p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                            p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                            p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                            p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                            p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                            p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                            p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                            p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                            p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                p.MktPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["MktPrice"].ToString());
                                p.MemberPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["memberprice"].ToString());
                            }
                            if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                            {
                                list.Add(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProductsPrice" + i;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog();
                        }
                    }
                }

                // Returns null when there is nothing to sync.
                if (list.Count > 0)
                    return list;
                return null;
            }
            catch (Exception ex)
            {
                // Any error outside the per-row handlers is logged under GetSyncSoftProductsPrice
                // and reported as null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProductsPrice";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return null;
            }
        }

        /// <summary>
        /// Fetches products for a manual sync from a comma-separated list of ptypeids, ignoring
        /// whether they were synced before.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            try
            {
                // Falls back to the default database when no db is given.
                if (db == null)
                    db = DatabaseContext.GetSoftDB();
                string sessionclassid = "";
                // An empty list or "-1" adds no id filter, so the query then returns the first 20
                // leaf products by usercode.
                if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
                {
                    List<string> ids = new List<string>();
                    foreach (string id in ptypeids.Split(','))
                    {
                        // Each id is trimmed of spaces and surrounding single quotes, inner quotes
                        // are doubled, and the result is wrapped in quotes. For example, "001,
                        // '002'" splits into "001" and " '002'", and both end up as '001','002'
                        // inside the IN list.
                        ids.Add("'" + id.Trim().Trim('\'').Replace("'", "''") + "'");
                    }
                    sessionclassid = "and  a.ptypeid in (" + string.Join(",", ids.ToArray()) + ")";
                }
               
                string sql_fields_add = "";
                // Same key-pair test as the other product queries, to add the market and member
                // price columns.
                if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                {
                    sql_fields_add = @" , isnull(d.highestprice,0) AS mktprice,isnull(d.memberprice,0) as memberprice,isnull(d.memberprice,0) as PreSalePrice10";

                }
                else
                {
                    sql_fields_add = @",0 as PreSalePrice10";
                }
           
				// Same column set as Sync_Products but with no sync-table filter. TOP 20 still
				// applies, so if 30 ids are given only the first 20 by usercode are returned.
				string sql =@"
                select  top 20 a.usercode,a.ptypeid AS typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,e.FullName as unit1,(SELECT TOP 1 pu.fullname FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS unit2, (SELECT TOP 1 pp.rate FROM pub_ptype_utype pp LEFT JOIN Pub_UType pu ON pp.uid=pu._id WHERE pp.pid=a._id ORDER BY pp.rate,pp.uid) AS UnitRate1,a.Standard,a.type,a.Area,
                isnull(d.PrePrice1,0) as PreSalePrice1,isnull(d.PrePrice2,0) as PreSalePrice2,isnull(d.PrePrice3,0) as PreSalePrice3,isnull(d.PrePrice4,0) as PreSalePrice4,
                isnull(d.PrePrice5,0) as PreSalePrice5,isnull(d.PrePrice6,0) as PreSalePrice6,0 as PreSalePrice7,0 as PreSalePrice8,
                0 as PreSalePrice9,a.comment,'' as PyCode,a.BarCode as EntryCode ,'' as name  " + sql_fields_add + @"
                from Pub_Ptype a
                left join Pub_PType_Price d  ON d.pid=a._id
                left join Pub_UType e ON e._ID=a.baseUnitID
                where a.soncount=0 and a.ptypeid!='00000' 
                " + sessionclassid + " order by a.usercode ";
                DataTable ResTable = new DataTable();
                try
                {
					// If the query fails, the error is logged and ResTable stays the empty table
					// created above, so the method returns null.
					ResTable= db.GetDataTable(sql);
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "GetSyncSoftProductsTimeOut";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog();
                }
                // A null or empty result returns null instead of an empty list.
                if (ResTable != null && ResTable.Rows.Count > 0)
                {
                    List<ProductInfo> list = new List<ProductInfo>();
                    for (int i = 0; i < ResTable.Rows.Count; i++)
                    {
                        try
                        {
                            ProductInfo p = new ProductInfo();
                            p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                            p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                            p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                            p.Area = ResTable.Rows[i]["area"].ToString();
                            p.PComment = ResTable.Rows[i]["comment"].ToString();
                            p.PrePrice1 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice1"].ToString());
                            p.PrePrice2 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice2"].ToString());
                            p.PrePrice3 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice3"].ToString());
                            p.PrePrice4 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice4"].ToString());
                            p.PrePrice5 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice5"].ToString());
                            p.PrePrice6 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice6"].ToString());
                            p.PrePrice7 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice7"].ToString());
                            p.PrePrice8 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice8"].ToString());
                            p.PrePrice9 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice9"].ToString());
                            p.PrePrice10 = ConvertHelper.ToDecimal(ResTable.Rows[i]["PreSalePrice10"].ToString());
                            p.Price = ConvertHelper.ToDecimal(ResTable.Rows[i]["RetailPrice"].ToString());
                            if (si.AppKey == "YOUR_APP_KEY" && si.AppSecret == "YOUR_APP_SECRET")
                            {
                                p.MktPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["MktPrice"].ToString());
                                p.MemberPrice = ConvertHelper.ToDecimal(ResTable.Rows[i]["memberprice"].ToString());
                            } 
                            p.Standard = ResTable.Rows[i]["Standard"].ToString();
                            p.Type = ResTable.Rows[i]["type"].ToString();
                            p.Unit = ResTable.Rows[i]["unit1"].ToString();
                            p.BigUnit = ResTable.Rows[i]["unit2"].ToString();
                            p.UnitRate = ResTable.Rows[i]["UnitRate1"].ToString();
                            p.BarCode = ResTable.Rows[i]["EntryCode"].ToString();
                            p.PYCode = ResTable.Rows[i]["PyCode"].ToString();
                            p.ShortName = ResTable.Rows[i]["name"].ToString();
                            // Keeps the first row per ProductNo.
                            if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                            {
                                list.Add(p);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "GetSyncSoftProducts" + i;
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog();
                        }
                    }
                    return list;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Errors outside the per-row handlers are logged under GetSyncSoftProducts and
                // turned into null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetSyncSoftProducts";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
                return null;
            }
        }

        /// <summary>
        /// 返回管家婆软件删除或停用的商品信息
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            // Falls back to the default database when no db is given.
            if (db == null)
                db = DatabaseContext.GetSoftDB();

            List<ProductInfo> list = new List<ProductInfo>();
            try
            {
                // Returns up to 50 uploaded products whose ptypeid is no longer a leaf product
                // (other than '00000') in Pub_Ptype. This covers products removed from the source
                // and products that have become classes. Only PtypeID and ProductNo are read from
                // the EcShopSyncUpLoadProducts row.
                string sql = @"
                select top 50 * from EcShopSyncUpLoadProducts where
                ptypeid not in (
	                select ptypeid 
	                from Pub_Ptype  
	                where  soncount=0 and ptypeid!='00000'
                )";
                DataTable ResTable = db.GetDataTable(sql);
                for (int i = 0; i < ResTable.Rows.Count; i++)
                {
                    ProductInfo p = new ProductInfo();
                    p.ProductID = ResTable.Rows[i]["PtypeID"].ToString();
                    p.ProductNo = ResTable.Rows[i]["ProductNo"].ToString();
                    // Keeps one entry per ProductNo.
                    if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                    {
                        list.Add(p);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; the rows collected before the failure, or an
                // empty list, are returned.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";

                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
            }
            return list;
        }

        /// <summary>
        /// 获取需要同步的商品库存
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Sets the page size on the db object before the stock query is built.
            db.PageSize = 100;
            string SessionclassIDs = string.Empty;
            // The class limit again depends only on whether the shop has productclassids set.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                SessionclassIDs = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Builds #temptable_prostock in three steps, each capped at 30 rows, so one call
            // returns at most 90 product and warehouse pairs. Step one adds pairs for uploaded
            // leaf products and leaf warehouses that are not yet in EcShopSyncProductStockCounts.
            // Step two adds recorded pairs whose stored qty differs from the current stock total.
            // Step three adds recorded pairs with nonzero stored qty whose warehouse no longer has
            // any stock row for that product, with qty 0 so the shop can be zeroed. Qty is the sum
            // of SCM_Main_GoodsStocks rows, 0 when there are none; for example, rows of 5 and 3
            // give 8, and a stored 6 puts the pair into step two. The temp table takes its column
            // names from the first SELECT INTO, and the later INSERTs fill columns by position.
            string sql3 = @"
                select top 30 a.ptypeid,a.usercode,isnull(a.fullname,a.ptypeid+'的商品') as fullname,sk.ktypeid ,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from SCM_Main_GoodsStocks where PID=a._id and KID=sk._id),0) as qty
                --,isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from Pub_Ptype a  
                left join SCM_Main_GoodsStocks sg on a._id=sg.pid
                left join Pub_Ktype sk on sk._id=sg.kid
				where a.soncount=0 and   sk.soncount=0 " + SessionclassIDs + @" and 
                a.ptypeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (a.ptypeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.ktypeid  and ptypeid=a.ptypeid))
                
                insert into #temptable_prostock 
                select top 30 a.ptypeid,a.usercode,isnull(a.fullname,a.ptypeid+'的商品') as fullname,sk.ktypeid ,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from SCM_Main_GoodsStocks where PID=a._id and KID=sk._id),0) as qty
                from Pub_Ptype a  
                left join SCM_Main_GoodsStocks sg on a._id=sg.pid
                left join Pub_Ktype sk on sk._id=sg.kid
				where a.soncount=0 and   sk.soncount=0 " + SessionclassIDs + @" and
                a.ptypeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where isnull(c.qty,0)!=isnull((select SUM(qty) from SCM_Main_GoodsStocks where PID=a._id and Kid=sk._ID),0) 
                and c.ptypeid=a.ptypeid and c.Ktypeid=sk.Ktypeid)<>0
 
                insert into #temptable_prostock 
                      SELECT top 30 e.[PtypeID] as typeid
                      ,e.[ProductNo] as usercode
                      ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
                      ,e.[KtypeID]
                      ,e.[KUserCode]
                      ,e.[KFullName]
                      ,0 AS [Qty] 
                      FROM [EcShopSyncProductStockCounts] e 
                      WHERE e.ktypeid NOT IN
						(select DISTINCT pk.ktypeid 
						 from  SCM_Main_GoodsStocks sg
						 LEFT JOIN Pub_Ptype pp ON pp._id = sg.pid
						 LEFT JOIN Pub_ktype pk ON pk._id = sg.kid
						 where pp.ptypeid=e.ptypeid and pk.ktypeid=e.ktypeid   group by pk.ktypeid
						) 
						and isnull(e.qty,0)!=0
                select * from #temptable_prostock 
                drop table #temptable_prostock";
            DataTable ResTable = new DataTable();
            try
            {
                // If the batch fails, the error is logged and ResTable stays empty, so an empty
                // list is returned.
                ResTable = db.GetDataTable(sql3);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "GetAllSoftWareNeedToSyncProductStockCounts";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog();
            }

            List<GoodsInfo> list = new List<GoodsInfo>();

            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                GoodsInfo p = new GoodsInfo();
                p.ProductID = ResTable.Rows[i]["ptypeid"].ToString();
                p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                // Qty is turned into a decimal from its string form; a null sum has already become
                // 0 in SQL.
                p.Qty = ConvertHelper.ToDecimal(ResTable.Rows[i]["Qty"].ToString());
                p.KTypeID = ResTable.Rows[i]["ktypeid"].ToString();
                p.KUserCode = ResTable.Rows[i]["kusercode"].ToString();
                p.KFullName = ResTable.Rows[i]["kfullname"].ToString();
                // Steps one and two join every stock row of a product, so the same pair can come
                // back several times with the same summed qty. Only the first row per ProductNo
                // and warehouse pair is kept.
                if (!list.Exists((GoodsInfo x) => x.ProductNo == p.ProductNo && x.KTypeID == p.KTypeID))
                {
                    list.Add(p);
                }
            }
            return list;
        }
        /// <summary>
        /// Returns one page of leaf products that are neither uploaded nor marked for deletion, for
        /// picking products that have not been synced yet.
        /// </summary>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Sets 20 rows per page on the db query builder, which the GetResultToTable call below
            // uses.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();
            Table.Append(" pub_ptype a  ");
            StringHelper sh = new StringHelper();
            string issessionclass;
            // Looks at productclassids on the first ecshops row. When it is empty, every product
            // gets the fixed "yes" value; otherwise a product gets the "yes" value only if its
            // parent class is in EcShopProductClass and the "no" value otherwise.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                issessionclass = "(select '是') as isclass";
            }
            else
            {
                issessionclass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // productclassname is looked up from the parent row, so a product whose parid matches
            // no Pub_Ptype row gets null there.
            sh.Append("a.usercode,a.ptypeid as typeid,a.fullname,(select b.fullname from pub_ptype b where b.ptypeid=a.parid) as productclassname," + issessionclass);
            // Registers the table source and a.ptypeid as the key column for paging; ColumnNames,
            // filters and the sort are added to the same builder before the query runs.
            db.AddSelect(Table.ToString(), "a.ptypeid");
            db.ColumnNames = sh.ToString();
            db.AddFilter("a.ptypeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.ptypeid not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.ptypeid!='00000'");
            db.AddWhereByTextBox("a.fullname", pq.Productname);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo);
            // ProductClass "-1" limits the page to products directly under the root '00000'. Any
            // other value is a prefix match on parid with quotes doubled, so "0001" matches every
            // parid starting with 0001.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }

            }
            db.SortColumnNames = "a.usercode";
            // Runs the built query for current_page and returns the total row and page counts
            // through the out parameters.
            DataTable ResTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                GoodsInfo p = new GoodsInfo();
                p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                p.ProductClassName = ResTable.Rows[i]["productclassname"].ToString();
                p.IsProductClass = ResTable.Rows[i]["isclass"].ToString();
                // This listing has no colour or size values, so fixed placeholders are filled in.
                p.ColorName = "-";
                p.SizeName = "";
                if (!list.Exists((GoodsInfo x) => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取管家婆商品库存列表
        /// </summary>       
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through leaf products for relation setup, 20 per page, sorted by usercode.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();
            Table.Append(" pub_ptype a  ");
            StringHelper sh = new StringHelper();
            sh.Append("a.usercode,a.ptypeid as typeid,a.fullname");
            db.AddSelect(Table.ToString(), "a.ptypeid");
            db.ColumnNames = sh.ToString();
            db.AddWhere("a.soncount ", "0");
            db.AddFilter("a.ptypeid!='00000'");
            db.AddWhereByTextBox("a.fullname", pq.Productname);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo);
            // Hides products whose upload row has IsSetRelational = 1; uploaded products without
            // that flag still appear.
            db.AddFilter("a.ptypeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            // Class filter works as in GetSoftNotSucProducts: "-1" for root children, otherwise a
            // parid prefix match.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }

            }
            db.SortColumnNames = "a.usercode";
            DataTable ResTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                GoodsInfo p = new GoodsInfo();
                p.ProductNo = ResTable.Rows[i]["usercode"].ToString();
                p.ProductName = ResTable.Rows[i]["fullname"].ToString();
                p.ProductID = ResTable.Rows[i]["typeid"].ToString();
                p.ColorName = "-";
                p.SizeName = "";
                if (!list.Exists((GoodsInfo x) => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        //获取管家婆的商品名称编码列表
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through EcShopSyncUpLoadProducts itself, so the names and prices shown are the
            // stored synced copies, not the current source values.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();
            Table.Append(" EcShopSyncUpLoadProducts a");
            StringHelper sh = new StringHelper();
            sh.Append("a.*");
            db.AddSelect(Table.ToString(), "a.ptypeid");
            db.ColumnNames = sh.ToString();
            db.AddWhereByTextBox("a.Productname", pq.Productname);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo);
            // The class filter is applied through pub_ptype because the upload table has no class
            // column; "-1" means direct children of '00000'.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select ptypeid from pub_ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select ptypeid from pub_ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }

            }
            db.SortColumnNames = "a.ProductNo";
            DataTable ResTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> list = new List<ProductInfo>();
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                ProductInfo p = new ProductInfo();
                p.ProductNo = ResTable.Rows[i]["ProductNo"].ToString();
                p.ProductName = ResTable.Rows[i]["Productname"].ToString();
                p.ProductID = ResTable.Rows[i]["ptypeid"].ToString();
                // DBNull becomes 0; any other value goes through decimal.Parse, which uses the
                // current culture and throws on text that is not a number.
                p.Price = ResTable.Rows[i]["Price"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["Price"].ToString());
                p.PrePrice1 = ResTable.Rows[i]["PrePrice1"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice1"].ToString());
                p.PrePrice2 = ResTable.Rows[i]["PrePrice2"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice2"].ToString());
                p.PrePrice3 = ResTable.Rows[i]["PrePrice3"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice3"].ToString());
                p.PrePrice4 = ResTable.Rows[i]["PrePrice4"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice4"].ToString());
                p.PrePrice5 = ResTable.Rows[i]["PrePrice5"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice5"].ToString());
                p.PrePrice6 = ResTable.Rows[i]["PrePrice6"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice6"].ToString());
                p.PrePrice7 = ResTable.Rows[i]["PrePrice7"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice7"].ToString());
                p.PrePrice8 = ResTable.Rows[i]["PrePrice8"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice8"].ToString());
                p.PrePrice9 = ResTable.Rows[i]["PrePrice9"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice9"].ToString());
                p.PrePrice10 = ResTable.Rows[i]["PrePrice10"] is System.DBNull ? 0 : decimal.Parse(ResTable.Rows[i]["PrePrice10"].ToString());
                // Keeps the first row per ProductNo.
                if (!list.Exists((ProductInfo x) => x.ProductNo == p.ProductNo))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取管家婆商品软件－商品一级分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // Top-level classes: rows directly under '00000' that have children (soncount <> 0),
            // so leaf products are left out.
            DataTable ResTable = db.GetDataTable("SELECT ptypeid as typeid,fullname,parid from pub_ptype where parid='00000' and soncount<>0");
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                ProductClassInfo p = new ProductClassInfo();
                p.ClassID = ResTable.Rows[i]["typeid"].ToString();
                p.ClassName = ResTable.Rows[i]["fullname"].ToString();
                p.Parid = ResTable.Rows[i]["parid"].ToString();
                // Keeps one entry per ClassID.
                if (!list.Exists((ProductClassInfo x) => x.ClassID == p.ClassID))
                {
                    list.Add(p);
                }
            }
            return list;
        }
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // Every node with children, at any depth, counts as a class here.
            DataTable ResTable = db.GetDataTable("select ptypeid as typeid,fullname,parid from pub_ptype where soncount<>0");
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                ProductClassInfo p = new ProductClassInfo();
                p.ClassID = ResTable.Rows[i]["typeid"].ToString();
                p.ClassName = ResTable.Rows[i]["fullname"].ToString();
                p.Parid = ResTable.Rows[i]["parid"].ToString();
                // Removes duplicates by ClassName, so two classes with the same name under
                // different parents appear only once, the first row read winning.
                if (!list.Exists((ProductClassInfo x) => x.ClassName == p.ClassName))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取管家婆商品软件－子商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> list = new List<ProductClassInfo>();
            // The parent id is bound as the @parid parameter rather than concatenated into the SQL
            // text.
            db.AddInParam("parid", productid);
            // Only direct child classes of the given id are returned, not deeper descendants, and
            // not leaf products.
            DataTable ResTable = db.GetDataTable("select ptypeid as typeid,fullname,parid from pub_ptype where parid=@parid and soncount<>0 ");
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                ProductClassInfo p = new ProductClassInfo();
                p.ClassID = ResTable.Rows[i]["typeid"].ToString();
                p.ClassName = ResTable.Rows[i]["fullname"].ToString();
                p.Parid = ResTable.Rows[i]["parid"].ToString();
                if (!list.Exists((ProductClassInfo x) => x.ClassID == p.ClassID))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// 数据库－获取商品信息
        /// </summary>
        /// <returns></returns>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo product = new ProductInfo();
            // The product code is bound as the @usercode parameter.
            db.AddInParam("usercode", pusercode);
            // The comma join requires a row in pub_PType_Price, so a product with no price row
            // returns null just like an unknown code.
            DataTable dt = db.GetDataTable("select a.*,b.PrePrice1,b.PrePrice2,b.PrePrice3,b.RetailPrice from pub_ptype a,pub_PType_Price b where a.UserCode=@usercode AND a._id=b.pid");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // Only the first matching row is used if several products or price rows share the
                // code.
                product.Area = dt.Rows[0]["area"].ToString();
                product.PComment = dt.Rows[0]["comment"].ToString();
                product.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["PrePrice1"].ToString());
                product.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["PrePrice2"].ToString());
                product.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["PrePrice3"].ToString());
                product.Price = ConvertHelper.ToDecimal(dt.Rows[0]["RetailPrice"].ToString());
                product.ProductID = dt.Rows[0]["ptypeid"].ToString();
                product.ProductName = dt.Rows[0]["fullname"].ToString();
                product.ProductNo = pusercode;
                product.Standard = dt.Rows[0]["standard"].ToString();
                product.Type = dt.Rows[0]["type"].ToString();
                // Unit is left empty; the base unit id is returned in UID instead.
                product.Unit = "";
                product._ID = dt.Rows[0]["_ID"].ToString();
                product.UID = dt.Rows[0]["baseUnitID"].ToString();
                return product;
            }
        }

        /// <summary>
        /// 获取S方库存列表
        /// </summary>       
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through the synced stock table, 20 per page, with the product name taken from
            // pub_ptype through a left join.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();
            Table.Append(" EcShopSyncProductStockCounts a  ");
            Table.Append(" left join pub_ptype b on a.ptypeid= b.ptypeid");
            StringHelper sh = new StringHelper();
            sh.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(Table.ToString(), "a.PtypeID");
            db.ColumnNames = sh.ToString();
            // Filters on product name, product number, warehouse name and warehouse code from the
            // query object.
            db.AddWhereByTextBox("b.fullname", pq.Productname);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode);

            // Class filter works through pub_ptype as in GetSoftProductBySync.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select ptypeid from pub_ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select ptypeid from pub_ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }

            }
            db.SortColumnNames = "a.PtypeID";
            DataTable ResTable = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < ResTable.Rows.Count; i++)
            {
                GoodsInfo p = new GoodsInfo();
                p.ProductID = ResTable.Rows[i]["ptypeid"].ToString();
                p.ProductNo = ResTable.Rows[i]["ProductNo"].ToString();
                p.Qty = ConvertHelper.ToDecimal(ResTable.Rows[i]["Qty"].ToString());
                p.ProductName = ResTable.Rows[i]["ProductName"].ToString();
                p.KTypeID = ResTable.Rows[i]["ktypeid"].ToString();
                p.KUserCode = ResTable.Rows[i]["kusercode"].ToString();
                p.KFullName = ResTable.Rows[i]["kfullname"].ToString();
                // Keeps the first row per ProductNo and warehouse pair.
                if (!list.Exists((GoodsInfo x) => x.ProductNo == p.ProductNo && x.KTypeID == p.KTypeID))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        /// <summary>
        /// 获取已经同步的商品特价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Same filter text as sql_1 in Sync_CXPrice, but with "in", so only promotions that
            // already have an EcShopCXPrice row are paged.
            string filterSQL = "t.ptypeid in (select ptypeId from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的商品特价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The opposite filter ("not in"): promotions not yet recorded in EcShopCXPrice.
            string filterSQL = "t.ptypeid not in (select ptypeId from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";

            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取已经同步的价格跟踪
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The filter is added to the price-track query of the shared helper below, which it
            // must fit.
            string filterSQL = "b.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取未同步的价格跟踪
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Opposite of the synced filter, using "not in".
            string filterSQL = "b.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";

            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        #region private
        /// <summary>
        /// 获取已(未)同步的价格跟踪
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
            // Shared by the synced and unsynced price-track listings; only filterSQL differs
            // between them.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();
            // Lists three tables separated by commas; the join conditions come as the first two
            // filters below, so they must stay in the builder together with the table list.
            Table.Append("SCM_Bill_PriceTrack pp ,pub_ptype p,pub_btype b");

            StringHelper sh = new StringHelper();
            sh.Append("pp.sid as stypeid,p.ptypeid,p.usercode,b.btypeid,isnull(pp.LastBuyDiscount,0) as costprice, isnull(pp.LastBuyDiscountPrice,0)  as SalePrice,b.usercode as busercode");
            db.AddFilter("pp.pid=p._id ");
            db.AddFilter("pp.bid=b._id ");
            // Same customer limit as Sync_PriceTrack: leaf customers whose btypeid starts with
            // '00001'.
            db.AddFilter("b.btypeid like '00001%'");
            db.AddWhere("b.soncount", "0");
            // pp.sid is the key column given to the paging builder; no sort column is set in this
            // method.
            db.AddSelect(Table.ToString(), "pp.sid");
            db.ColumnNames = sh.ToString();
            db.AddWhereByTextBox("p.usercode", no);
            db.AddFilter(filterSQL);
            DataTable result_tab = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> list = new List<PriceTrack>();
            if (result_tab != null && result_tab.Rows.Count > 0)
            {
                for (int i = 0; i < result_tab.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = result_tab.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = result_tab.Rows[i]["busercode"].ToString();
                    p.BtypeID = result_tab.Rows[i]["btypeid"].ToString();
                    p.Stypeid = result_tab.Rows[i]["stypeid"].ToString();
                    p.ProductNo = result_tab.Rows[i]["usercode"].ToString();
                    p.SalePrice = result_tab.Rows[i]["SalePrice"].ToString();
                    // Fixed unit values, as in Sync_PriceTrack.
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
        /// 获取已(未)同步的商品特价
        /// </summary>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Shared by the synced and unsynced promotion listings; only filterSQL differs between
            // them.
            db.PageSize = 20;
            StringHelper Table = new StringHelper();

            // Same derivation as the CTE in Sync_CXPrice, written as a derived table so the paging
            // builder can use it as its table source. There is no TOP here; paging limits each
            // page instead.
            Table.Append(@"
            (select distinct b.ptypeid,'0' AS BtypeId,begindate AS StartDate,EndDate,Price PromotePrice,row_number() OVER(PARTITION BY b.ptypeid,'0',begindate,EndDate order by  Price) as idenx 
            from  SCM_BillDetail_PromotionalSalebill a
            LEFT JOIN Pub_Ptype b ON  a.PID=b._id) t ");

            Table.Append("left join Pub_Ptype p on t.ptypeid=p.ptypeid ");

            StringHelper sh = new StringHelper();
            sh.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,'' as busercode ");

            // Keeps only the lowest-price row per product and date range, as idenx = 1 does in
            // Sync_CXPrice.
            db.AddWhere("t.idenx", "1");
            db.AddSelect(Table.ToString(), "t.ptypeid");
            // Newest promotions first, matching the order used by Sync_CXPrice.
            db.SortColumnNames = "t.StartDate desc";
            db.ColumnNames = sh.ToString();
            db.AddWhereByTextBox("p.usercode", no);
            db.AddFilter(filterSQL);
            DataTable result_tab = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<CXPrice> list = new List<CXPrice>();
            for (int i = 0; i < result_tab.Rows.Count; i++)
            {
                CXPrice p = new CXPrice();
                p.PtypeID = result_tab.Rows[i]["ptypeid"].ToString();
                p.ProductNo = result_tab.Rows[i]["UserCode"].ToString();
                p.BtypeID = result_tab.Rows[i]["btypeid"].ToString();
                p.BUserCode = result_tab.Rows[i]["busercode"].ToString();
                // Dates go through their string form into ConvertHelper.ToDateTime.
                p.StartDate = ConvertHelper.ToDateTime(result_tab.Rows[i]["StartDate"].ToString());
                p.EndDate = ConvertHelper.ToDateTime(result_tab.Rows[i]["EndDate"].ToString());
                p.PromotePrice = result_tab.Rows[i]["PromotePrice"].ToString();
                // Contains uses CXPrice's equality on newly created objects.
                if (!list.Contains(p))
                {
                    list.Add(p);
                }
            }
            return list;
        }

        #endregion
    }
}
