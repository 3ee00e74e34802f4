/*
 * Packs LE advertising settings into the module's 7-byte form. Bytes 0-1 hold the minimum interval
 * and 2-3 the maximum interval, both in host byte order from BitConverter. Byte 4 is the channel
 * map, and bytes 5 and 6 are the scan and connect filter policies.
 */
using System;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapLeAdvertisingParameters
    {
        public UInt16 AdvertisingIntervalMin { get; set; }
        public UInt16 AdvertisingIntervalMax { get; set; }
        public byte AdvertisingChannelMap { get; set; }
        public GapProfile.GapLeFilterPolicy ScanRequestFilter { get; set; }
        public GapProfile.GapLeFilterPolicy ConnectRequestFilter { get; set; }

        public byte[] ToData()
        {
            var data = new byte[7];
            Array.Copy(BitConverter.GetBytes(AdvertisingIntervalMin), data, 2);
            Array.Copy(BitConverter.GetBytes(AdvertisingIntervalMax), 0, data, 2, 2);
            data[4] = AdvertisingChannelMap;
            data[5] = (byte)ScanRequestFilter;
            data[6] = (byte)ConnectRequestFilter;
            return data;
        }
    }
}
