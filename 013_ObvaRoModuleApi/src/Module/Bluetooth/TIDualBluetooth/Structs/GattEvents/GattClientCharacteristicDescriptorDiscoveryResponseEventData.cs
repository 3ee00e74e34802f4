/*
 * Decodes a GATT client descriptor-discovery response into a list of descriptor attributes and
 * formats it for logging. Create reads the shared header at fixed offsets: connection id,
 * transaction id, connection type and a 6-byte address. It then reads a 16-bit count and that many
 * variable-length records, and hands the list to the constructor, which passes the event type on
 * to the GattEventData base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientCharacteristicDescriptorDiscoveryResponseEventData : GattEventData
    {
        public GattClientCharacteristicDescriptorDiscoveryResponseEventData(uint connId, uint transId, int connType, Address address, List<ServiceTable.CharacteristicDescriptorAttribute> descriptors) : 
            base(GattProfile.GattEventType.Client_Characteristic_Descriptor_Discovery_Response, connId, transId, connType, address)
        {
            Descriptors = descriptors;
        }

        public List<ServiceTable.CharacteristicDescriptorAttribute> Descriptors { get; }

        public override string ToString()
        {
            var info = new StringBuilder($"{base.ToString()}, Descriptors found={Descriptors.Count}");
            foreach (var desc in Descriptors)
            {
                info.Append($"\n\t>>> {desc}");
            }

            return info.ToString();
        }

        public static GattClientCharacteristicDescriptorDiscoveryResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data.ToArray(), 0);
            var transId = BitConverter.ToUInt32(data.ToArray(), 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            // The record count sits at bytes 15-16, and records start at byte 17. They are read in
            // order, so the length of each record decides where the next one begins.
            var count = BitConverter.ToUInt16(data.ToArray(), 15);

            var descriptors = new List<ServiceTable.CharacteristicDescriptorAttribute>();
            var offset = 17;
            for (var i = 0; i < count; i++)
            {
                var valueHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                // The UUID takes one leading byte plus 2 bytes when IsUuid16, otherwise 16, so a
                // record spans 5 or 19 bytes in all. For example, two 16-bit records occupy bytes
                // 17-21 and 22-26.
                var uuid = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Uuid.CreateFromDevice(data.Skip(offset++).ToArray());
                offset += uuid.IsUuid16 ? 2 : 16;

                // The attribute type follows the UUID width: 16-bit descriptors get
                // CharacteristicDescriptor16, and all others get CharacteristicDescriptor128.
                var descriptor = new ServiceTable.CharacteristicDescriptorAttribute(
                    uuid.IsUuid16 ? ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicDescriptor16 : ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute.AttributeTypeEnum.CharacteristicDescriptor128)
                {
                    TypeUuid = uuid,
                    Handle = valueHandle
                };

                descriptors.Add(descriptor);
            }

            return new GattClientCharacteristicDescriptorDiscoveryResponseEventData(gattConnId, transId, connType,
                remoteAddress, descriptors);
        }
    }
}
