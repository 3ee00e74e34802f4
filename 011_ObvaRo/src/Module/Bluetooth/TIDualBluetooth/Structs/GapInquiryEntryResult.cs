/*
 * Holds one Bluetooth inquiry result with page scan modes, class of device and clock offset, and
 * converts it to and from byte layouts. StandardEntryToData and StandardEntryFromData share one
 * standard layout. ExtendedEntryFromData reads another layout that adds a signed RSSI and a list
 * of typed response blocks. Those blocks are kept in ExtendedResponseData, where
 * ExtendedDataLocalNameComplete finds the complete name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    /* CFStructure of HCI_EXTENDED_INQUIRY_RESULT for Basic Rate or High Speed Bluetooth (non BLE) */
    public class GapInquiryEntryResult : BtTargetInfo
    {
        public byte PageScanRepetitionMode { get; set; }
        public byte PageScanPeriodMode { get; set; }
        public byte PageScanMode { get; set; }
        public int ClassOfDevice { get; set; }
        public int ClockOffset { get; set; }

        public int RSSI { get; set; }   // Receive Signal Strength Indicator information

        // is a,ext response data is used by EIR and LE response data is used to (refresh?) active and passive scan results
        public IDictionary<int, byte[]> ExtendedResponseData { get; set; }

        public string ExtendedDataLocalNameComplete
        {
            get
            {
                // Decodes block type 0x09 as UTF-8; null when no extended data was parsed or that
                // block is absent.
                int key = (int)HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE.HCI_EXTENDED_INQUIRY_RESPONSE_DATA_TYPE_LOCAL_NAME_COMPLETE;
                if (this.ExtendedResponseData != null && this.ExtendedResponseData.ContainsKey(key))
                {
                    return Encoding.UTF8.GetString(this.ExtendedResponseData[key]);
                }

                return null;
            }
        }

        public byte[] StandardEntryToData()
        {
            // The fixed indices 6 to 13 assume the address fills bytes 0 to 5; then come three
            // scan mode bytes, three class bytes and two clock offset bytes.
            byte[] data = new byte[BtTargetInfo.NUM_BD_ADDRESS_BYTES + 1 + 1 + 1 + 3 + 2];
            Array.Copy(this.AddressBytes, data, BtTargetInfo.NUM_BD_ADDRESS_BYTES);
            data[6] = this.PageScanRepetitionMode;
            data[7] = this.PageScanPeriodMode;
            data[8] = this.PageScanMode;
            // Low byte first, keeping only the low 24 bits: class 0x5A020C becomes 0x0C, 0x02,
            // 0x5A.
            data[9] = (byte)((this.ClassOfDevice >> 0) & 0xFF);
            data[10] = (byte)((this.ClassOfDevice >> 8) & 0xFF);
            data[11] = (byte)((this.ClassOfDevice >> 16) & 0xFF);
            data[12] = (byte)((this.ClockOffset >> 0) & 0xFF);
            data[13] = (byte)((this.ClockOffset >> 8) & 0xFF);

            return (data);
        }

        /// <summary>
        /// Reads the layout StandardEntryToData writes and needs at least 14 bytes; BitConverter
        /// reads the clock offset in host byte order, matching the low-byte-first packing on a
        /// little-endian host.
        /// </summary>
        public static GapInquiryEntryResult StandardEntryFromData(byte[] data)
        {
            return (
                new GapInquiryEntryResult
                {
                    AddressBytes = data.Take(BtTargetInfo.NUM_BD_ADDRESS_BYTES).ToArray(),
                    PageScanRepetitionMode = data[6],
                    PageScanPeriodMode = data[7],
                    PageScanMode = data[8],
                    ClassOfDevice = (data[11] << 16) + (data[10] << 8) + (data[9]),
                    ClockOffset = BitConverter.ToUInt16(data, 12)
                });
        }

        /// <summary>
        /// Extended layout: address at 0 to 5, repetition mode at 6, class of device at 7 to 9,
        /// clock offset at 10 and 11, RSSI as a signed byte at 12 (0xC4 is -60), a 16-bit block
        /// count at 13 and 14, blocks from 15; page scan period and mode stay 0.
        /// </summary>
        public static GapInquiryEntryResult ExtendedEntryFromData(byte[] data)
        {
            GapInquiryEntryResult newResult = new GapInquiryEntryResult
            {
                AddressBytes = data.Take(BtTargetInfo.NUM_BD_ADDRESS_BYTES).ToArray(),
                PageScanRepetitionMode = (byte)data[6],
                ClassOfDevice = (int)(data[9] << 16) + (data[8] << 8) + (data[7]),
                ClockOffset = BitConverter.ToUInt16(data, 10),
                RSSI = (sbyte)data[12],
            };

            // Data Blocks
            ushort numDataBlocks = BitConverter.ToUInt16(data, 13);
            Dictionary<int, byte[]> extendedData = new Dictionary<int, byte[]>();
            int index = 15;
            // Stops after the stated block count or when fewer than three bytes remain for a block
            // header, whichever comes first.
            for (int i = 0; i < numDataBlocks && index + 3 <= data.Length; i++)
            {
                ushort dataBlockType = BitConverter.ToUInt16(data, index);
                index += 2;
                byte dataBlockLength = data[index++];
                // A block is a 2-byte type, a 1-byte length and that many bytes; a repeated type
                // overwrites the earlier block, and Take clamps data that runs past the end.
                extendedData[dataBlockType] = data.Skip(index).Take(dataBlockLength).ToArray();
                index += dataBlockLength;
            }

            newResult.ExtendedResponseData = extendedData;

            return (newResult);
        }

        // G_Extended_Inquiry_Response_Data_Type_t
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
        };
    }
}
