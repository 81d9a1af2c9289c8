/*
 * Runs a timed pass that pushes products, promotional prices, sale prices and deletions from the
 * local database to an online shop service, then brings the local sync tables in line with what
 * the service returns. TimeCallBack takes _syncLocker, gets the database, reads the shop settings
 * and runs each upload step inside its own try/catch, so one failing step is logged and the later
 * steps still run. The two InsertChanged helpers take the list that was sent and the list the
 * service returned: each returned row is inserted or updated locally, and each sent row with no
 * matching returned row is deleted. Every SQL call goes through one shared IDataBase, with its
 * parameters added by AddInParam right before each GetDataTable or ExecSQL call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;


namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 上传商品
    /// </summary>
    public class SyncUploadProductsHelper : BaseSyncHelper
    {
        /// <summary>
        /// 同步上传商品组策略InsertChanged
        /// </summary>
        public void SyncPriceTrackHelperInsertChanged(IDataBase db, List<PriceTrack> li, List<PriceTrack> retxml)
        {
            #region 遍历数据库原先已存在的商品是否和返回的临时表中存在的相同——然后有就修改商品，没有就删除掉数据库的已存在的商品,再后添加
            // Collects the sent entries that have no matching entry in the returned list; these
            // are the rows deleted in the last region.
            List<PriceTrack> li1 = new List<PriceTrack>();
            // With a null or empty returned list, every sent entry is marked for deletion; li1
            // then refers to the caller's list itself rather than a copy.
            if (retxml == null || retxml.Count == 0)
            {
                li1 = li;
            }
            else
            {
                foreach (var e in li)
                {
                    // Matches on BtypeID, PtypeID, Stypeid and UnitID, with a null or empty
                    // Stypeid on either side read as "00001". For example, a sent entry with
                    // Stypeid null and a returned entry with Stypeid "00001" and the same other
                    // keys count as a match, so the sent entry is kept.
                    if (retxml.Where(c => c.BtypeID == e.BtypeID && c.PtypeID == e.PtypeID && (string.IsNullOrEmpty(c.Stypeid) ? "00001" : c.Stypeid) == (string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid) && c.UnitID == e.UnitID).Count() == 0)
                    {
                        li1.Add(e);
                    }
                }
            }
            #endregion

            #region 修改已有的数据
            // Upserts each returned row: looks it up by its full key and inserts it when absent,
            // otherwise updates its price.
            if (retxml != null && retxml.Count > 0)
            {
                foreach (var e in retxml)
                {
                    // Each statement gets its own set of AddInParam calls made right before it;
                    // the names here must match the @ placeholders in the query below.
                    db.AddInParam("BtypeID", e.BtypeID);
                    db.AddInParam("PtypeID", e.PtypeID);
                    db.AddInParam("Stypeid", string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid);
                    db.AddInParam("UnitID", e.UnitID);
                    db.AddInParam("pusercode", e.ProductNo);
                    // The lookup key includes pusercode, mapped from ProductNo, in addition to the
                    // four keys used by the matching and delete steps.
                    DataTable dt = db.GetDataTable("select * from EcShopPriceTrack where pusercode=@pusercode and  PtypeID=@PtypeID and BtypeID=@BtypeID and Stypeid=@Stypeid and UnitID=@UnitID");
                    // A null table is handled the same as an empty result, so the row is inserted.
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        db.AddInParam("BtypeID", e.BtypeID);
                        db.AddInParam("PtypeID", e.PtypeID);
                        db.AddInParam("SalePrice", e.SalePrice);
                        db.AddInParam("PUserCode", e.ProductNo);
                        db.AddInParam("BUserCode", e.BUserCode);
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid);
                        db.AddInParam("UnitID", e.UnitID);
                        db.AddInParam("UnitName", e.UnitName);
                        db.AddInParam("UnitRate", e.UnitRate);
                        // Stypeid is stored with the same "00001" default used for matching, so
                        // later lookups and deletes on the defaulted value find this row.
                        db.ExecSQL(string.Format(@"
                        INSERT  INTO EcShopPriceTrack ( BtypeID, PtypeID, SalePrice, Stypeid, UnitID,
                                                        UnitName, UnitRate,PUserCode,BUserCode )
                        VALUES  ( @BtypeID, @PtypeID, @SalePrice, @Stypeid, @UnitID, @UnitName,
                                  @UnitRate,@PUserCode, @BUserCode)"));
                    }
                    else
                    {
                        db.AddInParam("BtypeID", e.BtypeID);
                        db.AddInParam("PtypeID", e.PtypeID);
                        db.AddInParam("SalePrice", e.SalePrice);
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid);
                        db.AddInParam("PUserCode", e.ProductNo);
                        db.AddInParam("BUserCode", e.BUserCode);
                        db.AddInParam("UnitID", e.UnitID);
                        db.AddInParam("UnitName", e.UnitName);
                        db.AddInParam("UnitRate", e.UnitRate);

                        // Only SalePrice changes on an existing row; UnitName, UnitRate and
                        // BUserCode keep the values from when the row was first inserted.
                        db.ExecSQL(string.Format(@"
                        UPDATE  EcShopPriceTrack
                        SET     SalePrice = @SalePrice
                        WHERE   PUserCode=@PUserCode and PtypeID = @PtypeID AND BtypeID = @BtypeID AND Stypeid = @Stypeid AND UnitID = @UnitID"));
                    }
                }
            }
            #endregion

            #region 删除没有的数据
            // Deletes the sent entries that the service did not return.
            if (li1 != null && li1.Count > 0)
            {
                foreach (var e in li1)
                {
                    db.AddInParam("PtypeID", e.PtypeID);
                    db.AddInParam("StypeID", string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid);
                    db.AddInParam("BtypeID", e.BtypeID);
                    db.AddInParam("UnitID", e.UnitID);
                    // The delete key has no PUserCode, so it removes every row with this PtypeID,
                    // BtypeID, Stypeid and UnitID, whatever its product code.
                    db.ExecSQL(string.Format(@"delete from  EcShopPriceTrack where  PtypeID=@PtypeID and BtypeID=@BtypeID and Stypeid=@StypeID and UnitID=@UnitID"));
                }
            }

            #endregion
        }

        /// <summary>
        /// 同步上传促销价格InsertChanged
        /// </summary>
        public void SyncCXPriceHelperInsertChanged(IDataBase db, List<CXPrice> li, List<CXPrice> retxml)
        {
            #region 遍历数据库原先已存在的商品是否和返回的临时表中存在的相同——然后有就修改商品，没有就删除掉数据库的已存在的商品,再后添加
            // Same reconciliation as for price tracks, but a promotional price is identified by
            // BtypeID, PtypeID, StartDate and EndDate.
            List<CXPrice> li1 = new List<CXPrice>();
            if (retxml == null || retxml.Count == 0)
            {
                // When the service returns nothing, all sent promotional prices are later deleted
                // from EcShopCXPrice.
                li1 = li;
            }
            else
            {
                foreach (var e in li)
                {
                    // Dates must be equal on both sides; a sent entry whose StartDate differs from
                    // every returned entry with the same BtypeID and PtypeID is deleted even if
                    // its EndDate matches.
                    if (retxml.Where(c => c.BtypeID == e.BtypeID && c.PtypeID == e.PtypeID && c.StartDate == e.StartDate && c.EndDate == e.EndDate).Count() == 0)
                    {
                      
                        li1.Add(e);
                    }
                }
            }
            #endregion

            #region 修改已有的数据
            if (retxml != null && retxml.Count > 0)
            {

                foreach (var e in retxml)
                {
                    db.AddInParam("BtypeID", e.BtypeID);
                    db.AddInParam("PtypeID", e.PtypeID);
                    db.AddInParam("StartDate", e.StartDate);
                    db.AddInParam("EndDate", e.EndDate);
                    // The lookup uses the same four keys as the matching step, so a row found here
                    // is the one the update below changes.
                    DataTable dt = db.GetDataTable("select * from EcShopCXPrice where PtypeID=@PtypeID and BtypeID=@BtypeID and StartDate=@StartDate and EndDate=@EndDate");
                    if (dt == null || dt.Rows.Count == 0)
                    {
                        db.AddInParam("BtypeID", e.BtypeID);
                        db.AddInParam("PtypeID", e.PtypeID);
                        db.AddInParam("StartDate", e.StartDate);
                        db.AddInParam("EndDate", e.EndDate);
                        db.AddInParam("PromotePrice", e.PromotePrice);
                        db.AddInParam("EtypeId", e.EtypeId);
                        db.AddInParam("KtypeId", e.KtypeId);
                        // EtypeId and KtypeId are written only on insert.
                        db.ExecSQL(string.Format(@"insert into EcShopCXPrice(BtypeID,PtypeID,StartDate,EndDate,PromotePrice,EtypeId,KtypeId)values(@BtypeID,@PtypeID,@StartDate,@EndDate,@PromotePrice,@EtypeId,@KtypeId)"));
                    }
                    else
                    {
                        db.AddInParam("BtypeID", e.BtypeID);
                        db.AddInParam("PtypeID", e.PtypeID);
                        db.AddInParam("StartDate", e.StartDate);
                        db.AddInParam("EndDate", e.EndDate);
                        db.AddInParam("PromotePrice", e.PromotePrice);
                        db.AddInParam("EtypeId", e.EtypeId);
                        db.AddInParam("KtypeId", e.KtypeId);
                        // Only PromotePrice is updated; EtypeId and KtypeId on an existing row
                        // stay as inserted.
                        db.ExecSQL(string.Format(@"update EcShopCXPrice set PromotePrice=@PromotePrice where PtypeID=@PtypeID and BtypeID=@BtypeID and StartDate=@StartDate and EndDate=@EndDate"));
                    }
                }
            }
            #endregion

            #region 删除没有的数据
            if (li1 != null && li1.Count > 0)
            {
                foreach (var e in li1)
                {
                    db.AddInParam("BtypeID", e.BtypeID);
                    db.AddInParam("PtypeID", e.PtypeID);
                    db.AddInParam("StartDate", e.StartDate);
                    db.AddInParam("EndDate", e.EndDate);
                    // Deletes by the same four keys used to match, so a returned row with the same
                    // keys is never removed here.
                    db.ExecSQL(string.Format(@"delete from  EcShopCXPrice where PtypeID=@PtypeID and BtypeID=@BtypeID and StartDate=@StartDate and EndDate=@EndDate"));
                }
            }

            #endregion
        }

        /// <summary>
        /// 同步已删除组策略DeleteChanged
        /// </summary>
        public void SyncPriceTrackHelperDeleteChanged(IDataBase db, List<PriceTrack> li)
        {
            // Any exception stops the loop at the failing item and is logged with its message
            // only; it is not passed back to the caller.
            try
            {
                if (li != null && li.Count > 0)
                {
                    foreach (PriceTrack item in li)
                    {
                        // A null or empty Stypeid is matched as "00001", the value it is stored with.
                        // UnitRate is also part of the match, so a row whose rate changed is not deleted.
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(item.Stypeid) ? "00001" : item.Stypeid);
                        db.AddInParam("BtypeID", item.BtypeID);
                        db.AddInParam("PtypeID", item.PtypeID);
                        db.AddInParam("UnitID", item.UnitID);
                        db.AddInParam("UnitRate", item.UnitRate);
                        db.ExecSQL("DELETE FROM EcShopPriceTrack WHERE Stypeid=@Stypeid AND btypeid=@BtypeID AND ptypeid=@PtypeID  AND UnitID=@UnitID AND UnitRate=@UnitRate;");
                    }
                }
            }
            catch (Exception ex)
            {
                var logs = LogHelper.GetLogger();
                logs.Caption = "Winform服务之SyncDeledPriceTrackHelper--DeleteChanged出错";
                logs.Content.AppendNewLine(ex.Message);
                logs.WriteLog(LogType.Error);
            }
        }
        /// <summary>
        /// 同步已删除商品DeleteChanged
        /// </summary>
        public void SyncDeledProductsHelperDeleteChanged(IDataBase db, List<ProductInfo> li, string resultxml)
        {
            try
            {
                // A null or malformed response makes Parse throw, so the catch below logs it and
                // no rows are deleted.
                XDocument doc = XDocument.Parse(resultxml);
                List<string> ptypeids = new List<string>();
                // Product elements are found at any depth. All IDs are collected before any delete
                // runs, so a Product element with no Status or PTypeID child throws here and
                // nothing is deleted.
                foreach (var element in doc.Descendants("Product"))
                {
                    // Only products whose Status text is exactly "1" are removed locally; any
                    // other value leaves that product's rows in place.
                    if (element.Element("Status").Value == "1")
                    {
                        var ptypeid = element.Element("PTypeID").Value;
                        ptypeids.Add(ptypeid);
                    }
                }
                foreach (var ptypeid in ptypeids)
                {
                    db.AddInParam("PtypeID", ptypeid);
                    // Clears the product from all three sync tables in one call, using the single
                    // PtypeID parameter for each statement.
                    db.ExecSQL(" delete from EcShopSyncUpLoadProducts where PtypeID=@PtypeID; delete from EcShopSyncProductStockCounts  where PtypeID=@PtypeID; delete from EcShopSyncUpLoadProductsPrice where PtypeID=@PtypeID;");
                }
            }
            catch (Exception ex)
            {
                var logs = LogHelper.GetLogger();
                logs.Caption = "Winform服务之SyncDeledProductsHelper--DeleteChanged出错";
                logs.Content.AppendNewLine(ex.Message);
                logs.WriteLog(LogType.Error);
            }
        }

        /// <summary>
        /// Holds _syncLocker for the whole pass, so a second call waits until the running pass ends
        /// instead of working on the same tables at the same time. The steps run in this order:
        /// product upload or deleted-product sync, promotional prices, sale prices, then deleted
        /// products.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            lock (_syncLocker)
            {
                try
                {
                    // A null database skips the whole pass and is logged at Fatal level.
                    IDataBase db = DatabaseContext.GetSoftDB();
                    if (db != null)
                    {
                        //获取当前 网店参数
                        ShopInfo Mshop = new RaldalinSqlDo().GetShopInfo(db, null);
                        if (Mshop != null)
                        {
                            // The flag is compared as the string "1"; any other value, including
                            // null, takes the else path, which syncs deleted products through the
                            // same upload call instead of uploading changes.
                            if (Mshop.uploadproduct == "1")
                            {
                                try
                                {

                                    var product = ECSyncFactory.GetProduct();
                                    List<ProductInfo> ll = new List<ProductInfo>();
                                    ll = product.Sync_Products(db, Mshop);
                                    if (ll != null && ll.Count > 0)
                                    {
                                        string retxml = "";
                                        // Reconciliation is given copies made with ShallowCopy
                                        // before the upload call, rather than the list that is
                                        // passed to the upload service.
                                        List<ProductInfo> ll1 = new List<ProductInfo>();
                                        foreach (ProductInfo item in ll)
                                        {
                                            ProductInfo m = item;
                                            ll1.Add(m.ShallowCopy());
                                        }
                                        // The version string decides which upload call is made:
                                        // one containing "FZ_" uses FZUploadProducts, any other
                                        // uses UploadProductInfo.
                                        if (WebConfigHelper.GetVersion().Contains("FZ_"))
                                        {
                                            retxml = new EcsServices(Mshop).FZUploadProducts(ll);
                                        }
                                        else
                                        {
                                            retxml = new EcsServices(Mshop).UploadProductInfo(ll);
                                        }

                                        // The raw response string goes to reconciliation without
                                        // any fail check, unlike the price and deletion steps
                                        // below.
                                        new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(db, ll1, retxml, Mshop);
                                    }
                                }
                                catch (Exception exa)
                                {
                                    var logs = LogHelper.GetLogger();
                                    logs.Caption = "Winform服务之自动上传商品出错";
                                    logs.Content.AppendNewLine(exa.Message);
                                    logs.WriteLog(LogType.Error);
                                }
                            }
                            else
                            {
                                try
                                {
                                    var product = ECSyncFactory.GetProduct();
                                    List<ProductInfo> ll = new List<ProductInfo>();
                                    // In this path the same list is uploaded and reconciled,
                                    // without copies.
                                    ll = product.Sync_DelProducts_UnOpenSync(db, Mshop);
                                    if (ll != null && ll.Count > 0)
                                    {
                                        string retxml = "";
                                        if (WebConfigHelper.GetVersion().Contains("FZ_"))
                                        {
                                            retxml = new EcsServices(Mshop).FZUploadProducts(ll);
                                        }
                                        else
                                        {
                                            retxml = new EcsServices(Mshop).UploadProductInfo(ll);
                                        }

                                        // Errors here are logged under their own caption and do
                                        // not stop the promotional price step.
                                        new RaldalinSqlDo().SyncUploadProductsHelperInsertChanged(db, ll, retxml, Mshop);
                                    }
                                }
                                catch (Exception exa)
                                {
                                    var logs = LogHelper.GetLogger();
                                    logs.Caption = "Winform服务之未开启自动上传商品,同步已删除商品";
                                    logs.Content.AppendNewLine(exa.Message);
                                    logs.WriteLog(LogType.Error);
                                }
                            }

                            // Runs only when synccuxiaoprice is "1".
                            if (Mshop.synccuxiaoprice == "1")
                            {
                                try
                                {
                                    List<CXPrice> ll = new List<CXPrice>();
                                    var product = ECSyncFactory.GetProduct();
                                    ll = product.Sync_CXPrice(db, Mshop);
                                    if (ll != null && ll.Count > 0)
                                    {
                                        // The service returns a parsed list rather than XML; a
                                        // null or empty result makes the helper delete every sent
                                        // promotional price.
                                        List<CXPrice> retxml = new EcsServices(Mshop).UpLoadCXPrice(ll);
                                        SyncCXPriceHelperInsertChanged(db, ll, retxml);
                                    }
                                }
                                catch (Exception exa)
                                {
                                    var logs = LogHelper.GetLogger();
                                    logs.Caption = "Winform服务之自动促销价格出错";
                                    logs.Content.AppendNewLine(exa.Message);
                                    logs.WriteLog(LogType.Error);
                                }
                            }

                            // Runs only when syncprice is "1", independently of the product upload
                            // flag.
                            if (Mshop.syncprice == "1")
                            {
                                try
                                {
                                    var product = ECSyncFactory.GetProduct();
                                    List<ProductInfo> ll = new List<ProductInfo>();
                                    ll = product.Sync_Price(db, Mshop);
                                    
                                    if (ll != null && ll.Count > 0)
                                    {
                                        List<ProductInfo> ll1 = new List<ProductInfo>();
                                        foreach (ProductInfo item in ll)
                                        {
                                            ProductInfo m = item;
                                            ll1.Add(m.ShallowCopy());
                                        }
                                        // The copies in ll1 are taken before this call and are the
                                        // ones passed to reconciliation.
                                        string retxml = new EcsServices(Mshop).UploadProductPrice(ll);

                                        // Any response containing "fail" skips reconciliation. A
                                        // null response makes Contains throw, which the catch
                                        // below logs with its stack trace.
                                        if (!retxml.Contains("fail"))
                                        {
                                            new RaldalinSqlDo().SyncPriceHelperInsertChanged(db, ll1, retxml, Mshop);
                                        }
                                    }
                                }
                                catch (Exception exa)
                                {
                                    var logs = LogHelper.GetLogger();
                                    logs.Caption = "Winform服务之自动上传商品价格出错";
                                    logs.Content.AppendNewLine(exa.Message);
                                    logs.Content.AppendNewLine(exa.StackTrace);
                                    logs.WriteLog(LogType.Error);
                                }
                            }

                            // This step has no flag and runs on every pass where the shop settings
                            // were read.
                            try
                            {
                                //思路：获取网店已删除了的积分商品和同步上传商品从数据库——然后上传到网店临时表——而后再返回成功失败——执行相应的操作
                                List<ProductInfo> li = new List<ProductInfo>();
                                var product = ECSyncFactory.GetProduct();
                                li = product.Sync_DelProducts(db, Mshop);//获取已删除的积分商品和同步上传商品
                                if (li != null && li.Count > 0)
                                {
                                    string resultxml = new EcsServices(Mshop).DeleteProducts(li);//上传商品至网店进临时表
                                    // Here only a response equal to "fail" is rejected; any other
                                    // text is parsed by SyncDeledProductsHelperDeleteChanged.
                                    if (resultxml != "fail")
                                    {
                                        // Local rows are removed only for the products the
                                        // response marks with Status "1".
                                        SyncDeledProductsHelperDeleteChanged(db, li, resultxml);
                                    }
                                }
                            }
                            catch (Exception exa)
                            {
                                var logs = LogHelper.GetLogger();
                                logs.Caption = "Winform服务之临时表里删除网店已经下架了的商品出错";
                                logs.Content.AppendNewLine(exa.Message);
                                logs.WriteLog(LogType.Error);
                            }
                        }
                    }
                    else
                    {
                        // Logged at Fatal level, unlike the Error level used for failures inside
                        // the steps.
                        var logs = LogHelper.GetLogger();
                        logs.Caption = "Winform服务之SyncUploadProductsHelper出错";
                        logs.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        logs.WriteLog(LogType.Fatal);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the steps, such as in GetSoftDB or GetShopInfo;
                    // each step's exceptions are caught by its own handler and do not reach here.
                    var logs = LogHelper.GetLogger();
                    logs.Caption = "Winform服务之SyncUploadProductsHelper出错";
                    logs.Content.AppendNewLine(ex.Message);
                    logs.WriteLog(LogType.Error);
                }
            }
        }
    }
}
