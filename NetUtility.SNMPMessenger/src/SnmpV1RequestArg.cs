using System;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Snmp V1 Request 이벤트 Argument
    /// </summary>
    [Serializable]
    public class SnmpV1RequestArg : EventArgs
    {
        /// <summary>
        /// 명령 Type
        /// </summary>
        public SnmpV1RequestType RequestType { get; internal set; }

        /// <summary>
        /// Snmp Community
        /// </summary>
        public string Community { get; internal set; }

        /// <summary>
        /// 발신자의 IP
        /// </summary>
        public string SenderIP { get; internal set; }

        /// <summary>
        /// 발신자의 Port
        /// </summary>
        public int SenderPort { get; internal set; }

        /// <summary>
        /// Request Id
        /// </summary>
        public long RequestID { get; internal set; }

        /// <summary>
        /// Error Status
        /// </summary>
        public long ErrorStatus { get; internal set; }

        /// <summary>
        /// Error Index
        /// </summary>
        public long ErrorIndex { get; internal set; }

        /// <summary>
        /// Oid와 Value
        /// </summary>
        public SnmpDictionary VariableBindings { get; internal set; }
    }
}
