/*
 * Collects monitoring data from registered printers and reports it to a server, and keeps the
 * registered printer list in step with what a subnet scan finds. GetPrinters turns stored
 * PrinterInfo records into MonitoringPrinterInfo objects whose rules are fetched from the server.
 * The monitoring passes then fill each rule's result over SNMP, HTTP XML or a USB path, and mark
 * printers with no usable data as status 10. They send either the full request or only a
 * collection-time update, depending on whether the serialized request matches a snapshot
 * remembered per IP address. Login state, the cached printer lists and those snapshots are
 * instance fields shared by every call, and MpsMonitoringServiceEvent serializes its pass with a
 * lock. Scan, GetPrinter and UpdateIfPrinterIPIsChanged handle discovery and moved addresses, and
 * commands are passed on to an MpsCommandManager that receives this instance.
 */
namespace QuavoFen
{
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using QuavoFen.Modules;
    using QuavoFen.Models;
    using QuavoFen.Services;

    /// <summary>
    /// One instance holds the login session, the printer caches and the per-address snapshots. Its
    /// public methods mostly run synchronously on top of async service calls by blocking on Task
    /// results through the thread pool.
    /// </summary>
    public class MpsMonitoringManager
    {
        /// <summary>
        /// Public command code constants in separate numeric ranges: 1 to 4, 100 to 102 plus 105,
        /// 901, 302 to 304 and 305 to 306. No method shown in this class compares against them.
        /// </summary>
        public const int CMD_HEAD_SORT = 1;
        public const int CMD_HEAD_CLEAN = 2;
        public const int CMD_LINE_FEED = 3;
        public const int CMD_TEST_PAGE = 4;

        public const int CMD_REGISTER_PRINTER = 100;
        public const int CMD_DELETE_PRINTER = 101;
        public const int CMD_UPDATE_PRINTER = 102;
        public const int CMD_SNMP_ALL = 901;
        public const int CMD_PRINTER_REGLIST = 105;

        public const int CMD_ENABLE_PRINTER = 302;
        public const int CMD_DISABLE_PRINTER = 303;
        public const int CMD_SEARCH_PRINTER = 304;

        public const int CMD_SEND_SERVICE_EVENT_LOG = 305;
        public const int CMD_SEND_UPDATE_EVENT_LOG = 306;
        private uint VID = 0x0483;
        private uint PID = 0x5750;

        /// <summary>
        /// Holds the local date, formatted yyyy/MM/dd, of the last address recheck. It starts
        /// empty, so the first recheck after the instance is created always runs.
        /// </summary>
        private string lastIpCheckDate = string.Empty;
        /// <summary>
        /// Starts one hour in the past. MpsMonitoringServiceEvent moves it to the current UTC time
        /// each time a printer passes validation.
        /// </summary>
        private DateTime _lastExecutedTime = DateTime.UtcNow.AddHours(-1);
        /// <summary>
        /// Held for the whole body of MpsMonitoringServiceEvent. MpsMonitoringServiceSync does not
        /// take it.
        /// </summary>
        private object _lock = new object();
        /// <summary>
        /// Used only inside Login, around the assignments that record a successful login.
        /// </summary>
        private object _loginLock = new object();
        private bool _isWindows = true;
        /// <summary>
        /// Maps a printer's IP address to the JSON of the last monitoring request fully sent for
        /// it. Both monitoring passes read it to choose between a full send and a collection-time
        /// update. Nothing in this class removes entries, so they last as long as the instance.
        /// </summary>
        private Dictionary<string, string> _previousMonitoringRequests = new Dictionary<string, string>();
        /// <summary>
        /// Registered printers as last loaded from configuration by GetPrinters or Scan.
        /// UpdateIfPrinterIPIsChanged edits their addresses in place, and SyncPrinters sends this
        /// list.
        /// </summary>
        private List<PrinterInfo>? _mPrinters;
        /// <summary>
        /// Shared list rebuilt in place by the parameterless SyncMonitoringPrinters and returned by
        /// GetPrinters when no list is passed. Code that walks it locks on the list object itself.
        /// </summary>
        private List<MonitoringPrinterInfo>? _mMonitoringPrinters;
        /// <summary>
        /// Read from configuration at construction and reread at the start of
        /// MpsMonitoringServiceSync. Login replaces it with a freshly read copy whose password has
        /// been decrypted.
        /// </summary>
        private LoginInfo? _loginInfo;
        /// <summary>
        /// Filled only by MpsGetMonitoringSettings and exposed read-only through the
        /// MonitoringSettings property.
        /// </summary>
        private MonitoringSettings? _monitoringSettings;

        private SnmpService _snmpService;
        private PrinterXmlService _printerXmlService;
        private DeviceService _deviceService;
        private MpsCommandManager _mpsCommandManager;
        private UsbDeviceHPPrinter _usbDeviceHPPrinter;

        private readonly ILogger _logger;
        private bool _isLogin;

        /// <summary>
        /// Every service is created here rather than passed in. The login info is read once. The
        /// command manager is given this instance, so commands it runs can call back into the
        /// public members.
        /// </summary>
        public MpsMonitoringManager(ILogger logger)
        {
            _deviceService = new DeviceService();
            _mMonitoringPrinters = new List<MonitoringPrinterInfo>();
            _snmpService = new SnmpService();
            _printerXmlService = new PrinterXmlService();
            _usbDeviceHPPrinter = new UsbDeviceHPPrinter();
            _loginInfo = MpsConfigurationManager.GetLoginInfo();
            _logger = logger;
            _mpsCommandManager = new MpsCommandManager(this);
            _isWindows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
        }

        public ILogger Logger { get { return _logger; } }

        public MonitoringSettings? MonitoringSettings
        {
            get { return _monitoringSettings; }
        }
        /// <summary>
        /// Runs one monitoring pass over the given printers. Unlike MpsMonitoringServiceEvent, it
        /// does not log in, does not refresh settings and does not take _lock. A missing login info
        /// ends the call at once with an empty string. An empty string is also returned once every
        /// printer has been processed.
        /// </summary>
        public string MpsMonitoringServiceSync(List<PrinterInfo> printerInfos) {
            _logger.LogInformation("MpsMonitoringServiceSync:Start...");
            _loginInfo = MpsConfigurationManager.GetLoginInfo();
            if (_loginInfo == null)
            {
                return "";
            }

            // When a list is passed, GetPrinters fetches rules for each printer from the server
            // and returns a new list. A null argument returns the shared cached list instead,
            // which is why the loop locks the list it receives.
            var monitoringPrinters = GetPrinters(printerInfos);
            lock (monitoringPrinters)
            {
                foreach (var monitoringPrinter in monitoringPrinters)
                {
                    // Printers for which no rule supplied a protocol id are skipped without any
                    // collection or send.
                    if (monitoringPrinter.PtlId == null)
                    {
                        continue;
                    }
                    // Device serial and rental company are copied from the current login info onto
                    // each printer before its request is built.
                    monitoringPrinter.DeviceSerial = _loginInfo.DeviceSerial;
                    monitoringPrinter.RentalcompanyId = _loginInfo.RentalCompanyId;
                    try
                    {
                        // The rule-driven collectors below walk the request's existing
                        // PrinterRuleResults. The fixed SNMP result sets are appended afterwards,
                        // so the rule loop never touches those appended entries.
                        var monitoringData = new PrinterMonitoringDataRequest(monitoringPrinter);
                        if (!monitoringPrinter.IsLocal)
                        {
                            try
                            {
                                GetRuleMonitoringData(monitoringData);
                                List<PrinterRuleResult> commonInfo = _snmpService.GetCommonSnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(commonInfo);
                                List<PrinterRuleResult> supplyInfo = _snmpService.GetSupplySnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(supplyInfo);
                                List<PrinterRuleResult> alertsInfo = _snmpService.GetAlertSnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(alertsInfo);
                            }
                            catch (Exception ex)
                            {
                                _logger?.LogError("Error collecting network printer monitoring data: " + ex.Message);
                                // A failure anywhere in the network branch keeps the request and
                                // marks it offline rather than dropping it. It still reaches
                                // validation but is kept out of the regular send below.
                                monitoringData.status = 10;
                            }
                        }
                        else
                        {
                            // USB printers get their XML rules read through the device path,
                            // followed by an appended supply result set. No SNMP query is made for
                            // them.
                            GetRuleMonitoringDataForLocal(monitoringData);
                            List<PrinterRuleResult> supplyInfo = _usbDeviceHPPrinter.GetSupplyHpXmlData(monitoringPrinter.UsbPath);
                            monitoringData.PrinterRuleResults.AddRange(supplyInfo);
                        }

                        if (IsValidateBeforeSendToServer(monitoringData))
                        {
                            if (monitoringData.PtlId != null)
                            {
                                // Status 10 is the offline marker set when SNMP collection throws
                                // or no rule returned any values; such printers are never sent as
                                // regular monitoring data.
                                if (monitoringData.status != 10)
                                {
                                    // The first report for an address is always sent in full; the
                                    // serialized request is kept per address so later passes can
                                    // tell whether anything changed.
                                    if (!_previousMonitoringRequests.ContainsKey(monitoringData.IpAddress))
                                    {
                                        // The send runs on the thread pool and is waited on, so
                                        // the snapshot is recorded only after the server call
                                        // returns. If the send throws, the outer catch skips the
                                        // Add, and the next pass treats the address as new again.
                                        Task.Run(async () => await SendMonitoringDataToServer(monitoringData)).GetAwaiter().GetResult();
                                        _previousMonitoringRequests.Add(monitoringData.IpAddress, JsonConvert.SerializeObject(monitoringData));
                                    }
                                    else if (!_previousMonitoringRequests.ContainsValue(JsonConvert.SerializeObject(monitoringData)))
                                    {
                                        // The address is known but no stored snapshot equals the
                                        // new JSON. The full request is sent and this address's
                                        // entry is overwritten. ContainsValue searches the
                                        // snapshots of all addresses, not only this one.
                                        Task.Run(async () => await SendMonitoringDataToServer(monitoringData)).GetAwaiter().GetResult();
                                        _previousMonitoringRequests[monitoringData.IpAddress] = JsonConvert.SerializeObject(monitoringData);
                                    }
                                    else
                                    {
                                        // When nothing changed, the rule results are cleared
                                        // before the call so only the collection time reaches the
                                        // server, not the full payload again.
                                        monitoringData.PrinterRuleResults.Clear();
                                        // The stored snapshot is left unchanged on this path, so
                                        // later passes keep comparing against the last full send.
                                        Task.Run(async () => await UpdateCollectedTimes(monitoringData)).GetAwaiter().GetResult();
                                    }
                                }
                            }
                            else
                            {
                                return "Not Supported Printer Model";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (_logger != null)
                        {
                            _logger.LogError("Error collecting and sending printer monitoring data: " + ex.Message);
                        }
                    }
                }
            }
            _logger.LogInformation("MpsMonitoringServiceSync:End...");
            return "";
        }

        /// <summary>
        /// Full monitoring pass. It logs in when needed, starts a settings refresh, then collects
        /// and reports every printer. Compared with MpsMonitoringServiceSync, a failed validation
        /// throws for that printer alone, offline printers are pinged and may trigger an address
        /// recheck, and every validated request is logged with passwords masked. A login failure,
        /// or any other exception that escapes the lock, is reported through
        /// SendMonitoringErrorToServer instead of reaching the caller.
        /// </summary>
        public void MpsMonitoringServiceEvent(List<PrinterInfo>? printerInfos = null)
        {
            _logger.LogInformation("MpsMonitoringServiceEvent:Start...");
            // Login info is read here only when none is held yet. Otherwise the instance keeps
            // whatever Login last stored, including its decrypted password.
            if (_loginInfo == null)
            {
                _loginInfo = MpsConfigurationManager.GetLoginInfo();
            }
            if (_loginInfo == null)
            {
                return;
            }
            try
            {
                // The whole pass runs under _lock so two monitoring events never collect and
                // compare snapshots at the same time.
                lock (_lock)
                {
                    // Login runs to completion on the thread pool while this thread holds the
                    // lock. It returns true without any server call while the cached login is
                    // recent enough.
                    if (!Task.Run(async () => await Login()).GetAwaiter().GetResult())
                    {
                        _logger.LogError("Login failed while sending monitoring data.");
                        // The throw leaves the lock and lands in the outer catch, which sends the
                        // message and a shortened stack trace to the server.
                        throw new Exception("Login failed while sending monitoring data.");
                    }
                    // Settings are fetched without being awaited, since the method is async void;
                    // this pass may still see the previous settings.
                    MpsGetMonitoringSettings();
					// With printerInfos left null, this call also reloads _mPrinters from
					// configuration. The address recheck further down compares against that
					// reloaded list.
					var monitoringPrinters = GetPrinters(printerInfos);
					// A rescan below may rebuild the shared list (SendRegList), so the pass walks a copy.
					lock (monitoringPrinters)
					{
						monitoringPrinters = monitoringPrinters.ToList();
					}
					foreach (var monitoringPrinter in monitoringPrinters)
					{
						if (monitoringPrinter.PtlId == null)
						{
							continue;
						}
						monitoringPrinter.DeviceSerial = _loginInfo.DeviceSerial;
						monitoringPrinter.RentalcompanyId = _loginInfo.RentalCompanyId;
						try
						{
							var monitoringData = new PrinterMonitoringDataRequest(monitoringPrinter);
							if (!monitoringPrinter.IsLocal)
							{
								try
								{
									GetRuleMonitoringData(monitoringData);
									List<PrinterRuleResult> commonInfo = _snmpService.GetCommonSnmpData(monitoringData.IpAddress);
									monitoringData.PrinterRuleResults.AddRange(commonInfo);
									List<PrinterRuleResult> supplyInfo = _snmpService.GetSupplySnmpData(monitoringData.IpAddress);
									monitoringData.PrinterRuleResults.AddRange(supplyInfo);
									List<PrinterRuleResult> alertsInfo = _snmpService.GetAlertSnmpData(monitoringData.IpAddress);
									monitoringData.PrinterRuleResults.AddRange(alertsInfo);
								}
								catch (Exception ex)
								{
									_logger?.LogError("Error collecting network printer monitoring data: " + ex.Message);
									monitoringData.status = 10;
								}
							}
							else
							{
								GetRuleMonitoringDataForLocal(monitoringData);
								List<PrinterRuleResult> supplyInfo = _usbDeviceHPPrinter.GetSupplyHpXmlData(monitoringPrinter.UsbPath);
								monitoringData.PrinterRuleResults.AddRange(supplyInfo);
							}
							if (IsValidateBeforeSendToServer(monitoringData))
							{
								// The last run time is stamped only when a printer passed
								// validation, not when the pass merely started.
								_lastExecutedTime = DateTime.UtcNow;
								if (monitoringData.PtlId != null)
								{
									if (monitoringData.status != 10)
									{
										if (!_previousMonitoringRequests.ContainsKey(monitoringData.IpAddress))
										{
											Task.Run(async () => await SendMonitoringDataToServer(monitoringData)).GetAwaiter().GetResult();
											_previousMonitoringRequests.Add(monitoringData.IpAddress, JsonConvert.SerializeObject(monitoringData));
										}
										else if (!_previousMonitoringRequests.ContainsValue(JsonConvert.SerializeObject(monitoringData)))
										{
											Task.Run(async () => await SendMonitoringDataToServer(monitoringData)).GetAwaiter().GetResult();
											_previousMonitoringRequests[monitoringData.IpAddress] = JsonConvert.SerializeObject(monitoringData);
										}
										else
										{
											monitoringData.PrinterRuleResults.Clear();
											Task.Run(async () => await UpdateCollectedTimes(monitoringData)).GetAwaiter().GetResult();
										}
									} 
                                    else //HP 프린터 오프라인 중에서 장비 변화가 있는지 체크
                                    {
                                        // SendOfflineStatusToServer pings the address. Only when
                                        // the ping fails is the server told the printer is off and
                                        // the once-a-day rescan considered. A printer that answers
                                        // ping but gave no data is neither reported nor rescanned.
                                        if (SendOfflineStatusToServer(monitoringData) < 0) {
                                            UpdateIfPrinterIPIsChanged();
                                        }
                                    }
								}
								// Logged for every printer that passed validation, offline ones
								// included. ToLogJson masks any password-like property first.
								_logger.LogInformation("Monitoring printers json data: " + ToLogJson(monitoringData));
							}
							else
							{
								// The catch just below picks up this exception, so one printer
								// that fails validation is only logged and the loop goes on to the
								// next printer.
								throw new Exception("Validation Fail in IsValidateBeforeSendToServer");
							}
						}
						catch (Exception ex)
						{
							if (_logger != null)
							{
								_logger.LogError("Error collecting printer monitoring data: " + ex.Message);
							}
						}
					}
				}
            }
            catch(Exception ex) {
                //Exception Info Send to Server
                SendMonitoringErrorToServer(ex.Message, (ex.StackTrace == null) ? "" : ex.StackTrace.Substring(0, ex.StackTrace.Length > 100 ? 100 : ex.StackTrace.Length));
            }
            // Reached after a normal pass and also after an error has been handed to
            // SendMonitoringErrorToServer.
            _logger.LogInformation("MpsMonitoringServiceEvent:End...");
        }
        /// <summary>
        /// async void, so the caller continues without waiting for the report, and the report's own
        /// failures are only logged. The caller passes at most the first 100 characters of the
        /// stack trace, or an empty string when there is none.
        /// </summary>
        private async void SendMonitoringErrorToServer(string exMessage, string exStackTrace)
        {
            MpsSendingErrorData mpsdata = new MpsSendingErrorData();
            mpsdata.DeviceSerial = _loginInfo.DeviceSerial;
            mpsdata.ExceptionMessage = exMessage;
            mpsdata.StackTrace = exStackTrace;
            try
            {
                var result = await _deviceService.SendMonitoringErrorToServer(mpsdata);
            }
            catch (Exception ex)
            {
                _logger.LogError("Error sending monitoring error: " + ex.Message);
            }
        }
        /// <summary>
        /// Returns -1 when the ping does not succeed and 0 otherwise. The offline status is posted
        /// on the thread pool without waiting, so the return value says nothing about whether that
        /// post reached the server. Ping.Send can throw PingException, and that exception goes to
        /// the caller's per-printer catch.
        /// </summary>
        private int SendOfflineStatusToServer(PrinterMonitoringDataRequest mr) {
            var ret = 0;
            using var ping = new Ping();
            // Uses the default Ping timeout, not the 50 ms used by Scan.
            var result = ping.Send(mr.IpAddress);
            if (result.Status != IPStatus.Success)
            {
                Task.Run(async () => await _deviceService.SetOffPrinterStatus(mr));
                ret = -1;
            }
            return ret;
        }
        public bool DeviceConnected { get; set; } = false;
        /// <summary>
        /// Rescans the local subnets and moves registered printers to new addresses found for them,
        /// then saves the list and resends it to the server.
        /// </summary>
        private void  UpdateIfPrinterIPIsChanged() {
            bool changed = false;
            // The rescan for changed addresses runs at most once per local calendar day, keyed by
            // the date string, because a full subnet scan pings up to 254 hosts per local address.
            if (lastIpCheckDate.Equals(System.DateTime.Now.ToString("yyyy/MM/dd"))) {
                return;
            }
            // The date is recorded before the scan starts, so a scan that throws or finds nothing
            // still counts as today's check.
            lastIpCheckDate = System.DateTime.Now.ToString("yyyy/MM/dd");
            //프린터 오프라인일 때 ip 주소가 변경되었는지 체크후 ip 주소 변경
            List<PrinterInfo>? printerInfos = Scan();
            if (printerInfos?.Count > 0)
            {
                if (_mPrinters?.Count > 0)
                {
                    foreach (var findPrinter in printerInfos)
                    {
                        // A scanned printer whose serial and address both match a registered one
                        // needs no update; otherwise it is moved only when serial and MAC match
                        // exactly one registered printer, so duplicates are left untouched.
                        if (!_mPrinters.Any(p => p.SerialNumber.Equals(findPrinter.SerialNumber) && p.IpAddress.Equals(findPrinter.IpAddress)))
                        {
                            var beforePrinter = _mPrinters.Where(p => p.SerialNumber.Equals(findPrinter.SerialNumber) && p.MacAddress.Equals(findPrinter.MacAddress));
                            if (beforePrinter != null && beforePrinter.Count() == 1)
                            {
                                // The address is changed on the object held in _mPrinters, so the
                                // list saved below carries the new address.
                                beforePrinter.First().IpAddress = findPrinter.IpAddress;
                                changed = true;
                            }
                        }
                    }
                    // The new addresses are saved locally first and then the registered list is
                    // resent so the server follows the moved printer.
                    if (changed) {
                        MpsConfigurationManager.SetPrinterInfos(_mPrinters);
                        // Started without awaiting, and only after SetPrinterInfos, because
                        // SendRegList rebuilds from the saved configuration rather than from this
                        // in-memory list.
                        Task.Run(async () => await SendRegList()); //등록되엇던 프린터 서버로 보내기
                    }
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot wait for it. Without login info nothing happens. On
        /// failure the previous settings stay in place and the error is only logged.
        /// </summary>
        public async void MpsGetMonitoringSettings()
        {
            if (_loginInfo != null)
            {
                try
                {
                    var monitoringSettings = await _deviceService.GetMonitoringSettings(new MonitoringSettingsRequest { DeviceSerial = _loginInfo.DeviceSerial });

                    _monitoringSettings = monitoringSettings;
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error getting monitoring settings: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Thin wrapper. Exceptions from the device service come back through the blocking waits in
        /// the monitoring passes, where each printer's catch handles them.
        /// </summary>
        private async Task SendMonitoringDataToServer(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            await _deviceService.SendMonitoringDataToServer(monitoringDataRequest);
        }

        /// <summary>
        /// Called with a request whose rule results were cleared, so only the request's remaining
        /// fields are sent.
        /// </summary>
        private async Task UpdateCollectedTimes(PrinterMonitoringDataRequest monitoringDataRequest)
        {
            await _deviceService.UpdateCollectedTimes(monitoringDataRequest);
        }

        /// <summary>
        /// Only top-level property names are checked. For example, a property named SitePassword is
        /// written as "***", while a password nested inside a child object stays as it is.
        /// JObject.FromObject needs a value that serializes to a JSON object.
        /// </summary>
        private static string ToLogJson(object value)
        {
            var json = JObject.FromObject(value);
            // Any property whose name contains "password" in any case is masked with *** before
            // the JSON is written to the log.
            foreach (var property in json.Properties().Where(p => p.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0).ToList())
            {
                property.Value = "***";
            }
            // Formatting.None keeps the whole request on one log line.
            return json.ToString(Formatting.None);
        }

        /// <summary>
        /// offline
        /// </summary>
        /// <param name="monitoringDataRequests"></param>
        /// <returns></returns>
        private bool IsValidateBeforeSendToServer(List<PrinterMonitoringDataRequest> monitoringDataRequests)
        {
            foreach (var monitoringData in monitoringDataRequests)
            {
                if (monitoringData.PtlId != null)
                {
                    if (!monitoringData.PrinterRuleResults.Exists(r => r.Result != null))
                    {
                        monitoringData.status = 10;
                        _logger.LogInformation("Printer status offline: " + ToLogJson(monitoringData));
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false only when the printer has no protocol id; a printer with no non-empty
        /// result is still accepted but marked offline with status 10.
        /// </summary>
        private bool IsValidateBeforeSendToServer(PrinterMonitoringDataRequest mr)
        {
            if (mr.PtlId == null)
            {
                return false;
            }
            // A result counts only when it holds at least one entry; null and empty dictionaries
            // both leave the printer offline.
            if (!mr.PrinterRuleResults.Exists(r => r.Result != null && r.Result.Count > 0))
            {
                // For example, three rules whose results are null, empty and empty give no match,
                // so status becomes 10. A single rule holding one entry leaves the status as the
                // request was built.
                mr.status = 10;
                _logger.LogInformation("Printer status offline: " + ToLogJson(mr));
            }
            return true;
        }

        /// <summary>
        /// Collects one request per printer that has a protocol id, using the same network and USB
        /// paths as the monitoring passes. It returns them without validating or sending. A printer
        /// whose collection throws outside the SNMP block is left out of the returned list.
        /// </summary>
        private List<PrinterMonitoringDataRequest> CollectPrinterMonitoringData(List<MonitoringPrinterInfo> monitoringPrinters)
        {
            List<PrinterMonitoringDataRequest> printerMonitoringDataList = new();
            lock (monitoringPrinters)
            {
                monitoringPrinters.ForEach(p =>
                {
                    // Returning inside the ForEach lambda skips only this printer.
                    if (p.PtlId == null)
                    {
                        return;
                    }
                    p.DeviceSerial = _loginInfo.DeviceSerial;
                    p.RentalcompanyId = _loginInfo.RentalCompanyId;
                    try
                    {
                        PrinterMonitoringDataRequest monitoringData = new(p);

                        if (!p.IsLocal)
                        {
                            try
                            {
                                GetRuleMonitoringData(monitoringData);
                                List<PrinterRuleResult> commonInfo = _snmpService.GetCommonSnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(commonInfo);
                                List<PrinterRuleResult> supplyInfo = _snmpService.GetSupplySnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(supplyInfo);
                                List<PrinterRuleResult> alertsInfo = _snmpService.GetAlertSnmpData(monitoringData.IpAddress);
                                monitoringData.PrinterRuleResults.AddRange(alertsInfo);
                            }
                            catch (Exception ex)
                            {
                                _logger?.LogError("Error collecting network printer monitoring data: " + ex.Message);
                                monitoringData.status = 10;
                            }
                        }
                        else
                        {
                            GetRuleMonitoringDataForLocal(monitoringData);
                            var supplyInfo = _usbDeviceHPPrinter.GetSupplyHpXmlData(p.UsbPath);
                            monitoringData.PrinterRuleResults.AddRange(supplyInfo);
                        }
                        printerMonitoringDataList.Add(monitoringData);
                    }
                    catch (Exception ex)
                    {
                        if (_logger != null)
                        {
                            _logger.LogError("Error collecting printer monitoring data: " + ex.Message);
                        }
                    }
                });
            }
            return printerMonitoringDataList;
        }
        /// <summary>
        /// Each distinct base URL is read from the USB device once per call and reused for every
        /// rule sharing it.
        /// </summary>
        private void GetRuleMonitoringDataForLocal(PrinterMonitoringDataRequest monitoringData) //async 이면 오래 잡아 먹으므로 get 방식으로 저장후 조회
        {
            // Lives for one call only, so every call reads the device XML again.
            Dictionary<string, string> usbXmls = new Dictionary<string, string>();
            // Only rules already present in the request are processed. With none, nothing is read
            // from the device.
            if (monitoringData.PrinterRuleResults.Count > 0)
            {
                foreach (var r in monitoringData.PrinterRuleResults)
                {

                    PrinterRuleInfo ruleInfo = r.PrinterRuleInfo;
                    // Rules with any other protocol keep their current result.
                    if (ruleInfo.Protocol == RuleProtocol.P_XML)
                    {
                        try
                        {
                            string xml = string.Empty;
                            // The XML fetched for a base URL is reused for other rules with the
                            // same URL within this call.
                            if (!usbXmls.ContainsKey(ruleInfo.BaseUrl))
                            {
                                // .Result blocks this thread until the USB read finishes. A read
                                // that throws is never cached, so a later rule with the same base
                                // URL tries again.
                                xml = _printerXmlService.GetHPDeviceXml(_usbDeviceHPPrinter, monitoringData.UsbPath, ruleInfo.BaseUrl).Result;
                                usbXmls.Add(ruleInfo.BaseUrl, xml);
                            }
                            else
                            {
                                xml = usbXmls[ruleInfo.BaseUrl];
                            }
                            // ToDictionary throws if the same key is produced twice. That lands in
                            // the catch below and leaves this rule's result unchanged.
                            r.Result = _printerXmlService.GetXmlValuesPairs(xml, ruleInfo.Oid, ruleInfo.XmlNamespaces).ToDictionary(rr => rr.Key, rr => rr.Value);
                        }
                        catch (Exception ex)
                        {
                            // The cached XML for the base URL is logged too, or nothing when the
                            // failure happened before it was stored.
                            _logger.LogError("Error getting rule monitoring data for local: " + ex.Message);
                            _logger.LogError("xml for local: " + usbXmls.GetValueOrDefault(ruleInfo.BaseUrl));
                        }
                    }
                };
            }
        }
        private void GetRuleMonitoringData(PrinterMonitoringDataRequest monitoringData)
        {
            // XML fetched per formatted URL for protocol id 2710, kept only for this call.
            Dictionary<string, string> ptl2710Xmls = new Dictionary<string, string>();
            if (monitoringData.PrinterRuleResults.Count > 0)
            {
                monitoringData.PrinterRuleResults.ForEach(r =>
                {
                    PrinterRuleInfo ruleInfo = r.PrinterRuleInfo;
                    if (ruleInfo.Protocol == RuleProtocol.P_SNMP)
                    {
                        // Only GET and WALK methods query SNMP; any other method leaves the result
                        // null, which later counts as no data.
                        var snmpData = ruleInfo.Method switch
                        {
                            RuleMethod.SNMP_GET => _snmpService.GetFromOids(monitoringData.IpAddress, new[] { ruleInfo.Oid }),
                            RuleMethod.SNMP_GETNEXT => _snmpService.GetNextFromOids(monitoringData.IpAddress, new[] { ruleInfo.Oid }),
                            _ => null
                        };
                        // When no method matches or the service returns null, Result stays null.
                        r.Result = snmpData?.ToDictionary(rr => rr.Key, rr => rr.Value);
                    }
                    else if (ruleInfo.Protocol == RuleProtocol.P_XML)
                    {
                        // Protocol id 2710 uses its own XML service; model names containing "GX"
                        // are read over https, all others over http.
                        if (monitoringData.PtlId == 2710)
                        {
                            var cannonXmlService = new CannonPrinterXmlService();
                            string xml = string.Empty;
                            // IsSsl is not used on this path. A model name containing GX selects
                            // https even when IsSsl is false.
                            var scheme = monitoringData.ModelName.Contains("GX") ? "https" : "http";
                            string url = string.Format(ruleInfo.BaseUrl, scheme, monitoringData.IpAddress);
                            // Each distinct URL is fetched once per call and reused for later
                            // rules of the same printer.
                            if (!ptl2710Xmls.ContainsKey(url))
                            {
                                xml = Task.Run(async () => await cannonXmlService.GetXml(url)).GetAwaiter().GetResult();
                                ptl2710Xmls.Add(url, xml);
                            }
                            else
                            {
                                xml = ptl2710Xmls.GetValueOrDefault(url);
                            }
                            var xmlValues = cannonXmlService.GetXmlValues(xml, ruleInfo.Oid);
                            r.Result = xmlValues?.ToDictionary(rr => rr.Key, rr => rr.Value);
                        }
                        else
                        {
                            string url = string.Format(ruleInfo.BaseUrl, monitoringData.IsSsl ? "https" : "http", monitoringData.IpAddress);
                            // The authentication flag, auth type and site credentials of the
                            // request are passed through unchanged. The call blocks until the read
                            // completes.
                            var xmlValues = Task.Run(async () => await _printerXmlService.GetXmlValue(url, ruleInfo.Oid, ruleInfo.XmlNamespaces, monitoringData.IsAuth, monitoringData.AuthType, monitoringData.PrinterSiteUserId, monitoringData.PrinterSitePassword)).GetAwaiter().GetResult();
                            r.Result = xmlValues?.ToDictionary(rr => rr.Key, rr => rr.Value);
                        }
                    }
                });
            }
        }

        /// <summary>
        ///내부적으로 변환 처리 
        /// </summary>
        /// <returns></returns>
        private async Task<bool> Login()
        {
            _logger.LogInformation("Enter login method...");
            // The cached path needs both _isLogin and a recent LastLoginTime. A null _loginInfo
            // makes the comparison false and forces a new login. For example, a login at 01:00 UTC
            // is reused until just before 22:00 UTC; at 22:00 or later a new login is attempted.
            if (_isLogin)
            {
                // A previous login is reused for 21 hours; after that, or before any login,
                // credentials are read again and the device logs in anew.
                if (_loginInfo?.LastLoginTime.AddHours(21) > DateTime.UtcNow)
                {
                    return true;
                }
            }

            try
            {
                // Credentials are read fresh from configuration on every real login, so changes to
                // the stored login take effect here.
                LoginInfo? info = MpsConfigurationManager.GetLoginInfo();
                if (info != null)
                {
                    // The stored password is decrypted before use; the decrypted object then
                    // replaces _loginInfo, so later reads see the plain value.
                    var password = EncryptService.decrypt(info.Password);
                    info.Password = password;
                }

                // When the stored info is incomplete no login is attempted, yet true is still
                // returned and _isLogin stays as it was.
                if (info != null && info.RentalCompanyId > 0 && info.Password != null && info.LoginId != null)
                {
                    // ManualYn is set to "N" before every DeviceLogin call made from this method.
                    info.ManualYn = "N";
                    var result = await _deviceService.DeviceLogin(info);
                    if (result != null)
                    {
                        lock (_loginLock)
                        {
                            _loginInfo = info;
                            // Stamped in UTC, to match the UtcNow comparison at the start of the
                            // method.
                            _loginInfo.LastLoginTime = DateTime.UtcNow;
                            _isLogin = true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error login: " + ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ProcessCommand
        /// </summary>
        public async Task ProcessCommand()
        {
            await _mpsCommandManager.ProcessCommands();
        }
        

        public List<PrinterInfo>? Scan()
        {
            _logger.LogInformation("Start Scan....");
            // Reloading here replaces _mPrinters, so later address checks compare against the
            // saved configuration.
            _mPrinters = MpsConfigurationManager.GetPrinterInfos();
            _logger.LogInformation($"Searching Printer:등록된 프린터:{_mPrinters.Count} ....");
            using Ping pingSender = new Ping();
            var localIps = Utils.GetLocalIPs();
            List<PrinterInfo> result = new();
            PingReply? response;
            foreach (var localIp in localIps)
            {
                // The range keeps everything before the last dot, dropping the final octet.
                var subnetIp = localIp[..localIp.LastIndexOf(".")];
                for (int i = 1; i < 255; i++)
                {
                    var ipAddr = $"{subnetIp}.{i}";
                    PrinterInfo? searchedPrinter = null;
                    try
                    {
                        // A 50 ms ping timeout keeps a full sweep of 254 hosts short; hosts slower
                        // than that are skipped.
                        response = pingSender.Send(ipAddr, 50);
                        if (response == null || response.Status != IPStatus.Success)
                            continue;

                        // Identification blocks for each host. A failure is logged below and the
                        // sweep continues with the next address.
                        searchedPrinter = Task.Run(async () => await Utils.GetPrinter(_snmpService, _deviceService, ipAddr)).Result;
                        if (searchedPrinter == null) continue;

                        // Printers already registered with the same serial and address are left
                        // out, so only new or moved printers are returned.
                        if (_mPrinters == null || _mPrinters.Count < 1 || !_mPrinters.Any(p => p.SerialNumber.Equals(searchedPrinter.SerialNumber) && p.IpAddress.Equals(searchedPrinter.IpAddress)))
                        {
                            // Every returned printer is stamped with this device's serial from the
                            // current login info.
                            searchedPrinter.DeviceSerial = _loginInfo.DeviceSerial;
                            result.Add(searchedPrinter);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"Scan Exception:ip:{ipAddr}:{ex.Message}\r\n{ex.StackTrace}....");
                    }
                    // Reached only for hosts that answered ping and were identified, or whose
                    // probe threw. In the second case the logged serial is empty.
                    _logger.LogInformation($"Scan:ip:{ipAddr}:{searchedPrinter?.SerialNumber}....");
                }
            }
            return result;
        }
        /// <summary>
        /// Scans the subnets and sends the newly found printers to the server. Nothing is sent when
        /// the scan finds none or no device serial is stored.
        /// </summary>
        public async Task ScanAndSyncToServer()
        {
            LoginInfo? loginInfo = MpsConfigurationManager.GetLoginInfo();
            if (loginInfo.DeviceSerial != null)
            {
                var printerInfos = Scan();
                if (printerInfos?.Count > 0)
                {
                    string json = JsonConvert.SerializeObject(printerInfos);
                    _logger.LogInformation(json);
                    await _deviceService.SyncSearchedPrinters(printerInfos);
                }
            }
        }

        /// <summary>
        /// Reports a command's outcome. The command id and printer serial come from the response,
        /// the device serial from the current login info, and status and result are sent as given.
        /// </summary>
        public async Task sendCmdResult(CommandResponse cmd, int status, int result) {
            CommandResult commandResult = new CommandResult();
            commandResult.CommandId = cmd.CmdData.CommandId;
            commandResult.DeviceSerial = _loginInfo.DeviceSerial;
            commandResult.PrinterSerial = cmd.CmdData.PrinterSerial;
            commandResult.Status = status;
            commandResult.Result = result;
            await _deviceService.SetCommandResult(commandResult);
        }

        /// <summary>
        /// Identifies a printer at an address. SNMP sysDesc and vendor name go to the server, whose
        /// find rule supplies the vendor and the OIDs for model and serial. The MAC address is then
        /// looked up through ARP.
        /// </summary>
        public async Task<PrinterInfo> GetPrinter(string ipAddress)
        {
            PrinterInfo printer = new PrinterInfo();
            var sysDesc = this._snmpService.GetSysDesc(ipAddress);
            // Without a sysDesc, or without a matching find rule from the server, the device is
            // not treated as a printer and null is returned.
            if (sysDesc == null || "" == sysDesc)
            {
                return null!;
            }
            var vendorName = _snmpService.GetVendorName(ipAddress);
            var findPrinterRule = await _deviceService.GetFindPrinterRule(new Dictionary<string, string> { { "sysDesc", sysDesc }, { "vendorName", vendorName } });
            if (findPrinterRule == null)
            {
                return null!;
            }
            var printerVendor = findPrinterRule.VendorName;
            // The model is read from the OIDs named in the server's rule, not from a fixed OID.
            var modelName = _snmpService.GetModelName(ipAddress, findPrinterRule.ModelNameOID.ToArray());
            // For these vendors the SNMP model name is trusted only when sysDesc contains it;
            // otherwise the text before the first ';' in sysDesc is used.
            if (printerVendor.ToLower().StartsWith("fuji") || printerVendor.ToLower().StartsWith("samsung"))
            {
                if (!sysDesc.ToLower().Contains(modelName.ToLower()))
                {
                    // For example, sysDesc "ABC Laser;V1" with an SNMP model name "XYZ" for one of
                    // the two listed vendors gives the model "ABC Laser".
                    modelName = sysDesc.Split(';')[0];
                }
            }
            var serialNumber = _snmpService.GetSerialNumber(ipAddress, findPrinterRule.SerialOID.ToArray());
            var mac = Utils.GetMACAddressFromARP(ipAddress);

            printer.VendorName = printerVendor;
            printer.ModelName = modelName;
            printer.SerialNumber = serialNumber;
            printer.IpAddress = ipAddress;
            printer.MacAddress = mac;
            printer.DeviceSerial = _loginInfo.DeviceSerial;
            return printer;
        }

        /// <summary>
        /// Rebuilds the shared monitoring list from _mPrinters in place, under the list's lock, so
        /// anyone holding the list reference sees the new contents. If the rebuild throws, the list
        /// is left as it was, because Clear runs only after the new list is complete.
        /// </summary>
        private void SyncMonitoringPrinters()
        {
            lock (_mMonitoringPrinters)
            {
                var monitoringPrinters = SyncMonitoringPrinters(_mPrinters);
                _mMonitoringPrinters.Clear();
                _mMonitoringPrinters.AddRange(monitoringPrinters);
            }
        }

        /// <summary>
        /// Builds one MonitoringPrinterInfo per stored printer. Each printer costs one blocking
        /// server call to fetch its rules.
        /// </summary>
        private List<MonitoringPrinterInfo> SyncMonitoringPrinters(List<PrinterInfo>? printerInfos)
        {
            List<MonitoringPrinterInfo> monitoringPrinters = new();
            foreach (var printer in printerInfos)
            {
                try
                {
                    MonitoringPrinterInfo monitoringPrinterInfo = new()
                    {
                        VendorName = printer.VendorName,
                        ModelName = printer.ModelName,
                        SerialNumber = printer.SerialNumber,
                        IpAddress = printer.IpAddress,
                        Vendor = printer.Vendor,
                        IsLocal = printer.IsLocal,
                        CISS = printer.CISS,
                        DeviceSerial = _loginInfo.DeviceSerial,
                        UsbPath = printer.UsbPath,
                    };

                    // The rule request names the model and vendor, plus this device's serial and
                    // the rental company id as a string.
                    monitoringPrinterInfo.PrinterRuleInfos = Task.Run(async () => await _deviceService.GetPrinterRules(
                        new PrinterRuleRequest
                        {
                            PrinterModelName = monitoringPrinterInfo.ModelName,
                            PrinterVendorName = monitoringPrinterInfo.VendorName,
                            DeviceSerial = _loginInfo.DeviceSerial,
                            RentalCompanyId = _loginInfo.RentalCompanyId.ToString(),
                        })).GetAwaiter().GetResult();

                    if (monitoringPrinterInfo.PrinterRuleInfos != null && monitoringPrinterInfo.PrinterRuleInfos.Count > 0)
                    {
                        // The protocol id is taken from the first rule; printers with no rules
                        // keep a null PtlId and are skipped by every monitoring loop.
                        monitoringPrinterInfo.PtlId = monitoringPrinterInfo.PrinterRuleInfos?.FirstOrDefault()?.PtlId;
                    }

                    monitoringPrinters.Add(monitoringPrinterInfo);
                }
                catch (Exception ex)
                {
                    _logger.LogError("Error sync monitoring printers: " + ex.Message);
                    // One failing printer stops the whole sync, so no partial list is returned.
                    throw ex;
                }
            }
            return monitoringPrinters;
        }

        public List<MonitoringPrinterInfo> GetPrinters(List<PrinterInfo>? printerInfos = null)
        {
            List<PrinterInfo> mPrinters = new();
            // With no list given, the registered printers are reloaded from configuration and the
            // shared cached list is rebuilt and returned; a given list builds a fresh unshared
            // one.
            if (printerInfos == null)
            {
                mPrinters = MpsConfigurationManager.GetPrinterInfos();
                _mPrinters = mPrinters;
                SyncMonitoringPrinters();
                // Returns the shared list itself. Both monitoring passes lock it before walking
                // it, and the event pass also copies it.
                return _mMonitoringPrinters;
            }
            mPrinters = printerInfos;

            // Rules are fetched again on every such call, because nothing is cached for a supplied
            // list.
            return SyncMonitoringPrinters(mPrinters);
        }
        ///server printers md sync
        public async Task SendRegList()
        {
            // GetPrinters reloads _mPrinters from configuration so the list sent reflects the
            // latest saved addresses.
            GetPrinters();
            // Runs after GetPrinters has replaced _mPrinters, so the list sent is the one just
            // reloaded.
            await SyncPrinters();
        }
        /// <summary>
        /// Sends _mPrinters as last loaded by GetPrinters or Scan, or as edited by the address
        /// recheck.
        /// </summary>
        public async Task SyncPrinters()
        {
            var regPrinters = _mPrinters;

            // An empty registered list tells the server to clear this device's printers instead of
            // syncing an empty set.
            if (regPrinters.Count == 0)
            {
                await _deviceService.SyncClearedPrinters(_loginInfo.DeviceSerial);
                return;
            }
            // The whole registered list is sent, not only the entries that changed.
            await _deviceService.SyncRegisteredPrinters(regPrinters);
        }
    }
}
