/*
 * Stores and loads this agent's settings as JSON files in a conf folder under the application base
 * directory: login info, device info, the printer list, installed component versions and the
 * installer version. Most readers hide failures and return null, an empty object or built-in
 * defaults, so callers must handle those values. Named config files are reached through
 * GetConfigFilePath, which rejects names that resolve outside the conf folder. Log helpers find
 * the newest-looking log file by prefix and read it while it may still be open for writing.
 */
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using QuavoFen.Models;

namespace QuavoFen{
    public class MpsConfigurationManager{
        private const string LoginInfoFileName = "loginInfo.json";
        private const string DeviceInfoFileName = "deviceInfo.json";
        private const string PrinterInfoFileName = "printerInfos.json";

        private const string UpdateVersionInfoFileName = "versions.json";

        private const string InstallerVersionFileName = "installerversion.json";

        /// <summary>
        /// Checked once at type load; InitializeVersionInfos and the path comparison in
        /// GetConfigFilePath use them.
        /// </summary>
        static readonly bool isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        static readonly bool isLinux = RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
        static readonly bool isOSX = RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
        
        /// <summary>
        /// Builds the conf path and creates the folder on every call, so writers never fail because
        /// the folder is missing.
        /// </summary>
        private static string GetConfigurationFolder()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;

            var configFolder = basePath + Path.DirectorySeparatorChar + "galrotix" + Path.DirectorySeparatorChar + "conf";

            if (!Directory.Exists(configFolder)) Directory.CreateDirectory(configFolder);

            return configFolder;
        }

        public static void SetLoginInfo(LoginInfo loginInfo){
            
            
            var json = JsonConvert.SerializeObject(loginInfo);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), LoginInfoFileName), json);
        }

        

        /// <summary>
        /// Returns null on any failure, including a missing file, which ProcessCommands treats as
        /// not logged in.
        /// </summary>
        public static LoginInfo? GetLoginInfo(){
            try
            {
                return JsonConvert.DeserializeObject<LoginInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), LoginInfoFileName)));
            }
            catch {
                return null;
            }
        }

        public static void SetPrinterInfos(List<PrinterInfo> printerInfos) {
            var json = JsonConvert.SerializeObject(printerInfos);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(),PrinterInfoFileName), json);
        }
        public static void SetDeviceInfo(DeviceInfo deviceInfo)
        {
            var json = JsonConvert.SerializeObject(deviceInfo);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), DeviceInfoFileName), json);
        }

        /// <summary>
        /// Falls back to an empty DeviceInfo instead of null when the file is missing or
        /// unreadable.
        /// </summary>
        public static DeviceInfo? GetDeviceInfo()
        {
            try
            {
                return JsonConvert.DeserializeObject<DeviceInfo>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), DeviceInfoFileName)));
            }
            catch (Exception ex) { 
            
            }
            return new DeviceInfo();
        }

        /// <summary>
        /// Throws if the file doesn't exist or the name resolves outside the conf folder; callers
        /// catch and report it.
        /// </summary>
        public static string? GetConfigInfo(string configFileName)
        {            
            return File.ReadAllText(GetConfigFilePath(configFileName));
            
        }
        public static void SetConfigInfo(string configFileName, string jsonData)
        {
            File.WriteAllText(GetConfigFilePath(configFileName), jsonData);
        }

        /// <summary>
        /// Resolves the name against the conf folder and requires the full path to stay inside it.
        /// For example, folder /app/conf with "../x.json" resolves to /app/x.json, which lacks the
        /// /app/conf/ prefix and throws.
        /// </summary>
        private static string GetConfigFilePath(string configFileName)
        {
            var configFolder = Path.GetFullPath(GetConfigurationFolder());
            var filePath = Path.GetFullPath(Path.Combine(configFolder, configFileName));
            // The trailing separator keeps a sibling such as /app/confX from passing the prefix
            // test.
            var folderPrefix = configFolder.EndsWith(Path.DirectorySeparatorChar) ? configFolder : configFolder + Path.DirectorySeparatorChar;
            // Case is ignored on Windows, which matches its usual case-insensitive file system.
            var comparison = isWindows ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            if (!filePath.StartsWith(folderPrefix, comparison))
                throw new UnauthorizedAccessException("Config file name is outside the configuration folder: " + configFileName);
            return filePath;
        }
        /// <summary>
        /// A missing or unreadable file yields an empty list after printing the message to the
        /// console.
        /// </summary>
        public static List<PrinterInfo>? GetPrinterInfos(){
            try
            {
                return JsonConvert.DeserializeObject<List<PrinterInfo>>(File.ReadAllText(Path.Combine(GetConfigurationFolder(),PrinterInfoFileName)));
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
                return new List<PrinterInfo>();           
            }
        }

        /// <summary>
        /// When versions.json can't be read, the built-in defaults are returned but not saved.
        /// </summary>
        public static List<UpdateVersionInfo> GetCurrentVersionInfos()
        {
            try
            {
                var printerInfoStr = File.ReadAllText(Path.Combine(GetConfigurationFolder(), UpdateVersionInfoFileName));
                return JsonConvert.DeserializeObject<List<UpdateVersionInfo>>(printerInfoStr);
            }
            catch (Exception ex)
            {
                return InitializeVersionInfos();
            }
        }

        /// <summary>
        /// A file without the installerVersion key returns null, while a read or parse failure
        /// returns the built-in default.
        /// </summary>
        public static string GetInstallerVersion()
        {
            try
            {
                Dictionary<string, string> dictInfo = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(GetConfigurationFolder(), InstallerVersionFileName)));

                dictInfo.TryGetValue("installerVersion", out string? installerVersion);

                return installerVersion;
            }
            catch (Exception ex)
            {
                return "3.0.0.2";
            }
        }

        /// <summary>
        /// Builds four default entries, one agent executable and three services, all sharing a
        /// device type picked from the operating system.
        /// </summary>
        public static List<UpdateVersionInfo> InitializeVersionInfos()
        {
            List<UpdateVersionInfo> currentVersions = new List<UpdateVersionInfo>();

            // Any operating system other than the three checked keeps this Windows value.
            var deviceType = "PCV3";


            if (isWindows) {
                deviceType = "PCV3";
            }
            if (isLinux) {
                deviceType = "DV";
            }
            if (isOSX) {
                deviceType = "OX";
            }

            currentVersions.Add(new UpdateVersionInfo
            {
                AppType = "EXE",
                AppName = "GalroTixAgentV3",
                ServiceName = null,
                DeviceType = deviceType,
                Version = "3.0.0.2"
            });

            currentVersions.Add(new UpdateVersionInfo
            {
                AppType = "SVC",
                AppName = "GalroTixMpsSvcV3",
                ServiceName = "GalrotixMpsMonitoringService",
                DeviceType = deviceType,
                Version = "3.0.0.2"
            });

            currentVersions.Add(new UpdateVersionInfo
            {
                AppType = "SVC",
                AppName = "GalroTixUpdateSvcV3",
                ServiceName = "GalrotixMpsUpdateService",
                DeviceType = deviceType,
                Version = "3.0.0.2"
            });

            currentVersions.Add(new UpdateVersionInfo
            {
                AppType = "COU",
                AppName = "GalroTixCoreSvcV3",
                ServiceName = "QuavoFenUpdateService",
                DeviceType = deviceType,
                Version = "3.0.0.2"
            });

            return currentVersions;
        }

        public static void SetCurrentVersionInfos(List<UpdateVersionInfo> updateVersions)
        {
            var updateVersionInfos = JsonConvert.SerializeObject(updateVersions);
            File.WriteAllText(Path.Combine(GetConfigurationFolder(), UpdateVersionInfoFileName), updateVersionInfos);
        }


        /// <summary>
        /// Only builds the path; the folder is not created, so readers must check that it exists.
        /// </summary>
        public static string GetLogFolder()
        {
            var basePath = AppDomain.CurrentDomain.BaseDirectory;
            return basePath + Path.DirectorySeparatorChar + "Logs";
        }

        /// <summary>
        /// Returns null when the file is missing instead of throwing.
        /// </summary>
        public static string? ReadFileText(string path, string fileName)
        {
            var logPath = Path.Combine(path, fileName);
            if (File.Exists(logPath))
                return File.ReadAllText(logPath);
            return null;
        }

        /// <summary>
        /// Picks one log file by name prefix and returns its full text, or null when the folder or
        /// a match is missing.
        /// </summary>
        public static string? ReadMaxLogFile(string path, string startWithFileName)
        {
            if (Directory.Exists(path))
            {
                // The filter needs the full path to contain "Logs" plus separator plus the prefix,
                // so it only matches files directly inside a folder named Logs.
                var fileNameContent = Directory.GetFiles(path)
                                   .Where(f => f.Contains($"Logs{Path.DirectorySeparatorChar}{startWithFileName}"))
                                   .OrderByDescending(f => f)
                                   .OrderByDescending(f => f.Length)
                                   .Select(f => f)
                                   .FirstOrDefault();
                // Stays null for an empty file, because the loop never appends.
                string? contents = null;

                if (fileNameContent != null)
                {

                    // FileShare.ReadWrite lets the read succeed while the logger still has the
                    // file open for writing.
                    using (FileStream fs = System.IO.File.Open(fileNameContent, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        byte[] ReadBuffer = new byte[1024];

                        UTF8Encoding enc = new UTF8Encoding(true);
                        // One decoder for the whole file keeps a multi-byte character that a
                        // 1024-byte chunk boundary splits.
                        Decoder decoder = enc.GetDecoder();
                        char[] chars = new char[enc.GetMaxCharCount(ReadBuffer.Length)];

                        int bytesRead;
                        // Text is built chunk by chunk until Read returns 0 at end of file.
                        while ((bytesRead = fs.Read(ReadBuffer, 0, ReadBuffer.Length)) > 0)
                        {
                            contents += new string(chars, 0, decoder.GetChars(ReadBuffer, 0, bytesRead, chars, 0));
                        }

                    }
                    return contents;
                }


            }
            return null;
        }



    }
}
