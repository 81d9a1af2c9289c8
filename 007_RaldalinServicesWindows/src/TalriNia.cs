/*
 * Runs a Windows service. On start, a background thread waits until the database accepts a
 * connection and then runs the batches in table.sql. If the IsShopSetting app setting is "1", it
 * then fills a pool with sync workers and begins them. Pause, continue and stop are passed on to
 * that pool. The pool is null until startup has built it, and it stays null when the setting is
 * not "1", so every handler checks it first.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using Raldalin.Business.Sync;
using Raldalin.Business.Sync.BsCode.SyncHelper;
using Raldalin.Infrastructure.Utilities;
using Raldalin.Infrastructure.Utilities.DataBase;

namespace Raldalin.Services.Windows
{
    internal class TalriNia : ServiceBase
    {
        IContainer components = null;
        /// <summary>
        /// Written by the startup thread and read by the pause, continue and stop handlers.
        /// </summary>
        ServicesPool<IServicesWorking> _services = null;

        public TalriNia()
        {
            CanPauseAndContinue = true;
            CanShutdown = true;
            ServiceName = "Raldalin Sync Service";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        protected override void OnStart(string[] args)
        {
            // The workers start on their own thread: ExcuteScript waits until the database
            // answers, and the service manager gives OnStart only a short time to return.
            new System.Threading.Thread(StartWorkers) { IsBackground = true }.Start();
        }

        private void StartWorkers()
        {
            try
            {
                EventLog.WriteEntry("全程通服务器启动");
                // ExcuteScript catches its own exceptions, so a failed script does not stop the
                // workers from starting.
                ExcuteScript();
                string setting = WebConfigHelper.GetAppSetting("IsShopSetting");
                // Only the exact string "1" enables the workers; any other value, including a
                // missing setting, leaves the service running with nothing to do.
                if (setting == "1")
                {
                    _services = new ServicesPool<IServicesWorking>();
                    //check upgrade
                    _services.Add(new UpgradeHelper());
                    //sync order
                    _services.Add(new SyncOrderHelper());
                    //sync upload
                    _services.Add(new SyncUploadProductsHelper());
                    //sync support
                    _services.Add(new SyncSupplyHelper());
                    //sync Stock
                    _services.Add(new SyncStockHelper());
                    //sync user
                    _services.Add(new SyncUserHelper());
                    //sync Return
                    _services.Add(new SyncTuiHuodanHelper());
                    //门店实时价格监控
                    _services.Add(new SyncUploadPriceTrack());
                    // Called only after all eight workers have been added.
                    _services.Begin();
                }
            }
            catch (Exception ex)
            {
                // Writes the outer message and the inner exception's message and stack trace to
                // the daily log; the service keeps running without workers.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "全程通同步服务";
                logger.Content.AppendNewLine(ex.Message);
                if (ex.InnerException != null)
                {
                    logger.Content.AppendNewLine(ex.InnerException.Message);
                    logger.Content.AppendNewLine(ex.InnerException.StackTrace);
                }
                logger.WriteLog(LogType.Day);
            }
        }

        protected override void OnPause()
        {
            if (_services != null)
            {
                _services.Pause();
            }
            // Workers pause before the base call, and on continue they resume after it, so the two
            // handlers are mirror images.
            base.OnPause();
        }

        protected override void OnContinue()
        {
            base.OnContinue();
            if (_services != null)
            {
                _services.Continue();
            }
        }

        protected override void OnStop()
        {
            EventLog.WriteEntry("全程通服务停止");
            if (_services != null)
            {
                _services.End();
            }
        }


        /// <summary>
        /// 执行脚本
        /// </summary>
        public void ExcuteScript()
        {
            try
            {
                //检查数据库连接是否正常
                IDataBase db = DataFactory.CreateDataBase(true);
                // Waits for the database with an 800 ms pause between checks and no limit, so
                // workers do not start until a connection succeeds.
                while (true)
                {
                    if (db.CheckConnection()) break;
                    System.Threading.Thread.Sleep(800);
                }

                //按GO分隔执行SQL
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string file = "table.sql";
                //取上级目录（网站根目录）
                string path = Path.Combine(Directory.GetParent(baseDirectory.TrimEnd('/', '\\')).FullName, file);
                if (File.Exists(path))
                {
                    string content = File.ReadAllText(path, Encoding.Default);
                    // Each line holding only GO, in any case and with optional surrounding
                    // whitespace, ends a batch; the GO lines themselves are dropped.
                    string[] sqls = Regex.Split(content, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                    foreach (string sql in sqls)
                    {
                        // Skips blank pieces, such as a trailing one after the last GO.
                        if (sql.Trim() != "")
                        {
                            // The first batch that throws stops all later batches, and the
                            // exception is logged below.
                            db.ExecSQL(sql);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "全程通执行Table脚本异常";
                logger.Content.AppendNewLine(ex.Message);
                if (ex.InnerException != null)
                {
                    logger.Content.AppendNewLine(ex.InnerException.Message);
                    logger.Content.AppendNewLine(ex.InnerException.StackTrace);
                }
                logger.WriteLog(LogType.Day);
            }
        }
    }
}
