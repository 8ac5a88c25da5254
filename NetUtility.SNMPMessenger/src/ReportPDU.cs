/*
 * Holds a Report PDU: request ID, error status, error index and a variable-binding list created
 * empty with the object, exposed without a setter so callers fill it rather than replace it.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class ReportPDU : PDUBase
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
}
