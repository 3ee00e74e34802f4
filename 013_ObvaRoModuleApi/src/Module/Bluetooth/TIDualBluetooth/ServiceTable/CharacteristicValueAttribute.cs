/*
 * Characteristic value attribute that carries its declaration's properties as flags. It writes the
 * same raw layout as a descriptor: UUID, four-byte length, then value.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class CharacteristicValueAttribute : Attribute
    {
        public CharacteristicValueAttribute(AttributeTypeEnum attributeType) : base(attributeType)
        {
            if (attributeType != AttributeTypeEnum.CharacteristicValue16 &&
                attributeType != AttributeTypeEnum.CharacteristicValue128)
            {
                throw new Exception("Invalid attribute type passed to attribute value.");
            }
        }

        /// <summary>
        /// Attribute.FromRaw sets this from the properties byte of the last parsed declaration, so
        /// 0x12 becomes Read | Notify.
        /// </summary>
        public GattCharacteristicProperties Properties { get; set; }

        public override List<byte> GetRaw()
        {
            var buffer = base.GetRaw();
            buffer.AddRange(TypeUuid.Value);
            // Value.Count is an int, so BitConverter writes the length as four bytes.
            buffer.AddRange(BitConverter.GetBytes(Value.Count));
            buffer.AddRange(Value);
            return buffer;
        }

        /// <summary>
        /// Bit values match the masks that Attribute.Interpretation tests, so a properties byte
        /// casts directly to this enum.
        /// </summary>
        [Flags]
        public enum GattCharacteristicProperties
        {
            Broadcast = 1,
            Read = 2,
            WriteWithoutResponse = 4,
            Write = 8,
            Notify = 16,
            Indicate = 32,
            AuthenticatedSignedWrites = 64,
            ExtendedProperties = 128,
        }
    }
}
