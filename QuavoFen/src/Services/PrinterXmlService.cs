/*
 * Reads XML status documents from printers and extracts values by XPath. Documents arrive either
 * over the network through NetworkManager or, on Windows, from a USB-attached device through
 * UsbDeviceHPPrinter using a raw HTTP request string. Both routes end in GetXmlValuesPairs, which
 * registers namespace prefixes from a compact "prefix@uri" list before running the query. XML can
 * also be sent to a device by POST or PUT.
 */
using System.Runtime.InteropServices;
using System.Xml;
using QuavoFen.Modules;
using QuavoFen.Network;

namespace QuavoFen.Services
{
    public class PrinterXmlService
    {
        private readonly NetworkManager _networkManager = new NetworkManager();

        /// <summary>
        /// Parses entries like "ns@urn:a, x@urn:b" into prefix and URI pairs, trimming spaces;
        /// every entry must contain '@' or the index [1] throws. The passed manager is filled in
        /// place, so on empty input it simply stays empty and unprefixed queries still work.
        /// </summary>
        private XmlNamespaceManager GetXmlNamespaceManager(XmlNamespaceManager nsmgr, string xmlNamespaces)
        {
            if (string.IsNullOrEmpty(xmlNamespaces))
            {
                return null;
            }

            var namespacePairs = xmlNamespaces.Split(',').Select(name => new KeyValuePair<string, string>(name.Split('@')[0], name.Split('@')[1]));

            foreach (var pair in namespacePairs)
            {
                nsmgr.AddNamespace(pair.Key.Trim(), pair.Value.Trim());
            }

            return nsmgr;
        }

        public async Task<List<KeyValuePair<string, string>>> GetXmlValue(string url, string xmlPath, string xmlNamespaces, bool isAuth = false, int authType = 0, string userId = "", string password = "")
        {
            // The optional authentication settings are handed straight to doGet; parsing failures
            // from malformed XML propagate to the caller.
            string xmlString = await _networkManager.doGet(url, isAuth, authType, userId, password);
            List<KeyValuePair<string, string>> list = GetXmlValuesPairs(xmlString, xmlPath, xmlNamespaces);
            return list;
        }

        /// <summary>
        /// USB HP 프린터 장비용 관리정보 수집
        /// </summary>
        /// <returns></returns>
        public async Task<List<KeyValuePair<string, string>>> GetHPDeviceXmlValue(UsbDeviceHPPrinter usbDeviceHpPrinter, string deviceId, string baseUrl, string xmlPath, string xmlNamespaces)
        {
            // Returns null off Windows, when no device matches deviceId, when baseUrl lacks
            // /DevMgmt, or when the device returns no XML.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var printerDevice = await usbDeviceHpPrinter.GetPrinterDevice(deviceId);

                if (printerDevice != null && baseUrl.Contains("/DevMgmt"))
                {
                    var xmlUrl = GetHpDeviceUrl(baseUrl);

                    var xmlString = await usbDeviceHpPrinter.doGetXml(printerDevice, xmlUrl);

                    if (xmlString == null)
                        return null;

                    return GetXmlValuesPairs(xmlString, xmlPath, xmlNamespaces);
                }
            }
            return null;
        }

        public string GetHpDeviceUrl(string baseUrl)
        {
            string requestUrl = baseUrl.Substring(baseUrl.IndexOf("/DevMgmt"));

            string xmlUrl = $"GET {requestUrl} HTTP/1.1\r\nHOST: localhost\r\n\r\n";

            return xmlUrl;
        }

        public async Task<string> GetHPDeviceXml(UsbDeviceHPPrinter usbDeviceHpPrinter, string deviceId, string baseUrl)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var printerDevice = await usbDeviceHpPrinter.GetPrinterDevice(deviceId);

                if (printerDevice != null && baseUrl.Contains("/DevMgmt"))
                {
                    var xmlUrl = GetHpDeviceUrl(baseUrl);

                    // Applies the same checks as the value variant but returns the raw XML text
                    // instead of parsed pairs.
                    return await usbDeviceHpPrinter.doGetXml(printerDevice, xmlUrl);
                }
            }
            return null;
        }

        public List<KeyValuePair<string, string>> GetXmlValuesPairs(string xml, string xmlPath, string xmlNamespaces)
        {
            List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xml);
            XmlNamespaceManager xmlNameSpaceManager = new XmlNamespaceManager(xmlDoc.NameTable);
            GetXmlNamespaceManager(xmlNameSpaceManager, xmlNamespaces);

            // Keys are "0", "1", ... in document order; a prefix used in xmlPath that was not
            // registered makes SelectNodes throw an XPathException.
            var nodes = xmlDoc.SelectNodes(xmlPath, xmlNameSpaceManager);
            int i = 0;
            if(nodes!=null)
            {
                foreach (XmlNode node in nodes)
                {
                    keyValuePairs.Add(new KeyValuePair<string, string>((i++).ToString(), node.InnerText));
                }
            }            

            return keyValuePairs;
        }

        public async Task<string> sendXmlPostData(string url, string xmlPostData)
        {
            // Returns the device's reply text unchanged, with no parsing.
            var xmlString = await _networkManager.doXmlPost(url, xmlPostData);
            return xmlString;
        }

        public async Task<string> sendXmlPutData(string url, string xmlPutData)
        {
            var xmlString = await _networkManager.doXmlPut(url, xmlPutData);
            return xmlString;
        }
    }
}
