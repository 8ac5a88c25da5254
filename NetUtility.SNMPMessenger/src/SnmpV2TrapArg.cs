using System;
using System.Net.Sockets;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SNMP V2 Trap 이벤트 Argument 입니다.
    /// </summary>
    [Serializable]
    public class SnmpV2TrapArg : EventArgs
    {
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
        /// SysUptime
        /// </summary>
        public long SysUpTime { get; internal set; }
        
        /// <summary>
        /// SnmpTrapOid
        /// </summary>
        public string SnmpTrapOid { get; internal set; }
        
        /// <summary>
        /// Oid와 Value
        /// </summary>
        public SnmpDictionary VariableBindings { get; internal set; }
    }
}
