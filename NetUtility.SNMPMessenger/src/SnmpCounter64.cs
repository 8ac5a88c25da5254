/*
 * Wraps an unsigned 64-bit counter value; the parameterless constructor leaves it at zero, and
 * nothing changes it after construction.
 */
namespace NetUtility.SNMPMessenger
{
    internal sealed class SnmpCounter64 : Asn1Type
    {
        ulong _nestValue;

        public SnmpCounter64() { }

        public SnmpCounter64(ulong longValue)
        {
            _nestValue = longValue;
        }

        public ulong LongValue
        {
            get
            {
                return _nestValue;
            }
        }
    }
}
