/*
 * Represents one classic Bluetooth inquiry result and converts it to and from the module's byte
 * layouts. StandardEntryToData and StandardEntryFromData use a fixed 14-byte record.
 * ExtendedEntryFromData reads a longer record that adds a signed signal strength and a list of
 * typed extended-response fields, stored in ExtendedResponseData. ExtendedDataLocalNameComplete
 * then picks the complete-name field out of that dictionary. Address and RSSI are inherited from
 * BtTargetInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class GapInquiryEntryResult : BtTargetInfo
    {
        /// <summary>
        /// Type codes for extended inquiry response fields; the plain and shortened local-name
        /// members share the value 0x08, so they are the same enum value.
        /// </summary>
        public enum HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE
        {
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_FLAGS = 0x01,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_16_BIT_SERVICE_CLASS_UUID_PARTIAL = 0x02,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_16_BIT_SERVICE_CLASS_UUID_COMPLETE = 0x03,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_32_BIT_SERVICE_CLASS_UUID_PARTIAL = 0x04,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_32_BIT_SERVICE_CLASS_UUID_COMPLETE = 0x05,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_128_BIT_SERVICE_CLASS_UUID_PARTIAL = 0x06,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_128_BIT_SERVICE_CLASS_UUID_COMPLETE = 0x07,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_LOCAL_NAME = 0x08,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_LOCAL_NAME_SHORTENED = 0x08,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_LOCAL_NAME_COMPLETE = 0x09,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_TX_POWER_LEVEL = 0x0A,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_CLASS_OF_DEVICE = 0x0D,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_SIMPLE_PAIRING_HASH_C = 0x0E,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_SIMPLE_PAIRING_RANDOMIZER_R = 0x0F,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_DEVICE_ID = 0x10,
            HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_MANUFACTURER_SPECIFIC = 0xFF,
        }

        public byte PageScanRepetitionMode { get; set; }
        public byte PageScanPeriodMode { get; set; }
        public byte PageScanMode { get; set; }
        public int ClassOfDevice { get; set; }
        public int ClockOffset { get; set; }
        /// <summary>
        /// Keyed by the 16-bit field type read in ExtendedEntryFromData; each value is that field's
        /// raw bytes.
        /// </summary>
        public IDictionary<int, byte[]> ExtendedResponseData { get; set; }
        public string ExtendedDataLocalNameComplete
        {
            get
            {
                // Looks up field type 0x09 and decodes it as UTF-8; returns null when the
                // dictionary is unset or lacks that field.
                var idx = (int)HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE.HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_LOCAL_NAME_COMPLETE;
                if (ExtendedResponseData != null && ExtendedResponseData.ContainsKey(idx))
                {
                    return System.Text.Encoding.UTF8.GetString(ExtendedResponseData[idx]);
                }
                return null;
            }
        }

        /// <summary>
        /// Layout: bytes 0-5 are the address, 6-8 the three page-scan values, 9-11 the class of
        /// device low byte first, and 12-13 the clock offset low byte first. Example: ClassOfDevice
        /// 0x5A020C is written as 0C 02 5A.
        /// </summary>
        public byte[] StandardEntryToData()
        {
            var bytes = new byte[14];
            Array.Copy(Address.AddressBytes, bytes, 6);
            bytes[6] = PageScanRepetitionMode;
            bytes[7] = PageScanPeriodMode;
            bytes[8] = PageScanMode;
            bytes[9] = (byte)(ClassOfDevice & 0xFF);
            bytes[10] = (byte)((ClassOfDevice >> 8) & 0xFF);
            bytes[11] = (byte)((ClassOfDevice >> 16) & 0xFF);
            bytes[12] = (byte)(ClockOffset & 0xFF);
            bytes[13] = (byte)((ClockOffset >> 8) & 0xFF);
            return bytes;
        }

        /// <summary>
        /// Reverses StandardEntryToData for a record of at least 14 bytes; the class bytes are
        /// reassembled low byte first, so 0C 02 5A gives 0x5A020C.
        /// </summary>
        public static GapInquiryEntryResult StandardEntryFromData(byte[] data)
        {
            return new GapInquiryEntryResult
            {
                Address = new Address(data.Take(6).ToArray()),
                PageScanRepetitionMode = data[6],
                PageScanPeriodMode = data[7],
                PageScanMode = data[8],
                ClassOfDevice = (data[11] << 16) + (data[10] << 8) + data[9],
                ClockOffset = BitConverter.ToUInt16(data, 12),
            };
        }

        /// <summary>
        /// The extended record has no period or scan mode. Bytes 0-5 are the address, 6 the
        /// repetition mode, 7-9 the class of device, 10-11 the clock offset, 12 the RSSI as a
        /// signed byte, and 13-14 the number of extended fields, with the fields starting at byte
        /// 15.
        /// </summary>
        public static GapInquiryEntryResult ExtendedEntryFromData(byte[] data)
        {
            var entry = new GapInquiryEntryResult
            {
                Address = new Address(data.Take(6).ToArray()),
                PageScanRepetitionMode = data[6],
                ClassOfDevice = (data[9] << 16) + (data[8] << 8) + data[7],
                ClockOffset = BitConverter.ToUInt16(data, 10),
                RSSI = (sbyte)data[12],
            };
            var parsedDataLength = BitConverter.ToUInt16(data, 13);

            var extValues = new Dictionary<int, byte[]>();
            var i = 15;
            // Each field is a 2-byte type, a 1-byte length and that many data bytes. The loop ends
            // after the stated count, when fewer than three header bytes remain, or when a field's
            // data would run past the array. Example on a little-endian host: 09 00 03 41 42 43 at
            // offset 15 stores key 9 with 41 42 43 and moves i to 21. A repeated type overwrites
            // the earlier value.
            for (var j = 0; j < parsedDataLength && i + 3 <= data.Length; j++)
            {
                var parsedDataType = BitConverter.ToUInt16(data, i);
                i += 2;
                var parsedDataStrLen = data[i++];
                if (i + parsedDataStrLen > data.Length)
                {
                    break;
                }
                extValues[parsedDataType] = data.Skip(i).Take(parsedDataStrLen).ToArray();
                i += parsedDataStrLen;
            }
            entry.ExtendedResponseData = extValues;
            return entry;
        }
    }
}
