using Newtonsoft.Json;

namespace QuavoFen.Models
{
    /// <summary>
    /// 모니터링 환경정보 요청
    /// </summary>
    public class MonitoringSettingsRequest
    {
        /// <summary>
        /// The only field sent when asking for monitoring settings. Its key "deviceSerial" must
        /// match the same key used by PrinterInfo, MonitoringPrinterInfo and UpdateVersionInfo, or
        /// the server cannot match the request to a device.
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
    }
}
