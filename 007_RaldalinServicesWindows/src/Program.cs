/*
 * When run from a console, the executable installs or uninstalls itself through the installer
 * classes in its own assembly; when launched by the service control manager, it runs the TalriNia
 * service.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Raldalin.Services.Windows
{
    [RunInstaller(true)]
    static class Program
    {
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                // The arguments are joined with no separator, so "--install" also matches if it is
                // split over several arguments; empty or unknown input does nothing.
                string parameter = string.Concat(args);
                switch (parameter)
                {
                    case "--install":
                        ManagedInstallerClass.InstallHelper(new string[] { Assembly.GetExecutingAssembly().Location });
                        break;
                    case "--uninstall":
                        ManagedInstallerClass.InstallHelper(new string[] { "/u", Assembly.GetExecutingAssembly().Location });
                        break;
                }
            }
            else
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
			    { 
				    new TalriNia() 
			    };
                // Blocks until the service stops.
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
