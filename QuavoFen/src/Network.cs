/*
 * Sends HTTP requests for the rest of the program and hands back response bodies, either as
 * returned strings from the async methods or through success and fail callbacks from the blocking
 * methods. Every method builds its own HttpClient, sets the process-wide TLS protocol list, copies
 * DefaultHeaders onto the client, sends, checks the status code and reads the body as a string.
 * The callback methods turn errors into fail-callback calls, while the async methods let errors
 * reach the caller as exceptions. One shared NetworkManager is kept by the SharedManager
 * overloads, and PushManager follows the same single-instance pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace QuavoFen
{
    namespace Network
    {
        public class NetworkManager
        {
            /// <summary>
            /// Header name/value pairs added to every client that SetDefaultHeader is called on;
            /// null means no extra headers.
            /// </summary>
            public Dictionary<string, string> DefaultHeaders { get; set; }
            // Singletone Instance 
            static NetworkManager _instance = null;
            /// <summary>
            /// The first SharedManager call of any overload creates the instance; later calls
            /// return that same instance and ignore their arguments, so the host or headers only
            /// take effect if they arrive with the first call.
            /// </summary>
            public static NetworkManager SharedManager()
            {
                if (_instance == null)
                {
                    _instance = new NetworkManager();
                }
                return _instance;
            }

            public static NetworkManager SharedManager(string host)
            {
                if (_instance == null)
                {
                    _instance = new NetworkManager(host);
                }
                return _instance;
            }

            public static NetworkManager SharedManager(Dictionary<string, string> headers)
            {
                if (_instance == null)
                {
                    _instance = new NetworkManager(headers);
                }
                return _instance;
            }

            /// <summary>
            /// Set only through the constructors; none of the request methods here read it, and
            /// each takes a complete url instead.
            /// </summary>
            private string HOST_ADDRESS = "https://collector2.example";
            private string ResponseBody { get; set; }

            public NetworkManager() { }

            public NetworkManager(string host)
            {
                HOST_ADDRESS = host;
            }

            public NetworkManager(Dictionary<string, string> headers)
            {
                DefaultHeaders = headers;
            }

            public NetworkManager(string host, Dictionary<string, string> headers)
            {
                this.HOST_ADDRESS = host;
                DefaultHeaders = headers;
            }

            /// <summary>
            /// Blocks until the request ends, then calls exactly one of the callbacks. On a
            /// non-success status, the fail callback gets the status enum name (for example
            /// "NotFound") and the exception message. If the send or the body read throws, .Result
            /// wraps the error in an AggregateException, which the outer catch reports with an
            /// empty status code and the inner message. Either callback may be null, in which case
            /// that outcome is silently dropped.
            /// </summary>
            public void doPost(string url, string jsonPostData, NetworkSuccessDelegate successDelegate,
                NetworkFailDelegate failDelegate)
            {
                using (var client = new HttpClient())
                {
                    this.ValidateSSLCallback();
                    this.SetDefaultHeader(client);

                    var content = new StringContent(jsonPostData, Encoding.UTF8, "application/json");
                    try
                    {
                        using (var response = client.PostAsync(url, content).Result)
                        {
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                var responseBody = response.Content.ReadAsStringAsync().Result;
                                if (successDelegate != null)
                                {
                                    successDelegate(responseBody);
                                }
                            }
                            catch (HttpRequestException ex)
                            {
                                if (failDelegate != null)
                                {
                                    failDelegate(response.StatusCode.ToString(), ex.Message);
                                }
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // The request got no response (e.g. the host is unreachable).
                        if (failDelegate != null)
                        {
                            failDelegate(string.Empty, ex.InnerException?.Message ?? ex.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// Serializes objData with camelCase property names and indented formatting, so a
            /// property named DeviceSerial goes out as "deviceSerial"; a null objData is sent as
            /// the JSON literal null. A non-success status surfaces as HttpRequestException from
            /// EnsureSuccessStatusCode.
            /// </summary>
            public async Task<string> doPost(string url, object? objData = null)
            {
                using (var client = new HttpClient())
                {
                    ValidateSSLCallback();
                    this.SetDefaultHeader(client);

                    var resolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() };
                    var stringPayload = JsonConvert.SerializeObject(objData, new JsonSerializerSettings { ContractResolver = resolver, Formatting = Newtonsoft.Json.Formatting.Indented});

                    var content = new StringContent(stringPayload, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }

            /// <summary>
            /// Same flow as the async JSON post but sends xmlData unchanged as text/xml; the body
            /// is also stored in ResponseBody before it is returned.
            /// </summary>
            public async Task<string> doXmlPost(string url, string xmlData)
            {
                using (var client = new HttpClient())
                {
                    ValidateSSLCallback();
                    this.SetDefaultHeader(client);

                    var content = new StringContent(xmlData, Encoding.UTF8, "text/xml");
                    using (var response = await client.PostAsync(url, content).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        return ResponseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false); ;
                    }
                }
            }

            /// <summary>
            /// The caller supplies a fully built request and handler, so default headers and the
            /// TLS setting are not applied here. Passing the handler to HttpClient this way means
            /// disposing the client also disposes the handler, so neither the handler nor the
            /// request can be sent again after this call.
            /// </summary>
            public async Task<string> doPost(string baseAddress, HttpClientHandler handler, HttpRequestMessage request)
            {
                using (var client = new HttpClient(handler))
                {
                    using (var response = await client.SendAsync(request).ConfigureAwait(false))
                    {
                        try
                        {
                            response.EnsureSuccessStatusCode();
                            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }
                        catch (HttpRequestException ex)
                        {
                            // Re-thrown as a plain Exception with the same message and the
                            // original inner cause, so callers must catch Exception rather than
                            // HttpRequestException.
                            throw new Exception(ex.Message, ex.InnerException);
                        }
                    }
                }
            }

            /// <summary>
            /// Blocking GET with the same callback contract as the callback doPost: the status enum
            /// name and message on an HTTP error, an empty status code when no response arrives.
            /// </summary>
            public void doGet(string url, NetworkSuccessDelegate successDelegate, NetworkFailDelegate failDelegate)
            {
                using (var client = new HttpClient())
                {
                    this.ValidateSSLCallback();
                    this.SetDefaultHeader(client);

                    try
                    {
                        using (var response = client.GetAsync(url).Result)
                        {
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                var responseBody = response.Content.ReadAsStringAsync().Result;
                                if (successDelegate != null)
                                {
                                    successDelegate(responseBody);
                                }
                            }
                            catch (HttpRequestException ex)
                            {
                                if (failDelegate != null)
                                {
                                    failDelegate(response.StatusCode.ToString(), ex.Message);
                                }
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // The request got no response (e.g. the host is unreachable).
                        if (failDelegate != null)
                        {
                            failDelegate(string.Empty, ex.InnerException?.Message ?? ex.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// The cookie container is created per call, so only cookies set by this one response
            /// are returned, never cookies from earlier requests.
            /// </summary>
            public async Task<string> doGet(string url, List<Cookie> responseCookies)
            {
                var baseAddress = new CookieContainer();
                var handler = new HttpClientHandler { CookieContainer = baseAddress };

                var uri = new Uri(url);
                using (var client = new HttpClient(handler))
                {
                    SetDefaultHeader(client);
                    
                    // Splits the url into scheme plus authority for BaseAddress and path plus
                    // query for the request; a url with a non-default port keeps that port in the
                    // authority part, and a fragment is not sent.
                    client.BaseAddress = new Uri(uri.Scheme + "://" + uri.Authority);
                    using (var response = await client.GetAsync(uri.PathAndQuery).ConfigureAwait(false))
                    {
                        try
                        {
                            response.EnsureSuccessStatusCode();
                            var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // Cookies are read for the full original url, so only cookies whose
                            // domain and path match it are appended; a null list skips this step
                            // and the body is still returned.
                            responseCookies?.AddRange(client.BaseAddress != null
                                ? baseAddress.GetCookies(new Uri(url)).Cast<Cookie>().ToList()
                                : new List<Cookie>());

                            return body;
                        }
                        catch (HttpRequestException ex)
                        {
                            throw new Exception(ex.Message, ex.InnerException);
                        }
                    }
                }
            }

            /// <summary>
            /// Basic authorization is added only when isAuth is true and authType is 1; any other
            /// combination sends no Authorization header from here. The header is set before the
            /// default headers are copied on.
            /// </summary>
            public async Task<string> doGet(string url, bool isAuth = false, int authType = 0, string username = "", string password = "")
            {
                using (var client = new HttpClient())
                {
                    ValidateSSLCallback();
                    
                    if (isAuth && authType == 1)
                        client.DefaultRequestHeaders.Authorization =
                            new BasicAuthenticationHeaderValue(username, password);


                    SetDefaultHeader(client);

                    using (var response = await client.GetAsync(url).ConfigureAwait(false))
                    {
                        try
                        {
                            response.EnsureSuccessStatusCode();
                            return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        }
                        catch (HttpRequestException ex)
                        {
                            throw new Exception(ex.Message, ex.InnerException);
                        }
                    }
                }
            }

            /// <summary>
            /// Blocking PUT with the same callback contract as the callback doPost and doGet.
            /// </summary>
            public void doPut(string url, string jsonPostData, NetworkSuccessDelegate successDelegate,
                NetworkFailDelegate failDelegate)
            {
                using (var client = new HttpClient())
                {
                    this.ValidateSSLCallback();
                    this.SetDefaultHeader(client);

                    var content = new StringContent(jsonPostData, Encoding.UTF8, "application/json");
                    try
                    {
                        using (var response = client.PutAsync(url, content).Result)
                        {
                            try
                            {
                                response.EnsureSuccessStatusCode();
                                string responseBody = response.Content.ReadAsStringAsync().Result;
                                if (successDelegate != null)
                                {
                                    successDelegate(responseBody);
                                }
                            }
                            catch (HttpRequestException ex)
                            {
                                if (failDelegate != null)
                                {
                                    failDelegate(response.StatusCode.ToString(), ex.Message);
                                }
                            }
                        }
                    }
                    catch (AggregateException ex)
                    {
                        // The request got no response (e.g. the host is unreachable).
                        if (failDelegate != null)
                        {
                            failDelegate(string.Empty, ex.InnerException?.Message ?? ex.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// XML counterpart of the callback doPut, but async and throwing: a non-success status
            /// throws, and the body is stored in ResponseBody before being returned.
            /// </summary>
            public async Task<string> doXmlPut(string url, string xmlData)
            {
                using (var client = new HttpClient())
                {
                    ValidateSSLCallback();
                    SetDefaultHeader(client);

                    var content = new StringContent(xmlData, Encoding.UTF8, "text/xml");
                    using (var response = await client.PutAsync(url, content).ConfigureAwait(false))
                    {
                        response.EnsureSuccessStatusCode();
                        return ResponseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    }
                }
            }

            /// <summary>
            /// ResponseHeadersRead makes SendAsync finish once the headers arrive, so the body is
            /// streamed to disk instead of being buffered in memory first. The wait for the headers
            /// blocks on .Result, and only the stream open is awaited.
            /// </summary>
            public async Task HttpGetLargeFile(string url, string copyToPath)
            {
                using HttpClient client = new HttpClient();
                ValidateSSLCallback();
                SetDefaultHeader(client);

                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
                using HttpResponseMessage message = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result;
                // The status is checked before any file is touched, so an error response leaves
                // any existing file at copyToPath unchanged.
                using(var response = await message.EnsureSuccessStatusCode().Content.ReadAsStreamAsync())
                {
                    // FileMode.Create truncates an existing file at copyToPath, so a failure
                    // during the copy leaves a partial file.
                    using (Stream streamToWriteTo = File.Open(copyToPath, FileMode.Create))
                    {
                        response.CopyTo(streamToWriteTo);
                        streamToWriteTo.Flush();
                    }
                }
            }


            /// <summary>
            /// Headers go into DefaultRequestHeaders, which checks each name; a content header such
            /// as Content-Type in DefaultHeaders makes Add throw, because such headers belong on
            /// the request content.
            /// </summary>
            private void SetDefaultHeader(HttpClient client)
            {
                if (DefaultHeaders != null)
                {
                    foreach (var key in DefaultHeaders.Keys)
                    {
                        client.DefaultRequestHeaders.Add(key, DefaultHeaders[key]);
                    }
                }
            }

            private void ValidateSSLCallback()
            {
                // ServicePointManager.SecurityProtocol is static, so this sets the allowed
                // protocol versions for the whole process, not just this client, and it runs again
                // before every request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            }
        }

        /// <summary>
        /// Keeps a single instance through sharedManager with the same create-on-first-call rule as
        /// NetworkManager.SharedManager.
        /// </summary>
        public class PushManager
        {
            // SingleTone Push Manager
            static PushManager _instance = null;
            public static PushManager sharedManager()
            {
                if (_instance == null)
                {
                    _instance = new PushManager();
                }

                return _instance;
            }

            public PushManager() { }
        }

        /// <summary>
        /// statusCode is the HttpStatusCode name on an HTTP error or an empty string when no
        /// response arrived; response carries the error message.
        /// </summary>
        public delegate void NetworkFailDelegate(string statusCode, Object response);
        /// <summary>
        /// response is the response body string.
        /// </summary>
        public delegate void NetworkSuccessDelegate(Object response);
    }

}
