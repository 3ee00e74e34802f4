/*
 * Holds raw Bluetooth LE advertising and scan response payloads and reads or replaces the complete
 * local name carried in them. Parse splits each array into type and data entries on demand and
 * caches the list until that array's property setter replaces the array and clears the cache. The
 * name setters change the cached list in place and rebuild the raw bytes from it, so list and
 * array stay in step without reparsing. ToString parses both payloads and prints each entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs
{
    // ReSharper disable once InconsistentNaming
    public class AdvertisingInfo
    {
        private const byte CompleteLocalNameAdType = 0x09;

        /// <summary>
        /// One parsed entry: its type byte and data bytes, without the length byte.
        /// </summary>
        private struct AdEntry
        {
            public byte adType;
            public byte[] adData;
        }

        private List<AdEntry> parsedAdvertData;
        private List<AdEntry> parsedScanData;
        private byte[] advertData;
        private byte[] scanData;

        public AdvertisingInfo()
        {
            this.AdvertData = null;
            this.ScanData = null;
        }

        public byte[] AdvertData
        {
            get => this.advertData;
            set
            {
                this.advertData = value;
                this.parsedAdvertData = null;
            }
        }

        public byte[] ScanData
        {
            get => this.scanData;
            set
            {
                this.scanData = value;
                this.parsedScanData = null;
            }
        }

        /// <summary>
        /// Returns the advertising data complete name, or null if not set
        /// </summary>
        /// <returns></returns>
        public string AdvertDataCompleteLocalName
        {
            get
            {
                this.Parse();
                // With no entry of the name type, FirstOrDefault yields a default AdEntry whose
                // adData is null, so null is returned; a null list gives null the same way.
                byte[] name = this.parsedAdvertData?.FirstOrDefault(v => v.adType == CompleteLocalNameAdType).adData;
                return name != null ? Encoding.ASCII.GetString(name) : null;
            }
            set
            {
                this.Parse();
                // Only an existing name entry can be replaced: with none, or with no data set, the
                // helper returns null and nothing changes.
                byte[] newAdvertData = SetCompleteLocalNameAdEntry(this.parsedAdvertData, value);
                if (newAdvertData != null)
                {
                    // The field is written instead of the property, so the parsed list, already
                    // updated in place by the helper, stays cached instead of being cleared.
                    this.advertData = newAdvertData;
                }
            }
        }

        /// <summary>
        /// Returns the scan response data complete name, or null if not set
        /// </summary>
        /// <returns></returns>
        public string ScanDataCompleteLocalName
        {
            get
            {
                this.Parse();
                if (this.parsedScanData == null)
                {
                    return null;
                }

                byte[] name = this.parsedScanData.FirstOrDefault(v => v.adType == CompleteLocalNameAdType).adData;
                return name != null ? Encoding.ASCII.GetString(name) : null;
            }
            set
            {
                this.Parse();
                byte[] newScanData = SetCompleteLocalNameAdEntry(this.parsedScanData, value);
                if (newScanData != null)
                {
                    this.scanData = newScanData;
                }
            }
        }

        private static byte[] SetCompleteLocalNameAdEntry(List<AdEntry> adEntries, string name)
        {
            int index = adEntries?.FindIndex(v => v.adType == CompleteLocalNameAdType) ?? -1;
            if (index < 0)
            {
                return null;
            }

            // The entry is replaced in the caller's cached list, then each entry is written back
            // in order as length, type, data, where length counts the type byte plus the data; the
            // name "Hi" becomes 0x03, 0x09, 'H', 'i'.
            adEntries[index] = new AdEntry { adType = CompleteLocalNameAdType, adData = Encoding.ASCII.GetBytes(name) };
            List<byte> newAdvertData = new List<byte>();
            foreach (AdEntry kvp in adEntries)
            {
                newAdvertData.Add((byte)(kvp.adData.Length + 1));
                newAdvertData.Add(kvp.adType);
                newAdvertData.AddRange(kvp.adData);
            }

            return (newAdvertData.ToArray());
        }

        /// <summary>
        /// Parses each array only when it is set and not yet parsed. An entry is a length byte, a
        /// type byte and length minus one data bytes; a zero length, or a length in the last byte,
        /// stops parsing.
        /// </summary>
        private void Parse()
        {
            if ((this.advertData != null) && (this.parsedAdvertData == null))
            {
                this.parsedAdvertData = new List<AdEntry>();
                for (int i = 0; i < this.AdvertData.Length; i++)
                {
                    // For 05 09 41 42 43 44 02 01 06: l is 5, the type 0x09 sits at 1, data is
                    // bytes 2 to 5, i becomes 2 + 3 = 5 and the loop's increment lands on 6, the
                    // next length byte.
                    byte l = this.AdvertData[i++];
                    if (l == 0 || i >= this.AdvertData.Length)
                    {
                        break;
                    }

                    byte t = this.AdvertData[i++];
                    // Take stops at the array end, so an entry whose length runs past the data
                    // gets only the remaining bytes.
                    this.parsedAdvertData.Add(new AdEntry { adType = t, adData = this.AdvertData.Skip(i).Take(l - 1).ToArray() });
                    i += l - 2;
                }
            }

            if ((this.scanData != null) && (this.parsedScanData == null))
            {
                this.parsedScanData = new List<AdEntry>();
                for (int i = 0; i < this.ScanData.Length; i++)
                {
                    byte l = this.ScanData[i++];
                    if (l == 0 || i >= this.ScanData.Length)
                    {
                        break;
                    }

                    byte t = this.ScanData[i++];
                    this.parsedScanData.Add(new AdEntry { adType = t, adData = this.ScanData.Skip(i).Take(l - 1).ToArray() });
                    i += l - 2;
                }
            }
        }

        public override string ToString()
        {
            this.Parse();
            StringBuilder result = new StringBuilder();
            result.Append("Advertising Data:\n" + AdEntriesToString(this.parsedAdvertData));
            result.Append("Scan Data:\n" + AdEntriesToString(this.parsedScanData));
            return result.ToString();
        }

        private static string AdEntriesToString(List<AdEntry> kvpList)
        {
            // Types 0x08 and 0x09 print as quoted ASCII; other types print as colon-separated hex
            // such as 0x01:0xAB.
            int[] stringTypes = { 0x08, 0x09 };
            /*
                http://www.argenox.com/library/bluetooth-low-energy/ad-structure/

                AD Type    Data Type 
                0x01       Unknown/Flags - Standard advert type
                0x02       Incomplete List of 16Bit Service UUIDs
                0x03       Complete List of 16Bit Service UUIDs
                0x04       Incomplete List of 32Bit Service UUIDs
                0x05       Complete List of 32Bit Service UUIDs
                0x06       Incomplete List of 128Bit Service UUIDs
                0x07       Complete List of 128Bit Service UUIDs
                0x08       Shortened Local Name
                0x09       Complete Local Name
                0x0A       Tx Power Level (dBm)
                0x0D       Class of Device
                0x10       Device ID
                0xFF       Manufacturer Specific Data

                More Technical details here:
                http://www.bluetooth.com/Specification%20Documents/Core_V4.pdf

                Vol 3 Part C (Generic Access Profile) pg 1284

             */

            if (kvpList == null)
            {
                // An unset payload prints nothing after its heading, since appending a null string
                // adds no text.
                return null;
            }

            StringBuilder result = new StringBuilder();
            foreach (AdEntry kvp in kvpList)
            {
                result.Append("\t" + GapProfile.GapDescriptions[kvp.adType] + " - ");
                if (stringTypes.Contains(kvp.adType))
                {
                    result.Append(string.Format("'{0}'", Encoding.ASCII.GetString(kvp.adData)));
                }
                else
                {
                    result.Append(string.Join(":", kvp.adData.Select(v => string.Format("0x{0:X2}", v))));
                }

                result.Append("\n");
            }

            return result.ToString();
        }
    }
}
