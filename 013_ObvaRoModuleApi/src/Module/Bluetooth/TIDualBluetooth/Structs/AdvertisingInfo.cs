/*
 * Holds the raw advertising and scan-response payloads of a Bluetooth LE device and decodes each
 * one into a list of entries, where each entry is a length byte, a type byte and data. Parse
 * builds the parsed lists only when needed and caches them until the matching raw array is
 * replaced through its property. The name accessors read and rewrite the complete-local-name entry
 * through those caches. FindInfo and FindName scan the raw bytes directly, and ToString dumps both
 * lists for tracing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs
{
    public class AdvertisingInfo
    {
        /// <summary>
        /// One decoded record: adType is the type byte and adData the bytes after it, so a length
        /// byte of N gives N-1 data bytes.
        /// </summary>
        public struct AdEntry
        {
            public byte adType;
            public byte[] adData;
        }

        /// <summary>
        /// Null means not parsed yet; Parse fills it and the AdvertData setter clears it.
        /// </summary>
        private List<AdEntry> parsedAdvertData = null;
        private List<AdEntry> parsedScanData = null;

        private byte[] advertData;
        private byte[] scanData;

        public AdvertisingInfo()
        {
            AdvertData = null;
            ScanData = null;
        }

        public byte[] AdvertData
        {
            get { return advertData; }
            // Replacing the payload drops the cached list, so the next read reparses the new
            // bytes.
            set { advertData = value; parsedAdvertData = null; }
        }
        public byte[] ScanData
        {
            get { return scanData; }
            set { scanData = value; parsedScanData = null; }
        }

        public List<AdEntry> ParsedAdvertData
        {
            get
            {
                // Parse fills every cache that is missing, so reading one list may also build the
                // other.
                if (parsedAdvertData == null)
                    Parse();
                return parsedAdvertData;
            }
        }
        public List<AdEntry> ParsedScanData
        {
            get
            {
                if (parsedScanData == null)
                    Parse();
                return parsedScanData;
            }
        }

        public string AdvertDataCompleteLocalName
        {
            get
            {
                // Parse only builds missing caches, so calling it on every access costs nothing
                // once both lists exist.
                Parse();
                // With no matching entry, FirstOrDefault yields a default AdEntry whose adData is
                // null, so the getter returns null; it also returns null when there is no
                // advertising data.
                var bytes = parsedAdvertData?.FirstOrDefault(v => v.adType == (byte)GapProfile.ADType.CompleteLocalName).adData;
                return bytes != null ? Encoding.ASCII.GetString(bytes) : null;
            }
            set
            {
                Parse();
                // The helper edits parsedAdvertData in place and returns its re-encoded bytes, so
                // the edited list stays valid as the cache for the new bytes. Nothing changes when
                // no name entry exists yet.
                var adBytes = SetCompleteLocalNameAdEntry(parsedAdvertData, value);
                if (adBytes != null)
                {
                    advertData = adBytes;
                }
            }
        }

        public string ScanDataCompleteLocalName
        {
            get
            {
                Parse();
                var bytes = parsedScanData?.FirstOrDefault(v => v.adType == (byte)GapProfile.ADType.CompleteLocalName).adData;
                return bytes != null ? Encoding.ASCII.GetString(bytes) : null;
            }
            set
            {
                Parse();
                // Same as the advertising setter, applied to the scan-response cache.
                var adBytes = SetCompleteLocalNameAdEntry(parsedScanData, value);
                if (adBytes != null)
                {
                    scanData = adBytes;
                }
            }
        }

        /// <summary>
        /// Replaces an existing name entry with the ASCII bytes of name and re-encodes all entries
        /// in list order. It returns null and changes nothing when the list is null or has no name
        /// entry, so a name is never added. Example: "Pump" becomes 05 09 50 75 6D 70, where the
        /// length byte counts the type byte plus four characters.
        /// </summary>
        private static byte[] SetCompleteLocalNameAdEntry(List<AdEntry> adEntries, string name)
        {
            var idx = adEntries?.FindIndex(v => v.adType == (byte)GapProfile.ADType.CompleteLocalName) ?? -1;
            if (idx < 0)
            {
                return null;
            }

            adEntries[idx] = new AdEntry
            {
                adType = (byte)GapProfile.ADType.CompleteLocalName,
                adData = Encoding.ASCII.GetBytes(name)
            };

            var adBytes = new List<byte>();
            foreach (var entry in adEntries)
            {
                adBytes.Add((byte)(entry.adData.Length + 1));
                adBytes.Add(entry.adType);
                adBytes.AddRange(entry.adData);
            }
            return adBytes.ToArray();
        }


        /// <summary>
        /// Decodes each payload whose cache is empty. A zero length, or a length byte at the very
        /// end, stops the loop. Example: 02 01 06 05 09 41 42 43 44 gives type 01 with data 06,
        /// then type 09 with data 41 42 43 44.
        /// </summary>
        private void Parse()
        {
            if (advertData != null && parsedAdvertData == null)
            {
                parsedAdvertData = new List<AdEntry>();
                for (var i = 0; i < AdvertData.Length; i++)
                {
                    var entryLength = AdvertData[i++];
                    if (entryLength == 0 || i >= AdvertData.Length)
                        break;
                    var adType = AdvertData[i++];
                    // Take stops at the array end, so a record whose length runs past the payload
                    // keeps only the bytes that exist.
                    parsedAdvertData.Add(new AdEntry() { adType = adType, adData = AdvertData.Skip(i).Take(entryLength - 1).ToArray() });
                    // Skips the rest of the data; together with the loop's i++ this lands on the
                    // next length byte. For example, length 5 at index 3 moves i from 5 to 8, then
                    // to 9.
                    i += entryLength - 2;
                }
            }
            if (scanData != null && parsedScanData == null)
            {
                parsedScanData = new List<AdEntry>();
                for (var i = 0; i < ScanData.Length; i++)
                {
                    var entryLength = ScanData[i++];
                    if (entryLength == 0 || i >= ScanData.Length)
                        break;
                    var adType = ScanData[i++];
                    parsedScanData.Add(new AdEntry() { adType = adType, adData = ScanData.Skip(i).Take(entryLength - 1).ToArray() });
                    i += entryLength - 2;
                }
            }
        }

        /// <summary>
        /// Walks the raw bytes with the same record layout as Parse, without using or filling the
        /// caches. It returns the data of the first record of the given type, checking advertising
        /// data before scan data, and returns null when neither has one.
        /// </summary>
        public byte[] FindInfo(GapProfile.ADType type)
        {
            if (AdvertData != null)
            {
                for (var i = 0; i < AdvertData.Length; i++)
                {
                    var entryLength = AdvertData[i++];
                    if (entryLength == 0 || i >= AdvertData.Length)
                        break;
                    if (AdvertData[i++] == (byte)type)
                    {
                        return AdvertData.Skip(i).Take(entryLength - 1).ToArray();
                    }
                    i += entryLength - 2;
                }
            }
            if (ScanData != null)
            {
                for (var i = 0; i < ScanData.Length; i++)
                {
                    var entryLength = ScanData[i++];
                    if (entryLength == 0 || i >= ScanData.Length)
                        break;
                    if (ScanData[i++] == (byte)type)
                    {
                        return ScanData.Skip(i).Take(entryLength - 1).ToArray();
                    }
                    i += entryLength - 2;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike AdvertDataCompleteLocalName, this searches both payloads and returns an empty
        /// string rather than null when no name is found.
        /// </summary>
        public string FindName()
        {
            var devName = FindInfo(GapProfile.ADType.CompleteLocalName);
            if (devName == null)
            {
                return "";
            }
            return Encoding.ASCII.GetString(devName);
        }

        public override string ToString()
        {
            Parse();
            var sb = new StringBuilder();
            // A null list adds only its heading, because concatenating a null string adds nothing.
            sb.Append("  Advertising Data:\n" + EntriesToString(parsedAdvertData));
            sb.Append("  Scan Data:\n" + EntriesToString(parsedScanData));
            return sb.ToString();
        }

        /// <summary>
        /// Formats one line per entry: types 8 and 9 as quoted ASCII, the Flags type as its first
        /// data byte named through GapAdvertisingFlags, and anything else as colon-separated hex
        /// (data 0A FF prints as 0A:FF). Returns null for a null list.
        /// </summary>
        private static string EntriesToString(List<AdEntry> kvpList)
        {
            var stringableTags = new[] { 8, 9 };

            if (kvpList == null)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (var p in kvpList)
            {
                sb.Append("\t" + GapProfile.GapDescriptions[p.adType] + " - ");
                if (stringableTags.Contains(p.adType))
                {
                    sb.Append("'" + Encoding.ASCII.GetString(p.adData) + "'");
                }
                else if (p.adType == (byte)GapProfile.ADType.Flags)
                {
                    sb.Append((GapProfile.GapAdvertisingFlags)p.adData[0]);
                }
                else
                {
                    sb.Append(String.Join(":", p.adData.Select(v => $"{v:X2}")));
                }
                sb.Append("\n");
            }
            return sb.ToString();
        }
    }
}
