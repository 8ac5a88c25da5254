/*
 * Client for the monitoring API. Each method posts its argument to BaseUrl plus a fixed path and,
 * in most cases, parses the JSON reply with Newtonsoft.Json into a response model. Every call
 * creates its own NetworkManager, so no connection state is shared between calls. BaseUrl is read
 * once when the type is first used, so changing the environment variable later has no effect on a
 * running process. A reply that is not valid JSON, such as an HTML error page, makes
 * DeserializeObject throw instead of returning a model.
 */
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using QuavoFen.Models;
using QuavoFen.Modules;
using QuavoFen.Network;

namespace QuavoFen.Services
{
    public class DeviceService
    {
        /// <summary>
        /// The setting GALROTIX_MPS_MONITORING_URL (an environment variable) points it elsewhere.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("GALROTIX_MPS_MONITORING_URL") ?? "https://mps-api.example/api/v2/mpsmonitoring";
        /// <summary>
        /// Paths are appended to BaseUrl by plain string concatenation, so an overriding URL ending
        /// in a slash produces a double slash in every request.
        /// </summary>
        public const string LoginUrl = "/login";
        public const string FindPrinterUrl = "/getFindPrinterRule";
        public const string IBlockNotificationUrl = "/iBlockNotification";

        public const string SyncRegisteredPrinterUrl = "/syncRegisteredPrinter";
        public const string SyncClearedPrinterUrl = "/syncClearedPrinter";
        public const string SyncSearchedPrinterUrl = "/syncSearchedPrinter";

        public const string GetMonitoringSettingsUrl = "/getMonitoringSettings";

        public const string GetPrinterSeriesUrl = "/getPrinterSeries";
        public const string GetPrinterRulesUrl = "/getPrinterRules";

        public const string GetCommandsUrl = "/getCommands";
        public const string SetCommandResultUrl = "/setCommandResult";

        public const string SendMonitoringDataToServerUrl = "/sendMonitoringData";

        public const string GetManuallyPrintersUrl = "/getManuallyAddPrinters";

        public const string GetLatestInstallerVersionUrl = "/getLatestInstallerVersion";
        public const string SetOffPrinterStatusUrl = "/setOffPrinterStatus";

        public const string UpdateCollectedTimesUrl = "/updateCollectedTimes";

        public const string GetMonitoringPrinterUrl = "/getMonitoringPrinter";

        public const string SendMonitoringErrorToServerUrl = "/sendMpsErrorData";

        public const string SendMIBToServerUrl = "/sendMIBToServer";

        public const string GetRegisteredAccountPrintersUrl = "/getRegisteredAccountPrinters";

        public async Task<LoginAgentResponse> DeviceLogin(LoginInfo loginInfo)
        {
            // The argument is passed to doPost as the request body; a reply consisting of the JSON
            // literal null deserializes to null rather than throwing.
            string response = await new NetworkManager().doPost(BaseUrl + LoginUrl, loginInfo);
            return JsonConvert.DeserializeObject<LoginAgentResponse>(response);
        }

        public async Task<MPSApiResponse> SendIBlockNotification(IBlockCicsInfo notification)
        {
            string response = await new NetworkManager().doPost(BaseUrl + IBlockNotificationUrl, notification);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<FindPrinterRuleResponse> GetFindPrinterRule(Dictionary<string, string> dicData)
        {
            // The rule lookup sends a plain string dictionary; Utils.GetPrinter fills it with
            // sysDesc and vendorName and treats a null result as no printer found.
            var response = await new NetworkManager().doPost(BaseUrl + FindPrinterUrl, dicData);
            return JsonConvert.DeserializeObject<FindPrinterRuleResponse>(response);
        }

        public async Task<MPSApiResponse> SyncRegisteredPrinters(List<PrinterInfo> printerInfos)
        {
            // Registered and searched printers go to different endpoints with the same
            // List<PrinterInfo> body shape.
            var response = await new NetworkManager().doPost(BaseUrl + SyncRegisteredPrinterUrl, printerInfos);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MPSApiResponse> SyncClearedPrinters(string deviceSerial)
        {
            // Here the body is the bare device serial string rather than a model object.
            var response = await new NetworkManager().doPost(BaseUrl + SyncClearedPrinterUrl, deviceSerial);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<string> GetLatestInstallerVersion()
        {
            // Uses the overload without a body and returns the raw reply text with no JSON
            // parsing, leaving its format to the caller.
            var response = await new NetworkManager().doPost(BaseUrl + GetLatestInstallerVersionUrl);
            return response;
        }

        public async Task<MPSApiResponse> SyncSearchedPrinters(List<PrinterInfo> printerInfos)
        {
            var response = await new NetworkManager().doPost(BaseUrl + SyncSearchedPrinterUrl, printerInfos);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<List<PrinterSeries>> GetPrinterSeries()
        {
            // Sends an empty string as the body and expects a JSON array that becomes the list of
            // series.
            string response = await new NetworkManager().doPost(BaseUrl + GetPrinterSeriesUrl, string.Empty);
            return JsonConvert.DeserializeObject<List<PrinterSeries>>(response);
        }

        public async Task<List<PrinterRuleInfo>> GetPrinterRules(PrinterRuleRequest request)
        {
            // The reply must be a JSON array; a single object would fail to deserialize into the
            // list.
            string response = await new NetworkManager().doPost(BaseUrl + GetPrinterRulesUrl, request);
            return JsonConvert.DeserializeObject<List<PrinterRuleInfo>>(response);
        }

        public async Task<CommandResponse> GetCommands(CommandRequest request)
        {
            string response = await new NetworkManager().doPost(BaseUrl + GetCommandsUrl, request);
            return JsonConvert.DeserializeObject<CommandResponse>(response);
        }

        public async Task<MPSApiResponse> SetCommandResult(CommandResult request)
        {
            string response = await new NetworkManager().doPost(BaseUrl + SetCommandResultUrl, request);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MPSApiResponse> SendMonitoringDataToServer(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            // The same PrinterMonitoringDataRequest type is also sent by UpdateCollectedTimes and
            // SetOffPrinterStatus; only the endpoint path differs between the three calls.
            string response = await new NetworkManager().doPost(BaseUrl + SendMonitoringDataToServerUrl, monitoringDataRequest);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MPSApiResponse> UpdateCollectedTimes(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            string response = await new NetworkManager().doPost(BaseUrl + UpdateCollectedTimesUrl, monitoringDataRequest);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MonitoringSettings> GetMonitoringSettings(MonitoringSettingsRequest request)
        {
            var response = await new NetworkManager().doPost(BaseUrl + GetMonitoringSettingsUrl, request);
            return JsonConvert.DeserializeObject<MonitoringSettings>(response);
        }

        public async Task<List<string>> GetManuallyAddPrinters()
        {
            // Sends no body and expects a JSON array of plain strings.
            var response = await new NetworkManager().doPost(BaseUrl + GetManuallyPrintersUrl);
            return JsonConvert.DeserializeObject<List<string>>(response);
        }

        public async Task<MPSApiResponse> SetOffPrinterStatus(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            string response = await new NetworkManager().doPost(BaseUrl + SetOffPrinterStatusUrl, monitoringDataRequest);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MonitoringPrinter> GetMonitoringPrinter(PrinterInfo printer)
        {
            var response = await new NetworkManager().doPost(BaseUrl + GetMonitoringPrinterUrl, printer);
            return JsonConvert.DeserializeObject<MonitoringPrinter>(response);
        }

        public async Task<MPSApiResponse> SendMonitoringErrorToServer(MpsSendingErrorData mpsSendingErrorData)
        {
            string response = await new NetworkManager().doPost(BaseUrl + SendMonitoringErrorToServerUrl, mpsSendingErrorData);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }

        public async Task<MPSApiResponse> SendMIBToServer(Models.SendMibData param)
        {
            // The parameter type is qualified with Models explicitly, so it resolves to
            // QuavoFen.Models.SendMibData.
            string response = await new NetworkManager().doPost(BaseUrl + SendMIBToServerUrl, param);
            return JsonConvert.DeserializeObject<MPSApiResponse>(response);
        }
        public async Task<List<SearchedPrinter>> GetRegisteredAccountPrinters(DeviceInfo param)
        {
            string response = await new NetworkManager().doPost(BaseUrl + GetRegisteredAccountPrintersUrl, param);
            // A DeviceInfo is posted and the reply is read as a JSON array of SearchedPrinter
            // objects.
            return JsonConvert.DeserializeObject<List<SearchedPrinter>>(response);
        }
    }
}
