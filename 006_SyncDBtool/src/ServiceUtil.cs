/*
 * Wraps the Windows Service Control Manager API through P/Invoke to install, test for, stop, start
 * and delete a service on the local machine. Each public method opens its own manager handle and,
 * where needed, a service handle, does one operation and closes what it opened before returning,
 * so no handle outlives a call. InstallService first deletes any service of the same name, and
 * UnInstallService, StopService and StartService each begin by asking IsInstalled. Results come
 * back only as true or false, and exceptions raised inside the try blocks are caught and also
 * reported as false.
 */
using System;
using System.Runtime.InteropServices;

namespace SyncDBtool
{
    /// <summary>
    /// Holds only static helpers and constants, so there is no instance state and the methods can
    /// be called in any order.
    /// </summary>
    public class ServiceUtil
    {
        /// <summary>
        /// Passing null for both names opens the manager on the local machine and its default
        /// database; a failed open returns IntPtr.Zero, which every caller checks.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpSCDB, int scParameter);
        /// <summary>
        /// The tag id is declared as an int and always passed as 0, which the API sees as a null
        /// pointer, so no load-order tag is requested.
        /// </summary>
        [DllImport("Advapi32.dll")]
        private static extern IntPtr CreateService(IntPtr SC_HANDLE, string lpSvcName, string lpDisplayName,
        int dwDesiredAccess, int dwServiceType, int dwStartType, int dwErrorControl, string lpPathName,
        string lpLoadOrderGroup, int lpdwTagId, string lpDependencies, string lpServiceStartName, string lpPassword);
        [DllImport("advapi32.dll")]
        private static extern void CloseServiceHandle(IntPtr SCHANDLE);
        /// <summary>
        /// The ANSI entry point is called with an argument count of 0 and a null argument vector,
        /// so the service starts with no arguments.
        /// </summary>
        [DllImport("advapi32.dll")]
        private static extern int StartServiceA(IntPtr SVHANDLE, int dwNumServiceArgs, int lpServiceArgVectors);
        /// <summary>
        /// Despite its name, the third parameter receives the access rights requested on the
        /// service, as every call below passes rights flags there.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr SCHANDLE, string lpSvcName, int dwNumServiceArgs);
        [DllImport("advapi32.dll")]
        private static extern int DeleteService(IntPtr SVHANDLE);
        [DllImport("advapi32.dll")]
        private static extern int ControlService(IntPtr SCHANDLE, int dwControl, ref SERVICE_STATUS lpStatus);
        [DllImport("kernel32.dll")]
        private static extern int GetLastError();

        /// <summary>
        /// These are static, non-readonly fields, and static initializers run in textual order, so
        /// the two all-access masks must stay below the flags they combine or they would read
        /// zeros.
        /// </summary>
        private static int STANDARD_RIGHTS_REQUIRED = 983040;
        private static int SC_MANAGER_CONNECT = 1;
        private static int SC_MANAGER_CREATE_SERVICE = 2;
        private static int SC_MANAGER_ENUMERATE_SERVICE = 4;
        private static int SC_MANAGER_LOCK = 8;
        private static int SC_MANAGER_QUERY_LOCK_STATUS = 16;
        private static int SC_MANAGER_MODIFY_BOOT_CONFIG = 32;
        /// <summary>
        /// Works out to 0xF0000 | 0x3F = 0xF003F.
        /// </summary>
        private static int SC_MANAGER_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | SC_MANAGER_CONNECT |
            SC_MANAGER_CREATE_SERVICE | SC_MANAGER_ENUMERATE_SERVICE | SC_MANAGER_LOCK | SC_MANAGER_QUERY_LOCK_STATUS | SC_MANAGER_MODIFY_BOOT_CONFIG;

        private static int SERVICE_WIN32_OWN_PROCESS = 16;

        private static int SERVICE_ERROR_NORMAL = 1;

        private static int SERVICE_QUERY_CONFIG = 1;
        private static int SERVICE_CHANGE_CONFIG = 2;
        private static int SERVICE_QUERY_STATUS = 4;
        private static int SERVICE_ENUMERATE_DEPENDENTS = 8;
        private static int SERVICE_START = 16;
        private static int SERVICE_STOP = 32;
        private static int SERVICE_PAUSE_CONTINUE = 64;
        private static int SERVICE_INTERROGATE = 128;
        private static int SERVICE_USER_DEFINED_CONTROL = 256;
        /// <summary>
        /// Works out to 0xF0000 | 0x1FF = 0xF01FF.
        /// </summary>
        private static int SERVICE_ALL_ACCESS = STANDARD_RIGHTS_REQUIRED | SERVICE_QUERY_CONFIG |
            SERVICE_CHANGE_CONFIG | SERVICE_QUERY_STATUS | SERVICE_ENUMERATE_DEPENDENTS | SERVICE_START |
            SERVICE_STOP | SERVICE_PAUSE_CONTINUE | SERVICE_INTERROGATE | SERVICE_USER_DEFINED_CONTROL;
        private static int SERVICE_AUTO_START = 2;
        private static int SERVICE_CONTROL_STOP = 1;
        /// <summary>
        /// Mirrors the native SERVICE_STATUS as seven 32-bit fields; with all members int, Pack = 1
        /// gives the same 28-byte layout as the default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }  


        /// <summary>
        /// svcPath becomes the service's binary path; the service is created as its own process,
        /// auto-start, with normal error control, and is not started here.
        /// </summary>
        public static bool InstallService(string svcPath, string svcName, string svcDispName)
        {

            try
            {
                // Deleting a same-named service first keeps CreateService from failing on an
                // existing name; the result is ignored, so if deletion fails the create usually
                // fails and false is returned.
                UnInstallService(svcName);//先卸载可能存在的服务
                // Only the right to create services is requested from the manager.
                IntPtr scMan = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                if (scMan != IntPtr.Zero)
                {
                    IntPtr svcMan = CreateService(scMan, svcName, svcDispName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,SERVICE_AUTO_START , SERVICE_ERROR_NORMAL, svcPath, null, 0, null, null, null);
                    if (svcMan == IntPtr.Zero)
                    {
                        CloseServiceHandle(scMan);
                        return false;
                    }
                    else
                    {
                        // The new service's handle is not used further, so both handles are closed
                        // at once.
                        CloseServiceHandle(svcMan);
                        CloseServiceHandle(scMan);
                        return true;
                    }

                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 测试某一服务是否存在
        /// </summary>
        public static bool IsInstalled(string svcName)
        {
            bool ret = false;
            // If the manager cannot be opened this returns false, and the callers then treat the
            // service as absent.
            IntPtr scMan = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
            if (scMan != IntPtr.Zero)
            {
                // Any failure to open the service, not just a missing name, also yields false
                // here.
                IntPtr svcMan = OpenService(scMan, svcName, SERVICE_QUERY_CONFIG);
                if (svcMan != IntPtr.Zero)
                {
                    ret = true;
                    CloseServiceHandle(svcMan);
                }
                CloseServiceHandle(scMan);
            }
            return ret;
        }

        /// <summary>
        /// 卸载某一服务
        /// </summary>
        public static bool UnInstallService(string svcName)
        {
            //没有安装该服务，就不卸载了
            if (!IsInstalled(svcName))
                return true;
            try
            {
                IntPtr scMan = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (scMan == IntPtr.Zero)
                {
                    return false;
                }
                // 0x00010000 is the standard DELETE access right, kept as a local because no field
                // defines it.
                int SERVICE_DELETE = 0x00010000;
                IntPtr svcMan = OpenService(scMan, svcName, SERVICE_STOP | SERVICE_DELETE);
                if (svcMan == IntPtr.Zero)
                {
                    CloseServiceHandle(scMan);
                    return false;
                }
                SERVICE_STATUS svcStatus=new SERVICE_STATUS ();
                // The stop result is not checked, so a service that is already stopped is still
                // deleted; DeleteService only marks it, and the entry disappears once it has
                // stopped and its handles are closed.
                ControlService(svcMan, SERVICE_CONTROL_STOP, ref svcStatus);
                int nRet = DeleteService(svcMan);
                CloseServiceHandle(svcMan);
                CloseServiceHandle(scMan);
                // These APIs return nonzero on success and zero on failure.
                if (nRet == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public static bool StopService(string svcName)
        {
            //没有安装该服务
            if (!IsInstalled(svcName))
                return true;
            try
            {
                IntPtr scMan = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (scMan == IntPtr.Zero)
                {
                    return false;
                }

                // This local hides the field of the same name and holds the same value, 0x20.
                int SERVICE_STOP = 0x00000020;
                IntPtr svcMan = OpenService(scMan, svcName, SERVICE_STOP);
                if (svcMan == IntPtr.Zero)
                {
                    CloseServiceHandle(scMan);
                    return false;
                }
                SERVICE_STATUS svcStatus = new SERVICE_STATUS();
                int nRet = ControlService(svcMan, SERVICE_CONTROL_STOP, ref svcStatus);
                CloseServiceHandle(svcMan);
                CloseServiceHandle(scMan);
                if (nRet == 0)
                {
                    int err = GetLastError();
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public static bool StartService(string svcName)
        {
            //没有安装该服务
            if (!IsInstalled(svcName))
                return false;

            // A service that does not exist gives false here, while StopService and
            // UnInstallService report true for the same case.
            try
            {
                IntPtr scMan = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);
                if (scMan == IntPtr.Zero)
                {
                    return false;
                }
                int SERVICE_START = 0x0010;
                IntPtr svcMan = OpenService(scMan, svcName, SERVICE_START);
                if (svcMan == IntPtr.Zero)
                {
                    CloseServiceHandle(scMan);
                    return false;
                }
                int nRet = StartServiceA(svcMan, 0, 0);
                CloseServiceHandle(svcMan);
                CloseServiceHandle(scMan);
                if (nRet == 0)
                {
                    int err = GetLastError();
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
