/*
 * Holds the SNMPv3 global header fields: message ID, maximum message size, flags and security
 * model.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class HeaderData : Asn1Type
    {
        public Asn1Integer ID { get; set; }
        public Asn1Integer MaxSize { get; set; }
        public Asn1OctetString Flags { get; set; }
        public Asn1Integer SecurityModel { get; set; }
    }
}
