/*
 * Reads and writes shop settings and the local sync-tracking tables through IDataBase. Callers add
 * named parameters with AddInParam before each ExecSQL or GetDataTable call. EditShop saves shop
 * settings as an upsert, and GetShopInfo reads them back into a ShopInfo object. The product sync
 * helpers take a product list and the remote service's reply text, then split the products by
 * status. Accepted products are upserted into the tracking tables, and rejected ones are cleared
 * from them. Several methods number their parameter names so that one multi-statement batch runs
 * in a single ExecSQL call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo;
using Raldalin.Infrastructure;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Raldalin.Business.Sync.BsCode
{
    /// <summary>
    /// Has no state of its own. Methods either open the soft database through
    /// DatabaseContext.GetSoftDB or use the IDataBase the caller passes in, so a caller can thread
    /// one IDataBase through several of these calls.
    /// </summary>
    public class RaldalinSqlDo
    {
        /// <summary>
        /// Returns all columns of all EcShops rows, read through a soft database handle opened for
        /// this call alone.
        /// </summary>
        public DataTable GetEcShops()
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            return db.GetDataTable("select * from Ecshops");
        }

        /// <summary>
        /// Reads the same table as GetEcShops, but only the id and name columns, and uses the
        /// caller's IDataBase instead of opening a new one.
        /// </summary>
        public DataTable GetEcShopForDLL(IDataBase db)
        {
            return db.GetDataTable("select shopid,shopname from EcShops");
        }

        /// <summary>
        /// Replaces the stored product-class selection. The batch first empties EcShopProductClass
        /// and then inserts one row per non-blank id, all in one ExecSQL call, so the table ends up
        /// holding exactly the submitted set.
        /// </summary>
        public bool SaveSelectProductClass(string ids)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"delete from EcShopProductClass;");
            // Example: "3,,7 " splits into "3", "" and "7 ". The empty piece is skipped, which
            // gives ProductClassid0 = "3" and ProductClassid1 = "7 ". Only the blank test trims;
            // the bound value keeps its spaces.
            string[] sj = ids.Split(',');
            // index counts only the accepted ids, so the parameter names stay consecutive even
            // when blank pieces are skipped.
            int index = 0;
            foreach (string s in sj)
            {
                if (s.Trim().Length > 0)
                {
                    db.AddInParam("ProductClassid" + index, s);
                    sb.Append(@"insert into EcShopProductClass ([ProductClassid]) values(@ProductClassid" + index + @");");
                    index++;
                }
            }
            // An empty or all-blank ids string still runs the delete, which leaves the selection
            // empty.
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// Asks the remote service to reset product classes for the given ids. The service is
        /// configured from the first shop row, and the method reports success when the reply's
        /// first Status element reads "1".
        /// </summary>
        public bool ResetProductClass(string ids)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            // With no shopid, GetShopInfo reads the top EcShops row. When there are no shop rows
            // it returns null, and that null is what EcsServices receives.
            ShopInfo si = this.GetShopInfo(db, null);
            IEcsServices ecService = new EcsServices(si);    //定义service接口
            string result = ecService.ResetProductClass(ids);
            // The reply must be well-formed XML with at least one Status element. Otherwise
            // XElement.Parse or First throws, and the exception reaches the caller unhandled.
            XElement xEle = XElement.Parse(result);
            return xEle.Descendants("Status").First().Value == "1";
        }

        /// <summary>
        /// Uses the same delete-then-insert batch as SaveSelectProductClass, applied to
        /// EcShopStockBranch with parameters stockbranchid0, stockbranchid1 and so on. An all-blank
        /// string just empties the table.
        /// </summary>
        public bool SaveSelectProductStockBranch(string ids)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            StringBuilder sb = new StringBuilder();
            sb.Append(@"delete from EcShopStockBranch;");
            string[] sj = ids.Split(',');
            int index = 0;
            foreach (string s in sj)
            {
                if (s.Trim().Length > 0)
                {
                    db.AddInParam("stockbranchid" + index, s);
                    sb.Append(@"insert into EcShopStockBranch ([stockbranchid]) values(@stockbranchid" + index + @");");
                    index++;
                }
            }
            return db.ExecSQL(sb.ToString());
        }

        /// <summary>
        /// Saves a shop's settings. Every ShopInfo field is bound as a parameter, then one T-SQL
        /// batch updates a row when any shop already uses this appkey and inserts a new row
        /// otherwise. Failures are logged and rethrown as a new Exception that carries only the
        /// message.
        /// </summary>
        public bool EditShop(ShopInfo si)
        {
            try
            {
                IDataBase db = DatabaseContext.GetSoftDB();
                db.AddInParam("appkey", si.AppKey);
                db.AddInParam("appsecret", si.AppSecret);
                db.AddInParam("shopcode", si.ShopCode);
                db.AddInParam("shopname", si.ShopName);
                db.AddInParam("shopurl", si.ShopUrl);
                db.AddInParam("btypeid", si.BtypeID);
                db.AddInParam("etypeid", si.EtypeID);
                db.AddInParam("ktypeid", si.KtypeID);
                db.AddInParam("stypeid", si.StypeID);
                db.AddInParam("dtypeid", si.DtypeID);
                db.AddInParam("shopid", si.shopid);
                db.AddInParam("downorderstatus1", si.downorderstatus1);
                db.AddInParam("downorderstatus2", si.downorderstatus2);
                db.AddInParam("downorderstatus3", si.downorderstatus3);
                db.AddInParam("uploaduser", si.uploaduser);
                db.AddInParam("uploadsupply", si.uploadsupply);
                db.AddInParam("uploadcustomer", si.uploadcustomer);
                db.AddInParam("syncstocksmount", si.syncstocksmount);
                db.AddInParam("softordertype", si.softordertype);
                db.AddInParam("rewriteorder", si.rewriteorder);
                db.AddInParam("downloadorder", si.downloadorder);
                db.AddInParam("jingshouren", si.jingshouren);
                db.AddInParam("orderno", si.orderno);
                db.AddInParam("peisong", si.peisong);
                db.AddInParam("shouhuoren", si.shouhuoren);
                db.AddInParam("shouhuorenaddress", si.shouhuorenaddress);
                db.AddInParam("shouhuorenmobile", si.shouhuorenmobile);
                db.AddInParam("shouhuorentel", si.shouhuorentel);
                db.AddInParam("whichshop", si.whichshop);
                db.AddInParam("wuliufee", si.wuliufee);
                db.AddInParam("yundanhao", si.yundanhao);
                db.AddInParam("uploademployee", si.uploademployee);
                db.AddInParam("uploadproduct", si.uploadproduct);
                db.AddInParam("uploadstock", si.uploadstock);
                db.AddInParam("synccuxiaoprice", si.synccuxiaoprice);
                db.AddInParam("syncpricetrack", si.syncpricetrack);
                db.AddInParam("newcustomer", si.newcustomer);
                db.AddInParam("newcuxiaoprice", si.newcuxiaoprice);
                db.AddInParam("newemployee", si.newemployee);
                db.AddInParam("newpricetrack", si.newpricetrack);
                db.AddInParam("newproduct", si.newproduct);
                db.AddInParam("newstock", si.newstock);
                db.AddInParam("newstockmount", si.newstockmount);
                db.AddInParam("newsupply", si.newsupply);
                db.AddInParam("newuser", si.newuser);
                db.AddInParam("downyushoukuandan", si.downyushoukuandan);
                db.AddInParam("downloadtuihuodan", si.downloadtuihuodan);
                db.AddInParam("rebacktuihuodan", si.rebacktuihuodan);
                db.AddInParam("downloadtuikuandan", si.downloadtuikuandan);
                db.AddInParam("rebacktuikuandan", si.rebacktuikuandan);
                db.AddInParam("downloadhuanhuodan", si.downloadhuanhuodan);
                db.AddInParam("rebackhuanhuodan", si.rebackhuanhuodan);
                // Trim is called here, so a null productclassids throws and ends up in the catch
                // block. A ShopInfo loaded by GetShopInfo holds "" for a NULL column, so this call
                // succeeds for it.
                db.AddInParam("productclassids", si.productclassids.Trim());
                db.AddInParam("syncprice", si.syncprice);
                db.AddInParam("importordertax", si.importordertax);
                db.AddInParam("payname", si.payname);
                db.AddInParam("isUploadStype", si.isUploadStype);
                db.AddInParam("isUploadStypePrice", si.isUploadStypePrice);
                db.AddInParam("stockbranchids", si.StockBranchIDs);

                // The existence test looks up appkey, but the UPDATE filters on shopid. If the
                // appkey exists but no row has that shopid, no row changes and nothing is
                // inserted. The INSERT does not supply shopid at all.
                string sql =
@"
IF EXISTS ( SELECT TOP 1
                    1
            FROM    dbo.EcShops
            WHERE   appkey = @appkey ) 
    BEGIN
        UPDATE  EcShops
        SET     shopcode = @shopcode, shopname = @shopname, shopurl = @shopurl, appkey = @appkey, appsecret = @appsecret,
                etypeid = @etypeid, btypeid = @btypeid, ktypeid = @ktypeid, downorderstatus1 = @downorderstatus1,
                downorderstatus2 = @downorderstatus2, uploaduser = @uploaduser, uploadsupply = @uploadsupply,
                uploadcustomer = @uploadcustomer, syncstocksmount = @syncstocksmount, softordertype = @softordertype,
                rewriteorder = @rewriteorder, downloadorder = @downloadorder, jingshouren = @jingshouren,
                orderno = @orderno, peisong = @peisong, shouhuoren = @shouhuoren, shouhuorenaddress = @shouhuorenaddress,
                shouhuorenmobile = @shouhuorenmobile, shouhuorentel = @shouhuorentel, whichshop = @whichshop,
                wuliufee = @wuliufee, yundanhao = @yundanhao, uploademployee = @uploademployee,
                uploadproduct = @uploadproduct, uploadstock = @uploadstock, synccuxiaoprice = @synccuxiaoprice,
                syncpricetrack = @syncpricetrack, newcustomer = @newcustomer, newcuxiaoprice = @newcuxiaoprice,
                newemployee = @newemployee, newpricetrack = @newpricetrack, newstock = @newstock,
                newstockmount = @newstockmount, newsupply = @newsupply, newuser = @newuser, newproduct = @newproduct,
                downyushoukuandan = @downyushoukuandan, downloadtuihuodan = @downloadtuihuodan,
                rebacktuihuodan = @rebacktuihuodan, downloadtuikuandan = @downloadtuikuandan,
                rebacktuikuandan = @rebacktuikuandan, downloadhuanhuodan = @downloadhuanhuodan,
                rebackhuanhuodan = @rebackhuanhuodan, stypeid = @stypeid, dtypeid = @dtypeid,
                productclassids = @productclassids, syncprice = @syncprice, downorderstatus3 = @downorderstatus3,
                importordertax = @importordertax, payname = @payname, isUploadStypePrice = @isUploadStypePrice,
                isUploadStype = @isUploadStype, stockbranchids = @stockbranchids
        WHERE   shopid = @shopid
    END
ELSE 
    BEGIN
        INSERT  INTO EcShops ( shopcode, shopname, shopurl, appkey, appsecret, etypeid, btypeid, ktypeid,
                               downorderstatus1, downorderstatus2, uploaduser, uploadsupply, uploadcustomer,
                               syncstocksmount, softordertype, rewriteorder, downloadorder, jingshouren, orderno,
                               peisong, shouhuoren, shouhuorenaddress, shouhuorenmobile, shouhuorentel, whichshop,
                               wuliufee, yundanhao, uploademployee, uploadproduct, uploadstock, synccuxiaoprice,
                               syncpricetrack, newcustomer, newcuxiaoprice, newemployee, newpricetrack, newproduct,
                               newstock, newstockmount, newsupply, newuser, downyushoukuandan, downloadtuihuodan,
                               rebacktuihuodan, downloadtuikuandan, rebacktuikuandan, downloadhuanhuodan,
                               rebackhuanhuodan, stypeid, dtypeid, productclassids, syncprice, downorderstatus3,
                               importordertax, payname, isUploadStypePrice, isUploadStype, stockbranchids)
        VALUES  ( @shopcode, @shopname, @shopurl, @appkey, @appsecret, @etypeid, @btypeid, @ktypeid, @downorderstatus1,
                  @downorderstatus2, @uploaduser, @uploadsupply, @uploadcustomer, @syncstocksmount, @softordertype,
                  @rewriteorder, @downloadorder, @jingshouren, @orderno, @peisong, @shouhuoren, @shouhuorenaddress,
                  @shouhuorenmobile, @shouhuorentel, @whichshop, @wuliufee, @yundanhao, @uploademployee, @uploadproduct,
                  @uploadstock, @synccuxiaoprice, @syncpricetrack, @newcustomer, @newcuxiaoprice, @newemployee,
                  @newpricetrack, @newproduct, @newstock, @newstockmount, @newsupply, @newuser, @downyushoukuandan,
                  @downloadtuihuodan, @rebacktuihuodan, @downloadtuikuandan, @rebacktuikuandan, @downloadhuanhuodan,
                  @rebackhuanhuodan, @stypeid, @dtypeid, @productclassids, @syncprice, @downorderstatus3,
                  @importordertax, @payname, @isUploadStypePrice, @isUploadStype, @stockbranchids )
    END
";
                // Returns ExecSQL's boolean result for the whole batch; the UPDATE and INSERT
                // paths report the same way.
                return db.ExecSQL(sql);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "修改网店异常";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.OuterEntityHandle);
                // Throwing a new Exception keeps the message text but loses the original exception
                // type and stack trace.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds a ShopInfo from one EcShops row: the first row when shopid is null, otherwise the
        /// row with that id. Returns null when the query yields no table or no rows. Most columns
        /// are copied through ToString, so a NULL column becomes an empty string.
        /// </summary>
        public ShopInfo GetShopInfo(IDataBase db, string shopid = null)
        {
            ShopInfo si = new ShopInfo();
            // The shopid parameter is added even in the null case, where the query text never
            // references it.
            db.AddInParam("shopid", shopid);
            DataTable dt = null;
            if (shopid == null)
            {
                dt = db.GetDataTable("select top 1 * from EcShops");
            }
            else
            {
                dt = db.GetDataTable("select * from EcShops where shopid=@shopid");
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                si = null;
            }
            else
            {
                // shopid comes from the argument, not from the row. A lookup with shopid null
                // therefore leaves si.shopid null even though a row was found, and EcSql's UPDATE
                // filters on that value.
                si.shopid = shopid;
                DataRow r = dt.Rows[0];
                // Columns are read by name, so the table must contain each of them. A missing
                // column makes the DataRow indexer throw.
                si.AppKey = r["appkey"].ToString();
                si.AppSecret = r["appsecret"].ToString();
                si.BtypeID = r["btypeid"].ToString();
                si.EtypeID = r["etypeid"].ToString();
                si.KtypeID = r["ktypeid"].ToString();
                // A missing stypeid falls back to "00001". For example, a NULL column becomes ""
                // through ToString and takes this branch.
                if (ValidationHelper.IsNullOrEmpty(r["stypeid"].ToString()) || r["stypeid"].ToString() == "")
                {
                    si.StypeID = "00001";
                }
                else
                {
                    si.StypeID = r["stypeid"].ToString();
                }

                // dtypeid gets the same "00001" fallback as stypeid when its text is empty.
                if (ValidationHelper.IsNullOrEmpty(r["dtypeid"].ToString()) || r["dtypeid"].ToString() == "")
                {
                    si.DtypeID = "00001";
                }
                else
                {
                    si.DtypeID = r["dtypeid"].ToString();
                }
                si.ShopCode = r["shopcode"].ToString();
                si.ShopName = r["shopname"].ToString();
                si.ShopUrl = r["shopurl"].ToString();
                si.downorderstatus1 = r["downorderstatus1"].ToString();
                si.downorderstatus2 = r["downorderstatus2"].ToString();
                si.downorderstatus3 = r["downorderstatus3"].ToString();
                si.LastSyncTime = r["lastsynctime"].ToString();
                si.downloadorder = r["downloadorder"].ToString();
                si.rewriteorder = r["rewriteorder"].ToString();
                si.softordertype = r["softordertype"].ToString();
                si.syncstocksmount = r["syncstocksmount"].ToString();
                si.uploadcustomer = r["uploadcustomer"].ToString();
                si.uploadsupply = r["uploadsupply"].ToString();
                si.uploaduser = r["uploaduser"].ToString();
                si.jingshouren = r["jingshouren"].ToString();

                si.orderno = r["orderno"].ToString();
                si.peisong = r["peisong"].ToString();
                si.shouhuoren = r["shouhuoren"].ToString();
                si.shouhuorenaddress = r["shouhuorenaddress"].ToString();
                si.shouhuorenmobile = r["shouhuorenmobile"].ToString();
                si.shouhuorentel = r["shouhuorentel"].ToString();
                si.whichshop = r["whichshop"].ToString();
                si.wuliufee = r["wuliufee"].ToString();
                si.yundanhao = r["yundanhao"].ToString();
                si.uploademployee = r["uploademployee"].ToString();
                si.uploadproduct = r["uploadproduct"].ToString();
                si.uploadstock = r["uploadstock"].ToString();
                si.syncpricetrack = r["syncpricetrack"].ToString();
                si.synccuxiaoprice = r["synccuxiaoprice"].ToString();
                si.newuser = r["newuser"].ToString();
                si.newsupply = r["newsupply"].ToString();
                si.newstockmount = r["newstockmount"].ToString();
                si.newstock = r["newstock"].ToString();
                si.newproduct = r["newproduct"].ToString();
                si.newpricetrack = r["newpricetrack"].ToString();
                si.newemployee = r["newemployee"].ToString();
                si.newcuxiaoprice = r["newcuxiaoprice"].ToString();
                si.newcustomer = r["newcustomer"].ToString();
                si.downyushoukuandan = r["downyushoukuandan"].ToString();
                si.downloadtuihuodan = r["downloadtuihuodan"].ToString();
                si.rebacktuihuodan = r["rebacktuihuodan"].ToString();
                si.downloadtuikuandan = r["downloadtuikuandan"].ToString();
                si.rebacktuikuandan = r["rebacktuikuandan"].ToString();
                si.downloadhuanhuodan = r["downloadhuanhuodan"].ToString();
                si.rebackhuanhuodan = r["rebackhuanhuodan"].ToString();

                // These two fields map DBNull to "" explicitly, so EditShop's Trim on
                // productclassids always has a string to work on.
                si.productclassids = r["productclassids"] is DBNull ? "" : r["productclassids"].ToString();
                si.StockBranchIDs = r["stockbranchids"] is DBNull ? "" : r["stockbranchids"].ToString();

                si.syncprice = r["syncprice"].ToString();
                si.importordertax = r["importordertax"].ToString();
                si.payname = r["payname"].ToString();
                si.isUploadStype = r["isUploadStype"].ToString();
                si.isUploadStypePrice = r["isUploadStypePrice"].ToString();

                // userCount is optional. It is read only when the column exists, and NULL counts
                // as 0. A non-numeric value makes int.Parse throw.
                if (dt.Columns.Contains("userCount")) si.userCount = int.Parse(r["userCount"] is DBNull ? "0" : r["userCount"].ToString());

                // CustomerName is derived from the appkey and secret, so both must be assigned
                // before this line.
                si.CustomerName = CustomerCast.GetEnumByAppkey(si.AppKey, si.AppSecret);
                // PriceTrackSyncTime is optional and is copied only when the query result includes
                // that column.
                if (dt.Columns.Contains("PriceTrackSyncTime")) si.PriceTrackSyncTime = r["PriceTrackSyncTime"].ToString();
                if (dt.Columns.Contains("PriceTrackSyncTime")) si.PriceTanckIsSync = int.Parse(r["PriceTanckIsSync"].ToString());
            }
            return si;
        }

        /// <summary>
        /// Pages through EcShopSyncNotSucOrder, 18 rows per page, applying a Contains condition on
        /// orderid built from no. The total row and page counts come back through the out
        /// parameters from GetResultToTable.
        /// </summary>
        public DataTable GetNoSucOrders(string no, int pageCurrent, out int rowCount, out int pageCount)
        {
            IDataBase db = DatabaseContext.GetSoftDB();
            db.PageSize = 18;
            StringHelper st1 = new StringHelper();
            StringHelper st2 = new StringHelper();
            st1.Append(@" EcShopSyncNotSucOrder  ");
            // The column aliases are display captions (order number, description, order time), so
            // callers see these names instead of the raw column names.
            st2.Append(@" orderid as 订单编号,[description] as 说明,createtime as 下单时间 ");
            db.AddWhereByTextBox("orderid", no, Raldalin.Infrastructure.Utilities.QueryOperator.Contains);
            db.AddSelect(st1.ToString(), " orderid ");
            // Rows are sorted descending by createtime, so page 1 holds the newest records.
            db.SortColumnNames = "createtime desc ";
            db.ColumnNames = st2.ToString(); ;
            return db.GetResultToTable(pageCurrent, out rowCount, out pageCount);
        }

        /// <summary>
        /// For each goods item found in the product store by ProductNo, ensures an
        /// EcShopSyncUpLoadProducts row exists. A missing row is inserted with number and name; an
        /// existing one has its price set to 0. The stock-count and price tracking rows are then
        /// cleared. A null or empty list does nothing, and any exception is logged and swallowed,
        /// so items handled before the failure stay written.
        /// </summary>
        public void InsertEcShopSyncUpLoadProducts(List<GoodsInfo> liupdate, IDataBase db)
        {
            try
            {
                if (liupdate != null && liupdate.Count > 0)
                {
                    // A null db is replaced with a newly opened soft database, so callers may pass
                    // null.
                    if (db == null) db = DatabaseContext.GetSoftDB();
                    foreach (GoodsInfo gi in liupdate)
                    {
                        // Items with no matching product, or whose product has an empty ProductID,
                        // are skipped without any database write.
                        ProductInfo p = ECSyncFactory.GetProduct().GetProductInfo(db, gi.ProductNo);
                        if (p != null)
                        {
                            if (!ValidationHelper.IsNullOrEmpty(p.ProductID))
                            {
                                db.AddInParam("PtypeID", p.ProductID);
                                // The existence check binds the product store's ProductID. The
                                // insert and the later deletes bind gi.ProductID from the goods
                                // item.
                                DataTable dtTemp = db.GetDataTable("select * from EcShopSyncUpLoadProducts where PtypeID=@PtypeID ");
                                if (dtTemp.Rows.Count == 0)
                                {
                                    db.AddInParam("PtypeID", gi.ProductID);
                                    db.AddInParam("ProductNo", gi.ProductNo);
                                    db.AddInParam("ProductName", p.ProductName);

                                    string sSql = @"insert into EcShopSyncUpLoadProducts(PtypeID,ProductNo,ProductName)values(@PtypeID,@ProductNo,@ProductName)";
                                    db.ExecSQL(sSql);
                                }
                                else
                                {
                                    db.AddInParam("PtypeID", p.ProductID);
                                    // An existing row keeps all its other columns; only price is
                                    // reset, to 0.
                                    string sSql = @"update EcShopSyncUpLoadProducts set price=0 where PtypeID=@PtypeID";
                                    db.ExecSQL(sSql);
                                }
                                db.AddInParam("PtypeID", gi.ProductID);
                                // Both deletes run whether the row was just inserted or updated,
                                // in a single ExecSQL call.
                                db.ExecSQL("delete from  EcShopSyncProductStockCounts  where PtypeID=@PtypeID;delete from EcShopSyncUpLoadProductsPrice where PtypeID=@PtypeID");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之InsertEcShopSyncUpLoadProducts--InsertChanged出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.OuterEntityHandle);
            }
        }

        /// <summary>
        /// decimal.MaxValue is EcsServices.ChangeValuesByConfig's "no value" marker: stored as NULL
        /// </summary>
        private static object NoValueToNull(decimal price)
        {
            return price == decimal.MaxValue ? (object)DBNull.Value : price;
        }

        /// <summary>
        /// Applies the service's reply for an upload batch to the local tracking tables. The reply
        /// notsucbtypeids can take three shapes. Text containing "fail", or equal to "error",
        /// aborts with no writes. Text containing "ok|" carries a comma list of failed product ids
        /// after that marker. Any other text is parsed as XML holding one Product element per item,
        /// each with PTypeID, ProductNo and Status.
        /// </summary>
        public void SyncUploadProductsHelperInsertChanged(IDataBase db, List<ProductInfo> li, string notsucbtypeids,ShopInfo si=null)
        {
            // The batch upserts the product by PtypeID and removes it from the SyncDelete list so
            // it can be synced again. It also drops stock-count rows for this PtypeID whose
            // ProductNo differs from @ProductNos. Because @ProductNos is a single value, NOT IN
            // compares against that one number.
            string str = @"
                    IF(select COUNT(1) from EcShopSyncUpLoadProducts where PtypeID=@PtypeID)=0
                    BEGIN
	                    insert into EcShopSyncUpLoadProducts(PtypeID,ProductNo,ProductName,Unit,BigUnit,UnitRate,Price,PrePrice1,PrePrice2,PrePrice3,PrePrice4,PrePrice5,PrePrice6,
                                PrePrice7,PrePrice8,PrePrice9,PrePrice10,[Type],Area,BarCode,[Standard],BigUnit2,BigUnit3,UnitRate2,UnitRate3,MktPrice,MemberPrice,CostPrice,ColorIdList,SizeIdList,UploadTime,PyCode,batchDate)
                            values
                                (@PtypeID,@ProductNo,@ProductName,@Unit,@BigUnit,@UnitRate,@Price,@PrePrice1,@PrePrice2,@PrePrice3,@PrePrice4,@PrePrice5,@PrePrice6,
                                @PrePrice7,@PrePrice8,@PrePrice9,@PrePrice10,@Type,@Area,@BarCode,@Standard,@BigUnit2,@BigUnit3,@UnitRate2,@UnitRate3,@MktPrice,@MemberPrice,@CostPrice,@ColorIdList,@SizeIdList,getDate(),@PyCode,@batchDate)
                    END
                    ELSE
                    BEGIN
	                    update EcShopSyncUpLoadProducts set ProductName=@ProductName,Unit=@Unit,BigUnit=@BigUnit,UnitRate=@UnitRate,Price=@Price,PrePrice1=@PrePrice1,
                            PrePrice2=@PrePrice2,PrePrice3=@PrePrice3,PrePrice4=@PrePrice4,PrePrice5=@PrePrice5,PrePrice6=@PrePrice6,PrePrice7=@PrePrice7,PrePrice8=@PrePrice8,
                            PrePrice9=@PrePrice9,PrePrice10=@PrePrice10,Type=@Type,Area=@Area,BarCode=@BarCode,Standard=@Standard,BigUnit2=@BigUnit2,BigUnit3=@BigUnit3,
                            UnitRate2=@UnitRate2,UnitRate3=@UnitRate3,ProductNo=@ProductNo,MktPrice=@MktPrice,MemberPrice=@MemberPrice,CostPrice=@CostPrice,ColorIdList=@ColorIdList,SizeIdList=@SizeIdList,UploadTime=getDate(),PyCode=@PyCode,batchDate=@batchDate   where PtypeID=@PtypeID
                    END
                    delete from EcShopSyncUpLoadProducts_SyncDelete where  PtypeID=@PtypeID; --修正手动上传商品被删除后不会再次同步问题
                    delete from EcShopSyncProductStockCounts where PtypeID=@PtypeID and ProductNo not in(@ProductNos);   --用户修改了商品编号
                ";
            try
            {
                // The "fail" test is a substring match. Any text containing it, including XML,
                // counts as failure and nothing is written.
                if (notsucbtypeids.IndexOf("fail") >= 0 || notsucbtypeids.Equals("error"))
                {
                    // Returning here leaves every table unchanged for the whole product list.
                    return;
                }
                else if (notsucbtypeids.IndexOf("ok|") >= 0)
                {
                    // Example: "ok|1001,1002" becomes "1001,1002". "ok|" alone becomes empty,
                    // which counts every product as successful.
                    notsucbtypeids = notsucbtypeids.Replace("ok|", "");
                    List<ProductInfo> li_succ = new List<ProductInfo>();
                    List<ProductInfo> li_unSucc = new List<ProductInfo>();
                    // An empty failure list means every product in li is upserted and none is
                    // cleared.
                    if (ValidationHelper.IsNullOrEmpty(notsucbtypeids) || notsucbtypeids == "" || notsucbtypeids.Length == 0)
                    {
                        li_succ = li;
                    }
                    else
                    {
                        foreach (ProductInfo pi in li)
                        {
                            // An id lands in the unsuccessful list only as a whole id of the
                            // list, not when it is contained inside a longer failed id.
                            if (!SyncHelper.SyncUserHelper.ContainsId(notsucbtypeids, pi.ProductID))
                            {
                                li_succ.Add(pi);
                            }
                            else
                            {
                                li_unSucc.Add(pi);
                            }
                        }
                    }
                    if (li_succ != null)
                    {
                        if (li_succ.Count > 0)
                        {
                            // Each successful product runs the upsert batch in its own ExecSQL
                            // call. All parameters the batch references are added first.
                            foreach (ProductInfo pi in li_succ)
                            {
                                ProductInfo tempPi = pi;
                                db.AddInParam("ProductNos", "");
                                db.AddInParam("PtypeID", tempPi.ProductID);
                                db.AddInParam("ProductNo", tempPi.ProductNo);
                                // Text fields go through CheckSingleSpace and price fields through
                                // NoValueToNull before binding. ColorIdList, SizeIdList, PyCode
                                // and batchDate are bound unchanged.
                                db.AddInParam("ProductName", tempPi.ProductName.CheckSingleSpace());
                                db.AddInParam("Unit", tempPi.Unit.CheckSingleSpace());
                                db.AddInParam("BigUnit", tempPi.BigUnit.CheckSingleSpace());
                                db.AddInParam("BigUnit2", tempPi.BigUnit2.CheckSingleSpace());
                                db.AddInParam("BigUnit3", tempPi.BigUnit3.CheckSingleSpace());
                                db.AddInParam("UnitRate", tempPi.UnitRate.CheckSingleSpace());
                                db.AddInParam("UnitRate2", tempPi.UnitRate2.CheckSingleSpace());
                                db.AddInParam("UnitRate3", tempPi.UnitRate3.CheckSingleSpace());
                                db.AddInParam("Price",NoValueToNull(tempPi.Price));
                                db.AddInParam("PrePrice1", NoValueToNull(tempPi.PrePrice1));
                                db.AddInParam("PrePrice2", NoValueToNull(tempPi.PrePrice2));
                                db.AddInParam("PrePrice3", NoValueToNull(tempPi.PrePrice3));
                                db.AddInParam("PrePrice4", NoValueToNull(tempPi.PrePrice4));
                                db.AddInParam("PrePrice5", NoValueToNull(tempPi.PrePrice5));
                                db.AddInParam("PrePrice6", NoValueToNull(tempPi.PrePrice6));
                                db.AddInParam("PrePrice7", NoValueToNull(tempPi.PrePrice7));
                                db.AddInParam("PrePrice8", NoValueToNull(tempPi.PrePrice8));
                                db.AddInParam("PrePrice9",NoValueToNull(tempPi.PrePrice9));
                                db.AddInParam("PrePrice10",NoValueToNull(tempPi.PrePrice10));
                                db.AddInParam("Type", tempPi.Type.CheckSingleSpace());
                                db.AddInParam("Area", tempPi.Area.CheckSingleSpace());
                                db.AddInParam("BarCode", tempPi.BarCode.CheckSingleSpace());
                                db.AddInParam("Standard", tempPi.Standard.CheckSingleSpace());
                                db.AddInParam("MktPrice",NoValueToNull(tempPi.MktPrice));
                                db.AddInParam("MemberPrice",NoValueToNull(tempPi.MemberPrice));
                                db.AddInParam("CostPrice",NoValueToNull(tempPi.CostPrice));
                                db.AddInParam("ColorIdList", tempPi.ColorIdList);
                                db.AddInParam("SizeIdList", tempPi.SizeIdList);
                                db.AddInParam("ProductNos", tempPi.ProductNo);
                                db.AddInParam("PyCode", tempPi.PYCode);
                                db.AddInParam("batchDate", tempPi.batchDate);
                                db.ExecSQL(str);
                            }
                        }
                    }
                    if (li_unSucc != null)
                    {
                        if (li_unSucc.Count > 0)
                        {
                            // Rejected products lose their upload, stock-count and price rows.
                            // When the shop's uploadproduct setting is "0", the id is also
                            // recorded in EcShopSyncUpLoadProducts_SyncDelete. Without a ShopInfo,
                            // that record is never written.
                            foreach (ProductInfo pi in li_unSucc)
                            {
                                ProductInfo tempPi = pi;
                                db.AddInParam("PtypeID", tempPi.ProductID);
                                db.AddInParam("ProductNo", tempPi.ProductNo);
                                string sqlTemp = "delete from  EcShopSyncUpLoadProducts where PtypeID=@PtypeID;delete from  EcShopSyncProductStockCounts  where PtypeID=@PtypeID;delete from EcShopSyncUpLoadProductsPrice where PtypeID=@PtypeID;";
                                if (si != null && si.uploadproduct == "0")
                                {
                                    sqlTemp += " insert into EcShopSyncUpLoadProducts_SyncDelete (PtypeID) values(@PtypeID);";
                                }
                                db.ExecSQL(sqlTemp);
                            }
                        }
                    }                    
                }
                else
                {
                    // In the XML branch, each Product node is matched to li by PTypeID. Status "1"
                    // upserts the product, status 2, 4 or 5 deletes its tracking rows, and any
                    // other status leaves it alone. A missing PTypeID, ProductNo or Status element
                    // makes Value throw, which ends the whole loop in the catch block.
                    var xDoc = XDocument.Parse(notsucbtypeids);
                    var prouductNode = xDoc.Descendants("Product");
                    foreach (var pNode in prouductNode)
                    {
                        var pTypeid = pNode.Element("PTypeID").Value;
                        var pNo = pNode.Element("ProductNo").Value;
                        var proInfo = li.FirstOrDefault(x => x.ProductID == pTypeid);
                        var status = pNode.Element("Status").Value;
                        if (status == "1")
                        {
                            // A Status "1" node whose PTypeID matches no product in li is skipped.
                            if (proInfo != null)
                            {
                                db.AddInParam("PtypeID", proInfo.ProductID);
                                db.AddInParam("ProductNo", proInfo.ProductNo);
                                db.AddInParam("ProductName", proInfo.ProductName.CheckSingleSpace());
                                db.AddInParam("Unit", proInfo.Unit.CheckSingleSpace());
                                db.AddInParam("BigUnit", proInfo.BigUnit.CheckSingleSpace());
                                db.AddInParam("BigUnit2", proInfo.BigUnit2.CheckSingleSpace());
                                db.AddInParam("BigUnit3", proInfo.BigUnit3.CheckSingleSpace());
                                db.AddInParam("UnitRate", proInfo.UnitRate.CheckSingleSpace());
                                db.AddInParam("UnitRate2", proInfo.UnitRate2.CheckSingleSpace());
                                db.AddInParam("UnitRate3", proInfo.UnitRate3.CheckSingleSpace());
                                db.AddInParam("Price", NoValueToNull(proInfo.Price));
                                db.AddInParam("PrePrice1", NoValueToNull(proInfo.PrePrice1));
                                db.AddInParam("PrePrice2", NoValueToNull(proInfo.PrePrice2));
                                db.AddInParam("PrePrice3", NoValueToNull(proInfo.PrePrice3));
                                db.AddInParam("PrePrice4", NoValueToNull(proInfo.PrePrice4));
                                db.AddInParam("PrePrice5", NoValueToNull(proInfo.PrePrice5));
                                db.AddInParam("PrePrice6", NoValueToNull(proInfo.PrePrice6));
                                db.AddInParam("PrePrice7", NoValueToNull(proInfo.PrePrice7));
                                db.AddInParam("PrePrice8", NoValueToNull(proInfo.PrePrice8));
                                db.AddInParam("PrePrice9", NoValueToNull(proInfo.PrePrice9));
                                db.AddInParam("PrePrice10", NoValueToNull(proInfo.PrePrice10));
                                db.AddInParam("Type", proInfo.Type.CheckSingleSpace());
                                db.AddInParam("Area", proInfo.Area.CheckSingleSpace());
                                db.AddInParam("BarCode", proInfo.BarCode.CheckSingleSpace());
                                db.AddInParam("Standard", proInfo.Standard.CheckSingleSpace());
                                db.AddInParam("MktPrice", NoValueToNull(proInfo.MktPrice));
                                db.AddInParam("MemberPrice", NoValueToNull(proInfo.MemberPrice));
                                db.AddInParam("CostPrice", NoValueToNull(proInfo.CostPrice));
                                db.AddInParam("ColorIdList", proInfo.ColorIdList);
                                db.AddInParam("SizeIdList", proInfo.SizeIdList);
                                // Here @ProductNos comes from the reply's ProductNo, not from the
                                // local product. Stock rows stored under any other number for this
                                // PtypeID are removed.
                                db.AddInParam("ProductNos", pNo);
                                db.AddInParam("PyCode", proInfo.PYCode);
                                db.AddInParam("batchDate", proInfo.batchDate);                               
                                db.ExecSQL(str);
                            }
                        }
                        else if (status == "2" || status == "4" || status == "5")
                        {
                            db.AddInParam("PtypeID", proInfo.ProductID);
                            db.AddInParam("ProductNo", proInfo.ProductNo);
                            // Runs the same cleanup as the ok| branch uses for rejected ids,
                            // including the optional SyncDelete record when uploadproduct is "0".
                            string sqlTemp = @"
                            DELETE  FROM EcShopSyncUpLoadProducts WHERE  PtypeID = @PtypeID;
                            DELETE  FROM EcShopSyncProductStockCounts WHERE  PtypeID = @PtypeID;
                            DELETE  FROM EcShopSyncUpLoadProductsPrice WHERE  PtypeID = @PtypeID;";
                            if (si != null && si.uploadproduct == "0")
                            {
                                sqlTemp += " insert into EcShopSyncUpLoadProducts_SyncDelete (PtypeID) values(@PtypeID);";
                            }
                            db.ExecSQL(sqlTemp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed. Products handled before it keep their
                // changes, and the remaining products are not processed.
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncUploadProductsHelper--InsertChanged出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.OuterEntityHandle);
            }
        }

        /// <summary>
        /// Applies an XML price-upload reply to EcShopSyncUpLoadProductsPrice. When the product row
        /// exists in EcShopSyncUpLoadProducts, the prices are mirrored there too. Each product in
        /// li is looked up in the reply by PTypeID: status 1 upserts its prices and status 5
        /// deletes its tracking rows. Any other status, including 0 for a product absent from the
        /// reply, is left alone.
        /// </summary>
        public void SyncPriceHelperInsertChanged(IDataBase db, List<ProductInfo> li, string notsucbtypeids,ShopInfo si=null)
        {
            // string.Format fills {0} with an optional extra filter. When the filter is set, rows
            // match on PtypeID and ProductNo together; when it is empty, PtypeID alone identifies
            // the row. Either way, an existing products row also receives the same prices plus the
            // current number and name.
            string str = @"
                            IF(select count(1) from EcShopSyncUpLoadProductsPrice where PtypeID=@PtypeID {0})=0
                            BEGIN
                                insert into EcShopSyncUpLoadProductsPrice(PtypeID,ProductNo,ProductName,Price,PrePrice1,PrePrice2,PrePrice3,PrePrice4,PrePrice5,PrePrice6,PrePrice7,PrePrice8,PrePrice9,PrePrice10,MktPrice,MemberPrice,CostPrice)
                                values(@PtypeID,@ProductNo,@ProductName,@Price,@PrePrice1,@PrePrice2,@PrePrice3,@PrePrice4,@PrePrice5,@PrePrice6,@PrePrice7,@PrePrice8,@PrePrice9,@PrePrice10,@MktPrice,@MemberPrice,@CostPrice);
                                IF(SELECT COUNT(1)FROM EcShopSyncUpLoadProducts WHERE  PtypeID=@PtypeID {0})>0
                                BEGIN
	                                UPDATE EcShopSyncUpLoadProducts SET ProductNo = @ProductNo,ProductName=@ProductName,Price=@Price,PrePrice1=@PrePrice1,PrePrice2=@PrePrice2,
                                    PrePrice3=@PrePrice3,PrePrice4=@PrePrice4,PrePrice5=@PrePrice5,PrePrice6=@PrePrice6,PrePrice7=@PrePrice7,PrePrice8=@PrePrice8,PrePrice9=@PrePrice9,
                                    PrePrice10=@PrePrice10,MktPrice=@MktPrice,MemberPrice=@MemberPrice,CostPrice=@CostPrice  WHERE  PtypeID=@PtypeID {0}
                                END
                            END
                            ELSE
                            BEGIN
                                update EcShopSyncUpLoadProductsPrice set ProductName=@ProductName,Price=@Price,PrePrice1=@PrePrice1,PrePrice2=@PrePrice2,PrePrice3=@PrePrice3,
                                PrePrice4=@PrePrice4,PrePrice5=@PrePrice5,PrePrice6=@PrePrice6,PrePrice7=@PrePrice7,PrePrice8=@PrePrice8,PrePrice9=@PrePrice9,PrePrice10=@PrePrice10
                                ,MktPrice=@MktPrice,MemberPrice=@MemberPrice,CostPrice=@CostPrice
                                where PtypeID=@PtypeID {0};
                                IF(SELECT COUNT(1)FROM EcShopSyncUpLoadProducts WHERE  PtypeID=@PtypeID {0})>0
                                BEGIN
	                                UPDATE EcShopSyncUpLoadProducts SET ProductNo = @ProductNo,ProductName=@ProductName,Price=@Price,PrePrice1=@PrePrice1,PrePrice2=@PrePrice2,
                                    PrePrice3=@PrePrice3,PrePrice4=@PrePrice4,PrePrice5=@PrePrice5,PrePrice6=@PrePrice6,PrePrice7=@PrePrice7,PrePrice8=@PrePrice8,PrePrice9=@PrePrice9,
                                    PrePrice10=@PrePrice10,MktPrice=@MktPrice,MemberPrice=@MemberPrice,CostPrice=@CostPrice  WHERE  PtypeID=@PtypeID {0}
                                END
                            END";
            try
            {
                string where = "";
                string version = WebConfigHelper.GetVersion();
                // A version string containing "FZ_" switches matching to PtypeID plus ProductNo,
                // so one PtypeID can hold a separate price row for each product number.
                if (version.Contains("FZ_"))
                {
                    where = " and ProductNo=@ProductNo";
                }
                // A reply that is not XML makes LoadXml throw. The catch block logs it, and no
                // product is processed.
                var resultxml = new XmlDocument();
                resultxml.LoadXml(notsucbtypeids);
                foreach (ProductInfo p in li)
                {
                    var status = GetStatusByPtypeID(p.ProductID, resultxml);
                    if (status == 1)
                    {
                        db.AddInParam("PtypeID", p.ProductID);
                        db.AddInParam("ProductNo", p.ProductNo);
                        db.AddInParam("ProductName", p.ProductName);
                        // Prices here are bound directly, without the NoValueToNull conversion
                        // used by the upload helper.
                        db.AddInParam("Price", p.Price);
                        db.AddInParam("PrePrice1", p.PrePrice1);
                        db.AddInParam("PrePrice2", p.PrePrice2);
                        db.AddInParam("PrePrice3", p.PrePrice3);
                        db.AddInParam("PrePrice4", p.PrePrice4);
                        db.AddInParam("PrePrice5", p.PrePrice5);
                        db.AddInParam("PrePrice6", p.PrePrice6);
                        db.AddInParam("PrePrice7", p.PrePrice7);
                        db.AddInParam("PrePrice8", p.PrePrice8);
                        db.AddInParam("PrePrice9", p.PrePrice9);
                        db.AddInParam("PrePrice10", p.PrePrice10);
                        db.AddInParam("MktPrice", p.MktPrice);
                        db.AddInParam("MemberPrice", p.MemberPrice);
                        db.AddInParam("CostPrice", p.CostPrice);
                        // The filter is formatted in for each product. The batch contains no other
                        // braces, so string.Format changes only the {0} slots.
                        var sql = string.Format(str, where);
                        db.ExecSQL(sql);
                    }
                    else if (status == 5)
                    {
                        db.AddInParam("PtypeID", p.ProductID);
                        db.AddInParam("ProductNo", p.ProductNo);
                        // Status 5 removes the upload and price rows using the same optional
                        // ProductNo filter. The SyncDelete insert is appended before formatting
                        // but contains no {0}, so formatting leaves it unchanged.
                        var sql = @"delete from  EcShopSyncUpLoadProducts where PtypeID=@PtypeID {0};delete from EcShopSyncUpLoadProductsPrice where PtypeID=@PtypeID {0};";
                        if (si != null && si.uploadproduct == "0")
                        {
                            sql += " insert into EcShopSyncUpLoadProducts_SyncDelete (PtypeID) values(@PtypeID);";
                        }
                        db.ExecSQL(string.Format(sql, where));
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncPriceHelper--InsertChanged出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.OuterEntityHandle);
            }
        }

        /// <summary>
        /// Returns, as an int, the Status of the first Product node whose PTypeID equals ptypeid
        /// once both are trimmed, or 0 when no node matches. Example: PTypeID " 1001 " with Status
        /// "5" gives 5 for "1001". A matching node without Status also yields 0, while non-numeric
        /// Status text makes int.Parse throw.
        /// </summary>
        private int GetStatusByPtypeID(string ptypeid, XmlDocument resultxml)
        {
            int status = 0;
            // The XPath starts with //, so Products elements are found at any depth of the reply.
            var nodes = resultxml.SelectNodes("//Products/Product");
            foreach (XmlNode node in nodes)
            {
                var _ptypeid = node.SelectNodes("PTypeID").Count > 0 ? node.SelectNodes("PTypeID").Item(0).InnerText : "";
                var _status = node.SelectNodes("Status").Count > 0 ? node.SelectNodes("Status").Item(0).InnerText : "0";
                if (ptypeid.Trim() == _ptypeid.Trim())
                {
                    status = int.Parse(_status);
                    break;
                }
            }
            return status;
        }

        /// <summary>
        /// 删除商品
        /// </summary>
        /// <param name="ptypeids"></param>
        /// <returns></returns>
        public bool DeleteProductBySync(IDataBase db, string ptypeids)
        {
            // The comma-separated ids become parameters PtypeIDs0, PtypeIDs1 and so on, and their
            // placeholder list fills every IN (...). One batch then clears the products from
            // EcShopCXPrice, EcShopPriceTrack and the three sync tables.
            string inList = AddInListParams(db, "PtypeIDs", ptypeids);
            var sql = String.Format(@"
              delete from EcShopCXPrice where PtypeID in ({0});
	          delete from EcShopPriceTrack where PtypeID in ({0});
	          delete from EcShopSyncUpLoadProducts where PtypeID in ({0});
	          delete from EcShopSyncUpLoadProductsPrice where PtypeID in ({0});
              delete from EcShopSyncProductStockCounts where PtypeID in ({0});
            ", inList);
            return db.ExecSQL(sql);
        }

        private static string AddInListParams(IDataBase db, string name, string ids)
        {
            StringBuilder sb = new StringBuilder();
            int index = 0;
            foreach (string s in (ids ?? string.Empty).Split(','))
            {
                string v = s.Trim().Trim('\'').Trim();
                if (v.Length == 0) continue;
                db.AddInParam(name + index, v);
                // A comma goes before every placeholder except the first, so the result has no
                // leading or trailing separator.
                if (sb.Length > 0) sb.Append(',');
                sb.Append('@').Append(name).Append(index);
                index++;
            }
            return sb.ToString();
        }
      
        /// <summary>
        /// Deletes stock-count rows using position-paired ids: the i-th entry of pids goes with the
        /// i-th entry of kids. Example: pids "p1,p2" with kids "k1,k2" deletes the (p1,k1) and
        /// (p2,k2) rows in one batch, with parameters PtypeID0, KtypeID0, PtypeID1 and KtypeID1.
        /// </summary>
        public bool DeleteProductStockBySync(IDataBase db, string pids,string kids)
        {
            StringBuilder sb = new StringBuilder();
            string[] plist = pids.Split(',');
            string[] kidlist= kids.Split(',');
            for (int i = 0; i < plist.Length; i++)
            {
                db.AddInParam("PtypeID" + i, plist[i]);
                db.AddInParam("KtypeID" + i, kidlist[i]);
                sb.AppendFormat(@"
                    delete from EcShopSyncProductStockCounts where PtypeID =@PtypeID{0} and KtypeID=@KtypeID{0};
                ", i);
            }
            if (!ValidationHelper.IsNullOrEmpty(sb.ToString()))
            {
                return db.ExecSQL(sb.ToString());
            }            
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Runs the tempSQL text stored in rows of dt. With no reply document, every row's SQL
        /// runs. With a reply, only rows whose Number, with two fixed prefixes removed, appears as
        /// the OrderID of a Trade with Status "1" run. When no trade has that status, nothing runs
        /// at all.
        /// </summary>
        public void AddOrDelTempOrders(IDataBase db,DataTable dt,XDocument xDocResult)
        {
            List<string> queryResult = null;
            if (xDocResult != null) {
                // Every Trade must have Status and OrderID elements; otherwise Value throws while
                // ToList enumerates the query.
                Func<string, IEnumerable<string>> query = x => xDocResult.Descendants("Trade").Where(trade => trade.Element("Status").Value.Equals(x)).Select(trade => trade.Element("OrderID").Value);
                queryResult = query("1").ToList();
                if (queryResult.Count == 0) return;
            }
            string sql = string.Empty;
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Example: Number "366ec_A12" is compared as "A12". Replace removes the prefixes
                // wherever they occur in the text, not only at the start.
                if (xDocResult == null || queryResult.Contains(dt.Rows[i]["Number"].ToString().Replace("366ec_","").Replace("taobao_", "")))
                {
                    // The chosen SQL fragments are appended with no separator and executed
                    // together in one ExecSQL call.
                    sql += dt.Rows[i]["tempSQL"].ToString();
                }  
            }
            if (!ValidationHelper.IsNullOrEmpty(sql))
            {
                db.ExecSQL(sql);
            }
        }

        /// <summary>
        /// Processes the Goods elements in order and returns the last Status text seen. Status "0"
        /// marks the product for sync deletion, and any other numeric status links the product with
        /// its number and name. A non-numeric status stops processing at once and is returned. With
        /// no Goods elements the result is "".
        /// </summary>
        public string UpdateProductRelational(XElement goodsListEle)
        {
            string status = string.Empty;
            IDataBase db = DatabaseContext.GetSoftDB();

            foreach (XElement goodElement in goodsListEle.Elements("Goods"))
            {
                status = goodElement.Element("Status").Value;

                int _status = 0;
                if (int.TryParse(status, out _status))
                {
                    // The comparison is on text, so "00" parses as a number but is not "0" and
                    // goes to the relational branch.
                    if (status == "0")
                    {
                        string pTypeId = goodElement.Element("PTypeId").Value;
                        UpdateProductSyncDelete(db, pTypeId);
                    }
                    else
                    {
                        string productNo = goodElement.Element("ProductNo").Value;
                        string productName = goodElement.Element("ProductName").Value;
                        string pTypeId = goodElement.Element("PTypeId").Value;
                        UpdateProductRelational(db, productNo, productName, pTypeId);
                    }
                }
                else { 
                    return status;
                }
            }
            return status;
        }

        /// <summary>
        /// Marks the product as relationally linked. An existing upload row gets IsSetRelational =
        /// 1, a fixed price value and zeroed preprices; a missing row is inserted with number, name
        /// and the current time. Every stock-count, price, sync-delete, price-track and
        /// EcShopCXPrice row for the id is then removed. A blank pTypeId returns without any work.
        /// </summary>
        private void UpdateProductRelational(IDataBase db, string productNo, string productName,string pTypeId) {
            if (string.IsNullOrWhiteSpace(pTypeId)) return;

            ProductInfo productInfo = ECSyncFactory.GetProduct().GetProductInfo(db, productNo);
            db.AddInParam("PtypeID", pTypeId);
            db.AddInParam("ProductNo", productNo);
            db.AddInParam("ProductName", productName);
            // The UPDATE branch leaves ProductNo and ProductName as they were; only the INSERT
            // branch stores them.
            string sql = @"IF EXISTS ( SELECT TOP 1
                                    1
                            FROM    EcShopSyncUpLoadProducts
                            WHERE   PtypeID = @PtypeID ) 
                    BEGIN
                        UPDATE  EcShopSyncUpLoadProducts
                        SET     IsSetRelational =1,price=20160324,preprice1=0,preprice2=0,preprice3=0,preprice4=0,preprice5=0,
                                preprice6=0,preprice7=0,preprice8=0,preprice9=0,preprice10=0
                               
                        WHERE   PtypeID = @PtypeID;
                    END
                ELSE 
                    BEGIN
                        INSERT  INTO EcShopSyncUpLoadProducts ( PtypeID, ProductNo, ProductName, UploadTime, IsSetRelational )
                        VALUES  ( @PtypeID, @ProductNo, @ProductName, GETDATE(), 1 );
                    END
                delete from EcShopSyncProductStockCounts where PtypeID = @PtypeID;
                delete from EcShopSyncUpLoadProductsPrice where PtypeID = @PtypeID;
                delete from EcShopSyncUpLoadProducts_SyncDelete where PtypeID = @PtypeID;
                delete from EcShopPriceTrack where PtypeID = @PtypeID;
                delete from EcShopCXPrice where PtypeID = @PtypeID;
";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes the product's upload row and records its id in
        /// EcShopSyncUpLoadProducts_SyncDelete. The upload helper deletes that record again the
        /// next time the product is upserted. A blank id returns without any work.
        /// </summary>
        private void UpdateProductSyncDelete(IDataBase db, string PTypeId) {
            if (string.IsNullOrWhiteSpace(PTypeId)) return;
            db.AddInParam("PTypeId", PTypeId);
            string sql = @" delete from EcShopSyncUpLoadProducts where ptypeid=@PTypeId;
                   insert into EcShopSyncUpLoadProducts_SyncDelete(ptypeid) values (@PTypeId);

";
            db.ExecSQL(sql);
        }

        /// <summary>
        /// Clears the same five tables as DeleteProductBySync for the listed ids, with the ids
        /// parameterised the same way. Here EcShopSyncUpLoadProducts is deleted last.
        /// </summary>
        public bool CancelProductSpec(IDataBase db, string ptypeids)
        {
            string inList = AddInListParams(db, "PtypeIDs", ptypeids);
            var sql = String.Format(@"
                delete from EcShopSyncProductStockCounts where PtypeID in ({0});
                delete from EcShopSyncUpLoadProductsPrice where PtypeID in ({0});
                delete from EcShopPriceTrack where PtypeID in ({0});
                delete from EcShopCXPrice where PtypeID in ({0});
                delete from EcShopSyncUpLoadProducts where PtypeID in ({0});
            ", inList);
            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Removes one id from the sync-delete list, undoing the record written by
        /// UpdateProductSyncDelete and by the rejection paths of the sync helpers.
        /// </summary>
        public bool DeleteProducts_SyncDelete(IDataBase db,string ptypeid) {
            db.AddInParam("PTypeId", ptypeid);
            var sql = "delete from EcShopSyncUpLoadProducts_SyncDelete where PtypeID=@PTypeId";

            return db.ExecSQL(sql);
        }

        /// <summary>
        /// Deletes every shop row with this appkey and returns ExecSQL's boolean result as the text
        /// "True" or "False".
        /// </summary>
        public string DelShops(IDataBase db, string appkey)
        {
            db.AddInParam("appkey", appkey);
            string sql = "delete from EcShops where appkey=@appkey";
            return db.ExecSQL(sql).ToString();
           
        }
    }
}
