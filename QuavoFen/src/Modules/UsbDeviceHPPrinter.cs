/*
 * Talks to a printer attached over USB. A shared static factory lists connected serial and USB
 * devices, and the first one whose ID contains vid_03f0 is taken as the printer.
 * GetHpUsbPrinterInfo opens that device, writes a request built by PrinterXmlService, reads the
 * XML reply through doGetXml, and takes the model and serial number from it by XPath.
 * GetSupplyHpXmlData and GetCommonHpXmlData fetch XML through PrinterXmlService.GetHPDeviceXml,
 * passing this instance, and turn each SupplyOids or CommonOids entry into a PrinterRuleResult
 * keyed by its code. doGetXml disposes the device it is given, so each request needs a freshly
 * obtained IDevice.
 */
using Device.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SerialPort.Net.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using QuavoFen.Models;
using QuavoFen.Services;
using Usb.Net;
using Usb.Net.Windows;

namespace QuavoFen.Modules
{
    public class UsbDeviceHPPrinter
    {
        private static readonly ILoggerFactory _loggerFactory
               = LoggerFactory.Create(builder => builder.SetMinimumLevel(LogLevel.Trace));

        /// <summary>
        /// One static factory serves every instance and merges Windows serial-port and USB device
        /// enumeration; both inner factories are created with null loggers.
        /// </summary>
        private static readonly IDeviceFactory _allFactories = new WindowsSerialPortDeviceFactory(null)
                                                                .Aggregate(WindowsUsbDeviceFactoryExtensions.CreateWindowsUsbDeviceFactory((ILoggerFactory)null), null);

        /// <summary>
        /// Returns the first matching device ID, or an empty string when none is connected;
        /// Contains compares ordinally, so the ID must hold vid_03f0 in lower case.
        /// </summary>
        public async Task<string> GetPrinterDeviceId()
        {
            string deviceId = string.Empty;
            var deviceDefinitions = (await _allFactories.GetConnectedDeviceDefinitionsAsync().ConfigureAwait(false))
                            .Where(d => d.DeviceId.Contains("vid_03f0"));

            var device = deviceDefinitions.FirstOrDefault();
            if (device != null)
            {
                deviceId = device.DeviceId;
            }
            return deviceId;
        }

        /// <summary>
        /// Keys are SN_TECH, SN_DEV_STAT, SN_PRT_STAT and SN_ERR_STAT from MpsConstants; every
        /// value, which is the XPath handed to GetXmlValuesPairs, is an empty string.
        /// </summary>
        public Dictionary<int, string> CommonOids = new Dictionary<int, string>
        {
             {10, "" },
             {20, "" },  //Device Status
             {21, "" },  //Printer Status
             {22, "" },  //Error Status
        };

        /// <summary>
        /// Keys are SN_ codes from MpsConstants and values are XPaths into ProductUsageDyn.xml;
        /// color (300) and description (380) share one XPath, while 280 and 220 have none because
        /// GetSupplyHpXmlData answers them with fixed values.
        /// </summary>
        public Dictionary<int, string> SupplyOids = new Dictionary<int, string>
        {
            // HP OID
            {300, "//pudyn:ProductUsageDyn/pudyn:ConsumableSubunit/pudyn:Consumable/dd:MarkerColor" },  //SupplyColor
            {280, "" },  //SupplyType
            {380, "//pudyn:ProductUsageDyn/pudyn:ConsumableSubunit/pudyn:Consumable/dd:MarkerColor" },  //SupplyDescription
            {220, "" },  //AccumulatedPercentPrinted
            {260, "//pudyn:ProductUsageDyn/pudyn:ConsumableSubunit/pudyn:Consumable/dd:ConsumableRawPercentageLevelRemaining" },  //SupplyLevel
        };

        /// <summary>
        /// Builds one PrinterRuleResult per SupplyOids entry from a single fetch of
        /// ProductUsageDyn.xml; an entry whose step throws is left out, so the list may be shorter
        /// than SupplyOids.
        /// </summary>
        public List<PrinterRuleResult> GetSupplyHpXmlData (string usbPath)
        {
            Dictionary<string, string> pairValues = new Dictionary<string, string>();
            string hpUsbPath = "/DevMgmt/ProductUsageDyn.xml";
            // Prefix@uri bindings separated by commas; pudyn and dd are the prefixes used in the
            // SupplyOids XPaths.
            string xmlNamespaces = "pudyn@http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11,dd@http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";
            PrinterXmlService xmlService = new PrinterXmlService();
            List<PrinterRuleResult> rstValues = new List<PrinterRuleResult>();
            List<KeyValuePair<string, string>> xmlValuePairs = new List<KeyValuePair<string, string>>();

            // Blocks on .Result until the fetch ends; a failure here lies outside the per-entry
            // try, so it leaves the method wrapped in an AggregateException.
            string deviceXML = xmlService.GetHPDeviceXml(this, usbPath, hpUsbPath).Result;
            foreach (KeyValuePair<int, string> sOid in SupplyOids)
            {
                try
                {
                    switch (sOid.Key)
                    {
                        // Code 220 never reads the XML: it always reports "100" for keys "1" to
                        // "4", and continue skips the shared Add below so the code appears once.
                        case 220:
                            rstValues.Add(new PrinterRuleResult()
                            {
                                PrinterRuleInfo = new PrinterRuleInfo()
                                {
                                    RuleCd = 220,
                                    Protocol = RuleProtocol.P_SNMP,
                                },
                                Result = new Dictionary<string, string>()
                                {
                                    {"1", "100" },
                                    {"2", "100" },
                                    {"3", "100" },
                                    {"4", "100" },
                                },
                            });
                            continue;
                        // Code 280 likewise reports a fixed "5" for keys "1" to "4".
                        case 280:
                            rstValues.Add(new PrinterRuleResult()
                            {
                                PrinterRuleInfo = new PrinterRuleInfo()
                                {
                                    RuleCd = 280,
                                    Protocol = RuleProtocol.P_SNMP,
                                },
                                Result = new Dictionary<string, string>()
                                {
                                    {"1", "5" },
                                    {"2", "5" },
                                    {"3", "5" },
                                    {"4", "5" },
                                },
                            });
                            continue;
                    }
                    // Remaining codes take the key/value pairs found at their XPath; ToDictionary
                    // throws on a repeated key, and the empty catch then drops just this code.
                    rstValues.Add(new PrinterRuleResult()
                    {
                        PrinterRuleInfo = new PrinterRuleInfo()
                        {
                            RuleCd = sOid.Key,
                            Protocol = RuleProtocol.P_SNMP,
                        },
                        Result = xmlService.GetXmlValuesPairs(deviceXML, sOid.Value, xmlNamespaces).ToDictionary(rr => rr.Key, rr => rr.Value)
                    });
                }
                catch(Exception)
                {
                }                
            }
            return rstValues;
        }

        /// <summary>
        /// Same shape as GetSupplyHpXmlData over CommonOids, but with no fixed-value codes, so
        /// every entry goes through GetXmlValuesPairs, and a fetch failure likewise escapes the
        /// loop's try.
        /// </summary>
        public List<PrinterRuleResult> GetCommonHpXmlData(string usbPath)
        {
            Dictionary<string, string> pairValues = new Dictionary<string, string>();
            string hpUsbPath = "";
            string xmlNamespaces = "";
            PrinterXmlService xmlService = new PrinterXmlService();
            List<PrinterRuleResult> rstValues = new List<PrinterRuleResult>();
            List<KeyValuePair<string, string>> xmlValuePairs = new List<KeyValuePair<string, string>>();

            string deviceXML = xmlService.GetHPDeviceXml(this, usbPath, hpUsbPath).Result;
            foreach (KeyValuePair<int, string> sOid in CommonOids)
            {
                try
                {
                    rstValues.Add(new PrinterRuleResult()
                    {
                        PrinterRuleInfo = new PrinterRuleInfo()
                        {
                            RuleCd = sOid.Key,
                            Protocol = RuleProtocol.P_SNMP,
                        },
                        Result = xmlService.GetXmlValuesPairs(deviceXML, sOid.Value, xmlNamespaces).ToDictionary(rr => rr.Key, rr => rr.Value)
                    });
                }
                catch (Exception)
                {
                }
            }
            return rstValues;
        }

        public async Task<PrinterInfo> GetHpUsbPrinterInfo(Action<PrinterInfo> findedPrinterInfo)        // USB로 연결된 HP 프린터
        {
            string strDeviceId = string.Empty;
            var deviceDefinitions = (await _allFactories.GetConnectedDeviceDefinitionsAsync().ConfigureAwait(false))
                            .Where(d => d.DeviceId.Contains("vid_03f0"));

            var deviceDefinition = deviceDefinitions.FirstOrDefault();
            if (deviceDefinition == null)
            {
                if (findedPrinterInfo != null) findedPrinterInfo(null);
                return null;
            }

            // Obtained outside the try below, so a failure to get the device propagates and the
            // callback is not called.
            var device = await _allFactories.GetDeviceAsync(deviceDefinition).ConfigureAwait(false);
            PrinterXmlService xmlService = new PrinterXmlService();

            PrinterInfo pInfo = null;
            // Any exception inside is swallowed, which leaves pInfo null for both the callback and
            // the return value.
            try
            {
                string hpUsbPath = "/DevMgmt/ProductConfigDyn.xml";
                string xmlPathForModel = "//prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:MakeAndModel";
                string xmlPathForSerialNo = "//prdcfgdyn2:ProductConfigDyn/prdcfgdyn:ProductInformation/dd:SerialNumber";
                string xmlNamespaces = "prdcfgdyn2@http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16,prdcfgdyn@http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05,dd@http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";

                if (device != null)
                {
                    string strUrl = xmlService.GetHpDeviceUrl(hpUsbPath);
                    string deviceXML = await doGetXml(device, strUrl);
                    if (deviceXML != null)
                    {
                        List<KeyValuePair<string, string>> modelPairs = xmlService.GetXmlValuesPairs(deviceXML, xmlPathForModel, xmlNamespaces);
                        List<KeyValuePair<string, string>> serialPairs = xmlService.GetXmlValuesPairs(deviceXML, xmlPathForSerialNo, xmlNamespaces);

                        // Both queries must match; only the first pair of each is used, so a reply
                        // with two SerialNumber nodes yields the first.
                        if (modelPairs.Count > 0 && serialPairs.Count > 0)
                        {
                            // UsbPath keeps the full device ID, the same value that
                            // GetPrinterDevice compares exactly.
                            pInfo = new PrinterInfo()
                            {
                                IsLocal = true,
                                ModelName = modelPairs[0].Value,
                                SerialNumber = serialPairs[0].Value,
                                IpAddress = "USB",
                                VendorName = "Hewlett-Packard",
                                UsbPath = device.DeviceId,
                                Status = "Connected"
                            };
                        }
                    }
                }
            }
            catch(Exception)
            {

            }

            if (findedPrinterInfo != null) findedPrinterInfo(pInfo);
            return pInfo;
        }

        /// <summary>
        /// Unlike the vid_03f0 search, this needs the exact device ID and returns null when that
        /// device is no longer listed.
        /// </summary>
        public async Task<IDevice> GetPrinterDevice(string deviceId)
        {
            var deviceDefinitions = (await _allFactories.GetConnectedDeviceDefinitionsAsync().ConfigureAwait(false))
                            .Where(d => d.DeviceId == deviceId);

            var deviceDefinition = deviceDefinitions.FirstOrDefault();
            if (deviceDefinition == null) return null;
            return await _allFactories.GetDeviceAsync(deviceDefinition).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends url as ASCII bytes and returns the reply's XML from its declaration onward, or
        /// null when the device is null, stays uninitialized, takes only part of the request, or
        /// sends nothing.
        /// </summary>
        public async Task<string> doGetXml(IDevice device, string url)
        {
            // Starts at 1 and again after each read with data, so the loop ends after the third empty
            // read in a row.
            int nRetry = 1;
            List<byte> readBytesList = new List<byte>();
            string response = null;
            if (device != null)
            {
                try
                {
                    if (!device.IsInitialized)
                    {
                        await device.InitializeAsync().ConfigureAwait(false);
                    }

                    if (device.IsInitialized)
                    {
                        byte[] urlBytes = Encoding.ASCII.GetBytes(url);
                        var bytesWritten = await device.WriteAsync(urlBytes).ConfigureAwait(false);

                        // A partial write skips reading altogether, and the method returns null.
                        if (urlBytes.Length == bytesWritten)
                        {
                            while (true)
                            {

                                // Thread.Sleep blocks the thread even inside this async method;
                                // after the last read with data, the loop waits at least 10 + 30 +
                                // 10 + 30 + 10 = 80 ms across three empty reads before breaking.
                                Thread.Sleep(10);
                                var result = await device.ReadAsync().ConfigureAwait(false);
                                if (result.BytesTransferred == 0)
                                {
                                    if (++nRetry > 3)
                                        break;

                                    Thread.Sleep(30);
                                }
                                else
                                {
                                    nRetry = 1;
                                    foreach (byte b in result.Data.ToArray())
                                    {
                                        // Every zero byte is dropped, so none reach the UTF-8
                                        // decoding.
                                        if (b != 0) readBytesList.Add(b);
                                    }
                                }
                            }

                            if (readBytesList.Count > 0)
                            {
                                // Strips the byte patterns RemoveChunkSizeLines matches before
                                // decoding; fewer than nine bytes make that method throw, and the
                                // exception is rethrown here.
                                RemoveChunkSizeLines(ref readBytesList);
                                response = Encoding.UTF8.GetString(readBytesList.ToArray());
                                // Text before "<?xml" is cut away; if the reply lacks it, IndexOf
                                // returns -1 and Substring throws, which leaves through the catch
                                // below.
                                response = response.Substring(response.IndexOf("<?xml")).Replace("\n", "").Replace("\r", "").Replace("\t", "");
                            }
                        }
                    }
                }
                catch (Exception exst)
                {
                    throw exst;
                }
                finally
                {
                    // Runs on every path, so the caller's device is closed and disposed even on
                    // success and cannot be reused.
                    device.Close();
                    device.Dispose();
                }
            }
            return response;
        }

        /// <summary>
        /// Edits the ASCII bytes in place: at each LF (0x0A) it tests three patterns, each with a
        /// CR (0x0D) four bytes on, and on a match removes the four bytes after the LF, CR
        /// included. For example, LF '2' 'D' '4' CR LF becomes LF LF.
        /// </summary>
        private void RemoveChunkSizeLines(ref List<byte> sources)
        {
            int i = 0, n;
            for (i = 0; i < sources.Count; i++)
            {
                // Pattern one checks only 'F' right after the LF and leaves the next two bytes
                // unchecked; the bound i < Count - 5 also requires one byte after the CR, so a
                // pattern at the very end is kept.
                if ((i < sources.Count - 5) && sources[i] == 0x0A &&   // N
                    sources[i + 1] == 0x46 &&   // F
                    sources[i + 4] == 0x0D)     // D2
                {
                    sources.RemoveRange(i + 1, 4);
                }
                else if ((i < sources.Count - 5) && sources[i] == 0x0A &&   // N
                    sources[i + 1] == 0x32 &&   // 2
                    sources[i + 2] == 0x44 &&   // D
                    sources[i + 4] == 0x0D)     // D2
                {
                    sources.RemoveRange(i + 1, 4);
                }
                else if ((i < sources.Count - 5) && sources[i] == 0x0A &&   // N
                    sources[i + 1] == 0x44 &&   // D
                    sources[i + 2] == 0x35 &&   // 5
                    sources[i + 3] == 0x30 &&   // 0
                    sources[i + 4] == 0x0D)     // D1
                {
                    sources.RemoveRange(i + 1, 4);
                }
            }

            // The tail test expects CR LF CR LF '0' CR LF CR LF as the last nine bytes and cuts
            // them off; with fewer than nine bytes, n is negative and the indexer throws
            // ArgumentOutOfRangeException.
            n = sources.Count - 9;
            if (sources[n] == 0x0D &&   // D2
                sources[n + 1] == 0x0A && // N
                sources[n + 2] == 0x0D && // D2
                sources[n + 3] == 0x0A && // N
                sources[n + 4] == 0x30 && // 0
                sources[n + 5] == 0x0D && // D1
                sources[n + 6] == 0x0A && // N
                sources[n + 7] == 0x0D && // D2
                sources[n + 8] == 0x0A) // N
            {
                sources.RemoveRange(n, 9);
            }
        }        

    }
}
