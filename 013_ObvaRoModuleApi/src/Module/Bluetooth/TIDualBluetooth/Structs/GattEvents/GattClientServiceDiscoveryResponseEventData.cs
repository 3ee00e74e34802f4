/*
 * Decodes a GATT client service discovery response into Service objects and formats them for
 * logging. Create reads the shared header, a count at bytes 15-16, then fixed-order records from
 * byte 17, and passes the list to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientServiceDiscoveryResponseEventData : GattEventData
    {
        public GattClientServiceDiscoveryResponseEventData(uint connId, uint transId, int connType, Address address,
            List<ServiceTable.Service> services) : base(
            GattProfile.GattEventType.Client_Service_Discovery_Response, connId, transId, connType, address)
        {
            Services = services;
        }

        public List<ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service> Services { get; }

        public override string ToString()
        {
            // The handle range runs from the first service's start to the last service's end. It
            // is left out when no services were found.
            var info = new StringBuilder($"{base.ToString()}, Services found={Services.Count}" +
                                         (Services.Count > 0
                                             ? $", Handle range=0x{Services.First().StartHandle:X4}->0x{Services.Last().EndHandle:X4}"
                                             : string.Empty));
            foreach (var serv in Services)
            {
                info.Append($"\n\t>>> {serv}");
            }

            return info.ToString();
        }

        public static GattClientServiceDiscoveryResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var transId = BitConverter.ToUInt32(data, 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            var count = BitConverter.ToUInt16(data, 15);

            var services = new List<ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service>();
            var offset = 17;
            for (var i = 0; i < count; i++)
            {
                // Each record holds a 2-byte start handle, a 2-byte end handle, then the UUID (one
                // leading byte plus 2 or 16), so 7 or 21 bytes in all.
                var startHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;
                var endHandle = BitConverter.ToUInt16(data.ToArray(), offset);
                offset += 2;

                var serviceUuid = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Uuid.CreateFromDevice(data.Skip(offset++).ToArray());
                offset += serviceUuid.IsUuid16 ? 2 : 16;

                // Service takes a handle count rather than an end handle. For example, start
                // 0x0001 and end 0x0005 give 5 - 1 + 1 = 5. The ushort cast wraps if end is below
                // start.
                services.Add(new ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service(startHandle, serviceUuid, (ushort) (endHandle - startHandle + 1)));
            }

            return new GattClientServiceDiscoveryResponseEventData(gattConnId, transId, connType, remoteAddress, services);
        }
    }
}
