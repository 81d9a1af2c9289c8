/*
 * Lists wholesale price-tracking rows from the accounting tables as PriceTrack objects, one page
 * of twenty at a time. The two public overrides differ only in a filter on whether
 * EcShopPriceTrack already holds the same btypeid and ptypeid pair. Each passes that filter to the
 * private builder, which sets page size, join filters, selection, columns and the product-code
 * condition on the shared db object, fetches one page and maps each row.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;


namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2j1001
{
    public class Product : Base.BaseProduct
    {
        #region 已同步的会员价格表  根据批发
        /// <summary>
        /// 已同步的会员价格表
        /// </summary>
        public override List<PriceTrack> GetSoftSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount, out int pageCount)
        {
            // The correlated subquery matches both btypeid and ptypeid, so a row counts as
            // synchronized only when that exact customer-product pair is in EcShopPriceTrack.
            const string filterSQL = "pp.btypeid in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        #endregion

        #region 未同步的会员价格表 根据批发
        /// <summary>
        /// 未同步的会员价格表
        /// </summary>
        public override List<PriceTrack> GetSoftUnSynchronizedPriceTrack(IDataBase db, string no, string name, int current_page, out int rowCount,out int pageCount)
        {
            // The same pair test negated, so a pair is listed here until a matching
            // EcShopPriceTrack row exists.
            const string filterSQL = "pp.btypeid not in (select btypeid from EcShopPriceTrack ept where ept.btypeid=pp.btypeid and ept.ptypeid=pp.ptypeid)";
            return GetSoftSynchronizPriceTrack(db, no, name, filterSQL, current_page, out rowCount, out pageCount);
        }
        #endregion

        #region 价格跟踪表 根据ptypeid为范围,分页,只统计基本价
        /// <summary>
        /// 价格跟踪表 根据ptypeid为范围,分页,只统计基本价
        /// </summary>
        private List<PriceTrack> GetSoftSynchronizPriceTrack(IDataBase db, string no, string name, string filterSQL, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;

            StringHelper sb = new StringHelper();
            sb.Append("xw_P_PriceFollow pp ,ptype p,btype b");

            StringHelper sb1 = new StringHelper();
            sb1.Append("'' as stypeid,pp.ptypeid,p.pusercode,pp.btypeid,0 as costprice,isnull(pp.price,0) as SalePrice,b.busercode");

            // The three tables are joined through filters rather than JOIN syntax; these two tie
            // each price row to its product and its customer.
            db.AddFilter("pp.ptypeid=p.ptypeid");
            db.AddFilter("pp.btypeid=b.btypeid");
            // Only unit '0' and price type '0007' are read, which is why the unit fields below are
            // set to fixed values.
            db.AddFilter("pp.UnitID='0'");
            db.AddFilter("pp.PRTypeId='0007'");
            db.AddSelect(sb.ToString(), "pp.ptypeid");
            db.ColumnNames = sb1.ToString();
            // Product numbers passed in no narrow the result by p.pusercode using the In operator.
            db.AddWhereByTextBox("p.pusercode", no, QueryOperator.In);
            // The caller's synchronized or unsynchronized condition is added last, after the
            // shared filters.
            db.AddFilter(filterSQL);
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);

            List<PriceTrack> lt = new List<PriceTrack>();
            // A null or empty table yields an empty list, never null.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int j = 0; j < dt.Rows.Count; j++)
                {
                    PriceTrack pt = new PriceTrack();
                    pt.PtypeID = dt.Rows[j]["ptypeid"].ToString();
                    pt.BUserCode = dt.Rows[j]["busercode"].ToString();
                    pt.BtypeID = dt.Rows[j]["btypeid"].ToString();
                    pt.Stypeid = dt.Rows[j]["stypeid"].ToString();
                    pt.ProductNo = dt.Rows[j]["pusercode"].ToString();
                    pt.SalePrice = dt.Rows[j]["SalePrice"].ToString();
                    pt.UnitID = "0";
                    pt.UnitRate = "1";
                    pt.UnitName = "个";

                    // Duplicates are skipped only as far as PriceTrack's own equality defines
                    // them.
                    if (!lt.Contains(pt))
                    {
                        lt.Add(pt);
                    }
                }

            }

            return lt;
        }
        #endregion

        public Product()
        {
        }
    }
}
