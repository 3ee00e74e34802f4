/*
 * Bluetooth target record that adds pairing state, a HID id and the address as bytes to
 * TargetInfo. Setting AddressBytes also rewrites the inherited Address string, which keeps the two
 * in step. The static helpers convert addresses between bytes and text, and the HID id between an
 * int and four big-endian bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ObvaRo.Module.Target;
using ObvaRo.Util;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth {
    public class BTTargetInfo : TargetInfo {
        public BTTargetInfo() {
            PairState = PairStateEnum.NotPaired;
        }

        public enum PairStateEnum {
            NotPaired,
            Paired,
            Connected
        }

        public PairStateEnum PairState { get; set; }
        public int HidId { get; set; }

        private byte[] addressBytes;

        public byte[] AddressBytes {
            get { return addressBytes; }
            set {
                addressBytes = value;
                // Only this setter updates Address; changing the array's contents in place leaves
                // the string stale.
                Address = AddressAsString(addressBytes);
            }
        }

        public override string ToString() {
            return string.Format("BTTargetInfo: Address={0}, HidId={1}, Name={2}", Address, HidId, Name);
        }

        public static string AddressAsString(byte[] address) {
            if (address == null || address.Length == 0) return "";
            // Bytes are written in reverse order, each through FormatConversion.UintToHexString,
            // and joined with '-'.
            return address.Reverse().Select(b => FormatConversion.UintToHexString(b)).Aggregate((current, next) => current + "-" + next);
        }

        public static int HidIdBytesToInt(byte[] data)
        {
            if (data == null || data.Length < 4)
            {
                throw new Exception("Null or insufficient data for conversion to int.");
            }
            // Big-endian: {0x00, 0x00, 0x01, 0x02} gives 258. Bytes after the fourth are ignored,
            // and a first byte of 0x80 or more gives a negative value.
            int value = (data[0] << 24) + (data[1] << 16) + (data[2] << 8) + (data[3]);
            return value;
        }

        /// <summary>
        /// Inverse of HidIdBytesToInt: 258 becomes {0x00, 0x00, 0x01, 0x02}.
        /// </summary>
        public static byte[] HidIdIntToBytes(int hidId) {
            return new byte[] {
                (byte) ((hidId >> 24) & 0xFF),
                (byte) ((hidId >> 16) & 0xFF),
                (byte) ((hidId >> 8) & 0xFF),
                (byte) (hidId & 0xFF)
            };
        }

        public static byte[] ParseAddress(string address) {
            if (string.IsNullOrEmpty(address)) return new byte[0];
            Regex regEx = new Regex("([0-9A-Fa-f]{2})");
            string[] bits = address.Split(':', '-');
            // Pieces that are not exactly two hex digits are dropped silently, so "1:22:33" yields
            // only two bytes.
            IEnumerable<byte> bytes = bits.Where(s => s.Length == 2).
                Select(bStr => regEx.Match(bStr)).
                Where(match => match.Success).
                Select(match => byte.Parse(match.Value, NumberStyles.HexNumber));
            // Reversed so the last byte of the text comes first: "11:22:33" gives {0x33, 0x22,
            // 0x11}, the order that AddressAsString reverses back.
            return bytes.Reverse().ToArray();
        }
   }
}
