/*
 * Reads goods, stock, price and class data from the source software database and maps the
 * DataTable rows into ProductInfo, GoodsInfo and ProductClassInfo lists for syncing with the shop.
 * The Sync_ methods compare Bas_Goods and ERP_Inventory with the Ec-prefixed tracking tables,
 * using LEFT JOIN … IS NULL to find rows that are new or whose values differ. Most of them read
 * batches of at most 50 rows, and they fall back to DatabaseContext.GetSoftDB() when db is null.
 * The paged methods instead build the query on the IDataBase they are given (select, columns,
 * filters, sort) and then call GetResultToTable with 20-row pages. Promotion and price-track
 * methods return null.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Business.SyncDo.Software;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Version.GRASP.DRP_OBNOTEC
{
    /// <summary>
    /// Overrides BaseProduct with queries written against the Bas_Goods, Bas_Store, Bas_Unit and
    /// ERP_Inventory schema. The node column tnode is used as the product or class id, and pnode as
    /// the parent id.
    /// </summary>
    public class Product : BaseProduct
    {
        #region 重写的促销价格功能函数
        /// <summary>
        /// Returns null instead of a list, so no promotional prices are read from this software.
        /// </summary>
        public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
        {
            return null;
        }
        #endregion

        #region 重写的库存价调整功能函数
        /// <summary>
        /// Returns null, so no price-track rows are read from this software.
        /// </summary>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            return null;
        }

        /// <summary>
        /// Returns null, so no deleted price-track rows are read from this software.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            return null;
        }
        #endregion

        #region 重写的商品库存处理函数
        /// <summary>
        /// 获取管家婆软件的更新商品的库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A null db is replaced by the software database connection, so callers may pass null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The first branch returns inventory rows of uploaded goods whose product, store and
            // quantity have no exact match in EcShopSyncProductStockCounts, which means new or
            // changed stock. For example, a tracked row (P1, K1, 5) against an inventory Qty of 8
            // returns Qty 8. The second branch returns tracked pairs that no longer have an
            // inventory row, with Qty forced to 0. TOP 50 belongs to the first SELECT only, and
            // UNION drops rows that are identical in every column.
            var strSql = @"
                SELECT Top 50 goods.Tnode AS ptypeid, goods.Code AS pusercode, goods.FullName AS pfullname, store.tnode AS ktypeid, store.Code AS kusercode,
                        store.FullName AS kfullname, stock.Qty
                FROM    ERP_Inventory stock
                        JOIN Bas_Goods goods ON stock.GID = goods.[_ID]
                        JOIN Bas_Store store ON stock.SID = store.[_ID]
                        JOIN EcShopSyncUpLoadProducts ecproduct ON goods.[TNode] = ecproduct.PtypeID
                        LEFT JOIN EcShopSyncProductStockCounts ecstock ON goods.Tnode = ecstock.PtypeID AND store.Tnode = ecstock.KtypeID AND stock.Qty = ecstock.Qty
                WHERE   ecstock.PtypeID IS NULL
                UNION
                SELECT  PtypeID, ProductNo, ProductName, KtypeID, KUserCode, KFullName, 0 AS Qty
                FROM    EcShopSyncProductStockCounts ecstock
                        LEFT JOIN Bas_Goods goods ON ecstock.PtypeID = goods.[Tnode]
                        LEFT JOIN Bas_Store store ON ecstock.KtypeID = store.[Tnode]
                        LEFT JOIN ERP_Inventory stock ON stock.GID = goods.[_ID] AND stock.SID = store.[_ID]
                WHERE   stock.GID IS NULL";
            // Result column names come from the first SELECT, so the second branch's ProductNo and
            // KUserCode arrive under pusercode and kusercode.
            DataTable dt = db.GetDataTable(strSql);
            List<GoodsInfo> gila = new List<GoodsInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                // Qty arrives as text from ToString and is converted back to decimal by
                // ConvertHelper.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();

                // Keeps the first row for each product number and store pair. A later row with the
                // same ProductNo and KTypeID is dropped, even if its quantity differs.
                if (!gila.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    gila.Add(pi);
                }
            }
            return gila;
        }
        #endregion

        #region 重写的商品信息处理函数
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // An empty filter leaves {0} in the query blank, so goods of every class are
            // considered.
            string classFilter = "";
            // Only checks that si.productclassids is non-empty; the ids themselves are not used,
            // and the restriction comes from the EcShopProductClass table instead. si must not be
            // null here.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                classFilter = " and goods.pnode in(select ProductClassid from EcShopProductClass)";
            }
            // Returns active leaf goods (TotalSons = 0, Flag = 0) that have no tracking row
            // matching their id, code and all four prices. New goods qualify, and so do goods
            // where any of those values changed. For example, PreSalePrice 10 against a tracked
            // PrePrice1 of 9.5 fails the join and the row is returned. The inner join to Bas_Unit
            // excludes goods without a unit row, and Unit here is the unit's full name.
            string strSql = @"
            SELECT TOP 50
                    goods.tnode AS PTypeId, goods.Code AS PUserCode, goods.FullName AS PFullName, Origin AS Area,
                    goods.Memo AS PComment, PreBuyPrice AS PreBuyPrice, PreSalePrice AS PrePrice1, MediaPrice AS PrePrice2,
                    RetailPrice AS PrePrice3, goods.MemberPrice AS PrePrice4, MinPrice AS PrePrice5, Spec AS [Standard],
                    Pattern AS [Type], unit.FullName AS Unit, MUID1 AS BigUnit, MRate1 AS UnitRate, goods.BarCode AS BarCode,
                    goods.EasyCode AS PYCode, goods.BriefName AS ShortName
             FROM   Bas_Goods goods
                    JOIN Bas_Unit unit ON goods.UID = unit.[_ID]
                    LEFT JOIN EcShopSyncUpLoadProducts ecproduct ON goods.[tnode] = ecproduct.PtypeID AND goods.Code = ecproduct.ProductNo AND goods.PreSalePrice = ecproduct.PrePrice1 AND goods.MediaPrice = ecproduct.PrePrice2 AND goods.RetailPrice = ecproduct.PrePrice3 AND goods.MemberPrice = ecproduct.PrePrice4
             WHERE  TotalSons = 0 AND goods.Flag = 0 {0} AND ecproduct.PtypeID IS NULL";
            List<ProductInfo> pilist = new List<ProductInfo>();
            DataTable dt = db.GetDataTable(string.Format(strSql, classFilter));
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                pi.ProductName = dt.Rows[i]["pfullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["pcomment"].ToString();
                // CostPrice is taken from PreBuyPrice.
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["PreBuyPrice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                // PrePrice5 to PrePrice10 are sent as zero. The MinPrice column selected as
                // PrePrice5 is not read.
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // Price mirrors PrePrice1 (PreSalePrice) and MemberPrice mirrors PrePrice4
                // (MemberPrice), so both change whenever those columns do.
                pi.Price = pi.PrePrice1;
                pi.MemberPrice = pi.PrePrice4;
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["Unit"].ToString();
                pi.BigUnit = dt.Rows[i]["BigUnit"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["PYCode"].ToString();
                pi.ShortName = dt.Rows[i]["ShortName"].ToString();
                // Deduplicates by product code. The first row read for a code wins.
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }
        /// <summary>
        /// 返回管家婆软件开关关了情况下,ERP的启用商品(仅商品启用了)
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Selects leaf goods with Flag = 1 that still appear in the upload tracking table, up
            // to 50 rows. This is the same set Sync_DelProducts reads, but here exceptions reach
            // the caller instead of being logged.
            string strSql = @"
            SELECT TOP 50
                    goods.tnode AS PTypeId, Code AS PUserCode
            FROM    Bas_Goods goods
                    JOIN EcShopSyncUpLoadProducts ecproduct ON goods.[tnode] = ecproduct.PtypeID
            WHERE   TotalSons = 0 AND Flag = 1";
            DataTable dt = db.GetDataTable(strSql);
            List<ProductInfo> pilist = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                // DataRow column lookup falls back to a case-insensitive match, so "ptypeid" finds
                // the PTypeId alias.
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }
        /// <summary>
        /// 获取管家婆软件的更新商品的价格信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // The inner join limits results to goods already uploaded. The left join then keeps
            // those whose id and four prices have no exact row in EcShopSyncUpLoadProductsPrice,
            // for example after MediaPrice changes from 12 to 13. There is no Flag or TotalSons
            // filter here. Unit is the raw UID value, not a unit name.
            string strSql = @"
            SELECT TOP 50
                    goods.tnode AS PTypeId, Code AS PUserCode, FullName AS PFullName, Origin AS Area, Memo AS PComment,PreBuyPrice as PreBuyPrice,
                    PreSalePrice AS PrePrice1, MediaPrice AS PrePrice2, RetailPrice AS PrePrice3, goods.MemberPrice AS PrePrice4,
                    MinPrice AS PrePrice5, Spec AS [Standard], Pattern AS [Type], UID AS Unit, MUID1 AS BigUnit, MRate1 AS UnitRate,
                    goods.BarCode AS BarCode, EasyCode AS PYCode, BriefName AS ShortName
            FROM   Bas_Goods goods 
            JOIN EcShopSyncUpLoadProducts ecproduct ON goods.[tnode]=ecproduct.PtypeID
            LEFT JOIN EcShopSyncUpLoadProductsPrice ecprice
            ON goods.[tnode] = ecprice.PtypeID AND goods.PreSalePrice = ecprice.PrePrice1 AND goods.MediaPrice = ecprice.PrePrice2 AND goods.RetailPrice = ecprice.PrePrice3 AND goods.MemberPrice = ecprice.PrePrice4
            WHERE ecprice.PtypeID IS NULL";
            DataTable dt = db.GetDataTable(strSql);
            List<ProductInfo> pilist = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                // Only id, code, name and prices are filled. Area, unit, barcode and the other
                // descriptive fields keep their defaults.
                pi.ProductName = dt.Rows[i]["pfullname"].ToString();

                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["PreBuyPrice"].ToString());
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                // MemberPrice and Price follow PrePrice4 and PrePrice1, matching the mapping in
                // Sync_Products.
                pi.MemberPrice = pi.PrePrice4;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = pi.PrePrice1;
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }

        /// <summary>
        /// 获取管家婆软件更新商品信息
        /// </summary>
        /// <param name="ptypeids"></param>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string classFilter = "";
            // An empty value or "-1" adds no filter, so any 50 active leaf goods are returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                var paramNames = new List<string>();
                // Each comma-separated value becomes its own parameter after spaces and single
                // quotes are trimmed. For example, "'01', '02'" binds @ptypeid0 = 01 and @ptypeid1
                // = 02. The parameters are added to db before GetDataTable runs on the same
                // instance.
                foreach (var id in ptypeids.Split(','))
                {
                    var paramName = "ptypeid" + paramNames.Count;
                    db.AddInParam(paramName, id.Trim().Trim('\''));
                    paramNames.Add("@" + paramName);
                }
                // The ids are matched against goods.pnode, so they select goods by parent class,
                // not the goods themselves.
                classFilter = "and goods.pnode in (" + string.Join(",", paramNames.ToArray()) + ")";
            }
            // No tracking table is joined, so goods are returned whether or not they were synced
            // before.
            string strSql = @" SELECT TOP 50
                    tnode AS PTypeId, Code AS PUserCode, FullName AS PFullName, Origin AS Area, Memo AS PComment,PreBuyPrice as PreBuyPrice,
                    PreSalePrice AS PrePrice1, MediaPrice AS PrePrice2, RetailPrice AS PrePrice3, goods.MemberPrice AS PrePrice4,
                    MinPrice AS PrePrice5, Spec AS [Standard], Pattern AS [Type], UID AS Unit, MUID1 AS BigUnit, MRate1 AS UnitRate,
                    goods.BarCode AS BarCode, EasyCode AS PYCode, BriefName AS ShortName
            FROM    Bas_Goods goods
            WHERE   TotalSons = 0 AND Flag = 0 {0}";
            DataTable dt = db.GetDataTable(string.Format(strSql, classFilter));
            List<ProductInfo> pilist = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                pi.ProductName = dt.Rows[i]["pfullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["pcomment"].ToString();
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["PreBuyPrice"].ToString());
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
                pi.Price = pi.PrePrice1;
                pi.MemberPrice = pi.PrePrice4;
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["Unit"].ToString();
                pi.BigUnit = dt.Rows[i]["BigUnit"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["PYCode"].ToString();
                pi.ShortName = dt.Rows[i]["ShortName"].ToString();
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }

        /// <summary>
        /// 返回管家婆已停用的但在ERP已启用的商品信息
        /// </summary>
        /// <param name="si"></param>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<ProductInfo> pilist = new List<ProductInfo>();
            // Any exception during the query or mapping is logged as an error. The list built so
            // far, possibly empty, is still returned.
            try
            {
                // Leaf goods with Flag = 1 that are still listed in EcShopSyncUpLoadProducts,
                // capped at 50 rows.
                var strSql = @"
                    SELECT TOP 50
                            tnode AS PTypeId, Code AS ProductNo
                    FROM    Bas_Goods goods
                            JOIN EcShopSyncUpLoadProducts ecproduct ON goods.[tnode] = ecproduct.PtypeID
                    WHERE   TotalSons = 0 AND Flag = 1";

                DataTable dt = db.GetDataTable(strSql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var pi = new ProductInfo();
                    // Reads the PTypeId alias through a case-insensitive column match.
                    pi.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        pilist.Add(pi);
                    }
                }
            }
            catch (System.Exception ex)
            {
                var logHelper = LogHelper.GetLogger();
                logHelper.Caption = "返回管家婆软件删除或停用的商品信息出错";
                logHelper.Content.AppendNewLine(ex.Message);
                logHelper.WriteLog(LogType.Error);
            }

            return pilist;
        }
        #endregion

        #region  商品及价格设置
        /// <summary>
        /// 获取软件上未同步的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // db is dereferenced without a null fallback, so callers must supply a configured
            // instance. Pages hold 20 rows.
            db.PageSize = 20;
            StringHelper sh1 = new StringHelper();
            sh1.Append(" Bas_Goods a  ");
            StringHelper column = new StringHelper();
            column.Append("a.code,a.[tnode],a.fullname");
            // a.[tnode] is passed with the table, and the paged query is built from these two
            // values.
            db.AddSelect(sh1.ToString(), "a.[tnode]");
            db.ColumnNames = column.ToString();
            // Hides goods already uploaded and goods recorded in the SyncDelete table, so only
            // never-synced goods appear.
            db.AddFilter("a.[tnode] not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.[tnode] not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.Flag ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.code", pq.ProductNo, QueryOperator.Like);
            // "-1" selects goods directly under the top level (pnode '00000').
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.pnode='00000' ");
                }
                else
                {
                    // Any other class is a prefix match on pnode, with single quotes doubled. For
                    // example, "01" becomes "a.pnode like '01%'", which also matches deeper codes
                    // such as "0102".
                    db.AddFilter(" a.pnode like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }

            }

            //排序字段
            db.SortColumnNames = "a.code";

            // rowCount and pageCount come from the paged query, not from the deduplicated list.
            // The list can therefore be shorter than a page when codes repeat.
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pilist = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["code"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["tnode"].ToString();
                // This schema has no colour or size, so fixed placeholders are used.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }
        /// <summary>
        /// 获取软件商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows. Unlike GetSoftNotSucProducts, uploaded goods are only hidden
            // when IsSetRelational = 1, and the SyncDelete table is not checked.
            db.PageSize = 20;
            StringHelper sh1 = new StringHelper();
            sh1.Append(" Bas_Goods a  ");
            StringHelper column = new StringHelper();
            column.Append("a.code,a.[tnode],a.fullname");
            db.AddSelect(sh1.ToString(), "a.[tnode]");
            db.ColumnNames = column.ToString();
            db.AddWhere("a.flag ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.code", pq.ProductNo, QueryOperator.Like);
            // Goods without a tracking row, or with IsSetRelational not equal to 1, remain listed.
            db.AddFilter("a.tnode not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            // Same class handling as GetSoftNotSucProducts: "-1" means top-level goods, any other
            // value is a quoted prefix match on pnode.
            if (!string.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.pnode='00000' ");
                }
                else
                {
                    db.AddFilter(" a.pnode like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }

            }

            //排序字段
            db.SortColumnNames = "a.code";
            //调用多表查询，记录行数，总页数
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pilist = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["code"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["tnode"].ToString();
                // Fixed placeholders, as in GetSoftNotSucProducts.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }

        /// <summary>
        /// 获取中间表已同步的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through the upload tracking table itself rather than Bas_Goods, selecting all
            // of its columns.
            db.PageSize = 20;
            StringHelper sh1 = new StringHelper();
            sh1.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper column = new StringHelper();
            column.Append("a.*");
            db.AddSelect(sh1.ToString(), "a.ptypeid");
            db.ColumnNames = column.ToString();
            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            // Tracking rows have no class column, so the class filter is applied through a
            // subquery that maps ptypeid to Bas_Goods.pnode.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select tnode from Bas_Goods where pnode='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select tnode from Bas_Goods where pnode like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            //排序字段
            db.SortColumnNames = "a.ProductNo";

            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> pilist = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // A DBNull price becomes 0. Any other value goes through decimal.Parse, which uses
                // the current culture and throws FormatException on text it cannot parse.
                pi.Price = dt.Rows[i]["Price"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["Price"].ToString());
                pi.PrePrice1 = dt.Rows[i]["PrePrice1"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString());
                pi.PrePrice2 = dt.Rows[i]["PrePrice2"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString());
                pi.PrePrice3 = dt.Rows[i]["PrePrice3"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString());
                pi.PrePrice4 = dt.Rows[i]["PrePrice4"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString());
                pi.PrePrice5 = dt.Rows[i]["PrePrice5"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString());
                pi.PrePrice6 = dt.Rows[i]["PrePrice6"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString());
                pi.PrePrice7 = dt.Rows[i]["PrePrice7"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString());
                pi.PrePrice8 = dt.Rows[i]["PrePrice8"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString());
                pi.PrePrice9 = dt.Rows[i]["PrePrice9"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString());
                pi.PrePrice10 = dt.Rows[i]["PrePrice10"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString());
                // Deduplicates by ProductNo, as the other product loaders do.
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }
        #endregion

        #region  库存及其设置
        /// <summary>
        /// 获取软件上的商品一级分类
        /// </summary>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            var list = new List<ProductClassInfo>();
            // Returns every Bas_Goods row whose parent is '00000', with no TotalSons or Flag
            // filter. Top-level leaf goods and inactive nodes are included along with classes.
            DataTable dt = db.GetDataTable("select [tnode] as ptypeid,fullname as pfullname,pnode as parid from Bas_Goods where pnode='00000'");


            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["ptypeid"].ToString();
                pi.ClassName = dt.Rows[i]["pfullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                // Keeps the first row per ClassID.
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }

        /// <summary>
        /// 获取软件上的所有商品分类
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            //pnode=00000是一级分类
            var list = new List<ProductClassInfo>();
            // totalsons<>0 limits rows to nodes that have children, that is classes, at every
            // level. [flag]=0 limits them to active ones. Parid lets the caller rebuild the tree.
            DataTable dt = db.GetDataTable("select tnode as ptypeid,fullname as pfullname,pnode as parid from Bas_Goods where totalsons<>0 and [flag]=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["ptypeid"].ToString();
                pi.ClassName = dt.Rows[i]["pfullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }
        /// <summary>
        /// 根据指定父ID,获取软件商品下级分类
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            var list = new List<ProductClassInfo>();
            // The parent id is bound as @parid instead of being concatenated into the SQL.
            db.AddInParam("parid", productid);
            // Returns only direct child classes of the given parent; grandchildren need further
            // calls.
            DataTable dt = db.GetDataTable("select [tnode] as ptypeid,fullname as pfullname,pnode as parid from Bas_Goods where totalsons<>0 and [flag]=0 and pnode=@parid");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["ptypeid"].ToString();
                pi.ClassName = dt.Rows[i]["pfullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!list.Exists(x => x.ClassID == pi.ClassID))
                {
                    list.Add(pi);
                }

            }
            return list;
        }

        /// <summary>
        /// 获取软件上的商品的详细信息
        /// </summary>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            var pi = new ProductInfo();
            // Looks up active goods (flag = 0) by code through the @pusercode parameter.
            db.AddInParam("pusercode", pusercode);
            DataTable dt = db.GetDataTable(@"select _ID as ID,tnode AS PTypeId, Code AS PUserCode, FullName AS PFullName, Origin AS Area, Memo AS PComment,PreBuyPrice as PreBuyPrice,
                    PreSalePrice AS PrePrice1, MediaPrice AS PrePrice2, RetailPrice AS PrePrice3, MemberPrice AS PrePrice4,
                    MinPrice AS PrePrice5, Spec AS [Standard], Pattern AS [Type], UID AS Unit, MUID1 AS BigUnit, MRate1 AS UnitRate,
                    BarCode AS BarCode, EasyCode AS PYCode, BriefName AS ShortName from Bas_Goods where code=@pusercode and flag=0");
            // A null table or no match returns null, so callers must check before use.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            else
            {
                // Only the first row is used if several active goods share the code. The prices,
                // barcode and short name in the query are not copied, and UID receives the raw UID
                // value.
                pi._ID = dt.Rows[0]["ID"].ToString();
                pi.Area = dt.Rows[0]["area"].ToString();
                pi.PComment = dt.Rows[0]["pcomment"].ToString();
                pi.ProductID = dt.Rows[0]["ptypeid"].ToString();
                pi.ProductName = dt.Rows[0]["pfullname"].ToString();
                pi.ProductNo = dt.Rows[0]["PUserCode"].ToString();
                pi.UID = dt.Rows[0]["Unit"].ToString();
                pi.Standard = dt.Rows[0]["standard"].ToString();
                pi.Type = dt.Rows[0]["type"].ToString();

                return pi;

            }
        }
        /// <summary>
        /// 根据条件获取获取软件上的库存设置
        /// </summary>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through the stock tracking table, 20 rows per page. The left join to Bas_Goods
            // only supplies the product name, so tracking rows whose goods are gone still appear
            // with an empty name.
            db.PageSize = 20;
            StringHelper sh1 = new StringHelper();
            sh1.Append(" EcShopSyncProductStockCounts a  ");
            sh1.Append(" left join Bas_Goods b on a.ptypeid= b.[tnode]");
            StringHelper column = new StringHelper();
            column.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(sh1.ToString(), "a.PtypeID");
            db.ColumnNames = column.ToString();
            // Filters cover product name, product code, store name (ProductStock) and store code
            // (StockCode).
            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            // "-1" limits results to goods under the top level. Other values are a quoted prefix
            // match on their parent class, resolved through Bas_Goods.
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select [tnode] from Bas_Goods where pnode='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select [tnode] from Bas_Goods where  pnode like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            //排序字段
            db.SortColumnNames = "a.PtypeID";
            var dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pilist = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.ProductName = dt.Rows[i]["ProductName"].ToString();
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // The key is product code plus store, so one product appears once for each store.
                if (!pilist.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    pilist.Add(pi);
                }
            }
            return pilist;
        }
        #endregion

        #region  库存价功能模块
        /// <summary>
        /// 获取库存价--已同步
        /// </summary>
        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Out parameters must be assigned before returning. Both counts are 0 and the list is
            // null.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取库存价--未同步
        /// </summary>
        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Returns zero counts and null; no unsynchronized stock prices are read.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取改价/库存价--已同步
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Returns zero counts and null; no synchronized price tracks are read.
            rowCount = 0;
            pageCount = 0;
            return null;
        }

        /// <summary>
        /// 获取改价/库存价--未同步
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Returns zero counts and null; no unsynchronized price tracks are read.
            rowCount = 0;
            pageCount = 0;
            return null;
        }
        #endregion
    }
}
