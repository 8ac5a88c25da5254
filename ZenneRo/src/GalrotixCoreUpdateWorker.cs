/*
 * Runs as a background loop that, every three minutes, applies files dropped into a download
 * folder beside the executable and then prunes logs older than three days. On Windows it stops the
 * related services through ProcessManager, moves the downloaded files and subfolders over the
 * installation, and starts the services again. On Linux and macOS it runs an update shell script
 * and logs the script's output. Failures are logged and the loop keeps going, so one bad pass does
 * not stop later checks.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ZenneRo
{
    public class GalrotixCoreUpdateWorker : BackgroundService
    {
        private static readonly string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Plain concatenation with no separator relies on the base directory ending in a path
        /// separator; the Logs path and the move targets are built from it the same way.
        /// </summary>
        private static readonly string downloadPath = baseDirectory + "download";

        // OS Check
        private readonly bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        private readonly bool isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        /// <summary>
        /// Each flag is evaluated once per instance. CheckForDownloadedFiles takes the first true
        /// flag in Windows, Linux, macOS order, so on any other platform nothing is applied.
        /// </summary>
        private readonly bool isOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);

        // GalroTixCore DLL
        private const string CoreDllFileName = "QuavoFen.dll";

        private readonly ILogger<GalrotixCoreUpdateWorker> _logger;

        public GalrotixCoreUpdateWorker(ILogger<GalrotixCoreUpdateWorker> logger)
        {
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogInformation("Start checking...");

                // CheckForDownloadedFiles catches its own errors, so what reaches the handler
                // below comes mostly from DeleteOldLogFiles, such as a missing Logs folder.
                try
                {
                    CheckForDownloadedFiles();

                    DeleteOldLogFiles(baseDirectory + "Logs");
                }
                catch (Exception e)
                {
                    _logger.LogError("Error occured while check for new core dll: " + e.Message + ":" + e.StackTrace);
                }
                // 1000 * 60 * 3 = 180000 ms. When stopping is requested the delay throws, which
                // ends ExecuteAsync instead of starting another pass.
                await Task.Delay(1000 * 60 * 3, stoppingToken); // 3분 대기
            }
        }

        private void CheckForDownloadedFiles()
        {
            // 내리는 파일 다운로드 폴더 확인
            var downloadDir = new DirectoryInfo(downloadPath);

            try
            {
                if (downloadDir.Exists)
                {
                    // An absent or empty folder means nothing was delivered, so the update runs
                    // only when at least one file or subfolder is present.
                    if (downloadDir.GetFiles().Length > 0 || downloadDir.GetDirectories().Length > 0)
                    {
                        if (isWindows)
                        {
                            try
                            {
                                // Window 소스 옮기기
                                UpdateDownloadedFilesForWindows(downloadDir);
                            }
                            catch (Exception e)
                            {
                                // UpdateDownloadedFilesForWindows logs its own errors; what
                                // reaches here is the restart in its error handler failing.
                                _logger.LogError("Failed to start the services again: " + e.Message);
                                return;
                            }
                        }
                        else if (isLinux)
                        {
                            // On Linux and macOS the whole update is handed to an external script,
                            // so this worker neither stops services nor moves files there.
                            UpdateDownloadedFilesForLinux();
                        }
                        else if (isOSX)
                        {
                            UpdateDownloadedFilesForMacOS();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Exception: " + ex.Message + ", StackTrace: " + ex.StackTrace);
            }
        }

        private void DeleteOldLogFiles(string path)
        {
            var thresholdDay = DateTime.Now.AddDays(-3);
            // The "-000" suffix makes the threshold the same shape as a log name's date plus its
            // three-digit counter. Only digits are kept from it, giving the threshold date
            // followed by 000.
            var thresholdDate = thresholdDay.ToString("yyyyMMdd") + "-000";

            var digitFilterSuffix = new string(thresholdDate.Where(char.IsDigit).ToArray());

            _logger.LogInformation("path:" + path + ",digitFilterSuffix:" + digitFilterSuffix);

            string[] logFiles = Directory.GetFiles(path);

            foreach (string fileName in logFiles)
            {
                // Digits come from the bare file name, so a coreupdator<date>-<counter>.log file
                // yields its eight date digits followed by its three counter digits.
                var digitFileName = new string(Path.GetFileName(fileName).Where(char.IsDigit).ToArray());

                _logger.LogInformation("digitFileName:" + digitFileName);

                // A file name with no digits is not a dated log and is kept.
                if (digitFileName.Length > 0 && double.Parse(digitFileName) < double.Parse(digitFilterSuffix))
                {
                    // Traced example: a log dated four days ago with counter 002 gives that date
                    // followed by 002, which is below the threshold date followed by 000, so it is
                    // deleted. A log dated exactly three days ago with counter 000 equals the
                    // threshold and is kept.
                    File.Delete(fileName);
                    _logger.LogInformation("Deleted fileName:" + fileName);
                }
            }
        }

        /// <summary>
        /// Services are stopped first so the files they hold can be overwritten. Any exception
        /// after that, including one from MoveDirectory, is logged and the services are still
        /// restarted.
        /// </summary>
        private void UpdateDownloadedFilesForWindows(DirectoryInfo downloadDir)
        {
            // 다운로드 경로에 파일이 있을 시 동기화 및 다운로드

            try
            {
                // core 사용중이므로 모든 서비스 종료
                ProcessManager.StopServices();


                // 다운로드 내의 파일들을 Move (Copy가 아닌 방식)
                var downloadFiles = downloadDir.GetFiles();

                foreach (var file in downloadFiles)
                {
                    try
                    {
                        // The overwrite flag replaces a same-named file in the base directory. A
                        // file that fails to move is logged and skipped, so the remaining files
                        // still get moved.
                        file.MoveTo(baseDirectory + file.Name, true);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError("Failed MoveTo: " + e.Message + " : " + e.StackTrace);
                        continue;
                    }
                }

                // 다운로드 내의 서브 폴더들 처리 (dll 같은)
                MoveDirectory(downloadDir.FullName, baseDirectory);

                // 서비스들 실행
                ProcessManager.StartServices();
            }
            catch (Exception e)
            {
                _logger.LogError("Failed to update core in Windows: " + e.Message + " : " + e.StackTrace);
                ProcessManager.StartServices();
            }
        }

        private void MoveDirectory(string source, string target)
        {
            // Trailing backslashes and spaces are trimmed from both paths so the Replace below
            // maps the source prefix onto the target cleanly.
            var sourcePath = source.TrimEnd('\\', ' ');
            var targetPath = target.TrimEnd('\\', ' ');

            string[] subDirectories = Directory.GetDirectories(sourcePath);
            foreach (var subDirectory in subDirectories)
            {
                // For example, source C:\App\download, target C:\App and subfolder
                // C:\App\download\lib give C:\App\lib.
                var targetSubDirectory = subDirectory.Replace(sourcePath, targetPath);
                if (!Directory.Exists(targetSubDirectory))
                {
                    Directory.CreateDirectory(targetSubDirectory);
                }

                foreach (var file in Directory.GetFiles(subDirectory))
                {
                    var destFile = Path.Combine(targetSubDirectory, Path.GetFileName(file));
                    File.Move(file, destFile, true);
                }

                // Recursion repeats the same mapping one level down after this level's files have
                // been moved.
                MoveDirectory(subDirectory, targetSubDirectory);
            }

            // The delete is recursive, but it runs only once no files sit directly in the source.
            // At the top level this removes the download folder, so the next pass finds nothing
            // unless a top-level file failed to move.
            if (Directory.Exists(sourcePath) && Directory.GetFiles(sourcePath).Length == 0)
            {
                Directory.Delete(sourcePath, true);
            }
        }

        private void UpdateDownloadedFilesForLinux()
        {
            try
            {
                _logger.LogInformation("Start updating in Linux (GalroTixCore)");

                ProcessStartInfo startInfo = new ProcessStartInfo();
                // Linux uses a fixed script path, while macOS builds the path under the current
                // user's Applications folder.
                startInfo.FileName = "/srv/GalrotixAgent/updateShells/GalroTixCore.sh";
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;

                using Process process = Process.Start(startInfo);
                // Output is read to the end before waiting, because waiting first could block if
                // the script fills the redirected pipe.
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                _logger.LogInformation("Finish updating in Linux (GalroTixCore) => result = " + result);
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, at information level. The download folder is
                // checked again on the next pass.
                _logger.LogInformation("Failed to update core in Linux: " + e.StackTrace);
            }
        }

        private void UpdateDownloadedFilesForMacOS()
        {
            try
            {
                _logger.LogInformation("Start updating in MacOS (GalroTixCore)");

                var currentUserName = System.Environment.UserName;

                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "/Users/" + currentUserName + "/Applications/GalrotixAgent/updateShells/GalroTixCore.sh";
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;

                using Process process = Process.Start(startInfo);
                string result = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                _logger.LogInformation("Finish updating in MacOS (GalroTixCore) => result = " + result);
            }
            catch (Exception e)
            {
                _logger.LogInformation("Failed to update core in MacOS: " + e.StackTrace);
            }
        }
    }
}
