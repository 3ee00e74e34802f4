/*
 * Decodes a GATT MTU update payload and formats its fields for display.
 */
using System;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GattConnectionDeviceConnectionMtuUpdate
    {
        public UInt32 ConnId { get; set; }
        public byte ConnType { get; set; }
        public byte[] Address { get; set; }
        public int Mtu { get; set; }

        public static GattConnectionDeviceConnectionMtuUpdate FromData(byte[] data)
        {
            // Unlike the connection event, the address comes before the MTU here: id at 0 to 3,
            // type at 4, address at 5 to 10, MTU low byte first at 11 and 12.
            return (new GattConnectionDeviceConnectionMtuUpdate { ConnId = BitConverter.ToUInt32(data, 0), ConnType = data[4], Address = data.Skip(5).Take(6).ToArray(), Mtu = data[11] + (data[12] << 8) });
        }

        public override string ToString()
        {
            return (string.Format("Conn Id={0}, address={1}, MTU={2}", this.ConnId, BtTargetInfo.AddressAsString(this.Address), this.Mtu));
        }
    }
}
