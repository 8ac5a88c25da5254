/*
 * Reports one command's outcome: its cmdId, device and printer serials, integer result and status
 * codes, and result data as text.
 */
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class CommandResult
    {
        [JsonProperty("cmdId")]
        public int CommandId { get; set; }

        [JsonProperty("devSerial")]
        public string DeviceSerial { get; set; }

        [JsonProperty("prtSerial")]
        public string PrinterSerial { get; set; }

        [JsonProperty("result")]
        public int Result { get; set; }

        /// <summary>
        /// Unlike CommandRequest.Dumy, which is a double, this dumy value is a string.
        /// </summary>
        [JsonProperty("dumy")]
        public string Dumy { get; set; }

        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("resultData")]
        public string ResultData { get; set; }
    }
}
