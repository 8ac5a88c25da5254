using System;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SNMP 응답값
    /// </summary>
    [Serializable]
    public class SnmpResponse
    {
        /// <summary>
        /// 응답 타입
        /// </summary>
        public SnmpResponseType ResponseType { get; internal set; }
        /// <summary>
        /// 오류 상태
        /// </summary>
        public long ErrorStatus { get; internal set;}
        /// <summary>
        /// 오류 인덱스
        /// </summary>
        public long ErrorIndex { get; internal set; }
        /// <summary>
        /// Oid와 해당 Value
        /// </summary>
        public SnmpDictionary VariableBindings { get; internal set; }
    }
}
