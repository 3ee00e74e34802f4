using System;
using ObvaRo.Util;
using ObvaRo.Usb.Windows.Cypress.Driver;

namespace ObvaRo.Usb.Windows.Cypress
{
    public static class USBUtil
    {
        /// <summary>
        /// Find devices marked with a Cypress VendorID and DeviceID.
        /// </summary>
        /// <returns>Array of Cypress USB devices found.</returns>
        public static string[] FindUSBDevices(CyUSBWrapper.DeviceType deviceType)
        {
            // Off Windows there is no driver to ask, so an empty list stands for "no devices".
            if(!FeatureSet.IsWindows)
            {
                return Array.Empty<string>();
            }

            return CyUSBWrapper.FindUSBDevices(deviceType);
        }

        /// <summary>
        /// Does nothing off Windows, matching FindUSBDevices, so callers can call it on any
        /// platform.
        /// </summary>
        public static void DisposeOfUSBDevList()
        {
            if(FeatureSet.IsWindows)
                CyUSBWrapper.DisposeOfUSBDevList();
        }
    }
}
