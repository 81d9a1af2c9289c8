/*
 * Builds lists of customer-specific sale prices (PriceTrack objects) for syncing between the ERP
 * database and the shop, using the EcShopPriceTrack table as the record of what was uploaded.
 * Sync_PriceTrack finds ERP prices that are new or changed against that record, and
 * Sync_DelPriceTrack finds recorded prices that no longer have an ERP sale price. The two public
 * paged listings share one private query builder and differ only in a subquery filter. Every
 * method maps result rows into PriceTrack objects the same way, and only the two sync methods fall
 * back to DatabaseContext.GetSoftDB when db is null.
 */
#region

using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

#endregion

namespace Raldalin.Business.SyncDo.Software.ERP.ERP_A8_V95
{
    /// <summary>
    /// Overrides the V94 price-track queries so that they take sale units and unit rates into
    /// account.
    /// </summary>
    public class Product : ERP_A8_V94.Product
	{
        

        public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            // The first branch returns ERP sale prices for shop customers (EcShopCustomer) and
            // uploaded products (EcShopSyncUpLoadProducts) in their rate-1 unit that have no
            // EcShopPriceTrack row for the same customer, product and stock. The second branch
            // returns tracked rows for the same unit, customer, product and stock whose stored
            // SalePrice differs from the current ERP price. It reads its codes from the tracked
            // row. Each branch has its own TOP 50, so one call returns at most 100 rows.
            string sql = @"
                SELECT TOP 50
                        pp.stypeid, pp.ptypeid, p.usercode as pusercode, pp.btypeid, b.usercode AS busercode,
                        ISNULL(pp.Price, 0) AS SalePrice,  pp.uid
                FROM    PriceTrack_Sale pp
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
                        ISNULL(pp.Price, 0) AS SalePrice, pp.uid
                FROM    PriceTrack_Sale pp
                        JOIN EcShopPriceTrack c ON c.UnitID = pp.uid AND c.btypeid = pp.btypeid AND c.PtypeID = pp.ptypeId AND c.Stypeid = pp.Stypeid AND c.SalePrice != pp.price;";
            List<PriceTrack> list = new List<PriceTrack>();
            // An empty or null table leaves the list empty, and the caller gets an empty list
            // instead of null.
            DataTable dt = db.GetDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = dt.Rows[i]["busercode"].ToString();
                    p.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    p.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    p.ProductNo = dt.Rows[i]["pusercode"].ToString();
                    p.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    p.UnitID = dt.Rows[i]["uid"].ToString();
                    // The first branch only joins units whose rate is 1, so the rate is fixed at
                    // "1" here and the unit name is left blank.
                    p.UnitRate ="1";
                    p.UnitName = "";
                    // A row is skipped when the list already holds a PriceTrack that counts as
                    // equal by PriceTrack's own equality.
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }

                }
            }
            return list;
        }

        /// <summary>
        /// Lists, 20 to a page, the ERP sale prices whose customer already has a tracked row for
        /// the same product.
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount,
            out int pageCount)
        {
            // The subquery matches on customer and product only, so a price counts as synchronized
            // whatever its stock.
            string subFilterSql = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, subFilterSql, current_page, out rowCount, out pageCount);
        }

        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount,
            out int pageCount)
        {
            // This is the same correlated subquery negated, so it lists the prices with no tracked
            // row for that customer and product.
            string subFilterSql = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, subFilterSql, current_page, out rowCount, out pageCount);
        }
        /// <summary>
        /// Builds the paged query step by step on the shared IDataBase: a comma-separated table
        /// list, join filters, customer restrictions, an optional product code match and the
        /// caller's filter. GetResultToTable then runs it for current_page and reports the total
        /// rows and pages through the out parameters.
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            // The page size is set on the db object, so it also applies to any later paged query
            // run on this instance.
            db.PageSize = 20;
            StringHelper sh = new StringHelper();
            // The three tables are cross-listed here and turned into inner joins by the two
            // AddFilter calls that follow.
            sh.Append(@"PriceTrack_Sale pp ,ptype p,btype b");
            StringHelper cols = new StringHelper();
            cols.Append(@"pp.stypeid, pp.ptypeid, p.usercode, pp.btypeid, ISNULL(pp.DiscountPrice, 0) AS costprice,ISNULL(pp.Price, 0) AS SalePrice, b.usercode AS busercode");
            db.AddFilter(@"pp.ptypeid=p.typeid");
            db.AddFilter(@"pp.btypeid=b.typeid");
            // This keeps only customers whose type id starts with this prefix.
            db.AddFilter(@"pp.btypeid like '00001%'");
            // This keeps only customers that are not deleted and have no children (soncount 0).
            db.AddWhere("b.deleted", "0");
            db.AddWhere("b.soncount", "0");
            db.AddSelect(sh.ToString(), "pp.stypeid");
            db.ColumnNames = cols.ToString();
            // This compares the product user code for equality with the text passed as no.
            db.AddWhereByTextBox("p.usercode", no, QueryOperator.Equal);
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<PriceTrack> list = new List<PriceTrack>();
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = dt.Rows[i]["busercode"].ToString();
                    p.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    p.Stypeid = dt.Rows[i]["stypeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                    // Paged rows carry no unit columns, so every item gets unit id "0", rate 1 and
                    // this fixed unit name.
                    p.UnitID = "0";
                   p.UnitRate ="1";
                    p.UnitName = "个";
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }
            }
            return list;
        }

        #region IDataProcess 成员
        /// <summary>
        /// Lists up to 20 uploaded prices with no ERP sale price left for the same customer,
        /// product, stock and unit rate, so the shop can remove them. A null db falls back
        /// to the default ERP database.
        /// </summary>
        public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
        {
            if (db == null) db = DatabaseContext.GetSoftDB();
            List<PriceTrack> list = new List<PriceTrack>();
            // This selects tracked rows for which no ERP sale price exists with the same customer,
            // product and stock and a unit whose rate equals the tracked UnitRate. A tracked price
            // therefore becomes deletable when the ERP price is removed or its unit rate changes.
            // The left joins keep tracked rows even when the product or customer record is gone,
            // and their codes then come back as empty strings.
            string sqlstr = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                ,pp.unitid AS uid,pp.UnitRate AS rate,pp.UnitName AS fullname
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 
                    FROM PriceTrack_Sale a  
					left join PType_Units_Ext pu ON a.ptypeid=pu.ptypeid AND a.UID=pu.UnitsId
                    WHERE a.btypeid = pp.BtypeID 
                    AND a.ptypeid = pp.PtypeID
					AND a.Stypeid = pp.Stypeid
					AND pu.Rate=pp.UnitRate)
                ";
            DataTable dt = db.GetDataTable(sqlstr);

            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PriceTrack p = new PriceTrack();
                    p.PtypeID = dt.Rows[i]["ptypeid"].ToString();
                    p.BUserCode = dt.Rows[i]["busercode"].ToString();
                    p.BtypeID = dt.Rows[i]["btypeid"].ToString();
                    p.ProductNo = dt.Rows[i]["usercode"].ToString();
                    p.SalePrice = dt.Rows[i]["saleprice"].ToString();
                        p.Stypeid = dt.Rows[i]["Stypeid"].ToString();
                        p.SalePrice = dt.Rows[i]["SalePrice"].ToString();
                        // The unit id, rate and name come from the tracked row, so the removal
                        // targets exactly the unit that was uploaded.
                        p.UnitID = dt.Rows[i]["uid"].ToString();
                        p.UnitRate = dt.Rows[i]["rate"].ToString();
                        p.UnitName = dt.Rows[i]["FullName"].ToString();
                    if (!list.Contains(p))
                    {
                        list.Add(p);
                    }
                }
            }
            return list;
        }
        #endregion



    }
}
