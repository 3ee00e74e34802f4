/*
 * Holds the raw advertising and scan-response bytes of a Bluetooth LE device and finds the device
 * name in them. findName walks each buffer as a chain of records, advertising data first and then
 * scan data. It returns the first record of type ADType.CompleteLocalName, decoded as ASCII, or an
 * empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth {
    [Serializable]
    public class AdvertisingInfo
    {
        public byte[] AdvertData { get; set; }
        public byte[] ScanData { get; set; }

        public AdvertisingInfo()
        {
            AdvertData = null;
            ScanData = null;
        }

        private void parse()
        {

        }

        public string findName()
        {
            if (AdvertData != null)
            {
                for (int i = 0; i < AdvertData.Length; i++)
                {
                    if (i + 1 >= AdvertData.Length)
                    {
                        break;
                    }
                    // Each record is a length byte, a type byte and length-1 data bytes, because
                    // the length counts the type byte. After these two reads, i sits on the first
                    // data byte.
                    byte len = AdvertData[i++];
                    byte type = AdvertData[i++];
                    if (type == (byte)ADType.CompleteLocalName)
                    {
                        byte[] nameData = AdvertData.Skip(i).Take(len - 1).ToArray();
                        return Encoding.ASCII.GetString(nameData);
                    }
                    // Skips the data; together with the loop's i++ this lands on the next length
                    // byte. For a record of length 3 at index 0, i is 2 after the reads, 3 here,
                    // then 4.
                    i += len - 2;
                }
            }
            if (ScanData != null)
            {
                for (int i = 0; i < ScanData.Length; i++)
                {
                    if (i + 1 >= ScanData.Length)
                    {
                        break;
                    }
                    byte len = ScanData[i++];
                    byte type = ScanData[i++];
                    if (type == (byte)ADType.CompleteLocalName)
                    {
                        byte[] nameData = ScanData.Skip(i).Take(len - 1).ToArray();
                        return Encoding.ASCII.GetString(nameData);
                    }
                    i += len - 2;
                }
            }
            return "";
        }
    }

    
}
