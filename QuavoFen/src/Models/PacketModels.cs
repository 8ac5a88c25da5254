/*
 * Defines JSON data shapes used by the program: printer-finding rules given as OID lists, iBlock
 * equipment state, the reply to an agent login, the full login record, and named monitoring
 * intervals. Each class is plain data with Newtonsoft.Json key mappings and no behavior.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QuavoFen.Models
{
    /// <summary>
    /// VendorName and SNMPVersion have no JsonProperty, so they serialize under their own names;
    /// both OID members are lists rather than single strings.
    /// </summary>
    public class FindPrinterRuleResponse
    {
        public string VendorName;
        public int SNMPVersion;
        [JsonProperty("nameOid")]
        public List<string> ModelNameOID;
        [JsonProperty("serialOid")]
        public List<string> SerialOID;
    }

    public class IBlockCicsInfo
    {
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("equipment")]
        public string Equipment { get; set; }
        [JsonProperty("state")]
        public string State { get; set; }
    }

    public class LoginAgentResponse
    {
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
        [JsonProperty("rentalCompanyName")]
        public string RentalCompanyName { get; set; }
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }
        [JsonProperty("accountId")]
        public int AccountId { get; set; }
        /// <summary>
        /// The flag is read from the key useIBlockRentalCompany here, while LoginInfo uses
        /// isUseIBlockRentalCompany for its property of the same name.
        /// </summary>
        [JsonProperty("useIBlockRentalCompany")]
        public bool IsUseIBlockRentalCompany { get; set; }
    }

    /// <summary>
    /// Combines identity, credentials, machine details and iBlock flags in one record;
    /// LastLoginTime is a DateTime, so Newtonsoft.Json must parse its text as a date.
    /// </summary>
    public class LoginInfo
    {
        [JsonProperty("rentalCompanyId")]
        public int RentalCompanyId { get; set; }
        [JsonProperty("accountId")]
        public int AccountId { get; set; }
        [JsonProperty("installDept")]
        public string InstallDept { get; set; }
        [JsonProperty("loginId")]
        public string LoginId { get; set; }
        [JsonProperty("password")]
        public string Password { get; set; }
        [JsonProperty("mac")]
        public string Mac { get; set; }
        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }
        [JsonProperty("pgVersion")]
        public string PgVersion { get; set; }
        [JsonProperty("rentalCompanyName")]
        public string RentalCompanyName { get; set; }
        [JsonProperty("deviceSerial")]
        public string DeviceSerial { get; set; }
        [JsonProperty("ip")]
        public string Ip { get; set; }
        /// <summary>
        /// manualYn stays a string, unlike the two bool iBlock flags below.
        /// </summary>
        [JsonProperty("manualYn")]
        public string ManualYn { get; set; }
        [JsonProperty("isUseIBlock")]
        public bool IsUseIBlock { get; set; }
        [JsonProperty("isUseIBlockRentalCompany")]
        public bool IsUseIBlockRentalCompany { get; set; }
        [JsonProperty("lastLoginTime")]
        public DateTime LastLoginTime { get; set; }
        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// Each entry pairs an iid and a code with a name and an integer interval.
    /// </summary>
    public class MonitoringInterval
    {
        [JsonProperty("iid")]
        public int Iid { get; set; }
        [JsonProperty("code")]
        public int Code { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("interval")]
        public int Interval { get; set; }
    }
}
