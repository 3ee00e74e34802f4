using System.Collections.Generic;

namespace ObvaRo.ModuleApi.RcuController
{
    /// <summary>
    /// Maps a case-insensitive key name to the GATT notifications for press and release: a
    /// two-byte HID consumer usage on the report characteristic, all zero for release.
    /// </summary>
    public class ZenvimexKeyReportInfo
    {
        /// <summary>
        /// Value handle of the consumer report characteristic.
        /// </summary>
        public const ushort ReportHandle = 93;

        public class KeyInfo
        {
            public ushort Handle { get; set; }
            public byte[] KeyData { get; set; }
        }

        /// <summary>
        /// https://www.usb.org/sites/default/files/documents/hut1_12v2.pdf (consumer page)
        /// </summary>
        private static readonly Dictionary<string, ushort> consumerUsages = new Dictionary<string, ushort>()
        {
            { "POWER", 0x30 }, { "INFO", 0x60 }, { "SELECT", 0x41 }, { "UP", 0x42 }, { "DOWN", 0x43 },
            { "LEFT", 0x44 }, { "RIGHT", 0x45 }, { "RED", 0x69 }, { "GREEN", 0x6A }, { "BLUE", 0x6B },
            { "YELLOW", 0x6C }, { "TVGUIDE", 0x8D }, { "HELP", 0x95 }, { "CHANNELUP", 0x9C }, { "CHANNELDOWN", 0x9D },
            { "PLAY", 0xB0 }, { "PAUSE", 0xB1 }, { "RECORD", 0xB2 }, { "FASTFORWARD", 0xB3 }, { "REWIND", 0xB4 },
            { "STOP", 0xB7 }, { "MUTE", 0xE2 }, { "VOLUMEUP", 0xE9 }, { "VOLUMEDOWN", 0xEA }, { "BACK", 0x224 },
        };

        public ZenvimexKeyReportInfo(string keyName)
        {
            IsKnownKey = consumerUsages.TryGetValue(keyName.ToUpper(), out var usage);
            if (IsKnownKey)
            {
                KeyDownReport = new KeyInfo { Handle = ReportHandle, KeyData = new[] { (byte)usage, (byte)(usage >> 8) } };
                KeyUpReport = new KeyInfo { Handle = ReportHandle, KeyData = new byte[] { 0x00, 0x00 } };
            }
        }

        public bool IsKnownKey { get; }
        public KeyInfo KeyDownReport { get; }
        public KeyInfo KeyUpReport { get; }
    }
}
