/*
 * Holds one GATT service's attribute table and turns raw attributes, given as UUID bytes plus
 * data, into typed GattAttribute entries stored at the same index of a parallel array. StartHandle
 * and Size define the handle range, and ShiftService moves the start and every non-null attribute
 * handle in both arrays by one offset. ConvertToDualBTModuleFormat must run in increasing index
 * order, because it tells a characteristic value from a descriptor by the entry already converted
 * just before it.
 */
using System;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class Service
    {
        public Service()
        {
            Count = 0;
        }

        public Attribute[] Attributes { get; set; }
        public GattAttribute[] GattAttributes { get; set; }

        public uint Id { get; set; }

        public ushort StartHandle { get; set; }
        public ushort EndHandle
        {
            get
            {
                // The range is inclusive: StartHandle 0x0010 with Size 4 gives 0x0013; the ushort
                // cast wraps at 16 bits.
                return (ushort)(StartHandle + Size - 1);
            }
        }

        public int Count { get; set; }
        public int Size { get; set; }

        public void ShiftService(int offset)
        {
            // Offset may be negative; each ushort cast wraps, so 0xFFFF + 1 becomes 0, and null
            // slots are skipped.
            StartHandle = (ushort)(StartHandle + offset);
            // Offset the attributes
            foreach (var attribute in Attributes.Where(x => x != null))
            {
                attribute.Handle = (ushort)(attribute.Handle + offset);
            }
            foreach (var attribute in GattAttributes.Where(x => x != null))
            {
                attribute.Handle = (ushort)(attribute.Handle + offset);
            }
        }

        /// <summary>
        /// Both arrays are indexed by i, so GattAttributes must already be allocated at least as
        /// long as Attributes; UUID bytes arrive little-endian, so 00 28 is 0x2800, 01 28 is 0x2801
        /// and 03 28 is 0x2803.
        /// </summary>
        public void ConvertToDualBTModuleFormat(int i)
        {
            var rawAtt = Attributes[i];

                // Primary or Secondary
                if (rawAtt.Uuid.Count == 2 && rawAtt.Uuid[0] == 0x00 && rawAtt.Uuid[1] == 0x28)
                {
                    // Two data bytes are read as a 16-bit service UUID in host byte order; any
                    // other length is passed whole as a 128-bit UUID.
                    GattAttributes[i] = (rawAtt.Data.Count == 2) ? 
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.PrimaryService16, BitConverter.ToUInt16(rawAtt.Data.ToArray(), 0)) : 
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.PrimaryService128, rawAtt.Data.ToArray());
                }
                else if (rawAtt.Uuid.Count == 2 && rawAtt.Uuid[0] == 0x01 && rawAtt.Uuid[1] == 0x28)
                {
                    GattAttributes[i] = (rawAtt.Data.Count == 2) ? 
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.SecondaryService16, BitConverter.ToUInt16(rawAtt.Data.ToArray(), 0)) : 
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.SecondaryService128, rawAtt.Data.ToArray());
                }
                // Characteristic declaration
                else if (rawAtt.Uuid.Count == 2 && rawAtt.Uuid[0] == 0x03 && rawAtt.Uuid[1] == 0x28)
                {
                    // Declaration data is a properties byte, a two-byte value handle, then the
                    // UUID, so five bytes means a 16-bit UUID at offset 3; Data[0] is passed on as
                    // the properties.
                    GattAttributes[i] = (rawAtt.Data.Count == 5) ?
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicDeclaration16, BitConverter.ToUInt16(rawAtt.Data.ToArray(), 3), rawAtt.Data[0]) : 
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicDeclaration128, 
                            rawAtt.Data.Skip(3).ToArray(), rawAtt.Data[0]);
                }
                // Characteristic value
                else
                {
                    // Characteristic value
                    // We determine this by looking at the last one, and finding that it's a characteristic declaration
                    if (GattAttributes[i - 1].AttType == GattAttribute.AttributeType.CharacteristicDeclaration128 || GattAttributes[i - 1].AttType == GattAttribute.AttributeType.CharacteristicDeclaration16)
                    {
                        // Reads the entry at i - 1, so that entry must be converted first, and
                        // reaching this branch at i = 0 throws.
                        GattAttributes[i] = (rawAtt.Uuid.Count == 2) ?
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicValue16, BitConverter.ToUInt16(rawAtt.Uuid.ToArray(), 0), rawAtt.Data.ToArray()) :
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicValue128, rawAtt.Uuid.ToArray(), rawAtt.Data.ToArray());
                    }
                    // Characteristic descriptor
                    else
                    {
                        // Characteristic descriptor
                        GattAttributes[i] = (rawAtt.Uuid.Count == 2) ?
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicDescriptor16, BitConverter.ToUInt16(rawAtt.Uuid.ToArray(), 0), rawAtt.Data.ToArray()) :
                        new GattAttribute(rawAtt.Handle, GattAttribute.AttributeType.CharacteristicDescriptor128, rawAtt.Uuid.ToArray(), rawAtt.Data.ToArray());
                    }
                }
        }

    }
}
