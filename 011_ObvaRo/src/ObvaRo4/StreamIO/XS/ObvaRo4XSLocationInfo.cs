/*
 * Holds an IP location for an XS device with optional module information bytes, and gets the
 * shared device object for it from ObvaRo4XS.GetInstance.
 */
using System.Net;
using System.Net.Sockets;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.ObvaRo4.StreamIO.XS
{
    public class ObvaRo4XSLocationInfo : ObvaRo4IpLocationInfo
    {
        internal byte[] ModuleInformation { get; set; }

        public ObvaRo4XSLocationInfo(byte[] macAddress, IPAddress ipAddress, LocationInfo.ObvaRoType rrType) : base(macAddress, ipAddress, rrType, true)
        {

        }

        private ObvaRo4XSLocationInfo()
        {
        }

        public override IObvaRo GetObvaRo()
        {
            return ObvaRo4XS.GetInstance(this);
        }

    }
}
