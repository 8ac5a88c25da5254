using System.ServiceProcess;
using System.Diagnostics;
using System.Runtime.InteropServices;
namespace ZenneRo
{
    /// <summary>
    /// On Windows this works through the service control manager; elsewhere it treats each service
    /// as a process named after it, run from /root/GalrotixMpsServicesLinux.
    /// </summary>
    public static class ProcessManager
    {
        private static readonly bool IsWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        public const string LINUX_MONITORING_PROCESS_NAME = "TelraVo";
        public const string LINUX_UPDATE_PROCESS_NAME = "SelreLin";
        public const string PC_AGENT_APP_NAME = "TalraVia";

        public const string MONITORING_SVC_NAME = "GalrotixMpsMonitoringService";
        public const string UPDATE_SVC_NAME = "GalrotixMpsUpdateService";

        // 서비스들 실행 (update, monitoring)
        public static void StartServices()
        {
            // Only installed services are started; off Windows, "installed" means the executable
            // file exists.
            if (IsInstalledService(MONITORING_SVC_NAME))
            {
                StartService(MONITORING_SVC_NAME);
            }
            if (IsInstalledService(UPDATE_SVC_NAME))
            {
                StartService(UPDATE_SVC_NAME);
            }
        }

        private static bool IsInstalledService(string serviceName)
        {
            if (IsWindows)
            {
                var windowService =
                                   ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);

                return windowService != null;
            }
            else
            {
                // Linux의 경우 실행 파일 존재 여부 확인함.
                try
                {
                    var processName = GetProcessNameByServiceName(serviceName);
                    // A name with no mapping gives the folder path itself, and FileInfo.Exists is
                    // false for a folder, so the service counts as not installed.
                    var execFilePath = $"/root/GalrotixMpsServicesLinux/{processName}";

                    FileInfo fileInfo = new FileInfo(execFilePath);
                    return fileInfo.Exists;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Only a Stopped service is started; pending or paused states are left alone.
        /// WaitForStatus has no timeout, so this blocks until Running. Errors reach the caller.
        /// </summary>
        public static void StartService(string serviceName)
        {
            if (IsWindows)
            {
                // Start Windows Service
                using ServiceController serviceController = new ServiceController();
                serviceController.ServiceName = serviceName;

                try
                {
                    // 서비스 상태
                    // ServiceControllerStatus.Stopped, StartPending, StopPending, Running, ContinuePending, Pausing, Paused

                    if (serviceController.Status == ServiceControllerStatus.Stopped)
                    {
                        serviceController.Start();
                        serviceController.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                // Linux 프로세스로 띄우기
                var processName = GetProcessNameByServiceName(serviceName);
                var execFilePath = $"/root/GalrotixMpsServicesLinux/{processName}";

                ActivateService(processName, execFilePath);
            }
        }

        private static void ActivateService(string processName, string execFilePath)
        {
            // Started only when no process of that name is running, so calling this twice never
            // launches a second copy.
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                try
                {
                    Process.Start(execFilePath);
                }
                catch (Exception ex)
                {
                    // Launch failures go to the console, not to the host logger.
                    Console.WriteLine(ex.StackTrace);
                }

            }
        }

        /// <summary>
        /// Order is agent app, then monitoring, then update. As in StartServices, only installed
        /// services are stopped.
        /// </summary>
        public static void StopServices()
        {
            // PCAgentApp
            StopPCAgentApp();

            // MonitoringService
            if (IsInstalledService(MONITORING_SVC_NAME))
            {
                StopService(MONITORING_SVC_NAME);
            }

            // UpdateService
            if (IsInstalledService(UPDATE_SVC_NAME))
            {
                StopService(UPDATE_SVC_NAME);
            }
        }

        /// <summary>
        /// The agent app is stopped only on Windows; each kill waits for the process to exit, so its
        /// files are free to be replaced.
        /// </summary>
        private static void StopPCAgentApp()
        {
            if (IsWindows)
            {
                // only in window
                Process[] processes = Process.GetProcessesByName(PC_AGENT_APP_NAME);

                // Iterate through the list of processes and kill each one
                foreach (var process in processes)
                {
                    process.Kill(); // Use with caution, this will terminate the process
                    process.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Only a Running service is stopped, and the wait for Stopped has no timeout.
        /// </summary>
        private static void StopService(string serviceName)
        {
            if (IsWindows)
            {
                using ServiceController serviceController = new ServiceController();
                serviceController.ServiceName = serviceName;

                try
                {
                    // 서비스 상태
                    // ServiceControllerStatus.Stopped, StartPending, StopPending, Running, ContinuePending, Pausing, Paused

                    if (serviceController.Status == ServiceControllerStatus.Running)
                    {
                        serviceController.Stop();
                        serviceController.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else // Linux
            {
                string processName = GetProcessNameByServiceName(serviceName);
                Process[] processes = Process.GetProcessesByName(processName);

                // Iterate through the list of processes and kill each one
                foreach (var process in processes)
                {
                    process.Kill(); // Use with caution, this will terminate the process
                }
            }
        }

        /// <summary>
        /// The agent app and any unknown name map to an empty string.
        /// </summary>
        private static string GetProcessNameByServiceName(string serviceName)
        {
            string result = string.Empty;

            switch (serviceName)
            {
                case PC_AGENT_APP_NAME:
                    break;
                case MONITORING_SVC_NAME:
                    result = LINUX_MONITORING_PROCESS_NAME;
                    break;
                case UPDATE_SVC_NAME:
                    result = LINUX_UPDATE_PROCESS_NAME;
                    break;
                default:
                    break;
            }

            return result;
        }
    }
}
