/*
 * Finds and opens devices with the project's vendor id through the libusbK library on Windows. A
 * search lists the matching devices, opens each one and reads its device descriptor and string
 * descriptors into a LibUsbKDeviceInfo that keeps the open handle. FindUsbDevices frees all the
 * handles, since it only needs the data. CreateUsbDevice keeps the handle of the device whose
 * serial number matches, disposes the rest and wraps the kept one in a LibUsbKWrapper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ObvaRo.Usb.Windows.LibUsbK
{
    public class LibUsbKDeviceFactory : UsbDeviceFactory
    {
        public const string traceCat = "LIBUSBK";

        internal LibUsbKDeviceFactory() { }
        
        public override UsbDeviceFactory Init() => this;
        
        /// <summary>
        /// Empty override: the base Dispose is not called, so this factory does not dispose its
        /// hot-plug handler.
        /// </summary>
        public override void Dispose() { }

        /// <summary>
        /// Created on first request and then reused; the shared handler instance comes from
        /// LibUsbKHotPlugHandler.Instance.
        /// </summary>
        protected override UsbHotPlugHandler GetUsbHotplugHandler() => usbHotplugHandler ?? (usbHotplugHandler = LibUsbKHotPlugHandler.Instance);

        private IList<LibUsbKDeviceInfo> DoUsbSearch()
        {
            var devices = new List<LibUsbKDeviceInfo>();

            // Matches device ids starting with the vendor id in four upper-case hex digits; 0x112A
            // gives "USB\VID_112A*".
            var pattern = new libusbK.KLST_PATTERN_MATCH {
                DeviceID = $@"USB\VID_{UsbDeviceInfo.OBVARO_VID:X4}*"
            };

            libusbK.LstK list;
            try {
                list = new libusbK.LstK(libusbK.KLST_FLAG.NONE, ref pattern);
            }
            catch (TypeInitializationException e) {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, e.Message, traceCat);
                return devices;
            }

            try {
                while (list.MoveNext(out libusbK.KLST_DEVINFO_HANDLE pInfo)) {
                
                    // The handle opened here stays open in the returned device info, so the caller
                    // must free or dispose it.
                    var k = new libusbK.UsbK(pInfo);

#region get device descriptor
                    var deviceDescriptor = GetDeviceDescriptor(k);
#endregion

#region get string descriptors
                    var company = GetStringDescriptor(k, deviceDescriptor.iManufacturer);

                    var productName = GetStringDescriptor(k, deviceDescriptor.iProduct);

                    // The serial string descriptor is turned into an int by
                    // CheckAndConvertSerialNumber.
                    var serialNumber = DeviceInfo.CheckAndConvertSerialNumber(GetStringDescriptor(k, deviceDescriptor.iSerialNumber), false);

                    var globalName = GetGlobalName(k);
                    var factoryFlag = GetFactoryFlag(k);
#endregion

                    var pid = (ProductDescriptor.ProductId)deviceDescriptor.idProduct;
                    var usbDeviceInfo = new LibUsbKDeviceInfo(k, company, productName, serialNumber, deviceDescriptor.idVendor,
                        pid, pInfo.DeviceID, GetDeviceVersion(pid, deviceDescriptor.bcdDevice), globalName);
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Have found USB device '{productName}' - {serialNumber}. Name = '{globalName}'.", traceCat);
                    devices.Add(usbDeviceInfo);
                }
            }
            catch (Exception e) {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, e.Message, traceCat);
                // Errors are traced and rethrown; the finally block still frees the device list.
                throw;
            }
            finally {
                list.Free();
            }
            return devices;
        }

        public override IList<UsbDeviceInfo> FindUsbDevices()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindUsbDevices()", traceCat);
#region find devices
            var devices = DoUsbSearch();
            foreach (var d in devices) {
                // Only the descriptor data is needed here, so every handle opened by the search is
                // freed.
                d.UsbDevice.Free();
            }
#endregion

            return devices.Cast<UsbDeviceInfo>().ToList();
        }

        public override UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "CreateUsbDevice()", traceCat);

            var devices = DoUsbSearch();
            // The first device whose serial number matches is kept, and its open handle is passed
            // to the wrapper.
            var found = devices.FirstOrDefault(d => d.SerialNumber == locationInfo.SerialNumber);
            foreach (var d in devices.Where(d => d.SerialNumber != locationInfo.SerialNumber)) {
                // Devices with other serial numbers are disposed, which frees and disposes their
                // handles.
                d.Dispose();
            }

            if (found == null) {
                // Thrown after the other devices are disposed, so no handle from the search is
                // left open for them.
                throw new Exception($"Unable to find USB device with serial number: {locationInfo.SerialNumber}");
            }
            
            return new LibUsbKWrapper(found);
        }

        private libusbK.USB_DEVICE_DESCRIPTOR GetDeviceDescriptor(libusbK.UsbK usbDevice)
        {
            // Reads the device descriptor into an unmanaged buffer the size of the struct and
            // copies it into a managed struct. The number of bytes transferred is not checked.
            var size = Marshal.SizeOf(typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            var ptr = Marshal.AllocHGlobal(size);
            usbDevice.GetDescriptor((byte)libusbK.USB_DESCRIPTOR_TYPE.DEVICE, 0, 0, ptr, size, out int _);
            var descriptor =
                (libusbK.USB_DEVICE_DESCRIPTOR)Marshal.PtrToStructure(ptr, typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            Marshal.FreeHGlobal(ptr);
            return descriptor;
        }

        private string GetStringDescriptor(libusbK.UsbK usbDevice, byte index)
        {
            var size = Marshal.SizeOf(typeof(libusbK.USB_STRING_DESCRIPTOR));
            var ptr = Marshal.AllocHGlobal(size);
            usbDevice.GetDescriptor((byte)libusbK.USB_DESCRIPTOR_TYPE.STRING, index, 0, ptr,
                size, out int lengthTransferred);
            var descriptor =
                (libusbK.USB_STRING_DESCRIPTOR)Marshal.PtrToStructure(ptr,
                    typeof(libusbK.USB_STRING_DESCRIPTOR));
            Marshal.FreeHGlobal(ptr);

            // A string descriptor has a two-byte header followed by UTF-16 characters, so the
            // character count is (length - 2) / 2; 18 bytes give 8 characters. Nothing transferred
            // gives an empty string, and padding NULs and spaces are trimmed.
            var s = lengthTransferred == 0 ? "" : descriptor.bString.Substring(0, (lengthTransferred - 2) / 2).Trim('\0', ' ');

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceVerbose, $"Have string descriptor {index}: '{s}'", traceCat);

            return s;
        }

        private string GetGlobalName(libusbK.UsbK usbDevice)
        {
            var buffer = new byte[50];
            // Reads string descriptor index 6 into a fixed 50-byte buffer.
            usbDevice.GetDescriptor((byte)libusbK.USB_DESCRIPTOR_TYPE.STRING, 6, 0, buffer, buffer.Length,  out int lengthTransferred);
            string globalName = "";
            if (lengthTransferred > 0) {
                // Skips the two header bytes and decodes the other 48 bytes as UTF-16, up to 24
                // characters; the unused zero bytes become NULs that are trimmed off.
                globalName = Encoding.Unicode.GetString(buffer.Skip(2).ToArray()).Trim('\0', ' ');
            }

            return globalName;
        }
        
        private bool GetFactoryFlag(libusbK.UsbK usbDevice)
        {
            var buffer = new byte[50];
            bool flag = false;
            // Requests descriptor type 64 and treats the byte at offset 2 as the flag. Any
            // non-zero byte gives true, and nothing transferred gives false.
            usbDevice.GetDescriptor(64, 0, 0, buffer, buffer.Length,  out int lengthTransferred);
            if (lengthTransferred > 0) {
                flag = buffer[2] != 0;
            }

            return flag;
        }
    }
}
