/*
 * Wraps a single CommandData object under the JSON key cmdData.
 */
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class CommandResponse
    {
        [JsonProperty("cmdData")]
        public CommandData CmdData { get; set; }
    }
}
