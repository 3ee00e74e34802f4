using System;
using System.Runtime.InteropServices;

namespace ObvaRo.Util
{
    /// <summary>
    /// Class containing major and minor version information taken from the device version command.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public struct VersionInfo
    {
        /// <summary>
        /// The integral part of the version value.
        /// </summary>
        public uint major;

        /// <summary>
        /// The decimal part of the version value.
        /// </summary>
        public uint minor;

        /// <summary>
        /// Constructor for the version information class.
        /// </summary>
        /// <param name="initMajor">The integral part of the version value.</param>
        /// <param name="initMinor">The decimcal part of the version value.</param>
        public VersionInfo(uint initMajor, uint initMinor)
        {
            // Being a struct, a default VersionInfo has major and minor both zero and prints as
            // "0.0".
            major = initMajor;
            minor = initMinor;
        }

        /// <summary>
        /// Integer value for the major part of firmware version number. Use read-only.
        /// </summary>
        public uint Major
        {
            get
            {
                return major;
            }
        }

        /// <summary>
        ///  Integer value for the minor part of firmware version number. Use read-only.
        /// </summary>
        public uint Minor
        {
            get
            {
                return minor;
            }
        }

        /// <summary>
        /// Returns a string version of the firmware version info in the form major.minor
        /// </summary>
        /// <returns>firmware version string</returns>
        public override string ToString()
        {
            // The minor part is printed as a plain integer, so 1 and 10 give "1.1" and "1.10",
            // which are different versions even though they read like equal decimals.
            return this.major + "." + this.minor;
        }

    }
}
