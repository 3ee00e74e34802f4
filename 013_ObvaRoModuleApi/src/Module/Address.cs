using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;


namespace ObvaRo.ModuleApi.Module {
	/// <summary>
	/// AddressBytes is kept in the reverse of the printed order: ToString reverses the bytes and
	/// Parse reverses the text back.
	/// </summary>
	public class Address : IEquatable<Address> {

		/// <summary>
		/// Construct an Address from array of 6 bytes. Can be of length 6 or more. Only first 6 bytes are used.
		/// </summary>
		/// <param name="address">a byte arry of at least 6 bytes.</param>
		public Address(IEnumerable<byte> address) {
			int addressCount = address.Count();
			if (addressCount < 6)
				throw new Exception($"Given Address is too short! Expected 6 bytes, received {addressCount}.");
			if (addressCount == 6) {
				AddressBytes = address.ToArray();
			} else {
				// Longer input is cut to its first six bytes.
				AddressBytes = address.Take(6).ToArray();
			}
		}
		/// <summary>
		/// Leaves AddressBytes null; XmlSerializer needs a parameterless constructor to create the
		/// object.
		/// </summary>
		public Address() { }

		public byte[] AddressBytes { get; set; }

		public static bool Equals(byte[] a1, byte[] a2) {
			//if both are null
			if (a1 == null && a2 == null) {
				return true;
			}
			//if either are null
			if (a1 == null || a2 == null) {
				return false;
			}
			//if length not the same
			if (a1.Length != a2.Length) {
				return false;
			}
			//compare byte by byte
			for (int i = 0; i < a1.Length; i++) {
				if (a1[i] != a2[i]) {
					return false;
				}
			}
			//as we got here, we got a match
			return true;
		}

		public bool Equals(Address a1, Address a2) {
			//if both are null
			if (a1 == null && a2 == null) {
				return true;
			}
			//if either are null
			if (a1 == null || a2 == null) {
				return false;
			}
			return Equals(a1.AddressBytes, a2.AddressBytes);
		}

		public bool Equals(Address other) {
			//if other is null
			if (other == null) {
				return false;
			}
			//both point to same instance
			if (this == other) {
				return true;
			}
			return Equals(this, other);
		}

		public override bool Equals(Object obj) {
			//if other is null
			if (obj == null) {
				return false;
			}
			//both point to same instance
			if (this == obj) {
				return true;
			}
			if (obj.GetType() != GetType()) {
				return false;
			}
			return Equals((Address)obj);
		}

		public override int GetHashCode() {
			// XOR of all bytes seeded with 1, so equal bytes give equal hashes; e.g. 01-02 gives
			// 1^1^2 = 2. Null bytes hash to 0.
			return AddressBytes?.Aggregate(1, (current, t) => current ^ t) ?? 0;
		}

		public override string ToString() {
			return AddressBytes != null ? string.Join("-", Enumerable.Reverse(AddressBytes).Select(b => b.ToString("X2"))) : "";
		}

		/// <summary>
		/// Parse an address from string in the form of 01-03-fe-d7-23-00 where "-" is any separator.
		/// </summary>
		/// <param name="hexStr"></param>
		/// <returns></returns>
		public static Address Parse(string hexStr) {
			if (string.IsNullOrEmpty(hexStr)) {
				throw new Exception("Invalid address string.");
			}
			// Parts are split on space, colon or dash and reversed; e.g. "01-03-fe-d7-23-00"
			// stores 00,23,D7,FE,03,01. Fewer than six parts throws, extra parts keep the last six
			// of the text, and an empty part makes byte.Parse throw.
			return new Address(Enumerable.Reverse(hexStr.Split(new[] { ' ', ':', '-' })).
				Select(s => byte.Parse(s, NumberStyles.HexNumber)).ToArray());
		}
	}

}
