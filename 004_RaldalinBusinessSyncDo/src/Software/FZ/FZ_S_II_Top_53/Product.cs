/*
 * Finds stock quantities that need pushing to an online shop and returns them as GoodsInfo items,
 * one per product code and warehouse. Sync_Counts runs one SQL batch that collects three groups of
 * up to 20 rows each in a temporary table. The groups are stock never recorded in
 * EcShopSyncProductStockCounts, stock whose recorded quantity differs from the current total, and
 * recorded entries whose warehouse no longer holds the product. The rows are then turned into
 * GoodsInfo objects, and rows sharing a product code and warehouse are merged.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_Top_53
{
    public class Product : Base.BaseProduct
    {
        #region 库存同步
        // 批量每次仅没有同步的上20个商品出来处理
        /// <summary>
        /// 库存同步
        /// </summary>

        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the software database from DatabaseContext.
            if (db == null) db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;

            // sql1 stays empty when the shop sets no product classes, so products of every class
            // qualify. Otherwise the first two queries require the product's parent class to
            // appear in EcShopProductClass.
            string sql1 = string.Empty;
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                sql1 = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Products are matched to sync records by the key usercode~color~size, with character
            // 127, line feed and carriage return removed. The first query keeps only detail rows
            // with a positive quantity. The second compares the stored qty with the summed detail
            // quantity for that color and size under the product's first goodsstocks order in that
            // warehouse, treating null as 0. The third query returns 0 for recorded entries with
            // nonzero qty whose product has no GoodsStocks row in that warehouse, so their shop
            // stock is cleared.
            string sql = $@"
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
	            {sql1} and 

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
                where a.Stop=0 and a.deleted=0 and a.soncount=0 {sql1} and  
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

            // Each of the three queries takes top 20, so at most 60 rows come back per call.
            DataTable dt = db.GetDataTable(sql);
            List<GoodsInfo> lgi = new List<GoodsInfo>();

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo();
                pi.ProductID = dt.Rows[i]["typeid"].ToString();
                // Third-query rows carry empty color and size, so their usercode column is the
                // stored ProductNo, which already holds the combined code.
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString())
                    && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                {
                    // Example: usercode A1, color Red and size M give A1~Red~M, the same form the
                    // SQL compares against.
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString()
                        + "~" + dt.Rows[i]["ColorText"].ToString()
                        + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                }
                
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                // KTypeID is the warehouse id and, together with ProductNo, forms the merge key
                // below.
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Rows sharing a ProductNo and warehouse are returned once, carrying the sum of
                // their quantities.
                GoodsInfo existing = lgi.Find(x => x.ProductNo == pi.ProductNo&&x.KTypeID==pi.KTypeID);
                // Example: two rows for A1~Red~M in warehouse 01 with quantities 3 and 4 become
                // one entry with Qty 7.
                if (existing == null) { lgi.Add(pi); } else { existing.Qty += pi.Qty; }
            }
            return lgi;
        }

        #endregion
    }
}
