/*
 * Marker for the no-such-instance value, kept as one static instance; the private constructor
 * stops any other from being made, so a reference check identifies it.
 */
namespace NetUtility.SNMPMessenger
{
    internal class SnmpNoSuchInstance : Asn1Type
    {
        static SnmpNoSuchInstance _value = new SnmpNoSuchInstance();

        private SnmpNoSuchInstance()
        {
        }
        public static SnmpNoSuchInstance Value
        {
            get
            {
                return _value;
            }
        }
    }
}
