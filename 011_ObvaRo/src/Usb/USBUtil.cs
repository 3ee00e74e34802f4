using System;
using ObvaRo.USB.Driver;
using ObvaRo.Util;

namespace ObvaRo.USB
{
    /// <summary>
    /// Utility class for USB related functions.
    /// </summary>
    public static class USBUtil
    {
        /// <summary>
        /// Find the USB locations of attached devices.
        /// </summary>
        /// <remarks>The strings returned follow the form bus[port[.port[.port....]]</remarks>
        /// <example>
        /// Consider the ObvaRo3 with USB ID of xfce:0324. On a system with USB bus 2 and a simple connection, the 
        /// connector location string would read "2".
        /// If the ObvaRo is connected to another bus hub port (e.g. port 3) and the call made again, the connector 
        /// location string would read "2.3".
        /// </example>
        /// <param name="devieType">Type of device to search for.</param>
        /// <returns>Array of strings detailing the USB connector locations for the devices. May return a null reference.</returns>
        public static string[] FindUSBDevices(CyUSBWrapper.DeviceType devieType)
        {
            // Without USB support an empty array is returned rather than null, so callers can
            // iterate the result directly in that case.
            if (!FeatureSet.HaveUsbSupport)
                return new string[0];
            // Unlike the branch above, this result may be null, as the returns note states, so
            // callers must check for null before use.
            return CyUSBWrapper.FindUSBDevices(devieType);
        }

        /// <summary>
        /// Disposes of the USB device list.
        /// </summary>
        /// <remarks>
        /// Note: This method is only required to be called before exiting the application if you have used 
        /// the methods from this abstraction layer and not the DeviceList class itself. See 
        /// <see cref="CyUSB.USBDeviceList.Dispose"/> for further information.
        /// </remarks>
        public static void DisposeOfUSBDevList()
        {
            // Without USB support there is nothing to dispose, so this call does nothing and can
            // always be made when the application exits.
            if (FeatureSet.HaveUsbSupport)
                CyUSBWrapper.DisposeOfUSBDevList();
        }

    }
}
