/*
 * Fetches an XML document from a device web page. It follows one meta-refresh redirect, and when
 * the reply carries the SES_ERR_URL marker it logs in with an SBID token and requests the page
 * again by POST. GetXml does all network work through the single NetworkManager held by the
 * instance. GetXmlValues then turns the returned text into position-keyed values with an XPath
 * query.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using QuavoFen.Network;

namespace QuavoFen.Services
{
    public class CannonPrinterXmlService
    {
        private readonly NetworkManager _networkManager = new NetworkManager();

        public CannonPrinterXmlService()
        {
        }

        public async Task<string> GetXml(string url)
        {
            Uri uri = new Uri(url);
            // This flag picks the scheme of the login URL and decides whether the final POST URL
            // is upgraded from http to https.
            bool isSSL = url.Contains("https");

            var xml = await _networkManager.doGet(url);

            // xml에 "http-equiv=\"refresh\"" 가 포함되어 있으면 해당 url로 다시 요청
            if (xml.Contains("http-equiv=\"refresh\""))
            {
                string meta = xml.Substring(xml.LastIndexOf("url=", StringComparison.OrdinalIgnoreCase) + 4).Split('"', '\'')[0];
                isSSL = true;
                xml = await _networkManager.doGet(meta);
            }

            if (xml.Contains("SES_ERR_URL"))
            {
                //Login 
                string loginXml = "";
                // The host and port come from the URL originally passed in, not from the redirect
                // target, with the fixed /rui/logon_manager.html path appended.
                string loginUrl = $"{((isSSL) ? "https://" : "http://")}{uri.Authority}{"/rui/logon_manager.html"}";
                List<Cookie> respCookies = new List<Cookie>();

                try
                {
                    loginXml = await _networkManager.doGet(loginUrl, respCookies);
                }
                catch (Exception)
                {
                    // If the first login page request throws, every "logon" is swapped for
                    // "login", giving /rui/login_manager.html; a second failure propagates to the
                    // caller.
                    loginUrl = loginUrl.Replace("logon", "login");
                    loginXml = await _networkManager.doGet(loginUrl, respCookies);
                }

                // Without an SBID on the login page nothing is posted, and the session error reply
                // from the earlier request is returned unchanged.
                if (loginXml.Contains("SBID"))
                {
                    // Finds "value=" after the SBID marker, skips its 7 characters value=" and
                    // reads up to the next double quote, so name="SBID" value="ab12" gives ab12.
                    string sbid = loginXml.Substring(loginXml.IndexOf("value=", loginXml.IndexOf("SBID")) + 7).Split('"')[0];
                    CookieContainer cookies = new CookieContainer();
                    respCookies.ForEach(c =>
                    {
                        // Cookies collected by the login request are re-scoped to /rui before
                        // being added, so the container sends them with the POST to the /rui page.
                        c.Path = "/rui";
                        cookies.Add(c);
                    });
                    HttpClientHandler handler = new HttpClientHandler()
                    {
                        CookieContainer = cookies
                    };
                    string reqUrl = url;
                    reqUrl = (isSSL) ? reqUrl.Replace("http:", "https:") : reqUrl;

                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, reqUrl);
                    var nameValueCollection = new List<KeyValuePair<string, string>>();

                    nameValueCollection.Add(new KeyValuePair<string, string>("SBID", sbid));

                    req.Content = new FormUrlEncodedContent(nameValueCollection);

                    xml = await _networkManager.doPost(reqUrl, handler, req);
                }
            }
            return xml;
        }

        public List<KeyValuePair<string, string>> GetXmlValues(string xml, string oid)
        {
            List<KeyValuePair<string, string>> keyValuePairs = new List<KeyValuePair<string, string>>();
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xml);
            var nodes = xDoc.SelectNodes(oid);
            int i = 0;
            if(nodes !=null)
            {
                foreach (XmlNode node in nodes)
                {
                    // Keys are the positions "0", "1", ... in document order with each node's
                    // InnerText as value; LoadXml throws on malformed text, and a query with no
                    // matches gives an empty list.
                    keyValuePairs.Add(new KeyValuePair<string, string>((i++).ToString(), node.InnerText));
                }
            }            

            return keyValuePairs;
        }
    }
}
