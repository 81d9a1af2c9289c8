/*
 * Reads product, price, stock and product-class data from the source SQL database through
 * IDataBase and turns the rows into model lists (PriceTrack, ProductInfo, GoodsInfo,
 * ProductClassInfo) for syncing to a shop. The Sync_ methods find pending work by comparing source
 * tables (ptype, PtypePrice, TrackSalePrice, GoodsStocks) with the EcShop* tables that record what
 * has already been uploaded. Most of them cap each batch with TOP 20, 30 or 50, so repeated calls
 * work through the backlog. When db is null, the Sync_ methods open a connection with
 * DatabaseContext.GetSoftDB. The paged lookups set filters, columns and sort order on the db
 * object before calling GetResultToTable, so that setup must happen first on the same instance.
 */
using System;
using System.Collections.Generic;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Data;

namespace Raldalin.Business.SyncDo.Software.QFBJ.QF_II_top_V711
{
	/// <summary>
	/// Overrides the base product sync for this source schema. Every method builds SQL against
	/// ptype (products and classes share the table; soncount=0 marks a leaf product) and maps rows
	/// to models by column name.
	/// </summary>
	public class Product : Base.BaseProduct
	{
		//价格档
		public override List<CXPrice> Sync_CXPrice(IDataBase db, ShopInfo si)
		{
			// Price tiers are not read from this source, so callers receive null rather than an
			// empty list.
			return null;
		}

		//商品价格
		public override List<PriceTrack> Sync_PriceTrack(IDataBase db, ShopInfo si)
		{
			// Each Sync_ method accepts a null db and opens its own connection in that case.
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			List<PriceTrack> pts = new List<PriceTrack>();
			// Picks customer-specific sale prices. The WHERE tests on esc.cardid and esp.ptypeid
			// turn those LEFT JOINs into required matches, so only customers mapped in
			// EcShopCustomer and products already uploaded are returned. The btype join only
			// matches clients (isclient=1). Only rows whose EcShopSyncTime is later than the
			// shop's last price sync time are kept.
			string sql = @"
                select p.typeid as ptypeid,p.usercode,b.typeid as btypeid,isnull(pp.Price,0) as SalePrice,b.usercode as busercode  
                from TrackSalePrice pp 
                LEFT JOIN ptype p on pp.PRec=p.rec 
                LEFT JOIN btype b on pp.brec=b.rec and b.isclient=1  
                LEFT JOIN EcShopCustomer esc on esc.cardid=b.typeid
                LEFT JOIN EcShopSyncUpLoadProducts esp on esp.ptypeid=p.typeid
                where  esc.cardid is not null
                and esp.ptypeid is not NULL
                and pp.EcShopSyncTime>{0}";
			// string.Format puts the ToString form of si.PriceTrackSyncTime into {0}, so that text
			// becomes part of the SQL comparison.
			DataTable dt = db.GetDataTable(string.Format(sql, si.PriceTrackSyncTime));
			// A null or empty table gives an empty list, not null.
			if (dt != null && dt.Rows.Count > 0)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					PriceTrack gi = new PriceTrack();
					gi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
					gi.BUserCode = dt.Rows[i]["busercode"].ToString();
					gi.BtypeID = dt.Rows[i]["btypeid"].ToString();
					gi.ProductNo = dt.Rows[i]["usercode"].ToString();
					gi.SalePrice = dt.Rows[i]["SalePrice"].ToString();
					// Prices are always sent for the base unit: unit id "0", rate 1 and a fixed
					// unit name.
					gi.UnitID = "0";
					gi.UnitRate = "1";
					gi.UnitName = "个";
					// Contains depends on PriceTrack's equality. Each gi is a newly created
					// object.
					if (!pts.Contains(gi))
					{
						pts.Add(gi);
					}
				}
			}
			return pts;
		}

		//商品价格删除
		public override List<PriceTrack> Sync_DelPriceTrack(IDataBase db, ShopInfo si)
		{
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			List<PriceTrack> pts = new List<PriceTrack>();
			// Finds prices that were uploaded (EcShopPriceTrack) but whose product/customer pair
			// no longer exists in TrackSalePrice, meaning the price was removed at the source. If
			// the ptype or btype join finds no match, p.rec or b.rec is NULL, the NOT EXISTS test
			// finds nothing, and the row is treated as removed. At most 20 distinct rows are
			// returned per call.
			string sql = @"
                SELECT distinct top 20 pp.stypeid,pp.ptypeid,p.usercode,pp.btypeid,
                isnull(pp.costprice,0) as costprice, 
                isnull(pp.SalePrice,0)  as SalePrice,
                b.usercode as busercode  
                FROM EcShopPriceTrack pp 
                left join ptype p ON pp.PtypeID=p.typeId
                left join btype b ON pp.BtypeID=b.typeId
                WHERE NOT Exists (SELECT top 1 1 FROM TrackSalePrice a  WHERE a.prec = p.rec AND a.brec = b.rec )
                ";
			// No time filter is used here. A removed price keeps appearing on every call until its
			// EcShopPriceTrack row is gone.
			DataTable dt = db.GetDataTable(sql);
			if (dt != null && dt.Rows.Count > 0)
			{
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					PriceTrack gi = new PriceTrack();
					gi.PtypeID = dt.Rows[i]["ptypeid"].ToString();
					gi.BUserCode = dt.Rows[i]["busercode"].ToString();
					gi.BtypeID = dt.Rows[i]["btypeid"].ToString();
					gi.ProductNo = dt.Rows[i]["usercode"].ToString();
					// DataTable column lookup falls back to a case-insensitive match, so
					// "saleprice" finds the SalePrice alias.
					gi.SalePrice = dt.Rows[i]["saleprice"].ToString();
					// Stypeid is set only on this removal path, taken from the uploaded price
					// record.
					gi.Stypeid = dt.Rows[i]["Stypeid"].ToString();
					gi.UnitID = "0";
					gi.UnitRate = "1";
					gi.UnitName = "个";
					if (!pts.Contains(gi))
					{
						pts.Add(gi);
					}
				}
			}
			return pts;
		}

		//上传商品信息
		public override List<ProductInfo> Sync_Products(IDataBase db, ShopInfo si)
		{
			// Returns up to 20 new products and up to 20 changed products for upload, from a
			// single round trip.
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			string sqlwhere = "";
			// Only whether si.productclassids is empty matters. Its value is not used; the filter
			// reads the selected classes from the EcShopProductClass table.
			if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
			{
				sqlwhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
			}
			// New products are those not yet uploaded and not in the
			// EcShopSyncUpLoadProducts_SyncDelete list.
			string addwhere = " (a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)) ";
			// Changed products are uploaded ones whose code, retail price or any of the first four
			// pre-prices differ from the uploaded copy. PrePrice5 to 10 are not compared. A column
			// that is NULL on either side makes its != test unknown, so that column alone cannot
			// mark a row as changed.
			string updatewhere = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or c.Price!=d.RetailPrice or c.PrePrice1!=d.preprice1 or c.PrePrice2!=d.preprice2 or c.PrePrice3!=d.preprice3 	or c.PrePrice4!=d.preprice4  ) and c.ptypeid=a.typeid)";

			// {0} takes the new or changed condition and {1} takes the class filter. Only active,
			// not stopped leaf products other than the root id '00000' are included. The inner
			// JOIN on PtypePrice with Unit=1 drops any product without a base-unit price row.
			string sql = @"
                SELECT top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name ,d.MaxPrice,a.recprice
                FROM ptype a
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000' and {0} {1} order by a.usercode ";

			// These instances are replaced by the GetDataSet result; only ds.Tables[0] and
			// ds.Tables[1] are read.
			DataSet ds = new DataSet();
			DataTable dttemp1 = new DataTable();
			DataTable dttemp2 = new DataTable();
			// Two SELECTs joined by ';' come back as two result tables: Tables[0] holds new
			// products and Tables[1] holds changed ones.
			ds = db.GetDataSet(string.Format(sql, addwhere, sqlwhere) + ";" + string.Format(sql, updatewhere, sqlwhere));

			List<ProductInfo> pts = new List<ProductInfo>();
			dttemp1 = ds.Tables[0];
			if (dttemp1 != null && dttemp1.Rows.Count > 0)
			{

				for (int i = 0; i < dttemp1.Rows.Count; i++)
				{
						ProductInfo gi = new ProductInfo();
					gi.ProductID = dttemp1.Rows[i]["typeid"].ToString();
					gi.ProductNo = dttemp1.Rows[i]["usercode"].ToString();
					gi.ProductName = dttemp1.Rows[i]["fullname"].ToString();
					gi.Area = dttemp1.Rows[i]["area"].ToString();
					gi.PComment = dttemp1.Rows[i]["comment"].ToString();
					gi.PrePrice1 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice1"].ToString());
					gi.PrePrice2 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice2"].ToString());
					gi.PrePrice3 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice3"].ToString());
					gi.PrePrice4 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice4"].ToString());
					// The query reads PreSalePrice5 to 10, but they are always sent as 0.
					gi.PrePrice5 = 0;
					gi.PrePrice6 = 0;
					gi.PrePrice7 = 0;
					gi.PrePrice8 = 0;
					gi.PrePrice9 = 0;
					gi.PrePrice10 = 0;
					gi.Price = ConvertHelper.ToDecimal(dttemp1.Rows[i]["retailprice"].ToString());
					gi.Standard = dttemp1.Rows[i]["Standard"].ToString();
					gi.Type = dttemp1.Rows[i]["type"].ToString();
					gi.Unit = dttemp1.Rows[i]["unit1"].ToString();
					gi.BigUnit = dttemp1.Rows[i]["unit2"].ToString();
					gi.UnitRate = dttemp1.Rows[i]["UnitRate1"].ToString();
					gi.BarCode = dttemp1.Rows[i]["EntryCode"].ToString();
					gi.PYCode = dttemp1.Rows[i]["PyCode"].ToString();
					gi.ShortName = dttemp1.Rows[i]["name"].ToString();
						// Cost comes from ptype.recprice and the market price from
						// PtypePrice.MaxPrice. Only this method and GetProductInfo fill cost.
						gi.CostPrice = ConvertHelper.ToDecimal(dttemp1.Rows[i]["recprice"].ToString());
						gi.MktPrice = ConvertHelper.ToDecimal(dttemp1.Rows[i]["MaxPrice"].ToString());

						// Deduplicates by product number, keeping the first row. Tables[0] is read
						// first, so a code found in both results keeps its "new" row.
						if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
					{
						pts.Add(gi);
					}
				}
			}


			// Relies on the batch returning a second result set; Tables[1] is indexed without
			// checking ds.Tables.Count.
			dttemp2 = ds.Tables[1];
			if (dttemp2 != null && dttemp2.Rows.Count > 0)
			{

				for (int i = 0; i < dttemp2.Rows.Count; i++)
				{
					ProductInfo gi = new ProductInfo();
						gi.ProductID = dttemp2.Rows[i]["typeid"].ToString();
						gi.ProductNo = dttemp2.Rows[i]["usercode"].ToString();
						gi.ProductName = dttemp2.Rows[i]["fullname"].ToString();
						gi.Area = dttemp2.Rows[i]["area"].ToString();
						gi.PComment = dttemp2.Rows[i]["comment"].ToString();
						gi.PrePrice1 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice1"].ToString());
						gi.PrePrice2 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice2"].ToString());
						gi.PrePrice3 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice3"].ToString());
						gi.PrePrice4 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice4"].ToString());
						gi.PrePrice5 = 0;
						gi.PrePrice6 = 0;
						gi.PrePrice7 = 0;
						gi.PrePrice8 = 0;
						gi.PrePrice9 = 0;
						gi.PrePrice10 = 0;
						gi.Price = ConvertHelper.ToDecimal(dttemp2.Rows[i]["retailprice"].ToString());
						gi.Standard = dttemp2.Rows[i]["Standard"].ToString();
						gi.Type = dttemp2.Rows[i]["type"].ToString();
						gi.Unit = dttemp2.Rows[i]["unit1"].ToString();
						gi.BigUnit = dttemp2.Rows[i]["unit2"].ToString();
						gi.UnitRate = dttemp2.Rows[i]["UnitRate1"].ToString();
						gi.BarCode = dttemp2.Rows[i]["EntryCode"].ToString();
						gi.PYCode = dttemp2.Rows[i]["PyCode"].ToString();
						gi.ShortName = dttemp2.Rows[i]["name"].ToString();
							gi.CostPrice = ConvertHelper.ToDecimal(dttemp2.Rows[i]["recprice"].ToString());
							gi.MktPrice = ConvertHelper.ToDecimal(dttemp2.Rows[i]["MaxPrice"].ToString());

							// Dedup is against the combined list, so a changed row is skipped if
							// its code was already added as new.
							if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
						{
							pts.Add(gi);
						}
					}

				}



			return pts;

		}


		//上传商品信息
		public override List<ProductInfo> Sync_DelProducts_UnOpenSync(IDataBase db, ShopInfo si)
		{
			// Returns active leaf products whose ids are in the SyncDelete list, ordered by code
			// and capped at 20. It uses the same column mapping as Sync_Products, but without cost
			// or market price.
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			string sql = @"
            SELECT top 20 a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name 
                FROM ptype a
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000' and  a.typeid in ( select PtypeID from EcShopSyncUpLoadProducts_SyncDelete) order by a.usercode ";
			DataTable dt = db.GetDataTable(sql);
			List<ProductInfo> pts = new List<ProductInfo>();
			// dt is used without a null check, unlike Sync_PriceTrack.
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				ProductInfo gi = new ProductInfo();
				gi.ProductID = dt.Rows[i]["typeid"].ToString();
				gi.ProductNo = dt.Rows[i]["usercode"].ToString();
				gi.ProductName = dt.Rows[i]["fullname"].ToString();
				gi.Area = dt.Rows[i]["area"].ToString();
				gi.PComment = dt.Rows[i]["comment"].ToString();
				gi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
				gi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
				gi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
				gi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
				gi.PrePrice5 = 0;
				gi.PrePrice6 = 0;
				gi.PrePrice7 = 0;
				gi.PrePrice8 = 0;
				gi.PrePrice9 = 0;
				gi.PrePrice10 = 0;
				gi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["retailprice"].ToString());
				gi.Standard = dt.Rows[i]["Standard"].ToString();
				gi.Type = dt.Rows[i]["type"].ToString();
				gi.Unit = dt.Rows[i]["unit1"].ToString();
				gi.BigUnit = dt.Rows[i]["unit2"].ToString();
				gi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
				gi.BarCode = dt.Rows[i]["EntryCode"].ToString();
				gi.PYCode = dt.Rows[i]["PyCode"].ToString();
				gi.ShortName = dt.Rows[i]["name"].ToString();

				// Later rows with an already seen product number are dropped.
				if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
				{
					pts.Add(gi);
				}
			}

			return pts;
		}
		/// <summary>
		/// Price-only variant of Sync_Products. It fills just id, number, name, retail price and
		/// pre-prices.
		/// </summary>
		public override List<ProductInfo> Sync_Price(IDataBase db, ShopInfo si)
		{
                if (db == null)
                {
                    db = DatabaseContext.GetSoftDB();
                }
                string sqlwhere = "";
                if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
                {
                    sqlwhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
                }
                // This goes into {0} of the first statement, next to the template's fixed
                // requirement that the product is already uploaded.
                string addwhere = " a.typeid not in (select PtypeID from [EcShopSyncUpLoadProducts]) ";
                // Same change test as Sync_Products: code, retail price or PrePrice1 to 4 differ
                // from the uploaded copy.
                string updatewhere = " a.typeId in(select c.ptypeid from EcShopSyncUpLoadProducts c where (c.productno!=a.usercode or c.Price!=d.RetailPrice or c.PrePrice1!=d.preprice1 or c.PrePrice2!=d.preprice2 or c.PrePrice3!=d.preprice3 	or c.PrePrice4!=d.preprice4  ) and c.ptypeid=a.typeid)";

                // The fixed "a.typeid in EcShopSyncUpLoadProducts" clause applies to both
                // statements built from this template.
                string sql = @"
                SELECT top 20  a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name 
                FROM ptype a
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000' and  
                a.typeid in (select PtypeID from [EcShopSyncUpLoadProducts]) and {0} {1} order by a.usercode ";

                DataSet ds = new DataSet();
                DataTable dttemp1 = new DataTable();
                // Both statements run as one batch, and their results are read as Tables[0] and
                // Tables[1].
                ds = db.GetDataSet(string.Format(sql, addwhere, sqlwhere) + ";" + string.Format(sql, updatewhere, sqlwhere));
                List<ProductInfo> pts = new List<ProductInfo>();
                dttemp1 = ds.Tables[0];
                if (dttemp1 != null && dttemp1.Rows.Count > 0)
                {
                    for (int i = 0; i < dttemp1.Rows.Count; i++)
                    {
                        ProductInfo gi = new ProductInfo();
                        gi.ProductID = dttemp1.Rows[i]["typeid"].ToString();
                        gi.ProductNo = dttemp1.Rows[i]["usercode"].ToString();
                        gi.ProductName = dttemp1.Rows[i]["fullname"].ToString();
                        gi.PrePrice1 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice1"].ToString());
                        gi.PrePrice2 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice2"].ToString());
                        gi.PrePrice3 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice3"].ToString());
                        gi.PrePrice4 = ConvertHelper.ToDecimal(dttemp1.Rows[i]["PreSalePrice4"].ToString());
                        gi.PrePrice5 = 0;
                        gi.PrePrice6 = 0;
                        gi.PrePrice7 = 0;
                        gi.PrePrice8 = 0;
                        gi.PrePrice9 = 0;
                        gi.PrePrice10 = 0;
                        gi.Price = ConvertHelper.ToDecimal(dttemp1.Rows[i]["retailprice"].ToString());
                        // Dedup by product number across both tables, with the first occurrence
                        // kept.
                        if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
                        {
                            pts.Add(gi);
                        }
                    }

                }
                DataTable dttemp2 = ds.Tables[1];
                if (dttemp2 != null && dttemp2.Rows.Count > 0)
                {
                    for (int i = 0; i < dttemp2.Rows.Count; i++)
                    {
                        ProductInfo gi = new ProductInfo();
                        gi.ProductID = dttemp2.Rows[i]["typeid"].ToString();
                        gi.ProductNo = dttemp2.Rows[i]["usercode"].ToString();
                        gi.ProductName = dttemp2.Rows[i]["fullname"].ToString();
                        gi.PrePrice1 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice1"].ToString());
                        gi.PrePrice2 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice2"].ToString());
                        gi.PrePrice3 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice3"].ToString());
                        gi.PrePrice4 = ConvertHelper.ToDecimal(dttemp2.Rows[i]["PreSalePrice4"].ToString());
                        gi.PrePrice5 = 0;
                        gi.PrePrice6 = 0;
                        gi.PrePrice7 = 0;
                        gi.PrePrice8 = 0;
                        gi.PrePrice9 = 0;
                        gi.PrePrice10 = 0;
                        gi.Price = ConvertHelper.ToDecimal(dttemp2.Rows[i]["retailprice"].ToString());
                        if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
                        {
                            pts.Add(gi);
                        }
                    }
                }
                return pts;
		}

		/// <summary>
		/// Lets a caller fetch chosen products by id for a manual sync. An empty ptypeids or "-1"
		/// removes the id filter, so the first 20 eligible products by code are returned.
		/// </summary>
		public override List<ProductInfo> GetSyncSoftProductsHand(IDataBase db, ShopInfo si, string ptypeids)
		{
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			string sqlwhere = "";
			if (!ValidationHelper.IsNullOrEmpty(ptypeids) && ptypeids != "-1")
			{
				// Ids are passed as bound parameters. AddInListParams registers them on this db,
				// so the GetDataTable call below must use the same db instance.
				sqlwhere = "and  a.typeid in (" + AddInListParams(db, "ptypeid", ptypeids) + ")";
			}
			// Same eligibility rules as the automatic upload (active, not stopped, leaf, base-unit
			// price row), but it does not check whether the product was already uploaded.
			string sql = @"
                SELECT top 20  a.usercode,a.typeid,a.fullname,isnull(d.RetailPrice,0) as RetailPrice,a.unit1,a.unit2,isnull(a.UnitRate1,0) as UnitRate1,a.Standard,a.type,
                a.Area,isnull(d.preprice1,0) as PreSalePrice1,isnull(d.preprice2,0) as PreSalePrice2,isnull(d.preprice3,0) as PreSalePrice3,
                isnull(d.preprice4,0) as PreSalePrice4,isnull(d.preprice5,0) as PreSalePrice5,isnull(d.preprice6,0) as PreSalePrice6,
                isnull(d.preprice7,0) as PreSalePrice7,isnull(d.preprice8,0) as PreSalePrice8,isnull(d.preprice9,0) as PreSalePrice9,
                isnull(d.preprice10,0) as PreSalePrice10,a.comment,a.pyzjm as PyCode,a.barcode as EntryCode ,a.name 
                FROM ptype a
                JOIN  PtypePrice d on d.prec=a.rec AND d.Unit=1--并且只取小单位价格
                WHERE a.StopSale=0 AND a.[deleted]=0
                AND a.soncount=0 and a.typeid!='00000'  
   "+ sqlwhere+" order by a.usercode ";
			DataTable dt = db.GetDataTable(sql);
			List<ProductInfo> pts = new List<ProductInfo>();
			for (int i = 0; i < dt.Rows.Count; i++)
			{
				ProductInfo gi = new ProductInfo();
				gi.ProductID = dt.Rows[i]["typeid"].ToString();
				gi.ProductNo = dt.Rows[i]["usercode"].ToString();
				gi.ProductName = dt.Rows[i]["fullname"].ToString();
				gi.Area = dt.Rows[i]["area"].ToString();
				gi.PComment = dt.Rows[i]["comment"].ToString();
				gi.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice1"].ToString());
				gi.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice2"].ToString());
				gi.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice3"].ToString());
				gi.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[i]["PreSalePrice4"].ToString());
				gi.PrePrice5 = 0;
				gi.PrePrice6 = 0;
				gi.PrePrice7 = 0;
				gi.PrePrice8 = 0;
				gi.PrePrice9 = 0;
				gi.PrePrice10 = 0;
				gi.Price = ConvertHelper.ToDecimal(dt.Rows[i]["RetailPrice"].ToString());
				gi.Standard = dt.Rows[i]["Standard"].ToString();
				gi.Type = dt.Rows[i]["type"].ToString();
				gi.Unit = dt.Rows[i]["unit1"].ToString();
				gi.BigUnit = dt.Rows[i]["unit2"].ToString();
				gi.UnitRate = dt.Rows[i]["UnitRate1"].ToString();
				gi.BarCode = dt.Rows[i]["EntryCode"].ToString();
				gi.PYCode = dt.Rows[i]["PyCode"].ToString();
				gi.ShortName = dt.Rows[i]["name"].ToString();
				if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
				{
					pts.Add(gi);
				}
			}
			return pts;
		}

        private static string AddInListParams(IDataBase db, string prefix, string values)
        {
            List<string> names = new List<string>();
            string[] items = values.Split(',');
            for (int i = 0; i < items.Length; i++)
            {
                string item = items[i].Trim();
                // A lone "'" (length 1) or an unquoted item is kept as it is. An empty item
                // becomes an empty-string parameter.
                if (item.Length >= 2 && item.StartsWith("'") && item.EndsWith("'"))
                {
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                }
                // Names come from the position in the list, so duplicate values still get distinct
                // parameters.
                string name = prefix + i;
                db.AddInParam(name, item);
                names.Add("@" + name);
            }
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Lists up to 50 uploaded product records whose source product is now marked deleted, so
        /// the shop can remove them.
        /// </summary>
        public override List<ProductInfo> Sync_DelProducts(IDataBase db, ShopInfo si)
		{
			if (db == null)
			{
				db = DatabaseContext.GetSoftDB();
			}
			List<ProductInfo> pts = new List<ProductInfo>();
			
			try
			{
				// Reads ProductNo from the stored upload record, because the deleted ptype row's
				// code is not joined in.
				DataTable dt = db.GetDataTable("select top 50 * from EcShopSyncUpLoadProducts where PtypeID  in (select typeid from ptype  where  deleted=1 and  soncount=0 and typeid!='00000')");
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					ProductInfo gi = new ProductInfo();
					gi.ProductID = dt.Rows[i]["PtypeID"].ToString();
					gi.ProductNo = dt.Rows[i]["ProductNo"].ToString();

					if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
					{
						pts.Add(gi);
					}
				}
			}
			catch (Exception ex)
			{
				ILog log = LogHelper.GetLogger();
				log.Caption = "返回管家婆软件删除或停用的商品信息出错";
				log.Content.AppendNewLine(ex.Message);
				log.WriteLog(LogType.Error);
			}
			return pts;
        }
        //商品库存

        public override List<GoodsInfo> Sync_Counts(IDataBase db, ShopInfo si)
        {
            if (db == null)
            {
                db = DatabaseContext.GetSoftDB();
            }
            // PageSize is set on the shared db object. The query below runs through GetDataTable.
            db.PageSize = 100;
            string queryWhere = string.Empty;
            // As in Sync_Products, a non-empty class setting limits products to parents listed in
            // EcShopProductClass.
            if (!ValidationHelper.IsNullOrEmpty(si.productclassids))
            {
                queryWhere = " and a.parid in(select ProductClassid from EcShopProductClass)";
            }
            // Step one collects up to 30 product/warehouse pairs of uploaded leaf products that
            // have no record in EcShopSyncProductStockCounts yet. Qty is the sum of GoodsStocks
            // for that pair, and fullname falls back to the typeid plus a suffix when NULL. The
            // sk.soncount=0 test on the LEFT JOINed stock drops products with no stock rows.
            string sql = @"
                select DISTINCT top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where prec=a.rec and krec=sk.rec),0) as qty
                --isnull(sg.qty,0) as qty 
                into #temptable_prostock  
                from ptype a  
                left join GoodsStocks sg on sg.prec=a.rec
                left join stock sk on sk.rec=sg.krec
                where
                a.deleted=0  and a.soncount=0 " + queryWhere + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                a.typeid not in (select ptypeid from [EcShopSyncProductStockCounts] where ktypeid=sk.typeid  and ptypeid=a.typeid)
                order by a.typeid desc

                insert into #temptable_prostock 
                select DISTINCT top 30 a.typeid,a.usercode,isnull(a.fullname,a.typeid+'的商品') as fullname,sk.typeid as ktypeid,sk.usercode as kusercode,sk.fullname as kfullname,
                isnull((select SUM(qty) from GoodsStocks where prec=a.rec and krec=sk.rec),0) as qty
                --isnull(sg.qty,0) as qty 
                from ptype a  
                left join GoodsStocks sg on sg.prec=a.rec
                left join stock sk on sk.rec=sg.krec
                where
                a.deleted=0  and a.soncount=0 " + queryWhere + @" and  
                sk.soncount=0 and 
                a.typeid in (select distinct PtypeId from EcShopSyncUpLoadProducts) and 
                (select sum(c.qty) from EcShopSyncProductStockCounts c where c.ptypeid=a.typeid and c.ktypeid=sk.typeid)<>isnull((select SUM(qty) from GoodsStocks where prec=a.rec and krec=sk.rec),0)
                order by a.typeid desc
                
                select (select typeid from Stock where Stock.Rec=gs.krec) as ktypeid,
               (select typeid from ptype where ptype.Rec=gs.prec) as ptypeid,
               * INTO #temptable_GoodsStocks from GoodsStocks gs
               
               insert into #temptable_prostock 
               SELECT top 50 e.[PtypeID] as typeid
	                ,e.[ProductNo] as usercode
	                ,isnull(e.[ProductName],e.[PtypeID]+'的商品') as fullname
	                ,e.[KtypeID]
	                ,e.[KUserCode]
	                ,e.[KFullName]
	                ,0 AS [Qty] 
               FROM [EcShopSyncProductStockCounts] e
               LEFT JOIN #temptable_GoodsStocks A on a.ktypeid=e.ktypeid and a.ptypeid=e.ptypeid
               where a.ptypeid is NULL and e.qty<>0
               drop table #temptable_GoodsStocks
                select * from #temptable_prostock 
                drop table #temptable_prostock";
            // The combined temp table can return up to 110 rows before deduplication.
            DataTable dt = db.GetDataTable(sql);
            List<GoodsInfo> pts = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo gi = new GoodsInfo();
                gi.ProductID = dt.Rows[i]["typeid"].ToString();
                gi.ProductNo = dt.Rows[i]["usercode"].ToString();
                gi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                gi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                gi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                gi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Deduplicates on product number plus warehouse id, keeping the first row. Rows
                // from step one and step two win over later rows for the same pair.
                if (!pts.Exists(x => x.ProductNo == gi.ProductNo&&x.KTypeID==gi.KTypeID))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }


        /// <summary>
        /// Pages (20 per page) through active, not stopped leaf products that are neither uploaded
        /// nor in the SyncDelete list. For each product it also reports whether its parent class is
        /// among the selected sync classes.
        /// </summary>
        public override List<GoodsInfo> GetSoftNotSucProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablename = new StringHelper();
            tablename.Append(" ptype a  ");
            StringHelper columnname = new StringHelper();
            string rs;
            // Reads the class setting from the first row of ecshops. When it is empty, every
            // product is flagged with the "yes" value. Otherwise the flag is "yes" only if the
            // parent id is in EcShopProductClass.
            if (ValidationHelper.IsNullOrEmpty(db.GetString("select top 1 productclassids from ecshops")))
            {
                rs = "(select '是') as isclass";
            }
            else
            {
                rs = "(CASE (select top 1 1 from EcShopProductClass where productclassid=a.parid) when 1 then '是' else '否' end) as isclass";
            }
            columnname.Append("a.usercode,a.typeid,a.fullname,(select b.fullname from ptype b where b.typeid=a.parid) as productclassname," + rs);
            // Sets the table and key column for the paged query. The columns, filters, conditions
            // and sort order below are added to the same db before GetResultToTable runs.
            db.AddSelect(tablename.ToString(), "a.typeid");
            db.ColumnNames = columnname.ToString();
            db.AddFilter("a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts) and a.typeId not in (select PtypeID from  EcShopSyncUpLoadProducts_SyncDelete)");
            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            db.AddWhere("a.StopSale", "0");
            // Name and code filters use LIKE. Empty inputs are passed to AddWhereByTextBox without
            // a local check.
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                // "-1" selects products directly under the root class '00000'. Any other value
                // matches every parid that starts with it, with single quotes doubled before being
                // placed in the SQL text.
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            db.SortColumnNames = "a.usercode";
            // rowCount and pageCount are filled by the paging call. Deduplication below only
            // applies within the returned page.
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pts = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo gi = new GoodsInfo();
                gi.ProductNo = dt.Rows[i]["usercode"].ToString();
                gi.ProductName = dt.Rows[i]["fullname"].ToString();
                gi.ProductID = dt.Rows[i]["typeid"].ToString();
                gi.ProductClassName = dt.Rows[i]["productclassname"].ToString();
                gi.IsProductClass = dt.Rows[i]["isclass"].ToString();
                // This source has no color or size, so fixed placeholders are sent.
                gi.ColorName = "-";
                gi.SizeName = "";
                if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }

        /// <summary>
        /// Pages leaf, non-deleted products that have no upload record with IsSetRelational=1.
        /// StopSale is not checked, so stopped products are included.
        /// </summary>
        public override List<GoodsInfo> GetSoftProducts(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablename = new StringHelper();
            tablename.Append(" ptype a  ");
            StringHelper columnname = new StringHelper();
            columnname.Append("a.usercode,a.typeid,a.fullname");
            db.AddSelect(tablename.ToString(), "a.typeid");
            db.ColumnNames = columnname.ToString();

            db.AddWhere("a.deleted ", "0");
            db.AddWhere("a.soncount ", "0");
            // Products that were uploaded without IsSetRelational=1 still show up here.
            db.AddFilter("a.typeid not in (select ptypeid from EcShopSyncUpLoadProducts where IsSetRelational=1)");
            db.AddWhereByTextBox("a.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.usercode", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter("a.parid='00000' ");
                }
                else
                {
                    db.AddFilter(" a.parid  like '" + pq.ProductClass.Replace("'", "''") + "%'");
                }
            }
            db.SortColumnNames = "a.usercode";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pts = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo gi = new GoodsInfo();
                gi.ProductNo = dt.Rows[i]["usercode"].ToString();
                gi.ProductName = dt.Rows[i]["fullname"].ToString();
                gi.ProductID = dt.Rows[i]["typeid"].ToString();
                gi.ColorName = "-";
                gi.SizeName = "";
                if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }

        /// <summary>
        /// Pages the stored upload records themselves, with class filtering done by looking up each
        /// record's ptypeid in ptype.
        /// </summary>
        public override List<ProductInfo> GetSoftProductBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablename = new StringHelper();
            tablename.Append(" EcShopSyncUpLoadProducts a  ");
            StringHelper columnname = new StringHelper();
            columnname.Append("a.*");
            db.AddSelect(tablename.ToString(), "a.ptypeid");
            db.ColumnNames = columnname.ToString();
            db.AddWhereByTextBox("a.Productname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.ProductNo";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<ProductInfo> pts = new List<ProductInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductInfo gi = new ProductInfo();
                gi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                gi.ProductName = dt.Rows[i]["Productname"].ToString();
                gi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                // DBNull prices become 0. Any other value goes through decimal.Parse on its string
                // form using the current culture, which throws if the text cannot be parsed.
                gi.Price = dt.Rows[i]["Price"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["Price"].ToString());
                gi.PrePrice1 = dt.Rows[i]["PrePrice1"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice1"].ToString());
                gi.PrePrice2 = dt.Rows[i]["PrePrice2"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice2"].ToString());
                gi.PrePrice3 = dt.Rows[i]["PrePrice3"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice3"].ToString());
                gi.PrePrice4 = dt.Rows[i]["PrePrice4"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice4"].ToString());
                gi.PrePrice5 = dt.Rows[i]["PrePrice5"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice5"].ToString());
                gi.PrePrice6 = dt.Rows[i]["PrePrice6"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice6"].ToString());
                gi.PrePrice7 = dt.Rows[i]["PrePrice7"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice7"].ToString());
                gi.PrePrice8 = dt.Rows[i]["PrePrice8"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice8"].ToString());
                gi.PrePrice9 = dt.Rows[i]["PrePrice9"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice9"].ToString());
                gi.PrePrice10 = dt.Rows[i]["PrePrice10"] is System.DBNull ? 0 : decimal.Parse(dt.Rows[i]["PrePrice10"].ToString());
                if (!pts.Exists(x => x.ProductNo == gi.ProductNo))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }

        /// <summary>
        /// Top-level classes: nodes whose parent is the root '00000', that have children, and that
        /// are not deleted.
        /// </summary>
        public override List<ProductClassInfo> GetSoftProductFirstClass(IDataBase db)
        {
            List<ProductClassInfo> pts = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select parid,typeid,fullname from ptype where parid='00000' and soncount<>0 and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo gi = new ProductClassInfo();
                gi.ClassID = dt.Rows[i]["typeid"].ToString();
                gi.ClassName = dt.Rows[i]["fullname"].ToString();
                gi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pts.Exists(x => x.ClassID == gi.ClassID))
                {
                    pts.Add(gi);
                }
            }
            return pts;

        }

        /// <summary>
        /// Every non-deleted node with children, at any depth. Leaf products are excluded.
        /// </summary>
        public override List<ProductClassInfo> GetSoftAllProductClass(IDataBase db)
        {
            List<ProductClassInfo> pts = new List<ProductClassInfo>();
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo gi = new ProductClassInfo();
                gi.ClassID = dt.Rows[i]["typeid"].ToString();
                gi.ClassName = dt.Rows[i]["fullname"].ToString();
                gi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pts.Exists(x => x.ClassID == gi.ClassID))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }

        /// <summary>
        /// Only child nodes that themselves have children are returned. Leaf products under the
        /// given parent are not.
        /// </summary>
        public override List<ProductClassInfo> GetSoftChildProductClassByID(IDataBase db, string productid)
        {
            List<ProductClassInfo> pts = new List<ProductClassInfo>();
            // The parid parameter must be added to db before GetDataTable runs.
            db.AddInParam("parid", productid);
            DataTable dt = db.GetDataTable("select typeid,fullname,parid from ptype where parid=@parid and soncount<>0  and deleted=0");
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                ProductClassInfo gi = new ProductClassInfo();
                gi.ClassID = dt.Rows[i]["typeid"].ToString();
                gi.ClassName = dt.Rows[i]["fullname"].ToString();
                gi.Parid = dt.Rows[i]["parid"].ToString();
                if (!pts.Exists(x => x.ClassID == gi.ClassID))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }

        /// <summary>
        /// Loads one active product by its code together with its base-unit price row. Returns null
        /// when no row matches. If more than one row matches, the first is used.
        /// </summary>
        public override ProductInfo GetProductInfo(IDataBase db, string pusercode)
        {
            ProductInfo info = new ProductInfo();
            db.AddInParam("usercode", pusercode);
            // The LEFT JOIN keeps a product that has no base-unit price row. Its price columns are
            // then DBNull and go through ConvertHelper.ToDecimal.
            DataTable dt = db.GetDataTable("select * from ptype a left join PtypePrice d on d.prec=a.rec AND d.Unit=1  where a.usercode=@usercode and a.deleted=0");
            if (dt == null || dt.Rows.Count == 0)
            {
                return null;
            }

            info.Area = dt.Rows[0]["area"].ToString();
            info.PComment = dt.Rows[0]["comment"].ToString();
            info.PrePrice1 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice1"].ToString());
            info.PrePrice2 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice2"].ToString());
            info.PrePrice3 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice3"].ToString());
            info.PrePrice4 = ConvertHelper.ToDecimal(dt.Rows[0]["preprice4"].ToString());
            info.Price = ConvertHelper.ToDecimal(dt.Rows[0]["retailprice"].ToString());
            info.ProductID = dt.Rows[0]["typeid"].ToString();
            info._ID = dt.Rows[0]["rec"].ToString();
            info.ProductName = dt.Rows[0]["fullname"].ToString();
			// ProductNo is set from the argument, not read from the row.
			info.ProductNo = pusercode;
			info.CostPrice = ConvertHelper.ToDecimal(dt.Rows[0]["recPrice"].ToString());
			info.Standard = dt.Rows[0]["standard"].ToString();
			info.Type = dt.Rows[0]["type"].ToString();
			info.Unit = dt.Rows[0]["unit1"].ToString();
			info.ChangeID = dt.Rows[0]["ChangeID"].ToString();
			return info; 
		}

        /// <summary>
        /// Pages (20 per page) through stored stock records, with the product name taken from
        /// ptype. Filters apply LIKE on product name, product code, warehouse name and warehouse
        /// code.
        /// </summary>
        public override List<GoodsInfo> GetProductSotckBySync(IDataBase db, ProductQueryInfo pq, int current_page, out int rowCount, out int pageCount)
        {
            db.PageSize = 20;
            StringHelper tablename = new StringHelper();
            tablename.Append(" EcShopSyncProductStockCounts a  ");
            // A LEFT JOIN, so records whose product is gone from ptype still appear, with an empty
            // name.
            tablename.Append(" left join ptype b on a.ptypeid= b.typeid");

            StringHelper columnname = new StringHelper();
            columnname.Append("a.[PtypeID],a.[ProductNo],b.fullname as ProductName,a.[KtypeID],a.[KUserCode],a.[KFullName],a.[Qty]");
            db.AddSelect(tablename.ToString(), "a.PtypeID");
            db.ColumnNames = columnname.ToString();
            db.AddWhereByTextBox("b.fullname", pq.Productname, QueryOperator.Like);
            db.AddWhereByTextBox("a.ProductNo", pq.ProductNo, QueryOperator.Like);
            db.AddWhereByTextBox("a.KFullName", pq.ProductStock, QueryOperator.Like);
            db.AddWhereByTextBox("a.KUserCode", pq.StockCode, QueryOperator.Like);
            if (!ValidationHelper.IsNullOrEmpty(pq.ProductClass))
            {
                if (pq.ProductClass == "-1")
                {
                    db.AddFilter(" a.ptypeid in (select typeid from ptype where parid='00000') ");
                }
                else
                {
                    db.AddFilter("  a.ptypeid in (select typeid from ptype where  parid like '" + pq.ProductClass.Replace("'", "''") + "%')");
                }
            }
            db.SortColumnNames = "a.PtypeID";
            DataTable dt = db.GetResultToTable(current_page, out rowCount, out pageCount);
            List<GoodsInfo> pts = new List<GoodsInfo>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                GoodsInfo gi = new GoodsInfo();
                gi.ProductID = dt.Rows[i]["ptypeid"].ToString();
                gi.ProductNo = dt.Rows[i]["ProductNo"].ToString();
                gi.Qty = ConvertHelper.ToDecimal(dt.Rows[i]["Qty"].ToString());
                gi.ProductName = dt.Rows[i]["ProductName"].ToString();
                gi.KTypeID = dt.Rows[i]["ktypeid"].ToString();
                gi.KUserCode = dt.Rows[i]["kusercode"].ToString();
                gi.KFullName = dt.Rows[i]["kfullname"].ToString();
                // Deduplicates on product plus warehouse within the page, matching the key used by
                // Sync_Counts.
                if (!pts.Exists(x => x.ProductNo == gi.ProductNo&&x.KTypeID==gi.KTypeID))
                {
                    pts.Add(gi);
                }
            }
            return pts;
        }


    }

}
