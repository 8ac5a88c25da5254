/*
 * Marker for the no-such-object value, held as one static instance; with a private constructor,
 * comparing references is enough to recognize it.
 */
namespace NetUtility.SNMPMessenger
{
    internal class SnmpNoSuchObject : Asn1Type
    {
        static SnmpNoSuchObject _value = new SnmpNoSuchObject();

        private SnmpNoSuchObject()
        {
        }
        public static SnmpNoSuchObject Value
        {
            get
            {
                return _value;
            }
        }
    }
}
