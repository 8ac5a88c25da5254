/*
 * Converts between SNMP message objects and BER bytes. Encode hands a value to Write, which picks
 * the tag and the child fields from the value's runtime type. Constructed values go through
 * WriteSequence, which builds each child's bytes in its own stream so the length is known before
 * the header is written. Decode and DecodeAndReadValues go through Read, which parses one
 * tag-length-value element and recurses through ReadElements for sequences and PDUs. Every 0x30
 * sequence comes back as a plain Asn1Sequence, while context tags are rebuilt as typed PDUs in
 * ReadPdu. DecodeAndReadValues also appends the text of each varbind value to the shared static
 * readValues list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// BER encoding and decoding of SNMP messages (RFC 1157 and 3416; RFC 3412/3414 for the v3
    /// layout). Lengths are definite and minimal and integers minimal, so a decoded message encodes
    /// again to the same bytes; bytes after the first element are ignored.
    /// </summary>
    internal static class BERHelper
    {
        /// <summary>
        /// Universal constructed SEQUENCE. It is written for messages, scoped PDUs, USM blocks and
        /// varbinds alike, and on decoding every element with this tag becomes an Asn1Sequence.
        /// </summary>
        const byte SequenceTag = 0x30;

        /// <summary>
        /// PDU tags of the context-specific constructed PDU types.
        /// </summary>
        static readonly Dictionary<Type, byte> PduTags = new Dictionary<Type, byte>
        {
            { typeof(GetRequestPDU), 0xA0 },
            { typeof(GetNextRequestPDU), 0xA1 },
            { typeof(GetResponsePDU), 0xA2 },
            { typeof(SetRequestPDU), 0xA3 },
            { typeof(TrapV1PDU), 0xA4 },
            { typeof(GetBulkRequestPDU), 0xA5 },
            { typeof(InformRequestPDU), 0xA6 },
            { typeof(TrapV2PDU), 0xA7 },
            { typeof(ReportPDU), 0xA8 },
        };

        /// <summary>
        /// The varbind values read by the last DecodeAndReadValues, as text, in the order they
        /// came.
        /// </summary>
        public static List<string> readValues = new List<string>();

        /// <summary>
        /// The whole tree is written into one MemoryStream. A null or unsupported value anywhere
        /// inside it throws InvalidOperationException from Write, and nothing is returned.
        /// </summary>
        public static byte[] Encode(Asn1Type value)
        {
            MemoryStream output = new MemoryStream();
            Write(output, value);
            return output.ToArray();
        }

        public static Asn1Type Decode(byte[] data)
        {
            // Passing null as the value list makes ReadPdu record nothing. Only the outermost
            // element is returned, and the final position is discarded.
            int position = 0;
            return Read(data, ref position, null);
        }

        /// <summary>
        /// Decodes as Decode does, and adds the text of each varbind value to readValues.
        /// </summary>
        public static Asn1Type DecodeAndReadValues(byte[] data)
        {
            int position = 0;
            // Read only appends to this shared static list, and nothing in this class clears it.
            // Values from earlier calls therefore stay ahead of this message's values unless the
            // caller clears the list first.
            return Read(data, ref position, readValues);
        }

        #region Encode

        /// <summary>
        /// Only the first matching case runs. A null value matches none of the type patterns and
        /// reaches the default throw, whose message then says "null".
        /// </summary>
        static void Write(MemoryStream output, Asn1Type value)
        {
            switch (value)
            {
                case SnmpMessage message:
                    // For v1 and v2c the message is SEQUENCE { version, community, PDU }.
                    WriteSequence(output, SequenceTag, message.Version, message.Community, message.PDU);
                    break;
                case SnmpV3Message message:
                    UserSecurityModel usm = message.SecurityParameters;
                    // The USM fields are encoded on their own as a SEQUENCE, and those bytes
                    // become the content of an OCTET STRING, giving 04 len 30 len and so on. Read
                    // does not unwrap this, so a decoded v3 message gives the security parameters
                    // back as an Asn1OctetString of raw bytes.
                    Asn1OctetString securityParameters = new Asn1OctetString(Encode(Sequence(usm.AuthoritativeEngineID,
                        usm.AuthoritativeEngineBoots, usm.AuthoritativeEngineTime, usm.UserName,
                        usm.AuthenticationParameters, usm.PrivacyParameters)));
                    HeaderData header = message.GlobalData;
                    // The header data goes in as a nested SEQUENCE of ID, max size, flags and
                    // security model. It is followed by the wrapped security parameters and then
                    // the value of message.PDU.ChoiceValue.
                    WriteSequence(output, SequenceTag, message.Version,
                        Sequence(header.ID, header.MaxSize, header.Flags, header.SecurityModel),
                        securityParameters, message.PDU.ChoiceValue);
                    break;
                case ScopedPDU scopedPdu:
                    WriteSequence(output, SequenceTag, scopedPdu.ContextEngineID, scopedPdu.ContextName, scopedPdu.Data);
                    break;
                case Asn1Sequence sequence:
                    WriteSequence(output, SequenceTag, sequence.ToArray());
                    break;
                case Asn1SequenceOf<Asn1Sequence> sequenceOf:
                    WriteSequence(output, SequenceTag, sequenceOf.ToArray());
                    break;
                case RequestResponsePDU pdu:
                    // A PDU has the same kind of body as a SEQUENCE but carries its own context
                    // tag from PduTags. A PDU type missing from that table throws
                    // KeyNotFoundException here.
                    WriteSequence(output, PduTags[pdu.GetType()], pdu.RequestID, pdu.ErrorStatus, pdu.ErrorIndex, pdu.VariableBindings);
                    break;
                case ReportPDU pdu:
                    WriteSequence(output, PduTags[pdu.GetType()], pdu.RequestID, pdu.ErrorStatus, pdu.ErrorIndex, pdu.VariableBindings);
                    break;
                case GetBulkRequestPDU pdu:
                    // GetBulk puts non-repeaters and max-repetitions where other PDUs have error
                    // status and error index, in the same order that ReadPdu reads back for 0xA5.
                    WriteSequence(output, PduTags[pdu.GetType()], pdu.RequestID, pdu.NonRepeaters, pdu.MaxRepetitions, pdu.VariableBindings);
                    break;
                case TrapV1PDU pdu:
                    // The trap fields are written in the order that ReadPdu casts them back for
                    // 0xA4, with the varbind list last.
                    WriteSequence(output, PduTags[pdu.GetType()], pdu.Enterprise, pdu.AgentAddr, pdu.GenericTrip,
                        pdu.SpecificTrap, pdu.TimeStamp, pdu.VariableBindings);
                    break;
                case Asn1Integer integer:
                    // Integers use the minimal two's complement form from IntegerBytes. For
                    // example, 5 gives 02 01 05, 128 gives 02 02 00 80, and -1 gives 02 01 FF.
                    WriteElement(output, 0x02, IntegerBytes(integer.LongValue));
                    break;
                case Asn1OctetString octetString:
                    WriteElement(output, 0x04, octetString.OctectValue);
                    break;
                case Asn1Null _:
                    // NULL and the three exception values have no content, so each encodes as its
                    // tag plus a zero length byte, such as 05 00.
                    WriteElement(output, 0x05, new byte[0]);
                    break;
                case Asn1ObjectIdentifier oid:
                    WriteElement(output, 0x06, OidBytes(oid.LongArray));
                    break;
                case SnmpIpAddress ipAddress:
                    WriteElement(output, 0x40, ipAddress.OctectString.OctectValue);
                    break;
                case SnmpCounter32 counter:
                    // Unsigned application integers go through the same signed form, so a
                    // Counter32 of 4294967295 encodes as 41 05 00 FF FF FF FF.
                    WriteElement(output, 0x41, IntegerBytes(counter.Value));
                    break;
                case SnmpGauge32 gauge:
                    WriteElement(output, 0x42, IntegerBytes(gauge.Value));
                    break;
                case SnmpTimeTicks timeTicks:
                    WriteElement(output, 0x43, IntegerBytes(timeTicks.Value));
                    break;
                case SnmpOpaque opaque:
                    WriteElement(output, 0x44, opaque.OctectString.OctectValue);
                    break;
                case SnmpCounter64 counter64:
                    WriteElement(output, 0x46, IntegerBytes(counter64.LongValue));
                    break;
                case SnmpUInteger32 uInteger:
                    WriteElement(output, 0x47, IntegerBytes(uInteger.UIntegerValue));
                    break;
                case SnmpNoSuchObject _:
                    WriteElement(output, 0x80, new byte[0]);
                    break;
                case SnmpNoSuchInstance _:
                    WriteElement(output, 0x81, new byte[0]);
                    break;
                case SnmpEndOfMibView _:
                    WriteElement(output, 0x82, new byte[0]);
                    break;
                default:
                    throw new InvalidOperationException("BER encoding of " + (value == null ? "null" : value.GetType().Name) + " is not supported.");
            }
        }

        static Asn1Sequence Sequence(params Asn1Type[] elements)
        {
            Asn1Sequence sequence = new Asn1Sequence();
            foreach (Asn1Type element in elements)
                sequence.Add(element);
            return sequence;
        }

        /// <summary>
        /// Children are written to a separate stream first because the definite length has to come
        /// before the content. Each child recurses back into Write.
        /// </summary>
        static void WriteSequence(MemoryStream output, byte tag, params Asn1Type[] elements)
        {
            MemoryStream content = new MemoryStream();
            foreach (Asn1Type element in elements)
                Write(content, element);
            WriteElement(output, tag, content.ToArray());
        }

        static void WriteElement(MemoryStream output, byte tag, byte[] content)
        {
            output.WriteByte(tag);
            // The short form uses one length byte for 0 to 127. The long form writes 0x80 plus the
            // count of length bytes, then the length as minimal unsigned big-endian bytes. So 300
            // content bytes give 82 01 2C, and 128 gives 81 80.
            if (content.Length < 0x80)
            {
                output.WriteByte((byte)content.Length);
            }
            else
            {
                byte[] length = new BigInteger(content.Length).ToByteArray(true, true);
                output.WriteByte((byte)(0x80 | length.Length));
                output.Write(length, 0, length.Length);
            }
            output.Write(content, 0, content.Length);
        }

        /// <summary>
        /// Minimal two's complement, so unsigned values with the high bit set get a leading zero.
        /// </summary>
        static byte[] IntegerBytes(BigInteger value)
        {
            // Zero gives the single byte 00, so an encoded integer never has empty content. 255
            // gives 00 FF.
            return value.ToByteArray(false, true);
        }

        static byte[] OidBytes(long[] nodes)
        {
            List<byte> bytes = new List<byte>();
            // The first two nodes share one subidentifier: 40 * first + second.
            List<long> subIdentifiers = new List<long>();
            if (nodes.Length > 0)
                subIdentifiers.Add(nodes[0] * 40 + (nodes.Length > 1 ? nodes[1] : 0));
            subIdentifiers.AddRange(nodes.Skip(2));
            foreach (long subIdentifier in subIdentifiers)
            {
                // Base 128, high bit set on every byte but the last.
                List<byte> group = new List<byte> { (byte)(subIdentifier & 0x7F) };
                // Each further 7-bit group is inserted in front with the continuation bit set. For
                // example, 311 becomes 82 37, since 311 is 2 * 128 + 55.
                for (long rest = subIdentifier >> 7; rest > 0; rest >>= 7)
                    group.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(group);
            }
            return bytes.ToArray();
        }

        #endregion

        #region Decode

        /// <summary>
        /// Reads one tag-length-value element starting at position and leaves position just past
        /// it, which is how ReadElements steps through siblings. Only single-byte tags are read.
        /// </summary>
        static Asn1Type Read(byte[] data, ref int position, List<string> values)
        {
            byte tag = data[position++];
            int length = data[position++];
            // In the long form, the low seven bits give how many length bytes follow, read
            // big-endian. For example, 82 01 2C gives 300.
            if (length > 0x7F)
            {
                int lengthBytes = length & 0x7F;
                length = 0;
                for (int i = 0; i < lengthBytes; i++)
                    length = (length << 8) | data[position++];
            }
            // The declared length must fit in what remains of data. Otherwise InvalidDataException
            // is thrown before anything is copied.
            if (position + length > data.Length)
                throw new InvalidDataException("BER element longer than the data.");
            // The content is copied out so that nested reads index from zero within their parent's
            // bytes.
            byte[] content = new byte[length];
            Array.Copy(data, position, content, 0, length);
            int end = position + length;
            position = end;

            switch (tag)
            {
                case SequenceTag:
                    // Messages, varbind lists and single varbinds all come back as Asn1Sequence.
                    // The values list is passed down so that varbinds inside nested PDUs are still
                    // recorded.
                    return Sequence(ReadElements(content, values).ToArray());
                case 0x02:
                    // The explicit BigInteger-to-long conversion throws OverflowException when the
                    // content is outside the long range.
                    return new Asn1Integer((long)ToInteger(content));
                case 0x04:
                    return new Asn1OctetString(content);
                case 0x05:
                    return Asn1Null.Value;
                case 0x06:
                    return new Asn1ObjectIdentifier(OidNodes(content));
                case 0x40:
                    return new SnmpIpAddress(content);
                case 0x41:
                    // Masking with uint.MaxValue keeps the low 32 bits of the two's complement
                    // value. So both 00 FF FF FF FF and FF FF FF FF (which reads as -1) give
                    // 4294967295.
                    return new SnmpCounter32((uint)(ToInteger(content) & uint.MaxValue));
                case 0x42:
                    return new SnmpGauge32((uint)(ToInteger(content) & uint.MaxValue));
                case 0x43:
                    return new SnmpTimeTicks((uint)(ToInteger(content) & uint.MaxValue));
                case 0x44:
                    return new SnmpOpaque(content);
                case 0x46:
                    // The same masking to 64 bits applies here: 00 followed by eight FF bytes
                    // gives 18446744073709551615.
                    return new SnmpCounter64((ulong)(ToInteger(content) & ulong.MaxValue));
                case 0x47:
                    return new SnmpUInteger32((uint)(ToInteger(content) & uint.MaxValue));
                case 0x80:
                    return SnmpNoSuchObject.Value;
                case 0x81:
                    return SnmpNoSuchInstance.Value;
                case 0x82:
                    return SnmpEndOfMibView.Value;
                default:
                    // Any other tag is taken as a constructed PDU. Its content is parsed into
                    // elements first, and then ReadPdu picks the PDU type by the tag.
                    return ReadPdu(tag, ReadElements(content, values), values);
            }
        }

        /// <summary>
        /// Reads elements back to back until the content is used up. Empty content gives an empty
        /// list.
        /// </summary>
        static List<Asn1Type> ReadElements(byte[] content, List<string> values)
        {
            List<Asn1Type> elements = new List<Asn1Type>();
            int position = 0;
            while (position < content.Length)
                elements.Add(Read(content, ref position, values));
            return elements;
        }

        /// <summary>
        /// Each PDU's varbind list is its last element. The fixed fields before it are taken by
        /// position and cast, so a missing field throws ArgumentOutOfRangeException and a field of
        /// the wrong type throws InvalidCastException.
        /// </summary>
        static PDUBase ReadPdu(byte tag, List<Asn1Type> elements, List<string> values)
        {
            PDUBase pdu;
            Asn1SequenceOf<Asn1Sequence> bindings;
            switch (tag)
            {
                case 0xA4:
                    TrapV1PDU trap = new TrapV1PDU
                    {
                        Enterprise = (Asn1ObjectIdentifier)elements[0],
                        AgentAddr = (SnmpIpAddress)elements[1],
                        GenericTrip = (Asn1Integer)elements[2],
                        SpecificTrap = (Asn1Integer)elements[3],
                        TimeStamp = (SnmpTimeTicks)elements[4]
                    };
                    pdu = trap;
                    bindings = trap.VariableBindings;
                    break;
                case 0xA5:
                    GetBulkRequestPDU bulk = new GetBulkRequestPDU
                    {
                        RequestID = (Asn1Integer)elements[0],
                        NonRepeaters = (Asn1Integer)elements[1],
                        MaxRepetitions = (Asn1Integer)elements[2]
                    };
                    pdu = bulk;
                    bindings = bulk.VariableBindings;
                    break;
                case 0xA8:
                    ReportPDU report = new ReportPDU
                    {
                        RequestID = (Asn1Integer)elements[0],
                        ErrorStatus = (Asn1Integer)elements[1],
                        ErrorIndex = (Asn1Integer)elements[2]
                    };
                    pdu = report;
                    bindings = report.VariableBindings;
                    break;
                default:
                    // This is a reverse lookup in PduTags. When no entry has this tag,
                    // FirstOrDefault returns a default pair whose Key is null. Tags 0xA4, 0xA5 and
                    // 0xA8 never reach this branch, and for the other table tags the cast below
                    // needs each type to derive from RequestResponsePDU.
                    Type type = PduTags.FirstOrDefault(t => t.Value == tag).Key;
                    if (type == null)
                        throw new InvalidDataException("Unknown BER tag 0x" + tag.ToString("X2") + ".");
                    RequestResponsePDU requestResponse = (RequestResponsePDU)Activator.CreateInstance(type);
                    requestResponse.RequestID = (Asn1Integer)elements[0];
                    requestResponse.ErrorStatus = (Asn1Integer)elements[1];
                    requestResponse.ErrorIndex = (Asn1Integer)elements[2];
                    pdu = requestResponse;
                    bindings = requestResponse.VariableBindings;
                    break;
            }
            // The last element has to be a SEQUENCE of varbind SEQUENCEs. Each varbind is added to
            // the PDU's own list, and when a list was given, binding[1], the value after the name,
            // is added to it as text.
            foreach (Asn1Sequence binding in (Asn1Sequence)elements[elements.Count - 1])
            {
                bindings.Add(binding);
                if (values != null)
                    values.Add(SnmpHelper.GetValueTypePair(binding[1]).ToString());
            }
            return pdu;
        }

        static BigInteger ToInteger(byte[] content)
        {
            // Content is read as signed big-endian. Empty content reads as zero rather than
            // failing.
            return content.Length == 0 ? BigInteger.Zero : new BigInteger(content, false, true);
        }

        /// <summary>
        /// Rebuilds the node list that OidBytes encodes.
        /// </summary>
        static IEnumerable<long> OidNodes(byte[] content)
        {
            List<long> nodes = new List<long>();
            long subIdentifier = 0;
            foreach (byte b in content)
            {
                // Seven bits from each byte accumulate. A byte with the high bit set continues the
                // subidentifier, and one without ends it. Bytes still open at the end of the
                // content add no node.
                subIdentifier = (subIdentifier << 7) | (long)(b & 0x7F);
                if ((b & 0x80) != 0)
                    continue;
                if (nodes.Count == 0)
                {
                    // The first subidentifier splits into two nodes, with the first capped at 2.
                    // So 43 gives 1.3, and 120 gives 2.40 rather than 3.0.
                    long first = Math.Min(subIdentifier / 40, 2);
                    nodes.Add(first);
                    nodes.Add(subIdentifier - first * 40);
                }
                else
                {
                    nodes.Add(subIdentifier);
                }
                subIdentifier = 0;
            }
            return nodes;
        }

        #endregion
    }
}
