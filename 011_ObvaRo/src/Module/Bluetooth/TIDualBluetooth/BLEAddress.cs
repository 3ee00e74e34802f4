/*
 * Wraps a device address as a byte array and gives it value equality, so two instances with the
 * same bytes compare equal and hash alike in collections. Every Equals path ends in the static
 * byte-array overload, which compares lengths and then each byte. ToString prints the bytes as
 * colon-separated hex.
 */
using System;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth {
    public class BLEAddress : IEquatable<BLEAddress> {
        public byte[] Adrress { get; set; }
        public BLEAddress(byte[] address) {
            Adrress = address;
        }

        /// <summary>
        /// Two null arrays count as equal; one null array never equals a non-null one.
        /// </summary>
        public static bool Equals(byte[] a1, byte[] a2)
        {
            if (a1 == null && a2 == null)
            {
                return true;
            }
            if (a1 == null || a2 == null)
            {
                return false;
            }
            if (a1.Length != a2.Length)
            {
                return false;
            }
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Does not use this; it compares the two arguments and treats two nulls as equal.
        /// </summary>
        public bool Equals(BLEAddress a1, BLEAddress a2)
        {
            if (a1 == null && a2 == null)
            {
                return true;
            }
            if (a1 == null || a2 == null)
            {
                return false;
            }
            return Equals(a1.Adrress, a2.Adrress);
        }

        public bool Equals(BLEAddress other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Resolves to the two-argument BLEAddress overload above, which compares the Adrress
            // arrays.
            return Equals(this, other);
        }

        public override bool Equals(Object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type, so an instance of a derived class never equals a
            // plain BLEAddress.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BLEAddress)obj);
        }

        /// <summary>
        /// XOR of all bytes, starting from 1, so equal arrays give equal hashes as Equals requires.
        /// For bytes 0x01, 0x02 the result is 1 ^ 1 ^ 2 = 2. Adrress has a public setter, so
        /// changing it while the object is a key changes its hash.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 1;
            if (this == null) // not sure how this is apossible but reported by ReSharper so handled (pre-Equals)
            {
                return 0;
            }
            for (int i = 0; i < Adrress.Length; i++)
            {
                result ^= Adrress[i];
            }
            return result;
        }

        public override string ToString()
        {
            string str = "";
            if (Adrress == null)
            {
                return str;
            }
            foreach (byte t in Adrress)
            {
                // Uppercase two-digit hex in array order, so {0x0A, 0xB1} gives "0A:B1" once the
                // trailing colon is trimmed.
                str += t.ToString("X2") + ":";
            }
            return str.TrimEnd(':');
        }
    }
}
