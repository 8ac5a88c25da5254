/*
 * Wraps SNMP IpAddress and Opaque values as Asn1OctetString bytes. The address is built either
 * from address text or from given octets, and is turned back into dotted decimal text; the Opaque
 * value only keeps its bytes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// IpAddress value: four octets, written as dotted text.
    /// </summary>
    internal sealed class SnmpIpAddress : Asn1Type
    {
        public SnmpIpAddress(string ipAddress)
        {
            // IPAddress.Parse throws FormatException when the text is not an address.
            OctectString = new Asn1OctetString(IPAddress.Parse(ipAddress).GetAddressBytes());
        }

        public SnmpIpAddress(IEnumerable<byte> octets)
        {
            OctectString = new Asn1OctetString(octets);
        }

        public Asn1OctetString OctectString { get; private set; }

        public override string ToString()
        {
            // Each byte is written in decimal, so octets 10, 77, 0 and 2 give 10.77.0.2.
            return string.Join(".", OctectString.OctectValue.Select(b => b.ToString()));
        }
    }

    /// <summary>
    /// Opaque value: arbitrary bytes, kept as they are.
    /// </summary>
    internal sealed class SnmpOpaque : Asn1Type
    {
        public SnmpOpaque(IEnumerable<byte> octets)
        {
            OctectString = new Asn1OctetString(octets);
        }

        public Asn1OctetString OctectString { get; private set; }
    }
}
