using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetUtility.SNMPMessenger
{
    /// <summary>
    /// Oid와 해당 값, 타입을 Set으로 가지고 있는 Dictionary
    /// </summary>
    [Serializable]
    public class SnmpDictionary : IEnumerable<KeyValuePair<string, SnmpValueTypePair>>
    {
        /// <summary>
        /// Keys are OID strings compared by exact text, so two spellings of the same OID are stored
        /// as separate entries.
        /// </summary>
        Dictionary<string, SnmpValueTypePair> _valueDic = new Dictionary<string, SnmpValueTypePair>();

        /// <summary>
        /// SnmpDictionary를 생성합니다.
        /// </summary>
        internal SnmpDictionary()
        {
        }

        /// <summary>
        /// Oid에 해당하는 Value가 있으면 업데이트 하고, 없으면 추가 합니다.
        /// </summary>
        /// <param name="oid">Oid</param>
        /// <param name="value">Value</param>
        internal void AddOrUpdate(string oid, SnmpValueTypePair value)
        {
            // A repeated OID overwrites the earlier value, so the last value added for an OID
            // wins.
            if(_valueDic.ContainsKey(oid) == true)
                _valueDic[oid] = value;
            else
                _valueDic.Add(oid, value);
        }

        /// <summary>
        /// Oid와 매칭되는 Value를 반환합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public SnmpValueTypePair this[string oid]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown OID; call ContainsOid first when the
                // OID may be absent.
                return _valueDic[oid];
            }
        }

        /// <summary>
        /// 해당 Oid에 대한 Value가 있는지 여부를 반환합니다.
        /// </summary>
        /// <param name="oid"></param>
        /// <returns></returns>
        public bool ContainsOid(string oid)
        {
            return _valueDic.ContainsKey(oid);
        }

        /// <summary>
        /// 모든 Oid 값들을 반환합니다.
        /// </summary>
        public string[] Oids
        {
            get
            {
                // Returns a new array on each call, so changing it does not affect the dictionary.
                return _valueDic.Keys.ToArray();
            }
        }

        /// <summary>
        /// 모든 Value 값들을 반환합니다.
        /// </summary>
        public SnmpValueTypePair[] Values
        {
            get
            {
                return _valueDic.Values.ToArray();
            }
        }

        /// <summary>
        /// 등록된 Oid와 Value의 숫자
        /// </summary>
        public int Count
        {
            get
            {
                return _valueDic.Count;
            }
        }

        /// <summary>
        /// GetEnumerator
        /// </summary>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<string, SnmpValueTypePair>> GetEnumerator()
        {
            // Dictionary enumeration order is not guaranteed to match insertion order, so the OID
            // order of the message may not be kept.
            return _valueDic.GetEnumerator();
        }

        System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
