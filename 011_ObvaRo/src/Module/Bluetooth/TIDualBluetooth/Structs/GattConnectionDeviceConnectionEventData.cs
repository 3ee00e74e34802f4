/*
 * Decodes a GATT device connection event payload into connection id, type, MTU and address, and
 * formats them for display.
 */
using System;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GattConnectionDeviceConnectionEventData
    {
        public byte[] Address { get; set; }
        public UInt32 ConnId { get; set; }
        public byte ConnType { get; set; }
        public int Mtu { get; set; }

        // couldn't find any docs on the event parameters! below seems to work though
        public static GattConnectionDeviceConnectionEventData FromData(byte[] data)
        {
            // Layout: connection id as 4 bytes via BitConverter at 0, type at 4, MTU low byte
            // first at 5 and 6 (0x17, 0x00 gives 23), address at 7 to 12.
            return (new GattConnectionDeviceConnectionEventData {ConnId = BitConverter.ToUInt32(data, 0), ConnType = data[4], Mtu = data[5] + (data[6] << 8), Address = data.Skip(7).Take(6).ToArray() });
        }

        public override string ToString()
        {
            return (string.Format("Conn Id={0}, address={1}, MTU={2}", this.ConnId, BtTargetInfo.AddressAsString(this.Address), this.Mtu));
        }
    }
}
