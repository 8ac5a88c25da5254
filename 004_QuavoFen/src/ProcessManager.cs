using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace QuavoFen
{
    public class ProcessManager
    {
        private static string GetProcessNameByServiceName(string serviceName)
        {
            string procName = string.Empty;
            switch (serviceName)
            {
                case "GalrotixMpsMonitoringService":
                    procName = "TelraVo";
                    break;
                case "GalrotixMpsUpdateService":
                    procName = "SelreLin";
                    break;
                case "QuavoFenUpdateService":
                    procName = "ZenneRo";
                    break;

            }
            return procName;
        }

        public static void StartService(string serviceName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var service = new ServiceController {ServiceName = serviceName};
                try
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                var execUnitFileName = GetProcessNameByServiceName(serviceName);
                var execUnitPath = $"/root/GalrotixMpsServicesLinux/{execUnitFileName}";
                ActivateService(execUnitFileName, execUnitPath);
            }
        }

        public static bool IsInstalledService(string serviceName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                return service != null;
            }
            else
            {
                try
                {
                    var execUnitFileName = GetProcessNameByServiceName(serviceName);
                    var fileInfo = new FileInfo($"/root/GalrotixMpsServicesLinux/{execUnitFileName}");
                    return fileInfo.Exists;
                }
                catch
                {
                    return false;
                }
            }
        }

        public static void StopService(string serviceName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var service = new ServiceController {ServiceName = serviceName};
                try
                {
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            else
            {
                var execUnitFileName = GetProcessNameByServiceName(serviceName);
                var allProc = Process.GetProcessesByName(execUnitFileName);
                foreach (var proc in allProc)
                    proc.Kill();
            }
        }

        public static void StopProcess(string processName)
        {
            var allProc = Process.GetProcessesByName(processName);
            foreach (var proc in allProc)
                proc.Kill();
        }

        public static Process ProcessStart(string path)
        {
            var process = new Process();
            process.StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = path
            };

            return Process.Start(process.StartInfo);
        }

        public static void ActivateService(string processName, string execFilePath)
        {
            if (Process.GetProcessesByName(processName).Length == 0)
            {
                try
                {
                    Process.Start(execFilePath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }
    }
}
