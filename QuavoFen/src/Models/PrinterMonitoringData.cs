using Newtonsoft.Json;

namespace QuavoFen.Models;

/// <summary>
/// Payload sent for each monitored printer. It is built from a MonitoringPrinterInfo and carries
/// one PrinterRuleResult per rule, into which the collected values are written.
/// </summary>
public class PrinterMonitoringDataRequest
{
    /// <summary>
    /// 대리점 id
    /// </summary>
    [JsonProperty("rentalcompanyId")]  
    public int RentalcompanyId { get; set; }
    
    /// <summary>
    /// 제조사명
    /// </summary>
    [JsonProperty("vendorName")]   
    public string VendorName { get; set; }
    
    /// <summary>
    /// 모델명
    /// </summary>
    [JsonProperty("modelName")]   
    public string ModelName { get; set; }
    
    /// <summary>
    /// 시리얼번호
    /// </summary>
    [JsonProperty("serial")]  
    public string SerialNumber { get; set; }
    
    /// <summary>
    /// ip
    /// </summary>
    [JsonProperty("ipAddress")]   
    public string IpAddress { get; set; }
    
    
    /// <summary>
    /// 장비 시리얼번호
    /// </summary>
    [JsonProperty("deviceSerial")]   
    public string DeviceSerial { get; set; }
    
    /// <summary>
    /// 제조사
    /// </summary>
    [JsonProperty("vendor")]   
    public string Vendor { get; set; }
    
    /// <summary>
    /// 프린터시리즈ID
    /// </summary>
    [JsonProperty("ptlId")]   
    public int? PtlId { get; set; }
    
    /// <summary>
    /// 언어 코드
    /// </summary>
    [JsonProperty("nation")]   
    public string Nation { get; set; }
    
    /// <summary>
    /// 버전
    /// </summary>
    [JsonProperty("revision")]   
    public string Revision { get; set; }
    
    /// <summary>
    /// ssid 사용 유무
    /// </summary>
    [JsonProperty("isLocal")]   
    public bool IsLocal { get; set; }
    
    /// <summary>
    /// 연결타입
    /// </summary>
    [JsonProperty("connectedType")]   
    public int ConnectedType { get; set; }
    
    /// <summary>
    /// Serialized as "ciss" and filled from MonitoringPrinterInfo.CISS. Here the property name is
    /// Ciss, but both sides keep the same JSON key.
    /// </summary>
    [JsonProperty("ciss")]   
    public int Ciss { get; set; }
    
    /// <summary>
    /// 센서
    /// </summary>
    [JsonProperty("sensor")]   
    public int Sensor { get; set; }
    
    /// <summary>
    /// OTG Path
    /// </summary>
    [JsonProperty("usbPath")]   
    public string UsbPath { get; set; }
    
    /// <summary>
    /// 프린터 정상 여부
    /// </summary>
    public int status { get; set; }
    
    
    /// <summary>
    /// 프린터 관리자 아이디
    /// </summary>
    public string PrinterSiteUserId { get; set; }
    /// <summary>
    /// 프린터 관리자 페스워드
    /// </summary>
    public string PrinterSitePassword { get; set; }
    
    /// <summary>
    /// SSL 통신                       
    /// </summary>
    [JsonProperty("isSSL")]   
    public bool IsSsl { get; set; }
    
    /// <summary>
    /// 인증로그인
    /// </summary>
    [JsonProperty("isAuth")]   
    public bool IsAuth { get; set; }
    /// <summary>
    /// 인증로그인 타입
    /// </summary>
    [JsonProperty("authType")]
    public int AuthType { get; set; }

    /// <summary>
    /// No JsonProperty attribute, so the key follows the property name. The constructor always
    /// creates this list, so it is empty, never null, when the source has no rules.
    /// </summary>
    public List<PrinterRuleResult> PrinterRuleResults { get; set; }
    
    /// <summary>
    /// Copies identity, connection and login fields from the source. Total/Color/Mono, the status
    /// values and SupplyInfo are not copied, and neither are Vendor and Revision. Throws
    /// NullReferenceException if printerInfo or its PrinterRuleInfos is null.
    /// </summary>
    public PrinterMonitoringDataRequest(MonitoringPrinterInfo printerInfo)
    {
        RentalcompanyId = printerInfo.RentalcompanyId;
        VendorName = printerInfo.VendorName;
        ModelName = printerInfo.ModelName;
        IpAddress = printerInfo.IpAddress;
        DeviceSerial = printerInfo.DeviceSerial;
        SerialNumber = printerInfo.SerialNumber;
        Ciss = printerInfo.CISS;
        PtlId = printerInfo.PtlId;
        ConnectedType = printerInfo.ConnectedType;
        IsLocal = printerInfo.IsLocal;
        // The source property Nat (JSON "nat") becomes Nation (JSON "nation"), so the key name
        // differs between input and output.
        Nation = printerInfo.Nat;
        Sensor = printerInfo.Sensor;
        UsbPath = printerInfo.UsbPath;
        IsAuth = printerInfo.IsAuth;
        IsSsl = printerInfo.IsSsl;
        PrinterSiteUserId = printerInfo.PrinterSiteUserId;
        PrinterSitePassword = printerInfo.PrinterSitePassword;
        AuthType = printerInfo.AuthType;

        // Each rule is cloned so that results collected for one request do not share
        // PrinterRuleInfo instances with the source list or with other requests.
        PrinterRuleResults = new List<PrinterRuleResult>();
        // 중복된 값이 나올 수 있기 때문에 Clone
        printerInfo.PrinterRuleInfos.ForEach(p =>
        {
            // Result is left null at this point. It is filled in later, when the rule is run.
            var printerRuleResult = new PrinterRuleResult()
            {
                PrinterRuleInfo = p.Clone()
            };
            PrinterRuleResults.Add(printerRuleResult);
        });

    }
}

/// <summary>
/// Printer entry as received for monitoring, including the rules to query. IsLocal and
/// ConnectedType carry JsonProperty(""), so they bind only to a JSON key that is the empty string.
/// </summary>
public class MonitoringPrinterInfo
{
    /// <summary>
    /// Agency id used as the source for PrinterMonitoringDataRequest.RentalcompanyId.
    /// </summary>
    [JsonProperty("rentalcompanyId")]
    public int RentalcompanyId { get; set; }
    /// <summary>
    /// 제조사명
    /// </summary>
    [JsonProperty("manufacturerName")]   
    public string VendorName { get; set; }
    
    /// <summary>
    /// 모델명
    /// </summary>
    [JsonProperty("modelName")]   
    public string ModelName { get; set; }
    
    /// <summary>
    /// 시리얼번호
    /// </summary>
    [JsonProperty("serial")] 
    public string SerialNumber { get; set; }
    
    /// <summary>
    /// ip
    /// </summary>
    [JsonProperty("ipAddress")]   
    public string IpAddress { get; set; }
    
    /// <summary>
    /// 장비 시리얼번호
    /// </summary>
    [JsonProperty("deviceSerial")]   
    public string DeviceSerial { get; set; }
    
    /// <summary>
    /// 제조사
    /// </summary>
    [JsonProperty("vendor")]   
    public string Vendor { get; set; }
    
    /// <summary>
    /// 프린터시리즈ID
    /// </summary>
    [JsonProperty("ptlId")]   
    public int? PtlId { get; set; }
    
    /// <summary>
    /// 토탈
    /// </summary>
    [JsonProperty("total")]   
    public int Total { get; set; }
    
    /// <summary>
    /// 컬러
    /// </summary>
    [JsonProperty("color")]   
    public int Color { get; set; }
    
    /// <summary>
    /// 흑백
    /// </summary>
    [JsonProperty("mono")]   
    public int Mono { get; set; }
    
    /// <summary>
    /// 언어 코드
    /// </summary>
    [JsonProperty("nat")]   
    public string Nat { get; set; }
    
    /// <summary>
    /// 버전
    /// </summary>
    [JsonProperty("revision")]   
    public string Revision { get; set; }
    
    
    /// <summary>
    /// ssid 사용 유무
    /// </summary>
    [JsonProperty("isLocal")]   
    public bool IsLocal { get; set; }
    
    /// <summary>
    /// 연결타입
    /// </summary>
    [JsonProperty("connectedType")]   
    public int ConnectedType { get; set; }
    
    /// <summary>
    /// 검출 상태
    /// </summary>
    [JsonProperty("eStat")]   
    public int eStat { get; set; }
    
    /// <summary>
    /// Status value paired with eStat. It is not copied into PrinterMonitoringDataRequest.
    /// </summary>
    [JsonProperty("dStat")]   
    public int dStat { get; set; }
    
    /// <summary>
    /// Status value paired with eStat. It is not copied into PrinterMonitoringDataRequest.
    /// </summary>
    [JsonProperty("pStat")]   
    public int pStat { get; set; }
    
    
    /// <summary>
    /// External-ink flag. Its value is copied into PrinterMonitoringDataRequest.Ciss.
    /// </summary>
    [JsonProperty("ciss")]   
    public int CISS { get; set; }
    
    /// <summary>
    /// 센서
    /// </summary>
    [JsonProperty("sensor")]   
    public int Sensor { get; set; }
    
    /// <summary>
    /// OTG Path
    /// </summary>
    [JsonProperty("usbPath")]   
    public string UsbPath { get; set; }
    
    /// <summary>
    /// 프린터 정상 여부
    /// </summary>
    [JsonProperty("statusMsg")]   
    public string SatusMsg { get; set; }
    
    /// <summary>
    /// 프린터 잉크, 드럼 정보
    /// </summary>
    [JsonProperty("supplyInfos")]   
    public SupplyInfo SupplyInfo { get; set; }
    
    /// <summary>
    /// 프린터 정상 여부
    /// </summary>
    public int status { get; set; }
    
    
    /// <summary>
    /// 프린터 관리자 아이디
    /// </summary>
    public string PrinterSiteUserId { get; set; }
    /// <summary>
    /// 프린터 관리자 페스워드
    /// </summary>
    public string PrinterSitePassword { get; set; }
    
    /// <summary>
    /// SSL 통신                       
    /// </summary>
    [JsonProperty("isSSL")]   
    public bool IsSsl { get; set; }
    
    /// <summary>
    /// 인증로그인
    /// </summary>
    [JsonProperty("isAuth")]   
    public bool IsAuth { get; set; }
    
    /// <summary>
    /// 인증로그인 타입
    /// </summary>
    [JsonProperty("authType")]
    public int AuthType { get; set; }
    
    
    /// <summary>
    /// No JsonProperty attribute, so the key follows the property name. It is read by the
    /// PrinterMonitoringDataRequest constructor, which throws if this is null.
    /// </summary>
    public List<PrinterRuleInfo> PrinterRuleInfos { get; set; }
}

/// <summary>
/// 통신방식 of a monitoring rule, as PrinterRuleInfo.Protocol lists them
/// </summary>
public enum enumProtocolType
{
    SNMP = 0,
    WSD = 1,
    Http = 2,
    Https = 3
}

/// <summary>
/// Request method of a monitoring rule, as PrinterRuleInfo.Method lists them
/// </summary>
public enum enumMethodType
{
    Get = 0,
    Post = 1,
    Walk = 2,
    GetNext = 3,
    Bulk = 4,
    BulkWalk = 5,
    Https = 6,
    Xml = 7
}

/// <summary>
/// 프린터 관리 룰
/// </summary>
public class PrinterMonitoringRule
{
    /// <summary>
    /// Public fields with no serialization attributes. RuleId and PrinterSeriesId are strings here,
    /// while the matching ids in PrinterRuleInfo are ints.
    /// </summary>
    public string RuleId;
    public string PrinterSeriesId;
    public int RuleCd;
    public enumProtocolType ProtocolType;
    public enumMethodType methodType;
    public int MaxRow;
    public string VendorName;
    public int SNMPVersion;
}

/// <summary>
/// 프린터 규칙 요청 정보
/// </summary>
public class PrinterRuleInfo
{
    /// <summary>
    /// rule의 seq
    /// </summary>
    [JsonProperty("rId")]
    public int Rid { get; set; }
    
    /// <summary>
    /// 프린터 시리즈 seq
    /// </summary>
    [JsonProperty("ptlId")]
    public int PtlId { get; set; }
    
    /// <summary>
    /// 규칙의 unique key
    /// </summary>
    [JsonProperty("ruleCd")]
    public int RuleCd { get; set; }
    
    /// <summary>
    /// 규칙명
    /// </summary>
    [JsonProperty("ruleName")]
    public string RuleName { get; set; }
    /// <summary>
    /// 통신방식
    /// SNMP(0),WSD(1),Http(2),Https(3)
    /// </summary>
    [JsonProperty("protocol")]
    public int Protocol { get; set; }
    /// <summary>
    ///       
    /// Get(0), Post(1),Walk(2), GetNext(3),Bulk(4),BulkWalk(5) Https(6), Xml(7)         
    /// </summary>
    [JsonProperty("method")]
    public int Method { get; set; }
    
    /// <summary>
    /// Http, Https 인터페이스 호출시 사용
    /// </summary>
    [JsonProperty("baseUrl")]
    public string BaseUrl { get; set; }
    /// <summary>
    ///  Snmp 인터페이스 호출시 사용                           
    /// </summary>
    [JsonProperty("oid")]
    public string Oid { get; set; }
    /// <summary>
    ///   Snmp Walk 호출시 사용. 값이 null인 경우 파라미터 oid를 이용해 한건만 검색
    /// </summary>
    [JsonProperty("maxRow")]
    public int MaxRow { get; set; }
    /// <summary>
    ///  xml Http 호출시 사용
    /// </summary>
    [JsonProperty("xmlNamespaces")]
    public string XmlNamespaces { get; set; }
    
    /// <summary>
    /// Vendor code for the rule. It is included by Clone and by the full constructor.
    /// </summary>
    [JsonProperty("vendor")]
    public string Vendor { get; set; }

    /// <summary>
    /// Assigns every serialized property, so Clone() can rebuild an equal rule from it. A new
    /// property must be added both here and in Clone, or copies will lose it.
    /// </summary>
    public PrinterRuleInfo(int rid, int ptlId, int ruleCd, string ruleName, int protocol, int method, string oid, string xmlNamespaces, string baseUrl, int maxRow, string vendor)
    {
        Rid = rid;
        PtlId = ptlId;
        RuleCd = ruleCd;
        RuleName = ruleName;
        Protocol = protocol;
        Method = method;
        Oid = oid;
        XmlNamespaces = xmlNamespaces;
        BaseUrl = baseUrl;
        MaxRow = maxRow;
        Vendor = vendor;
    }

    /// <summary>
    /// Parameterless constructor that Newtonsoft.Json uses to create the object before setting
    /// properties on deserialization.
    /// </summary>
    public PrinterRuleInfo()
    {
        
    }
    
    /// <summary>
    /// Shallow copy. All fields are ints or immutable strings, so the copy shares no mutable state
    /// with the original.
    /// </summary>
    public PrinterRuleInfo Clone()
    {
        return new PrinterRuleInfo(Rid, PtlId, RuleCd, RuleName, Protocol, Method, Oid, XmlNamespaces, BaseUrl, MaxRow, Vendor);
    }
}

/// <summary>
/// 프린터 규칙 요청 정보
/// </summary>
public class PrinterRuleRequest
{
    /// <summary>
    /// 프린터 시리즈 seq
    /// </summary>
    [JsonProperty("ptlId")]
    public int PtlId { get; set; }

    /// <summary>
    /// 프린터 모델명
    /// </summary>
    [JsonProperty("printerModelName")]
    public string PrinterModelName { get; set; }

    /// <summary>
    /// 프린터 제조사명
    /// </summary>
    [JsonProperty("printerVendorName")]
    public string PrinterVendorName { get; set; }

    /// <summary>
    /// 장비 시리얼번호
    /// </summary>
    [JsonProperty("deviceSerial")]
    public string DeviceSerial { get; set; }

    /// <summary>
    /// 대리점 id
    /// </summary>
    [JsonProperty("rentalCompanyId")]
    public string RentalCompanyId { get; set; }
}

/// <summary>
/// 프린터 규칙 상제 정보
/// </summary>
public class PrinterRuleResult
{
    /// <summary>
    /// The rule that was run, as a copy made by the request constructor.
    /// </summary>
    public PrinterRuleInfo PrinterRuleInfo { get; set; }
    /// <summary>
    /// Collected values keyed by string. It is null until the rule has been executed.
    /// </summary>
    public Dictionary<string, string> Result { get; set; }
}

/// <summary>
/// 프린터 구분 서비스 정보
/// </summary>
public class PrinterSeries
{
    /// <summary>
    /// Printer series id. It matches the ptlId of PrinterRuleInfo and of the requests.
    /// </summary>
    [JsonProperty("ptlId")]
    public int PtlId { get; set; }
    [JsonProperty("manufacturerName")]
    public string ManufacturerName { get; set; }
    [JsonProperty("supportMfAllYn")]
    public string SupportMfAllYn { get; set; }
    /// <summary>
    /// The JSON key is "SupportedModel" with a capital S. It binds because Newtonsoft matches keys
    /// case-insensitively, but serializing this object writes that exact key.
    /// </summary>
    [JsonProperty("SupportedModel")]
    public List<string> supportedModel { get; set; }
}

/// <summary>
/// Settings for launching an external process. IsRunAsAdmin asks for elevation.
/// </summary>
public class ProcessStartInfoRequest
{
    public string Arguments { get; set; }
    public string Path { get; set; }
    public string ProcessName { get; set; }
    
    public bool IsRunAsAdmin { get; set; }
}

/// <summary>
/// Locally registered printer with its rule list. These are plain public fields with no JSON
/// attributes.
/// </summary>
public class RegisteredPrinter
{
    public string PrinterSeriesId;
    public string ModelName;
    public string DeviceSerialNo;
    public string PrinterSerialNo;
    public string PrinterIp;
    public List<PrinterMonitoringRule> printerMonitoringRules;
}

/// <summary>
/// 검색된 프린터 정보
/// </summary>
public class SearchedPrinter
{
    /// <summary>
    /// 설치예약 프린터 순번
    /// </summary>
    [JsonProperty("searchedPrinterId")]
    public int SearchedPrinterId { get; set; }
    /// <summary>
    /// 대리점Id
    /// </summary>
    [JsonProperty("rentalcompanyId")]
    public int RentalcompanyId { get; set; }
    /// <summary>
    /// 제조사명
    /// </summary>
    [JsonProperty("manufactorName")]
    public string? ManufactorName { get; set; }
    /// <summary>
    /// 모델명
    /// </summary>
    [JsonProperty("modelName")]
    public string? ModelName { get; set; }
    /// <summary>
    /// 시리얼번호
    /// </summary>
    [JsonProperty("serialNo")]
    public string? SerialNo { get; set; }
    /// <summary>
    /// ip
    /// </summary>
    [JsonProperty("ip")]
    public string? Ip { get; set; }
    /// <summary>
    /// 상태(찾음, 사라짐)
    /// </summary>
    [JsonProperty("status")]
    public string? Status { get; set; }
    /// <summary>
    /// 등록상태(대기, 완료)
    /// </summary>
    [JsonProperty("registStatus")]
    public string? RegistStatus { get; set; }
    /// <summary>
    /// 등록날짜
    /// </summary>
    [JsonProperty("regDatetime")]
    public string? RegDatetime { get; set; }
    /// <summary>
    /// 수정날짜
    /// </summary>
    [JsonProperty("uptDatetime")]
    public string? UptDatetime { get; set; }
    /// <summary>
    /// 등록 계정
    /// </summary>
    [JsonProperty("register")]
    public string? Register { get; set; }
    /// <summary>
    /// 장비 Id
    /// </summary>
    [JsonProperty("tnDeviceId")]
    public string? TnDeviceId { get; set; }
}

/// <summary>
/// Raw MIB key/value pairs sent to the server. A List of KeyValuePair keeps duplicate keys and
/// preserves order, where a dictionary would not.
/// </summary>
public class SendMibData
{
    /// <summary>
    /// 장비 시리얼번호
    /// </summary>
    [JsonProperty("deviceSerial")]   
    public string DeviceSerial { get; set; }
    
    /// <summary>
    /// 제조사명
    /// </summary>
    [JsonProperty("manufacturerName")]   
    public string ManufacturerName { get; set; }
    
    /// <summary>
    /// 모델명
    /// </summary>
    [JsonProperty("modelName")]   
    public string ModelName { get; set; }
    
    /// <summary>
    /// 시리얼번호
    /// </summary>
    [JsonProperty("serial")]   
    public string Serial { get; set; }
    
    /// <summary>
    /// MIB 정보 리스트
    /// </summary>
    [JsonProperty("mib")]
    public List<KeyValuePair<string,string>> MIB { get; set; }
}

/// <summary>
/// 프린터 상태정보 서비스
/// </summary>
public class SupplyInfo
{
    /// <summary>
    /// 프린터 원색 
    /// 1.other
    /// 2.unknown     
    /// 3.black
    /// 4.white     
    /// 5.red     
    /// 6.green     
    /// 7.blue     
    /// 8.cyan     
    /// 9.magenta     
    /// 10.yellow     
    /// 11.orange     
    /// 12.brown     
    /// 13.gold     
    /// 14.silver
    /// </summary>
    [JsonProperty("color")]   
    public string Color { get; set; }
    
    /// <summary>
    /// 잉크나 드럼 설명
    /// </summary>
    [JsonProperty("desc")]   
    public string Desc { get; set; }
    
    /// <summary>
    /// 현재 잉크나 드럼 값
    /// </summary>
    [JsonProperty("level")]   
    public int Level { get; set; }
    
    /// <summary>
    /// 최대 잉크 값
    /// </summary>
    [JsonProperty("max")]   
    public int Max { get; set; }
    
    /// <summary>
    /// 1.Ink , 2.Drum
    /// </summary>
    [JsonProperty("type")]   
    public int Type { get; set; }
}
