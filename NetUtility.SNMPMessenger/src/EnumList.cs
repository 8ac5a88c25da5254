namespace NetUtility.SNMPMessenger {
    /// <summary>
    /// The type of response - report would mean that some actions are requested.
    /// </summary>
    public enum SnmpResponseType {

        /// <summary>
        /// Response message type
        /// </summary>
        Response,
        /// <summary>
        /// Report message type
        /// </summary>
        Report,
        
    }
    /// <summary>
    /// List of operations supported by SNMPv1
    /// </summary>
    [System.Serializable]
    public enum SnmpV1RequestType {
        
        /// <summary>
        /// Get request type
        /// </summary>
        Get,
        
        /// <summary>
        /// GetNext request type
        /// </summary>
        GetNext,

        /// <summary>
        /// Set request type
        /// </summary>
        Set,            
    };

    /// <summary>
    /// List of operations supported by SNMPv2c
    /// </summary>
    [System.Serializable]
    public enum SnmpV2RequestType {

        /// <summary>
        /// Get request type
        /// </summary>
        Get,

        /// <summary>
        /// GetNext request type
        /// </summary>
        GetNext,

        /// <summary>
        /// Set request type
        /// </summary>
        Set,

        /// <summary>
        /// Get bulk request type
        /// </summary>
        GetBulk
    }

    /// <summary>
    /// The authentication type used in SNMPv3 messages
    /// </summary>
    public enum SnmpV3AuthenticateMode {

        /// <summary>
        /// No authentication
        /// </summary>
        None,

        /// <summary>
        /// MD5 used for authentication
        /// </summary>
        MD5,

        /// <summary>
        /// SHA used for authentication
        /// </summary>
        SHA,
    }

    /// <summary>
    /// MsgFlags determines the use of authentication and privacy services.
    /// Table 6: msgFlags for SNMPv3
    /// </summary>
    /// <see cref="http://www.faqs.org/rfcs/rfc3412.html"/>
    [System.Serializable]
    [System.Flags]
    public enum SnmpV3MsgFlags : byte {

        /// <summary>
        /// Zero means no authentication, no privacy and no report requested. The members are single
        /// bits meant to be combined with bitwise OR, so AuthFlag | PrivFlag | Reportable gives
        /// 0x07, and authentication with privacy alone gives 0x03. The underlying type is byte, so
        /// the combined value fits the one-octet msgFlags field without conversion. The standard
        /// does not allow PrivFlag set without AuthFlag, so 0x02 alone is not a valid combination.
        /// Check single flags with a bitwise AND, not by comparing the whole value, or a message
        /// that also carries Reportable would fail the test.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// This bit identifies whether the message requires authentication or not. 
        /// If the bit is '0', the message does not require authentication. 
        /// If the bit is '1', the message requires authentication.
        /// </summary>
        AuthFlag = 0x01,

        /// <summary>
        /// This bit identifies whether the message requires privacy processing or not. 
        /// If the bit is '0', the message does not require privacy processing. 
        /// If the bit is '1', the message requires privacy processing.
        /// </summary>
        PrivFlag = 0x02,

        /// <summary>
        /// This bit identifies whether a report PDU must be sent if this message cannot be processed. 
        /// If the bit is '1', a Report-PDU must be sent. If it is '0', a Report-PDU must not be sent.
        /// </summary>
        Reportable = 0x04,
    }

    /// <summary>
    /// The privacy modes for SNMPv3 messages
    /// </summary>
    [System.Serializable]
    public enum SnmpV3PrivacyMode {

        /// <summary>
        /// No privacy
        /// </summary>
        None,

        /// <summary>
        /// DES is used for encryption
        /// </summary>
        DES,

        /// <summary>
        /// AES 128 bit is used for encryption
        /// </summary>
        AES128,

        /// <summary>
        /// AES 192 bit is used for encryption
        /// </summary>
        AES192,

        /// <summary>
        /// AES 256 bit is used for encryption
        /// </summary>
        AES256,

        /// <summary>
        /// 3DES is used for encryption
        /// </summary>
        TripleDES,
    }

    /// <summary>
    /// List of operations supported by SNMPv3
    /// </summary>
    [System.Serializable]
    public enum SnmpV3RequestType {

        /// <summary>
        /// NOne, or error of some kind.
        /// </summary>
        Unknown,

        /// <summary>
        /// Get request type
        /// </summary>
        Get,

        /// <summary>
        /// GetNext request type
        /// </summary>
        GetNext,

        /// <summary>
        /// Set request type
        /// </summary>
        Set,

        /// <summary>
        /// Get bulk request type
        /// </summary>
        GetBulk,

        /// <summary>
        /// Inform
        /// </summary>
        Inform
    }

    /// <summary>
    /// All types of variables as enum
    /// </summary>
    [System.Serializable]
    public enum SnmpValueType {

        /// <summary>
        /// Integer type
        /// </summary>
        Integer,

        /// <summary>
        /// OID Octat String
        /// </summary>
        OctetString,

        /// <summary>
        /// Null type
        /// </summary>
        Null = 3,

        /// <summary>
        /// Object identifier, used to uniquely identify an OID
        /// </summary>
        ObjectIdentifier,

        /// <summary>
        /// The network address for an agent, for example 127.0.0.1 is local host.
        /// </summary>
        IpAddress,

        /// <summary>
        /// 32 bit unsigned integer, wraps around after value overflow
        /// </summary>
        Counter32,

        /// <summary>
        /// 32 bit unsigned integer, maximum value is 4,294,967,295 
        /// </summary>
        Gauge32,

        /// <summary>
        /// the time in hundredths of second since an event, for example a cold start
        /// </summary>
        TimeTicks,

        /// <summary>
        /// arbitrary ASN syntax, rarely used.
        /// </summary>
        Opaque,

        /// <summary>
        /// 64 bit unsigned integer
        /// </summary>
        Counter64,

        /// <summary>
        /// Numbering is implicit after Null = 3, which skips 2. The values run Null 3,
        /// ObjectIdentifier 4, IpAddress 5, Counter32 6, Gauge32 7, TimeTicks 8, Opaque 9,
        /// Counter64 10, and this member 11, NoSuchObject 12, NoSuchInstanse 13, EndOfMibView 14.
        /// The enum is marked serializable, so inserting or reordering a member shifts every later
        /// value and changes what stored or exchanged numbers mean. Add new members at the end or
        /// give them explicit values.
        /// </summary>
        UInteger32,

        /// <summary>
        /// SNMPv2 exception type, implies the OID is either wrong or the OID doesn't exist
        /// </summary>
        NoSuchObject,

        /// <summary>
        /// SNMPv2 exception type, implies the OID instance is wrong or doesn't exist
        /// </summary>
        NoSuchInstanse,

        /// <summary>
        /// SNMPv2 exception type returned in place of a value when a GetNext or GetBulk walk has
        /// moved past the last object the agent exposes. Treat it as the end of the walk, not as
        /// data or a failure. Like the two exception types above, it carries no value of its own,
        /// so code reading the value should check for these three first.
        /// </summary>
        EndOfMibView,

    }
    /// <summary>
    /// Generic trap types of an SNMPv1 trap (RFC 1157)
    /// </summary>
    [System.Serializable]
    public enum SnmpTrapType {

        /// <summary>
        /// The agent is reinitializing and its configuration may change
        /// </summary>
        ColdStart = 0,

        /// <summary>
        /// The agent is reinitializing and its configuration is unchanged
        /// </summary>
        WarmStart = 1,

        /// <summary>
        /// A communication link has failed
        /// </summary>
        LinkDown = 2,

        /// <summary>
        /// A communication link has come up
        /// </summary>
        LinkUp = 3,

        /// <summary>
        /// A message was not properly authenticated
        /// </summary>
        AuthenticationFailure = 4,

        /// <summary>
        /// An EGP peer was marked down
        /// </summary>
        EgpNeighborLoss = 5,

        /// <summary>
        /// An enterprise-specific event; SpecificTrap tells which
        /// </summary>
        EnterpriseSpecific = 6,
    }
}
