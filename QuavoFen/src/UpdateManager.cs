/*
 * On each scheduled tick, reports the locally installed app versions to the update service and
 * installs any newer ones it returns. OnScheduledTimedEvent reloads the login info, stamps the
 * device and account identity onto every current version entry, and blocks until the service
 * answers. ProcessSuccessResponse compares each offered version with the local one, and
 * ProcessDownload fetches the file and either unpacks it (ZIP) or swaps it in while a service is
 * stopped (COU). The in-memory version list is updated after each successful install and written
 * back to configuration once per tick if anything changed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using QuavoFen.Models;
using QuavoFen.Services;

namespace QuavoFen
{
    public class UpdateManager
    {
        private readonly ILogger _logger;
        private readonly bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        private readonly bool isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        private readonly bool isOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        private List<UpdateVersionInfo> _currentVersions;
        private string _callerAppName;
        private LoginInfo _loginInfo;
        private UpdateService _updateService;

        /// <summary>
        /// The login info read here is replaced on every tick, so a device that is not yet
        /// registered can start receiving updates later without a restart.
        /// </summary>
        public UpdateManager(string curAppName, ILogger logger)
        {
            _callerAppName = curAppName;
            _loginInfo = MpsConfigurationManager.GetLoginInfo();
            _updateService = new UpdateService();
            _logger = logger;
        }

        /// <summary>
        /// lock(this) keeps overlapping ticks on the same instance from running two update passes
        /// at once. Any exception is logged and swallowed, so one failed pass does not stop later
        /// ticks.
        /// </summary>
        public void OnScheduledTimedEvent()
        {
            lock (this)
            {
                try
                {
                    _loginInfo = MpsConfigurationManager.GetLoginInfo();
                    if(_loginInfo == null)
                    {
                        return;
                    }

                    // Without a device serial nothing is sent and no update check happens on this
                    // tick.
                    if (!string.IsNullOrEmpty(_loginInfo.DeviceSerial))
                    {
                        _currentVersions = MpsConfigurationManager.GetCurrentVersionInfos();
                        _currentVersions.ForEach(v =>
                        {
                            v.RentalcompanyId = _loginInfo.RentalCompanyId;
                            v.AccountId = _loginInfo.AccountId;
                            v.DeviceSerial = _loginInfo.DeviceSerial;
                        });
                        _logger.LogInformation("currentVersions: " + JsonConvert.SerializeObject(_currentVersions));
                        
                        // Task.Run plus GetResult blocks this thread until the service replies,
                        // which also keeps the lock held for the whole round trip.
                        var updateInfos = Task.Run(async () => await _updateService.GetUpdateVersionInfos(_currentVersions)).GetAwaiter().GetResult();
                        if (updateInfos != null && updateInfos.Count > 0)
                        {
                            _logger.LogInformation($"==> There are new versions to update, Count: {updateInfos.Count}");
                            ProcessSuccessResponse(updateInfos);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError("OnScheduledTimedEvent: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// An entry is installed when the app is missing locally or the server version is higher.
        /// Version compares each component as a number, so 1.2.10 counts as newer than 1.2.9 even
        /// though it sorts lower as text. An install that throws is logged and its local version
        /// stays unchanged, so the same update is offered and tried again on the next tick.
        /// </summary>
        private void ProcessSuccessResponse(List<UpdateVersionInfo> updateVersionInfos)
        {
            var updated = false;
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var serverVer in updateVersionInfos)
            {
                var curVer = _currentVersions.FirstOrDefault(cur => cur.AppName == serverVer.AppName);
                if (null == curVer || new Version(curVer.Version) < new Version(serverVer.Version))
                {
                    try
                    {
                        ProcessDownload(serverVer, baseDir);
                        if (null == curVer)
                            _currentVersions.Add(serverVer);
                        else 
                            curVer.Version = serverVer.Version;
                        updated = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"Error occor while updating {serverVer.AppName} : {ex.Message} : {ex.StackTrace}");
                    }
                }
            }
            // Configuration is written only when at least one install succeeded.
            if (updated)
                MpsConfigurationManager.SetCurrentVersionInfos(_currentVersions);
        }

        private void ProcessDownload(UpdateVersionInfo updateInfo, string baseDir)
        {
            // The download lands in the CopyToPath subfolder under the base directory, named after
            // the last segment of DownloadUrl; execFilePath is that same file name directly in the
            // base directory.
            var copyToFile = $"{baseDir}{Properties.Default.CopyToPath}{Path.DirectorySeparatorChar}{Path.GetFileName(updateInfo.DownloadUrl)}";
            var execFilePath = Path.Combine(baseDir, Path.GetFileName(updateInfo.DownloadUrl) ?? string.Empty);
            if (!Directory.Exists(Path.GetDirectoryName(copyToFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copyToFile) ?? string.Empty);
            }
            _updateService.DownloadFile(updateInfo.DownloadUrl, copyToFile);
            // Archives are extracted beside themselves, overwriting existing files, and then
            // deleted. Any AppType other than ZIP or COU is left as the downloaded file.
            if ("ZIP".Equals(updateInfo.AppType))
            {
                ZipFile.ExtractToDirectory(copyToFile, Path.GetDirectoryName(copyToFile) ?? string.Empty, true);
                File.Delete(copyToFile);
            }
            else if("COU".Equals(updateInfo.AppType))
            {
                // The service is stopped so its file can be replaced, and the finally block
                // restarts it even if the move fails.
                ProcessManager.StopService(MpsConstants.UPDATE_CORE_SVC_NAME);
                try
                {
                    File.Move(copyToFile, execFilePath, true);
                }
                finally
                {
                    ProcessManager.StartService(MpsConstants.UPDATE_CORE_SVC_NAME);
                }
            }

            _logger.LogInformation($"DownloadUrl: {updateInfo.DownloadUrl}, CopyToFile: {copyToFile}");
        }
    }
}
