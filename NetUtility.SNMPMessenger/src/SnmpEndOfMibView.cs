/*
 * Single shared marker instance for the end-of-MIB-view value; the private constructor stops
 * others from being made, so a reference comparison identifies it.
 */
namespace NetUtility.SNMPMessenger
{
    internal class SnmpEndOfMibView : Asn1Type
    {
        static SnmpEndOfMibView _value = new SnmpEndOfMibView();

        private SnmpEndOfMibView()
        {
        }

        public static SnmpEndOfMibView Value
        {
            get
            {
                return _value;
            }
        }
    }
}
