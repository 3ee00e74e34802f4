/*
 * Decodes a remote name event payload, keeping the raw bytes in Data.
 */
using System;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapRemoteNameEventData
    {
        public byte Status { get; set; }
        public byte[] RemoteAddress { get; }
        public string RemoteName { get; }
        public byte[] Data { get; }

        public GapRemoteNameEventData(byte[] data)
        {
            this.Data = data ?? throw new ArgumentNullException(nameof(data));
            // Seven or more bytes give the 6-byte address and the status at 6, and bytes from 7 on
            // form the UTF-8 name; a shorter payload leaves address and name null and status 0.
            if (data.Length >= 7)
            {
                this.RemoteAddress = data.Take(6).ToArray();
                this.Status = data[6];
            }

            if (data.Length > 7)
            {
                this.RemoteName = Encoding.UTF8.GetString(data.Skip(7).ToArray());
            }
        }
    }
}
