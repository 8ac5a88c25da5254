using Newtonsoft.Json;

namespace QuavoFen.Models
{
    public class UpdateVersionInfo
    {
        /// <summary>
        /// 대리점 id
        /// </summary>
        [JsonProperty("rentalcompanyId")]
        public int RentalcompanyId { get; set; }

        /// <summary>
        /// 계정 id
        /// </summary>
        [JsonProperty("accountId")]
        public int? AccountId { get; set; }

        /// <summary>
        /// 다운로드 URL
        /// </summary>
        [JsonProperty("downloadUrl")]
        public string DownloadUrl { get; set; }

        /// <summary>
        /// 장비타입
        /// </summary>
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// 버전
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// 앱 종류
        /// </summary>
        [JsonProperty("appType")]
        public string AppType { get; set; }

        /// <summary>
        /// 앱 실행 여부
        /// </summary>
        [JsonProperty("start")]
        public bool IsStart { get; set; }

        /// <summary>
        /// 파일종류
        /// </summary>
        [JsonProperty("fileType")]
        public string FileType { get; set; }

        /// <summary>
        /// 앱 이름
        /// </summary>
        [JsonProperty("appName")]
        public string AppName { get; set; }

        /// <summary>
        /// 서비스 이름
        /// </summary>
        [JsonProperty("serviceName")]
        public string ServiceName { get; set; }

        /// <summary>
        /// Galrotix device serial
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// Writes every field on one line for logging. DownloadUrl and DeviceSerial appear in full,
        /// and a null AccountId prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"RentalcompanyId: {RentalcompanyId}, AccountId: {AccountId}, DownloadUrl: {DownloadUrl}, DeviceType: {DeviceType}, Version: {Version}, AppType: {AppType}, IsStart: {IsStart}, FileType: {FileType}, AppName: {AppName}, ServiceName: {ServiceName}, DeviceSerial: {DeviceSerial}";
        }
    }
}
