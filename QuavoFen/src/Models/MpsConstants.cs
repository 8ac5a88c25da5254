/*
 * Collects the numeric codes and names shared across the program. These are SN_ codes for printer
 * data items, rule protocol and method codes, interval and timer codes, default periods, a printer
 * status code, and service and process names with Linux paths. Apart from DeviceInfo, a record of
 * string properties, every member is a compile-time constant in a class with no other members. The
 * USB HP printer module repeats several SN_ values as literal dictionary keys, so changing a code
 * here does not change those keys.
 */
namespace QuavoFen.Models
{
    public class MpsConstants
    {
        /// <summary>
        /// Codes 1–12 name single printer facts; the USB HP module uses 10 (SN_TECH) as a key in
        /// its CommonOids.
        /// </summary>
        public const int SN_MODEL = 1;
        public const int SN_SERIAL = 2;
        public const int SN_DESC = 3;
        public const int SN_MANUFACTURER = 4;
        public const int SN_FW_VER = 5;
        public const int SN_FW_DT = 6;
        public const int SN_TOTAL_PAGE = 7;
        public const int SN_COLOR_PAGE = 8;
        public const int SN_MONO_PAGE = 9;
        public const int SN_TECH = 10;
        public const int SN_USB_MODEL = 11;
        public const int SN_USB_SERIAL = 12;
        /// <summary>
        /// Status codes 20–22 appear as keys in CommonOids of the USB HP module for device, printer
        /// and error status.
        /// </summary>
        public const int SN_DEV_STAT = 20;
        public const int SN_PRT_STAT = 21;
        public const int SN_ERR_STAT = 22;
        public const int SN_ALERT = 100;
        public const int SN_ALERT_XML = 150;
        public const int SNALERT_CNT = 50;
        /// <summary>
        /// Evaluated at compile time: 50 * 4 = 200.
        /// </summary>
        public const int SNALERT_MAX = SNALERT_CNT * 4;
        /// <summary>
        /// Supply codes step by 20 from 220 to 380, the same stride as MAX_SUPPLY; 220, 260, 280,
        /// 300 and 380 are the keys of SupplyOids in the USB HP module.
        /// </summary>
        public const int SN_SUP_YIELD = 220;
        public const int SN_SUP_UNIT = 240;
        public const int SN_SUP_LEVEL = 260;
        public const int SN_SUP_TYPE = 280;
        public const int SN_SUP_COLOR = 300;
        public const int SN_SUP_MODEL = 320;
        public const int SN_SUP_SN = 340;
        public const int SN_SUP_INST = 360;
        public const int SN_SUP_DESC = 380;

        public const int MAX_SUPPLY = 20;

        public const string MONITORING_SVC_NAME = "GalrotixMpsMonitoringService";
        public const string UPDATE_SVC_NAME = "GalrotixMpsUpdateService";
        public const string UPDATE_CORE_SVC_NAME = "QuavoFenUpdateService";
        public const string PC_AGENT_APP_NAME = "TalraVia";
        public const string LINUX_SERVICES_PATH = @"/root/GalrotixMpsServicesLinux/";
        public const string LINUX_MONITORING_PROCESS_NAME = @"TelraVo";
        public const string LINUX_UPDATE_PROCESS_NAME = @"SelreLin";
        /// <summary>
        /// Both exec paths are joined at compile time from LINUX_SERVICES_PATH and a process name,
        /// so changing the directory moves both; its trailing slash is what separates directory
        /// from file.
        /// </summary>
        public const string LINUX_MONITORING_EXEC_PATH = LINUX_SERVICES_PATH + LINUX_MONITORING_PROCESS_NAME;
        public const string LINUX_UPDATE_EXEC_PATH = LINUX_SERVICES_PATH + LINUX_UPDATE_PROCESS_NAME;
    }

    public class RuleProtocol
    {
        public const int P_SNMP = 1;
        public const int P_XML = 2;
    }

    public class RuleMethod
    {
        public const int SNMP_GET = 1;
        public const int SNMP_GETNEXT = 2;
    }

    public class AuthenticationType
    {
        public const int Basic = 1;
    }

    public class IntervalConstants
    {
        public const int CmdGet = 1;
        public const int RegList = 2;
        public const int Searchlist = 3;
        public const int Printerinfo = 4;
        public const int Getprinterinfo = 5;
        public const int SettingTimer = 100;
        public const int MonitoringTimer = 101;
        public const int UpdateTimer = 102;
        public const int RulesTimer = 103;
        public const int ActiveServiceTimer = 104;
    }

    public class Period
    {
        public const int MonitoringDefault = 10;
        public const int MonitoringFirst = 1;     // 최초 모니터링 주기
        public const int SLOW = 60;
        public const int DAY = 1440;
    }

    public class MonitoringPrinterStatus
    {
        public const int OFFLINE = 10;
    }
    /// <summary>
    /// Unlike LoginAgentResponse, this record holds the rental company and account IDs as strings,
    /// and its lower-case property names carry no JsonProperty attributes.
    /// </summary>
    public class DeviceInfo{
        public string rentalcompanyId { get; set; }
        public string accountId { get; set; }
        public string deviceSerialNumber { get; set; }
        public string rentalcompanyName { get; set; }
    }
}
