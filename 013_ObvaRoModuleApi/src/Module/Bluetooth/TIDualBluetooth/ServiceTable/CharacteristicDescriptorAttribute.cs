/*
 * Characteristic descriptor attribute that accepts only the two descriptor types. Its raw form is
 * the base header, the type UUID bytes, Value's length as a four-byte int, and then the value
 * bytes. Attribute.FromRaw has no case for descriptor types, so these are built elsewhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class CharacteristicDescriptorAttribute : Attribute
    {
        public CharacteristicDescriptorAttribute(AttributeTypeEnum attributeType) : base(attributeType)
        {
            if (attributeType != AttributeTypeEnum.CharacteristicDescriptor16 &&
                attributeType != AttributeTypeEnum.CharacteristicDescriptor128)
            {
                throw new Exception("Invalid attribute type passed to attribute value.");
            }
        }

        /// <summary>
        /// TypeUuid must be set before this is called. For example, a 2-byte UUID and a 3-byte
        /// value add 2 + 4 + 3 = 9 bytes after the header.
        /// </summary>
        public override List<byte> GetRaw()
        {
            var buffer = base.GetRaw();
            buffer.AddRange(TypeUuid.Value);
            buffer.AddRange(BitConverter.GetBytes(Value.Count));
            buffer.AddRange(Value);
            return buffer;
        }
    }
}
