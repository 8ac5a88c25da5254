using Newtonsoft.Json;

namespace QuavoFen.Models
{
    /// <summary>
    /// 클리핑 인터페이스 리턴값
    /// </summary>
    public class Header
    {
        /// <summary>
        /// Status text of the response envelope. It is kept as a string, so any comparison against
        /// expected values has to be a string comparison.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Status code is also kept as a string, not an int, so a code with leading zeros or
        /// non-numeric text survives deserialization unchanged.
        /// </summary>
        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }
        /// <summary>
        /// Human-readable message that accompanies the status.
        /// </summary>
        [JsonProperty("statusMessage")]
        public string StatusMessage { get; set; }
    }

    /// <summary>
    /// 클리핑 인터페이스 리턴값
    /// </summary>
    public class Body
    {
        /// <summary>
        /// Typed as object, so Newtonsoft.Json leaves the payload as a JToken. Callers must convert
        /// it to a concrete model, for example with ToObject&lt;T&gt;(). A cast will fail.
        /// </summary>
        [JsonProperty("content")]
        public object content { get; set; }
    }

    /// <summary>
    /// 클리핑 인터페이스 리턴값
    /// </summary>
    public class MPSApiResponse
    {
        /// <summary>
        /// Public fields with no JsonProperty attribute. Newtonsoft matches "header" and "body"
        /// case-insensitively by default, so renaming these fields changes the expected keys.
        /// </summary>
        public Header header;
        /// <summary>
        /// Stays null when the response has no "body" key, so check it before reading content.
        /// </summary>
        public Body body;
    }
}
