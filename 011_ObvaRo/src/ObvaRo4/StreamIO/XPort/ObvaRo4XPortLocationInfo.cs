namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    using System;
    using System.Net;
    using System.Xml.Serialization;

    using ObvaRo.ObvaRo4.StreamIO.IP;

    /// <summary>
    /// ObvaRo-4 XPort Location Info - sufficient information to uniquely identify 
    /// a ObvaRo-4 XPort.
    /// </summary>
    [Serializable()]
    public class ObvaRo4XPortLocationInfo : ObvaRo4IpLocationInfo
    {
        /// <summary>
        /// The firmware version; current known built in versions of the ObvaRo-4C devices use 
        /// either XPort-1 or XPort-2.  Some external RedRats as some use XPort-9.  The X5 is included 
        /// because at some time in the future a device may be available that use them - it cannot 
        /// be included in the X1 or X2 devices.
        /// </summary>
        public enum XPORT_FIRMWARE
        {
            /// <summary>
            /// Zero, so UNKNOWN is also the value the parameterless constructor leaves in the
            /// field.
            /// </summary>
            UNKNOWN = 0,
            X1 = 1,
            X2 = 2,
            /// <summary>
            /// These values are member positions, not firmware numbers; only the names carry the
            /// version.
            /// </summary>
            X5 = 3,
            X9 = 4
        }

        /// <summary>
        /// The firmware version (measured in the X-Port).
        /// </summary>
        protected XPORT_FIRMWARE xpFwVersion;

        /// <summary>
        /// Constructs a ObvaRo4XPortLocationInfo.
        /// </summary>
        public ObvaRo4XPortLocationInfo()
        {
        }

        /// <summary>
        /// Constructs a ObvaRo4XPortLocationInfo for the specified MAC address and
        /// the given IP address.  If any of the data is invalid an exception is thrown.
        /// ObvaRo type is a optional parameter for when we know what it is.
        /// </summary>
        /// <param name="macAddress"> @see MacAddress </param>
        /// <param name="ipAddress"> @see IPAddress </param>
        /// <param name="xportFwVersion"> the XPort firmware version string </param>
        /// <param name="rrType"> Optional ObvaRo type - use if we know it.</param>
        public ObvaRo4XPortLocationInfo(byte[] macAddress, IPAddress ipAddress, string xportFwVersion, ObvaRoType rrType)
            : base(macAddress, ipAddress, rrType, true)
        {

            // A bad firmware string never stops construction, but invalid MAC or IP data can still
            // throw from the base constructor.
            try
            {
                // Enum.Parse matches member names case-sensitively, so "X2" gives X2, while "x2"
                // or "X3" throws and falls back to UNKNOWN below. A null or empty string goes
                // straight to UNKNOWN without parsing.
                this.xpFwVersion = String.IsNullOrEmpty(xportFwVersion)
                                 ? ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.UNKNOWN
                                 : (ObvaRo4XPortLocationInfo.XPORT_FIRMWARE)Enum.Parse(typeof(ObvaRo4XPortLocationInfo.XPORT_FIRMWARE), xportFwVersion);
            }
            catch (Exception)
            {
                this.xpFwVersion = ObvaRo4XPortLocationInfo.XPORT_FIRMWARE.UNKNOWN;
            }
        }

        /// <summary>
        /// Returns the firmware version of the ObvaRo
        /// </summary>
        public XPORT_FIRMWARE XPortFirmwareVersion
        {
            get
            {
                return this.xpFwVersion;
            }
        }

        /// <summary>
        /// Creates the device identified by this instance and returns an interface to it.
        /// </summary>
        /// <returns> an instance of the device. </returns>
        public override IObvaRo GetObvaRo()
        {
            // This instance is passed in, so the device is the one at these addresses.
            return ObvaRo4XPort.GetInstance(this);
        }

    } // class


} // namespace
