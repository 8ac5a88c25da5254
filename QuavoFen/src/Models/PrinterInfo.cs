using Newtonsoft.Json;

namespace QuavoFen.Models;

/// <summary>
/// Printer identity as found by discovery. Most strings are nullable because a USB or network probe
/// may not return every field. DeviceSerial is the exception: it identifies the agent device rather
/// than the printer.
/// </summary>
public class PrinterInfo
{
    /// <summary>
    /// 제조사명
    /// </summary>
    [JsonProperty("manufacturerName")]   
    public string? VendorName { get; set; }
    
    /// <summary>
    /// 모델명
    /// </summary>
    [JsonProperty("modelName")]   
    public string? ModelName { get; set; }
    
    /// <summary>
    /// 시리얼번호
    /// </summary>
    [JsonProperty("serial")]   
    public string? SerialNumber { get; set; }
    
    /// <summary>
    /// IP
    /// </summary>
    [JsonProperty("ipAddress")]   
    public string? IpAddress { get; set; }
    
    /// <summary>
    /// 맥어드레스
    /// </summary>
    [JsonProperty("macAddress")]   
    public string? MacAddress { get; set; }
    
    /// <summary>
    /// Galrotix device serial
    /// </summary>
    [JsonProperty("deviceSerial")]   
    public string DeviceSerial { get; set; }
    
    /// <summary>
    /// 벤더코드
    /// </summary>
    [JsonProperty("vendor")]   
    public string? Vendor { get; set; }
    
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
    /// 외부잉크여부
    /// </summary>
    [JsonProperty("ciss")]   
    public int CISS { get; set; }
    
    /// <summary>
    /// usb 경로
    /// </summary>
    [JsonProperty("usbPath")]   
    public string? UsbPath { get; set; }
    
    /// <summary>
    /// 인식됨
    /// </summary>
    [JsonProperty("sync")]   
    public string? Sync { get; set; }
    
    /// <summary>
    /// 프린터 상태
    /// </summary>
    [JsonProperty("status")]   
    public string? Status { get; set; }
}
