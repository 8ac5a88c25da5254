using System;
using System.Text;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SnmpValueTypePair의 문자열, 바이트 배열 값에 대하여 값의 유형을 구별 해줍니다.
    /// </summary>
    [Serializable]
    public struct SnmpValueTypePair
    {
        /// <summary>
        /// Snmp Value Type
        /// </summary>
        public SnmpValueType ValueType { get; internal set; }

        /// <summary>
        /// 문자열 값
        /// </summary>
        public string StringValue { get; internal set; }

        /// <summary>
        /// Byte Array 값
        /// </summary>
        public byte[] ByteValue { get; internal set; }

        /// <summary>
        /// 문자열을 획득합니다.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Prefers the string value; byte-only types are decoded with the machine's default
            // code page. If both values are null, GetString throws.
            return this.StringValue ?? Encoding.Default.GetString(this.ByteValue);
        }
    }
}
