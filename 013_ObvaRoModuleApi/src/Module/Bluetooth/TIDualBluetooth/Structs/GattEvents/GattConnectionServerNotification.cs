/*
 * Decodes a notification that a remote server sends on a connection into the attribute handle and
 * its value bytes.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattConnectionServerNotification : GattEventData
    {
        public GattConnectionServerNotification(uint connId, uint transId, int connType, Address address) : base(GattProfile.GattEventType.Connection_Server_Notification, connId, transId, connType, address)
        {
        }

        public ushort Handle { get; set; }

        public byte[] Value { get; set; }

        public static GattConnectionServerNotification Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data, 0);
            var connType = data[4];
            var remoteAddress = new Address(data.Skip(5).Take(6).ToArray());
            // This layout has no transaction id, so 0 is passed instead. Bytes 0-3 hold the
            // connection id, 4 the connection type, 5-10 the address and 11-12 the handle. All
            // bytes from 13 on form the value, which is empty when the input is 13 bytes long.
            var handle = BitConverter.ToUInt16(data.ToArray(), 11);
            var value = data.ToArray().Skip(13).ToArray();

            return new GattConnectionServerNotification(gattConnId, 0, connType, remoteAddress)
            {
                Handle = handle,
                Value = value
            };
        }
    }
}
