/*
 * Registers one Windows service with the installer tooling through RunInstaller: a process
 * installer plus a service installer that starts the service automatically.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Raldalin.Services.Windows
{
    /// <summary>
    /// 安装服务 Raldalin Sync Service（--install / --uninstall，仅 Windows）
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            // LocalSystem needs no account credentials at install time.
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "Raldalin Sync Service", StartType = ServiceStartMode.Automatic });
        }
    }
}
