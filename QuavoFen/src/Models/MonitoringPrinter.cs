using System;
using Newtonsoft.Json;

namespace QuavoFen.Models
{
    /// <summary>
    /// 프린터 모니터링 정보
    /// </summary>
    public class MonitoringPrinter
    {
        /// <summary>
        /// 계정 id
        /// </summary>
        [JsonProperty("accountId")]
        public int? AccountId { get; set; }
        /// <summary>
        /// 대리점 id
        /// </summary>
        [JsonProperty("rentalcompanyId")]
        public int? RentalcompanyId { get; set; }
        /// <summary>
        /// 지역 id
        /// </summary>
        [JsonProperty("AccountBranchId")]
        public int? AccountBranchId { get; set; }
        /// <summary>
        /// 프린터 모델명 id
        /// </summary>
        [JsonProperty("printerModelId")]
        public int? PrinterModelId { get; set; }
        /// <summary>
        /// 프린터 모델명
        /// </summary>
        [JsonProperty("printerModelName")]
        public string PrinterModelName { get; set; }
        /// <summary>
        /// 프로토콜
        /// </summary>
        [JsonProperty("protocolId")]
        public int? ProtocolId { get; set; }
        /// <summary>
        /// 온박스 기기 아이디
        /// </summary>
        [JsonProperty("tnDeviceId")]
        public int? TnDeviceId { get; set; }
        /// <summary>
        /// 프린터 시리얼번호
        /// </summary>
        [JsonProperty("printerSerialNo")]
        public string PrinterSerialNo { get; set; }
        /// <summary>
        /// 무한잉크 유무
        /// </summary>
        [JsonProperty("unlimitedInkYn")]
        public string UnlimitedInkYn { get; set; }
        /// <summary>
        /// 기본 제공 페이지수
        /// </summary>
        [JsonProperty("basePagecount")]
        public int? BasePagecount { get; set; }
        /// <summary>
        /// 페이지 세팅일자
        /// </summary>
        [JsonProperty("pagesetDate")]
        public DateTime? PagesetDate { get; set; }
        /// <summary>
        /// 사용페이지수
        /// </summary>
        [JsonProperty("usedPagecount")]
        public int? UsedPagecount { get; set; }
        /// <summary>
        /// 프린터 상태 메세지
        /// </summary>
        [JsonProperty("printerStateMessage")]
        public string PrinterStateMessage { get; set; }
        /// <summary>
        /// 프린터 상태코드
        /// </summary>
        [JsonProperty("printerStateCode")]
        public string PrinterStateCode { get; set; }
        /// <summary>
        /// 에러종류
        /// </summary>
        [JsonProperty("errorType")]
        public string ErrorType { get; set; }
        /// <summary>
        /// 임대종류
        /// </summary>
        [JsonProperty("rentalType")]
        public string RentalType { get; set; }
        /// <summary>
        /// 장비 설치 장소
        /// </summary>
        [JsonProperty("installLocation")]
        public string InstallLocation { get; set; }
        /// <summary>
        /// 3G 연결 감지
        /// </summary>
        [JsonProperty("printerDetectedState")]
        public string PrinterDetectedState { get; set; }
        /// <summary>
        /// 프린터 장비 상태
        /// </summary>
        [JsonProperty("deviceStatus")]
        public int? DeviceStatus { get; set; }
        /// <summary>
        /// 프린터 설명
        /// </summary>
        [JsonProperty("printerDesc")]
        public string PrinterDesc { get; set; }
        /// <summary>
        /// 프린터 잉크 - black
        /// </summary>
        [JsonProperty("black")]
        public int? Black { get; set; }
        /// <summary>
        /// 프린터 잉크 - cyan
        /// </summary>
        [JsonProperty("cyan")]
        public int? Cyan { get; set; }
        /// <summary>
        /// 프린터 잉크 - magenta
        /// </summary>
        [JsonProperty("magenta")]
        public int? Magenta { get; set; }
        /// <summary>
        /// 프린터 잉크 - yellow
        /// </summary>
        [JsonProperty("yellow")]
        public int? Yellow { get; set; }
        /// <summary>
        /// 프린터 드럼  - black
        /// </summary>
        [JsonProperty("blackDr")]
        public int? BlackDr { get; set; }
        /// <summary>
        /// 프린터 드럼  - cyan
        /// </summary>
        [JsonProperty("cyanDr")]
        public int? CyanDr { get; set; }
        /// <summary>
        /// 프린터 드럼  - magenta
        /// </summary>
        [JsonProperty("magentaDr")]
        public int? MagentaDr { get; set; }
        /// <summary>
        /// 프린터 드럼  - yellow
        /// </summary>
        [JsonProperty("yellowDr")]
        public int? YellowDr { get; set; }
        /// <summary>
        /// 총 카운트
        /// </summary>
        [JsonProperty("totalPagecount")]
        public int? TotalPagecount { get; set; }
        /// <summary>
        /// 전체 컬러 인쇄 매수
        /// </summary>
        [JsonProperty("totalColorPagecount")]
        public int? TotalColorPagecount { get; set; }
        /// <summary>
        /// 전체 흑백 인쇄 매수
        /// </summary>
        [JsonProperty("totalMonoPagecount")]
        public int? TotalMonoPagecount { get; set; }
        /// <summary>
        /// 흑백 a4
        /// </summary>
        [JsonProperty("totalMonoPagecountA4")]
        public int? TotalMonoPagecountA4 { get; set; }
        /// <summary>
        /// 컬러 a4
        /// </summary>
        [JsonProperty("totalColorPagecountA4")]
        public int? TotalColorPagecountA4 { get; set; }
        /// <summary>
        /// 흑백 a3
        /// </summary>
        [JsonProperty("totalMonoPagecountA3")]
        public int? TotalMonoPagecountA3 { get; set; }
        /// <summary>
        /// 컬러 a3
        /// </summary>
        [JsonProperty("totalColorPagecountA3")]
        public int? TotalColorPagecountA3 { get; set; }
        /// <summary>
        /// A3인쇄량 집계여부
        /// </summary>
        [JsonProperty("a3MonitoringYn")]
        public string A3MonitoringYn { get; set; }
        /// <summary>
        /// 프린터 상태정보 갱신일자
        /// </summary>
        [JsonProperty("uptStateDatetime")]
        public DateTime? UptStateDatetime { get; set; }
        /// <summary>
        /// 펌웨어 버젼
        /// </summary>
        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }
        /// <summary>
        /// 펌웨어 버젼날짜
        /// </summary>
        [JsonProperty("firmwareVersionDate")]
        public string FirmwareVersionDate { get; set; }
        /// <summary>
        /// 잉크 센서 유무
        /// </summary>
        [JsonProperty("inkSensorYn")]
        public string InkSensorYn { get; set; }

        /// <summary>
        /// Serialized under the key "autoLangTrans" as a plain string. No format or allowed values
        /// are set here, so this model passes through whatever the server sends. Keep the JSON key
        /// unchanged, because renaming the property alone does not change the wire name.
        /// </summary>
        [JsonProperty("autoLangTrans")]
        public string AutoLangTrans { get; set; }
        /// <summary>
        /// Ip
        /// </summary>
        [JsonProperty("ip")]
        public string Ip { get; set; }
        /// <summary>
        /// 프린트 기능
        /// </summary>
        [JsonProperty("printerFunction")]
        public string PrinterFunction { get; set; }
        /// <summary>
        /// 용지함 상태
        /// </summary>
        [JsonProperty("paperType")]
        public string PaperType { get; set; }
        /// <summary>
        /// 프린터 상태
        /// </summary>
        [JsonProperty("printerStatus")]
        public int? PrinterStatus { get; set; }
        /// <summary>
        /// 프린터 키옵션 구매 매수
        /// </summary>
        [JsonProperty("purchasedAmount")]
        public int? PurchasedAmount { get; set; }
        /// <summary>
        /// 삭제 유무
        /// </summary>
        [JsonProperty("deleteYn")]
        public string DeleteYn { get; set; }
        /// <summary>
        /// 리무브 유무
        /// </summary>
        [JsonProperty("removeYn")]
        public string RemoveYn { get; set; }
        /// <summary>
        /// 리무브 날짜
        /// </summary>
        [JsonProperty("removeDate")]
        public DateTime? RemoveDate { get; set; }
        /// <summary>
        /// 서비스 Id
        /// </summary>
        [JsonProperty("workitemId")]
        public int? WorkitemId { get; set; }
        /// <summary>
        /// 레벨값 유 / 무
        /// </summary>
        [JsonProperty("hasDrumData")]
        public string HasDrumData { get; set; }
        /// <summary>
        /// 레벨값 유 / 무
        /// </summary>
        [JsonProperty("hasInkData")]
        public string HasInkData { get; set; }
        /// <summary>
        /// 메모
        /// </summary>
        [JsonProperty("memo")]
        public string Memo { get; set; }
        /// <summary>
        /// 프린터 데이타 종류
        /// </summary>
        [JsonProperty("printerDataType")]
        public string PrinterDataType { get; set; }
        /// <summary>
        /// 프린터 잉크 타입
        /// </summary>
        [JsonProperty("printerInkType")]
        public string PrinterInkType { get; set; }
        /// <summary>
        /// 설치일자
        /// </summary>
        [JsonProperty("installDate")]
        public DateTime? InstallDate { get; set; }
        /// <summary>
        /// 설치 작업자 id
        /// </summary>
        [JsonProperty("installWorkerId")]
        public int? InstallWorkerId { get; set; }
        /// <summary>
        /// 잉크 교체이력
        /// </summary>
        [JsonProperty("refillHistory")]
        public int? RefillHistory { get; set; }

        /// <summary>
        /// Nullable timestamp stored under "lastErrorDatetime". A missing or null value
        /// deserializes to null rather than DateTime.MinValue, so consumers must treat null as "no
        /// error recorded" and not compare it to dates.
        /// </summary>
        [JsonProperty("lastErrorDatetime")]
        public DateTime? LastErrorDatetime { get; set; }

        /// <summary>
        /// 등록일자
        /// </summary>
        [JsonProperty("regDatetime")]
        public DateTime? RegDatetime { get; set; }
        /// <summary>
        /// 수정일자
        /// </summary>
        [JsonProperty("uptDatetime")]
        public DateTime? UptDatetime { get; set; }
        /// <summary>
        /// 등록자
        /// </summary>
        [JsonProperty("register")]
        public string Register { get; set; }
        /// <summary>
        /// 프린터 기본 A3 카운트
        /// </summary>
        [JsonProperty("baseA3Pagecount")]
        public int? BaseA3Pagecount { get; set; }
        /// <summary>
        /// 예측 카운트
        /// </summary>
        [JsonProperty("predictablePagecount")]
        public int? PredictablePagecount { get; set; }
        /// <summary>
        /// wsd 프린팅 YN
        /// </summary>
        [JsonProperty("wsd")]
        public string Wsd { get; set; }
        /// <summary>
        /// 9100포트 yn
        /// </summary>
        [JsonProperty("p9100")]
        public string P9100 { get; set; }
        /// <summary>
        /// 프린터 엔진 버전
        /// </summary>
        [JsonProperty("engineCount")]
        public double? EngineCount { get; set; }
        /// <summary>
        /// 필더 구분 
        /// </summary>
        [JsonProperty("a3DoubleCountYn")]
        public string A3DoubleCountYn { get; set; }
        /// <summary>
        /// 사용하는 스누언어 언어코드
        /// </summary>
        [JsonProperty("languageCode")]
        public string LanguageCode { get; set; }
        /// <summary>
        /// 프린터 타입
        /// </summary>
        [JsonProperty("printerModelType")]
        public string PrinterModelType { get; set; }
        /// <summary>
        /// 색상
        /// </summary>
        [JsonProperty("modelColor")]
        public string ModelColor { get; set; }
    }
}
