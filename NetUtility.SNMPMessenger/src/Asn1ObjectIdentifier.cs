/*
 * Holds an ASN.1 object identifier as an array of numeric nodes, built from dotted text or a node
 * sequence; equality and hashing both go through the dotted text from ToString, so they stay
 * consistent.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace NetUtility.SNMPMessenger {
	/// <summary>
	/// Asn1的对象标识类型
	/// </summary>
	internal sealed class Asn1ObjectIdentifier : Asn1Type {
		private long[] _nestValue;

		public Asn1ObjectIdentifier(string oidStr) {
			string[] clipOidSplit = oidStr.Split('.');
			this._nestValue = clipOidSplit.Select(str => long.Parse(str)).ToArray();
		}

		public Asn1ObjectIdentifier(IEnumerable<long> oidNodes) {
			this._nestValue = oidNodes.ToArray();
		}

		/// <summary>
		/// 获取对象标识符的各节点
		/// </summary>
		public long[] LongArray {
			get{
				// Returns the stored array itself, so writing into it changes this identifier's
				// text, equality and hash.
				return this._nestValue;
			}
		}

		public override string ToString() {
			return string.Join(".",_nestValue.Select(value => value.ToString()).ToArray());
		}

		public static bool operator ==(Asn1ObjectIdentifier obj1,Asn1ObjectIdentifier obj2) {
			return object.Equals(obj1,obj2);
		}

		public static bool operator !=(Asn1ObjectIdentifier obj1,Asn1ObjectIdentifier obj2) {
			return !(obj1 == obj2);
		}

		//判断是否相同
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			if (!obj.GetType().Equals(this.GetType())) {
				return false;
			}

			if (((Asn1ObjectIdentifier)obj).ToString() != this.ToString()) {
				return false;
			}

			return true;
		}

		//获取类型的Hash值
		public override int GetHashCode() {
			return ToString().GetHashCode();
		}
	}
}
