/*
 * Reads products, customer prices, promotion prices and stock counts from an ERP database and
 * turns the rows into model objects for syncing to an online shop, overriding members of a base
 * product class. Several Sync_ methods send two SELECTs in one batch: the first finds rows that
 * have no record yet in the matching EcShop* mirror table, and the second finds rows whose
 * mirrored values now differ from the ERP values. TOP caps each statement, so each call returns a
 * bounded slice. The paged Get* methods add clauses to the query builder on db and then call
 * GetResultToTable, which runs the query. Every Sync_ method and GetSyncSoftProductsHand fall back
 * to DatabaseContext.GetSoftDB() when db is null.
 */
using System;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_60
{
    /// <summary>
    /// Every method reads ERP tables with raw SQL and copies columns by name into model objects.
    /// Renaming a selected column or alias makes the matching DataRow lookup throw at runtime.
    /// ptype holds both class rows and product rows: soncount=0 picks leaves, and '00000' is the
    /// parent id of top-level classes.
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 获取促销价格
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="si">当前商城</param>
        /// <returns>返回列表集合</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> Sync_CXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A caller may pass null to get the default ERP connection. Every query in this method
            // then runs on that connection.
            if (db == null) db = DatabaseContext.GetSoftDB(); 

            System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> clist = new System.Collections.Generic.List<Raldalin.Models.Model.CXPrice>();

            // Matches promotion rows whose (btypeid, ptypeid) pair has no row in EcShopCXPrice
            // yet. The subquery is correlated on both ids, so NOT IN tests the pair and not the
            // customer id alone.
            string unFilter = @" t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            // Matches promotion rows whose pair is already in EcShopCXPrice but whose PromotePrice
            // differs. For any one pair this is exclusive with unFilter, so the two result sets
            // never share a pair.
            string filter = @"
                t.btypeId in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=t.PromotePrice and c.btypeid=t.btypeid and c.ptypeid=t.ptypeid)
            ";

            #region 组合查询sql

            // First statement: up to 20 unsent promotions, joined to ptype and btype for their
            // user codes. It keeps only btype rows with deleted=0 and soncount=0 and puts the
            // newest StartDate first. The trailing semicolon ends it before the second statement
            // is appended.
            string sql = @"
                select top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode 
                from PromotePrice t,ptype p ,btype b  
                where t.PtypeId=p.typeId and  t.BtypeId=b.typeId  
                and  " + unFilter + @"  and b.deleted=0 and b.soncount=0  ORDER BY t.StartDate desc;";
            // Second statement in the same batch: up to 20 changed promotions, with the same
            // columns and order. One call therefore yields at most 40 rows.
            sql += @"
                select top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode 
                from PromotePrice t,ptype p ,btype b  
                where t.PtypeId=p.typeId and  t.BtypeId=b.typeId  
                and  " + filter + @"  and b.deleted=0 and b.soncount=0  ORDER BY t.StartDate desc";
            #endregion

            // GetDataSet runs both statements in one round trip. Tables[0] holds the unsent rows
            // and Tables[1] the changed rows, in the order the statements were written. Swapping
            // the SQL strings swaps the tables.
            DataSet ds = db.GetDataSet(sql);          
            DataTable dt1 = ds.Tables[0];
            DataTable dt2 = ds.Tables[1];

            CXPrice cxp;

            // Builds one CXPrice per row. Both dates pass through ConvertHelper.ToDateTime from
            // their string form, and the price keeps the column's string form.
            if (null!=dt1&&dt1.Rows.Count>0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {
                    cxp = new CXPrice();
                    cxp.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    cxp.ProductNo = dt1.Rows[i]["UserCode"].ToString();
                    cxp.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    cxp.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    cxp.StartDate = ConvertHelper.ToDateTime(dt1.Rows[i]["StartDate"].ToString());
                    cxp.EndDate = ConvertHelper.ToDateTime(dt1.Rows[i]["EndDate"].ToString());
                    cxp.PromotePrice = dt1.Rows[i]["PromotePrice"].ToString();


                    // Contains compares with CXPrice's Equals, so whether a repeated row is
                    // dropped depends on how CXPrice defines equality.
                    if (!clist.Contains(cxp))
                    {
                        clist.Add(cxp);
                    }
                }
            }

            // Changed promotions are appended after the new ones, so the result lists unsent rows
            // first, then changed rows, each group newest first.
            if (null!= dt2 && dt2.Rows.Count > 0)
            {
                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    cxp = new CXPrice();
                    cxp.PtypeID = dt2.Rows[i]["ptypeid"].ToString();
                    cxp.ProductNo = dt2.Rows[i]["UserCode"].ToString();
                    cxp.BtypeID = dt2.Rows[i]["btypeid"].ToString();
                    cxp.BUserCode = dt2.Rows[i]["busercode"].ToString();
                    cxp.StartDate = ConvertHelper.ToDateTime(dt2.Rows[i]["StartDate"].ToString());
                    cxp.EndDate = ConvertHelper.ToDateTime(dt2.Rows[i]["EndDate"].ToString());
                    cxp.PromotePrice = dt2.Rows[i]["PromotePrice"].ToString();
                    if (!clist.Contains(cxp))
                    {
                        clist.Add(cxp);
                    }
                }
            }

            // Returns an empty list, not null, when neither statement matches.
            return clist;
        }

        /// <summary>
        /// 获取客户最新价格列表
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回列表集合</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> Sync_PriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection.
            if (db == null) db = DatabaseContext.GetSoftDB(); 

            System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> plist = new System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack>();

            

            // Both SELECTs feed one result set through UNION ALL. Branch one takes up to 50
            // PriceTrack rows whose customer is in EcShopCustomer (CardID) and whose product is in
            // EcShopSyncUpLoadProducts, with no EcShopPriceTrack row for the pair; the LEFT JOIN
            // with ept.btypeid IS NULL keeps only unmatched rows. Branch two takes up to 50 rows
            // whose mirrored SalePrice differs, reading codes from the mirror row. A NULL on
            // either side of != makes the test unknown, so such pairs are not returned. Each TOP
            // applies to its own branch, so up to 100 rows come back.
            var sql0 = @"SELECT DISTINCT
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

            // Only Tables[0] is read because UNION ALL produces a single result set.
            DataSet ds = db.GetDataSet(sql0);
            DataTable dt = ds.Tables[0];

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Every record gets unit id "0", rate "1" and name 个. These values are the
                    // same whatever units the product has in ptype.
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    // SalePrice is kept as its string form. isnull in the query already turned a
                    // NULL price into 0 before it is read here.
                    pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    // Contains uses PriceTrack's Equals, so whether a repeated row is dropped
                    // depends on how PriceTrack defines equality. UNION ALL itself does not remove
                    // repeats across the two branches.
                    if (!plist.Contains(pt))
                    {
                        plist.Add(pt);
                    }
                }
            }

            // Empty list, not null, when nothing matched.
            return plist;

        }

        /// <summary>
        /// 获取删除客户最新价格列表
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回列表集合</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> Sync_DelPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection.
            if (db == null) db = DatabaseContext.GetSoftDB(); 

            System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> plist = new System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack>();
            // Selects up to 20 mirror rows in EcShopPriceTrack that no longer have a PriceTrack
            // row with the same btypeid, ptypeid and stypeid. The LEFT JOINs keep a mirror row
            // even when its product or customer row is gone from ptype or btype. Then usercode and
            // busercode are NULL and are read as empty strings, because DBNull.ToString() returns
            // an empty string.
            string sql0 =
                @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM PriceTrack a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID AND a.stypeid=pp.stypeid)
                ";
            // A single statement, so GetDataTable reads its one result set directly.
            DataTable dt = db.GetDataTable(sql0);


           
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
                    // Stypeid is copied because it is part of the three-id key the NOT EXISTS test
                    // used. Sync_PriceTrack matches on two ids and leaves this field unset.
                    pt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    // Unit fields use the same fixed values as Sync_PriceTrack.
                    pt.UnitName = "个";
                     
                    if (!plist.Contains(pt))
                    {
                        plist.Add(pt);
                    }
                }
            }
            return plist;
        }

        /// <summary>
        /// 获取商品数据
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回商品数据</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> Sync_Products(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection. si is dereferenced below, so it
            // must not be null.
            if (db == null) db = DatabaseContext.GetSoftDB(); 

            // This stays empty unless the shop has productclassids set. Then only products whose
            // parent is listed in EcShopProductClass are returned. The code checks only whether
            // si.productclassids is empty; the class list itself comes from the table.
            string where = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New products: not in EcShopSyncUpLoadProducts and not queued in
            // EcShopSyncUpLoadProducts_SyncDelete. A product waiting for deletion is therefore not
            // picked up again as new.
            string unFiler = @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Changed products: already in EcShopSyncUpLoadProducts, but the stored code, Price or
            // any PrePrice1 to PrePrice5 differs from ptype. c.Price is compared with preprice1
            // because Price is filled from preprice1 below; these two places must change together.
            string filter = @"
                a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 
                    or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3  or c.PrePrice4!=a.preprice4  or c.PrePrice5!=a.preprice5) and c.ptypeid=a.typeid)    
            ";

            // {0} takes the new or changed filter and {1} the class filter. Rows that are deleted,
            // that have children (soncount not 0) or that are the root '00000' are excluded. TOP
            // 20 caps each formatted copy. The space after "order by a.usercode" keeps the two
            // concatenated statements apart in the batch.
            string sql = @"select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode ";


            System.Collections.Generic.List<ProductInfo> pList = new System.Collections.Generic.List<ProductInfo>();
            // Both formatted copies run as one batch. Tables[0] receives the new products and
            // Tables[1] the changed ones, so the whole call returns at most 40 rows.
            DataSet ds = db.GetDataSet(string.Format(sql,unFiler,where) +  string.Format(sql, filter, where));
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // isnull in the query turns NULL prices and UnitRate1 into 0, so
                // ConvertHelper.ToDecimal receives "0" rather than an empty string for those
                // columns.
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
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                // Only preprice1 to preprice5 are selected, so PrePrice6 to PrePrice10 are always
                // 0 here.
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // Price mirrors preprice1, which matches how the changed-product filter compares
                // c.Price.
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                // UnitRate keeps the string form of UnitRate1, with 0 when it was NULL.
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[i]["pycode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();

                // Drops repeats by ProductNo (usercode), not by ProductID. If two typeids share a
                // code, only the first row reached is kept.
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }
            }

            // Changed products come after new ones. A changed product is skipped only when an
            // earlier row already used its usercode.
            DataTable dt2 = ds.Tables[1];
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt2.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt2.Rows[i]["usercode"].ToString();
                pi.ProductName = dt2.Rows[i]["fullname"].ToString();
                pi.Area = dt2.Rows[i]["area"].ToString();
                pi.PComment = dt2.Rows[i]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice5"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                pi.Standard = dt2.Rows[i]["Standard"].ToString();
                pi.Type = dt2.Rows[i]["type"].ToString();
                pi.Unit = dt2.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt2.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt2.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt2.Rows[i]["EntryCode"].ToString();
                pi.PYCode = dt2.Rows[i]["pycode"].ToString();
                pi.ShortName = dt2.Rows[i]["name"].ToString();

                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }

            }

            // Empty list when both statements return no rows.
            return pList;
        }

        /// <summary>
        /// 获取要删除的商品数据
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回商品数据</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> Sync_DelProducts_UnOpenSync(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection.
            if (db == null) db = DatabaseContext.GetSoftDB(); 


            // Returns up to 20 live leaf products (deleted=0, soncount=0, not '00000') whose
            // typeid is queued in EcShopSyncUpLoadProducts_SyncDelete. No class filter and no
            // change detection apply here, and the columns match Sync_Products.
            string sql = @"
            select top 20 a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
            isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,
            a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
            from ptype a 
            where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            System.Collections.Generic.List<ProductInfo> pList = new System.Collections.Generic.List<ProductInfo>();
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
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                // As in Sync_Products, only five preset prices are read, so the rest are 0.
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

                // Drops repeats by product code; the first row wins.
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }

            }

            return pList;

        }

        /// <summary>
        /// 获取商品数据
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回商品价格数据</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> Sync_Price(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection. si must not be null because its
            // productclassids is read.
            if (db == null) db = DatabaseContext.GetSoftDB(); 
            

            // Same class restriction as Sync_Products: applied only when si.productclassids is not
            // empty.
            string where = "";
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New price: the product has no row yet in EcShopSyncUpLoadProductsPrice. This is a
            // separate mirror table from the one Sync_Products checks.
            string unFiler = @" a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice])";
            // Changed price: the mirrored Price or any of PrePrice1 to PrePrice5 differs from
            // ptype. Price is again compared with preprice1.
            string filter = @"a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.Price!=a.preprice1 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3  or c.PrePrice4!=a.preprice4  or c.PrePrice5!=a.preprice5) and c.ptypeid=a.typeid)";


            // Both copies also require a row in EcShopSyncUpLoadProducts, so a product appears
            // here only once it has one there. The column list leaves out units, barcode and
            // descriptive fields, so those stay unset on the returned objects.
            string sql = @"select top 20 a.typeid,a.usercode,a.fullname , isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

            System.Collections.Generic.List<ProductInfo> pList = new System.Collections.Generic.List<ProductInfo>();
            // Tables[0] holds products with no price record yet and Tables[1] products whose
            // prices changed, at most 20 each.
            DataSet ds = db.GetDataSet(string.Format(sql, unFiler,where) + string.Format(sql, filter, where));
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
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice5"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                // Price is set from preprice1, the same rule the filter compares against.
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }
            }

            // Changed prices are appended after new ones, with the same ProductNo check.
            DataTable dt2 = ds.Tables[1];
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt2.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt2.Rows[i]["usercode"].ToString();
                pi.ProductName = dt2.Rows[i]["fullname"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice4"].ToString());
                pi.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice5"].ToString());
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }

            }

            // Empty list when neither statement matches.
            return pList;

        }

        /// <summary>
        /// 获取商品数据--手动
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <param name="ptypeids">商品ptypeId</param>
        /// <returns>返回商品数据</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> GetSyncSoftProductsHand(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si, string ptypeids)
        {
            // A null db falls back to the default ERP connection.
            if (db == null) db = DatabaseContext.GetSoftDB(); 

            // With ptypeids empty or "-1", no id filter is added. Every live leaf product other
            // than '00000' is then returned, with no TOP limit.
            string where = "";
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                // Accepts a comma-separated list such as "'001','002'" or "001, 002". Each element
                // is trimmed first.
                string[] ids = ptypeids.Split(',');
                System.Collections.Generic.List<string> paramNames = new System.Collections.Generic.List<string>();
                for (int i = 0; i < ids.Length; i++)
                {
                    string id = ids[i].Trim();
                    // Strips one pair of surrounding single quotes and undoes doubled quotes, so
                    // "'a''b'" becomes a'b. A lone "'" is left as it is because its length is
                    // below 2.
                    if (id.Length >= 2 && id.StartsWith("'") && id.EndsWith("'"))
                    {
                        id = id.Substring(1, id.Length - 2).Replace("''", "'");
                    }
                    // Parameters are named by position. For "'001','002'" the filter becomes
                    // "a.typeid in (@ptypeid0,@ptypeid1)" with values 001 and 002. An empty
                    // element, such as from a trailing comma, becomes an empty-string parameter.
                    // They are added to db before the query that uses them runs.
                    string paramName = "ptypeid" + i;
                    db.AddInParam(paramName, id);
                    paramNames.Add("@" + paramName);
                }
                where = "and  a.typeid in (" + string.Join(",", paramNames.ToArray()) + ")";
            }

            // Same columns and exclusions as Sync_Products, with the optional id list as the only
            // extra filter, ordered by usercode.
            string sql = @"select  a.typeid,a.usercode,a.fullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1, isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,isnull(a.preprice4,0) as preprice4,isnull(a.preprice5,0) as preprice5,a.Standard,a.type,a.Area,a.EntryCode,a.pycode,a.name,a.comment 
from ptype a 
where a.deleted=0 and a.soncount=0 and a.typeid!='00000' 
  " + where + " order by a.usercode ";

            // Runs with the parameters registered above.
            DataTable dt = db.GetDataTable(sql);
            System.Collections.Generic.List<ProductInfo> pList = new System.Collections.Generic.List<ProductInfo>();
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

                // Drops repeats by product code; the first row wins.
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }

            }

            return pList;

        }

        /// <summary>
        /// 获取商品库存
        /// </summary>
        /// <param name="si">当前商城</param>
        /// <param name="db">当前数据源</param>
        /// <returns>返回商品库存数据</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.GoodsInfo> Sync_Counts(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ShopInfo si)
        {
            // A null db falls back to the default ERP connection. si must not be null because its
            // productclassids is read.
            if (db == null) db = DatabaseContext.GetSoftDB(); 
            db.PageSize = 100;
            
            // Same class restriction as the other Sync_ methods, inserted into the first two
            // statements of the batch.
            string where = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                where = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            #region 组合查询sql

            // Step one: SELECT INTO creates #temptable_prostock, so it must come before the
            // INSERTs. It holds up to 30 (product, stock) pairs for uploaded leaf products that
            // have no EcShopSyncProductStockCounts row for that pair. qty is summed from
            // GoodsStocks, with 0 when there is none. Because sk.soncount=0 is in the WHERE,
            // products with no GoodsStocks row drop out even with the LEFT JOIN. Step two adds up
            // to 30 pairs whose mirrored qty differs from the current sum, with NULLs on both
            // sides treated as 0.
            string sql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.deleted=0 and a.soncount=0 " + where + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid))

                insert into #temptable_prostock 
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.deleted=0 and a.soncount=0 " + where + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where isnull(c.qty,0)!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0)  and c.ptypeid=a.typeid and c.KtypeID=sk.typeid)<>0
                
                insert into #temptable_prostock 
                    SELECT top 50 e.[PtypeID] as typeid
                    ,e.[ProductNo] as usercode
                    ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
                    ,e.[KtypeID]
                    ,e.[KUserCode]
                    ,e.[KFullName]
                    ,0 AS [Qty] FROM [EcShopSyncProductStockCounts] e WHERE e.ktypeid NOT IN

                (select 
                DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid and sg.ktypeid=e.ktypeid   group by sg.ktypeid)
                and isnull(e.qty,0)!=0
                select * from #temptable_prostock 
                drop table #temptable_prostock";
            
            #endregion


            // Step three adds up to 50 mirror rows whose stock no longer has any GoodsStocks row
            // for the product and whose mirrored qty is not 0; these rows carry Qty 0. The final
            // select is the batch's only result set, which is why GetDataTable is enough; the temp
            // table is then dropped in the same batch.
            DataTable dt = db.GetDataTable(sql);
            System.Collections.Generic.List<GoodsInfo> pList = new System.Collections.Generic.List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                // Qty is parsed from the summed quantity. In step-three rows it is always 0.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();

                // The GoodsStocks join gives one row per stock record, so the same product and
                // stock pair can repeat with the same sum. This check keeps one row per product
                // code and stock id: A/K1 and A/K2 are both kept, while a second A/K1 is dropped.
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo&&x.KTypeID==pi.KTypeID))
                {
                    pList.Add(pi);
                }
            }

            // Empty list when no pair is new, changed or stale.
            return pList;
        }

        /// <summary>
        /// 查找ERP上商品信息--未同步
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="pq">查询条件</param>
        /// <param name="current_page">页数</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>返回商品查询列表</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.GoodsInfo> GetSoftNotSucProducts(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Each call below adds to the query that db builds, and GetResultToTable at the end
            // runs it. PageSize 20 sets how many rows one page returns.
            db.PageSize = 20;
            StringHelper fromSQL = new StringHelper();
            fromSQL.Append(" ptype a  ");
            StringHelper colSQL = new StringHelper();
            string isclass = "";
            // Checks productclassids on the first ecshops row. When it is empty, every product is
            // marked 是. Otherwise a product is 是 only if its parent id is in EcShopProductClass,
            // and 否 if not.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                isclass = "(select '是') as isclass";
            }
            else
            {
                isclass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            // The class name comes from the parent ptype row through a correlated subquery. It is
            // NULL, and read as an empty string, when no parent row matches.
            colSQL.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + isclass);
            // The from clause and a.typeid are given to the builder together; the column list is
            // set separately through ColumnNames.
            db.AddSelect(fromSQL.ToString(), "a.typeid");
            db.ColumnNames = colSQL.ToString();
            // Lists only products that are neither in EcShopSyncUpLoadProducts nor queued for
            // deletion. This is the same rule as the new-product filter in Sync_Products.
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");

            // Only live leaf products; class rows have soncount not 0.
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");

            // Name and code filters use Like matching through the builder.
            db.AddWhereByTextBox("a.fullname", pq.Productname, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, Raldalin.Infrastructure.Utilities.QueryOperator.Like);

            //商品类别
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // "-1" selects products directly under the root '00000'. Any other value matches
                // parent ids that start with it, so '00002' matches parents 00002 and 0000201.
                // Single quotes are doubled before the value goes into the literal.
                if (pq.ProductClass == "-1") db.AddFilter("a.parid='00000' ");
                else db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
            }
           
            db.SortColumnNames = "a.usercode";
            // Runs the built query for current_page and reports the total row and page counts
            // through the out parameters.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            System.Collections.Generic.List<GoodsInfo> pList = new System.Collections.Generic.List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // Color and size are filled with the fixed values "-" and an empty string.
                pi.ColorName = "-";
                pi.SizeName = "";
                // Drops repeats by product code; the first row on the page wins.
                if (!pList.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    pList.Add(pi);
                }
 
            }

            return pList;
        }

        /// <summary>
        /// 查找ERP上商品信息
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="pq">查询条件</param>
        /// <param name="current_page">页数</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>返回商品查询列表</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.GoodsInfo> GetSoftProducts(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Same builder sequence as GetSoftNotSucProducts, without the class-membership column.
            db.PageSize = 20;
            StringHelper fromSQL = new StringHelper();
            fromSQL.Append(" ptype a  ");
            StringHelper colSQL = new StringHelper();
            colSQL.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(fromSQL.ToString(), "a.typeid");
            db.ColumnNames = colSQL.ToString();

            // Unlike GetSoftNotSucProducts, the exclusion below removes only products whose
            // EcShopSyncUpLoadProducts row has IsSetRelational=1. Uploaded products without that
            // flag, and products queued for deletion, still appear.
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, Raldalin.Infrastructure.Utilities.QueryOperator.Like);

            //排除已同步或关系同步的条件
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");

            //商品类别
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // Same class rule: "-1" means directly under '00000'; any other value is a parent
                // id prefix, with quotes doubled.
                if (pq.ProductClass == "-1") db.AddFilter("a.parid='00000' ");
                else db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
            }
            // Sorted by product code before paging.
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            System.Collections.Generic.List<GoodsInfo> glist = new System.Collections.Generic.List<GoodsInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ColorName = "-";
                pi.SizeName = "";
                // Drops repeats by product code within the page.
                if (!glist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    glist.Add(pi);
                }
            }

            return glist;
        }

        /// <summary>
        /// 查询商城上商品信息
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="pq">查询条件</param>
        /// <param name="current_page">页数</param>
        /// <param name="rowCount">总记录数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>返回商品查询列表</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductInfo> GetSoftProductBySync(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, Raldalin.Models.Model.ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages over the mirror table EcShopSyncUpLoadProducts rather than ptype and returns
            // all its columns, keyed by ptypeid.
            db.PageSize = 20;
            StringHelper fromSQL = new StringHelper();
            fromSQL.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper colSQL = new StringHelper();
            colSQL.Append("a.*");
            db.AddSelect(fromSQL.ToString(), "a.ptypeid");
            db.ColumnNames = colSQL.ToString();

            // Name and code filters apply to the mirror table's stored values, not to the current
            // ptype values.
            db.AddWhereByTextBox("a.Productname", pq.Productname, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, Raldalin.Infrastructure.Utilities.QueryOperator.Like);


            //商品类别
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // The mirror table is filtered through ptype: "-1" keeps products whose ptype
                // parent is '00000', and any other value is a parent id prefix, with quotes
                // doubled.
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
            }

            // Sorted by the stored product code.
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            System.Collections.Generic.List<ProductInfo> glist = new System.Collections.Generic.List<ProductInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // Prices come from the mirror table, including PrePrice6 to PrePrice10. A DBNull
                // becomes 0, and any other value goes through decimal.Parse, which throws
                // FormatException on text it cannot read as a number.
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

                // Drops repeats by product code within the page.
                if (!glist.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    glist.Add(pi);
                }
            }

            return glist;
        }

        /// <summary>
        /// 获取当前分部第一层分类
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <returns>返回商品的分类</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.ProductClassInfo> GetSoftProductFirstClass(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db)
        {
            System.Collections.Generic.List<Raldalin.Models.Model.ProductClassInfo> pList = new
                System.Collections.Generic.List<Raldalin.Models.Model.ProductClassInfo>();

            // First-level classes are ptype rows whose parent is the root '00000', that have
            // children (soncount<>0) and are not deleted. The soncount test leaves out products
            // stored directly under the root.
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo pi = new ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                // Drops repeats by class id; the first row wins.
                if (!pList.Exists(x => x.ClassID == pi.ClassID))
                {
                    pList.Add(pi);
                }
            }

            return pList;
        }

        /// <summary>
        /// 获取当前商品信息
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="pusercode">商品编码</param>
        /// <returns>返回商品信息</returns>
        public override ProductInfo GetProductInfo(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string pusercode)
        {
            ProductInfo pi = new ProductInfo();
            // The code is bound as @usercode, and the match requires deleted=0 but does not check
            // soncount.
            db.AddInParam("usercode", pusercode);
            // RetailPrice is the constant 0, so Price comes back 0 here. The Sync_ methods instead
            // set Price from preprice1.
            DataTable dt = db.GetDataTable("select a.*,a.preprice1,a.preprice2,a.preprice3,0 as RetailPrice from ptype a  where a.usercode=@usercode and a.deleted=0 ");
            // Returns null, not an empty object, when no live row has this code.
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }
            // When several live rows share the code, only the first row is read.
            pi.Area = dt.Rows[0]["area"].ToString();
            pi.PComment = dt.Rows[0]["comment"].ToString();
            // Only preprice1 to preprice3 are copied; PrePrice4 onward keep their defaults.
            pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice1"].ToString());
            pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice2"].ToString());
            pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice3"].ToString());
            pi.Price = ConvertHelper.ToDecimal(dt.Rows[0]["RetailPrice"].ToString());
            pi.ProductID = dt.Rows[0]["typeid"].ToString();
            pi.ProductName = dt.Rows[0]["fullname"].ToString();
            // ProductNo is taken from the argument rather than the row.
            pi.ProductNo = pusercode;
            pi.Standard = dt.Rows[0]["standard"].ToString();
            pi.Type = dt.Rows[0]["type"].ToString();
            pi.Unit = dt.Rows[0]["unit1"].ToString();
            return pi;
        }

        /// <summary>
        /// 获取ERP上已同步的促销价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no">客户编码</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns>返回促销价格列表</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> GetSoftSynchronizedCXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Synchronized means the (btypeid, ptypeid) pair has a row in EcShopCXPrice. The
            // helper adds this as one more filter.
            string filterSQL = @"t.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取ERP上未同步的促销价格列表
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no">客户编码</param>
        /// <param name="name">客户名称</param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns>返回促销价格列表</returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> GetSoftUnSynchronizedCXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The negation of the synchronized filter: the pair has no row in EcShopCXPrice. It
            // matches unFilter in Sync_CXPrice.
            string filterSQL = @"t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取Erp上已经同步的客户价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> GetSoftSynchronizedPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Synchronized means the pair has a row in EcShopPriceTrack.
            string filterSQL = @"pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取Erp上未同步的客户价格
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> GetSoftUnSynchronizedPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Unsynchronized means the pair has no row in EcShopPriceTrack.
            string filterSQL = @"pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 查找PriceTrack
        /// </summary>
        /// <param name="db">当前数据源</param>
        /// <param name="no">商品编号</param>
        /// <param name="name">商品名称</param>
        /// <param name="filterSQL">过滤条件</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">总行数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns>查询结果集</returns>
        private System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> GetSoftSynchronizPriceTrack(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Builds a paged query over PriceTrack joined to ptype and btype. Every clause is
            // added to db before GetResultToTable runs it.
            db.PageSize = 20;
            Raldalin.Infrastructure.Utilities.StringHelper fromSQL = new Raldalin.Infrastructure.Utilities.StringHelper();
            fromSQL.Append("PriceTrack pp ,ptype p,btype b");
            Raldalin.Infrastructure.Utilities.StringHelper colSQL = new Raldalin.Infrastructure.Utilities.StringHelper();
            colSQL.Append("pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");

            // The from clause is a comma list, so these two filters supply the join conditions.
            // Without them the three tables would cross join.
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            // Lists only customers whose btypeid starts with 00001, and only live leaf btype rows.
            db.AddFilter("pp.btypeid like '00001%'");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");

            db.AddSelect(fromSQL.ToString(), "pp.ptypeid");
            db.ColumnNames = colSQL.ToString();
            // The no argument filters the product code with Like, and the caller's synchronized or
            // unsynchronized condition is added last.
            db.AddWhereByTextBox("p.usercode", no, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            db.AddFilter(filterSQL);

            // Runs the built query for current_page and fills the total row and page counts.
            System.Data.DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack> plist = new System.Collections.Generic.List<Raldalin.Models.Model.PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.PriceTrack pi = new Raldalin.Models.Model.PriceTrack();
                    pi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pi.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pi.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pi.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Unit fields use the same fixed values as Sync_PriceTrack.
                    pi.UnitID = "0";
                    pi.UnitRate = "1";
                    pi.UnitName = "个";
                    // Contains uses PriceTrack's Equals, so dropping repeats depends on how
                    // PriceTrack defines equality.
                    if (!plist.Contains(pi))
                    {
                        plist.Add(pi);
                    }
                }
            }

            // Empty list when dt is null or has no rows.
            return plist;
        }

        /// <summary>
        /// 查找CXPrice
        /// </summary>
        /// <param name="db">数据源对象</param>
        /// <param name="no">商品编号</param>
        /// <param name="name">商品名称</param>
        /// <param name="filterSQL">过滤条件</param>
        /// <param name="current_page">当前页</param>
        /// <param name="rowCount">总行数</param>
        /// <param name="pageCount">总页数</param>
        /// <returns></returns>
        private System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> GetSoftSynchronizCXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // Builds a paged query over PromotePrice joined to ptype and btype, with the join
            // conditions given as filters.
            db.PageSize = 20;
            Raldalin.Infrastructure.Utilities.StringHelper fromSQL = new Raldalin.Infrastructure.Utilities.StringHelper();
            fromSQL.Append("PromotePrice t,ptype p ,btype b");
            Raldalin.Infrastructure.Utilities.StringHelper colSQL = new Raldalin.Infrastructure.Utilities.StringHelper();
            colSQL.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode");

            db.AddFilter("p.typeId=t.PtypeId");
            db.AddFilter("b.typeId=t.BtypeId");
            // Only live leaf btype rows, the same as in Sync_CXPrice.
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(fromSQL.ToString(), "t.ptypeid");
            db.AddWhereByTextBox("p.UserCode", no, Raldalin.Infrastructure.Utilities.QueryOperator.Like);
            // Newest promotions first, the same order Sync_CXPrice uses.
            db.SortColumnNames = "t.StartDate desc";
            db.ColumnNames = colSQL.ToString();
            // The caller's condition chooses between synchronized and unsynchronized pairs.
            db.AddFilter(filterSQL);


            // Runs the built query for current_page and fills the total row and page counts.
            System.Data.DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            System.Collections.Generic.List<Raldalin.Models.Model.CXPrice> clist = new System.Collections.Generic.List<Raldalin.Models.Model.CXPrice>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.CXPrice cx = new Raldalin.Models.Model.CXPrice();
                cx.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                cx.ProductNo = dt.Rows[i]["UserCode"].ToString();
                cx.BtypeID = dt.Rows[i]["btypeid"].ToString();
                cx.BUserCode = dt.Rows[i]["busercode"].ToString();
                // Dates are converted from their string form through ConvertHelper.ToDateTime, as
                // in Sync_CXPrice.
                cx.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                cx.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                cx.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();
                // Contains uses CXPrice's Equals, so dropping repeats depends on how CXPrice
                // defines equality.
                if (!clist.Contains(cx))
                {
                    clist.Add(cx);
                }
            }

            // The rows of the requested page, newest first.
            return clist;
        }
    }
}
