/*
 * Selects per-STypeID product prices that need syncing, overriding the ERP_A8_V98 price-list
 * lookup. The type argument picks one of three queries: ERP prices not yet recorded in
 * ecshopstypeproductprice, recorded prices that now differ from the ERP, or recorded prices whose
 * ERP row is gone. Each query returns at most 20 rows tagged with a STATUS value, and the
 * inherited ConvertSTypePriceDataTableToList turns them into StypePrice objects.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.SyncDo.Version.ERP.ERP_V3_II_V98
{
    public class Config : Version.ERP.ERP_A8_V98.Config
    {
        /// <summary>
        /// 根据STypeID获取该经销商的价格体系
        /// </summary>
        /// <param name="db"></param>
        /// <param name="type">1为插入，2为更新</param>
        /// <returns></returns>
        public override List<StypePrice> GetStypePriceListByTypeID(IDataBase db, int type)
        {
            List<StypePrice> items = new List<StypePrice>();
            // Any type other than 1, 2 or 3 leaves sql empty.
            string sql = "";
            //插入
            if (type == 1)
            {
                // Insert set: ERP default-unit price rows with no matching ecshopstypeproductprice
                // record, limited to STypeIDs present in EcShopStype and to products already in
                // EcShopSyncUpLoadProducts.
                sql = @"SELECT top 20
	ISNULL(psp.PreSalePrice1, 0) AS price1,
	ISNULL(psp.PreSalePrice2, 0) AS price2,
	ISNULL(psp.PreSalePrice3, 0) AS price3,
	ISNULL(psp.PreSalePrice4, 0) AS price4,
	ISNULL(psp.PreSalePrice5, 0) AS price5,
	ISNULL(psp.PreSalePrice6, 0) AS price6,
	ISNULL(psp.PreSalePrice7, 0) AS price7,
	ISNULL(psp.PreSalePrice8, 0) AS price8,
	ISNULL(psp.PreSalePrice9, 0) AS price9,
	ISNULL(psp.PreSalePrice10, 0) AS price10,
	ISNULL(psp.RetailPrice, 0) AS price,
	1 AS STATUS,
	psp.STypeID,
	psp.PTypeID
FROM PType_STypePrice psp
LEFT JOIN ecshopstypeproductprice espp on espp.ptypeid=psp.PTypeID and espp.stypeid=psp.STypeID 
LEFT JOIN EcShopStype ess on psp.STypeID=ess.typeId
LEFT JOIN EcShopSyncUpLoadProducts esp on esp.PtypeID=psp.PTypeID
where espp.ptypeid is NULL
and  ess.typeId is NOT NULL
and esp.PtypeID is NOT NULL
and psp.IsDefaultUnit=1";

            }
            //更新
            if (type == 2)
            {
                // Update set: recorded prices where any of the 11 price columns differs and issync
                // is not 2. Because <> against NULL is not true, a NULL on either side does not by
                // itself count as a change.
                sql = @"
                SELECT
	TOP 20 ISNULL(psp.PreSalePrice1, 0) AS price1,
	ISNULL(psp.PreSalePrice2, 0) AS price2,
	ISNULL(psp.PreSalePrice3, 0) AS price3,
	ISNULL(psp.PreSalePrice4, 0) AS price4,
	ISNULL(psp.PreSalePrice5, 0) AS price5,
	ISNULL(psp.PreSalePrice6, 0) AS price6,
	ISNULL(psp.PreSalePrice7, 0) AS price7,
	ISNULL(psp.PreSalePrice8, 0) AS price8,
	ISNULL(psp.PreSalePrice9, 0) AS price9,
	ISNULL(psp.PreSalePrice10, 0) AS price10,
	ISNULL(psp.RetailPrice, 0) AS price,
	2 AS STATUS,
	psp.STypeID,
	psp.PTypeID
FROM
	PType_STypePrice psp
LEFT JOIN ecshopstypeproductprice espp ON espp.ptypeid = psp.PTypeID AND espp.stypeid = psp.STypeID
WHERE
	espp.ptypeid IS NOT NULL
AND (psp.PreSalePrice1 <> espp.price1
OR psp.PreSalePrice2 <> espp.price2
OR psp.PreSalePrice3 <> espp.price3
OR psp.PreSalePrice4 <> espp.price4
OR psp.PreSalePrice5 <> espp.price5
OR psp.PreSalePrice6 <> espp.price6
OR psp.PreSalePrice7 <> espp.price7
OR psp.PreSalePrice8 <> espp.price8
OR psp.PreSalePrice9 <> espp.price9
OR psp.PreSalePrice10 <> espp.price10
OR psp.RetailPrice <> espp.price)
and espp.issync!=2
and psp.IsDefaultUnit=1";



            }

            // Type 3 returns recorded prices whose default-unit ERP price row no longer exists,
            // tagged STATUS 5. The IsDefaultUnit test sits in the join, so a pair that has only
            // non-default rows also counts as missing.
            if (type == 3)
            {
                sql = @"
                SELECT
	TOP 20 espp.price1,
	espp.price2,
	espp.price3,
	espp.price4,
	espp.price5,
	espp.price6,
	espp.price7,
	espp.price8,
	espp.price9,
	espp.price10,
	espp.price,
	5 AS STATUS,
	espp.STypeID,
	espp.PTypeID
FROM
	ecshopstypeproductprice espp
LEFT JOIN PType_STypePrice psp ON espp.ptypeid = psp.PTypeID AND espp.stypeid = psp.STypeID
and psp.IsDefaultUnit=1
WHERE
	psp.ptypeid IS NULL";



            }

            // Only the first result set is read, and all three queries return one.
            DataSet ds = db.GetDataSet(sql);
            items.AddRange(ConvertSTypePriceDataTableToList(ds.Tables[0]));
            return items;
        }
    }
}
