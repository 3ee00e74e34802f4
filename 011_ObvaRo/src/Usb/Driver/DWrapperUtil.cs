/*
 * Routes a device-name check by prefix: the ObvaRo prefix is tested first and goes to CyUSBWrapper
 * with true, the CyDev prefix goes there with false, and any other name goes to DriverWrapperI.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.USB.Driver {
    [ComVisible(false)]
    public class DWrapperUtil {
        public static void CheckDevice(string deviceName) {
            if (deviceName.StartsWith(CyUSBNETWrapper.OBVARO_II_NAME))
                CyUSBWrapper.CheckDevice(deviceName, true);

            else if (deviceName.StartsWith(CyUSBNETWrapper.CYDEV_NAME))
                CyUSBWrapper.CheckDevice(deviceName, false);

            else
                DriverWrapperI.CheckDevice(deviceName);
        }
    }
}
