/*
 * Characteristic declaration attribute whose Value holds the properties byte, then the value
 * handle, then the characteristic UUID. It can link to the CharacteristicValueAttribute that
 * Attribute.FromRaw finds one handle above it, and its raw form leaves out the handle bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class CharacteristicDeclarationAttribute : Attribute
    {
        /// <summary>
        /// Rejects any non-declaration type, and fixes Permission at 3 and TypeUuid at the
        /// declaration UUID.
        /// </summary>
        public CharacteristicDeclarationAttribute(AttributeTypeEnum attributeType) : base(attributeType)
        {
            if (attributeType != AttributeTypeEnum.CharacteristicDeclaration16 &&
                attributeType != AttributeTypeEnum.CharacteristicDeclaration128)
            {
                throw new Exception($"Wrong attribute type passed to constructor: {attributeType}");
            }

            Permission = 3;
            TypeUuid = Uuid.CreateCharacteristicDeclarationUuid();
        }

        public CharacteristicValueAttribute CharacteristicValue { get; set; }

        /// <summary>
        /// Reads bytes 1-2 of Value in machine byte order. Returns 0 when Value has fewer than
        /// three bytes.
        /// </summary>
        public ushort GetCharacteristicValueHandle()
        {
            if (Value.Count >= 3)
            {
                return BitConverter.ToUInt16(Value.ToArray(), 1);
            }

            return 0;
        }

        /// <summary>
        /// Appends Value[0], the properties, and everything from index 3 onward, the UUID, dropping
        /// the two handle bytes. Value must hold at least one byte.
        /// </summary>
        public override List<byte> GetRaw()
        {
            var buffer = base.GetRaw();
            // privileges
            buffer.Add(Value[0]);
            buffer.AddRange(Value.Skip(3));
            return buffer;
        }

        public override string ValueStr
        {
            get
            {
                if (CharacteristicValue != null)
                {
                    return $"Handle=0x{CharacteristicValue.Handle:X4}, UUID={CharacteristicValue.TypeUuid}";
                }

                return "No characteristic value.";
            }
        }

        public override string ToString()
        {
            return "CharacteristicDeclarationAttribute: " + ValueStr;
        }
    }
}
