/*
 * Reads product, price, promotion, sales-history and stock data from the back-office tables
 * (ptype, PType_Price, PromotePrice, PriceTrack, GoodsStocks) and maps the rows into model lists
 * for syncing with an online shop. The Sync_ methods compare live tables with the EcShop* record
 * tables to find rows that are new, changed or gone. Several of them send a "new" query and a
 * "changed" query in one batch, then read Tables[0] and Tables[1] in that order. The paged Get*
 * methods register table, columns, filters and sort on the IDataBase builder before
 * GetResultToTable runs. Every list-returning method skips duplicates as it adds rows, so the
 * first row met wins.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
namespace Raldalin.Business.SyncDo.Software.QPQX.Base
{
    /// <summary>
    /// Back-office implementation of the base product sync class. The Sync_ overrides fall back to
    /// DatabaseContext.GetSoftDB() when db is null, while the paged and lookup methods use the db
    /// they are given as it is.
    /// </summary>
    public class BaseProduct : SyncDo.Software.BaseProduct
    {
        /// <summary>
        /// 同步门店特价信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<CXPrice> Sync_CXPrice(Raldalin.Infrastructure.Utilities.DataBase.IDataBase db, ShopInfo si)
        {
            // A null db is replaced with the default connection, so callers may pass null to use
            // it.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Raldalin.Models.Model.CXPrice> lp = new List<Raldalin.Models.Model.CXPrice>();

            // Selects promotion rows whose btypeid/ptypeid pair has no record yet in
            // EcShopCXPrice, meaning promotions never sent.
            const string filterSQL1 = @" t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            // Selects promotion rows whose pair is already recorded in EcShopCXPrice but with a
            // different PromotePrice, meaning promotions whose price changed.
            const string filterSQL2 = @" t.btypeId in(select c.btypeid from EcShopCXPrice c where c.PromotePrice!=t.PromotePrice and c.btypeid=t.btypeid and c.ptypeid=t.ptypeid)";
            // The CTE numbers rows within each product, customer, start and end date group by
            // ascending PromotePrice, and idenx=1 keeps only the lowest price of each group. For
            // example, two rows with the same product, customer and dates at 9.0 and 8.5 leave
            // only the 8.5 row. Each statement returns at most 20 rows, newest StartDate first, so
            // one call yields at most 40 promotions.
            string sql=@"with t as(
select ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate 
	order by  PromotePrice) as idenx from  PromotePrice
) select  top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode from t
,ptype p  
, btype b  
 where t.idenx=1 and t.PtypeId=p.typeId and t.BtypeId =b.typeId
 and  " + filterSQL1+" and b.deleted=0 and b.soncount=0 order by t.StartDate desc;";
      // The second statement repeats the query with the "changed" filter. It is appended after a
      // semicolon so both run in one batch, and GetDataSet returns one table per statement.
      sql += @"with t as(
select ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate 
	order by  PromotePrice) as idenx from  PromotePrice
) select  top 20 t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode from t
,ptype p  
, btype b  
 where t.idenx=1 and t.PtypeId=p.typeId and t.BtypeId =b.typeId
 and  " + filterSQL2 + " and b.deleted=0 and b.soncount=0 order by t.StartDate desc";
          
            // Tables[0] holds the results of filterSQL1 and Tables[1] those of filterSQL2.
            // Reordering the statements would swap the meaning of the two tables.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt1 = ds.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {

                    Raldalin.Models.Model.CXPrice cxprice = new Raldalin.Models.Model.CXPrice();
                    cxprice.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    cxprice.ProductNo = dt1.Rows[i]["UserCode"].ToString();
                    cxprice.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    cxprice.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    // Dates go through their string form into ConvertHelper.ToDateTime rather than
                    // being cast from the column value.
                    cxprice.StartDate = ConvertHelper.ToDateTime(dt1.Rows[i]["StartDate"].ToString());
                    cxprice.EndDate = ConvertHelper.ToDateTime(dt1.Rows[i]["EndDate"].ToString());
                    cxprice.PromotePrice = dt1.Rows[i]["PromotePrice"].ToString();
                    // Contains relies on whatever equality CXPrice defines to skip a promotion
                    // already in the list.
                    if (!lp.Contains(cxprice))
                    {
                        lp.Add(cxprice);
                    }
                }
            }
            // Rows from the changed-price query are appended after the new ones with the same
            // mapping and duplicate check.
            DataTable dt = ds.Tables[1];
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.CXPrice cxprice = new Raldalin.Models.Model.CXPrice();
                    cxprice.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    cxprice.ProductNo = dt.Rows[i]["UserCode"].ToString();
                    cxprice.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    cxprice.BUserCode = dt.Rows[i]["busercode"].ToString();
                    cxprice.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                    cxprice.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                    cxprice.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();
                    if (!lp.Contains(cxprice))
                    {
                        lp.Add(cxprice);
                    }
                }
            }
            return lp;
        }

        /// <summary>
        /// 同步门店商品销售历史信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Raldalin.Models.Model.PriceTrack> lp = new List<Raldalin.Models.Model.PriceTrack>();
            // Picks sales-history rows whose btypeid/ptypeid/stypeid combination has no record yet
            // in EcShopPriceTrack.
            const string filterSQL1 = @" pp.btypeid not in (select btypeid from [EcShopPriceTrack] where btypeid=b.typeid and ptypeid=p.typeid and stypeid=pp.stypeid)";
            // Picks sales-history rows already recorded in EcShopPriceTrack for the same
            // combination but with a different SalePrice.
            const string filterSQL2 = @" pp.ptypeId in(select c.ptypeid from EcShopPriceTrack c where c.SalePrice!=pp.saleprice and c.btypeid=b.typeid and c.ptypeid=p.typeid and c.stypeid=pp.stypeid)";

            // Both statements only consider customers whose btypeid starts with '00001' and
            // appears as a cardid in EcShopCustomer, and products already listed in
            // EcShopSyncUpLoadProducts. Each statement returns at most 50 rows, so one call
            // returns at most 100. A null SalePrice reads as 0.
            string sql = @"select distinct top 50 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,pp.costprice, isnull(pp.SalePrice,0) as SalePrice,b.usercode as busercode 
 from PriceTrack pp,ptype p ,btype b where pp.ptypeid=p.typeid and pp.btypeid=b.typeid 
 and pp.btypeid like '00001%' and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and " + filterSQL1 + " and b.deleted=0 and b.soncount=0;";
            sql += @"select distinct top 50 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,pp.costprice, isnull(pp.SalePrice,0) as SalePrice,b.usercode as busercode 
 from PriceTrack pp,ptype p ,btype b where pp.ptypeid=p.typeid and pp.btypeid=b.typeid 
 and pp.btypeid like '00001%' and pp.btypeid in (select cardid from EcShopCustomer) and pp.ptypeid in(select ptypeid from EcShopSyncUpLoadProducts) and " + filterSQL2 + " and b.deleted=0 and b.soncount=0;";
            // The first table holds never-sent history and the second holds history whose price
            // changed, in the order the statements were concatenated.
            DataSet ds = db.GetDataSet(sql);
            DataTable dt1= ds.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int i = 0; i < dt1.Rows.Count; i++)
                {

                    Raldalin.Models.Model.PriceTrack pt = new Raldalin.Models.Model.PriceTrack();
                    pt.PtypeID = dt1.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt1.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt1.Rows[i]["btypeid"].ToString();
                    pt.Stypeid = dt1.Rows[i]["stypeid"].ToString();
                    pt.ProductNo = dt1.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt1.Rows[i]["SalePrice"].ToString();
                    // Every history entry is given the same fixed unit: id "0", rate "1" and a
                    // single fixed unit name, whatever the product's own units are.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!lp.Contains(pt))
                    {
                        lp.Add(pt);
                    }
                }
            }
                // Changed-price rows are mapped the same way and appended after the new ones.
                DataTable dt =ds.Tables[1];
                if (dt != null && dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        Raldalin.Models.Model.PriceTrack pt = new Raldalin.Models.Model.PriceTrack();
                        pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                        pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                        pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                        pt.Stypeid = dt.Rows[i]["stypeid"].ToString();
                        pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                        pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                        pt.UnitID = "0";
                        pt.UnitRate = "1";
                        pt.UnitName = "个";
                        if (!lp.Contains(pt))
                        {
                            lp.Add(pt);
                        }
                    }
                }
           
            return lp;
        }

        /// <summary>
        /// 删除指定数量的已停用或删除的销售历史信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Raldalin.Models.Model.PriceTrack> lp = new List<Raldalin.Models.Model.PriceTrack>();
         // Finds up to 20 entries recorded in EcShopPriceTrack whose customer/product pair no
         // longer exists in PriceTrack, so they can be removed remotely. The left joins keep such
         // entries even when the ptype or btype row is gone; the usercode columns then come back
         // null.
         string  sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM PriceTrack a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID )
                ";
            // A single SELECT, so GetDataTable is used instead of a DataSet.
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.PriceTrack pt = new Raldalin.Models.Model.PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    // A null busercode or usercode from the left joins becomes an empty string
                    // through DBNull.ToString().
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    // DataTable column lookup falls back to a case-insensitive match, so "Stypeid"
                    // and "saleprice" find the lower-case columns.
                    pt.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    // The same fixed unit values as in Sync_PriceTrack, so both lists carry
                    // identical unit fields.
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!lp.Contains(pt))
                    {
                        lp.Add(pt);
                    }
                }
            }
            return lp;
        }

        /// <summary>
        /// 同步符合条件的未上传的商品信息（上传商品）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string productclassfilter = "";
            // Any non-empty productclassids switches the class filter on, but the allowed classes
            // themselves come from the EcShopProductClass table and not from the string.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassfilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Products never uploaded: absent from both EcShopSyncUpLoadProducts and its
            // _SyncDelete table, so products queued for deletion are not offered again.
            const string filterSQL1 = @" (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";
            // Products already uploaded whose recorded product number, retail price or any of the
            // ten pre-sale prices differs from the current PType_Price values.
            const string filterSQL2 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or  c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // {0} takes the new or changed filter and {1} the optional class filter. Only active
            // leaf products are read (deleted=0, soncount=0), and typeid '00000', which other
            // queries here use as the parid of top-level classes, is excluded. Missing prices and
            // unit rates read as 0. Each statement returns at most 20 rows ordered by usercode.
            const string sql = @"
select top 20  a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
from ptype a,PType_Price d 
where d.ptypeid=a.typeid and
a.deleted=0 and a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode";

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
          // Both filled-in templates are joined with ";" into one batch. Tables[0] is the new
          // products and Tables[1] the changed ones.
          ds= db.GetDataSet(string.Format(sql, filterSQL1, productclassfilter) + ";" + string.Format(sql, filterSQL2, productclassfilter));
          List<Raldalin.Models.Model.ProductInfo> lp = new List<Raldalin.Models.Model.ProductInfo>();
          dt = ds.Tables[0];
          if (dt != null && dt.Rows.Count > 0)
          {
              for (int i = 0; i < dt.Rows.Count; i++)
              {
                  Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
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
                  pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                  pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                  pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                  pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                  pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                  pi.Standard = dt.Rows[i]["Standard"].ToString();
                  pi.Type = dt.Rows[i]["type"].ToString();
                  pi.Unit = dt.Rows[i]["unit1"].ToString();
                  pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                  pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                  pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                  pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                  pi.ShortName = dt.Rows[i]["name"].ToString();
                  // The duplicate check is on ProductNo (usercode), so two typeids sharing a
                  // usercode yield only the first row met.
                  if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                  {
                      lp.Add(pi);
                  }
              }
          }
          // Changed products are mapped with the same field list and appended after the new ones.
          DataTable dt1 = ds.Tables[1];
          if (dt1 != null && dt1.Rows.Count > 0)
          {
              for (int i = 0; i < dt1.Rows.Count; i++)
              {
                  Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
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
                  pi.PrePrice7 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice7"].ToString());
                  pi.PrePrice8 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice8"].ToString());
                  pi.PrePrice9 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice9"].ToString());
                  pi.PrePrice10 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice10"].ToString());
                  pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["RetailPrice"].ToString());
                  pi.Standard = dt1.Rows[i]["Standard"].ToString();
                  pi.Type = dt1.Rows[i]["type"].ToString();
                  pi.Unit = dt1.Rows[i]["unit1"].ToString();
                  pi.BigUnit = dt1.Rows[i]["unit2"].ToString();
                  pi.UnitRate = dt1.Rows[i]["UnitRate1"].ToString();
                  pi.BarCode = dt1.Rows[i]["EntryCode"].ToString();
                  pi.PYCode = dt1.Rows[i]["PyCode"].ToString();
                  pi.ShortName = dt1.Rows[i]["name"].ToString();
                  if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                  {
                      lp.Add(pi);
                  }
              }
          }
          return lp;
        }

        /// <summary>
        /// 适用于未开通在线仓库时返回的需要删除商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // Returns up to 20 products that are queued in EcShopSyncUpLoadProducts_SyncDelete yet
            // are still active leaf products in ptype, with full details so they can be removed
            // remotely.
            string sql = @"
            select top 20  a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,
            isnull(d.PreSalePrice1,0) as PreSalePrice1,isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,
            isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
            isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
            isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
            from ptype a,PType_Price d 
            where d.ptypeid=a.typeid and
            a.deleted=0 and a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
            // Unlike the batched methods, dt is read without a null or row-count check before the
            // loop.
            DataTable dt = db.GetDataTable(sql);
            List<Raldalin.Models.Model.ProductInfo> lp = new List<Raldalin.Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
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
                pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();
                pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                pi.ShortName = dt.Rows[i]["name"].ToString();
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }
        /// <summary>
        /// 同步符合条件的商品价格（上传商品，该商品已上传，但价格变动）
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            string productclassfilter = "";
            // As in Sync_Products, a non-empty productclassids only turns on the filter, and the
            // classes come from EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassfilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Uploaded products with no row yet in EcShopSyncUpLoadProductsPrice, meaning prices
            // never sent.
            const string filterSQL1 = @" a.typeid not in (select PtypeID from [EcShopSyncUpLoadProductsPrice]) ";
            // Products whose recorded retail or pre-sale prices in EcShopSyncUpLoadProductsPrice
            // differ from the current PType_Price values.
            const string filterSQL2 = @" a.typeId in(select c.ptypeid from EcShopSyncUpLoadProductsPrice c where (c.Price!=d.RetailPrice or c.PrePrice1!=d.PreSalePrice1 or c.PrePrice2!=d.PreSalePrice2 or c.PrePrice3!=d.PreSalePrice3 or c.PrePrice4!=d.PreSalePrice4 or c.PrePrice5!=d.PreSalePrice5 or c.PrePrice6!=d.PreSalePrice6 or c.PrePrice7!=d.PreSalePrice7 or c.PrePrice8!=d.PreSalePrice8 or c.PrePrice9!=d.PreSalePrice9 or c.PrePrice10!=d.PreSalePrice10) and c.ptypeid=a.typeid)";
            // Restricted to products already in EcShopSyncUpLoadProducts, so this only updates
            // prices of uploaded products and never uploads new ones. Only price columns are read,
            // with null prices read as 0, at most 20 rows per statement.
            const string sql = @"select top 20  a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice ,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,
isnull(d.PreSalePrice6,0) as PreSalePrice6,isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,
isnull(d.PreSalePrice10,0) as PreSalePrice10 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0 and a.typeid!='00000' and 
a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode";

            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            // Two statements in one batch: Tables[0] holds first-time prices and Tables[1] holds
            // changed prices.
            ds = db.GetDataSet(string.Format(sql, filterSQL1, productclassfilter) + ";" + string.Format(sql, filterSQL2, productclassfilter));
           List<Raldalin.Models.Model.ProductInfo> lp=new List<Raldalin.Models.Model.ProductInfo>();
          dt= ds.Tables[0];
          if (dt != null && dt.Rows.Count > 0)
          {
              for (int i = 0; i < dt.Rows.Count; i++)
              {
                  Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                  // Only the identity and price fields are filled; the descriptive fields stay at
                  // their defaults.
                  pi.ProductID = dt.Rows[i]["typeid"].ToString();
                  pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                  pi.ProductName = dt.Rows[i]["fullname"].ToString();
                  pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
                  pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
                  pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
                  pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
                  pi.PrePrice5 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice5"].ToString());
                  pi.PrePrice6 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice6"].ToString());
                  pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                  pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                  pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                  pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                  pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                  if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                  {
                      lp.Add(pi);
                  }
              }
          }
          // Changed prices are appended after first-time prices and skipped if their ProductNo is
          // already listed.
          DataTable dt1 = ds.Tables[1];
          if (dt1 != null && dt1.Rows.Count > 0)
          {
              for (int i = 0; i < dt1.Rows.Count; i++)
              {
                  Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                  pi.ProductID = dt1.Rows[i]["typeid"].ToString();
                  pi.ProductNo = dt1.Rows[i]["usercode"].ToString();
                  pi.ProductName = dt1.Rows[i]["fullname"].ToString();
                  pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice1"].ToString());
                  pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice2"].ToString());
                  pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice3"].ToString());
                  pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice4"].ToString());
                  pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice5"].ToString());
                  pi.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice6"].ToString());
                  pi.PrePrice7 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice7"].ToString());
                  pi.PrePrice8 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice8"].ToString());
                  pi.PrePrice9 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice9"].ToString());
                  pi.PrePrice10 = ConvertHelper.ToDecimal(dt1.Rows[i]["PreSalePrice10"].ToString());
                  pi.Price = ConvertHelper.ToDecimal(dt1.Rows[i]["RetailPrice"].ToString());
                  if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                  {
                      lp.Add(pi);
                  }
              }
          }
          return lp;
        }

        /// <summary>
        /// 同步网销商品编号商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
        {
           if (db == null)
               db = DatabaseContext.GetSoftDB();
            string productclassfilter = "";
            // An empty ptypeids or "-1" leaves the id filter off, so every active leaf product is
            // returned with no row limit.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids)&&ptypeids!="-1")
            {
                // Each comma-separated id is trimmed of spaces and single quotes and bound as its
                // own parameter. For example, "'001', '002'" adds ptypeid0="001" and
                // ptypeid1="002" and builds "and a.typeid in (@ptypeid0,@ptypeid1)".
                string[] ids = ptypeids.Split(',');
                StringBuilder paramNames = new StringBuilder();
                for (int k = 0; k < ids.Length; k++)
                {
                    string paramName = "ptypeid" + k;
                    // Parameters are registered on db before GetDataTable runs, so they must be
                    // added before the query executes.
                    db.AddInParam(paramName, ids[k].Trim().Trim('\''));
                    if (paramNames.Length > 0)
                        paramNames.Append(",");
                    paramNames.Append("@" + paramName);
                }
                productclassfilter = "and  a.typeid in (" + paramNames.ToString() + ")";
            }
             // The same column set as Sync_Products, without top and without upload-state filters,
             // so products are returned whether or not they were uploaded before.
             string sql = @"select   a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,a.Area,isnull(d.PreSalePrice1,0) as PreSalePrice1,
isnull(d.PreSalePrice2,0) as PreSalePrice2,isnull(d.PreSalePrice3,0) as PreSalePrice3,isnull(d.PreSalePrice4,0) as PreSalePrice4,isnull(d.PreSalePrice5,0) as PreSalePrice5,isnull(d.PreSalePrice6,0) as PreSalePrice6,
isnull(d.PreSalePrice7,0) as PreSalePrice7,isnull(d.PreSalePrice8,0) as PreSalePrice8,isnull(d.PreSalePrice9,0) as PreSalePrice9,isnull(d.PreSalePrice10,0) as PreSalePrice10,a.comment,a.PyCode,a.EntryCode ,a.name 
 from ptype a,PType_Price d 
 where d.ptypeid=a.typeid and
  a.deleted=0 and a.soncount=0 and a.typeid!='00000' 
   " + productclassfilter + " order by a.usercode ";
             DataTable dt = db.GetDataTable(sql);
             List<Raldalin.Models.Model.ProductInfo> lp = new List<Raldalin.Models.Model.ProductInfo>();
             for (int i = 0; i < dt.Rows.Count; i++)
             {
                 Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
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
                 pi.PrePrice7 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice7"].ToString());
                 pi.PrePrice8 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice8"].ToString());
                 pi.PrePrice9 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice9"].ToString());
                 pi.PrePrice10 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice10"].ToString());
                 pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
                 pi.Standard = dt.Rows[i]["Standard"].ToString();
                 pi.Type = dt.Rows[i]["type"].ToString();
                 pi.Unit = dt.Rows[i]["unit1"].ToString();
                 pi.BigUnit = dt.Rows[i]["unit2"].ToString();
                 pi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
                 pi.BarCode = dt.Rows[i]["EntryCode"].ToString();
                 pi.PYCode = dt.Rows[i]["PyCode"].ToString();
                 pi.ShortName = dt.Rows[i]["name"].ToString();
                 if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                 {
                     lp.Add(pi);
                 }
             }
             return lp;
        }
        /// <summary>
        /// 同步已下架的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            List<Raldalin.Models.Model.ProductInfo> lp = new List<Raldalin.Models.Model.ProductInfo>();
            try
            {
                // Up to 50 uploaded records whose ptype is now a deleted leaf product, or whose id
                // no longer matches any leaf ptype other than '00000'. That covers rows removed
                // from ptype and rows whose product has gained children.
                DataTable dt = db.GetDataTable("select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')  or ptypeid not in (select typeid from ptype  where  soncount=0 and typeid!='00000')");
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                    // Only the id and product number come from the upload record, which is enough
                    // to identify the product for removal.
                    pi.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        lp.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
            return lp;
           
        }
        /// <summary>
        /// 同步商品库存
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            // PageSize is set here, but the query below runs through GetDataTable with its own top
            // limits.
            db.PageSize = 100;
            string productclassfilter = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productclassfilter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Builds a temp table in three passes of up to 30 rows each, so at most 90 rows
            // return. Pass one: uploaded, not StopBuy, active leaf products in leaf stocks with no
            // EcShopSyncProductStockCounts record yet for that pair. The quantity is the summed
            // GoodsStocks qty for the product and stock, 0 if none. A null fullname becomes the
            // typeid plus a fixed suffix. Because sk.soncount=0 needs a matched stock, products
            // with no GoodsStocks row drop out despite the left joins.
            string sql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.StopBuy =0 and  a.deleted=0 and a.soncount=0 and 
                sk.soncount=0 " + productclassfilter + @" and 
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
                a.StopBuy =0 and  a.deleted=0 and a.soncount=0 and 
                sk.soncount=0 " + productclassfilter + @" and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where c.qty!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0)  and c.ptypeid=a.typeid and c.KtypeID=sk.typeid)<>0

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
                drop table #temptable_prostock
";
          
            DataTable dt = db.GetDataTable(sql);
            List<Raldalin.Models.Model.GoodsInfo> lp = new List<Raldalin.Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.GoodsInfo pi = new Raldalin.Models.Model.GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                // ConvertHelper.ToDecimal parses the quantity from its string form.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // The left join to GoodsStocks yields one row per stock line, so the same
                // product/stock pair can repeat. The check keys on ProductNo plus KTypeID to keep
                // one row per pair.
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取需要上传的在线商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages hold 20 rows. GetResultToTable fills rowCount and pageCount from the
            // conditions registered below.
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            tablesb.Append(" ptype a  ");
            StringHelper fieldsb = new StringHelper();
            string sqlclass = "";
            // When the ecshops row has no productclassids, every product is flagged '是' (yes).
            // Otherwise a product is '是' only when its parid is listed in EcShopProductClass and
            // '否' (no) otherwise.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                sqlclass = "(select '是') as isclass";
            }
            else
            {
                sqlclass = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            fieldsb.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + sqlclass);
            db.AddSelect(tablesb.ToString(), "a.typeid");
            db.ColumnNames = fieldsb.ToString();
            // Lists only products not yet uploaded and not queued for deletion.
            db.AddFilter(@"a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.StopBuy ", "0");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Addition);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Addition);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // "-1" selects products directly under '00000', the parid that first-level classes
                // also use. Any other value is matched as a parid prefix: "00002" becomes parid
                // like '00002%'. Single quotes are doubled before the value is placed in the
                // literal.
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
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Raldalin.Models.Model.GoodsInfo> lp = new List<Raldalin.Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.GoodsInfo pi = new Raldalin.Models.Model.GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                pi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // Color and size are fixed placeholders for this back office: "-" and an empty
                // string.
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }
        /// <summary>
        /// 获取管家婆已关联的商品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            tablesb.Append(" ptype a  ");
            StringHelper fieldsb = new StringHelper();
            fieldsb.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(tablesb.ToString(), "a.typeid");
            db.ColumnNames = fieldsb.ToString();

            db.AddWhere("a.StopBuy ", "0");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            // Hides products whose upload record has IsSetRelational=1. Products with no upload
            // record, or with another IsSetRelational value, stay listed.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Addition);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Addition);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    // The class value is spliced into a LIKE prefix with single quotes doubled, as
                    // in GetSoftNotSucProducts.
                    db.AddFilter(" a.parid like '" + pq.ProductClass.Replace("'", "''") + "%' ");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Raldalin.Models.Model.GoodsInfo> lp = new List<Raldalin.Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.GoodsInfo pi = new Raldalin.Models.Model.GoodsInfo();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                pi.ProductName = dt.Rows[i]["fullname"].ToString();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ColorName = "-";
                pi.SizeName = "";
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取已上传的商品
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            // Pages through the upload records themselves, so names and prices are the values
            // stored at upload time and not the current ptype data.
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            tablesb.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper fieldsb = new StringHelper();
            fieldsb.Append("a.*");
            db.AddSelect(tablesb.ToString(), "a.ptypeid");
            db.ColumnNames = fieldsb.ToString();

            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Addition);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Addition);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    // The class filter goes through a ptype subquery because the upload table
                    // holds only ptypeid, not parid.
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Raldalin.Models.Model.ProductInfo> lp = new List<Raldalin.Models.Model.ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.ProductName = dt.Rows[i]["Productname"].ToString();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // A DBNull price becomes 0. Any other value goes through decimal.Parse, which
                // throws on text it cannot parse.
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
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }
        /// <summary>
        /// 获取管家婆软件中商品一级分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<Raldalin.Models.Model.ProductClassInfo> lp = new List<Raldalin.Models.Model.ProductClassInfo>();
            // First-level classes: rows under '00000' that have children (soncount<>0) and are
            // neither StopBuy nor deleted.
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and StopBuy=0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductClassInfo pi = new Raldalin.Models.Model.ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid= dt.Rows[i]["parid"].ToString();
                if (!lp.Exists(x => x.ClassID == pi.ClassID))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取管家婆软件中商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<Raldalin.Models.Model.ProductClassInfo> lp = new List<Raldalin.Models.Model.ProductClassInfo>();
            // Every non-deleted row with children at any depth. Unlike GetSoftProductFirstClass,
            // StopBuy is not checked.
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductClassInfo pi = new Raldalin.Models.Model.ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!lp.Exists(x => x.ClassID == pi.ClassID))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取管家婆子分类商品下一级商品分类
        /// </summary>
        /// <param name="db"></param>
        /// <param name="productid"></param>
        /// <returns></returns>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<Raldalin.Models.Model.ProductClassInfo> lp = new List<Raldalin.Models.Model.ProductClassInfo>();
            // The parent id is bound as @parid rather than spliced into the text, so it must be
            // added before GetDataTable runs.
            db.AddInParam("parid", productid);
            // Returns only direct children that themselves have children. Leaf products under the
            // parent are not listed.
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.ProductClassInfo pi = new Raldalin.Models.Model.ProductClassInfo();
                pi.ClassID = dt.Rows[i]["typeid"].ToString();
                pi.ClassName = dt.Rows[i]["fullname"].ToString();
                pi.Parid = dt.Rows[i]["parid"].ToString();
                if (!lp.Exists(x => x.ClassID == pi.ClassID))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 根据商品编号查询商户产品信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pusercode"></param>
        /// <returns></returns>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
            db.AddInParam("usercode", pusercode);
            // Looks up a non-deleted product by usercode joined to its price row. Only the first
            // matching row is used, and only three pre-sale prices are read.
            DataTable dt = db.GetDataTable("select a.*,b.PreSalePrice1,b.PreSalePrice2,b.PreSalePrice3,b.RetailPrice from ptype a,PType_Price b where a.usercode=@usercode and a.typeid=b.ptypeid and a.deleted=0");

            // No match returns null instead of an empty ProductInfo, so callers must check for
            // null.
            if (dt == null || dt.Rows.Count == 0) { return null; }

            pi.Area = dt.Rows[0]["area"].ToString();
            pi.PComment = dt.Rows[0]["comment"].ToString();
            pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["PreSalePrice1"].ToString());
            pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["PreSalePrice2"].ToString());
            pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["PreSalePrice3"].ToString());
            pi.Price = ConvertHelper.ToDecimal(dt.Rows[0]["RetailPrice"].ToString());
            pi.ProductID = dt.Rows[0]["typeid"].ToString();
            pi.ProductName = dt.Rows[0]["fullname"].ToString();
            // ProductNo is taken from the argument rather than the row, since the query matched on
            // it.
            pi.ProductNo = pusercode;
            pi.Standard = dt.Rows[0]["standard"].ToString();
            pi.Type = dt.Rows[0]["type"].ToString();
            pi.Unit = dt.Rows[0]["unit1"].ToString();
            return pi;
        }

        /// <summary>
        /// 获取已开通的商品库存信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="pq"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            // Pages through recorded stock sync rows. The left join to ptype supplies the current
            // product name and leaves it empty for products no longer in ptype.
            tablesb.Append(" EcShopSyncProductStockCounts a  ");
            tablesb.Append(" left join ptype b on a.ptypeid= b.typeid");
            StringHelper fieldsb = new StringHelper();
            fieldsb.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(tablesb.ToString(), "a.PtypeID");
            db.ColumnNames = fieldsb.ToString();

            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Addition);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Addition);
            // Both stock name and stock code are searched on the recorded values, not the live
            // stock table.
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Addition);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Addition);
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
            List<Raldalin.Models.Model.GoodsInfo> lp = new List<Raldalin.Models.Model.GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.GoodsInfo pi = new Raldalin.Models.Model.GoodsInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.ProductName = dt.Rows[i]["ProductName"].ToString();
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // One entry per product and stock pair, matching the key used by Sync_Counts.
                if (!lp.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID ==pi.KTypeID))
                {
                    lp.Add(pi);
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取管家婆软件已关联的特价信息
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
            // The shared helper receives a filter that keeps promotions whose customer/product
            // pair is recorded in EcShopCXPrice.
            const string filterSQL = @" t.btypeid in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取管家婆软件未关联的特价信息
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
            // The opposite filter: promotions with no recorded pair in EcShopCXPrice.
            const string filterSQL = @" t.btypeid not in (select btypeid from EcShopCXPrice where btypeid=t.btypeid and ptypeid=t.ptypeid)";
            return GetSoftSynchronizCXPrice(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取管家婆软件已关联的销售历史信息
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
            // Keeps sales-history rows whose customer/product pair appears in EcShopPriceTrack.
            // Unlike Sync_PriceTrack, stypeid is not part of the match.
            const string filterSQL = @" pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取管家婆软件未关联的销售历史信息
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
            // The negated filter: rows whose customer/product pair has no EcShopPriceTrack record.
            const string filterSQL = @" pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }

        /// <summary>
        /// 获取管家婆软件中筛选后的销售历史信息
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
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            // The three tables are listed comma-separated, so the join conditions are added as
            // filters below; without them the query would return every combination of rows.
            tablesb.Append("PriceTrack pp ,ptype p,btype b");
            StringHelper fieldsb = new StringHelper();
            fieldsb.Append("pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,isnull(pp.costprice,0) as costprice, isnull(pp.SalePrice,0)  as SalePrice,b.usercode as busercode");
            db.AddFilter("pp.ptypeid=p.typeid");
            db.AddFilter("pp.btypeid=b.typeid");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            // stypeid is registered as the key column of the paged select.
            db.AddSelect(tablesb.ToString(), "stypeid");
            db.ColumnNames = fieldsb.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Addition);
            // The caller's filter, synced or unsynced, is added last on top of the join and
            // customer conditions.
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Raldalin.Models.Model.PriceTrack> lp = new List<Raldalin.Models.Model.PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    Raldalin.Models.Model.PriceTrack pt = new Raldalin.Models.Model.PriceTrack();
                    pt.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pt.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    pt.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pt.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";
                    if (!lp.Contains(pt))
                    {
                        lp.Add(pt);
                    }
                }
            }
            return lp;
        }

        /// <summary>
        /// 获取管家婆软件中筛选后的特价信息
        /// </summary>
        /// <param name="db"></param>
        /// <param name="no"></param>
        /// <param name="name"></param>
        /// <param name="filterSQL"></param>
        /// <param name="current_page"></param>
        /// <param name="rowCount"></param>
        /// <param name="pageCount"></param>
        /// <returns></returns>
        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablesb = new StringHelper();
            // The same numbering as Sync_CXPrice, here as a derived table t: together with
            // t.idenx=1 it keeps the lowest PromotePrice for each product, customer and date
            // range.
            tablesb.Append(@"(select ptypeid,BtypeId,StartDate,EndDate,PromotePrice,row_number() OVER(PARTITION BY ptypeid,BtypeId,StartDate,EndDate 
	order by  PromotePrice) as idenx from  PromotePrice) t ");
            tablesb.Append(",ptype p ");
            tablesb.Append(", btype b ");
            StringHelper fieldsb = new StringHelper();
            fieldsb.Append("t.ptypeid,t.BtypeId,t.StartDate,t.EndDate,t.PromotePrice,p.UserCode,b.UserCode as busercode");
            // Keeps only the first-numbered row of each group, the lowest price.
            db.AddWhere("t.idenx", "1");
             db.AddFilter("p.typeId=t.PtypeId");
             db.AddFilter("b.typeId=t.BtypeId");
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(tablesb.ToString(), "t.ptypeid");
            // Newest promotions first, matching the order used by Sync_CXPrice.
            db.SortColumnNames = "t.StartDate desc";
            db.ColumnNames = fieldsb.ToString();
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Addition);
            // The caller's filter decides whether recorded or unrecorded promotions are listed.
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<Raldalin.Models.Model.CXPrice> lp = new List<Raldalin.Models.Model.CXPrice>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                Raldalin.Models.Model.CXPrice cxprice = new Raldalin.Models.Model.CXPrice();
                cxprice.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                cxprice.ProductNo = dt.Rows[i]["UserCode"].ToString();
                cxprice.BtypeID = dt.Rows[i]["btypeid"].ToString();
                cxprice.BUserCode = dt.Rows[i]["busercode"].ToString();
                // Dates are converted through their string form, as in Sync_CXPrice.
                cxprice.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                cxprice.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                cxprice.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();
                if (!lp.Contains(cxprice))
                {
                    lp.Add(cxprice);
                }
            }
            return lp;
        }
    }
}
