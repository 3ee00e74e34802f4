/*
 * Reads part of a service discovery indication: the connection id, two 16-bit numbers, a service
 * UUID, and the service and characteristic counts. It then prints the two counts to the console.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattServiceDiscoveryEventData : GattEventData
    {
        public GattServiceDiscoveryEventData(uint connId, uint transId, int connType, Address address) : base(
            GattProfile.GattEventType.Service_Discovery_Indication, connId, transId, connType, address)
        {
        }

        public static GattServiceDiscoveryEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var serviceNo = BitConverter.ToUInt16(data, 4);
            var itemNo = BitConverter.ToUInt16(data, 6);
            int offset = 8;
            
            // The UUID starts at byte 8 with one leading byte plus 2 or 16. The service count
            // therefore lands at byte 11 or 25, and the characteristic count at byte 13 or 27.
            var serviceUuid = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Uuid.CreateFromDevice(data.Skip(offset++).ToArray());
            offset += serviceUuid.IsUuid16 ? 2 : 16;
            
            var serviceCount = BitConverter.ToUInt16(data, offset);
            offset += 2;
            
            var charCount = BitConverter.ToUInt16(data, offset);
            offset += 2;

            Console.WriteLine("num services: " + serviceCount);
            Console.WriteLine("num chars: " + charCount);
            
            // Create returns null rather than an event, so callers get no object from it.
            return null;
        }
    }
}
