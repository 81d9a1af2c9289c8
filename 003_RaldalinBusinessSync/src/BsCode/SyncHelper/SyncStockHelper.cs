/*
 * Pushes local warehouse records and per-warehouse product stock counts to the shop service, then
 * writes the service's per-item answer back into local tables. TimeCallBack runs under _syncLocker
 * and loads the shop settings. It then uploads the warehouse list and the stock counts through
 * EcsServices, in two steps that each catch their own errors. Warehouse replies go to one of the
 * two SyncStockHelperInsertChanged overloads, chosen by whether the reply parses as XML;
 * stock-count replies go to SyncProductStockCountHelperInsertChanged. Accepted items are inserted
 * or updated and rejected ones are deleted, always through the IDataBase passed in, with values
 * added as named parameters before each statement.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml.Linq;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using System.Text;
using System.Linq;
using System.Xml;
using Raldalin.Business.SyncDo;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    public class SyncStockHelper : BaseSyncHelper
    {
        /// <param name="li">总的数据</param>
        /// <param name="notsucktypeids">推送上来的数据</param>
        public void SyncStockHelperInsertChanged(IDataBase db, List<KtypeInfo> li, string notsucktypeids)
        {
            // Applies a plain-text reply: a warehouse in li whose ID appears in notsucktypeids has
            // its EcShopStock row deleted, and every other one is inserted or updated there. sul
            // collects the accepted warehouses and fail collects the rejected ones.
            List<KtypeInfo> sul = new List<KtypeInfo>();
            List<KtypeInfo> fail = new List<KtypeInfo>();
            // An empty ID list takes the else branch, which accepts every warehouse.
            if (!notsucktypeids.IsNullOrEmpty() && notsucktypeids != "" && notsucktypeids.Length != 0)
            {
                foreach (KtypeInfo ki in li)
                {
                    // An ID counts as failed only as a whole ID of the list, not as part of a
                    // longer ID.
                    var result = SyncUserHelper.ContainsId(notsucktypeids, ki.KtypeID);
                    if (result)
                    {
                        fail.Add(ki);
                    }
                    else
                    {
                        sul.Add(ki);
                    }
                }
            }
            else
            {
                // sul becomes the same list object as li, not a copy, so adding to or removing
                // from sul would change the caller's list.
                sul = li;
            }

            if (sul != null && sul.Count > 0)
            {
                foreach (var ksk in sul)
                {
                    var sqlAus11 = "";
                    var sqlAus12 = "";
                    db.AddInParam("KtypeID", ksk.KtypeID);
                    // Whether a row already exists decides between insert and update; the lookup
                    // and the write are separate statements.
                    DataTable g = db.GetDataTable("select * from EcShopStock where KtypeID=@KtypeID");
                    if (g == null || g.Rows.Count == 0)
                    {
                        //插入
                        db.AddInParam("KtypeID", ksk.KtypeID);
                        db.AddInParam("KUserCode", ksk.KUserCode);
                        db.AddInParam("KFullName", ksk.KFullName);
                        // StypeID is written only when it has non-blank text. A blank value
                        // therefore never overwrites a stored StypeID on update, and the column is
                        // left out of the insert.
                        if (!string.IsNullOrEmpty(ksk.StypeID) && ksk.StypeID.Trim().Length > 0)
                        {
                            sqlAus11 = ",StypeID";
                            sqlAus12 = ",@StypeID";
                            db.AddInParam("StypeID", ksk.StypeID);
                        }
                        db.ExecSQL("insert into EcShopStock(KtypeID,KUserCode,KFullName" + sqlAus11 + ")values(@KtypeID,@KUserCode,@KFullName" + sqlAus12 + ")");
                    }
                    else
                    {
                        //更新
                        db.AddInParam("KtypeID", ksk.KtypeID);
                        db.AddInParam("KUserCode", ksk.KUserCode);
                        db.AddInParam("KFullName", ksk.KFullName);
                        if (!string.IsNullOrEmpty(ksk.StypeID) && ksk.StypeID.Trim().Length > 0)
                        {
                            sqlAus11 = ",StypeID=@StypeID";
                            db.AddInParam("StypeID", ksk.StypeID);
                        }
                        db.ExecSQL("update EcShopStock set KUserCode=@KUserCode,KFullName=@KFullName" + sqlAus11 + " where KtypeID=@KtypeID");
                    }
                }
            }
            // Rejected warehouses lose their EcShopStock row; for a warehouse without a row the
            // delete affects nothing.
            if (fail!=null&&fail.Count>0){
                foreach (var ksk in fail)
                {
                    db.AddInParam("KtypeID", ksk.KtypeID);
                    db.ExecSQL("delete from  EcShopStock where KtypeID=@KtypeID");
                }
            }
        }
        public void SyncStockHelperInsertChanged(IDataBase db, XDocument xDoc, List<KtypeInfo> kList)
        {
            // Applies an XML reply: each Stock element is matched to the KtypeInfo with the same
            // KTypeID, Status "1" means accepted, and all resulting statements are sent to the
            // database as one batch.
            var sb = new StringBuilder();
            // Join is an inner join, so Stock elements with no matching warehouse, and warehouses
            // the reply does not mention, produce no statement. A missing KTypeID or Status
            // element throws NullReferenceException when the loops below enumerate res, and
            // TimeCallBack logs it.
            var res = xDoc.Descendants("Stock")
                       .Join(kList,
                           x => x.Element("KTypeID").Value,
                           li => li.KtypeID,
                            (x, li) =>
                            new
                            {
                                list = li,
                                isSuc = x.Element("Status").Value == "1" ? true : false
                            });

            // One counter serves both loops, so every parameter name in the batch is unique. For
            // example, two accepted warehouses and one rejected warehouse use suffixes 0 and 1 for
            // the upserts and 2 for the delete.
            int paramIndex = 0;

            foreach (var si in res.Where(x => x.isSuc == true))
            {
                var sqlAus11 = "";
                var sqlAus12 = "";
                var sqlAus13 = "";
                int n = paramIndex++;

                db.AddInParam("KtypeID" + n, si.list.KtypeID);
                db.AddInParam("KUserCode" + n, si.list.KUserCode);
                db.AddInParam("KFullName" + n, si.list.KFullName);
                // Unlike the list overload, this check does not trim, so a whitespace-only StypeID
                // is still written.
                if (!string.IsNullOrEmpty(si.list.StypeID))
                {
                    sqlAus11 = ",StypeID";
                    sqlAus12 = ",@StypeID" + n;
                    sqlAus13 = ",StypeID=@StypeID" + n;
                    db.AddInParam("StypeID" + n, si.list.StypeID);
                }

                // Each accepted warehouse becomes an if-exists update, else insert, so the
                // existence test and the write run inside the same batch instead of as a separate
                // query.
                sb.AppendFormat("if exists(select * from EcShopStock where KtypeID=@KtypeID{0}) update EcShopStock set KUserCode=@KUserCode{0},KFullName=@KFullName{0}" + sqlAus13 + " where KtypeID=@KtypeID{0}; else insert into EcShopStock(KtypeID,KUserCode,KFullName" + sqlAus11 + ")values(@KtypeID{0},@KUserCode{0},@KFullName{0}" + sqlAus12 + ");", n);
            }
            foreach (var si in res.Where(x => x.isSuc == false))
            {
                int n = paramIndex++;
                db.AddInParam("KtypeID" + n, si.list.KtypeID);
                sb.AppendFormat("delete from EcShopStock where KtypeID=@KtypeID{0};", n);
            }
            // When no Stock element matched, the batch is empty and no database call is made.
            if (!string.IsNullOrEmpty(sb.ToString()))
            {
                db.ExecSQL(sb.ToString());
            }
        }

        /// <summary>
        /// Each call removes the count rows whose warehouse no longer appears in GoodsStocks for
        /// the row's product, for at most 10 distinct warehouses, so a large backlog is cleared
        /// over several calls. Rows of other products in those warehouses stay.
        /// </summary>
        protected void DelMoreData(IDataBase db)
        {
            // The inner query picks up to 10 warehouse IDs that have at least one row whose
            // product has no GoodsStocks entry in that warehouse. The outer NOT IN then limits the
            // delete, within those warehouses, to exactly such rows.
            var sql = @"delete  FROM [EcShopSyncProductStockCounts] WHERE  ktypeid  IN
  (SELECT DISTINCT top 10 e.[KtypeID] FROM [EcShopSyncProductStockCounts] e WHERE e.ktypeid NOT IN
  (select DISTINCT sg.ktypeid from  GoodsStocks sg where sg.ptypeid=e.ptypeid group by sg.ktypeid))
  AND ktypeid NOT IN (select sg.ktypeid from GoodsStocks sg where sg.ptypeid=[EcShopSyncProductStockCounts].ptypeid)";

            db.ExecSQL(sql);

        }


        public void SyncProductStockCountHelperInsertChanged(IDataBase db, List<GoodsInfo> li, string webResult, ShopInfo si)
        {
            // The reply must be XML; a parse error propagates to TimeCallBack's stock-count catch,
            // where it is logged.
            var xDoc = XDocument.Parse(webResult, LoadOptions.PreserveWhitespace);
            // p enables the '~' cut of product numbers for rejected items when the configured
            // version contains "FZ_".
            var p = WebConfigHelper.GetVersion().Contains("FZ_");

            foreach (var x in xDoc.Descendants("Goods"))
            {
                var model = new GoodsStockKey
                {
                    ptypeid = x.Element("PTypeID").Value,
                    productNo = x.Element("ProductNo").Value,
                    ktypeid = x.Element("KTypeID").Value
                };
                var isSuc = x.Element("Status").Value;
                //没有则不更新仓库
                var exists = li.Exists(l => l.ProductID.ToString() == model.ptypeid && l.ProductNo == model.productNo && l.KTypeID == model.ktypeid);
               
                if (exists)
                {
                    if (isSuc == "1")
                    {
                        StringBuilder sql = new StringBuilder();
                        string qty = x.Element("Qty").Value;
                        // A missing TempQty element becomes a single space, not null.
                        string tempQty = x.Element("TempQty") == null ? " " : x.Element("TempQty").Value;


                        db.AddInParam("PTypeID", model.ptypeid);
                        db.AddInParam("ProductNo", model.productNo);
                        db.AddInParam("KTypeID", model.ktypeid);
                        db.AddInParam("TempQty", tempQty);
                        db.AddInParam("KUserCode", x.Element("KUserCode").Value);
                        db.AddInParam("KFullName", x.Element("KFullName").Value);
                        // Qty is picked in this order: database null when CheckSingleSpace maps
                        // qty to DBNull.Value; TempQty converted by CheckSingleSpaceToDecimal when
                        // qty is empty or equals decimal.MaxValue as text; otherwise qty
                        // unchanged.
                        if (ValidationHelper.CheckSingleSpace(qty).Equals(DBNull.Value))
                        {
                            db.AddInParam("Qty", DBNull.Value);
                        }
                        else if (qty == "" || qty == decimal.MaxValue.ToString())
                        {
                            db.AddInParam("Qty", tempQty.CheckSingleSpaceToDecimal());
                        }
                        else
                        {
                            db.AddInParam("Qty", qty);
                        }

                        // A new row stores the warehouse code and name with a null ProductName. An
                        // existing row only has Qty replaced, falling back to @TempQty when @Qty
                        // is null, and keeps its stored KUserCode and KFullName.
                        sql.AppendFormat(@"
IF NOT EXISTS ( SELECT TOP 1 1 FROM EcShopSyncProductStockCounts WHERE PtypeID = @PtypeID AND KtypeID = @KtypeID and ProductNo=@ProductNo) 
BEGIN
    INSERT  INTO EcShopSyncProductStockCounts
            ( PtypeID ,
                ProductNo ,
                ProductName ,
                KtypeID ,
                KUserCode ,
                Qty ,
                KFullName
            )
    VALUES  ( @PtypeID ,
                @ProductNo ,
                null ,
                @KtypeID ,
                @KUserCode ,
                @Qty ,
                @KFullName
            )
END
ELSE 
    BEGIN
        UPDATE  EcShopSyncProductStockCounts
        SET     Qty =ISNULL(@Qty,@TempQty)
        WHERE   PtypeID = @PtypeID
                AND KtypeID = @KtypeID and ProductNo=@ProductNo
    END

");
                        db.ExecSQL(sql.ToString());
                    }
                    else
                    {
                        if (p)
                        {
                            // With p on, product number "A100~2" is cut to "A100" before the
                            // deletes, while the exists check above still used the full number.
                            int index = model.productNo.IndexOf('~');
                            if (index >= 0)
                            {
                                model.productNo = model.productNo.Substring(0, index);
                            }
                        }

                        db.AddInParam("PTypeID", model.ptypeid);
                        db.AddInParam("ProductNo", model.productNo);
                        db.AddInParam("KTypeID", model.ktypeid);

                        string sql;
                        // A rejected item leaves the upload list and loses its count row for this
                        // warehouse. When the shop's uploadproduct is "0", its product ID is also
                        // queued in EcShopSyncUpLoadProducts_SyncDelete.
                        sql = @"delete from  EcShopSyncUpLoadProducts where PTypeID=@PTypeID and ProductNo=@ProductNo;";
                        sql += "delete from EcShopSyncProductStockCounts where PtypeID=@PtypeID and KtypeID=@KTypeID and ProductNo=@ProductNo";
                        if (si != null && si.uploadproduct == "0")
                        {
                            sql += " insert into EcShopSyncUpLoadProducts_SyncDelete (PtypeID) values(@PtypeID);";
                        }

                        db.ExecSQL(sql);
                    }
                }
                else
                {
                    db.AddInParam("PTypeID", model.ptypeid);
                    db.AddInParam("ProductNo", model.productNo);
                    db.AddInParam("KTypeID", model.ktypeid);

                    string sql;
                    sql = @"delete from EcShopSyncProductStockCounts where PtypeID=@PtypeID and KtypeID=@KTypeID and ProductNo=@ProductNo";
                    db.ExecSQL(sql);
                }
            }
        }


        /// <summary>
        /// Returns the Status of the first Products/Product node whose trimmed PTypeID equals the
        /// trimmed ptypeid, or 0 when none matches. A product without a PTypeID child counts as ""
        /// and one without Status counts as "0"; a non-numeric Status makes int.Parse throw
        /// FormatException.
        /// </summary>
        private int GetStatusByPtypeID(string ptypeid, XmlDocument resultxml)
        {
            int status = 0;
            var products = resultxml.SelectNodes("//Products/Product");
            foreach (XmlNode product in products)
            {
                var ids = product.SelectNodes("PTypeID").Count > 0 ? product.SelectNodes("PTypeID").Item(0).InnerText : "";
                var sks = product.SelectNodes("Status").Count > 0 ? product.SelectNodes("Status").Item(0).InnerText : "0";
                if (ptypeid.Trim() == ids.Trim())
                {
                    status = int.Parse(sks);
                    break;
                }
            }
            return status;
        }



        /// <summary>
        /// Runs one sync pass under _syncLocker, so a second call waits until the running pass
        /// finishes. The warehouse and stock-count steps have their own catch blocks: a failure in
        /// the first is logged and the second still runs. The outer catch covers the database and
        /// shop lookups.
        /// </summary>
        public override void TimeCallBack(object obj)
        {
            lock (_syncLocker)
            {
                try
                {
                    IDataBase db = DatabaseContext.GetSoftDB();
                    if (db != null)
                    {
                        ShopInfo si = new RaldalinSqlDo().GetShopInfo(db);
                        if (si != null)
                        {
                            try
                            {
                                // Each step runs only when its shop flag is the string "1".
                                if (si.uploadstock == "1")
                                {
                                    List<KtypeInfo> kList = new List<KtypeInfo>();
                                   
                                    var config = ECSyncFactory.GetConfig();
                                    kList = config.Sync_Stock(db);
                                    if (kList != null && kList.Count > 0)
                                    {
                                        var result = new EcsServices(si).UpLoadStock(kList);

                                        XDocument xDoc = null;
                                        // An XML reply carries a status per warehouse. Otherwise a
                                        // reply containing "ok" is read as text in which the part
                                        // between the first and second '|' lists the rejected IDs;
                                        // "ok|X" passes "X". A reply with neither leaves the local
                                        // tables unchanged.
                                        if (XmlHelper.TryParse(result, out xDoc))
                                        {
                                            SyncStockHelperInsertChanged(db, xDoc, kList);
                                        }
                                        else if (result.Contains("ok"))
                                        {
                                            string[] arr = result.Split('|');
                                            if (arr.Length > 1)
                                            {
                                                SyncStockHelperInsertChanged(db, kList, arr[1]);
                                            }
                                            else
                                            {
                                                SyncStockHelperInsertChanged(db, kList, "");
                                            }
                                        }

                                    }
                                }
                            }
                            catch (Exception ex1)
                            {
                                ILog log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传仓库出错";
                                log.Content.AppendNewLine(ex1.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #region 商品库存数量
                            try {
                                if (si.syncstocksmount == "1")
                                {
                                    List<GoodsInfo> giList = new List<GoodsInfo>();

                                    var config = ECSyncFactory.GetProduct();

                                    giList = config.Sync_Counts(db, si);
                                    if (giList != null && giList.Count > 0)
                                    {
                                        // The raw reply is passed on unchanged;
                                        // SyncProductStockCountHelperInsertChanged parses it.
                                        var result = new EcsServices(si).UploadStorageDetails(giList);

                                        SyncProductStockCountHelperInsertChanged(db, giList, result, si);
                                    }
                                }
                            }
                            catch(Exception ex2)
                            {
                                ILog log = LogHelper.GetLogger();
                                log.Caption = "Winform服务之自动上传商品库存同步出错";
                                log.Content.AppendNewLine(ex2.Message);
                                log.WriteLog(LogType.Error);
                            }

                            #endregion
                        }
                    }
                    else
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Caption = "Winform服务之SyncStockHelper出错";
                        log.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        log.WriteLog(LogType.Debug);
                    }
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "Winform服务之SyncStockHelper出错";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
        }

        /// <summary>
        /// Holds the identity of one Goods element of the reply; productNo is a writable field so
        /// the "FZ_" branch can cut it in place.
        /// </summary>
        private sealed class GoodsStockKey
        {
            public string ptypeid;
            public string productNo;
            public string ktypeid;
        }
    }
}
