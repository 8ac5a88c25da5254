using Newtonsoft.Json;

namespace QuavoFen.Modules
{
    /// <summary>
    /// 送信エラーデータクラス
    /// </summary>
    public class MpsSendingErrorData
    {
        /// <summary>
        /// 端末SN
        /// </summary>
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }

        /// <summary>
        /// レンタル会社ID
        /// </summary>
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }

        /// <summary>
        /// アカウントID
        /// </summary>
        [JsonProperty("accountId")]
        public int AccountId { get; set; }

        /// <summary>
        /// 例外メッセージ
        /// </summary>
        [JsonProperty("exceptionMessage")]
        public string ExceptionMessage { get; set; }

        /// <summary>
        /// スタックトレース
        /// </summary>
        [JsonProperty("stackTrace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// ダミー
        /// </summary>
        [JsonProperty("dumy")]
        public string Dumy { get; set; }
    }
}
