/*
 * Reads HuiHuang's product, price and promotion tables and turns their rows into model lists for
 * the sync layer. Two Sync_Del methods run fixed top-20 queries. They find tracked prices and
 * uploaded products that no longer match live data. Four public listing methods each build one
 * in/not-in filter fragment and pass it to one of two private pagers, which configure the caller's
 * IDataBase and read a 20-row page. Ids come back as strings, and a DBNull column becomes an empty
 * string through ToString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.HuiHuang.Base
{
    public class BaseProduct : Raldalin.Business.SyncDo.Software.BaseProduct
    {     

        /// <summary>
        /// Returns at most 20 tracked (customer btypeid, product ptypeid) price pairs whose
        /// matching row has gone from the price table. The left joins keep a track row even when
        /// its product or customer record is missing; usercode or busercode then comes back as an
        /// empty string.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db,ShopInfo si)
        {
            // A null db falls back to the software database, so callers may pass null.
            if (db == null) db = DatabaseContext.GetSoftDB(); 
            List<PriceTrack> list = new List<PriceTrack>();
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.pusercode as usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.busercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.ptypeId
                left join btype b ON pp.BtypeID=b.btypeId
                WHERE NOT Exists(SELECT TOP 1 1 FROM price a  WHERE a.btypeid = pp.BtypeID AND a.ptypeid = pp.PtypeID)
                ";

            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pc = new PriceTrack();
                    pc.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pc.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pc.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pc.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pc.SalePrice = dt.Rows[i]["saleprice"].ToString();
                    pc.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                    // The unit is fixed to the base unit: id 0, rate 1, named 个.
                    pc.UnitID = "0";
                    pc.UnitRate = "1";
                    pc.UnitName = "个";

                    // Membership is judged by PriceTrack's own equality; the SQL distinct has
                    // already removed identical rows.
                    if (!list.Contains(pc))
                    {
                        list.Add(pc);
                    }
                }    
            }
            return list;
        }

        /// <summary>
        /// Returns up to 20 uploaded product records that should be removed from the shop. The
        /// first branch finds products now deleted or stopped as leaves. The second finds ids that
        /// are no longer a leaf product at all: missing from ptype, having children, or '00000'.
        /// The top 20 is taken over the combined rows.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db,ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB(); 
            List<ProductInfo> list = new List<ProductInfo>();
            try
            {
                DataTable dt = db.GetDataTable(@"
                    select top 20 * from ( 
                    select  * from EcShopSyncUpLoadProducts 
                    where PtypeID in(select ptypeid from ptype  where (deleted=1 or isstop=1) and  soncount=0 and ptypeid!='00000')
                    union all
                    select * from EcShopSyncUpLoadProducts 
                    where PtypeID not in(select ptypeid from ptype  where  soncount=0 and ptypeid!='00000')
                    ) as c
                ");

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ProductInfo pi = new ProductInfo();
                    pi.ProductID = dt.Rows[i]["PtypeID"].ToString();
                    pi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                    // Among rows sharing a ProductNo, only the first one read is kept.
                    if (!list.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        list.Add(pi);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and the method returns whatever rows were
                // gathered before the error; that may be an empty list, but never null.
                ILog log = LogHelper.GetLogger();
                log.Caption = "返回管家婆软件删除或停用的商品信息出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);

            }

            return list;
        }

        public override List<CXPrice> GetSoftSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
                // The fragment is correlated on the b and p aliases declared in the pager's table
                // list. It keeps promotions whose customer/product pair is already recorded in
                // EcShopCXPrice.
                string filter_sql = "pl.btypeid in (select btypeid from EcShopCXPrice where btypeid=b.btypeid and ptypeid=p.ptypeid)";
                return GetSoftSynchronizCXPrice(db, no, name, filter_sql, current_page, out rowCount, out pageCount);
        }


        public override List<CXPrice> GetSoftUnSynchronizedCXPrice(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
                // Same correlation negated: promotions whose customer/product pair is not yet in
                // EcShopCXPrice.
                string filter_sql = "pl.btypeid not in (select btypeid from EcShopCXPrice where btypeid=b.btypeid and ptypeid=p.ptypeid)";
                return GetSoftSynchronizCXPrice(db, no, name, filter_sql, current_page, out rowCount, out pageCount);
        }


        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Keeps price rows whose customer/product pair already appears in EcShopPriceTrack,
            // correlated on the pp alias.
            string filter_sql = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter_sql, current_page, out rowCount, out pageCount);
        }
    
      
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // Negated form: price rows whose pair is not yet tracked in EcShopPriceTrack.
            string filter_sql = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filter_sql, current_page, out rowCount, out pageCount);
        }


        /// <summary>
        /// Builds the paged price query directly on the caller's db object. It sets a page size of
        /// 20, joins price, product and customer implicitly, adds a LIKE match on product code from
        /// no, then appends the caller's fragment. All of this set-up must happen before
        /// GetResultToTable, which returns the page plus the total row and page counts.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {

            db.PageSize = 20;
            Raldalin.Infrastructure.Utilities.StringHelper strTableName = new StringHelper();     
            strTableName.Append("Price pp ,ptype p,btype b");

            Raldalin.Infrastructure.Utilities.StringHelper strColumnName = new StringHelper();//要查询的列
            // stypeid is selected as an empty literal so these rows carry the same columns that
            // Sync_DelPriceTrack maps.
            strColumnName.Append("''as stypeid,pp.ptypeid,p.pusercode as usercode,pp.btypeid,isnull(pp.costprice,0) as costprice,isnull(pp.SalePrice,0)  as SalePrice,b.busercode as busercode");

 
            db.AddFilter("pp.ptypeid=p.ptypeid");
            db.AddFilter("pp.btypeid=b.btypeid");
           
            db.AddSelect(strTableName.ToString(), "pp.ptypeid");

            db.ColumnNames = strColumnName.ToString();
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<PriceTrack> list = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack pc = new PriceTrack();
                    pc.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    pc.BUserCode = dt.Rows[i]["busercode"].ToString();
                    pc.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    pc.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    pc.ProductNo = dt.Rows[i]["usercode"].ToString();
                    pc.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    pc.UnitID = "0";
                    pc.UnitRate = "1";
                    pc.UnitName = "个";

                    if (!list.Contains(pc))
                    {
                        list.Add(pc);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the same paging pattern for promotions. Detail lines are joined to their plan by
        /// vchcode, then to customer and product, with the newest start date first.
        /// </summary>
        private List<CXPrice> GetSoftSynchronizCXPrice(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;



            Raldalin.Infrastructure.Utilities.StringHelper strTableName = new StringHelper();//要查询的表或多表联合查询
            strTableName.Append("promodly dly,promoplan pl,btype b,ptype p");

            Raldalin.Infrastructure.Utilities.StringHelper strColumnName = new StringHelper();
            strColumnName.Append("dly.ptypeid,pl.btypeid,pl.promostartdate as startdate,pl.PromoEndDate as enddate,dly.promoprice as PromotePrice,b.busercode as busercode,p.pusercode as usercode ");

            db.AddFilter("dly.vchcode=pl.vchcode");
            db.AddFilter("pl.btypeid = b.btypeid");
            db.AddFilter("dly.ptypeid = p.ptypeid");
            db.AddSelect(strTableName.ToString(), "dly.ptypeid");

            db.SortColumnNames = "pl.promostartdate desc";
            db.ColumnNames = strColumnName.ToString();
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.Like);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<CXPrice> list = new List<CXPrice>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                CXPrice cx = new CXPrice();
                cx.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                cx.ProductNo = dt.Rows[i]["UserCode"].ToString();
                cx.BtypeID = dt.Rows[i]["btypeid"].ToString();
                cx.BUserCode = dt.Rows[i]["busercode"].ToString();
                // Start and end dates pass through their string form into
                // ConvertHelper.ToDateTime.
                cx.StartDate = ConvertHelper.ToDateTime(dt.Rows[i]["StartDate"].ToString());
                cx.EndDate = ConvertHelper.ToDateTime(dt.Rows[i]["EndDate"].ToString());
                cx.PromotePrice = dt.Rows[i]["PromotePrice"].ToString();

                if (!list.Contains(cx))
                {
                    list.Add(cx);
                }

            }
            return list;
        }


    }
}
