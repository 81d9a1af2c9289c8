/*
 * Reads products from the software database into ProductInfo lists for sending to the server,
 * overriding two methods inherited through the V741 Product. Sync_Products runs two queries in one
 * batch, both built from a shared template. The first finds up to 40 products never recorded in
 * the upload or delete tracking tables. The second finds up to 40 recorded products whose stored
 * code, prices, pinyin code or batch date no longer match. GetSyncSoftProductsHand reads up to 20
 * products, optionally limited to a comma list of type ids that QuoteIds turns into SQL string
 * literals, and both methods keep only the first row for each product number.
 */
using System.Collections.Generic;
using System.Data;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.SyncDo.Version.QF.QF_II_top_V823
{
    /// <summary>
    /// Overrides two methods of the V741 base; the V825 Product derives from this class without
    /// adding anything.
    /// </summary>
    public class Product : Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V741.Product
    {
        #region 同步上传商品(0) 解决门店数量大时，同步非常慢的问题
        /// <summary>
        /// Returns at most 80 products per call, 40 from each query; a product leaves the first
        /// query once its PtypeID is in EcShopSyncUpLoadProducts or
        /// EcShopSyncUpLoadProducts_SyncDelete, and leaves the second once every compared column
        /// matches its tracking row.
        /// </summary>
        public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si) //软件->服务器
        {
            // A null db means the default software database; si is dereferenced below without a
            // check, so it must not be null.
            if (db == null) db = DatabaseContext.GetSoftDB();
            string where1 = "";
            // A non-empty si.productclassids only switches this filter on; its ids are not used
            // themselves, and the allowed parent classes come from the EcShopProductClass table.
            // where1 starts with " and" because it is appended after the {0} condition.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                where1 = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }

            // New products: type ids absent from both the upload tracking table and the
            // sync-delete table.
            string where2 = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";

            // Changed products: the tracking row for the same type id differs in product number,
            // retail price, any of the ten pre-prices, pinyin code, or the earliest unexpired
            // batch date, using the same subquery as the batchDate column. The d alias is the
            // PtypePrice row joined in the outer query.
            string where3 = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or c.Price!=d.RetailPrice or c.PrePrice1!=d.preprice1 or c.PrePrice2!=d.preprice2 or c.PrePrice3!=d.preprice3 	or c.PrePrice4!=d.preprice4 or c.PrePrice5!=d.preprice5 or c.PrePrice6!=d.preprice6 or c.PrePrice7!=d.preprice7 or c.PrePrice8!=d.preprice8 or c.PrePrice9!=d.preprice9 or c.PrePrice10!=d.preprice10 or a.pyzjm!=c.PyCode or (select top 1 ValidityPeriod from GoodsStocks g where g.prec=a.Rec and g.qty>0 and JobNumber!='' and ValidityPeriod>=(select GETDATE()) order by ValidityPeriod) !=isnull(c.batchDate,'1990-01-01') ) and c.ptypeid=a.typeid)";

            // Shared template: {0} takes where2 or where3 and {1} takes where1. Inner joins mean a
            // product with no cstype row matching its Area, or no PtypePrice row with Unit 1, is
            // never returned. Only rows with soncount 0 that are not stopped or deleted, excluding
            // type id '00000', are read, 40 at a time in usercode order. batchDate is the earliest
            // ValidityPeriod among stock rows with positive quantity, a non-empty JobNumber and a
            // date not before now.
            string sql = @"
                SELECT top 40 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.unit3,isnull(a.unitRate2,0) as UnitRate2,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name ,d.MaxPrice,a.recprice,
                a.Name,a.E_Name,a.ChymistryName,a.UsefulLifeMonth,a.PermitNoPeriod,a.PermitNo,c.Fullname as Manufacturer,a.ProArea,a.UseNum,a.Ingredient,
                (select top 1 ValidityPeriod from GoodsStocks g where g.prec=a.Rec and g.qty>0 and JobNumber!='' and ValidityPeriod>=(select GETDATE()) order by ValidityPeriod) as batchDate
                FROM ptype a
                join cstype c on c.Rec=a.Area
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode ";
           
            DataSet dt = new DataSet();
            DataTable dt1 = new DataTable();
            DataTable dt2 = new DataTable();           
            
            // Both statements run in one round trip, joined by ';', so Tables[0] holds the new
            // products and Tables[1] the changed ones.
            dt = db.GetDataSet(string.Format(sql, where2, where1) + ";" + string.Format(sql, where3, where1));
           
            List<Raldalin.Models.Model.ProductInfo> li = new List<Raldalin.Models.Model.ProductInfo>();
            
            // New products are added first, so when a product number appears in both tables the
            // new-product row is the one kept.
            dt1 = dt.Tables[0];
            if (dt1 != null && dt1.Rows.Count > 0)
            {
                for (int j = 0; j < dt1.Rows.Count; j++)
                {
                    Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                    pi.ProductID = dt1.Rows[j]["typeid"].ToString();
                    pi.ProductNo = dt1.Rows[j]["usercode"].ToString();
                    pi.ProductName = dt1.Rows[j]["fullname"].ToString();
                    pi.PComment = dt1.Rows[j]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(dt1.Rows[j]["PreSalePrice10"].ToString());
                    // "retailprice" finds the RetailPrice alias because DataRow column lookup
                    // ignores case when only one column matches.
                    pi.Price = ConvertHelper.ToDecimal(dt1.Rows[j]["retailprice"].ToString());
                    pi.Standard = dt1.Rows[j]["Standard"].ToString();
                    pi.Type = dt1.Rows[j]["type"].ToString();
                    pi.Unit = dt1.Rows[j]["unit1"].ToString();
                    pi.BigUnit = dt1.Rows[j]["unit2"].ToString();
                    pi.UnitRate = dt1.Rows[j]["UnitRate1"].ToString();
                    pi.BigUnit2 = dt1.Rows[j]["unit3"].ToString();
                    pi.UnitRate2 = dt1.Rows[j]["UnitRate2"].ToString();
                    pi.BarCode = dt1.Rows[j]["EntryCode"].ToString();
                    pi.PYCode = dt1.Rows[j]["PyCode"].ToString();
                    pi.ShortName = dt1.Rows[j]["name"].ToString();
                    pi.CostPrice = ConvertHelper.ToDecimal(dt1.Rows[j]["recprice"].ToString());
                    pi.MktPrice = ConvertHelper.ToDecimal(dt1.Rows[j]["MaxPrice"].ToString());
                    // The SELECT lists both a.name and a.Name, which a DataTable treats as the
                    // same name, so the second copy is read here under Name1; dropping either from
                    // the query breaks this read.
                    pi.Name = dt1.Rows[j]["Name1"].ToString();
                    pi.E_Name = dt1.Rows[j]["E_Name"].ToString();
                    pi.ChymistryName = dt1.Rows[j]["ChymistryName"].ToString();                    
                    pi.UsefulLifeMonth = dt1.Rows[j]["UsefulLifeMonth"].ToString();
                    pi.PermitNoPeriod = dt1.Rows[j]["PermitNoPeriod"].ToString();
                    pi.PermitNo = dt1.Rows[j]["PermitNo"].ToString();
                    pi.UseNum = dt1.Rows[j]["UseNum"].ToString();
                    pi.Ingredient = dt1.Rows[j]["Ingredient"].ToString();
                    pi.Manufacturer = dt1.Rows[j]["Manufacturer"].ToString();
                    pi.Place = dt1.Rows[j]["ProArea"].ToString();
                    // Holds the date as text, or an empty string when no stock row qualifies and
                    // the subquery gives NULL.
                    pi.batchDate = dt1.Rows[j]["batchDate"].ToString();
              
                    // Matching is on ProductNo (usercode), not ProductID: if two type ids share
                    // usercode "A01", only the first one read is kept.
                    if (!li.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        li.Add(pi);
                    }
                }
            }
            // The type ids of changed products are already in EcShopSyncUpLoadProducts, so none of
            // them can also come from Tables[0]; a clash is possible only through a shared product
            // number.
            dt2 = dt.Tables[1];
            if (dt2 != null && dt2.Rows.Count > 0)
            {
                for (int j = 0; j < dt2.Rows.Count; j++)
                {
                    Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();

                    pi.ProductID = dt2.Rows[j]["typeid"].ToString();
                    pi.ProductNo = dt2.Rows[j]["usercode"].ToString();
                    pi.ProductName = dt2.Rows[j]["fullname"].ToString();
                    pi.PComment = dt2.Rows[j]["comment"].ToString();
                    pi.PrePrice1 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice1"].ToString());
                    pi.PrePrice2 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice2"].ToString());
                    pi.PrePrice3 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice3"].ToString());
                    pi.PrePrice4 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice4"].ToString());
                    pi.PrePrice5 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice5"].ToString());
                    pi.PrePrice6 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice6"].ToString());
                    pi.PrePrice7 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice7"].ToString());
                    pi.PrePrice8 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice8"].ToString());
                    pi.PrePrice9 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice9"].ToString());
                    pi.PrePrice10 = ConvertHelper.ToDecimal(dt2.Rows[j]["PreSalePrice10"].ToString());
                    pi.Price = ConvertHelper.ToDecimal(dt2.Rows[j]["retailprice"].ToString());
                    pi.Standard = dt2.Rows[j]["Standard"].ToString();
                    pi.Type = dt2.Rows[j]["type"].ToString();
                    pi.Unit = dt2.Rows[j]["unit1"].ToString();
                    pi.BigUnit = dt2.Rows[j]["unit2"].ToString();
                    pi.UnitRate = dt2.Rows[j]["UnitRate1"].ToString();
                    pi.BigUnit2 = dt2.Rows[j]["unit3"].ToString();
                    pi.UnitRate2 = dt2.Rows[j]["UnitRate2"].ToString();
                    pi.BarCode = dt2.Rows[j]["EntryCode"].ToString();
                    pi.PYCode = dt2.Rows[j]["PyCode"].ToString();
                    pi.ShortName = dt2.Rows[j]["name"].ToString();
                    pi.CostPrice = ConvertHelper.ToDecimal(dt2.Rows[j]["recprice"].ToString());
                    pi.MktPrice = ConvertHelper.ToDecimal(dt2.Rows[j]["MaxPrice"].ToString());
                    pi.Name = dt2.Rows[j]["Name1"].ToString();
                    pi.E_Name = dt2.Rows[j]["E_Name"].ToString();
                    pi.ChymistryName = dt2.Rows[j]["ChymistryName"].ToString();                    
                    pi.UsefulLifeMonth = dt2.Rows[j]["UsefulLifeMonth"].ToString();
                    pi.PermitNoPeriod = dt2.Rows[j]["PermitNoPeriod"].ToString();
                    pi.PermitNo = dt2.Rows[j]["PermitNo"].ToString();
                    pi.UseNum = dt2.Rows[j]["UseNum"].ToString();
                    pi.Ingredient = dt2.Rows[j]["Ingredient"].ToString();
                    pi.Manufacturer = dt2.Rows[j]["Manufacturer"].ToString();
                    pi.Place = dt2.Rows[j]["ProArea"].ToString();
                    pi.batchDate = dt2.Rows[j]["batchDate"].ToString();

                    // Checks against every row added so far, including new-product rows, so a
                    // changed row with usercode "A01" is dropped when Tables[0] already gave
                    // "A01".
                    if (!li.Exists(x => x.ProductNo == pi.ProductNo))
                    {
                        li.Add(pi);
                    }
                }
            }
            return li;
        }
        #endregion

        #region 店铺获取中心的全部商品信息（0）
        /// <summary>
        /// Unlike Sync_Products, this ignores si and the tracking tables and returns no batch date,
        /// third unit or second unit rate; it reads at most 20 products in usercode order.
        /// </summary>
        public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids) //软件->服务器
        {
            if (db == null) db = DatabaseContext.GetSoftDB();

            string where = "";
            // An empty value or "-1" means no id filter, so the first 20 matching products are
            // returned.
            if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
            {
                where = "and  a.typeid in (" + QuoteIds(ptypeids) + ")";
            }
            // Uses the same joins and filters as the Sync_Products template; the id clause is
            // appended after the '00000' exclusion and already starts with "and".
            string sql = @"
                SELECT top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name ,d.MaxPrice,a.recprice,
                a.Name,a.E_Name,a.ChymistryName,a.UsefulLifeMonth,a.PermitNoPeriod,a.PermitNo,c.Fullname as Manufacturer,a.ProArea,a.UseNum,a.Ingredient
                FROM ptype a
                join cstype c on c.Rec=a.Area
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000'  
   " + where + " order by a.usercode ";

            DataTable dt = db.GetDataTable(sql);
            List<Raldalin.Models.Model.ProductInfo> li = new List<Raldalin.Models.Model.ProductInfo>();
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                Raldalin.Models.Model.ProductInfo pi = new Raldalin.Models.Model.ProductInfo();
                pi.ProductID = dt.Rows[j]["typeid"].ToString();
                pi.ProductNo = dt.Rows[j]["usercode"].ToString();
                pi.ProductName = dt.Rows[j]["fullname"].ToString();
                // Area is filled only by this method; Sync_Products leaves it unset.
                pi.Area = dt.Rows[j]["area"].ToString();
                pi.PComment = dt.Rows[j]["comment"].ToString();
                pi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[j]["PreSalePrice1"].ToString());
                pi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[j]["PreSalePrice2"].ToString());
                pi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[j]["PreSalePrice3"].ToString());
                pi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[j]["PreSalePrice4"].ToString());
                // Pre-prices 5 to 10 are selected by the query but always sent as zero from here.
                pi.PrePrice5 = new decimal(0);
                pi.PrePrice6 = new decimal(0);
                pi.PrePrice7 = new decimal(0);
                pi.PrePrice8 = new decimal(0);
                pi.PrePrice9 = new decimal(0);
                pi.PrePrice10 = new decimal(0);
                pi.Price = ConvertHelper.ToDecimal(dt.Rows[j]["RetailPrice"].ToString());
                pi.Standard = dt.Rows[j]["Standard"].ToString();
                pi.Type = dt.Rows[j]["type"].ToString();
                pi.Unit = dt.Rows[j]["unit1"].ToString();
                pi.BigUnit = dt.Rows[j]["unit2"].ToString();
                pi.UnitRate = dt.Rows[j]["UnitRate1"].ToString();
                pi.BarCode = dt.Rows[j]["EntryCode"].ToString();
                pi.PYCode = dt.Rows[j]["PyCode"].ToString();
                pi.ShortName = dt.Rows[j]["name"].ToString();
                pi.CostPrice = ConvertHelper.ToDecimal(dt.Rows[j]["recprice"].ToString());
                pi.MktPrice = ConvertHelper.ToDecimal(dt.Rows[j]["MaxPrice"].ToString());
                // Name1 is the second copy of the name column, as in Sync_Products.
                pi.Name = dt.Rows[j]["Name1"].ToString();
                pi.E_Name = dt.Rows[j]["E_Name"].ToString();
                pi.ChymistryName = dt.Rows[j]["ChymistryName"].ToString();
                pi.UsefulLifeMonth = dt.Rows[j]["UsefulLifeMonth"].ToString();
                pi.PermitNoPeriod = dt.Rows[j]["PermitNoPeriod"].ToString();
                pi.PermitNo = dt.Rows[j]["PermitNo"].ToString();
                pi.UseNum = dt.Rows[j]["UseNum"].ToString();
                pi.Ingredient = dt.Rows[j]["Ingredient"].ToString();
                pi.Manufacturer = dt.Rows[j]["Manufacturer"].ToString();
                pi.Place = dt.Rows[j]["ProArea"].ToString();
              
                // Duplicate product numbers are dropped the same way as in Sync_Products, keeping
                // the first row in usercode order.
                if (!li.Exists(x => x.ProductNo == pi.ProductNo))
                {
                    li.Add(pi);
                }
            }
            return li;
        }

        /// <summary>
        /// Turns a comma list into quoted SQL string literals for use inside IN (...). For example,
        /// "001, '002',a'b" becomes '001','002','a''b'.
        /// </summary>
        private static string QuoteIds(string ids)
        {
            List<string> quoted = new List<string>();
            foreach (string id in ids.Split(','))
            {
                // Trims spaces and then any surrounding single quotes, so ids that arrive already
                // quoted are not quoted twice; an empty segment, such as the one after the comma
                // in "001,", becomes ''.
                string value = id.Trim().Trim('\'');
                // Any quote left inside a value is doubled, so it stays part of the literal
                // instead of ending it.
                quoted.Add("'" + value.Replace("'", "''") + "'");
            }
            return string.Join(",", quoted.ToArray());
        }
        #endregion
    }
}
