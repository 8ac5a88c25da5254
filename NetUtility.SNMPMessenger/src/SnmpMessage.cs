namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// A v1 or v2c message: version, community and PDU.
    /// </summary>
    internal sealed class SnmpMessage : Asn1Type
    {
        public Asn1Integer Version { get; set; }
        public Asn1OctetString Community { get; set; }
        public PDUBase PDU { get; set; }
    }
}
