/*
 * Groups a context engine ID and context name with the PDU they scope.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class ScopedPDU : Asn1Type
    {
        public Asn1OctetString ContextEngineID { get; set; }
        public Asn1OctetString ContextName { get; set; }
        public PDUBase Data { get; set; }
    }
}
