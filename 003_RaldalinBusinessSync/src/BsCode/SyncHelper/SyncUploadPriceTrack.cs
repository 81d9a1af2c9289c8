/*
 * Pushes local price-tracking records to the EC service and mirrors the results in the
 * EcShopPriceTrack table. Each timer tick queues two thread-pool jobs: one uploads pending records
 * in batches, and one sends records flagged as deleted. Both jobs share the static lock and busy
 * flags, so they never run their bodies at the same time. After each upload,
 * SyncPriceTrackHelperInsertChanged upserts the records the service returned and deletes the other
 * uploaded ones. After the delete call, SyncPriceTrackHelperDeleteChanged removes the returned
 * records.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;
using Raldalin.Models.Model;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 上传价格跟踪
    /// </summary>
    public class SyncUploadPriceTrack : BaseSyncHelper
    {
        #region 全局变量
        // 全局变量
        public static object _lck = new object();
        /// <summary>
        /// Static busy flag for the upload job, shared by every instance. It is read before taking
        /// the lock, so a tick that finds a job still running returns at once instead of queuing
        /// behind it.
        /// </summary>
        public static bool isSync = false;
        /// <summary>
        /// Busy flag for the deleted-records job. It is kept separate from isSync so that one job
        /// running does not make the other job skip its turn.
        /// </summary>
        public static bool isSync2 = false;
        #endregion

        #region 正式代码
        /// <summary>
        /// Timer entry point. It does nothing if either the database or the shop info is missing;
        /// otherwise it returns as soon as the two jobs are queued, without waiting for them.
        /// </summary>
        public override void TimeCallBack(Object obj)
        {
            IDataBase db = DatabaseContext.GetSoftDB();

            if (null == db)
            {
                return;
            }

            // The shop info read here is captured by both jobs. A change to the syncpricetrack
            // setting therefore takes effect from the next tick.
            ShopInfo si = new RaldalinSqlDo().GetShopInfo(db, null);
            if (null == si)
            {
                return;
            }

            //商品
            ThreadPool.QueueUserWorkItem(x =>
            {
                if (isSync)
                {
                    return;
                }
                // Both jobs lock the same object, so the delete job waits while an upload batch
                // loop is running, and the reverse.
                lock (_lck)
                {
                    if (si.syncpricetrack == "1")
                    {
                        // The flag is set only when syncing is enabled. When syncpricetrack is not
                        // "1", the job takes the lock and releases it without doing any work.
                        isSync = true;
                        try
                        {
                            List<PriceTrack> li = new List<PriceTrack>();
                            IProduct dal2 = ECSyncFactory.GetProduct();
                            li = dal2.Sync_PriceTrack(db, si);
                            // Keeps fetching and uploading batches until Sync_PriceTrack returns
                            // null or an empty list. One tick can therefore drain every pending
                            // record.
                            while (null != li && li.Count > 0)
                            {
                                List<PriceTrack> retxml = new EcsServices(si).UpLoadPriceTrack(li);
                                // Writes the service's answer back before the next fetch, so the
                                // next batch reflects the updated table.
                                SyncPriceTrackHelperInsertChanged(db, li, retxml);

                                Thread.Sleep(50);
                                li = dal2.Sync_PriceTrack(db, si);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Only the exception message is logged. The batch loop stops at the
                            // first failure, and the remaining records wait for a later tick.
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "Winform服务之自动上传价格跟踪出错";
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                    // Reset inside the lock on both the success path and the failure path, because
                    // the catch block does not rethrow.
                    isSync = false;
                }
            });

            //已删除商品
            ThreadPool.QueueUserWorkItem(x =>
            {
                if (isSync2)
                {
                    return;
                }
                lock (_lck)
                {
                    if (si.syncpricetrack == "1")
                    {
                        isSync2 = true;
                        try
                        {
                            List<PriceTrack> li = new List<PriceTrack>();
                            IProduct dal2 = ECSyncFactory.GetProduct();
                            li = dal2.Sync_DelPriceTrack(db, si);
                            // Unlike the upload job, this runs a single batch per tick, with no
                            // loop.
                            if (li != null && li.Count > 0)
                            {
                                // 已删除商品同步
                                List<PriceTrack> retxml = new EcsServices(si).DeletePriceTrack(li);
                                // Only the records returned by DeletePriceTrack are passed on. The
                                // originally fetched list is not used afterwards.
                                SyncPriceTrackHelperDeleteChanged(db, retxml);
                            }
                        }
                        catch (Exception ex)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "Winform服务之自动上传已删除价格跟踪出错";
                            log.Content.AppendNewLine(ex.Message);
                            log.WriteLog(LogType.Error);
                        }
                    }
                    // Reset in the same way as isSync, so the next tick can run the delete job
                    // again.
                    isSync2 = false;
                }
            });  
        }

        /// <summary>
        /// 价格跟踪数据库处理
        /// {经过上传成功后的数据} 上传成功返回的结果集 名为 li ，数据结构为List<PriceTracck>,
        /// 用途是根据上传的数据回写状态为已上传
        /// {没有上传过去的数据} 上传成功返回的结果集 名为 retxml， 数据结构为List<PriceTracck>，
        /// 用途是处理非ec端的数据，新增到Ec端的数据库中
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        /// <param name="retxml"></param>
        public void SyncPriceTrackHelperInsertChanged(IDataBase db, List<PriceTrack> li, List<PriceTrack> retxml)
        {
            // lics collects the uploaded records that the service did not return. Example:
            // uploading A, B and C with B returned gives lics = A, C. B is then inserted or
            // updated, and A and C are deleted.
            List<PriceTrack> lics = new List<PriceTrack>();
            if (retxml == null || retxml.Count == 0)
            {
                // When nothing is returned, lics is the same list as li, so every uploaded record
                // is deleted below.
                lics = li;
            }
            else
            {
                foreach (PriceTrack pricetrack in li)
                {
                    List<PriceTrack> dt = retxml;// 新增不同步的数据 
                    // A record counts as returned when BtypeID, PtypeID, Stypeid and UnitID all
                    // match. Here a null or empty Stypeid is mapped to "00001" on both sides, as it
                    // is in the insert and update below.
                    var isExn = dt.Where(e => e.BtypeID == pricetrack.BtypeID && e.PtypeID == pricetrack.PtypeID && (string.IsNullOrEmpty(e.Stypeid) ? "00001" : e.Stypeid) == (string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid) && e.UnitID == pricetrack.UnitID).Count();
                    if (isExn == 0)
                    {
                        lics.Add(pricetrack);
                    }
                }
            }

            // Each returned record is looked up, then either inserted or updated. Each statement
            // gets its own full set of parameters.
            if (retxml != null && retxml.Count > 0)
            {
                foreach (PriceTrack pricetrack in retxml)
                {
                    db.AddInParam("BtypeID", pricetrack.BtypeID);
                    db.AddInParam("PtypeID", pricetrack.PtypeID);
                    db.AddInParam("Stypeid", string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid);
                    db.AddInParam("UnitID", pricetrack.UnitID);
                    db.AddInParam("pusercode", pricetrack.ProductNo);
                    // The lookup also matches on pusercode. A row with the same key but a
                    // different product code counts as missing, and a new row is inserted.
                    DataTable dataTable = db.GetDataTable(@"select * from EcShopPriceTrack where pusercode=@pusercode and  PtypeID=@PtypeID and BtypeID=@BtypeID and Stypeid=@Stypeid and UnitID=@UnitID");
                    // This branch runs on a null table as well as an empty one.
                    if (dataTable == null || dataTable.Rows.Count == 0)
                    {
                        db.AddInParam("BtypeID", pricetrack.BtypeID);
                        db.AddInParam("PtypeID", pricetrack.PtypeID);
                        db.AddInParam("SalePrice", pricetrack.SalePrice);
                        db.AddInParam("PUserCode", pricetrack.ProductNo);
                        db.AddInParam("BUserCode", pricetrack.BUserCode);
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid);
                        db.AddInParam("UnitID", pricetrack.UnitID);
                        db.AddInParam("UnitName", pricetrack.UnitName);
                        db.AddInParam("UnitRate", pricetrack.UnitRate);
                        db.AddInParam("UpdateTime", pricetrack.UpdateTime);
                        db.AddInParam("Status", pricetrack.Status);
                        db.ExecSQL(@"
                        INSERT  INTO EcShopPriceTrack ( BtypeID, PtypeID, SalePrice, Stypeid, UnitID,
                                                        UnitName, UnitRate,PUserCode,BUserCode,UpdateTime,[Status] )
                        VALUES  ( @BtypeID, @PtypeID, @SalePrice, @Stypeid, @UnitID, @UnitName,
                                  @UnitRate,@PUserCode, @BUserCode,@UpdateTime,@Status)");
                    }
                    else
                    {
                        // The update changes only SalePrice, UpdateTime and Status. It uses the
                        // same five-column match as the lookup, with the empty Stypeid mapped to
                        // "00001".
                        db.AddInParam("BtypeID", pricetrack.BtypeID);
                        db.AddInParam("PtypeID", pricetrack.PtypeID);
                        db.AddInParam("SalePrice", pricetrack.SalePrice);
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid);
                        db.AddInParam("PUserCode", pricetrack.ProductNo);
                        db.AddInParam("BUserCode", pricetrack.BUserCode);
                        db.AddInParam("UnitID", pricetrack.UnitID);
                        db.AddInParam("UnitName", pricetrack.UnitName);
                        db.AddInParam("UnitRate", pricetrack.UnitRate);
                        db.AddInParam("UpdateTime", pricetrack.UpdateTime);
                        db.AddInParam("Status", pricetrack.Status);
                        db.ExecSQL(@"
                        UPDATE  EcShopPriceTrack
                        SET     SalePrice = @SalePrice,UpdateTime=@UpdateTime,[Status]=@Status
                        WHERE   PUserCode=@PUserCode and PtypeID = @PtypeID AND BtypeID = @BtypeID AND Stypeid = @Stypeid AND UnitID = @UnitID");
                    }
                }
            }

            // Deletes each uploaded record that the service did not return, keyed on the four type
            // and unit IDs.
            if (lics != null && lics.Count > 0)
            {
                foreach (PriceTrack pricetrack in lics)
                {
                    // Like the insert and update, this maps an empty Stypeid to "00001", but it
                    // does not filter on PUserCode. It can therefore remove rows that differ from
                    // the returned ones only in product code.
                    db.AddInParam("PtypeID", pricetrack.PtypeID);
                    db.AddInParam("StypeID", string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid);
                    db.AddInParam("BtypeID", pricetrack.BtypeID);
                    db.AddInParam("UnitID", pricetrack.UnitID);
                    db.ExecSQL("delete from  EcShopPriceTrack where  PtypeID=@PtypeID and BtypeID=@BtypeID and Stypeid=@StypeID and UnitID=@UnitID");
                }
            }
        }

        /// <summary>
        /// 上传已删除的价格跟踪数据后好后的处理
        /// </summary>
        /// <param name="db"></param>
        /// <param name="li"></param>
        public void SyncPriceTrackHelperDeleteChanged(IDataBase db, List<PriceTrack> li)
        {
            // The errors are caught and logged here rather than in the caller. An exception on one
            // record ends the loop, so later records in the list are not deleted.
            try
            {
                if (li != null && li.Count > 0)
                {
                    foreach (PriceTrack pricetrack in li)
                    {
                        // A null or empty Stypeid is matched as "00001", as on the insert path.
                        // UnitRate is also part of the match, so a row whose stored UnitRate
                        // differs is left in place.
                        db.AddInParam("Stypeid", string.IsNullOrEmpty(pricetrack.Stypeid) ? "00001" : pricetrack.Stypeid);
                        db.AddInParam("BtypeID", pricetrack.BtypeID);
                        db.AddInParam("PtypeID", pricetrack.PtypeID);
                        db.AddInParam("UnitID", pricetrack.UnitID);
                        db.AddInParam("UnitRate", pricetrack.UnitRate);
                        string sql = "DELETE FROM EcShopPriceTrack"
                                 + " WHERE Stypeid=@Stypeid"
                                 + " AND btypeid=@BtypeID"
                                 + " AND ptypeid=@PtypeID " + " AND UnitID=@UnitID"
                                 + " AND UnitRate=@UnitRate;";
                        // Runs one DELETE per returned record. A record with no matching row has
                        // no effect.
                        db.ExecSQL(sql);
                    }
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "Winform服务之SyncDeledPriceTrackHelper--DeleteChanged出错";
                log.Content.AppendNewLine(ex.Message);
                log.WriteLog(LogType.Error);
            }
        }
        #endregion
    }
}
