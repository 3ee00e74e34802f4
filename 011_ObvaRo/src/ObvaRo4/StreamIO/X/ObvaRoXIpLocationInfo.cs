/*
 * Location record for an X device reached over IP, keyed by its serial number rather than by
 * network details. Setting SerialNumber, including from the constructor, runs the inherited
 * LoadState, and setting MACAddress recomputes the inherited hash from the new bytes. GetObvaRo
 * hands this record to ObvaRoX.GetInstance to obtain the device object.
 */
using System.Net;

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    public class ObvaRoXIpLocationInfo : IP.ObvaRo4IpLocationInfo
    {
        private int serialNumber;

        public ObvaRoXIpLocationInfo(byte[] macAddress, int serialNumber, IPAddress ipAddress, LocationInfo.ObvaRoType rrType)
            : base(macAddress, ipAddress, rrType, false)
        {
            // Assigned through the property, after base construction, so LoadState runs with the
            // serial number already stored.
            SerialNumber = serialNumber;
        }

        // Used only for deserialization
        private ObvaRoXIpLocationInfo() { }

        public override IObvaRo GetObvaRo()
        {
            return ObvaRoX.GetInstance(this);
        }

        public int SerialNumber
        {
            get { return serialNumber; }
            set
            {
                serialNumber = value;
                LoadState();
            }
        }

        internal byte[] ModuleInformation { get; set; }

        public override string GetUniqueKey()
        {
            // The unique key is the serial number's decimal text, so two records with the same
            // serial share a key whatever their MAC or IP address.
            return SerialNumber.ToString();
        }
        
        public override byte[] MACAddress
        {
            get { return macAddress; }
            set
            {
                macAddress = value;    
                // The hash is recomputed on every MAC assignment so it never lags behind the
                // stored address.
                hashValue = IP.ObvaRo4IpLocationInfo.CalcHash(macAddress); 
            }
        }
    }
}
