// Stand-in for the SnmpSharpNet package (continued): the request classes TalraVia calls, with the
// SNMP work handed on to 003's managers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NetUtility.SNMPMessenger;

namespace SnmpSharpNet
{
    public enum PduType
    {
        Get
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }
    }

    public class OctetString
    {
        private readonly string _value;

        public OctetString(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public class IpAddress
    {
        private readonly IPAddress _address;

        public IpAddress(string address)
        {
            _address = IPAddress.Parse(address);
        }

        public static explicit operator IPAddress(IpAddress address) => address._address;
    }

    public class AgentParameters
    {
        public AgentParameters(OctetString community)
        {
            Community = community;
        }

        public OctetString Community { get; }

        public SnmpVersion Version { get; set; }
    }

    /// <summary>
    /// A variable binding: its OID and, in a reply, its value.
    /// </summary>
    public class Vb
    {
        public Vb(Oid oid, AsnType value)
        {
            Oid = oid;
            Value = value;
        }

        public Oid Oid { get; }

        public AsnType Value { get; }
    }

    public class VbCollection : List<Vb>
    {
        public void Add(string oid)
        {
            Add(new Vb(new Oid(oid), null));
        }
    }

    public class Pdu
    {
        public Pdu(PduType type)
        {
            Type = type;
        }

        public PduType Type { get; }

        public VbCollection VbList { get; } = new VbCollection();

        public int ErrorStatus { get; internal set; }

        public int ErrorIndex { get; internal set; }
    }

    public class SnmpPacket
    {
        internal SnmpPacket(Pdu pdu)
        {
            Pdu = pdu;
        }

        public Pdu Pdu { get; }
    }

    public class SnmpV1Packet : SnmpPacket
    {
        internal SnmpV1Packet(Pdu pdu) : base(pdu)
        {
        }
    }

    /// <summary>
    /// An agent at an address and port, asked with the given timeout (ms) and retries.
    /// </summary>
    public class UdpTarget
    {
        private readonly IPAddress _address;
        private readonly int _port;
        private readonly int _timeout;
        private readonly int _retry;

        public UdpTarget(IPAddress address, int port, int timeout, int retry)
        {
            _address = address;
            _port = port;
            _timeout = timeout;
            _retry = retry;
        }

        /// <summary>
        /// Sends the get request (SNMP v1, the version TalraVia sets); throws SnmpException when no
        /// reply comes after the retries.
        /// </summary>
        public SnmpPacket Request(Pdu pdu, AgentParameters parameters)
        {
            string[] oids = pdu.VbList.Select(v => v.Oid.ToString()).ToArray();
            for (int attempt = 0; attempt <= _retry; attempt++)
            {
                SnmpResponse response;
                try
                {
                    // This stub always uses SNMP v1 and never reads parameters.Version, unlike
                    // SnmpSharpNet, which encodes the request in the version the parameters name.
                    response = SnmpV1Manager.Get(_address.ToString(), _port, parameters.Community.ToString(), _timeout, oids);
                }
                catch (Exception ex)
                {
                    throw new SnmpException(ex.Message);
                }
                if (response == null)
                    continue;
                var reply = new Pdu(pdu.Type) { ErrorStatus = (int)response.ErrorStatus, ErrorIndex = (int)response.ErrorIndex };
                reply.VbList.AddRange(response.VariableBindings.Select(v => new Vb(new Oid(v.Key), new AsnType(v.Value))));
                return new SnmpV1Packet(reply);
            }
            throw new SnmpException("Request has reached maximum retries.");
        }

        /// <summary>
        /// This is empty in this stub, which holds no socket. SnmpSharpNet's UdpTarget closes its
        /// socket here.
        /// </summary>
        public void Close()
        {
        }
    }

    public static class SnmpConstants
    {
        private static readonly Dictionary<byte, string> Names = new Dictionary<byte, string>
        {
            { 0x02, "Integer32" }, { 0x04, "OctetString" }, { 0x05, "Null" }, { 0x06, "ObjectId" }, { 0x40, "IPAddress" },
            { 0x41, "Counter32" }, { 0x42, "Gauge32" }, { 0x43, "TimeTicks" }, { 0x44, "Opaque" }, { 0x46, "Counter64" },
            { 0x47, "UInteger32" }, { 0x80, "NoSuchObject" }, { 0x81, "NoSuchInstance" }, { 0x82, "EndOfMibView" },
        };

        /// <summary>
        /// The name of a BER value type, or "Unknown".
        /// </summary>
        public static string GetTypeName(byte type) => Names.TryGetValue(type, out string name) ? name : "Unknown";
    }
}
