/*
 * Packs LE advertising parameters into a 7-byte payload: minimum and maximum interval as two bytes
 * each in host byte order from BitConverter, then the channel map and the scan and connect filter
 * policies as one byte each.
 */
using System;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    // ReSharper disable once InconsistentNaming
    public class GapLeAdvertisingParameters
    {
        public ushort AdvertisingIntervalMin { get; set; }

        public ushort AdvertisingIntervalMax { get; set; }

        public byte AdvertisingChannelMap { get; set; }

        public TIDualBluetooth.GAP_LE_Filter_Policy ScanRequestFilter { get; set; }

        public TIDualBluetooth.GAP_LE_Filter_Policy ConnectRequestFilter { get; set; }

        public byte[] ToData()
        {
            byte[] tempData = new byte[2 + 2 + 1 + 1 + 1];
            // The minimum fills bytes 0 and 1, the maximum bytes 2 and 3.
            Array.Copy(BitConverter.GetBytes(this.AdvertisingIntervalMin), tempData, 2);
            Array.Copy(BitConverter.GetBytes(this.AdvertisingIntervalMax), 0, tempData, 2, 2);
            tempData[(2 + 2)] = this.AdvertisingChannelMap;
            tempData[(2 + 2 + 1)] = (byte)this.ScanRequestFilter;
            tempData[(2 + 2 + 1 + 1)] = (byte)this.ConnectRequestFilter;

            return (tempData);
        }
    }
}
