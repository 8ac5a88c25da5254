// Stand-in for the SnmpSharpNet package, which NuGet does not serve here: only the members this
// project calls, with the SNMP work handed on to 003's SnmpV1Manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using NetUtility.SNMPMessenger;

namespace SnmpSharpNet
{
    public enum SnmpVersion
    {
        Ver1 = 0
    }

    /// <summary>
    /// An object identifier in dotted form.
    /// </summary>
    public class Oid
    {
        private readonly string _value;

        public Oid(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    /// <summary>
    /// A value read from an agent. ToString gives its text; an octet string that is not printable
    /// text gives its bytes as space-separated hex pairs.
    /// </summary>
    public class AsnType
    {
        private readonly SnmpValueTypePair _value;

        /// <summary>
        /// BER tags of the value types, as Type gives them.
        /// </summary>
        internal static readonly Dictionary<SnmpValueType, byte> Tags = new Dictionary<SnmpValueType, byte>
        {
            { SnmpValueType.Integer, 0x02 }, { SnmpValueType.OctetString, 0x04 }, { SnmpValueType.Null, 0x05 },
            { SnmpValueType.ObjectIdentifier, 0x06 }, { SnmpValueType.IpAddress, 0x40 }, { SnmpValueType.Counter32, 0x41 },
            { SnmpValueType.Gauge32, 0x42 }, { SnmpValueType.TimeTicks, 0x43 }, { SnmpValueType.Opaque, 0x44 },
            { SnmpValueType.Counter64, 0x46 }, { SnmpValueType.UInteger32, 0x47 }, { SnmpValueType.NoSuchObject, 0x80 },
            { SnmpValueType.NoSuchInstanse, 0x81 }, { SnmpValueType.EndOfMibView, 0x82 },
        };

        internal AsnType(SnmpValueTypePair value)
        {
            _value = value;
        }

        /// <summary>
        /// The value's BER tag.
        /// </summary>
        public byte Type => Tags[_value.ValueType];

        public override string ToString()
        {
            if (_value.ValueType != SnmpValueType.OctetString && _value.ValueType != SnmpValueType.Opaque)
                return _value.StringValue;
            byte[] bytes = _value.ByteValue;
            bool printable = bytes.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t');
            return printable ? Encoding.ASCII.GetString(bytes) : BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }

    /// <summary>
    /// Blocking get, get-next and walk requests to one agent (SNMP v1, the version the core asks).
    /// </summary>
    public class SimpleSnmp
    {
        private readonly string _peerName;
        private readonly int _peerPort;
        private readonly string _community;
        private readonly int _timeout;
        private readonly int _retry;

        public SimpleSnmp(string peerName, int peerPort, string community, int timeout, int retry)
        {
            _peerName = peerName;
            _peerPort = peerPort;
            _community = community;
            _timeout = timeout;
            _retry = retry;
        }

        /// <summary>
        /// True when the peer is an IP address and a community is given.
        /// </summary>
        public bool Valid => IPAddress.TryParse(_peerName, out _) && !string.IsNullOrEmpty(_community);

        /// <summary>
        /// The values of the OIDs, or null when the agent does not answer or reports an error.
        /// </summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oidList)
        {
            return Request(() => SnmpV1Manager.Get(_peerName, _peerPort, _community, _timeout, oidList));
        }

        public Dictionary<Oid, AsnType> GetNext(SnmpVersion version, string[] oidList)
        {
            return Request(() => SnmpV1Manager.GetNext(_peerName, _peerPort, _community, _timeout, oidList));
        }

        /// <summary>
        /// Every value under the root OID, or null when the agent does not answer.
        /// </summary>
        public Dictionary<Oid, AsnType> Walk(SnmpVersion version, string rootOid)
        {
            try
            {
                SnmpDictionary values = SnmpV1Manager.Walk(_peerName, _peerPort, _community, _timeout, rootOid);
                return values.Count == 0 ? null : ToDictionary(values);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private Dictionary<Oid, AsnType> Request(Func<SnmpResponse> request)
        {
            for (int attempt = 0; attempt <= _retry; attempt++)
            {
                try
                {
                    SnmpResponse response = request();
                    if (response != null)
                        return response.ErrorStatus == 0 ? ToDictionary(response.VariableBindings) : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        private static Dictionary<Oid, AsnType> ToDictionary(SnmpDictionary values)
        {
            return values.ToDictionary(v => new Oid(v.Key), v => new AsnType(v.Value));
        }
    }
}
