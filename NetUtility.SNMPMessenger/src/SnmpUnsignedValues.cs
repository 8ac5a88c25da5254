namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Counter32 value: a 32-bit unsigned counter that wraps around.
    /// </summary>
    internal sealed class SnmpCounter32 : Asn1Type
    {
        public SnmpCounter32(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }
    }

    /// <summary>
    /// Gauge32 value: a 32-bit unsigned value that does not wrap.
    /// </summary>
    internal sealed class SnmpGauge32 : Asn1Type
    {
        public SnmpGauge32(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }
    }

    /// <summary>
    /// TimeTicks value: hundredths of a second.
    /// </summary>
    internal sealed class SnmpTimeTicks : Asn1Type
    {
        public SnmpTimeTicks(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }
    }
}
