using System;
using System.Net;
using System.Runtime.Serialization;

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    /// <summary>
    /// Class wrapping a device descriptor of a irNetBox-II or irNetBox-III connecting to the computer via a IP interface
    /// Instance of this class uniquely describes a discovered irNetBox.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ObvaRo4XPortDeviceInfo", Namespace = "http://www.irdevices.example")]
    public class ObvaRo4XPortDeviceInfo : ObvaRo4SIODeviceInfo
    {
        /// <summary>The MAC address of the NIC on the irNetBox</summary>
        protected byte[] macAddress;            // 6 bytes
        /// <summary>The IP address of the irNetBox</summary>
        [NonSerialized]
        protected IPAddress ipAddress;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="initMacAddress">The MAC address of the irNetBox NIC</param>
        /// <param name="initIPAddress">The IP of the irNetBox</param>
        /// <param name="hwType">The type of hw device (ObvaRo/USB/Audio etc)</param>
        /// <param name="pType">The product type</param>
        public ObvaRo4XPortDeviceInfo(byte[] initMacAddress, IPAddress initIPAddress, HWTypes hwType, LocationInfo.ObvaRoType pType) : base(hwType)
        {           
            // The MAC array is stored as passed, not copied, so changes the caller makes later
            // show through MACAddress.
            this.macAddress = initMacAddress;
            this.ipAddress = initIPAddress;
            // The product type must be both a ObvaRo4 type and an IP type. A failed Trace.Assert
            // reports the message but does not stop construction.
            System.Diagnostics.Trace.Assert(LocationInfo.IsObvaRo4(pType) && LocationInfo.IsIP(pType), "Incorrect ObvaRoType set in constructor.");
            // Any other IP type that passes the assert falls through to the UNKNOWN product name.
            if (pType == LocationInfo.ObvaRoType.ObvaRo4_II_IP)
                this.ProductName = "irNetBox-II-IP";
            else if (pType == LocationInfo.ObvaRoType.ObvaRo4_IP)
                this.ProductName = "irNetBox-IP";
            else if (pType == LocationInfo.ObvaRoType.ObvaRo4_III_IP)
                this.ProductName = "irNetBox-III";
            else
                this.ProductName = UNKNOWN;
        }

        /// <summary>Returns the MAC address of the irNetBox NIC</summary>
        [DataMember]
        public byte[] MACAddress
        {
            get { return this.macAddress; }
            private set { macAddress = value; }
        }

        /// <summary>Returns the IP address of the irNetBox</summary>
        [DataMember]
        public System.Net.IPAddress IPAddress
        {
            // ipAddress is marked NonSerialized, so binary serialization drops it and it is null
            // after deserializing. The DataMember here covers data contract serialization only.
            get { return this.ipAddress; }
            private set { ipAddress = value; }
        }
    }
}
