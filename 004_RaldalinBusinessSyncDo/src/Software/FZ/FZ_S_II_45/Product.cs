/*
 * Finds stock quantities that differ from what EcShopSyncProductStockCounts last recorded and
 * returns them as GoodsInfo per product, color, size and warehouse. One SQL batch fills a temp
 * table from three queries of up to 20 rows each: new stock lines, changed quantities, and
 * recorded warehouses whose stock record is gone. The batch then reads the table back and drops
 * it. The C# side builds the product number and drops repeated product and warehouse pairs.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;
namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_45
{
   public class Product : Software.FZ.Base.BaseProduct
    {

        /// <summary>
        /// 同步库存数量
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A null db falls back to DatabaseContext.GetSoftDB(). si is dereferenced below, so it
            // must not be null.
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            db.PageSize = 100;
            string filter = string.Empty;

            // When the shop has product class ids, the first and second query parts are limited to
            // products whose parid is listed in EcShopProductClass. The ids themselves are not put
            // into the SQL; only their presence is tested.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                filter = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // Part one takes up to 20 stock lines with positive qty. They must be for products in
            // EcShopSyncUpLoadProducts that have Stop=0, deleted=0 and soncount 0, in warehouses
            // with soncount 0, with a color and a size. They must also have no
            // EcShopSyncProductStockCounts row for that warehouse and product number. The product
            // number is usercode~color~size with CHAR(127), line feed and carriage return
            // stripped; for example 'A01', 'Red' and 'M' give 'A01~Red~M'.
            string sql = @"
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
	            " + filter +
                    @" and 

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
                where a.Stop=0 and a.deleted=0 and a.soncount=0 " + filter +
                    @" and  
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
            // Part two adds up to 20 lines whose recorded qty differs from the current
            // Goodsstockdetail sum for the same color and size in one goodsstocks order (TOP 1, no
            // ORDER BY) of that product and warehouse, with NULL counting as 0. Part three adds up
            // to 20 recorded rows with non-zero qty whose warehouse no longer has a goodsstocks
            // row for the product, reported with Qty 0 and empty color and size. At most 60 rows
            // come back.
            DataTable dt = db.GetDataTable(sql);

            var counts = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var pi = new GoodsInfo
                {
                    ProductID = dt.Rows[i]["typeid"].ToString()
                };
                // Rows from part three have empty color and size, so their ProductNo is the
                // recorded ProductNo alone, selected as usercode. Other rows rebuild
                // usercode~color~size, such as 'A01~Red~M'.
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                }
                // ConvertHelper turns the text quantity into a decimal; rows from part three
                // always carry 0.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Rows are keyed on ProductNo plus KTypeID. The first row for a pair is kept, and
                // later rows with the same pair, for example the same color and size coming from
                // another query part, are dropped.
                if (!counts.Exists(x => x.ProductNo == pi.ProductNo && x.KTypeID == pi.KTypeID))
                {
                    counts.Add(pi);
                }
            }
            return counts;
        }





    }
}
