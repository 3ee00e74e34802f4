/*
 * Represents an attribute type as a 2-byte or 16-byte value, stored least significant byte first.
 * Values come from raw bytes, a 16-bit number, a device buffer whose first byte flags the length,
 * or a hex string written most significant byte first; ToString reverses the bytes back to that
 * form. Equality compares bytes one by one, so values of different lengths never match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class Uuid
    {
        public Uuid()
        {
        }

        public Uuid(byte[] data)
        {
            Value = data;
            // Any length other than 2 or 16 throws.
            if (data.Length == 2)
            {
                IsUuid16 = true;
            }
            else if (data.Length == 16)
            {
                IsUuid16 = false;
            }
            else
            {
                throw new Exception(string.Format("Unrecognised data length for UUID: {0}", data.Length));
            }
        }

        public Uuid(UInt16 value)
        {
            // BitConverter follows the machine's byte order, which must be little-endian to match
            // the byte-array constructor.
            Value = BitConverter.GetBytes(value);
            IsUuid16 = true;
        }

        public bool IsUuid16 { get; set; }
        public byte[] Value { get; set; }

        public UInt16 UShortValue
        {
            get
            {
                // A 128-bit value reports 0, the same result as a 16-bit 0x0000.
                if (!IsUuid16)
                    return 0;
                // The low byte comes first; for example, {0x03, 0x28} gives 0x2803.
                return (UInt16)(Value[0] + (Value[1] << 8));
            }
        }

        public override String ToString()
        {
            var sb = new StringBuilder("0x");
            // For example, {0x02, 0x29} prints as 0x2902.
            Enumerable.Reverse(Value).ToList().ForEach(b => sb.Append(String.Format("{0:X2}", b)));
            return sb.ToString();
        }

        public override bool Equals(Object obj)
        {
            var leftTiUuid = obj as Uuid;
            if (leftTiUuid == null)
            {
                return false;
            }

            // Both Value arrays must be set; a Uuid made with the empty constructor and no Value
            // throws here.
            if (leftTiUuid.Value.Length != Value.Length)
                return false;

            for (int i = 0; i < leftTiUuid.Value.Length; i++)
            {
                if (leftTiUuid.Value[i] != Value[i])
                    return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            if (Value == null)
                return 0;
            int retVal = 0;
            foreach (var bval in Value)
            {
                // Shifts two bits per byte before adding; for example, {0x03, 0x28} gives (3 << 2)
                // + 0x28 = 52.
                retVal = (retVal << 2) + bval.GetHashCode();
            }

            return retVal;
        }

        public static Uuid CreateFromDevice(byte[] data)
        {
            // A leading 0 means 16-bit and anything else 128-bit; the following 2 or 16 bytes are
            // taken and the rest ignored.
            bool is16 = data[0] == 0;
            return new Uuid { IsUuid16 = is16, Value = data.Skip(1).Take(is16 ? 2 : 16).ToArray() };
        }

        public static Uuid CreateFromHexString(string hexStr)
        {
            // Strips every "0x" and parses digit pairs, so an odd digit count throws; for example,
            // "0x2803" yields 0x28, 0x03, which is reversed to {0x03, 0x28}.
            string tmpStr = hexStr.Replace("0x", "");
            List<byte> tmp = new List<byte>();
            for (int i = 0; i < tmpStr.Length; i += 2)
            {
                var b = Byte.Parse(tmpStr.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                tmp.Add(b);
            }

            tmp.Reverse();
            // Any count other than 2 is marked 128-bit, with no length check.
            return new Uuid { Value = tmp.ToArray(), IsUuid16 = tmp.Count == 2 };
        }
        
        public static Uuid CreatePrimaryServiceDeclarationUuid()
        {
            return new Uuid(new byte[] {0x00, 0x28});
        }

        public static Uuid CreateSecondaryServiceDeclarationUuid()
        {
            return new Uuid(new byte[] {0x01, 0x28});
        }

        public static Uuid CreateIncludeDeclarationUuid()
        {
            return new Uuid(new byte[] {0x02, 0x28});
        }

        public static Uuid CreateCharacteristicDeclarationUuid()
        {
            return new Uuid(new byte[] {0x03, 0x28});
        }

        public static Uuid CreateCharacteristicConfigDescriptorUuid()
        {
            return new Uuid(new byte[] {0x02, 0x29});
        }
    }
}
