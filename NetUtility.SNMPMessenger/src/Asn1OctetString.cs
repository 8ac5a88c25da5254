/*
 * Holds an ASN.1 octet string as bytes, built from bytes or from text in the platform default
 * encoding; equality compares bytes in order and the hash folds in each byte, so equal contents
 * hash alike.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace NetUtility.SNMPMessenger {
	/// <summary>
	/// Asn1的字节类型
	/// </summary>
	internal sealed class Asn1OctetString : Asn1Type {
		private byte[] _nestValue;

		public Asn1OctetString(IEnumerable<byte> octectBytes) {
			this._nestValue = octectBytes.ToArray();
		}

		public Asn1OctetString(string str) {
			// Encoding.Default depends on the platform, so the same text can yield different bytes
			// elsewhere.
			this._nestValue = Encoding.Default.GetBytes(str);
		}

		/// <summary>
		/// 获取字节值
		/// </summary>
		public byte[] OctectValue {
			get{
				return this._nestValue;
			}
		}

		public override string ToString() {
			return (Encoding.Default.GetString(_nestValue));
		}

		public long Length {
			get {
				return _nestValue.Length;
			}
		}

		public static bool operator ==(Asn1OctetString obj1,Asn1OctetString obj2) {
			return object.Equals(obj1,obj2);
		}

		public static bool operator !=(Asn1OctetString obj1,Asn1OctetString obj2) {
			return !(obj1 == obj2);
		}

		/// <summary>
		/// 判断此字节串和某一个对象是否相同
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			if (obj.GetType() != this.GetType()) {
				return false;
			}

			if (!((Asn1OctetString)obj).OctectValue.SequenceEqual(this.OctectValue)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 获取此类型的哈希码
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = 17;
				foreach (byte octet in this.OctectValue) {
					// Starts at 17 and multiplies by 31 per byte, wrapping on overflow; bytes
					// {1,2} give 17*31+1 = 528, then 528*31+2 = 16370, and an empty string hashes
					// to 17.
					hash = hash * 31 + octet;
				}
				return hash;
			}
		}
	}
}
