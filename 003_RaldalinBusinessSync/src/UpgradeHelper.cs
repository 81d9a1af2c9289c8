/*
 * Runs the upgrade program on a timer: the base class schedules TimeCallBack, which starts
 * RaldalinUpgrade.exe from the application folder with -update and logs any failure to start it.
 */
using System;
using Raldalin.Infrastructure.Utilities;
using System.IO;
using System.Diagnostics;
namespace Raldalin.Business.Sync
{
    /// <summary>
    /// 自动升级的定时帮助类
    /// </summary>
    public class UpgradeHelper : BaseSyncHelper
    {
        /// <summary>
        /// 12*60*60*1000 is 43,200,000, which is twelve hours in milliseconds.
        /// </summary>
        public UpgradeHelper()
            : base(20, 12 * 60 * 60 * 1000)
        { }
        public override void TimeCallBack(object obj)
        {
            ILog log;
            // The shared locker keeps this launch from overlapping other work guarded by
            // _syncLocker. The process is only started and not waited on, so the lock is released
            // right away.
            lock (_syncLocker)
            {
                try
                {
                    var curPath = AppDomain.CurrentDomain.BaseDirectory;
                    var exeFile = Path.Combine(curPath, "RaldalinUpgrade.exe");
                    Process proc = new Process()
                    {
                        StartInfo =
                        {
                            FileName = exeFile,
                            UseShellExecute = true,
                            CreateNoWindow = true,
                            Arguments="-update"
                        }
                    };
                    proc.Start();
                }
                catch (Exception ex)
                {
                    log = LogHelper.GetLogger();
                    log.Caption = "Winform服务之自动升级出错";
                    log.Content.AppendNewLine(ex.Message);
                    log.WriteLog(LogType.Error);
                }
            }
        }

    }
}
