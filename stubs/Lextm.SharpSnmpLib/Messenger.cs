// Stand-in for the Lextm.SharpSnmpLib package, which NuGet does not serve here: only the members
// this project calls, with the SNMP work handed on to 003's SnmpV1Manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using NetUtility.SNMPMessenger;

namespace Lextm.SharpSnmpLib
{
    public enum VersionCode
    {
        V1 = 0
    }

    public interface ISnmpData
    {
    }

    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly string _value;

        public ObjectIdentifier(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        public OctetString(byte[] raw)
        {
            _raw = raw;
        }

        /// <summary>
        /// The text, or space-separated hex pairs when the bytes are not printable text.
        /// </summary>
        public override string ToString()
        {
            bool printable = _raw.All(b => b >= 0x20 && b < 0x7F || b == '\r' || b == '\n' || b == '\t');
            return printable ? Encoding.ASCII.GetString(_raw) : BitConverter.ToString(_raw).Replace('-', ' ');
        }
    }

    /// <summary>
    /// Any other value, kept as its text.
    /// </summary>
    internal sealed class TextData : ISnmpData
    {
        private readonly string _text;

        public TextData(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }
}

namespace Lextm.SharpSnmpLib.Messaging
{
    public enum WalkMode
    {
        WithinSubtree
    }

    public static class Messenger
    {
        /// <summary>
        /// Adds every variable under the table OID to the list (an SNMP v1 walk, the version the core
        /// asks) and returns their count.
        /// </summary>
        public static int Walk(VersionCode version, IPEndPoint endpoint, OctetString community, ObjectIdentifier table,
            IList<Variable> list, int timeout, WalkMode mode)
        {
            string agent = endpoint.Address.ToString();
            SnmpDictionary values = SnmpV1Manager.Walk(agent, endpoint.Port, community.ToString(), timeout, table.ToString());
            foreach (var value in values)
            {
                ISnmpData data = value.Value.ValueType == SnmpValueType.OctetString
                    ? new OctetString(value.Value.ByteValue)
                    : new TextData(value.Value.StringValue);
                list.Add(new Variable(new ObjectIdentifier(value.Key), data));
            }
            return values.Count;
        }
    }
}
