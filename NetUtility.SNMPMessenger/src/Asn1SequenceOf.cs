/*
 * Stores an ordered, mutable list whose elements all share one Asn1Type subtype T, giving a
 * homogeneous SEQUENCE OF a compile-time element type. Each IList member, plus AddRange, forwards
 * to one inner List<T>, so its index and exception rules apply unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace NetUtility.SNMPMessenger
{
    internal sealed class Asn1SequenceOf<T> : Asn1Type, IList<T>
        where T : Asn1Type
    {
        /// <summary>
        /// Elements keep insertion order; RemoveAt and the indexer throw
        /// ArgumentOutOfRangeException for an index outside 0..Count-1, while Insert also accepts
        /// Count to append.
        /// </summary>
        List<T> _nestValue = new List<T>();

        /// <summary>
        /// Appends the items in enumeration order; a null sequence throws ArgumentNullException and
        /// an empty one leaves the list unchanged.
        /// </summary>
        public void AddRange(IEnumerable<T> sequence)
        {
            _nestValue.AddRange(sequence);
        }

        public int IndexOf(T item)
        {
            return _nestValue.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _nestValue.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _nestValue.RemoveAt(index);
        }

        public T this[int index]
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

        public void Add(T item)
        {
            _nestValue.Add(item);
        }

        public void Clear()
        {
            _nestValue.Clear();
        }

        public bool Contains(T item)
        {
            return _nestValue.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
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
        /// Stays false, since Add, AddRange, Insert, Remove, Clear and the indexer setter all
        /// change the list.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            return _nestValue.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _nestValue.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nestValue.GetEnumerator();
        }
    }
}
