/*
 * Represents the ASN.1 NULL value as one shared instance; the private constructor stops any other
 * from being created.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class Asn1Null : Asn1Type
    {
        static Asn1Null _value = new Asn1Null();

        private Asn1Null() { }

        public static Asn1Null Value
        {
            get
            {
                return _value;
            }
        }
    }
}
