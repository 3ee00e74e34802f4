/*
 * Represents one attribute in the form the dual module's add-service call takes, and serializes it
 * with GetRaw. Each typed constructor accepts only the attribute types whose fields it fills and
 * throws for any other type. Which of UUID16, UUID128, Properties and Value are set therefore
 * follows from AttType, and GetRaw reads those fields by the same rule.
 * Attribute.ConvertToDualBTModuleFormat creates these objects, and IncludeService derives from
 * this class with its own layout.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class GattAttribute
    {
        /// <summary>
        /// GetRaw writes the enum's numeric value as the type byte, so this order is the wire
        /// coding: PrimaryService16 is 0 and CharacteristicDescriptor128 is 10. Reordering or
        /// inserting members changes what the module receives.
        /// </summary>
        public enum AttributeType
        {
            PrimaryService16,
            PrimaryService128,
            SecondaryService16,
            SecondaryService128,
            IncludeDefinition,
            CharacteristicDeclaration16,
            CharacteristicDeclaration128,
            CharacteristicValue16,
            CharacteristicValue128,
            CharacteristicDescriptor16,
            CharacteristicDescriptor128
        }

        public GattAttribute()
        {

        }

        /// <summary>
        /// Sets no UUID or value; IncludeService uses this constructor because its GetRaw needs
        /// neither.
        /// </summary>
        public GattAttribute(ushort handle, AttributeType attributeType)
        {
            Handle = handle; 
            AttType = attributeType;
        }

        /// <summary>
        /// Accepts 16-bit service declarations only; any other type throws a plain Exception.
        /// </summary>
        public GattAttribute(ushort handle, AttributeType attributeType, ushort uuid)
        {
            if (attributeType == AttributeType.PrimaryService16 || attributeType == AttributeType.SecondaryService16)
            {
                Handle = handle;
                AttType = attributeType;
                UUID16 = uuid;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        public GattAttribute(ushort handle, AttributeType attributeType, byte[] uuid)
        {
            if (attributeType == AttributeType.PrimaryService128 || attributeType == AttributeType.SecondaryService128)
            {
                Handle = handle;
                AttType = attributeType;
                UUID128 = uuid;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        /// <summary>
        /// Properties is the characteristic's properties byte, which GetRaw writes only for the two
        /// declaration types.
        /// </summary>
        public GattAttribute(ushort handle, AttributeType attributeType, ushort uuid, byte properties)
        {
            if (attributeType == AttributeType.CharacteristicDeclaration16)
            {
                Handle = handle;
                AttType = attributeType;
                UUID16 = uuid;
                Properties = properties;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        public GattAttribute(ushort handle, AttributeType attributeType, byte[] uuid, byte properties)
        {
            if (attributeType == AttributeType.CharacteristicDeclaration128)
            {
                Handle = handle;
                AttType = attributeType;
                UUID128 = uuid;
                Properties = properties;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        /// <summary>
        /// Serves both values and descriptors, which share one layout and differ only in AttType.
        /// </summary>
        public GattAttribute(ushort handle, AttributeType attributeType, ushort uuid, byte[] value)
        {
            if (attributeType == AttributeType.CharacteristicValue16 || attributeType == AttributeType.CharacteristicDescriptor16)
            {
                Handle = handle;
                AttType = attributeType;
                UUID16 = uuid;
                Value = value;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        public GattAttribute(ushort handle, AttributeType attributeType, byte[] uuid, byte[] value)
        {
            if (attributeType == AttributeType.CharacteristicValue128 || attributeType == AttributeType.CharacteristicDescriptor128)
            {
                Handle = handle;
                AttType = attributeType;
                UUID128 = uuid;
                Value = value;
            }
            else
                throw new Exception("Invalid attribute type set for this constructor.");
        }

        public ushort Handle { get; set; }        
        public AttributeType AttType { get; set; }
        protected ushort UUID16 { get; set; }
        protected byte[] UUID128 { get; set; }
        public byte Properties { get; set; }
        public byte[] Value { get; set; }

        /// <summary>
        /// Converts the GattAttribute into its raw format as required for the addService GATT call.
        /// </summary>
        /// <returns>Byte array in format as required for the add service call.</returns>
        public virtual byte[] GetRaw()
        {
            // Layout is handle, type byte, permissions, optional properties, UUID, then a length
            // and the value for values and descriptors. For example, a CharacteristicValue16 with
            // handle 0x0010, UUID 0x2A19 and value {0x64} gives 10 00 07 03 19 2A 01 00 00 00 64
            // on a little-endian host.
            var result = new List<byte>();
            // The ushort handle takes two bytes in host byte order.
            result.AddRange(BitConverter.GetBytes(Handle));
            result.Add((byte)AttType);
            // The same permission byte is written for every attribute type.
            result.Add(0x03); //Permissions
            if (AttType == AttributeType.CharacteristicDeclaration16 || AttType == AttributeType.CharacteristicDeclaration128)
                result.Add(Properties);
            if (AttType == AttributeType.PrimaryService16 || AttType == AttributeType.SecondaryService16 ||
                AttType == AttributeType.CharacteristicDeclaration16 || AttType == AttributeType.CharacteristicValue16 || AttType == AttributeType.CharacteristicDescriptor16)
            {
                result.AddRange(BitConverter.GetBytes(UUID16));
            }
            else
            {
                // 128-bit types copy UUID128 byte for byte in the order it was given.
                // IncludeDefinition would also reach this branch, but IncludeService overrides
                // this method.
                result.AddRange(UUID128);
            }
            if (AttType == AttributeType.CharacteristicValue16 || AttType == AttributeType.CharacteristicValue128 || AttType == AttributeType.CharacteristicDescriptor16 || AttType == AttributeType.CharacteristicDescriptor128)
            {
                // Value.Length is an int, so the length prefix is four bytes, not two.
                result.AddRange(BitConverter.GetBytes(Value.Length));
                result.AddRange(Value);
            }
            return result.ToArray();
        }
    }
}
