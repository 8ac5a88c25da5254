/*
 * Starts, stops and checks services by name. On Windows it goes through the service control
 * manager. Elsewhere GetProcessNameByServiceName maps the service to a process name: the
 * executable of that name under LINUX_SERVICES_PATH counts as the installed service,
 * ActivateService launches it, and stopping kills the processes of that name. StopProcess and
 * ProcessStart act on any process directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using QuavoFen.Models;

namespace QuavoFen
{
    public class ProcessManager
    {
        private static string GetProcessNameByServiceName(string serviceName)
        {
            // Service names with no case here map to an empty string.
            string procName = string.Empty;
            switch (serviceName)
            {
                case MpsConstants.MONITORING_SVC_NAME:
                    procName = MpsConstants.LINUX_MONITORING_PROCESS_NAME;
                    break;
                case MpsConstants.UPDATE_SVC_NAME:
                    procName = MpsConstants.LINUX_UPDATE_PROCESS_NAME;
                    break;
                case MpsConstants.UPDATE_CORE_SVC_NAME:
                    // The core update service's process name is a literal here, not an
                    // MpsConstants value.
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
                    // Only a Stopped service is started; running, pending or paused services are
                    // left as they are, and WaitForStatus has no timeout, so this blocks until
                    // Running.
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running);
                    }
                }
                catch (Exception)
                {
                    // The bare rethrow keeps the original stack trace, so failures reach the
                    // caller unchanged.
                    throw;
                }
            }
            else
            {
                var execUnitFileName = GetProcessNameByServiceName(serviceName);
                // ActivateService launches this path only when no process with the mapped name is
                // already running.
                var execUnitPath = MpsConstants.LINUX_SERVICES_PATH + execUnitFileName;
                ActivateService(execUnitFileName, execUnitPath);
            }
        }

        public static bool IsInstalledService(string serviceName)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Installed means the service control manager lists a service with exactly this
                // name, compared case-sensitively.
                var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
                return service != null;
            }
            else
            {
                try
                {
                    var execUnitFileName = GetProcessNameByServiceName(serviceName);
                    // Installed means the executable file exists; FileInfo.Exists is false for a
                    // folder, and any exception counts as not installed.
                    var fileInfo = new FileInfo(MpsConstants.LINUX_SERVICES_PATH + execUnitFileName);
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
                    // Only a Running service is stopped, and the wait for Stopped has no timeout.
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
                // Every process with the mapped name is killed, without waiting for it to exit.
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
            // With UseShellExecute the path may also be a document opened by its associated
            // program, and Process.Start returns null when no new process is started.
            return Process.Start(new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = path
            });
        }

        public static void ActivateService(string processName, string execFilePath)
        {
            // A launch failure only writes its stack trace to the console, so the caller sees no
            // difference from success.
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
