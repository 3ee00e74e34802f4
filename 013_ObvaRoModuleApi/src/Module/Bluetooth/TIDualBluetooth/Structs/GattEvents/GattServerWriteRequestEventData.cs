/*
 * Decodes a write request that a remote client sends to the local GATT server into the target
 * service id, offsets, write mode and value, and formats it for logging.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattServerWriteRequestEventData : GattEventData
    {
        public GattServerWriteRequestEventData(uint connId, uint transId, int connType, Address address) : base(GattProfile.GattEventType.Server_Write_Request, connId, transId, connType, address)
        {
        }

        public uint ServiceId { get; set; }

        public ushort AttributeOffset { get; set; }

        public ushort ValueOffset { get; set; }

        public bool DelayWrite { get; set; }

        public byte[] Value { get; set; }

        public override string ToString()
        {
            // The value is shown through BytesToString, so an empty value prints nothing after
            // Value=.
            return $"{nameof(GattEventType.Server_Write_Request)} from address {RemoteAddress}: " +
                   $"ServiceId={ServiceId}, AttOffset=0x{AttributeOffset:X4}, ValueOffset=0x{ValueOffset:X4}, Value={BytesToString(Value)}";
        }

        public static GattServerWriteRequestEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data.ToArray(), 0);
            var transId = BitConverter.ToUInt32(data.ToArray(), 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());

            // After the shared 15-byte header come bytes 15-18 for the service id, 19-20 for the
            // attribute offset, 21-22 for the value offset and byte 23 for the write flag. Every
            // byte from 24 on is the value.
            return new GattServerWriteRequestEventData(gattConnId, transId, connType, remoteAddress)
            {
                ServiceId = BitConverter.ToUInt32(data.ToArray(), 15),
                AttributeOffset = BitConverter.ToUInt16(data.ToArray(), 19),
                ValueOffset = BitConverter.ToUInt16(data.ToArray(), 21),
                DelayWrite = data[23] == 0,
                Value = data.ToArray().Skip(24).ToArray()
            };
        }
    }
}
