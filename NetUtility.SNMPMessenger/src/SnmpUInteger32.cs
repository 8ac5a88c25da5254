/*
 * Wraps a 32-bit unsigned value set once in the constructor and read through UIntegerValue, with
 * no way to change it.
 */
namespace NetUtility.SNMPMessenger
{
    internal class SnmpUInteger32 : Asn1Type
    {
        uint _nestValue;

        public SnmpUInteger32(uint uInteger)
        {
            _nestValue = uInteger;
        }

        public uint UIntegerValue
        {
            get
            {
                return _nestValue;
            }
        }
    }
}
