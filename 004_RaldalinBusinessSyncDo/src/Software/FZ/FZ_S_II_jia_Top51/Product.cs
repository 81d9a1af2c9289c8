/*
 * Collects the per-warehouse stock quantities that still need uploading and returns them as
 * GoodsInfo items. A single SQL batch fills a temporary table in three steps of at most 20 rows
 * each. The first step takes colour/size stock not yet recorded in EcShopSyncProductStockCounts.
 * The second takes recorded entries whose quantity differs from current stock. The third takes
 * recorded nonzero entries whose warehouse no longer has a GoodsStocks row for the product,
 * reported as zero. The rows are then mapped to GoodsInfo and deduplicated by product code and
 * warehouse.
 */
using System.Collections.Generic;
using Raldalin.Models.Model;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Infrastructure.Utilities;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_jia_Top51
{
    /// <summary>
    /// 商品相关类
    /// </summary>
    public class Product : Base.BaseProduct
    {
        /// <summary>
        /// 查询需上传的库存，每类最多加载20条
        /// </summary>
        /// <param name="db"></param>
        /// <param name="si"></param>
        /// <returns></returns>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            // A caller may pass null to have the method open the software database itself.
            if (db == null) db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;
            string by = string.Empty;
            // When the shop has product class ids set, every step except the third is limited to
            // products whose parent class is listed in EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                by = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // The product code matched against EcShopSyncProductStockCounts is
            // usercode~colour~size with char(127), line feeds and carriage returns removed, so
            // "A01", "Red", "M" gives "A01~Red~M". The second step compares the stored qty with
            // the summed detail qty of the first GoodsStocks order for that product and warehouse;
            // null on either side counts as 0. The third step's rows carry empty colour and size
            // texts. The insert fills the temp table by position, so its column aliases do not
            // affect the result.
            string sql = @" select top 20  a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,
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
	            " + by + " and " +
                @"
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
                where a.Stop=0 and a.deleted=0 and a.soncount=0 " + by + " and  " +
                @"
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
            // The batch returns only the final select of the temporary table, so the DataTable
            // holds up to 60 rows from the three steps in order.
            DataTable dt = db.GetDataTable(sql);
            List<GoodsInfo> proStocks = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo proStock = new GoodsInfo();
                proStock.ProductID = dt.Rows[i]["typeid"].ToString();
                // Only rows with both colour and size get the composite code. Third-step rows keep
                // the stored ProductNo as their code. This C# code does not strip the control
                // characters that the SQL removes.
                if (!ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString()) && !ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString()))
                    proStock.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                else
                    proStock.ProductNo = dt.Rows[i]["usercode"].ToString();
                // Stock removed from a warehouse arrives here as 0, which tells the shop to clear
                // that quantity.
                proStock.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                proStock.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                proStock.KUserCode = dt.Rows[i]["kusercode"].ToString();
                proStock.KFullName = dt.Rows[i]["kfullname"].ToString();
                // The first row for a product code and warehouse wins. A new-stock row from the
                // first step therefore takes precedence over a later changed or removed row for
                // the same pair.
                if (!proStocks.Exists(x => x.ProductNo == proStock.ProductNo && x.KTypeID == proStock.KTypeID))
                {
                    proStocks.Add(proStock);
                }
            }
            // An empty list means nothing in the loaded steps needs uploading.
            return proStocks;
        }
    }
}
