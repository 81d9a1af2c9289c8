/*
 * Collects up to 40 HuiHuang products to upload to the shop. One batch holds leaf products never
 * uploaded and never recorded as deleted. The other holds uploaded products whose code or any of
 * four prices has changed. Both selects go out as one SQL batch, producing a DataSet with two
 * tables that are read in order and merged, and the first product seen with a given ProductNo
 * wins. Each product row costs one extra UnitPrice query to fill its larger units.
 */
#region

using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

#endregion

namespace Raldalin.Business.SyncDo.Software.HuiHuang.HH2jj1001
{
    public class Product : Raldalin.Business.SyncDo.Software.HuiHuang.Base.BaseProduct
    {
        /// <summary>
        /// 获取管家婆软件的商品信息
        /// </summary>
        /// <returns></returns>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
        {
            // A null db falls back to the software database.
            if (db == null) db = DatabaseContext.GetSoftDB();


            string productClass = "";

            // Only the presence of product class ids matters here. When any are set, products are
            // limited to parent classes listed in EcShopProductClass, and the id values themselves
            // are not read. si must not be null.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                productClass = " and a.parid in(select ProductClassid from EcShopProductClass)";

            }
            //[EcShopSyncUpLoadProducts]本地平台保存下载的商品信息记录的表；商品编码/商品名/库存数量/或者价格【不同或者未存在】
            var condition1 = " (a.ptypeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.ptypeid not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete))";//新增的商品/功删除的商品
            // A product counts as changed when its stored code, Price (preprice4) or PrePrice1 to
            // PrePrice3 differs from ptype.
            var condition2 = " a.ptypeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.pusercode or  c.Price!=a.preprice4 or c.PrePrice1!=a.preprice1 or c.PrePrice2!=a.preprice2 or c.PrePrice3!=a.preprice3) and c.ptypeid=a.ptypeid)";//商品信息
            // In this template, {0} takes a change condition and {1} the optional class filter.
            // Each copy returns at most 20 active, undeleted leaf products ordered by code, with
            // null prices turned into 0.
            var mySql =
@"select top 20 a.ptypeid,a.pusercode,a.pfullname,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,isnull(a.preprice4,0) as preprice4,isnull(a.preprice1,0) as preprice1,
isnull(a.preprice2,0) as preprice2,isnull(a.preprice3,0) as preprice3,a.Standard,a.type,a.Area,a.BarCode,a.pnamepy,a.pname,a.pcomment 
from ptype a 
where a.isstop=0 and a.deleted=0 and a.soncount=0 and a.ptypeid!='00000' and {0} {1} order by a.pusercode ";

            List<ProductInfo> lst = new List<ProductInfo>();

            // The two formatted copies are concatenated into one batch, so Tables[0] holds new
            // products and Tables[1] changed ones.
            DataSet ds = db.GetDataSet(string.Format(mySql, condition1,productClass)
                + string.Format(mySql, condition2,productClass));
            DataTable dt = ds.Tables[0];
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt.Rows[i]["pusercode"].ToString();
                pi.ProductName = dt.Rows[i]["pfullname"].ToString();
                pi.Area = dt.Rows[i]["area"].ToString();
                pi.PComment = dt.Rows[i]["pcomment"].ToString();

                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["preprice3"].ToString());
                // Only three tiered prices are carried over: PrePrice4 to PrePrice10 are zeroed,
                // and ptype's preprice4 becomes Price.
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["preprice4"].ToString());
                pi.Standard = dt.Rows[i]["Standard"].ToString();
                pi.Type = dt.Rows[i]["type"].ToString();
                pi.Unit = dt.Rows[i]["unit1"].ToString();


                // Unit rows are read in Ucode order. The first fills BigUnit and UnitRate, the
                // second BigUnit2 and UnitRate2, and any further rows are ignored. Single quotes
                // in the id are doubled to keep the SQL literal intact.
                DataTable tter = db.GetDataTable("select UName,URate from UnitPrice where ptypeID='" + dt.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' order by Ucode ");
                if (tter != null && tter.Rows.Count > 0)
                {
                    pi.BigUnit = tter.Rows[0]["UName"].ToString();
                    pi.UnitRate = tter.Rows[0]["URate"].ToString();

                    if (tter.Rows.Count > 1)
                    {
                        pi.BigUnit2 = tter.Rows[1]["UName"].ToString();
                        pi.UnitRate2 = tter.Rows[1]["URate"].ToString();
                    }
                }

                pi.BarCode = dt.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt.Rows[i]["pnamepy"].ToString();
                pi.ShortName = dt.Rows[i]["pname"].ToString();
                // A ProductNo already in the list is skipped.
                if (!lst.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lst.Add(pi);
                }
            }


            // Changed products go through the same mapping, except that a code already taken from
            // the new-product table is not added again.
            DataTable dt2 = ds.Tables[1];
            for (int i = 0; i < dt2.Rows.Count; i++)
            {
                ProductInfo pi = new ProductInfo();
                pi.ProductID = dt2.Rows[i]["ptypeid"].ToString();
                pi.ProductNo = dt2.Rows[i]["pusercode"].ToString();
                pi.ProductName = dt2.Rows[i]["pfullname"].ToString();
                pi.Area = dt2.Rows[i]["area"].ToString();
                pi.PComment = dt2.Rows[i]["pcomment"].ToString();

                pi.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice3"].ToString());
                pi.PrePrice4 = 0;
                pi.PrePrice5 = 0;
                pi.PrePrice6 = 0;
                pi.PrePrice7 = 0;
                pi.PrePrice8 = 0;
                pi.PrePrice9 = 0;
                pi.PrePrice10 = 0;
                pi.Price = ConvertHelper.ToDecimal(dt2.Rows[i]["preprice4"].ToString());
                pi.Standard = dt2.Rows[i]["Standard"].ToString();
                pi.Type = dt2.Rows[i]["type"].ToString();
                pi.Unit = dt2.Rows[i]["unit1"].ToString();

                DataTable tter = db.GetDataTable("select UName,URate from UnitPrice where ptypeID='" + dt2.Rows[i]["ptypeid"].ToString().Replace("'", "''") + "' order by Ucode ");
                if (tter != null && tter.Rows.Count > 0)
                {
                    pi.BigUnit = tter.Rows[0]["UName"].ToString();
                    pi.UnitRate = tter.Rows[0]["URate"].ToString();

                    if (tter.Rows.Count > 1)
                    {
                        pi.BigUnit2 = tter.Rows[1]["UName"].ToString();
                        pi.UnitRate2 = tter.Rows[1]["URate"].ToString();
                    }
                }

                pi.BarCode = dt2.Rows[i]["BarCode"].ToString();
                pi.PYCode = dt2.Rows[i]["pnamepy"].ToString();
                pi.ShortName = dt2.Rows[i]["pname"].ToString();
                if (!lst.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    lst.Add(pi);
                }
            }

            return lst;
        }
    }
}
