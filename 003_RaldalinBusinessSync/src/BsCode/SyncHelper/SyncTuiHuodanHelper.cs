/*
 * Downloads return orders from the online shop on a timer and imports them into the ERP database
 * through the order service from ECSyncFactory. It then sends back to the shop the ids that
 * ImportTuiHuodanOrder reports, using EcsServices for both shop calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    public class SyncTuiHuodanHelper : BaseSyncHelper
    {
        #region 计划任务回调函数
        /// <summary>
        /// Runs under _syncLocker, so callbacks that lock the same object never overlap. Errors in
        /// the download and import are logged by the inner catch.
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
                        ShopInfo _ecsShop = new RaldalinSqlDo().GetShopInfo(db);
                        if (_ecsShop != null)
                        {
                            //退货单
                            try
                            {
                                // Nothing is downloaded unless downloadtuihuodan is exactly "1".
                                if (_ecsShop.downloadtuihuodan == "1")
                                {
                                    List<OrderInfo> _ecsTuihuodans = new List<OrderInfo>();
                                    _ecsTuihuodans = new EcsServices(_ecsShop).GetTuiHuodanOrders();
                                    if (_ecsTuihuodans != null && _ecsTuihuodans.Count > 0)
                                    {
                                        IOrder _ibll = ECSyncFactory.GetOrder();
                                        // The import returns the ids of the orders it brought in.
                                        // Only a non-empty result is reported back, so a run that
                                        // imports nothing makes no second shop call.
                                        string AutoImportedIds = _ibll.ImportTuiHuodanOrder(db, _ecsTuihuodans, _ecsShop);
                                        if (!ValidationHelper.IsNullOrEmpty(AutoImportedIds) && AutoImportedIds != "")
                                        {
                                            new EcsServices(_ecsShop).RebackImportedTuiHuodan(AutoImportedIds);
                                        }

                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ILog logger = LogHelper.GetLogger();
                                logger.Caption = "Winform服务之自动下载退货申请单出错";
                                logger.Content.AppendNewLine(ex.Message);
                                logger.WriteLog(LogType.Error);
                            }
                        }
                    }
                    else
                    {
                        // A null database skips the run after logging.
                        ILog logger = LogHelper.GetLogger();
                        logger.Caption = "Winform服务之SyncTuiHuodanHelper出错";
                        logger.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        logger.WriteLog(LogType.All);
                    }


                }
                catch (Exception ex)
                {
                    // Catches failures outside the inner try, such as in GetSoftDB or GetShopInfo.
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "Winform服务之SyncTuiHuodanHelper出错";
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
        }
        #endregion

    }
}
