/*
 * Collects per-warehouse stock quantities that need syncing to a shop, one entry per product code
 * and warehouse. A single SQL batch fills a temporary table from three queries of at most 20 rows
 * each. The first takes color-size stock not yet recorded in EcShopSyncProductStockCounts. The
 * second takes recorded rows whose quantity no longer matches the stock detail. The third takes
 * recorded nonzero rows whose warehouse no longer holds the product, and reports them as zero. The
 * rows are read back, mapped to GoodsInfo with a composite product code and filtered for
 * duplicates.
 */
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using System.Collections.Generic;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_52
{
    public class Product : Software.FZ.Base.BaseProduct
    {
        /// <summary>
        /// 商品库存数量
        /// </summary>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(Infrastructure.Utilities.DataBase.IDataBase db, ShopInfo si)
        {
            // A null database falls back to the software database from DatabaseContext, so callers
            // may pass null.
            if (db == null)
                db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;

            // Stays empty when the shop has no product class list, so the queries then cover every
            // class.
            string ProductClassidsWhere = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                // The leading space and "and" let this be spliced straight after a where
                // condition. It filters by the classes stored in EcShopProductClass, not by the
                // values of si.productclassids.
                ProductClassidsWhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            //同步上传商品所有的颜色，尺寸
            string Sql = @"
                select top 20  a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,
	            sk.usercode as kusercode,sk.fullname as kfullname,
	            isnull(sgs.qty,0) as qty,
	 
	            co.name as ColorText,
	            si.name as SizeText
		            --(select [name] from [color] where colorid=sg.colorid) as ColorText,
		            --(select [name] from [size] where sizeid=sg.sizeid)  as SizeText 
	            into #temptable_prostock  
		            from 
		            ptype a 
		            left join goodsstocks sg on a.typeid=sg.PtypeId 
		            left join Goodsstockdetail sgs on sgs.orderid=sg.orderid  and sgs.Qty>0 and sgs.Qty is not null
		            left join stock sk on sg.ktypeid=sk.typeid  and sk.TypeID is not null
		            left join color co on co.colorid=sgs.colorid
		            left join size si on si.sizeid=sgs.sizeid
		            where sgs.Qty is not null and a.Stop=0 and a.deleted=0 and a.soncount=0 and  
	             sk.soncount=0 and co.ColorID IS NOT NULL AND si.SizeId IS NOT NULL and

	            a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) 
	            ";
            Sql += ProductClassidsWhere;
            // The recorded-row match uses the code usercode~color~size with char 127, line feed
            // and carriage return removed, for example "A1~Red~M". Rows with no matching record in
            // the same warehouse count as new.
            Sql += @" and 

                (a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts]
                 where ktypeid=sk.typeid  and ptypeid=a.typeid and productno=
replace(replace(replace(a.usercode+'~'+co.name+'~'+si.name,char(127),''),char(10),''),char(13),'')))
                        order by a.typeid
	            insert into #temptable_prostock 
	            select top 20  a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,
	            sk.usercode as kusercode,sk.fullname as kfullname,
	            isnull(sgs.qty,0) as qty,
	 
	            co.name as ColorText,
	            si.name as SizeText
                from 
                ptype a 
                left join goodsstocks sg on a.typeid=sg.PtypeId 
                left join Goodsstockdetail sgs on sgs.orderid=sg.orderid 
                left join stock sk on sg.ktypeid=sk.typeid 
                left join color co on co.colorid=sgs.colorid
                left join size si on si.sizeid=sgs.sizeid
                where a.Stop=0 and a.deleted=0 and a.soncount=0 ";
            // The second query repeats the class filter. It keeps rows whose recorded qty differs
            // from the summed detail qty for the same color and size, taken from the first
            // goodsstocks order of that product and warehouse. The third query has no class filter
            // and yields qty 0 with empty color and size.
            Sql += ProductClassidsWhere;

            //同步上传商品数量与ERP不一致
            Sql += @" and  
	            sk.soncount=0 and co.ColorID IS NOT NULL AND si.SizeId IS NOT NULL and
	            a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) 
	            and 
                (a.typeId in(select c.ptypeid from EcShopSyncProductStockCounts c
      
                   where isnull(c.qty,0)!=isnull(
			            (select SUM(qty) from Goodsstockdetail
					            where   colorid=sgs.colorid and sizeid=sgs.sizeid and 
					            orderid=(select top 1 orderid from goodsstocks where ptypeid=a.typeid and ktypeid=sk.typeid))
			            ,0)
                     and c.ptypeid=a.typeid and c.ktypeid=sk.typeid
                     and c.productno=
replace(replace(replace(a.usercode+'~'+co.name+'~'+si.name,char(127),''),char(10),''),char(13),'')))
                        order by a.typeid
	            insert into #temptable_prostock 
	            SELECT  top 20   e.[PtypeID] as typeid
	            ,e.[ProductNo] as usercode
	            ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
	            ,e.[KtypeID]
	            ,e.[KUserCode]
	            ,e.[KFullName]
	            ,0 AS [Qty],'' as ColorText,'' as SizeTex 
	            FROM [EcShopSyncProductStockCounts] e 
	            WHERE e.ktypeid NOT IN
		            (select DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid and sg.ktypeid=e.ktypeid  group by sg.ktypeid)
	            and isnull(e.qty,0)!=0
	            select * from #temptable_prostock 
	            drop table #temptable_prostock
             ";

            DataTable dtable;
            // The batch creates, reads and drops the temporary table itself, so the returned table
            // is the final select of up to 60 rows.
            dtable = db.GetDataTable(Sql);
            List<GoodsInfo> gInfo = new List<GoodsInfo>();
            for (int i = 0; i < dtable.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dtable.Rows[i]["typeid"].ToString();
                // Only rows with both color and size get the composite code. Rows from the third
                // query carry empty texts, so their stored ProductNo, selected as usercode, is
                // used as is.
                if (!ValidationHelper.IsNullOrEmpty(dtable.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dtable.Rows[i]["SizeText"].ToString()))
                {
                    // For example, usercode "A1", ColorText "Red" and SizeText "M" give
                    // "A1~Red~M", the same shape the SQL builds for its comparisons.
                    pi.ProductNo = dtable.Rows[i]["usercode"].ToString() + "~" + dtable.Rows[i]["ColorText"].ToString() + "~" + dtable.Rows[i]["SizeText"].ToString();
                }
                else
                    pi.ProductNo = dtable.Rows[i]["usercode"].ToString();
                pi.Qty = ConvertHelper.ToDecimal(dtable.Rows[i]["Qty"].ToString());
                pi.KTypeID = dtable.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dtable.Rows[i]["kusercode"].ToString();
                pi.KFullName = dtable.Rows[i]["kfullname"].ToString();
                // Product code plus warehouse is the key. When two queries return the same pair,
                // only the first row read is kept, and the later quantity is dropped.
                if (!gInfo.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    gInfo.Add(pi);
                }
            }
            // The list is empty when no rows need syncing.
            return gInfo;
        }
    }
}
