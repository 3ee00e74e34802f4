/*
 * Decodes a GATT client write response, which reports how many bytes were written, and appends
 * that count to the base log line.
 */
using System;
using System.Linq;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GattProfile;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents
{
    public class GattClientWriteResponseEventData : GattEventData
    {
        public GattClientWriteResponseEventData(uint connId, uint transId, int connType, Address address, uint bytesWritten) : base(GattProfile.GattEventType.Client_Write_Response, connId, transId, connType, address)
        {
            BytesWritten = bytesWritten;
        }

        public uint BytesWritten { get; }

        public override string ToString()
        {
            return $"{base.ToString()}, Bytes written={BytesWritten}";
        }

        public static GattClientWriteResponseEventData Create(byte[] data)
        {
            var gattConnId = BitConverter.ToUInt32(data.ToArray(), 0);
            var transId = BitConverter.ToUInt32(data.ToArray(), 4);
            var connType = data[8];
            var remoteAddress = new Address(data.Skip(9).Take(6).ToArray());
            // After the shared 15-byte header (bytes 0-3 connection id, 4-7 transaction id, 8
            // connection type, 9-14 address), the count is a 32-bit value at bytes 15-18, so the
            // input must be at least 19 bytes.
            var bytesWritten = BitConverter.ToUInt32(data.ToArray(), 15);
            return new GattClientWriteResponseEventData(gattConnId, transId, connType, remoteAddress,
                bytesWritten);
        }
    }
}
