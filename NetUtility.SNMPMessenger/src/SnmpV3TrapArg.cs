/*
 * Event data for one incoming SNMPv3 trap: header values, USM parameters, sender address, and the
 * PDU's request and error fields together with its variable bindings. Public getters with internal
 * setters mean only this assembly fills it. The raw message bytes are kept internal.
 */
using System;

namespace NetUtility.SNMPMessenger
{
    [Serializable]
    public class SnmpV3TrapArg : EventArgs
    {
        /// <summary>
        /// Internal both ways, so callers outside the assembly cannot see the raw trap bytes
        /// through this object.
        /// </summary>
        internal byte[] WholeMsgBytes
        {
            get;
            set;
        }

        public Int64 GlobalDataID
        {
            get;
            internal set;
        }

        public Int64 GlobalDataSecurityModel
        {
            get;
            internal set;
        }

        public SnmpV3MsgFlags GlobalDataFlags
        {
            get;
            internal set;
        }

        public byte[] AuthenticationParameter
        {
            get;
            internal set;
        }

        public byte[] PrivacyParameters
        {
            get;
            internal set;
        }

        public byte[] AuthoritativeEngineID
        {
            get;
            internal set;
        }

        public Int64 AuthoritativeEngineBoots
        {
            get;
            internal set;
        }

        public Int64 AuthoritativeEngineTime
        {
            get;
            internal set;
        }

        public string SenderIP
        {
            get;
            internal set;
        }

        public int SenderPort
        {
            get;
            internal set;
        }

        public string UserName
        {
            get;
            internal set;
        }

        /// <summary>
        /// IsEncrypted and EncryptedData are independent properties; this class does not tie one to
        /// the other.
        /// </summary>
        public bool IsEncrypted
        {
            get;
            internal set;
        }

        public byte[] EncryptedData
        {
            get;
            internal set;
        }

        public long RequestID
        {
            get;
            internal set;
        }

        public long ErrorStatus
        {
            get;
            internal set;
        }

        public long ErrorIndex
        {
            get;
            internal set;
        }

        public long SysUpTime
        {
            get;
            internal set;
        }

        public string SnmpTrapOid
        {
            get;
            internal set;
        }

        public SnmpDictionary VariableBindings
        {
            get;
            internal set;
        }
    }
}
