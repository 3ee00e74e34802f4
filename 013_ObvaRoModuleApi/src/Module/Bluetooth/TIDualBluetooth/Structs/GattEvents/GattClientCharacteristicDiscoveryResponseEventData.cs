/*
 * Decodes a GATT client characteristic-discovery response into characteristic declaration
 * attributes, each with a linked value attribute, and formats them for logging. Create parses the
 * shared header and a count at bytes 15-16, then walks variable-length records from byte 17. The
 * constructor stores the list and records the first and last declaration handles for the
 * handle-range text in ToString.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientCharacteristicDiscoveryResponseEventData : GattEventData
    {
        /// <summary>
        /// Handle of the first declaration. It stays 0 when the list is empty, so ToString then
        /// shows 0x0000-&gt;0x0000.
        /// </summary>
        private readonly int startHandle;

        private readonly int endHandle;

        public GattClientCharacteristicDiscoveryResponseEventData(uint connId, uint transId, int connType, Address address, List<CharacteristicDeclarationAttribute> characteristics) : base(GattProfile.GattEventType.Client_Characteristic_Discovery_Response, connId, transId, connType, address)
        {
            Characteristics = characteristics;
            // The Any() guard keeps First() and Last() from throwing on an empty list.
            if (Characteristics.Any())
            {
                this.startHandle = Characteristics.First().Handle;
                this.endHandle = Characteristics.Last().Handle;
            }
        }

        public List<CharacteristicDeclarationAttribute> Characteristics { get; }

        public override string ToString()
        {
            var info = new StringBuilder($"{base.ToString()}, Characteristics found={Characteristics.Count}, " +
                                         $"Handle range=0x{this.startHandle:X4}->0x{this.endHandle:X4}");
            foreach (var chara in Characteristics)
            {
                info.Append($"\n\t>>> {chara}");
            }

            return info.ToString();
        }

        public static GattClientCharacteristicDiscoveryResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data.ToArray(), 0);
            var transId = BitConverter.ToUInt32(data.ToArray(), 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            var count = BitConverter.ToUInt16(data.ToArray(), 15);

            var characteristics = new List<CharacteristicDeclarationAttribute>();
            var offset = 17;
            for (int i = 0; i < count; i++)
            {
                // Each record holds a 2-byte declaration handle, 1 property byte, a 2-byte value
                // handle, then the UUID (one leading byte plus 2 or 16), so 8 or 22 bytes in all.
                var valueHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                // declarationData rebuilds the declaration's value as the property byte, then the
                // value handle bytes, then the UUID's Value bytes, in that order.
                var declarationData = new List<byte>();
                var props = data[offset++];
                declarationData.Add(props);

                var attHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                declarationData.AddRange(data.Skip(offset).Take(2));
                offset += 2;

                var uuid = Uuid.CreateFromDevice(data.Skip(offset++).ToArray());
                offset += uuid.IsUuid16 ? 2 : 16;

                declarationData.AddRange(uuid.Value);

                var decl = new CharacteristicDeclarationAttribute(
                    uuid.IsUuid16
                        ? ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicDeclaration16
                        : ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicDeclaration128)
                {
                    Handle = valueHandle,
                    Value = declarationData
                };
                // The value attribute reuses the property byte cast to
                // GattCharacteristicProperties and takes the value handle read from the record. It
                // gets a new Uuid built from the same bytes, and its 16 or 128 type matches the
                // declaration.
                decl.CharacteristicValue = new CharacteristicValueAttribute(uuid.IsUuid16
                    ? ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicValue16
                    : ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicValue128)
                {
                    Properties = (CharacteristicValueAttribute.GattCharacteristicProperties) props,
                    Handle = attHandle,
                    TypeUuid = new Uuid(uuid.Value)
                };

                characteristics.Add(decl);
            }

            return new GattClientCharacteristicDiscoveryResponseEventData(gattConnId, transId, connType,
                remoteAddress, characteristics);
        }
    }
}
