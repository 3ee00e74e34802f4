/*
 * Holds device connection and disconnection events, which carry a connection id, connection type
 * and address, plus an MTU for connections. It also serves as the base for the MTU update event.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattConnectionDeviceEventData : GattEventData
    {
        /// <summary>
        /// These events carry no transaction id, so 0 is passed to the base.
        /// </summary>
        public GattConnectionDeviceEventData(GattProfile.GattEventType eventType, uint connId, int connType, Address address) : base(
            eventType, connId, 0, connType, address)
        {
        }

        public int MTU { get; set; }

        public static GattConnectionDeviceEventData CreateConnectionDeviceConnectionEvent(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var connType = data[4];
            // The connection layout puts the MTU at bytes 5-6, before the address at 7-12. The MTU
            // update event does the opposite and places the address first.
            var mtu = data[5] + (data[6] << 8);
            var remoteAddress = new Address(data.Skip(7).Take(6).ToArray());

            return new GattConnectionDeviceEventData(GattProfile.GattEventType.Connection_Device_Connection, gattConnId, connType, remoteAddress)
            {
                MTU = mtu
            };
        }

        public static GattConnectionDeviceEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var connType = data[4];
            // Disconnection events carry no MTU, so MTU stays 0.
            var remoteAddress = new Address(data.Skip(5).Take(6).ToArray());

            return new GattConnectionDeviceEventData(GattProfile.GattEventType.Connection_Device_Disconnection, gattConnId, connType, remoteAddress);
        }

        public override string ToString()
        {
            return $"Event type={EventType}, Conn Id={GattConnId}, address={RemoteAddress}, mtu={MTU}";
        }
    }
}
