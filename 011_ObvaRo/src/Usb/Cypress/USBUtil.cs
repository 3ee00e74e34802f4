#region Using directives

using ObvaRo.Util;
using ObvaRo.USB.Cypress.Driver;

#endregion


namespace ObvaRo.USB.Cypress{
	public static class USBUtil{
        // Find a device with a given friendly name
        public static string[] FindUSBDevices( CyUSBWrapper.DeviceType deviceType){
            // This driver exists only on Windows. Elsewhere an empty list is returned instead of
            // calling into it.
            if (!FeatureSet.IsWindows) {
                return new string[0];
            }
            return CyUSBWrapper.FindUSBDevices(deviceType);
        }

        // Deletes linked list of device objects and frees associated memory...
        public static void DisposeOfUSBDevList(){
            if (FeatureSet.IsWindows) {
                CyUSBWrapper.DisposeOfUSBDevList();
            }
        }

	} // End class USBUtil
}
