/*
 * Models a whole SNMPv3 message: version, global header, USM security parameters, and the scoped
 * PDU in plaintext or encrypted form.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class SnmpV3Message : Asn1Type
    {
        public Asn1Integer Version { get; set; }
        public HeaderData GlobalData { get; set; }
        public UserSecurityModel SecurityParameters { get; set; }
        public ScopedPduData PDU { get; set; }
    }
}
