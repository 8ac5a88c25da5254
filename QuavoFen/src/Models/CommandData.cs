/*
 * Holds one command record read from JSON, mapping short keys such as cmdId, fwVer and prtSerial
 * onto fields; it arrives as the cmdData member of CommandResponse.
 */
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class CommandData
    {
        [JsonProperty("errCode")]
        public int ErrCode;

        [JsonProperty("cmdId")]
        public int CommandId;

        [JsonProperty("cmd")]
        public int CommandType;

        [JsonProperty("fwVer")]
        public int FirmwareVersion;

        [JsonProperty("fwSize")]
        public int FirmwareSize;

        [JsonProperty("fdVer")]
        public int FirmwareDeviceVersion;

        [JsonProperty("prtSerial")]
        public string PrinterSerial;

        [JsonProperty("prtIp")]
        public string PrinterIp;

        [JsonProperty("data")]
        public string Data;

        /// <summary>
        /// The upgrade flag and curDate are kept as raw strings, not as a bool or a date.
        /// </summary>
        [JsonProperty("fwUpgradeYn")]
        public string FirmwareUpgradeYn;

        [JsonProperty("curDate")]
        public string CurDate;

        [JsonProperty("reqInterval")]
        public int RequestInterval;

        [JsonProperty("devSerial")]
        public string DevSerial;

        /// <summary>
        /// RentalCompanyId alone is a property; the other members are public fields, which
        /// Newtonsoft.Json maps the same way.
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }
    }
}
