/*
 * Stores a mutable, ordered list of mixed ASN.1 values, so a sequence can nest any Asn1Type,
 * including other sequences. Every IList member forwards to one inner List, so indexes, bounds and
 * exceptions follow List<T> rules.
 */
using System.Collections;
using System.Collections.Generic;

namespace NetUtility.SNMPMessenger
{
    internal sealed class Asn1Sequence : Asn1Type, IList<Asn1Type>
    {
        /// <summary>
        /// Keeps insertion order; Insert shifts later elements up and RemoveAt shifts them down,
        /// while the indexer and RemoveAt throw ArgumentOutOfRangeException outside 0..Count-1.
        /// </summary>
        List<Asn1Type> _nestValue = new List<Asn1Type>();

        public int IndexOf(Asn1Type item)
        {
            return _nestValue.IndexOf(item);
        }

        public void Insert(int index, Asn1Type item)
        {
            _nestValue.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _nestValue.RemoveAt(index);
        }

        public Asn1Type this[int index]
        {
            get
            {
                return _nestValue[index];
            }
            set
            {
                _nestValue[index] = value;
            }
        }

        public void Add(Asn1Type item)
        {
            _nestValue.Add(item);
        }

        public void Clear()
        {
            _nestValue.Clear();
        }

        /// <summary>
        /// Contains, IndexOf and Remove compare with Equals, so for shared singletons such as
        /// Asn1Null.Value identity decides; Remove deletes only the first match.
        /// </summary>
        public bool Contains(Asn1Type item)
        {
            return _nestValue.Contains(item);
        }

        public void CopyTo(Asn1Type[] array, int arrayIndex)
        {
            _nestValue.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _nestValue.Count;
            }
        }

        /// <summary>
        /// Reports false because every mutating member here writes straight to the inner list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(Asn1Type item)
        {
            return _nestValue.Remove(item);
        }

        public IEnumerator<Asn1Type> GetEnumerator()
        {
            return _nestValue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nestValue.GetEnumerator();
        }
    }
}
