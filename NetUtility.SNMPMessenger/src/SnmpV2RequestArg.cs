using System;
using System.Net.Sockets;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Snmp V2 Request 이벤트 Argument
    /// </summary>
    [Serializable]
    public class SnmpV2RequestArg : EventArgs
    {
        /// <summary>
        /// 명령 Type
        /// </summary>
        public SnmpV2RequestType RequestType { get; internal set; }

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
        /// Non Repeaters
        /// </summary>
        public long NonRepeaters { get; internal set; }
        
        /// <summary>
        /// Max Repetitions
        /// </summary>
        public long MaxRepetitions { get; internal set; }
        
        /// <summary>
        /// Oid와 Value
        /// </summary>
        public SnmpDictionary VariableBindings { get; internal set; }
    }
}
