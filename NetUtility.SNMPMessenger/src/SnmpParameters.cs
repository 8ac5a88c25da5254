using System;
using System.Collections.Generic;
using System.Text;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// SnmpCommand를 이용하여 메세지를 송수신할 때의 매개변수를 정의 합니다.
    /// </summary>
    [Serializable]
    public class SnmpParameters
    {
        /// <summary>
        /// Oid, Value 목록
        /// </summary>
        private List<KeyValuePair<string, SnmpValueTypePair>> _valueTypeList = new List<KeyValuePair<string,SnmpValueTypePair>>();

        /// <summary>
        /// Oid Value 쌍을 추가하는 함수
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="pair"></param>
        private void AddValueTypePair(string oid, SnmpValueTypePair pair)
        {
            // Duplicate OIDs are kept here as separate entries; they are merged only when
            // OidValues is read.
            var value = new KeyValuePair<string, SnmpValueTypePair>(oid, pair);

            _valueTypeList.Add(value);
        }

        /// <summary>
        /// Oid Value 쌍을 추가하는 함수
        /// </summary>
        /// <param name="oidValues"></param>
        public void AddOidValues(IEnumerable<KeyValuePair<string, SnmpValueTypePair>> oidValues)
        {
            // Entries are added as given, with no check for null keys or duplicate OIDs.
            foreach (var oidValue in oidValues)
            {
                _valueTypeList.Add(oidValue);
            }
        }


        /// <summary>
        /// 해당 oid에 대하여 정수형의 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddInteger(string oid, long value)
        {
            // The integer is stored as its decimal text, for example 42 becomes "42", and is
            // converted back to a number later.
            var pair = new SnmpValueTypePair()
            {
                StringValue = value.ToString(),
                ValueType = SnmpValueType.Integer
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Byte Array 형태의 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddOctetString(string oid, byte[] value)
        {
            var pair = new SnmpValueTypePair()
            {
                ByteValue = value,
                ValueType = SnmpValueType.OctetString
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 문자열 형태의 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddOctetString(string oid, string value)
        {
            // Encoding.Default is the machine's ANSI code page, so the same string can give
            // different bytes on different systems; use the byte[] overload when exact bytes
            // matter. A null string throws here.
            byte[] bValue = Encoding.Default.GetBytes(value);
            AddOctetString(oid, bValue);
        }

        /// <summary>
        /// 해당 oid에 대하여 Null 형식을 추가합니다.
        /// </summary>
        public void AddNull(string oid)
        {
            // A Null value carries an empty string, so ToString on the pair returns "" instead of
            // touching ByteValue.
            var pair = new SnmpValueTypePair()
            {
                StringValue = String.Empty,
                ValueType = SnmpValueType.Null
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 OID 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddObjectIdentifier(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.ObjectIdentifier
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 IP Address를 추가 합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddIpAddress(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.IpAddress
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Counter32 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddCounter32(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.Counter32
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Gauge32 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddGauge32(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.Gauge32
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Timeticks 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddTimeTicks(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.TimeTicks
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Opaque 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddOpaque(string oid, byte[] value)
        {
            var pair = new SnmpValueTypePair()
            {
                ByteValue = value,
                ValueType = SnmpValueType.Opaque
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Counter64 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddCounter64(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.Counter64
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 Unsigned Integer 32의 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="value"></param>
        public void AddUInteger32(string oid, string value)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = value,
                ValueType = SnmpValueType.UInteger32
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 NoSuchObject 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        public void AddNoSuchObject(string oid)
        {
            // The fixed text is only for display; the value type is what marks this entry as an
            // exception value.
            var pair = new SnmpValueTypePair()
            {
                StringValue = "No Such Object",
                ValueType = SnmpValueType.NoSuchObject
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 NoSuchInstanse 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        public void AddNoSuchInstanse(string oid)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = "No Such Instanse",
                ValueType = SnmpValueType.NoSuchInstanse
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// 해당 oid에 대하여 EndOfMibView 값을 추가합니다.
        /// </summary>
        /// <param name="oid"></param>
        public void AddEndOfMibView(string oid)
        {
            var pair = new SnmpValueTypePair()
            {
                StringValue = "End Of MibView",
                ValueType = SnmpValueType.EndOfMibView
            };

            AddValueTypePair(oid, pair);
        }

        /// <summary>
        /// Oid와 해당 Oid에 대하여 지정된 Value
        /// </summary>
        public SnmpDictionary OidValues
        {
            // Builds a new dictionary on every read, so the result is a snapshot and changing it
            // does not change these parameters.
            get
            {
                SnmpDictionary dic = new SnmpDictionary();
                for (int i = 0; i < _valueTypeList.Count; i++)
                {
                    dic.AddOrUpdate(_valueTypeList[i].Key, _valueTypeList[i].Value);
                }

                return dic;
            }
        }
    }
}
