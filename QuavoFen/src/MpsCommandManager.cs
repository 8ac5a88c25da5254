/*
 * Pulls remote commands for this agent from the server, carries each one out against a network
 * printer, and reports a status and result code back. ProcessCommands loads the saved login info
 * and keeps asking DeviceService for the next command until none is returned. Each command goes to
 * ProcessCommand, which resolves the target printer IP and dispatches on the command type. Printer
 * actions are sent as XML over HTTP, and printer probing and data collection go through
 * SnmpService. Registry changes rewrite the printer list kept by MpsConfigurationManager and
 * resend it through MpsMonitoringManager. SendCmdResult stamps every result with the login's
 * device serial, so _loginInfo must be loaded before it runs.
 */
using Device.Net;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using QuavoFen.Models;
using QuavoFen.Services;

namespace QuavoFen
{
    public partial class MpsCommandManager
    {
        /// <summary>
        /// Result codes sent in SendCmdResult; GetConfigurationInfo and SetConfigurationInfo also
        /// return them.
        /// </summary>
        public const int CMD_RESULT_OK = 1;
        public const int CMD_RESULT_FAIL = 0;

        /// <summary>
        /// Status codes for a reported command; every result sent here uses CMD_STATUS_END.
        /// </summary>
        public const int CMD_STATUS_REQ = 1;
        public const int CMD_STATUS_PROC = 2;
        public const int CMD_STATUS_END = 3;

        /// <summary>
        /// Printer maintenance commands; each needs a resolved IP address and is sent to the
        /// printer as XML.
        /// </summary>
        public const int CMD_HEAD_SORT = 1;
        public const int CMD_HEAD_CLEAN = 2;
        public const int CMD_LINE_FEED = 3;
        public const int CMD_TEST_PAGE = 4;

        public const int CMD_PRINTER_RESTART = 6;

        /// <summary>
        /// START and END bound the range 100 to 104, and START has the same value as
        /// CMD_PRINTER_ADD, so a switch can't use both as separate case labels.
        /// </summary>
        public const int CMD_FW_PTL_START = 100;
        public const int CMD_PRINTER_ADD = 100;
        public const int CMD_PRINTER_DEL = 101;
        public const int CMD_PRINTER_UPT = 102;
        public const int CMD_FW_PTL_END = 104;
        public const int CMD_PRINTER_REGLIST = 105;

        /// <summary>
        /// Command types in the 300 range mostly name the printer by both serial and IP, and
        /// ProcessCommand matches on both.
        /// </summary>
        public const int CMD_DISABLE_PRINTER = 300;
        public const int CMD_ENABLE_PRINTER = 301;
        public const int CMD_ENABLE_PRINTER_WITH_CONFIG = 302;
        public const int CMD_DISABLE_PRINTER_WITH_CONFIG = 303;
        public const int CMD_SEARCH_PRINTER = 304;
        public const int CMD_PRINTER_ADD_3 = 305;
        public const int CMD_PRINTER_DEL_3 = 306;
        public const int CMD_PRINTER_UPT_3 = 307;
        public const int CMD_GET_MONITORING_DATA_3 = 310;

        /// <summary>
        /// Both config commands carry a JSON CmdConfigInfo in the command's Data field.
        /// </summary>
        public const int CMD_GET_CONFIG = 401;
        public const int CMD_SET_CONFIG = 402;

        public const int CMD_GET_MONITORING_LOG = 411;
        public const int CMD_GET_UPDATE_LOG = 412;
        public const int CMD_GET_APP_LOG = 413;

        public const int CMD_MGR_SNMP_ALL = 901;

        List<CommandResponse> cmdResponses = new List<CommandResponse>();

        /// <summary>
        /// Reloaded from MpsConfigurationManager at the start of every ProcessCommand, so edits
        /// made by one command are saved back before the next one reads the list again.
        /// </summary>
        private List<PrinterInfo>? _mPrinters;
        private DeviceService _deviceService;
        private PrinterXmlService _printerXmlService;
        /// <summary>
        /// Set by ProcessCommands; SendCmdResult and GetPrinter read its DeviceSerial and would
        /// fail if it were still unset.
        /// </summary>
        private LoginInfo _loginInfo;

        private SnmpService _snmpService;

        private MpsMonitoringManager _mpsMonitoringManager;

        private readonly Microsoft.Extensions.Logging.ILogger _logger;

        /// <summary>
        /// Starts one hour in the past, so the first CheckPerformInterval call passes for any
        /// configured interval of 60 minutes or less.
        /// </summary>
        private DateTime _lastExecutedTime = DateTime.UtcNow.AddHours(-1);

        public MpsCommandManager(MpsMonitoringManager mpsMonitoringManager)
        {
            _mpsMonitoringManager = mpsMonitoringManager;
            _deviceService = new DeviceService();
            _snmpService = new SnmpService();
            _printerXmlService = new PrinterXmlService();

            _logger = mpsMonitoringManager.Logger;
        }

        public void RemotePrinterCommand()
        {



        }

        /// <summary>
        /// Returns true when the configured interval has elapsed since the last ProcessCommands
        /// run; a missing setting or any exception also yields true, so the check never blocks a
        /// run.
        /// </summary>
        private bool CheckPerformInterval()
        {
            try
            {
                // Reads the fifth entry of the interval settings; the null-conditional covers only
                // missing settings, while a short list throws and falls to the catch.
                var interval = _mpsMonitoringManager.MonitoringSettings?.Intervals[4];
                if (interval == null) return true;


                // With Interval 10 and a last run at 12:00, a check at 12:05 returns false and a
                // check at 12:11 returns true.
                return _lastExecutedTime < DateTime.UtcNow - TimeSpan.FromMinutes(interval.Interval);
            }
            catch (Exception ex) {
                _mpsMonitoringManager.Logger?.LogError("CheckPerformInterval:" + ex.Message + "=>" + ex.StackTrace);
            }
            return true;

        }

        /// <summary>
        /// Fetches and runs commands one at a time until the server has none left, so a single call
        /// can handle a whole backlog.
        /// </summary>
        public async Task ProcessCommands()
        {
            // Recorded before any work, so the interval counts from when the run starts even if
            // the run fails.
            _lastExecutedTime = DateTime.UtcNow;

            _loginInfo = MpsConfigurationManager.GetLoginInfo();

            // Without saved login info there is no device serial to ask for commands with or to
            // stamp results with.
            if (_loginInfo == null) return;


            CommandRequest commandRequest = new CommandRequest
            {
                DeviceSerial = _loginInfo.DeviceSerial,
                MpsVersion = _loginInfo.PgVersion
            };

            // Ends only when GetCommands returns null or an ErrCode other than 1; the same request
            // object is reused on every pass.
            while (true)
            {
                var response = await _deviceService.GetCommands(commandRequest);
                if (response == null || response.CmdData.ErrCode != 1) break;

                try
                {
                    await ProcessCommand(response);
                }
                catch (Exception ex)
                {
                    // Any exception during a command is reported as a failed end status with the
                    // stack trace as result data, and the loop moves on to the next command.
                    await SendCmdResult(response, CMD_STATUS_END, CMD_RESULT_FAIL, ex.StackTrace);
                    _logger.LogError($"ProcessCommands - {response.CmdData.CommandType}  : {ex.Message}");
                }

            }



        }

        /// <summary>
        /// Resolves the printer IP for the command and dispatches on its type. Most cases report
        /// their own result. Head sort, head clean, test page and the config-enable cases send
        /// nothing when no IP can be found, and unknown types also send nothing.
        /// </summary>
        public async Task ProcessCommand(CommandResponse commandResponse)
        {

            _logger.LogInformation("ProcessCommand:Start...\r\n");
            // Read fresh each time so the registry cases work on the current saved list.
            _mPrinters = MpsConfigurationManager.GetPrinterInfos();
            var commandType = commandResponse.CmdData.CommandType;
            var printerSerial = commandResponse.CmdData.PrinterSerial;
            var printerIp = commandResponse.CmdData.PrinterIp;
            // An explicit IP in the command wins; otherwise the registered printer with the same
            // serial supplies it, and the result is null when neither exists.
            var ipAddress = printerIp ?? _mPrinters.Where(mp => mp.SerialNumber == printerSerial)?.FirstOrDefault()?.IpAddress; //분리되어 있진 않아서 일단 MpsConfigurationManager.GetPrinterInfos(); 에서 찾게함 
            var data = commandResponse.CmdData.Data;

            //3.0에서는 ip값이 전달안되고 data에 들어있음
            if (ipAddress == null && commandType == CMD_MGR_SNMP_ALL && data != null)
            {
                // Only the SNMP collection command falls back to Data, and only after both earlier
                // sources gave no IP.
                ipAddress = data;
            }

            _logger.LogInformation("ProcessCommand:CommandType:" + commandType.ToString() + "\r\n");
            switch (commandType)
            {
                // Reports success right away without contacting the printer. It builds the result
                // itself, using the command's DevSerial and no printer serial, and the values 1
                // and 3 match CMD_RESULT_OK and CMD_STATUS_END.
                case CMD_PRINTER_RESTART:
                    await _deviceService.SetCommandResult(new CommandResult
                    {
                        CommandId = commandResponse.CmdData.CommandId,
                        DeviceSerial = commandResponse.CmdData.DevSerial,
                        Result = 1,
                        Status = 3,
                    });
                    break;

                // The printer call runs before the success report, so a failing HTTP call lands in
                // ProcessCommands' catch and is reported as a failure instead.
                case CMD_HEAD_SORT:
                    if (ipAddress != null)
                    {
                        await HeadSort(ipAddress);
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    }
                    break;
                case CMD_HEAD_CLEAN:
                    if (ipAddress != null)
                    {
                        await HeadClean(ipAddress);
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    }
                    break;
                case CMD_TEST_PAGE:
                    if (ipAddress != null)
                    {
                        await PrintTestPage(ipAddress);
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    }
                    break;

                // The three legacy registry commands share one handler, and success is reported
                // once it returns.
                case CMD_PRINTER_ADD: // device-agent 통합 하면서 호환성 문제로 추가 
                case CMD_PRINTER_DEL:
                case CMD_PRINTER_UPT:
                    await UpdatePrinterCommand(commandResponse, ipAddress);
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                // Registers a printer only after probing it over SNMP at the command's IP. Success
                // is reported even when the probe fails or nothing new is added.
                case CMD_PRINTER_ADD_3: // device-agent 통합 하면서 호환성 문제로 추가 
                    // Uses the raw printerIp from the command rather than the resolved ipAddress,
                    // so no registry lookup by serial happens here.
                    var printer = await GetPrinter(printerIp);
                    // The probed serial must equal the command's serial, which keeps a different
                    // device that now answers on that IP from being registered.
                    if (printer != null && printer.SerialNumber.Equals(printerSerial))
                    {
                        // Same serial at a different IP is treated as a new entry; only an exact
                        // serial and IP pair counts as a duplicate.
                        if (!_mPrinters.Any(p => p.SerialNumber.Equals(printer.SerialNumber) && p.IpAddress.Equals(printer.IpAddress)))
                        {
                            _mPrinters.Add(printer);
                            MpsConfigurationManager.SetPrinterInfos(_mPrinters);

                            await _mpsMonitoringManager.SendRegList();
                        }
                    }
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                case CMD_PRINTER_DEL_3: // device-agent 통합 하면서 호환성 문제로 추가 
                    // First throws when no entry matches both serial and IP; ProcessCommands then
                    // reports a failed end status.
                    var printerToDel = _mPrinters.First(p => p.SerialNumber.Equals(printerSerial) && p.IpAddress.Equals(printerIp));
                    if (printerToDel != null)
                    {
                        _mPrinters.Remove(printerToDel);
                        MpsConfigurationManager.SetPrinterInfos(_mPrinters);
                        await _mpsMonitoringManager.SendRegList();
                    }
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                case CMD_PRINTER_UPT_3:
                    var printerToUpdate = _mPrinters.First(p => p.SerialNumber.Equals(printerSerial) && p.IpAddress.Equals(printerIp));
                    // Data must parse as an integer, so "1" sets CISS to 1. Non-numeric data
                    // leaves the printer unchanged but still reports success.
                    if (printerToUpdate != null && int.TryParse(commandResponse.CmdData.Data, out int ciss))
                    {
                        printerToUpdate.CISS = int.Parse(commandResponse.CmdData.Data);
                        MpsConfigurationManager.SetPrinterInfos(_mPrinters);
                    }
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                case CMD_GET_MONITORING_DATA_3: // device-agent 통합 하면서 호환성 문제로 추가 
                    var printerInfo = await GetPrinter(printerIp);
                    // On a serial mismatch nothing is collected, and the result is still OK with
                    // an explanatory message as result data.
                    if (printerInfo != null && printerInfo.SerialNumber.Equals(printerSerial))
                    {
                        _mpsMonitoringManager.MpsMonitoringServiceSync(new List<PrinterInfo>{ printerInfo});
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    }
                    else
                    {
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK, "Different Serial Printer");
                    }
                    break;

                // ProcessCollectSnmpData sends its own result; with no IP it sends nothing.
                case CMD_MGR_SNMP_ALL: // device-agent 통합 하면서 호환성 문제로 추가 
                    await ProcessCollectSnmpData(commandResponse, ipAddress);
                    break;


                case CMD_PRINTER_REGLIST:

                    await _mpsMonitoringManager.SendRegList();
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                // Enable and disable share one path because Data already holds the complete
                // request body for the printer.
                case CMD_ENABLE_PRINTER_WITH_CONFIG:
                case CMD_DISABLE_PRINTER_WITH_CONFIG:
                    if (ipAddress != null)
                    {
                        await EnableOrDisablePrinter(commandResponse.CmdData.Data, ipAddress);
                        await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    }
                    break;

                case CMD_SEARCH_PRINTER:
                    await _mpsMonitoringManager.ScanAndSyncToServer();
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK);
                    break;

                case CMD_GET_CONFIG:
                    // The config text, or a stack trace on failure, travels back as result data
                    // together with the matching result code.
                    var configuration = GetConfigurationInfo(commandResponse);
                    await SendCmdResult(commandResponse, CMD_STATUS_END, configuration.res, configuration.data);
                    break;

                case CMD_SET_CONFIG:
                    // SetConfigurationInfo reports its own result.
                    await SetConfigurationInfo(commandResponse);
                    break;

                case CMD_GET_APP_LOG:
                    var appLog = GetLogContent("app");
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK, appLog);
                    break;

                case CMD_GET_UPDATE_LOG:
                    var updatorLog = GetLogContent("updator");
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK, updatorLog);
                    break;

                case CMD_GET_MONITORING_LOG:
                    var monLog = GetLogContent("monitoring");
                    await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK, monLog);
                    break;

                // Unrecognised command types get no result report.
                default:
                    break;


            }

        }

        /// <summary>
        /// Returns the selected log's text, or null when the log folder or a matching file doesn't
        /// exist. On an exception the error text itself is returned, so the caller sends it as the
        /// log content under an OK result.
        /// </summary>
        public string GetLogContent(string logNameType)
        {
            try
            {
                return MpsConfigurationManager.ReadMaxLogFile(MpsConfigurationManager.GetLogFolder(), logNameType.ToLower());

            }
            catch (Exception ex)
            {
                // Message and stack trace are joined into one string that is both logged and
                // returned.
                var err = "GetLogContent;" + ex.Message + " => " + ex.StackTrace;
                _logger.LogError(err);
                return err;
            }
        }

        /// <summary>
        /// Writes a config file named in the command's JSON and reports the outcome itself. Any
        /// failure, including a file name that resolves outside the configuration folder, is
        /// reported as CMD_RESULT_FAIL with the stack trace.
        /// </summary>
        async Task SetConfigurationInfo(CommandResponse commandResponse)
        {
            var err = string.Empty;
            var res = CMD_RESULT_OK;

            try
            {
                // Data is expected to hold JSON with FileName and ConfigInfoData; the content is
                // written as given, without validation.
                var data = JsonConvert.DeserializeObject<CmdConfigInfo>(commandResponse.CmdData.Data);
                MpsConfigurationManager.SetConfigInfo(data.FileName, data.ConfigInfoData);
            }
            catch (Exception ex)
            {
                err = ex.StackTrace;
                res = CMD_RESULT_FAIL;
            }

            await SendCmdResult(commandResponse, CMD_STATUS_END, res, err);
        }

        (string data, int res) GetConfigurationInfo(CommandResponse commandResponse)
        {
            // Reads the config file named in the command's JSON and returns its text with
            // CMD_RESULT_OK. Bad JSON, a missing file or a path outside the configuration folder
            // gives the stack trace with CMD_RESULT_FAIL.
            var data = string.Empty;
            var res = CMD_RESULT_OK;
            try
            {
                var configInfo = JsonConvert.DeserializeObject<CmdConfigInfo>(commandResponse.CmdData.Data);
                data = MpsConfigurationManager.GetConfigInfo(configInfo.FileName);
            }
            catch (Exception ex)
            {
                // Error output reuses the data slot, so the caller sends it as result data without
                // further checks.
                data = ex.StackTrace;
                res = CMD_RESULT_FAIL;
            }


            return (data, res);
        }

        /// <summary>
        /// Builds a PrinterInfo from live SNMP queries plus a server-side rule that says which OIDs
        /// hold the model and serial. Returns null when the device gives no system description or
        /// the server has no rule for it.
        /// </summary>
        public async Task<PrinterInfo?> GetPrinter( string ipAddress)
        {
            var printer = new PrinterInfo();

            var sysDesc = _snmpService.GetSysDesc(ipAddress);
            // An empty or missing sysDesc means nothing answered SNMP at that address, so no
            // further queries are made.
            if (sysDesc == null || "".Equals(sysDesc)) return null;

            string vendorName = _snmpService.GetVendorName(ipAddress);
            var rule = await _deviceService.GetFindPrinterRule(new Dictionary<string, string>
            {
                { "sysDesc", sysDesc},
                { "vendorName", vendorName}
            });

            // The server matches on sysDesc and vendor name; without a rule there are no OIDs to
            // read model or serial from.
            if (rule == null) return null;


            string manufacturer = rule.VendorName;
            string model = _snmpService.GetModelName(ipAddress, rule.ModelNameOID.ToArray());
            
            // For vendors whose names start with either of these two prefixes, the model read over
            // SNMP is checked against sysDesc.
            if (manufacturer.ToLower().StartsWith("fuji") || manufacturer.ToLower().StartsWith("samsung"))
            {
                if(!sysDesc.ToLower().Contains(model.ToLower()))
                {
                    // For example, sysDesc "ABC 123;other" with model "X" gives the model "ABC
                    // 123", the text before the first semicolon.
                    model = sysDesc.Split(';')[0];    
                }
            }
            
            string serialNumber = _snmpService.GetSerialNumber(ipAddress, rule.SerialOID.ToArray());
            string macAddress = Utils.GetMACAddressFromARP(ipAddress);

            printer.VendorName = manufacturer;
            printer.ModelName = model;
            printer.SerialNumber = serialNumber;
            printer.IpAddress = ipAddress;
            printer.MacAddress = macAddress;
            // Ties the printer to this agent's device serial, which requires _loginInfo to be
            // loaded already.
            printer.DeviceSerial = _loginInfo.DeviceSerial;
            printer.Status = "0";

            return printer;
        }

        /// <summary>
        /// Starts a calibration session by posting a CalibrationState of Printing to the printer's
        /// calibration endpoint.
        /// </summary>
        public async Task HeadSort(string ipAddress)
        {
            var uriString = $"http://{ipAddress}/Calibration/Session";
            var body = "<cal:CalibrationState " +
                "xmlns:cal=\"http://www.hp.com/schemas/imaging/con/cnx/markingagentcalibration/2009/04/08\" " +
                "xmlns:copy=\"http://www.hp.com/schemas/imaging/con/copy/2008/07/07\" " +
                "xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\" " +
                "xmlns:dd3=\"http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06\" " +
                "xmlns:fw=\"http://www.hp.com/schemas/imaging/con/firewall/2011/01/05\">Printing" +
                "</cal:CalibrationState>";

            await _printerXmlService.sendXmlPostData(uriString, body);
        }
        /// <summary>
        /// Posts an internal print job of type cleaningPage, using the same endpoint as
        /// PrintTestPage.
        /// </summary>
        public async Task HeadClean(string ipAddress)
        {
            var uriString = $"http://{ipAddress}/DevMgmt/InternalPrintDyn.xml";
            var body = "<ipdyn:InternalPrintDyn " +
                "xmlns:ipdyn=\"http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21\" " +
                "xmlns:copy=\"http://www.hp.com/schemas/imaging/con/copy/2008/07/07\" " +
                "xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\" " +
                "xmlns:dd3=\"http//www.hp.com/schemas/imaging/con/dictionaries/2009/04/06\" " +
                "xmlns:fw=\"http://www.hp.com/schemas/imaging/con/firewall/2011/01/05\">" +
                    "<ipdyn:JobType>cleaningPage</ipdyn:JobType>" +
                "</ipdyn:InternalPrintDyn>";
            await _printerXmlService.sendXmlPostData(uriString, body);
        }
        /// <summary>
        /// Same request as HeadClean except that the job type is pqDiagnosticsPage.
        /// </summary>
        public async Task PrintTestPage(string ipAddress){
            var uriString = $"http://{ipAddress}/DevMgmt/InternalPrintDyn.xml";
            var body = "<ipdyn:InternalPrintDyn " +
                "xmlns:ipdyn=\"http://www.hp.com/schemas/imaging/con/ledm/internalprintdyn/2008/03/21\" " +
                "xmlns:copy=\"http://www.hp.com/schemas/imaging/con/copy/2008/07/07\" "+
                "xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\" " +
                "xmlns:dd3=\"http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06\" " +
                "xmlns:fw=\"http://www.hp.com/schemas/imaging/con/firewall/2011/01/05\">"+
                    "<ipdyn:JobType>pqDiagnosticsPage</ipdyn:JobType>"+
                "</ipdyn:InternalPrintDyn>";
            await _printerXmlService.sendXmlPostData(uriString, body);
        }
        /// <summary>
        /// Decodes Data as Base64 into UTF-8 XML and PUTs it unchanged to the printer's network
        /// apps settings, so the server supplies the whole body.
        /// </summary>
        public async Task EnableOrDisablePrinter(string cmdData, string ipAddress)
        {

            byte[] newBytes = new byte[1024];
            // Invalid Base64 throws FormatException, which ProcessCommands reports as a failure.
            newBytes = System.Convert.FromBase64String(cmdData);
            string body = Encoding.UTF8.GetString(newBytes);
            var uriString = $"http://{ipAddress}/DevMgmt/NetAppsDyn.xml";

            await _printerXmlService.sendXmlPutData(uriString, body);

        }

        /// <summary>
        /// Sends one command result to the server. The device serial comes from _loginInfo, while
        /// the command id and printer serial are echoed from the command. resultData is optional
        /// and left null when omitted.
        /// </summary>
        public async Task SendCmdResult(CommandResponse cmd, int status, int result, string resultData = null)
        {
            CommandResult commandResult = new CommandResult
            {
                CommandId = cmd.CmdData.CommandId,
                DeviceSerial = _loginInfo.DeviceSerial,
                PrinterSerial = cmd.CmdData.PrinterSerial,
                Status = status,
                Result = result,
                ResultData = resultData
            };

            await _deviceService.SetCommandResult(commandResult);
        }

        /// <summary>
        /// Walks the printer's SNMP tree and returns the collected pairs as the command's result
        /// data.
        /// </summary>
        private async Task ProcessCollectSnmpData(CommandResponse commandResponse, string ipAddress)
        {
            // With no resolved IP the command is dropped without any result report.
            if (ipAddress == null) return;
            List<KeyValuePair<string, string>> tmSnmpWalkResult = _snmpService.GetLexTmSnmpWalk(ipAddress);
            // Newtonsoft writes each pair as an object with Key and Value properties, in the order
            // the walk returned them.
            await SendCmdResult(commandResponse, CMD_STATUS_END, CMD_RESULT_OK, JsonConvert.SerializeObject(tmSnmpWalkResult));

        }


    }

}
