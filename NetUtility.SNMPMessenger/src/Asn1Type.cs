/*
 * Empty abstract base for the ASN.1 value classes here, letting sequences and messages hold mixed
 * values under one type.
 */
namespace NetUtility.SNMPMessenger
{
    internal abstract class Asn1Type
    {
    }
}
