/*
 * Finds and opens USB devices through libusb. Init creates the libusb context that every later
 * call needs; without it, searches return an empty list. DoUsbSearch walks libusb's device list
 * and keeps only devices with the ObvaRo vendor ID. It opens each one and reads its string
 * descriptors into a LibUsbDeviceInfo that holds the opened handle. FindUsbDevices closes all
 * those handles and returns only the info. CreateUsbDevice hands the handle of the one device with
 * the wanted serial number to a LibUsbWrapper and closes the rest.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObvaRo.Util;

namespace ObvaRo.Usb.LibUsb
{
    /// <summary>
    /// LibUsb version of UsbDeviceFactory
    /// </summary>
    public class LibUsbDeviceFactory : UsbDeviceFactory
    {
        internal const string traceCat = "LIBUSB";

        /// <summary>
        /// The libusb context is made by Init and freed in Dispose, and stays null until Init
        /// succeeds.
        /// </summary>
        private LibUsbContextHandle context;

        internal LibUsbDeviceFactory()
        {
        }

        /// <summary>
        /// Returns this so that creation and Init can be chained. A failed libusb init and a
        /// missing native libusb library both end in LibUsbException; for the missing library, the
        /// DllNotFoundException is kept as the inner exception.
        /// </summary>
        public override UsbDeviceFactory Init()
        {
            try
            {
                LibUsbImports.LibUsbError result = LibUsbImports.Init(out context);
                if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
                {
                    throw new LibUsbException(string.Format("Error init'ing LibUsb. {0}", result));
                }

                // Sets libusb's own logging for this context to the info level.
                LibUsbImports.SetDebug(context, (int)LibUsbImports.LibUsbLogLevel.LIBUSB_LOG_LEVEL_INFO);

                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsb context init'd.", traceCat);
            }
            catch (DllNotFoundException ex)
            {
                throw new LibUsbException("Is libusb installed?", ex);
            }

            return this;
        }

        /// <summary>
        /// False before Init has set the context, or when its handle is invalid; DoUsbSearch then
        /// finds nothing instead of calling libusb.
        /// </summary>
        private bool IsContextValid => context != null && !context.IsInvalid;

        /// <summary>
        /// The context is released after the base class has been disposed.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            context?.Dispose();
        }

        /// <summary>
        /// Created on the first call, bound to this context, and reused after that.
        /// </summary>
        protected override UsbHotPlugHandler GetUsbHotplugHandler() => usbHotplugHandler ??= new LibUsbHotPlugHandler(context);

        private IList<LibUsbDeviceInfo> DoUsbSearch()
        {
            var devicesFound = new List<LibUsbDeviceInfo>();

            if (!IsContextValid)
            {
                return devicesFound;
            }

            // Returns the number of devices, or a negative libusb error code; on success, devices
            // points to a native array of device pointers.
            int devicesCount = LibUsbImports.GetDeviceList(context, out IntPtr devices);
            if (devicesCount < 0)
            {
                throw new LibUsbException("Unable to get device list");
            }

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Found a total of {devicesCount} USB devices.", traceCat);

            DeviceDescriptor descriptor = new DeviceDescriptor();

            int deviceCountToCheck = 0;
            IntPtr devicePtr;
            // The array ends with a null pointer, so the loop reads one pointer at a time, each
            // IntPtr.Size bytes apart, until it meets that null. With three devices it reads
            // offsets 0, 1 and 2 times IntPtr.Size, and stops at the fourth.
            while ((devicePtr = Marshal.ReadIntPtr(devices, IntPtr.Size * deviceCountToCheck++)) != IntPtr.Zero)
            {
                LibUsbImports.LibUsbError result;

                result = LibUsbImports.GetDeviceDescriptor(devicePtr, ref descriptor);
                // A failure here, or in Open below, ends the whole search with an exception.
                if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
                {
                    throw new LibUsbException("Error reading device descriptor.", result);
                }

                // Devices of other vendors are skipped without being opened.
                if (descriptor.vendorId != UsbDeviceInfo.OBVARO_VID)
                {
                    continue;
                }

                byte portNumber = LibUsbImports.GetPortNumber(devicePtr);
                byte busNumber = LibUsbImports.GetBusNumber(devicePtr);

                // The opened handle passes into the LibUsbDeviceInfo, and whoever receives that
                // info is the one to dispose it.
                result = LibUsbImports.Open(devicePtr, out LibUsbDeviceHandle deviceHandle);
                if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
                {
                    throw new LibUsbException("Error opening device.", result);
                }


                // The serial number string is turned into an int here. That number is the key
                // CreateUsbDevice and the wrapper's hot-plug handler use to match devices.
                int serialNumber = DeviceInfo.CheckAndConvertSerialNumber(
                    GetStringDescriptor(deviceHandle, descriptor.iSerialNumber), false);

                var productId = (ProductDescriptor.ProductId)descriptor.productId;



                string name = GetGlobalName(deviceHandle);

                // The instance id is built from the port and bus numbers read above.
                var newUsbInfo = new LibUsbDeviceInfo(deviceHandle,
                    GetStringDescriptor(deviceHandle, descriptor.iManufacturer),
                    GetStringDescriptor(deviceHandle, descriptor.iProduct),
                    serialNumber,
                    descriptor.vendorId,
                    productId,
                    CreateInstanceId(portNumber, busNumber),
                    GetDeviceVersion(productId, descriptor.bcdDevice),
                    name);
                
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Have found USB device '{productId}' - {serialNumber}. Name = '{name}'.", traceCat);

                devicesFound.Add(newUsbInfo);
            }

            // With its second argument set, libusb drops the list's references to the devices as
            // it frees the list.
            LibUsbImports.FreeDeviceList(devices, 1);

            return devicesFound;
        }

        public override IList<UsbDeviceInfo> FindUsbDevices()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindUsbDevices()", traceCat);

            var returnedList = DoUsbSearch();

            // Only the descriptive data is returned, so each handle opened by the search is closed
            // here; the returned infos still hold their closed handles.
            foreach (var f in returnedList)
            {
                f.UsbDeviceHandle.Dispose();
            }

            return returnedList.Cast<UsbDeviceInfo>().ToList();
        }

        public override UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "CreateUsbDevice()", traceCat);

            var devices = DoUsbSearch();
            // The first device with the wanted serial number stays open and its handle goes to the
            // wrapper, while every device with another serial number is closed.
            var foundDevice = devices.FirstOrDefault(d => d.SerialNumber == locationInfo.SerialNumber);
            
            foreach (var other in devices.Where(d => d.SerialNumber != locationInfo.SerialNumber))
            {
                other.Dispose();
            }
            
            if (foundDevice == null)
            {
                // Not finding the device gives a plain Exception, not a LibUsbException.
                throw new Exception($"Unable to find USB device with serial number: {locationInfo.SerialNumber}");
            }

            return new LibUsbWrapper(foundDevice, (LibUsbHotPlugHandler)UsbHotplugHandler);
        }

        /// <summary>
        /// Reads into a zeroed 64-byte buffer, and a negative length is a libusb error code that
        /// throws. The whole buffer is decoded; since the unused bytes are still zero, Trim removes
        /// them along with spaces at either end.
        /// </summary>
        internal static string GetStringDescriptor(LibUsbDeviceHandle handle, byte index)
        {
            byte[] descriptor = new byte[64];
            int length = LibUsbImports.GetStringDescriptor(handle, index, descriptor, descriptor.Length);

            if (length < 0)
            {
                throw new LibUsbException($"Error reading descriptor {index}.", (LibUsbImports.LibUsbError)length);
            }

            return Encoding.ASCII.GetString(descriptor).Trim('\0', ' ');
        }

        /// <summary>
        /// Reads the string descriptor at index 6 the same way as GetStringDescriptor, but a failed
        /// or empty read gives an empty name instead of an exception.
        /// </summary>
        private string GetGlobalName(LibUsbDeviceHandle handle)
        {
            byte[] descriptor = new byte[64];
            int length = LibUsbImports.GetStringDescriptor(handle, 6, descriptor, descriptor.Length);

            string name = "";
            if (length > 0)
            {
                name = Encoding.ASCII.GetString(descriptor).Trim('\0', ' ');
            }

            return name;

        }
        
        /// <summary>
        /// For example, CreateInstanceId(3, 1) gives "rrdev-3:1".
        /// </summary>
        internal static string CreateInstanceId(byte busNumber, byte deviceAddress) => $"rrdev-{busNumber}:{deviceAddress}";

    }
}
