using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using ObvaRo.StreamIO;
using ObvaRo.Util;

namespace ObvaRo.USB.Xmos {
    /// <summary>
    /// Implementation of <see cref="IUsb"/> for LibUsbDotNet.
    /// </summary>
    public class LibUsbDotNetWrapper : IUsb {
        /// <summary>
        /// The assembly is looked up next to the executing assembly rather than resolved by the
        /// loader, and every LibUsbDotNet type below is reached by reflection through it.
        /// </summary>
        private const string libUsbDotNetAssemblyName = "LibUsbDotNet.dll";
        private static Assembly libUsbDotNetAssembly;
        /// <summary>
        /// Set once the load succeeds and never reset, so a later Exit does not force a reload.
        /// </summary>
        private static bool libUsbDotNetLoaded = false;
        public event EventHandler<HotPlugHandler.HotPlugEventArgs> PlugEvent;
        protected LibUsbDotNet.LudnMonoLibUsb.MonoUsbDevice usb;
        protected readonly string deviceId;
        private struct UsbDeviceProperties {
            public int deviceAddress;
            public int busNumber;
            public int serialNumber;
            public object monoUsbDevice;
        }

        /// <summary>
        /// Throws on Windows or when the assembly cannot be found; the device object is passed as
        /// object because callers obtain it by reflection.
        /// </summary>
        private LibUsbDotNetWrapper(object usbObj, string deviceId) {
            CheckAndLoadLibUsbDotNet(true);
            if (!libUsbDotNetLoaded)
                throw new Exception(string.Format("Unable to find or load assembly {0}.", libUsbDotNetAssemblyName));
            usb = (LibUsbDotNet.LudnMonoLibUsb.MonoUsbDevice)usbObj;
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Check if LibUsbDotNet assembly has been loaded and if not, try and load it.
        /// Intended to be called by methods that call LibUsbDotNet.
        /// </summary>
        /// <param name="checkPlatform">Check the OS platform to verify that it is suitable for using LibUsbDotNet, raising an exception if not.</param>
        private static void CheckAndLoadLibUsbDotNet(bool checkPlatform = false) {
            // The platform check runs before the loaded check, so even with the assembly loaded, a
            // call that asks for the check still throws on Windows.
            if (checkPlatform && FeatureSet.IsWindows)
                throw new Exception("LibUsbDotNet is not for use on Windows.");
            if (libUsbDotNetLoaded)
                return;
            // Attempt to load LibUsbDotNet from local directory
            string rrghPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // A missing directory or missing file returns silently with libUsbDotNetLoaded left
            // false; callers must test the flag themselves.
            if (rrghPath == null)
                return;
            string path = Path.Combine(rrghPath, libUsbDotNetAssemblyName);
            if (!File.Exists(path))
                return;
            libUsbDotNetAssembly = Assembly.LoadFile(path);
            libUsbDotNetLoaded = true;
        }

        /// <summary>
        /// Clean up by exiting LibUsbDotNet.
        /// </summary>
        public static void Exit() {
            // Does nothing when the assembly was never loaded, so it is harmless to call on
            // Windows.
            if (!libUsbDotNetLoaded)
                return;
            Type usbType = GetLibUsbDotNetType("LibUsbDotNet.UsbDevice");
            MethodInfo mi = usbType.GetMethod("Exit");
            // UsbDevice.Exit is static, so the target is null and no arguments are passed.
            mi.Invoke(null, new object[]{});
        }

        public void Dispose() {
            if (usb != null) {
                usb.Close();
            }
        }

        /// <summary>
        /// Get a LibUsbDotNet type.
        /// </summary>
        /// <param name="typeName">Type name.</param>
        /// <returns>The type.</returns>
        private static Type GetLibUsbDotNetType(string typeName) {
            // Precondition for all reflection here: CheckAndLoadLibUsbDotNet must have succeeded
            // first.
            if (!libUsbDotNetLoaded)
                throw new Exception("LibUsbDotNet has not been loaded.");
            Type type = libUsbDotNetAssembly.GetType(typeName);
            if (type == null)
                throw new ArgumentException(string.Format("Unable to locate type '{0}'.", typeName));
            return type;
        }

        /// <summary>
        /// Find USB ObvaRo devices.
        /// </summary>
        /// <typeparam name="T">Type of Location Info object to return.</typeparam>
        /// <param name="productId">USB device product ID.</param>
        /// <returns>List of devices found.</returns>
        public static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : XmosUsbLocationInfo {
            CheckAndLoadLibUsbDotNet(true);
            if (!libUsbDotNetLoaded)
                throw new Exception(string.Format("Unable to find or load assembly {0}.", libUsbDotNetAssemblyName));
            IList<UsbDeviceProperties> usbDevices = GetUsbDevices(productId);
            List<LocationInfo> devices = new List<LocationInfo>();
            // A TypeInitializationException from the library stops the loop but keeps the devices
            // already added, so the result may be partial.
            try {
                foreach (UsbDeviceProperties device in usbDevices) {
                    // T must have a public constructor taking (int serial, int address, int bus);
                    // Activator fails at run time otherwise.
                    T locInfo = (T)Activator.CreateInstance(typeof(T), device.serialNumber, device.deviceAddress, device.busNumber);
                    devices.Add(locInfo);
                }
            } catch (TypeInitializationException) {
                // This occurs on occasion with the exception being a TypeInitializationException for type 'LibUsbDotNet.LudnMonoLibUsb.MonoUsb.'
                // - no idea why this happens!
                Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, "Unable to connect to USB device", "MODULE");
            }
            return devices;
        }

        /// <summary>
        /// Create a USB device.
        /// </summary>
        /// <param name="locationInfo">Location information.</param>
        /// <param name="productId">USB product ID.</param>
        public static IUsb CreateUsbDevice(XmosUsbLocationInfo locationInfo, ProductDescriptor.ProductId productId) {
            CheckAndLoadLibUsbDotNet(true);
            if (!libUsbDotNetLoaded)
                throw new Exception(string.Format("Unable to find or load assembly {0}.", libUsbDotNetAssemblyName));
            IList<UsbDeviceProperties> usbDevices = GetUsbDevices(productId);
            // UsbDeviceProperties is a struct, so when no serial matches FirstOrDefault yields a
            // default value whose monoUsbDevice is null, which is what the next check relies on.
            UsbDeviceProperties findDevice = usbDevices.FirstOrDefault(d => d.serialNumber == locationInfo.SerialNumber);
            if (findDevice.monoUsbDevice == null)
                throw new Exception("Unable to find USB device with serial number: " + locationInfo.SerialNumber);
            // The deviceId passed here is the literal text "deviceId", so every instance from this
            // back end reports the same id.
            return new LibUsbDotNetWrapper(findDevice.monoUsbDevice, "deviceId");
        }

        /// <summary>
        /// Find USB device attached, using LibUsbDotNet.
        /// </summary>
        /// <param name="productId">USB product ID.</param>
        /// <returns>A list of USB devices found.</returns>
        private static IList<UsbDeviceProperties> GetUsbDevices(ProductDescriptor.ProductId productId) {
            List<UsbDeviceProperties> list = new List<UsbDeviceProperties>();
            Type deviceType = GetLibUsbDotNetType("LibUsbDotNet.UsbDevice");
            PropertyInfo all = deviceType.GetProperty("AllLibUsbDevices");
            PropertyInfo info = deviceType.GetProperty("Info");
            Type monoType = GetLibUsbDotNetType("LibUsbDotNet.LudnMonoLibUsb.MonoUsbDevice");
            PropertyInfo devAdd = monoType.GetProperty("DeviceAddress");
            PropertyInfo busNo = monoType.GetProperty("BusNumber");
            Type regType = GetLibUsbDotNetType("LibUsbDotNet.Main.UsbRegistry");
            PropertyInfo vidProp = regType.GetProperty("Vid");
            PropertyInfo pidProp = regType.GetProperty("Pid");
            PropertyInfo devProp = regType.GetProperty("Device");
            Type infoType = GetLibUsbDotNetType("LibUsbDotNet.Info.UsbDeviceInfo");
            PropertyInfo serial = infoType.GetProperty("SerialString");
            object value = all.GetValue(null);
            var libUsbDevices = value as IEnumerable<object>;
            if (libUsbDevices == null)
                throw new Exception("Unable to create USB device list.");
            foreach (object o in libUsbDevices) {
                int vid = (int)vidProp.GetValue(o);
                int pid = (int)pidProp.GetValue(o);
                // The vendor ID is fixed; only the product ID varies by caller.
                if (vid == XmosUsbDevice.OBVARO_VID && pid == (int)productId) {
                    object dev = devProp.GetValue(o);
                    if (dev == null)
                        continue;
                    object infoObj = info.GetValue(dev);
                    if (infoObj == null)
                        continue;
                    string serialString = serial.GetValue(infoObj) as string;
                    int serialNumber;
                    // On a parse failure the warning is logged but the device is still listed,
                    // with serial number 0, so several unparsable units would all share serial 0.
                    if (!int.TryParse(serialString, out serialNumber)) {
                        Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", serialString), "MODULE");
                    }
                    // The properties are boxed bytes, so they must be unboxed as byte before
                    // widening to int.
                    byte devAddValue = (byte)devAdd.GetValue(dev);
                    byte busNoValue = (byte)busNo.GetValue(dev);
                    list.Add(new UsbDeviceProperties {serialNumber = serialNumber, deviceAddress = devAddValue, busNumber = busNoValue, monoUsbDevice = dev});
                }
            }
            return list;
        }

        public string GetDeviceId() {
            return deviceId;
        }

        /// <summary>
        /// Claim USB interface.
        /// </summary>
        /// <param name="interfaceIndex">Index of interface to claim.</param>
        public void ClaimInterface(int interfaceIndex) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Release USB interface.
        /// </summary>
        /// <param name="interfaceIndex">Index of interface to release.</param>
        public void ReleaseInterface(int interfaceIndex) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Get device descriptor.
        /// </summary>
        /// <returns>The descriptor for the USB device.</returns>
        public libusbK.USB_DEVICE_DESCRIPTOR GetDeviceDescriptor() {
            // The buffer is sized from the managed struct layout, so the request length follows
            // that struct, not a fixed descriptor size.
            int size = Marshal.SizeOf(typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            IntPtr data = Marshal.AllocHGlobal(size);
            int xferred = 0;
            // 0x01 is the USB device descriptor type; a failed read frees the buffer and throws.
            if (!usb.GetDescriptor(0x01, 0, 0, data, size, out xferred)) {
                Marshal.FreeHGlobal(data);
                throw new Exception("Unable to read USB device descriptor.");
            }
            object o = Marshal.PtrToStructure(data, typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            // The unmanaged buffer is freed here or on a failed read; an exception in GetDescriptor
            // or PtrToStructure would leak it.
            Marshal.FreeHGlobal(data);
            return (libusbK.USB_DEVICE_DESCRIPTOR)o;
        }

        /// <summary>
        /// Get string descriptor.
        /// </summary>
        /// <param name="index">String descriptor index.</param>
        /// <returns>The string descriptor's value.</returns>
        public string GetStringDescriptor(byte index) {
            int size = Marshal.SizeOf(typeof(libusbK.USB_STRING_DESCRIPTOR));
            IntPtr data = Marshal.AllocHGlobal(size);
            int xferred = 0;
            // 0x03 is the USB string descriptor type, with language id 0.
            usb.GetDescriptor(0x03, index, 0, data, size, out xferred);
            object o = Marshal.PtrToStructure(data, typeof(libusbK.USB_STRING_DESCRIPTOR));
            Marshal.FreeHGlobal(data);
            var desc = (libusbK.USB_STRING_DESCRIPTOR)o;
            // The first 2 bytes are bLength and bDescriptorType and each character is 2 bytes, so
            // 22 bytes transferred give (22-2)/2 = 10 characters.
            return desc.bString.Substring(0, (xferred-2)/2);
        }

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <param name="data">Data to write.</param>
        /// <returns>True if no error.</returns>
        public bool ControlTransferOut(int command, byte[] data) {
            // Vendor request to the device, host to device, with value and index both 0.
            const byte reqType = (byte)(UsbCtrlFlags.RequestType_Vendor | UsbCtrlFlags.Recipient_Device | UsbCtrlFlags.Direction_Out);
            byte req = (byte) command;
            const int val = 0;
            const int index = 0;
            // Length is cast to short, so data must not exceed 32767 bytes; null data throws here.
            LibUsbDotNet.Main.UsbSetupPacket usp = new LibUsbDotNet.Main.UsbSetupPacket(reqType, req, val, index, (short) data.Length);
            int transf;
            bool res = usb.ControlTransfer(ref usp, data, data.Length, out transf);
            return res;
        }

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <returns>Data read (possibly empty), if no error.</returns>
        public byte[] ControlTransferIn(int command) {
            const byte reqType = (byte)(UsbCtrlFlags.RequestType_Vendor | UsbCtrlFlags.Recipient_Device | UsbCtrlFlags.Direction_In);
            byte req = (byte)command;
            const int val = 0;
            const int index = 0;
            // Replies are capped at 64 bytes; the setup packet still states length 0.
            byte[] data = new byte[64];
            LibUsbDotNet.Main.UsbSetupPacket usp = new LibUsbDotNet.Main.UsbSetupPacket(reqType, req, val, index, 0);
            int transf;
            bool res = usb.ControlTransfer(ref usp, data, data.Length, out transf);
            if (!res) {
                string err = string.Format("Error reading data. Command={0}. Error code={1}", command, Marshal.GetLastWin32Error());
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, err, "USB");
                throw new VendorRequestFailedException(err);
            }
            if (transf > 64)
                throw new VendorRequestFailedException(string.Format("Error reading data. Length of transferred data should not be > 64. Value={0}.", transf));
            // Copies only the bytes actually received, so a zero-length reply yields an empty
            // array.
            byte[] ret = new ArraySegment<byte>(data, 0, transf).ToArray();
            return ret;
        }

        /// <summary>
        /// Reset USB pipe.
        /// </summary>
        /// <param name="pipeNumber">Pipe number.</param>
        public void ResetPipe(int pipeNumber) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reset USB device.
        /// </summary>
        public void ResetDevice() {
            throw new NotImplementedException();
        }
    }
}
