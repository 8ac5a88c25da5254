namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Common base of every PDU, so a message or scoped PDU can hold any PDU type; callers cast to
    /// the concrete type.
    /// </summary>
    internal abstract class PDUBase : Asn1Type
    {
    }

    /// <summary>
    /// The PDUs laid out as ReportPDU is: request ID, error status, error index and a ready
    /// VariableBindings list.
    /// </summary>
    internal abstract class RequestResponsePDU : PDUBase
    {
        public Asn1Integer RequestID { get; set; }
        public Asn1Integer ErrorStatus { get; set; }
        public Asn1Integer ErrorIndex { get; set; }

        Asn1SequenceOf<Asn1Sequence> _variableBindings = new Asn1SequenceOf<Asn1Sequence>();
        public Asn1SequenceOf<Asn1Sequence> VariableBindings
        {
            get
            {
                return _variableBindings;
            }
        }
    }

    internal sealed class GetRequestPDU : RequestResponsePDU
    {
    }

    internal sealed class GetNextRequestPDU : RequestResponsePDU
    {
    }

    internal sealed class SetRequestPDU : RequestResponsePDU
    {
    }

    internal sealed class InformRequestPDU : RequestResponsePDU
    {
    }

    internal sealed class GetResponsePDU : RequestResponsePDU
    {
    }

    internal sealed class TrapV2PDU : RequestResponsePDU
    {
    }

    /// <summary>
    /// A GetBulk PDU: the error fields' places hold non-repeaters and max-repetitions.
    /// </summary>
    internal sealed class GetBulkRequestPDU : PDUBase
    {
        public Asn1Integer RequestID { get; set; }
        public Asn1Integer NonRepeaters { get; set; }
        public Asn1Integer MaxRepetitions { get; set; }

        Asn1SequenceOf<Asn1Sequence> _variableBindings = new Asn1SequenceOf<Asn1Sequence>();
        public Asn1SequenceOf<Asn1Sequence> VariableBindings
        {
            get
            {
                return _variableBindings;
            }
        }
    }

    /// <summary>
    /// An SNMPv1 Trap PDU (RFC 1157).
    /// </summary>
    internal sealed class TrapV1PDU : PDUBase
    {
        public Asn1ObjectIdentifier Enterprise { get; set; }
        public SnmpIpAddress AgentAddr { get; set; }
        public Asn1Integer GenericTrip { get; set; }
        public Asn1Integer SpecificTrap { get; set; }
        public SnmpTimeTicks TimeStamp { get; set; }

        Asn1SequenceOf<Asn1Sequence> _variableBindings = new Asn1SequenceOf<Asn1Sequence>();
        public Asn1SequenceOf<Asn1Sequence> VariableBindings
        {
            get
            {
                return _variableBindings;
            }
        }
    }
}
