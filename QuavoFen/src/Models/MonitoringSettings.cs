using System.Collections.Generic;
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    /// <summary>
    /// 모니터링 환경설정(데이타 수집 주기)
    /// </summary>
    public class MonitoringSettings
    {
        /// <summary>
        /// 환경설정(데이타 수집 주기) 리스트
        /// </summary>
        [JsonProperty("intervalList")]
        public List<MonitoringInterval> Intervals { get; set; }
    }
}
