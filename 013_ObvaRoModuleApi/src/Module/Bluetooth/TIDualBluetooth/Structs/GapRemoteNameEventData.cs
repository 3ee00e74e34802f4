/*
 * Decodes a remote-name event: bytes 0-5 are the remote address, byte 6 the status, and anything
 * after that the name in UTF-8. Input shorter than seven bytes leaves the address null and the
 * status zero, exactly seven bytes gives no name, and null data throws.
 */
using System;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapRemoteNameEventData
    {
        public GapRemoteNameEventData(byte[] data)
        {
            Data = data ?? throw new ArgumentNullException("data");
            if (data.Length >= 7)
            {
                RemoteAddress = data.Take(6).ToArray();
                Status = data[6];
            }
            if (data.Length > 7)
            {
                RemoteName = Encoding.UTF8.GetString(data.Skip(7).ToArray());
            }
        }

        public byte Status { get; set; }
        public byte[] RemoteAddress { get; }
        public string RemoteName { get; }
        public byte[] Data { get; }
    }
}
