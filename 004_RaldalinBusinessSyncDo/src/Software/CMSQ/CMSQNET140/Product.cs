/*
 * Lists product and warehouse pairs whose stock in GoodsStocks differs from the counts recorded in
 * EcShopSyncProductStockCounts, as GoodsInfo objects. Sync_Counts fills a temp table in three
 * steps. It adds unrecorded pairs, then pairs whose recorded qty differs from the summed
 * GoodsStocks qty. Last it adds recorded nonzero pairs with no GoodsStocks rows left, reported as
 * zero. It then reads the table back and keeps one row per pair.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.CMSQ.CMSQNET140
{
    public class Product : Base.BaseProduct
    {

        /// <summary>
        /// Returns no more than 110 rows per call (30 + 30 + 50); remaining pairs show up on later
        /// runs.
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // Uses the soft database when db is null; PageSize is assigned on whatever database
            // object is used.
            if (db == null) db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            string whereparid = string.Empty;
            // A nonempty productclassids just switches on a filter reading EcShopProductClass; the
            // ids themselves are unused here.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                whereparid = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // The SELECT INTO defines the temp table's columns and both INSERTs map onto them by
            // position, so their column order must match. Rows lacking a warehouse fail
            // sk.soncount=0. Each GoodsStocks row repeats its pair, so a TOP 30 can yield fewer
            // distinct pairs. Example: GoodsStocks qty 2 and 8 sum to 10; a recorded 9 selects the
            // pair, while a recorded 10 leaves it out.
            string sourceselectsql = @"
                select top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from ptype a  
                left join GoodsStocks sg on a.typeid=sg.ptypeid
                left join stock sk on sk.typeid=sg.ktypeid
                where
                a.deleted=0  and a.soncount=0 and a.typeid!='00000' " + whereparid + @" and  
                sk.soncount=0 and 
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
                a.deleted=0  and a.soncount=0 and a.typeid!='00000' " + whereparid + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select COUNT(1) from EcShopSyncProductStockCounts c where isnull(c.qty,0)!=isnull((select SUM(qty) from GoodsStocks where PtypeID=a.typeid and KtypeID=sk.typeid),0) and c.ptypeid=a.typeid and c.ktypeid=sk.typeid) <>0
                order by a.typeid DESC
                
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
                drop table #temptable_prostock
            ";
            var dt = db.GetDataTable(sourceselectsql);
            List<GoodsInfo> ldtp = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                // Column "Qty" resolves to the temp table's qty column because DataTable column
                // lookup is case-insensitive when unambiguous.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Only the first row per ProductNo and KTypeID is kept, collapsing the repeats
                // from the GoodsStocks join into one GoodsInfo.
                if (!ldtp.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    ldtp.Add(pi);
                }
            }
            return ldtp;
        }
    }
}
