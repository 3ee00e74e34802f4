/*
 * Finds attached ObvaRo4 units by USB product id, hands out one shared object per device name from
 * the instances cache, and sends vendor requests to the device over endpoint 0. Each request holds
 * the endPoint0 mutex for the whole transfer and releases it in a finally block, so callers on
 * different threads take turns. Any driver error is rethrown as VendorRequestFailedException with
 * the original as inner exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using ObvaRo.USB.Windows.Cypress;
using ObvaRo.USB;
using ObvaRo.USB.Windows.Cypress.Driver;

namespace ObvaRo.ObvaRo4.USB {
    [ComVisible(false)]
    public class ObvaRo4RawUSB : RrCypressFirmwareDevice {
        private const int VR_RR4_TEST = 0xB0;
        private const int VR_RR4_FW_VERSION = 0xB1;


        /// <summary>
        /// Protected so callers go through GetInstance, which keeps the instances cache to one
        /// object per name.
        /// </summary>
        protected ObvaRo4RawUSB(string devName)
            : base(devName) {
        }

        public static LocationInfo[] FindRawObvaRo4s() {
            List<LocationInfo> locInfos = new List<LocationInfo>();
            // Each candidate is opened as a plain USBDevice only to read its product descriptor.
            foreach (string devName in USBUtil.FindUSBDevices(CyUSBWrapper.DeviceType.ObvaRo)) {
                USBDevice dev = new USBDevice(devName);
                UsbDeviceInfo ui = dev.DeviceInformation;
                // Only the ObvaRo4 and ObvaRo4_II product ids count. If none are found, the
                // result is an empty array.
                if (ui.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4 || ui.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4_II) {
                    locInfos.Add(new ObvaRo4USBLocationInfo(devName));
                }
            }

            return locInfos.ToArray();
        }

        public static ObvaRo4RawUSB GetInstance(string devName) {
            if (devName == null)
                return null;

            if (instances.ContainsKey(devName)) {
                USBDevice dev = instances[devName];

                // A cached entry of another device class under the same name is dropped and
                // replaced, so each name maps to exactly one shared ObvaRo4RawUSB.
                if (dev is ObvaRo4RawUSB)
                    return (ObvaRo4RawUSB)dev;
                instances.Remove(devName);
            }

            ObvaRo4RawUSB newDevice = new ObvaRo4RawUSB(devName);
            instances.Add(devName, newDevice);
            return newDevice;
        }

        public String FirmwareVersion {
            get {
                byte[] data;
                try {
                    endPoint0.WaitOne();
                    // Asks for up to 64 bytes; data may come back shorter.
                    data = driver.VendorRequestIn(VR_RR4_FW_VERSION, 0, 0, 64);
                } catch (Exception ex) {
                    throw new VendorRequestFailedException("Error sending vendor request (VR_RR4_FW_VERSION): " + ex.Message, ex);
                }
                finally {
                    endPoint0.ReleaseMutex();
                }

                // The reply is read as NUL-terminated ASCII: length stops at the first zero byte,
                // or spans the whole buffer if there is none. For example, bytes '1', '.', '2', 0
                // give "1.2".
                byte[] RespBufferTemp = new byte[data.Length];
                data.CopyTo(RespBufferTemp, 0);
                int length = 0;
                for (length = 0; length < data.Length; length++) {
                    if (RespBufferTemp[length] == 0)
                        break;
                }

                return new String(System.Text.ASCIIEncoding.ASCII.GetChars(RespBufferTemp)).Substring(0, length);
            }
        }

        public void Test() {
            try {
                endPoint0.WaitOne();
                // The one-byte reply is thrown away; success just means the request raised no
                // exception.
                driver.VendorRequestIn(VR_RR4_TEST, 0, 0, 1);
                return;
            } catch (Exception ex) {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR4_TEST): " + ex.Message, ex);
            } finally {
                endPoint0.ReleaseMutex();
            }

        }
    }
}
