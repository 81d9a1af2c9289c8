/*
 * Reads price-trace rows that still need syncing from the software database and turns each into
 * one PriceTrack per colour and size of its product. A null database argument falls back to the
 * context's software database. One query supplies the rows, and then each row's product colours
 * and sizes are looked up separately.
 */
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Business.SyncDo.BsCode;

namespace Raldalin.Business.SyncDo.Software.FZ.FZ_NET_II_61 {
    public class Product : BaseProduct {
        public  override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si) {
            if (db == null) {
                db = DatabaseContext.GetSoftDB();
            }
            var lb_pt = new List<PriceTrack>();
            #region 1:商品-客户 进行匹配
            // The first branch picks up to 10 trace rows whose customer type ID starts with 00002,
            // is not deleted, has soncount 0 and has no EcShopPriceTrack entry yet. The second
            // branch picks up to 10 already-tracked pairs whose stored sale price differs from the
            // current one.
            var sql_pricetrack = @"
                SELECT DISTINCT
	TOP 10 pp.ptypeid,
	p.usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	b.usercode AS busercode
FROM
	PriceTrace pp
 	join ptype p on pp.ptypeid = p.typeid
	join btype b on pp.btypeid = b.typeid
  join EcShopCustomer ec on ec.CardID=pp.btypeid
  join EcShopSyncUpLoadProducts esup on esup.PtypeID=pp.ptypeid
  LEFT JOIN EcShopPriceTrack ept on ept.btypeid = b.typeid	AND ept.ptypeid = p.typeid
WHERE
b.typeid LIKE '00002%'
AND b.deleted = 0
AND b.soncount = 0
AND ept.btypeid is NULL
union all
SELECT DISTINCT
	TOP 10 pp.ptypeid,
	c.PUserCode as usercode,
	pp.btypeid,
	pp.costprice,
	isnull(pp.SalePrice, 0) AS SalePrice,
	c.busercode
FROM
	PriceTrace pp
  join EcShopPriceTrack c on c.SalePrice != pp.saleprice	AND c.btypeid = pp.btypeid	AND c.ptypeid = pp.ptypeid
                ";
            var ds_pricetrack = db.GetDataSet(sql_pricetrack);
            var dt_pricetrack = ds_pricetrack.Tables[0];
            if (dt_pricetrack != null && dt_pricetrack.Rows.Count > 0) {
                for (var i = 0; i < dt_pricetrack.Rows.Count; i++) {
                    var cs = Common.GetColorSizeByPId(db, dt_pricetrack.Rows[i]["ptypeid"].ToString());
                    // Each row multiplies into colours × sizes, so 2 colours and 3 sizes give 6
                    // entries. If either list is empty, the row yields nothing.
                    for (var j = 0; j < cs.Colors.Count; j++) {
                        for (var k = 0; k < cs.Sizes.Count; k++) {
                            var pt = new PriceTrack();
                            pt.PtypeID = dt_pricetrack.Rows[i]["ptypeid"].ToString();
                            // For example, code A1 with colour Red and size M gives ProductNo
                            // A1~Red~M.
                            pt.ProductNo = dt_pricetrack.Rows[i]["usercode"].ToString() + "~" + cs.Colors[j].Name + "~" + cs.Sizes[k].Name;
                            pt.BUserCode = dt_pricetrack.Rows[i]["busercode"].ToString();
                            pt.BtypeID = dt_pricetrack.Rows[i]["btypeid"].ToString();
                            // A null sale price arrives here as 0 because of the query's isnull.
                            pt.SalePrice = dt_pricetrack.Rows[i]["SalePrice"].ToString();
                            //单位
                            pt.UnitID = "0";//初期都是基本单位
                            pt.UnitRate = "1";//初期都是基本单位
                            pt.UnitName = "个";
                            lb_pt.Add(pt);
                        }
                    }
                }
            }
            #endregion
            return lb_pt;
        }
    }
}
