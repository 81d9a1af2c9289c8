/*
 * Overrides both price queries of the inherited product sync so that they read customer prices
 * from PriceTrack_SaleOrder, falling back to DatabaseContext.GetSoftDB when no database is given.
 * Sync_PriceTrack returns prices not yet stored in EcShopPriceTrack plus PriceTrack prices that
 * differ from the stored ones. Sync_DelPriceTrack returns stored rows that no longer match any
 * PriceTrack_SaleOrder entry. Each call maps rows to PriceTrack objects in a new list, with no
 * shared state.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_V3_II_V94
{

    /// <summary>
    /// ERPA8商品,继承了ERP-A8商品同步
    /// ERP-A8商品库同步方法最好都写到这里
    /// ERP-A8使用视图商品定价
    /// </summary>
    public class Product : ERP_A8_V94.Product
    {
        #region 商品定价
        /// <summary>
        /// A8商品专销价格
        /// ERP-A8使用视图商品定价，需要把视图引入这边
        /// UID单位信息提取来自PriceTrack_SaleOrder
        /// </summary>
        /// <param name="si"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            //默认使用A8数据提取
            db = db ?? DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // The first branch takes up to 50 PriceTrack_SaleOrder rows, exposing Price as
            // SalePrice, for listed customers and products with a Rate 1 unit. It keeps only rows
            // with no EcShopPriceTrack entry for the same customer, product and stype; the unit is
            // not part of this match. The second branch takes up to 50 PriceTrack rows whose
            // SalePrice differs from a stored entry with the same unit, customer, product and
            // stype. Both branches name the product code pusercode.
            string sql = @"
SELECT TOP 50
        pp.stypeid, pp.ptypeid, p.usercode as pusercode, pp.btypeid, b.usercode AS busercode,
        ISNULL(pp.Price, 0) AS SalePrice,  pp.uid
FROM    PriceTrack_SaleOrder pp
        JOIN ptype p ON pp.PtypeID = p.typeId
        JOIN btype b ON pp.BtypeID = b.typeId
        JOIN EcShopCustomer ecc ON pp.BtypeID = ecc.CardID
        JOIN EcShopSyncUpLoadProducts ecp ON pp.PtypeID = ecp.PtypeID
        JOIN PType_Units_Ext pu ON pp.ptypeid = pu.ptypeid AND pp.UID = pu.UnitsId AND pu.Rate = 1
        LEFT JOIN EcShopPriceTrack ept ON ept.btypeid = pp.BtypeID AND ept.ptypeid = pp.PtypeID AND ept.stypeid = pp.stypeid
WHERE   ept.btypeid IS NULL
UNION ALL
SELECT TOP 50
        pp.stypeid, pp.ptypeid, c.pusercode, pp.btypeid, c.busercode,
        ISNULL(pp.SalePrice, 0) AS SalePrice, pp.uid
FROM    PriceTrack pp
        JOIN EcShopPriceTrack c ON c.UnitID = pp.uid AND c.btypeid = pp.btypeid AND c.PtypeID = pp.ptypeId AND c.Stypeid = pp.Stypeid AND c.SalePrice != pp.saleprice";
            // No try/catch here: query errors reach the caller, while a null or empty table yields
            // an empty list.
            var dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString(); //商品内码
                    m.ProductNo = dt.Rows[i]["pusercode"].ToString(); //商品编号
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString(); //客户内码
                    m.BUserCode = dt.Rows[i]["busercode"].ToString(); //客户编号
                    m.Stypeid = dt.Rows[i]["stypeid"].ToString();//软件客户群内码
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString(); //专销价格
                    m.UnitID = dt.Rows[i]["uid"].ToString();
                    // Only units with Rate 1 are joined, so the rate is fixed to "1" and the name
                    // is left empty.
                    m.UnitRate = "1";
                    m.UnitName = "";
                    // Whether repeated rows are skipped depends on PriceTrack's Equals, which
                    // List.Contains uses.
                    if (!list.Contains(m))
                    {
                        list.Add(m);
                    }
                }
            }
            return list;
        }



        /// <summary>
        /// 商品专销价格失效处理，比如之前有价格，现在没有了
        /// 商品资料补充了单位
        /// 要提取EC库的售价
        /// </summary>
        /// <param name="si"></param>
        /// <param name="db"></param>
        /// <returns></returns>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            //默认使用A8数据提取
            db = db ?? DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();

            // Takes up to 20 EcShopPriceTrack rows that have no PriceTrack_SaleOrder row for the
            // same customer, product and stype where the product's default unit, joined on the
            // outer row's product, has the stored UnitRate. For example, a stored rate of 1 is
            // returned once the default unit's rate becomes 6. The comparison against pu.Rate in
            // WHERE drops rows where no default unit is found.
            string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                ,pp.unitid AS uid,pp.UnitRate AS rate,pp.UnitName AS fullname
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 
                    FROM PriceTrack_SaleOrder a  
					left join PType_Units_Ext pu ON pp.ptypeid=pu.ptypeid AND pu.IsDefaultUnit=1
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pu.Rate=pp.UnitRate)
                ";

            // Query errors are not caught and propagate to the caller.
            var dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack m = new PriceTrack();
                    m.PtypeID = dt.Rows[i]["ptypeid"].ToString(); //商品内码
                    m.BUserCode = dt.Rows[i]["busercode"].ToString(); //客户编号
                    m.BtypeID = dt.Rows[i]["btypeid"].ToString(); //客户内码
                    m.ProductNo = dt.Rows[i]["usercode"].ToString(); //商品编号
                    m.SalePrice = dt.Rows[i]["saleprice"].ToString(); //专销价格
                    m.Stypeid = dt.Rows[i]["Stypeid"].ToString(); //软件客户群内码
                    m.SalePrice = dt.Rows[i]["SalePrice"].ToString(); //专销价格
                    m.UnitID = dt.Rows[i]["uid"].ToString();
                    // The unit id, rate and name are copied from the stored EcShopPriceTrack row.
                    m.UnitRate = dt.Rows[i]["rate"].ToString();
                    m.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!list.Contains(m))
                    {
                        list.Add(m);
                    }
                }
            }
            return list;
        }
        #endregion
    }
}
