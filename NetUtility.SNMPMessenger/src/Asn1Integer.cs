/*
 * Wraps one 64-bit signed value as an ASN.1 integer, with value equality so two instances holding
 * the same number compare equal and hash alike.
 */
using System;

namespace NetUtility.SNMPMessenger {
	/// <summary>
	/// Asn1的整数数据类型
	/// </summary>
	internal sealed class Asn1Integer : Asn1Type {
		private long _nestValue;

		public Asn1Integer(long integer) {
			this._nestValue = integer;
		}

		/// <summary>
		/// 获取整数值
		/// </summary>
		public long LongValue {
			get{
				return this._nestValue;
			}
		}

		/// <summary>
		/// The static object.Equals returns true when both are null, false when only one is, and
		/// otherwise calls the Equals override below.
		/// </summary>
		public static bool operator ==(Asn1Integer obj1,Asn1Integer obj2) {
			return object.Equals(obj1,obj2);
		}

		public static bool operator !=(Asn1Integer obj1,Asn1Integer obj2) {
			return !(obj1 == obj2);
		}

		/// <summary>
		/// 判断此整数和某一个对象是否相同
		/// </summary>
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}

			if (!obj.GetType().Equals(this.GetType())) {
				return false;
			}

			if (((Asn1Integer)obj).LongValue != LongValue) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 获取此类型的哈希码
		/// </summary>
		public override int GetHashCode() {
			return LongValue.GetHashCode();
		}
	}
}
