/*
 * A timer callback that imports shop orders into the ERP. It reads the ERP database, loads the
 * shop settings, and continues only when downloadorder is "1". It then fetches orders, imports
 * them through the version-specific IOrder, and sends the returned write-back string to the shop.
 * The lock on _syncLocker makes ticks that share it run one at a time. Failures are logged, not
 * rethrown.
 */
using System;
using System.Collections.Generic;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Business.SyncDo;
using Raldalin.Business.SyncDo.Interface;
using Raldalin.Models.Model;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Business.Sync.BsCode.SyncHelper
{
    /// <summary>
    /// 下载商城订单导入进销存，并回写已导入的订单（downloadorder 为 "1" 时）
    /// </summary>
    public class SyncOrderHelper : BaseSyncHelper
    {
        #region 计划任务回调函数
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
                        if (_ecsShop != null && _ecsShop.downloadorder == "1")
                        {
                            //订单
                            List<OrderInfo> _ecsOrders = new EcsServices(_ecsShop).GetOrders();
                            // A null or empty order list skips both the import and the write-back.
                            if (_ecsOrders != null && _ecsOrders.Count > 0)
                            {
                                IOrder _ibll = ECSyncFactory.GetOrder();
                                // The string returned by ImportOrder goes unchanged to
                                // RebackImportedOrders, through a second EcsServices built for the
                                // same shop.
                                string strWriteBack = _ibll.ImportOrder(db, _ecsOrders, _ecsShop, "gallelia_");
                                new EcsServices(_ecsShop).RebackImportedOrders(strWriteBack);
                            }
                        }
                    }
                    else
                    {
                        ILog logger = LogHelper.GetLogger();
                        logger.Caption = "Winform服务之SyncOrderHelper出错";
                        logger.Content.AppendNewLine("new BaseDFC().GetSoftDB()为空");
                        logger.WriteLog(LogType.All);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from fetching, importing or write-back lands here, and only
                    // its message is logged.
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "Winform服务之自动下载订单出错";
                    logger.Content.AppendNewLine(ex.Message);
                    logger.WriteLog(LogType.Error);
                }
            }
        }
        #endregion
    }
}
