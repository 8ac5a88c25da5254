/*
 * Event data for one incoming SNMPv3 request, with the header, USM parameters, scoped PDU context
 * and PDU fields laid out as plain values and byte arrays. Every getter is public, but setters are
 * internal, so only code in this assembly fills the object. The raw message bytes stay internal.
 */
using System;

namespace NetUtility.SNMPMessenger
{
    [Serializable]
    public class SnmpV3RequestArg : EventArgs
    {
        /// <summary>
        /// Internal for reading as well as writing, so code outside the assembly cannot reach the
        /// raw datagram through this object.
        /// </summary>
        internal byte[] WholeMsgBytes
        {
            get;
            set;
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

        public Int64 GlobalDataID
        {
            get;
            internal set;
        }

        public Int64 GlobalDataMaxSize
        {
            get;
            internal set;
        }

        public SnmpV3MsgFlags GlobalDataMsgFlags
        {
            get;
            internal set;
        }

        public Int64 GlobalDataSecurityModel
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

        public string UserName
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set apart from UserName; nothing in this class keeps the string and byte forms in step.
        /// </summary>
        public byte[] UserNameBytes
        {
            get;
            internal set;
        }

        public byte[] AuthenticationParameters
        {
            get;
            internal set;
        }

        public byte[] PrivacyParameters
        {
            get;
            internal set;
        }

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

        public byte[] ScopedPduEngineID
        {
            get;
            internal set;
        }

        /// <summary>
        /// Like UserName, the string and byte forms of the engine name are separate properties that
        /// this class does not reconcile.
        /// </summary>
        public string ScopedPduEngineNameString
        {
            get;
            internal set;
        }

        public byte[] ScopedPduEngineName
        {
            get;
            internal set;
        }

        public SnmpV3RequestType RequestType
        {
            get;
            internal set;
        }

        public long RequestID
        {
            get;
            internal set;
        }

        public long NonRepeaters
        {
            get;
            internal set;
        }

        public long MaxRepetitions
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
