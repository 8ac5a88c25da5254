/*
 * Static helpers for the agent: moving update files into place, reading a MAC address from the ARP
 * table, identifying a printer over SNMP with rules fetched from the server, and choosing the
 * active network interface and its IPv4 addresses. GetPrinter combines SnmpService and
 * DeviceService results into one PrinterInfo. GetLocalIPs relies on IsNetworkAvailable to select a
 * single interface.
 */
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using QuavoFen.Models;
using QuavoFen.Services;

namespace QuavoFen
{
    public class Utils
    {
        /// <summary>
        /// This is a Windows API function, and it is called only on the Windows branch of
        /// GetMACAddressFromARP.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        public static void UpdatingZipFileExtractToDirectory(string zipFile, string extractDirectory)
        {
            // This overload throws an IOException if a file being extracted already exists in the
            // target directory.
            ZipFile.ExtractToDirectory(zipFile, extractDirectory);
        }

        /// <summary>
        /// 디렉토리 복사
        /// </summary>
        /// <param name="srcDirPath"></param>
        /// <param name="destDirPath"></param>
        public static void DirectoryCopy(string srcDirPath, string destDirPath)
        {
            // Each top-level file is moved, not copied, overwriting same-named files at the
            // destination; the source keeps its subdirectories, which are not processed.
            DirectoryInfo srcDir = new DirectoryInfo(srcDirPath);

            if (!srcDir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + srcDirPath);
            }

            if (!Directory.Exists(destDirPath))
            {
                Directory.CreateDirectory(destDirPath);
            }

            FileInfo[] files = srcDir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirPath, file.Name);
                file.MoveTo(temppath, true);
            }
        }

        /// <summary>
        /// 파일 복사
        /// </summary>
        public static void FileCopy(string srcPath, string destPath)
        {
            FileInfo fileInfo = new FileInfo(srcPath);
            if (fileInfo.Exists == false)
            {
                throw new FileNotFoundException("Source file does not exist or could not be found: " + srcPath);
            }

            // The file is moved with overwrite, so afterward it exists only at destPath.
            fileInfo.MoveTo(destPath, true);
        }

        public static string GetMACAddressFromARP(string ip)
        {
            // Off Windows the kernel's ARP table (/proc/net/arp: address, type, flags, MAC, ...) answers.
            if (!OperatingSystem.IsWindows())
                return File.ReadLines("/proc/net/arp").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries)).FirstOrDefault(f => f[0] == ip)?[3];
            var addr = IPAddress.Parse(ip);
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            // The IPv4 address bytes, in network order, are packed into the int SendARP expects; a
            // nonzero return means no reply and yields null.
            if (SendARP(BitConverter.ToInt32(addr.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen) != 0)
                return null;

            var macAddressString = new StringBuilder();
            for (int i = 0; i < macAddr.Length; i++)
            {
                if (macAddressString.Length > 0)
                    macAddressString.Append(":");
                // Produces lowercase colon-separated hex, so bytes 0x00 0x1A 0x2B 0x3C 0x4D 0x5E
                // give 00:1a:2b:3c:4d:5e.
                macAddressString.AppendFormat("{0:x2}", macAddr[i]);
            }
            return macAddressString.ToString();
        }

        public static async Task<PrinterInfo> GetPrinter(SnmpService snmpService, DeviceService deviceService, string ipAddress)
        {
            PrinterInfo printer = new PrinterInfo();
            var sysDesc = snmpService.GetSysDesc(ipAddress);
            if (string.IsNullOrEmpty(sysDesc))
            {
                return null;
            }
            var vendor = snmpService.GetVendorName(ipAddress);
            FindPrinterRuleResponse data = await deviceService.GetFindPrinterRule(new Dictionary<string, string>() { { "sysDesc", sysDesc }, { "vendorName", vendor } });

            // Returns null both when the device answers no sysDesc and when the server has no
            // matching rule.
            if (data == null)
            {
                return null;
            }

            string vendorName = data.VendorName;
            // The model and serial OIDs come from the server's rule, so each vendor is queried at
            // the locations the rule names rather than fixed ones.
            string modelName = snmpService.GetModelName(ipAddress, data.ModelNameOID.ToArray());

            // For the two vendor prefixes checked, a model name not found inside sysDesc (ignoring
            // case) is replaced by the sysDesc text before the first ';', so "Model X;V1" gives
            // "Model X".
            if (vendorName.ToLower().StartsWith("fuji") || vendorName.ToLower().StartsWith("samsung"))
            {
                if (!sysDesc.ToLower().Contains(modelName.ToLower()))
                {
                    modelName = sysDesc.Split(';')[0];
                }
            }

            string serialNumber = snmpService.GetSerialNumber(ipAddress, data.SerialOID.ToArray());

            string macAddress = GetMACAddressFromARP(ipAddress);

            printer.VendorName = vendorName;
            printer.ModelName = modelName;
            printer.SerialNumber = serialNumber;
            printer.IpAddress = ipAddress;
            printer.MacAddress = macAddress;

            return printer;
        }


        public static NetworkInterface IsNetworkAvailable()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return null;

            var networkInterface = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface ni in networkInterface)
            {
                // Returns the first interface, in enumeration order, that is up and is not
                // loopback, tunnel, or named or described as virtual.
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel && ni.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 && ni.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 && !ni.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    return ni;
                }
            }

            return null;
        }

        public static List<string> GetLocalIPs()
        {
            var ipList = new List<string>();
            var networkInterface = IsNetworkAvailable();
            if (networkInterface != null)
            {
                var ipProperties = networkInterface.GetIPProperties();
                foreach (UnicastIPAddressInformation ip in ipProperties.UnicastAddresses)
                {
                    // Only the IPv4 addresses of that single chosen interface are kept; the list
                    // is empty when no interface qualifies.
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipList.Add(ip.Address.ToString());
                    }
                }
            }
            return ipList;
        }
    }
}
