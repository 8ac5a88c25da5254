/*
 * Carries a device's serial number, firmware version and MPS version as strings under camelCase
 * JSON keys, plus a numeric dumy value.
 */
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class CommandRequest
    {
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("deviceFwVersion")]
        public string DeviceFwVersion { get; set; }

        [JsonProperty("mpsVersion")]
        public string MpsVersion { get; set; }

        [JsonProperty("dumy")]
        public double Dumy { get; set; }
    }
}
