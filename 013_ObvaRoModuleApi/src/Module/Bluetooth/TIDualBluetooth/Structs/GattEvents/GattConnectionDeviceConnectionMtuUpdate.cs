/*
 * Decodes an MTU update event for a connected device. Its header has no transaction id, unlike the
 * transaction-based events, so its fields sit at different offsets.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattConnectionDeviceConnectionMtuUpdate : GattConnectionDeviceEventData
    {
        public GattConnectionDeviceConnectionMtuUpdate(uint connId, int connType, Address address) : base(GattProfile.GattEventType.Server_Device_Connection_MTU_Update, connId, connType, address)
        {
        }

        public static GattConnectionDeviceConnectionMtuUpdate Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var connType = data[4];
            var remoteAddress = new Address(data.Skip(5).Take(6).ToArray());
            // The MTU is little-endian at bytes 11-12: bytes 0x17, 0x00 give 23, and bytes 0xF7,
            // 0x00 give 247.
            var mtu = data[11] + (data[12] << 8);

            return new GattConnectionDeviceConnectionMtuUpdate(gattConnId, connType, remoteAddress)
            {
                MTU = mtu
            };
        }
    }
}
