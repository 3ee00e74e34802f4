/*
 * Wraps Cypress device enumeration in a Windows check: elsewhere, FindUSBDevices returns an empty
 * array and DisposeOfUSBDevList does nothing, so callers need no platform test.
 */
using ObvaRo.USB.Windows.Cypress.Driver;
using ObvaRo.Util;

namespace ObvaRo.USB.Windows.Cypress
{
    public static class USBUtil
    {
        public static string[] FindUSBDevices(CyUSBWrapper.DeviceType deviceType)
        {
            if (!FeatureSet.IsWindows) return new string[] { };
            return CyUSBWrapper.FindUSBDevices(deviceType);
        }

        public static void DisposeOfUSBDevList()
        {
            if (FeatureSet.IsWindows) CyUSBWrapper.DisposeOfUSBDevList();
        }
    }
}
