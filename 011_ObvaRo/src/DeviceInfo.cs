#region --- Using directives ---

using System;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ObvaRo.ObvaRo3;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ObvaRo.Util;

#endregion

namespace ObvaRo {
    /// <summary>
    /// Holds a generic host address - IP or serial port.
    /// </summary>
    [Serializable]
    [KnownType(typeof(ObvaRo.Usb.UsbDeviceInfo))]
    [KnownType(typeof(ObvaRo.ObvaRo4.StreamIO.IP.ObvaRo4IpDeviceInfo))]
    [XmlInclude(typeof(ObvaRo.Usb.UsbDeviceInfo))]
    [XmlInclude(typeof(ObvaRo.ObvaRo4.StreamIO.IP.ObvaRo4IpDeviceInfo))]
    public abstract class DeviceInfo {

        /// <summary>
        /// The default serial number.
        /// </summary>
        public const int DEFAULT_SER_NO = 0;

        /// <summary>
        /// The clock freq used on the AN2135SC (most) microcontrollers.
        /// </summary>
        public const int CLK_AN21XX = 24000000; //24 MHz 
        /// <summary>
        /// The clock freq used on the AT91SAM9XE microcontrollers.
        /// </summary>
        public const int CLK_CY7C64XX = 48000000; // 48 MHz
        /// <summary>
        /// The number of master clk cycles per count on the AN2135SC microcontrollers.
        /// </summary>
        public const int CLK_PER_COUNT = 12;

        #region -- RR registry keys --
        public const string UNKNOWN = "Unknown";

        #endregion

        public enum MicroTypeEnum {
            UNKNOWN = 0,
            EZUSB = 1,
            EZUSB_FX1 = 2,
            XS1G04 = 3,
            XS1L16 = 4,
            XS1U8 = 5,
            XS1L4 = 6,
            TM4C123 = 7,
            XS1U12_L6 = 8,
            TI_CC2533 = 9,
            RP2040 = 10,
            Pic16F877 = 11,
            Pic24F256 = 12,
        }

        private MicroTypeEnum microType;


        /// <summary>
        /// Constructor with reasonable defaults.
        /// </summary>
        protected DeviceInfo() : this(MicroTypeEnum.EZUSB) { }

        /// <summary>
        /// MicroType is set before An21CompatibilityMode, and the mode starts on, so ClkFreq
        /// reports 24 MHz whatever the micro until a caller clears it.
        /// </summary>
        protected DeviceInfo(MicroTypeEnum microType) {
            Company = "ObvaRo Ltd.";
            MicroType = microType;
            An21CompatibilityMode = true;
        }

        #region --- Utility functions ---
        /// <summary>
        /// The USB or ObvaRo4 It port product name.
        /// </summary>
        public string ProductName { get; protected set; }

        /// <summary>
        /// The company that owns the product.
        /// </summary>
        public string Company { get; protected set; }

        public ProductDescriptor ProductDescriptor { get; protected set; }

        /// <summary>
        /// The serial number used by the ObvaRo.
        /// Only outputted by the consumer versions of the ObvaRo.
        /// </summary>
        public int SerialNumber { get; set; }

        /// <summary>
        /// The ObvaRo Micro SW - AN/CY parse serial number differently.
        /// </summary>
        public MicroTypeEnum MicroType {
            get { return microType; }
            protected set {
                microType = value;
                // Only EZUSB gets 24 MHz; every other micro, UNKNOWN included, gets 48 MHz.
                // ClkPerCount is 12 either way, so one count lasts 0.5 µs at 24 MHz and 0.25 µs at
                // 48 MHz.
                if (microType == MicroTypeEnum.EZUSB) {
                    clk = CLK_AN21XX;
                    ClkPerCount = CLK_PER_COUNT;
                } else {
                    clk = CLK_CY7C64XX;
                    ClkPerCount = CLK_PER_COUNT;
                }
            }
        }
        protected int clk;
        public int ClkFreq {
            get {
                // While compatibility mode is on, the clock chosen by MicroType is ignored.
                if (An21CompatibilityMode == false) {
                    return clk;
                } else {
                    return CLK_AN21XX;
                }
            }
        }
        public int ClkPerCount {
            get;
            protected set;
        }

        public bool An21CompatibilityMode {
            get;
            set;
        }



        #endregion

        /// <summary>
        /// Returns 0 for null, empty or unparseable text, so a failed parse cannot be told apart
        /// from a real serial number 0.
        /// </summary>
        public static int CheckAndConvertSerialNumber(string serialNumber, bool hex) {
            if (string.IsNullOrEmpty(serialNumber)) {
                return DEFAULT_SER_NO;
            }
            // HexNumber takes bare digits with no "0x" prefix, and "FFFFFFFF" parses to -1.
            // Integer rejects values beyond Int32 range, which then fall back to the default.
            System.Globalization.NumberStyles style = (hex) ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer;
            int ser;
            // A null format provider means the current culture.
            if (Int32.TryParse(serialNumber, style, null, out ser)) {
                return ser;
            }
            Trace.WriteLineIf(RRTrace.sdkTraceSwitch.TraceError, "Invalid serial number '" + serialNumber + "' so setting to default.", "RR_SDK");
            return DEFAULT_SER_NO;
        }
    }
}
