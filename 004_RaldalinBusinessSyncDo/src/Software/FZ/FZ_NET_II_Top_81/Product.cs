/*
 * Reads product records, prices, branch and warehouse trees, and stock quantities from the
 * software database through IDataBase, and maps each result row into ProductInfo, ProductClassInfo
 * or GoodsInfo lists for the shop sync. Change detection happens inside the SQL: current data is
 * compared with the EcShopSyncUpLoadProducts and EcShopSyncProductStockCounts tables, and only
 * differing rows come back. Each method runs a fresh query. Where parameters are used, they are
 * registered on the db object with AddInParam before GetDataTable runs. Each list is de-duplicated
 * in C# with List.Exists, so the first row with a given key wins and later ones are dropped.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_Top_81
{
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 程序初始化启动同步调用的接口
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null db falls back to DatabaseContext.GetSoftDB(). The three branch methods below
            // have no such fallback and use db directly.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string search = "";

            // The shop's product class ids are never put into the SQL. A non-empty value only
            // switches on a subquery that reads EcShopProductClass. When the value is empty, {0}
            // stays blank and every class is included.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                search = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Two result sets. The first holds products with no EcShopSyncUpLoadProducts row
            // (new). The second holds products whose upload row differs in usercode, price, any of
            // the six presale prices, or the colour or size list (changed); ISNULL makes a NULL
            // list and an empty list compare as equal. The PIVOT turns PtypePrice rows keyed by
            // PriceTypeid into columns, summed per product. Each set is TOP 10 by usercode, so one
            // call returns at most 20 products. soncount = 0 keeps leaf records, and '00000' is
            // the id the branch query uses as the top-level parent.
            string sql = @"
--查询新增的记录
SELECT TOP 10
        a.typeid, a.usercode, a.fullname, a.unit1, a.unit2, a.FormatID,
        ISNULL(a.UnitRate1, 0) AS UnitRate1, a.Standard, a.type, a.Area,a.CSPZ,
        a.BarCode, a.Namepy, a.name, a.comment, a.coloridlist, a.sizeidlist,
        Tmp.Price, Tmp.PreSalePrice1, Tmp.PreSalePrice2, Tmp.PreSalePrice3,
        Tmp.PreSalePrice4, Tmp.PreSalePrice5, Tmp.PreSalePrice6,
        Tmp.PreBuyerPrice
FROM    ptype a
        LEFT JOIN (SELECT   ptypeid, ISNULL(SUM(LSSJ1), 0) Price,
                            ISNULL(SUM(YSSJ1), 0) PreSalePrice1,
                            ISNULL(SUM(YSSJ2), 0) PreSalePrice2,
                            ISNULL(SUM(YSSJ3), 0) PreSalePrice3,
                            ISNULL(SUM(YSSJ4), 0) PreSalePrice4,
                            ISNULL(SUM(YSSJ5), 0) PreSalePrice5,
                            ISNULL(SUM(YSSJ6), 0) PreSalePrice6,
                            ISNULL(SUM(YSCGJ1), 0) PreBuyerPrice
                   FROM     PtypePrice PIVOT( SUM(Price) FOR PriceTypeid IN (LSSJ1,
                                                              YSSJ1, YSSJ2,
                                                              YSSJ3, YSSJ4,
                                                              YSSJ5, YSSJ6,
                                                              YSCGJ1) ) AS B
                   GROUP BY Ptypeid) Tmp ON a.typeid = Tmp.ptypeid
        LEFT JOIN [EcShopSyncUpLoadProducts] c ON c.PtypeID = a.TypeID
WHERE   a.deleted = 0 {0}
        AND a.stop = 0
        AND a.soncount = 0
        AND a.typeid != '00000'
        AND c.PtypeID IS NULL
ORDER BY a.usercode;

--查询修改的记录
SELECT TOP 10
        a.typeid, a.usercode, a.fullname, a.unit1, a.unit2, a.FormatID,
        ISNULL(a.UnitRate1, 0) AS UnitRate1, a.Standard, a.type, a.Area,a.CSPZ,
        a.BarCode, a.Namepy, a.name, a.comment, a.coloridlist, a.sizeidlist,
        Tmp.Price, Tmp.PreSalePrice1, Tmp.PreSalePrice2, Tmp.PreSalePrice3,
        Tmp.PreSalePrice4, Tmp.PreSalePrice5, Tmp.PreSalePrice6,
        Tmp.PreBuyerPrice
FROM    ptype a
        LEFT JOIN (SELECT   ptypeid, ISNULL(SUM(LSSJ1), 0) Price,
                            ISNULL(SUM(YSSJ1), 0) PreSalePrice1,
                            ISNULL(SUM(YSSJ2), 0) PreSalePrice2,
                            ISNULL(SUM(YSSJ3), 0) PreSalePrice3,
                            ISNULL(SUM(YSSJ4), 0) PreSalePrice4,
                            ISNULL(SUM(YSSJ5), 0) PreSalePrice5,
                            ISNULL(SUM(YSSJ6), 0) PreSalePrice6,
                            ISNULL(SUM(YSCGJ1), 0) PreBuyerPrice
                   FROM     PtypePrice PIVOT( SUM(Price) FOR PriceTypeid IN (LSSJ1,
                                                              YSSJ1, YSSJ2,
                                                              YSSJ3, YSSJ4,
                                                              YSSJ5, YSSJ6,
                                                              YSCGJ1) ) AS B
                   GROUP BY Ptypeid) Tmp ON a.typeid = Tmp.ptypeid
        LEFT JOIN EcShopSyncUpLoadProducts c ON c.PtypeID = a.TypeID
                                                AND (c.productno != a.usercode
                                                     OR c.Price != Tmp.Price
                                                     OR c.PrePrice1 != Tmp.PreSalePrice1
                                                     OR c.PrePrice2 != Tmp.PreSalePrice2
                                                     OR c.PrePrice3 != Tmp.PreSalePrice3
                                                     OR c.PrePrice4 != Tmp.PreSalePrice4
                                                     OR c.PrePrice5 != Tmp.PreSalePrice5
                                                     OR c.PrePrice6 != Tmp.PreSalePrice6
                                                     OR ISNULL(c.ColorIdList,
                                                              '') != ISNULL(a.ColorIdList,
                                                              '')
                                                     OR ISNULL(c.SizeIdList,
                                                              '') != ISNULL(a.SizeIdList,
                                                              '')
                                                    )
WHERE   a.deleted = 0 {0}
        AND a.stop = 0
        AND a.soncount = 0
        AND a.typeid != '00000'
        AND C.PtypeID IS NOT NULL
ORDER BY a.usercode;
";

            List<ProductInfo> li_pi = new List<Models.Model.ProductInfo>();

            // string.Format fills both {0} placeholders with the same filter. Any literal brace
            // added to this SQL would have to be doubled.
            DataSet ds = db.GetDataSet(string.Format(sql, search));

            //查询新增的记录
            DataTable dt = ds.Tables[0];
            // Table 0 is the new-product result set, in the order the two SELECTs appear in the
            // batch.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    // ProductID carries the internal typeid, while ProductNo carries the usercode.
                    // De-duplication below is keyed on ProductNo.
                    pi.ProductID = dt.Rows[i]["typeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.ProductName = dt.Rows[i]["fullname"].ToString();
                    pi.Area = dt.Rows[i]["area"].ToString();
                    pi.PComment = dt.Rows[i]["comment"].ToString();

                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                    // The source exposes only six presale price types, so price slots 7 to 10 are
                    // always zero.
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;

                    // CostPrice comes from the YSCGJ1 pivot column, which is aliased PreBuyerPrice
                    // in the SQL.
                    pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[i]["PreBuyerPrice"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());

                    pi.Standard = dt.Rows[i]["Standard"].ToString();
                    pi.Type = dt.Rows[i]["type"].ToString();
                    pi.Unit = dt.Rows[i]["unit1"].ToString();
                    pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                    // UnitRate is kept as a string. ISNULL in the query turns a missing rate into
                    // "0".
                    pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                    pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt.Rows[i]["namepy"].ToString();
                    pi.ShortName = dt.Rows[i]["name"].ToString();
                    pi.ColorIdList = dt.Rows[i]["coloridlist"].ToString();
                    pi.SizeIdList = dt.Rows[i]["sizeidlist"].ToString();
                    pi.FormatID = ConvertHelper.ToInt32(dt.Rows[i]["FormatID"].ToString());
                    // Colour/size detail is fetched with a separate call per row on the same db,
                    // which adds one extra call for each product.
                    pi.ColorSize = BsCode.Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                    pi.CSPZ = dt.Rows[i]["CSPZ"].ToString();
                    // The second query can return a product several times when its upload table
                    // has several differing rows. Exists keeps only the first. New products are
                    // added before changed ones, so on a ProductNo clash the new-set row wins.
                    if (!li_pi.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        li_pi.Add(pi);
                    }
                }
            }

            //查询修改的记录
            DataTable dt1 = ds.Tables[1];
            // Table 1 is the changed-product set, mapped the same way as table 0.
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

                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = 0;
                    pi.PrePrice8 = 0;
                    pi.PrePrice9 = 0;
                    pi.PrePrice10 = 0;

                    pi.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[i]["PreBuyerPrice"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["Price"].ToString());

                    pi.Standard = dt1.Rows[i]["Standard"].ToString();
                    pi.Type = dt1.Rows[i]["type"].ToString();
                    pi.Unit = dt1.Rows[i]["unit1"].ToString();
                    pi.BigUnit = dt1.Rows[i]["unit2"].ToString();
                    pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                    pi.BarCode = dt1.Rows[i]["BarCode"].ToString();
                    pi.PYCode = dt1.Rows[i]["namepy"].ToString();
                    pi.ShortName = dt1.Rows[i]["name"].ToString();
                    pi.ColorIdList = dt1.Rows[i]["coloridlist"].ToString();
                    pi.SizeIdList = dt1.Rows[i]["sizeidlist"].ToString();
                    pi.FormatID = ConvertHelper.ToInt32(dt1.Rows[i]["FormatID"].ToString());
                    pi.ColorSize = BsCode.Common.GetColorSizeByPId(db, dt1.Rows[i]["typeid"].ToString());
                    pi.CSPZ = dt1.Rows[i]["CSPZ"].ToString();
                    if (!li_pi.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        li_pi.Add(pi);
                    }
                }
            }

            // When nothing needs syncing, the result is an empty list rather than null.
            // GetSyncSoftProductsHand returns null in that case.
            return li_pi;

        }

        /// <summary>
        ///  获取手动修改同步服务端的商品资料
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            string search = "";
            // An empty value or "-1" means no id filter, so every active leaf product is returned
            // with no TOP limit.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                List<string> paramNames = new List<string>();
                // Example: "'A01', A02" splits into two items. Trimming spaces and single quotes
                // gives @ptypeid0 = A01 and @ptypeid1 = A02, and the filter becomes "and  a.typeid
                // in (@ptypeid0,@ptypeid1)". Values are bound as parameters and never concatenated
                // into the SQL.
                string[] ids = ptypeids.Split(',');
                for (int k = 0; k < ids.Length; k++)
                {
                    string paramName = "ptypeid" + k;
                    db.AddInParam(paramName, ids[k].Trim().Trim('\''));
                    paramNames.Add("@" + paramName);
                }
                search = "and  a.typeid in (" + string.Join(",", paramNames.ToArray()) + ")";
            }

            // Prices here come from correlated subqueries that take one matching PtypePrice row
            // per price type, whereas Sync_Products sums a pivot. There is no cost-price, CSPZ or
            // upload-table comparison, so every matching product is returned whether or not it
            // changed.
            string sql = @"
            select a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            a.BarCode,a.Namepy,a.name,a.FormatID,a.comment,a.coloridlist,a.sizeidlist,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='LSSJ1' and Ptypeid=a.typeid),0) as Price,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ1' and Ptypeid=a.typeid),0) as PreSalePrice1,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ2' and Ptypeid=a.typeid),0) as PreSalePrice2,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ3' and Ptypeid=a.typeid),0) as PreSalePrice3,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ4' and Ptypeid=a.typeid),0) as PreSalePrice4,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ5' and Ptypeid=a.typeid),0) as PreSalePrice5,
            isnull((select  top 1 price from PtypePrice where PriceTypeid='YSSJ6' and Ptypeid=a.typeid),0) as PreSalePrice6
            from ptype a 
            where a.deleted=0 and a.stop=0  and a.soncount=0 and a.typeid!='00000'
 
  " + search + " order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            // An empty result returns null, so callers must check for null as well as for an empty
            // list.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            List<ProductInfo> li_pi = new List<Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["comment"].ToString();

                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;

                // CostPrice and CSPZ are left at their ProductInfo defaults because this query
                // does not select them.
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["Price"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["namepy"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                pi.FormatID = ConvertHelper.ToInt32(dt.Rows[i]["FormatID"].ToString());
                pi.ColorIdList = dt.Rows[i]["coloridlist"].ToString();
                pi.SizeIdList = dt.Rows[i]["sizeidlist"].ToString();
                pi.ColorSize = BsCode.Common.GetColorSizeByPId(db, dt.Rows[i]["typeid"].ToString());
                // De-duplicated by ProductNo. When two typeids share a usercode, only the first in
                // usercode order is kept.
                if (!li_pi.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    li_pi.Add(pi);
                }
            }
            return li_pi;
        }

        /// <summary>
        /// 商品门店分类 同步第一层的
        /// </summary>
        public override List<ProductClassInfo> GetSoftProductStockFirstBranch(IDataBase db)
        {
            List<ProductClassInfo> li_pc = new List<ProductClassInfo>();
            // Top-level branches are those with parent '00000', at least one child (soncount<>0)
            // and not deleted. BranchID is aliased typeid so the row mapping matches the other
            // branch methods.
            DataTable dt = db.GetDataTable("select BranchID as typeid,fullname,parid from Branch where parid='00000' and soncount<>0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pc = new ProductClassInfo();
                pc.ClassID = dt.Rows[i]["typeid"].ToString();
                pc.ClassName = dt.Rows[i]["fullname"].ToString();
                pc.Parid = dt.Rows[i]["parid"].ToString();
                // De-duplication on ClassID keeps the first row for each branch id.
                if (!li_pc.Exists(x => x.ClassID == pc.ClassID))
                {
                    li_pc.Add(pc);
                }
            }
            return li_pc;
        }

        /// <summary>
        /// 商品所有的门店分类(一级跟二级)
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductStockBranch(IDataBase db)
        {
            List<ProductClassInfo> li_pc = new List<ProductClassInfo>();
            // CTE A lists non-deleted warehouses (Stock) under non-deleted branches. Each
            // warehouse id gets a "_" suffix so it cannot collide with a branch id in one ClassID
            // space, and its parent is its branch. The UNION then adds each branch that owns such
            // a warehouse, with that branch's own ParID. Example: branch B1 holding warehouse S1
            // yields ("S1_", name, "B1") and ("B1", name, B1's parent).
            DataTable dt = db.GetDataTable(@"
WITH    A AS ( SELECT   a.TypeID+ '_' AS typeid, a.FullName, b.BranchID  AS parid
               FROM     dbo.Stock a
                        JOIN dbo.Branch b ON a.BranchID = b.BranchID
               WHERE    b.deleted = 0
                        AND a.Deleted = 0)
    SELECT  *
    FROM    A
    UNION
    SELECT  b.BranchID AS typeid, b.fullname, b.ParID 
    FROM    dbo.Branch b
    WHERE   b.deleted = 0
            AND b.BranchID IN ( SELECT  BranchID
                                FROM    A )
                ");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pc = new ProductClassInfo();
                pc.ClassID = dt.Rows[i]["typeid"].ToString();
                pc.ClassName = dt.Rows[i]["fullname"].ToString();
                pc.Parid = dt.Rows[i]["parid"].ToString();
                // The UNION already removes identical rows, and this check also drops rows that
                // repeat a ClassID with other columns.
                if (!li_pc.Exists(x => x.ClassID == pc.ClassID))
                {
                    li_pc.Add(pc);
                }
            }
            return li_pc;
        }


        /// <summary>
        /// 商品门店分类 同步第二层的
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductBranchStockByID(IDataBase db, string branchid)
        {
            List<ProductClassInfo> li_pc = new List<ProductClassInfo>();

            // Trailing '$' characters are stripped before binding, so "B1$" queries as "B1".
            // branchid must not be null, or TrimEnd throws.
            db.AddInParam("parid", branchid.TrimEnd(new char[] { '$' }));
            // Returns warehouses whose branch is a child of the given id, so results are one level
            // below that branch's children. The b.deleted and b.parid conditions in WHERE make the
            // LEFT JOIN act as an inner join. Unlike GetSoftAllProductStockBranch, ids carry no
            // "_" suffix and Parid is the branch's parent, not the branch.
            DataTable dt = db.GetDataTable(@"SELECT a.TypeID,a.FullName,b.ParID FROM dbo.Stock a LEFT JOIN dbo.Branch b
            ON a.BranchID=b.BranchID WHERE  b.parid=@parid and b.deleted=0 AND a.Deleted=0");

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pc = new ProductClassInfo();
                // DataRow lookup by name ignores case when there is no exact match, so "typeid"
                // reads the TypeID column.
                pc.ClassID = dt.Rows[i]["typeid"].ToString();
                pc.ClassName = dt.Rows[i]["fullname"].ToString();
                pc.Parid = dt.Rows[i]["parid"].ToString();
                if (!li_pc.Exists(x => x.ClassID == pc.ClassID))
                {
                    li_pc.Add(pc);
                }
            }
            return li_pc;
        }

        /// <summary>
        /// 商品库存同步
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            db.PageSize = 100;

            string search1 = string.Empty;

            // Only for the torrolio customer with StockBranchIDs configured, a join to
            // EcShopStockBranch limits stock rows to the warehouses listed there. The text goes
            // into the {1} slot after the Size join.
            if (si.CustomerName == CustomizedEnum.torrolio && !string.IsNullOrEmpty(si.StockBranchIDs))
            {
                search1 = @"JOIN dbo.EcShopStockBranch SB ON GD.KtypeId=SB.stockbranchid";
            }

            string search = string.Empty;

            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                // The same class filter as in Sync_Products, but written against alias p for the
                // Ptype join. It fills {0}.
                search = " and p.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Stock is first summed per product, colour, size and warehouse into #TempA, with
            // ProductNo "usercode~colour~size". Inner joins to Color and Size drop stock rows
            // without a matching colour or size. The output combines three parts. Part 1 has up to
            // 100 non-zero quantities for uploaded products whose (ProductNo, warehouse, qty) has
            // no EcShopSyncProductStockCounts match. Part 2 has up to 20 synced non-zero records
            // whose current total is 0. Part 3 has up to 20 synced non-zero records with no
            // current stock row. Parts 2 and 3 report 0. Example: P1/Red/M in K1 now 5, synced 3,
            // comes out of part 1 with 5.
            string sql = @"
--新增和修改的库存记录
SELECT  p.TypeID, P.UserCode, P.FullName, C.Name AS ColorText, S.Name AS SizeText,
        P.UserCode + '~' + C.Name + '~' + S.Name AS ProductNo, KtypeId, SK.UserCode AS KUserCode,
        SK.FullName AS KFullName, SUM(Qty) Qty
INTO    #TempA
FROM    Goodsstockdetail GD
        JOIN dbo.Stock SK ON SK.TypeID = gd.KtypeId
        JOIN dbo.Ptype P ON P.TypeID = GD.PtypeId
        JOIN dbo.Color C ON C.ColorID = GD.ColorId
        JOIN dbo.Size S ON S.SizeId = GD.SizeId
                    {1}
WHERE   1 = 1 {0}
GROUP BY p.TypeID, P.FullName, P.UserCode, C.Name, S.Name, GD.KtypeId, SK.UserCode, SK.FullName ;

CREATE INDEX  test_idx ON #TempA(ProductNo,KtypeId,Qty) ;  

--新增和修改的库存记录
SELECT TOP 100
        A.TypeID, A.UserCode, A.FullName, A.Qty, A.KtypeId, A.KUserCode, A.KFullName, A.ColorText, A.SizeText
FROM    #TempA AS A
        JOIN dbo.EcShopSyncUpLoadProducts EP ON A.TypeID = EP.PtypeID
        LEFT JOIN dbo.EcShopSyncProductStockCounts EC ON A.ProductNo = EC.ProductNo AND A.KtypeId = EC.KtypeID AND A.Qty = EC.Qty
WHERE   EC.PtypeID IS NULL AND A.Qty <> 0
UNION ALL
--库存为0的记录
SELECT TOP 20
        EC.PtypeID AS typeid, EC.[ProductNo] AS usercode, EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID],
        EC.[KUserCode], EC.[KFullName], '' AS ColorText, '' AS SizeText
FROM    EcShopSyncProductStockCounts EC
        LEFT JOIN #TempA A ON EC.ProductNo = A.ProductNo AND ec.KtypeID = a.KtypeId and a.Qty=0
WHERE   a.ProductNo is not null and  EC.Qty <> 0
UNION ALL
--库存为0的记录
SELECT TOP 20
        EC.PtypeID AS typeid, EC.[ProductNo] AS usercode, EC.ProductName AS fullname, 0 AS [Qty], EC.[KtypeID],
        EC.[KUserCode], EC.[KFullName], '' AS ColorText, '' AS SizeText
FROM    EcShopSyncProductStockCounts EC
        LEFT JOIN #TempA A ON EC.ProductNo = A.ProductNo AND ec.KtypeID = a.KtypeId
WHERE   a.ProductNo is null and  EC.Qty <> 0 ;

DROP TABLE #TempA ;";

            // search goes into {0} in the WHERE clause, and search1 goes into {1} after the joins.
            DataTable dt = db.GetDataTable(string.Format(sql, search, search1));
            List<GoodsInfo> li_pi = new List<Models.Model.GoodsInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                // Part 1 rows carry colour and size, so the key is rebuilt as
                // "usercode~colour~size", which is the same shape as #TempA and the stored
                // ProductNo. Zero-quantity rows return the stored ProductNo as usercode with empty
                // colour and size, so the else branch keeps it unchanged, for example "P1~Red~M".
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                }

                // Part 2 and part 3 rows always carry 0 here. That zero tells the caller the stock
                // for that product and warehouse is gone.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // The key is the pair of ProductNo and warehouse id, and the first row in query
                // order wins. A pair that shows up in more than one part keeps the earlier part's
                // quantity.
                if (!li_pi.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    li_pi.Add(pi);
                }
            }
            // The result may be empty but is never null when the query returns a table.
            return li_pi;
        }

    }
}
