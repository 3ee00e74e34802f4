/*
 * Converts one inquiry result between its fields and a fixed 14-byte form: six address bytes,
 * three mode bytes, a 24-bit class of device and a 16-bit clock offset, both big-endian. ToData
 * and FromData use the same offsets, so a round trip restores fields that fit those widths.
 */
using System;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth {
    public class GapInquiryEntryResult {
        public byte[] Address { get; set; }
        public byte PageScanRepetitionMode { get; set; }
        public byte PageScanPeriodMode { get; set; }
        public byte PageScanMode { get; set; }
        public int ClassOfDevice { get; set; }
        public int ClockOffset { get; set; }


        public byte[] ToData() {
            byte[] data = new byte[14];
            // Address is copied from offset 0; a shorter array leaves zero bytes before offset 6.
            Array.Copy(Address, data, Address.Length);
            data[6] = PageScanRepetitionMode;
            data[7] = PageScanPeriodMode;
            data[8] = PageScanMode;
            // Only the low 24 bits are kept, so 0x5A020C becomes bytes 5A 02 0C.
            data[9] = (byte)((ClassOfDevice >> 16) & 0xFF);
            data[10] = (byte)((ClassOfDevice >> 8) & 0xFF);
            data[11] = (byte)(ClassOfDevice & 0xFF);
            data[12] = (byte)((ClockOffset >> 8) & 0xFF);
            data[13] = (byte)(ClockOffset & 0xFF);
            return data;
        }

        /// <summary>
        /// Needs at least 14 bytes; a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public static GapInquiryEntryResult FromData(byte[] data) {
            GapInquiryEntryResult result;
            result = new GapInquiryEntryResult {
                Address = data.Take(6).ToArray(),
                PageScanRepetitionMode = data[6],
                PageScanPeriodMode = data[7],
                PageScanMode = data[8],
                ClassOfDevice = (data[9] << 16) + (data[10] << 8) + data[11],
                ClockOffset = (data[12] << 8) + data[13],
            };
            return result;
        }
    }
}
