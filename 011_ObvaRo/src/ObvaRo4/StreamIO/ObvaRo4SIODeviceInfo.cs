using System;

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>
    /// Class wrapping a device descriptor of a ObvaRo4 connecting to the computer via a Stream IO interface
    /// Instance of this class uniquely describes a discovered ObvaRo4.
    /// </summary>
    [Serializable]
    public abstract class ObvaRo4SIODeviceInfo : DeviceInfo
    {
        /// <summary>The unique serial number of the device</summary>
        protected byte[] serialNo;
        /// <summary>The firmware version</summary>
        protected Util.VersionInfo productVersion;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="hwType">The type of hw device (ObvaRo/USB/Audio etc)</param>
        public ObvaRo4SIODeviceInfo(HWTypes hwType) : base(hwType) { }

        /// <summary>Returns the unique serial number of the device</summary>
        public byte[] SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        /// <summary>Returns the firmware version</summary>
        public Util.VersionInfo ProductVersion
        {
            get { return productVersion; }
            set { productVersion = value; }
        }

        /// <summary>Utility function which returns a hex-formatted string representation of the unique serial number of the device.</summary>
        public string SerialNumberAsString()
        {
            // Each byte is written as hex and joined with dashes, so three bytes give "XX-XX-XX"
            // with two dashes. The last byte is appended after the loop so no dash trails.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // An empty SerialNo skips this loop, and the read of index Length - 1 below then
            // throws. A null SerialNo throws here.
            for (int i = 0; i < this.SerialNo.Length - 1; i++) {
                sb.Append(ObvaRo.Util.FormatConversion.UintToHexString(this.SerialNo[i]) + "-");
            }
            sb.Append(ObvaRo.Util.FormatConversion.UintToHexString(this.SerialNo[this.SerialNo.Length - 1]));
            return sb.ToString();
        }

        /// <summary>
        /// Utility function to return a string representation of the device
        /// </summary>
        public override string ToString()
        {
            // ProductName and Company come from the base class. A null productVersion gives empty
            // brackets here rather than an exception.
            return this.ProductName + " (" + this.productVersion + ") from " + this.Company;                
        }

    }// end of class
}// end of namespace
