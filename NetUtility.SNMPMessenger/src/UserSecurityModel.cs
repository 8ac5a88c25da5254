namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Holds the USM security parameters; DESPrivacy reads the engine ID, boots and salt from it
    /// and writes a fresh 8-byte salt into PrivacyParameters.
    /// </summary>
    internal sealed class UserSecurityModel : Asn1Type
    {
        public Asn1OctetString AuthoritativeEngineID { get; set; }
        public Asn1Integer AuthoritativeEngineBoots { get; set; }
        public Asn1Integer AuthoritativeEngineTime { get; set; }
        public Asn1OctetString UserName { get; set; }
        public Asn1OctetString AuthenticationParameters { get; set; }
        public Asn1OctetString PrivacyParameters { get; set; }
    }
}
