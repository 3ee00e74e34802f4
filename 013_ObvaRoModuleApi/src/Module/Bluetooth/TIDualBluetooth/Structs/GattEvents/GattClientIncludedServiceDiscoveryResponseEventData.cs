/*
 * Decodes a GATT client included-service discovery response into a list of service include
 * attributes. Create reads the shared header and a count at bytes 15-16, then that many records
 * from byte 17, and sets IncludeAttributes on the new event. The property stays null on events
 * built by the constructor alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientIncludedServiceDiscoveryResponseEventData : GattEventData
    {
        public GattClientIncludedServiceDiscoveryResponseEventData(uint connId, uint transId, int connType, Address address) : base(GattProfile.GattEventType.Client_Included_Services_Discovery_Response, connId, transId, connType, address)
        {
        }

        public List<ServiceTable.Attribute> IncludeAttributes { get; set; }

        public static GattClientIncludedServiceDiscoveryResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var transId = BitConverter.ToUInt32(data, 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            var count = BitConverter.ToUInt16(data, 15);

            var includeAttributes = new List<ServiceTable.Attribute>();
            var offset = 17;
            for (var i = 0; i < count; i++)
            {
                // Each record holds a 2-byte include handle, a 2-byte service handle, a 2-byte end
                // group handle, 1 flag byte, then the UUID (one leading byte plus 2 or 16), so 10
                // or 24 bytes in all.
                var handle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                // Value gets the 4 bytes of the service and end group handles, taken before offset
                // moves past them, followed by the UUID's Value bytes.
                List<byte> valueData = new List<byte>();
                valueData.AddRange(data.Skip(offset).Take(4));

                var serviceHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                var endGroupHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                // The flag byte is read to move offset past it; the UUID width still comes from
                // IsUuid16.
                var has128BitData = data[offset++];

                var type = ServiceTable.Uuid.CreateFromDevice(data.Skip(offset++).ToArray());
                offset += type.IsUuid16 ? 2 : 16;

                valueData.AddRange(type.Value);

                var include = new ServiceTable.ServiceIncludeAttribute
                {
                    Handle = handle,
                    Value = valueData,
                    ServiceHandle = serviceHandle,
                    EndGroupHandle = endGroupHandle,
                    ServiceTypeUuid = type
                };

                if (has128BitData == 0x00)
                {
                    include.ServiceTypeUuid = type;
                }
                includeAttributes.Add(include);
            }

            return new GattClientIncludedServiceDiscoveryResponseEventData(gattConnId, transId, connType,
                remoteAddress)
            {
                IncludeAttributes = includeAttributes
            };
        }
    }
}
