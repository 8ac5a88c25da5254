using System;
using System.Net.Sockets;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SNMP V1 Trap 이벤트 Argument 입니다.
    /// </summary>
    [Serializable]
    public class SnmpV1TrapArg : EventArgs
    {
        /// <summary>
        /// The internal constructor means only this library creates trap arguments; callers receive
        /// them through events.
        /// </summary>
        internal SnmpV1TrapArg()
        {
        }

        /// <summary>
        /// Community
        /// </summary>
        public string Community { get; internal set; }

        /// <summary>
        /// Sender IP
        /// </summary>
        public string SenderIP { get; internal set; }

        /// <summary>
        /// Sender Port
        /// </summary>
        public int SenderPort { get; internal set; }

        /// <summary>
        /// Enterprise
        /// </summary>
        public string Enterprise { get; internal set; }

        /// <summary>
        /// Agent Addr
        /// </summary>
        public string AgentAddr { get; internal set; }

        /// <summary>
        /// Generic Trap
        /// </summary>
        public SnmpTrapType GenericTrap { get; internal set; }

        /// <summary>
        /// Specific Trap
        /// </summary>
        public long SpecificTrap { get; internal set; }

        /// <summary>
        /// TimeTicks
        /// </summary>
        public long TimeTicks { get; internal set; }

        /// <summary>
        /// Oid와 Value
        /// </summary>
        public SnmpDictionary VariableBindings { get; internal set; }
    }
}
