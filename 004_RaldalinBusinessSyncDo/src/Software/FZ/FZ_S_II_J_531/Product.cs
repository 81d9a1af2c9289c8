/*
 * Gathers stock quantities that need pushing to the shop and returns them as a list of GoodsInfo
 * entries. One SQL batch fills a temp table with three groups of at most 20 rows each: new
 * product/colour/size/warehouse combinations, combinations whose recorded quantity has changed,
 * and recorded warehouses that no longer hold the product. The rows are then turned into GoodsInfo
 * entries, with duplicates removed. EcShopSyncProductStockCounts serves as the record of what was
 * last synced and is only read here.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_S_II_J_531
{
    public class Product : Base.BaseProduct
    {
         

        /// <summary>
        /// Returns at most 60 rows per call (three TOP 20 groups), so callers get partial batches
        /// until nothing differs from the recorded counts.
        /// </summary>
        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            #region 得到商品库存

            // A null db falls back to the shared software database.
            if (db == null) db = DatabaseContext.GetSoftDB();
            db.PageSize = 100;



            string strWhere = string.Empty;
            // When the shop has any product class ids, the first two groups are limited to
            // products whose parent class appears in EcShopProductClass; the third group is never
            // filtered this way.
            if (!(ValidationHelper.IsNullOrEmpty(si.productclassids)))
            {
                strWhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }


            // Products are matched to records by usercode~colour~size with char(127), line feed
            // and carriage return stripped. The second group compares the recorded qty with the
            // colour/size sum in the first goodsstocks order for that product and warehouse. The
            // third group reports qty 0 with empty colour and size. Inserting into the temp table
            // is positional, so the column order must stay the same across all three selects.
            string strSql = @"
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
	            " + strWhere + @" and 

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
                where a.Stop=0 and a.deleted=0 and a.soncount=0 " + strWhere + @" and  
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
            DataTable dt = db.GetDataTable(strSql);
            List<GoodsInfo> list = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo pi = new GoodsInfo { ProductID = dt.Rows[i]["typeid"].ToString(), };
                // Builds the composite code only when both colour and size are present. For
                // example, usercode A1, colour Red and size L give A1~Red~L. Rows from the third
                // group fall through to the bare usercode.
                if (!(ValidationHelper.IsNullOrEmpty(dt.Rows[i]["ColorText"].ToString())) && !(ValidationHelper.IsNullOrEmpty(dt.Rows[i]["SizeText"].ToString())))
                {
                    //编码不包含颜色 颜色规格都有
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString() + "~" + dt.Rows[i]["ColorText"].ToString() + "~" + dt.Rows[i]["SizeText"].ToString();
                }
                else
                {
                    pi.ProductNo = dt.Rows[i]["usercode"].ToString();
                }
                // The value passes through ToString before conversion, so a database null becomes
                // an empty string before ConvertHelper sees it.
                pi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                pi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                pi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                pi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Keeps only the first row for each ProductNo and warehouse pair. Earlier groups
                // win over later ones, and in the second group several detail rows can share one
                // key.
                if (!list.Exists(x => 
                    x.ProductNo==pi.ProductNo&& 
                    x.KTypeID==pi.KTypeID))
                {
                    list.Add(pi);
                }
            }
            return list;
            #endregion
        }
    }
}
