/*
 * Registers printers, forwards monitoring data and reads local network facts for the agent.
 * AddPrinter merges the selected printers into the locally saved list, syncs the whole list to the
 * server through DeviceService, stores it, then passes the newly added printers to a monitoring
 * manager. The logger given to AddPrinter or MpsMonitoringServiceSync is kept in a static field,
 * and the monitoring manager is created from it on first use and then shared by both methods.
 * IsNetworkAvailable picks one interface that is up and looks physical, GetLocalIPs lists its IPv4
 * addresses, and GetMACAddressFromARP asks Windows for a MAC over ARP.
 */
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using QuavoFen;
using QuavoFen.Models;
using QuavoFen.Services;
namespace TalraVia.Biz
{
    public class PrinterUtils
    {
        /// <summary>
        /// Set by AddPrinter and MpsMonitoringServiceSync on each call and read back through
        /// GetLogger; it stays null until one of them runs, which is why GetMonitoringPrinter uses
        /// ?. on it.
        /// </summary>
        private static ILogger _logger;
        /// <summary>
        /// Created once, with whatever logger is current at that moment, and reused afterwards;
        /// later logger changes do not reach it.
        /// </summary>
        private static MpsMonitoringManager mpsMonitoringManager;

        /// <summary>
        /// Win32 ARP lookup: DestIP and SrcIP are IPv4 addresses packed into an int, pMacAddr
        /// receives the hardware address, and PhyAddrLen is the buffer size going in and the
        /// written length coming out; 0 means success.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(int DestIP, int SrcIP, [Out] byte[] pMacAddr, ref UInt32 PhyAddrLen);

        /// <summary>
        /// Returns the merged list on success or when nothing new was added, null when the server
        /// rejects the sync, and whatever list was loaded so far if an exception is caught. Nothing
        /// is merged unless the saved login has a device serial.
        /// </summary>
        public static async Task<List<PrinterInfo>> AddPrinter(DeviceService deviceService, List<PrinterInfo> printerInfos, ILogger logger)
        {
            _logger = logger;
            List<PrinterInfo> localSavedPrinterList = null;
            bool isNewPrinterAdded = false;
            try
            {
                LoginInfo loginInfo = MpsConfigurationManager.GetLoginInfo();
                localSavedPrinterList = MpsConfigurationManager.GetPrinterInfos();
                if (loginInfo != null && !string.IsNullOrEmpty(loginInfo.DeviceSerial))
                {

                    foreach (var info in printerInfos)
                    {
                        // Only these three statuses are candidates; printers with any other status
                        // are skipped without a message.
                        if (info.Status == "Connected" ||
                             info.Status == "New Printer" ||
                             info.Status == "Manual")
                        {
                            // A printer is a duplicate only when serial, MAC and IP all match one
                            // saved entry, so a known printer whose IP changed is added again as a
                            // new entry.
                            if (localSavedPrinterList.Exists(p => p.SerialNumber.Equals(info.SerialNumber) && p.MacAddress.Equals(info.MacAddress) && p.IpAddress.Equals(info.IpAddress)))
                            {
                                MessageBox.Show(info.ModelName + ":" + info.SerialNumber + " was already added", "GalroTix");
                                continue;
                            }
                            else
                            {
                                info.DeviceSerial = loginInfo.DeviceSerial;
                                // Status "0" marks entries added in this call; the monitoring sync
                                // below selects printers from printerInfos by this value.
                                info.Status = "0";
                                localSavedPrinterList.Add(info);
                                isNewPrinterAdded = true;

                            }
                        }
                    }

                    if (isNewPrinterAdded)
                    {
                        // The whole saved list is sent, not just the new printers, and it is
                        // stored locally only after the server answers with status "S".
                        var apiResponse = await deviceService.SyncRegisteredPrinters(localSavedPrinterList);
                        if (!"S".Equals(apiResponse.header.Status))
                        {
                            MessageBox.Show(MainApp.GetDynamicResourceString("failToRegisterPrinter"), "GalroTix");
                            return null;
                        }
                        try
                        {
                            MpsConfigurationManager.SetPrinterInfos(localSavedPrinterList);
                            if (mpsMonitoringManager == null)
                                mpsMonitoringManager = new MpsMonitoringManager(GetLogger());
                            var errorResult = mpsMonitoringManager.MpsMonitoringServiceSync(printerInfos.Where(p => p.Status == "0").ToList());

                            // An empty string means the monitoring sync reported no error; any
                            // other text is shown as is.
                            if (errorResult != "")
                            {
                                MessageBox.Show(errorResult, "Monitoring Sync Result");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A monitoring failure is reported but does not undo the stored list,
                            // which is still returned.
                            logger.LogError("Error sending monitoring data: " + ex.StackTrace);

                            MessageBox.Show(ex.Message, "Monitoring Sync Exception");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("AddPrinter: " + ex.StackTrace);
                MessageBox.Show(ex.Message, "AddPrinter Try");

            }
            return localSavedPrinterList;
        }

        /// <summary>
        /// Sends the given printers to the monitoring manager only when the saved login has a
        /// device serial; error text or exceptions are shown in a message box, not thrown.
        /// </summary>
        public static void MpsMonitoringServiceSync(List<PrinterInfo> printerInfos, ILogger logger)
        {
            _logger = logger;
            LoginInfo loginInfo = MpsConfigurationManager.GetLoginInfo();
            if (loginInfo != null && !string.IsNullOrEmpty(loginInfo.DeviceSerial))
            {

                try
                {
                    if (mpsMonitoringManager == null)
                        mpsMonitoringManager = new MpsMonitoringManager(GetLogger());
                    var errorResult = mpsMonitoringManager.MpsMonitoringServiceSync(printerInfos);
                    if (errorResult != "")
                    {
                        MessageBox.Show(errorResult);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError("Error sending monitoring data: " + ex.StackTrace);

                    MessageBox.Show(ex.Message);
                }
            }
        }

        public static ILogger GetLogger()
        {
            return _logger;
        }

        public static string GetMACAddressFromARP(string ip)
        {
            // IPAddress.Parse throws on a malformed string, and nothing here catches it.
            System.Net.IPAddress destIp = System.Net.IPAddress.Parse(ip);

            byte[] macAddr = new byte[6];
            UInt32 macAddrLen = (uint)macAddr.Length;

            // GetAddressBytes gives the address in network order and BitConverter.ToInt32 reads
            // those bytes in machine order, so the int keeps the bytes in the layout SendARP
            // expects; source 0 lets Windows choose the interface.
            int ret = SendARP(BitConverter.ToInt32(destIp.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen);
            // Any nonzero result, such as an unreachable host, yields null.
            if (ret != 0)
                return null;

            StringBuilder macAddress = new StringBuilder();
            // Formats all six bytes as lowercase hex joined by colons; for example, bytes 0A 1B 2C
            // 3D 4E 5F give "0a:1b:2c:3d:4e:5f".
            for (int i = 0; i < macAddr.Length; i++)
            {
                if (macAddress.Length > 0)
                    macAddress.Append(":");
                macAddress.AppendFormat("{0:x2}", macAddr[i]);
            }

            return macAddress.ToString();

        }

        /// <summary>
        /// Returns the first interface, in GetAllNetworkInterfaces order, that is up, is not
        /// loopback or tunnel, and has no "virtual" in its name or description. It returns null
        /// when none qualifies or the machine reports no network at all.
        /// </summary>
        public static System.Net.NetworkInformation.NetworkInterface IsNetworkAvailable()
        {

            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            { return null; }

            System.Net.NetworkInformation.NetworkInterface[] interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (System.Net.NetworkInformation.NetworkInterface i in interfaces)
            {
                if (i.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    if ((i.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
                        && (i.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                        && (i.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0)
                        && (i.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0)
                        && (!i.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase)))
                    {
                        return i;
                    }
                }
            }

            return null;

        }

        /// <summary>
        /// Lists only the IPv4 addresses of that one interface, as strings; the list is empty when
        /// no interface qualifies.
        /// </summary>
        public static List<String> GetLocalIPs()
        {
            List<String> ipAddrList = new List<String>();
            System.Net.NetworkInformation.NetworkInterface item = IsNetworkAvailable();
            if (item != null)
            {
                foreach (System.Net.NetworkInformation.UnicastIPAddressInformation ip in item.GetIPProperties().UnicastAddresses)
                {
                    if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        ipAddrList.Add(ip.Address.ToString());
                    }
                }
            }
            return ipAddrList;
        }

        /// <summary>
        /// After a thrown exception it shows the message and returns null, the same value a null
        /// service result would give.
        /// </summary>
        public static async Task<MonitoringPrinter> GetMonitoringPrinter(DeviceService deviceService, PrinterInfo printer)
        {
            try
            {
                return await deviceService.GetMonitoringPrinter(printer);

            }
            catch (Exception ex)
            {
                _logger?.LogError("Error sending monitoring data: " + ex.StackTrace);

                MessageBox.Show(ex.Message);
            }
            return null;

        }

        /// <summary>
        /// Builds the upload from the printer's identifiers and the given MIB key/value pairs and
        /// sends it with a new DeviceService; exceptions reach the caller.
        /// </summary>
        public static async Task<MPSApiResponse> SendMIBToServer(PrinterInfo printerInfo, List<KeyValuePair<string, string>> itemsSource)
        {
            SendMibData sendMIBData = new SendMibData()
            {
                DeviceSerial = printerInfo.DeviceSerial,
                ManufacturerName = printerInfo.VendorName,
                ModelName = printerInfo.ModelName,
                Serial = printerInfo.SerialNumber,
                MIB = itemsSource
            };

            return await new DeviceService().SendMIBToServer(sendMIBData);
        }

    }

}
