/*
 * Implements IUsb over libusbK for devices with the ObvaRo vendor ID and a given product ID. The
 * static FindDevices lists matching devices. It opens each one briefly to read a product string
 * and a mode flag, and gives each one a per-product device number that stays the same for its
 * serial number. CreateUsbDevice opens the device whose serial number matches and wraps it with
 * its device ID. Each wrapper subscribes to the shared HotPlugHandler and swaps its handle when
 * that device ID is removed or arrives again. While the device is removed, the descriptor,
 * transfer and reset methods throw UsbDeviceUnpluggedException. Dispose frees the handle and
 * unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ObvaRo.StreamIO;
using ObvaRo.Util;

namespace ObvaRo.USB.Xmos {
    /// <summary>
    /// Implementation of <see cref="IUsb"/> for LibUsbK.
    /// </summary>
    public class LibUsbKWrapper : IUsb {
        /// <summary>
        /// Replaced by the hot-plug handler when the device arrives, and set to null on removal or
        /// Dispose.
        /// </summary>
        protected libusbK.UsbK usb;
        protected readonly string deviceId;
        public event EventHandler<HotPlugHandler.HotPlugEventArgs> PlugEvent;
        /// <summary>
        /// Set on a removal event and cleared on arrival. The descriptor, transfer and reset
        /// methods check it; ClaimInterface and ReleaseInterface do not.
        /// </summary>
        private bool usbUnplugged;
        /// <summary>
        /// Shared by every instance and caller, with one entry per product ID; all access goes
        /// through deviceNumbersLock.
        /// </summary>
        private static readonly IList<DeviceNumberList> deviceNumberList = new List<DeviceNumberList>();
        private static readonly object deviceNumbersLock = new object();
        /// <summary>
        /// List of device numbers/serial numbers found.
        /// </summary>
        private class DeviceNumberList {
            public int Pid { get; set; }
            /// <summary>
            /// Maps serial number to device number, starting at 1.
            /// </summary>
            public IDictionary<int, int> DeviceNumbers;
        }

        private LibUsbKWrapper(libusbK.UsbK usb, string deviceId) {
            this.usb = usb;
            this.deviceId = deviceId;
            // Undone in Dispose; without that, the shared handler would keep this instance
            // reachable and keep calling it.
            HotPlugHandler.Instance.DevicePlugEvent += HotPlugEventHandler;
        }

        /// <summary>
        /// Clean up by freeing the USB device.
        /// </summary>
        public static void Exit() {
            // Disposes the process-wide HotPlugHandler instance that every wrapper subscribes to,
            // not just this wrapper's handle.
            HotPlugHandler.Instance.Dispose();
        }

        private void HotPlugEventHandler(object sender, HotPlugHandler.HotPlugEventArgs hotPlugEventArgs) {
            libusbK.KLST_DEVINFO_HANDLE decInfo = hotPlugEventArgs.deviceInfoK;
            // Events for other devices are ignored; matching is on the device ID string stored
            // when the wrapper was created.
            if (!deviceId.Equals(decInfo.DeviceID))
                return;
            if (hotPlugEventArgs.eventType == HotPlugHandler.HotPlugEventEnum.Arrival) {
                // The old handle, if any, is freed before a new one is opened from the event's
                // device info, so the same wrapper keeps working after a replug.
                if (usb != null)
                    usb.Free();
                usb = new libusbK.UsbK(decInfo);
                usbUnplugged = false;
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Created new USB device: '{0}' - {1}", decInfo.DeviceDesc, hotPlugEventArgs.deviceInfoK.DeviceID), "USB");
                // Raised after the new handle and cleared flag are in place, so listeners can use
                // the device straight away.
                if (PlugEvent != null)
                    PlugEvent(this, hotPlugEventArgs);
            } else if (hotPlugEventArgs.eventType == HotPlugHandler.HotPlugEventEnum.Removed) {
                // Set before listeners are told, so any call they make is rejected with
                // UsbDeviceUnpluggedException; the handle is freed only after they return.
                usbUnplugged = true;
                if (PlugEvent != null)
                    PlugEvent(this, hotPlugEventArgs);
                usb.Free();
                usb = null;
            }
        }

        /// <summary>
        /// Find USB ObvaRo devices.
        /// </summary>
        /// <typeparam name="T">Type of Location Info object to return.</typeparam>
        /// <param name="productId">USB device product ID.</param>
        /// <returns>List of devices found.</returns>
        public static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : XmosUsbLocationInfo {
            List<LocationInfo> devices = new List<LocationInfo>();

            // Four-digit uppercase hex with a trailing wildcard; a product ID of 0xA1 gives
            // "PID_00A1" followed by anything.
            libusbK.KLST_PATTERN_MATCH pat = new libusbK.KLST_PATTERN_MATCH {
                DeviceID = string.Format("USB\\VID_{0:X4}&PID_{1:X4}*", XmosUsbDevice.OBVARO_VID, (int)productId)
            };

            try {
                libusbK.LstK lst = new libusbK.LstK(libusbK.KLST_FLAG.NONE, ref pat);
                libusbK.KLST_DEVINFO_HANDLE deviceInfo;
                while (lst.MoveNext(out deviceInfo)) {
                    int serialNumber;
                    // On a failed parse, serialNumber is 0 and the device is still listed with
                    // that serial.
                    if (!int.TryParse(deviceInfo.SerialNumber, out serialNumber)) {
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", deviceInfo.SerialNumber), "MODULE");
                    }
                    libusbK.UsbK usb = new libusbK.UsbK(deviceInfo);
                    Byte[] devString = new Byte[50];
                    // Reads string descriptor (type 0x03) index 6; the return value is not
                    // checked, only the transferred length.
                    usb.GetDescriptor(0x03, 0x06, 0, devString, devString.Length, out int lengthTransferred);
                    var devStringS = "";
                    if (lengthTransferred > 0) {
                        // Skips the 2-byte descriptor header and decodes the rest as UTF-16,
                        // trimming NULs and spaces left in the unused buffer. A 50-byte buffer
                        // holds at most 24 characters.
                        devStringS = Encoding.Unicode.GetString(devString.Skip(2).ToArray()).Trim('\0', ' ');
                    }
                    var factoryMode = false;
                    // Cleared so that bytes left from the string read are not taken as the mode
                    // reply.
                    Array.Clear(devString, 0, devString.Length);
                    const byte OBVARO_USB_GET_MODE = 0x40;
                    // Same descriptor call with type 0x40. The first byte after the 2-byte header
                    // decides the mode: any nonzero value means factory mode.
                    usb.GetDescriptor(OBVARO_USB_GET_MODE, 0x00, 0, devString, devString.Length, out lengthTransferred);
                    if (lengthTransferred > 0) {
                        factoryMode = (devString[2] != (byte) 0);
                    }
                    // The handle is only used for probing and is freed before the location object
                    // is built.
                    usb.Free();
                    // T must have a public constructor taking (int serial, int device number,
                    // string); otherwise Activator throws.
                    T locInfo = (T)Activator.CreateInstance(typeof(T), serialNumber, GetDeviceNumber((int)productId, serialNumber), devStringS);
                    locInfo.IsFactoryMode = factoryMode;
                    devices.Add(locInfo);
                }
                // Only reached when enumeration finishes without an exception.
                lst.Free();
            } catch (TypeInitializationException) {
                // This occurs on occasion with the exception being a TypeInitializationException for type 'LibUsbDotNet.LudnMonoLibUsb.MonoUsb.'
                // - no idea why this happens!
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Unable to connect to USB device", "MODULE");
            }
            return devices;
        }

        /// <summary>
        /// Return the device number for a specified device.
        /// </summary>
        /// <param name="pid">Device USB PID.</param>
        /// <param name="serialNumber">Device serial number.</param>
        /// <returns></returns>
        private static int GetDeviceNumber(int pid, int serialNumber) {
            // Trace of the numbering: for one product ID, serials 100 then 200 get 1 and 2; a
            // later 300 gets 3; 100 seen again still gets 1. Numbers are never removed, so a
            // device keeps its number across replugs.
            lock (deviceNumbersLock) {
                DeviceNumberList list = deviceNumberList.FirstOrDefault(l => l.Pid == pid);
                if (list == null) {
                    list = new DeviceNumberList { Pid = pid, DeviceNumbers = new Dictionary<int, int>() };
                    deviceNumberList.Add(list);
                    list.DeviceNumbers.Add(serialNumber, 1);
                    return 1;
                }
                if (list.DeviceNumbers.ContainsKey(serialNumber))
                    return list.DeviceNumbers[serialNumber];
                // Max is called only once the dictionary already has an entry, because a list is
                // always created with its first serial.
                int newNumber = list.DeviceNumbers.Values.Max() + 1;
                list.DeviceNumbers.Add(serialNumber, newNumber);
                return newNumber;
            }
        }

        /// <summary>
        /// Can be called repeatedly: the null check skips an already freed handle.
        /// </summary>
        public void Dispose() {
            if (usb != null) {
                usb.Free();
                usb = null;
            }
            HotPlugHandler.Instance.DevicePlugEvent -= HotPlugEventHandler;
        }

        /// <summary>
        /// Create a USB device.
        /// </summary>
        /// <param name="locationInfo">Location information.</param>
        /// <param name="productId">USB device product ID.</param>
        public static IUsb CreateUsbDevice(XmosUsbLocationInfo locationInfo, ProductDescriptor.ProductId productId) {
            // Stays null when no serial number matches; a wrapper is still returned with a null
            // handle and an empty id.
            libusbK.UsbK usb = null;
            libusbK.KLST_PATTERN_MATCH pat = new libusbK.KLST_PATTERN_MATCH {
                DeviceID = string.Format("USB\\VID_{0:X4}&PID_{1:X4}*", XmosUsbDevice.OBVARO_VID, (int)productId)
            };
            var lst = new libusbK.LstK(libusbK.KLST_FLAG.NONE, ref pat);
            libusbK.KLST_DEVINFO_HANDLE deviceInfo;
            while (lst.MoveNext(out deviceInfo)) {
                int serialNumber;
                if (!int.TryParse(deviceInfo.SerialNumber, out serialNumber)) {
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", deviceInfo.SerialNumber), "USB");
                }
                // A device whose serial does not parse compares as 0.
                if (serialNumber == locationInfo.SerialNumber) {
                    try {
                        usb = new libusbK.UsbK(deviceInfo);
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Created new USB device: '{0}' - {1}", deviceInfo.DeviceDesc, deviceInfo.DeviceID), "USB");
                    } catch (Exception ex) {
                        // LibUsbKException adds the last Win32 error to the message, with a hint
                        // when it is 5 (access denied).
                        throw new LibUsbKException("Error creating USB device.", ex);
                    }
                    // The first matching device wins.
                    break;
                }
            }
            // The id is read while the list is still held; empty when no serial matched.
            string deviceId = usb != null ? deviceInfo.DeviceID : string.Empty;
            // Freed only after deviceId has been read from the list's device info.
            lst.Free();
            // The constructor subscribes to hot-plug events even when usb is null.
            return new LibUsbKWrapper(usb, deviceId);
        }

        /// <summary>
        /// Claim USB interface.
        /// </summary>
        /// <param name="interfaceIndex">Index of interface to claim.</param>
        public void ClaimInterface(int interfaceIndex) {
            // Passing true makes libusbK treat the value as an interface index, not an interface
            // number.
            bool success = usb.ClaimInterface((byte) interfaceIndex, true);
            if (!success) {
                // Any failure to claim is reported as a timeout exception.
                string msg = "Timeout when attempting to claim interface.";
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, msg);
                throw new StreamIOTimeoutException(msg);
            }
        }

        /// <summary>
        /// Release USB interface.
        /// </summary>
        /// <param name="interfaceIndex">Index of interface to release.</param>
        public void ReleaseInterface(int interfaceIndex) {
            // A failed release is only traced; callers are not told.
            bool success = usb.ReleaseInterface((byte) interfaceIndex, true);
            if (!success)
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Error when attempting to release USB interface.");
        }

        public string GetDeviceId() {
            return deviceId;
        }

        /// <summary>
        /// Get device descriptor.
        /// </summary>
        /// <returns>The descriptor for the USB device.</returns>
        public libusbK.USB_DEVICE_DESCRIPTOR GetDeviceDescriptor() {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            int size = Marshal.SizeOf(typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            IntPtr data = Marshal.AllocHGlobal(size);
            int xferred;
            // 0x01 is the device descriptor type; the buffer is freed before the throw.
            if (!usb.GetDescriptor(0x01, 0, 0, data, size, out xferred)) {
                Marshal.FreeHGlobal(data);
                throw new Exception("Unable to read USB device descriptor.");
            }
            object o = Marshal.PtrToStructure(data, typeof(libusbK.USB_DEVICE_DESCRIPTOR));
            Marshal.FreeHGlobal(data);
            return (libusbK.USB_DEVICE_DESCRIPTOR)o;
        }

        /// <summary>
        /// Get string descriptor.
        /// </summary>
        /// <param name="index">String descriptor index.</param>
        /// <returns>The string descriptor's value.</returns>
        public string GetStringDescriptor(byte index) {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            int size = Marshal.SizeOf(typeof(libusbK.USB_STRING_DESCRIPTOR));
            IntPtr data = Marshal.AllocHGlobal(size);
            int xferred;
            // The return value is ignored; xferred decides how much of bString is kept.
            usb.GetDescriptor(0x03, index, 0, data, size, out xferred);
            object o = Marshal.PtrToStructure(data, typeof(libusbK.USB_STRING_DESCRIPTOR));
            Marshal.FreeHGlobal(data);
            var desc = (libusbK.USB_STRING_DESCRIPTOR)o;
            // Removes the 2-byte header and halves for UTF-16: an 18-byte reply gives 8
            // characters.
            return desc.bString.Substring(0, (xferred-2)/2);
        }

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <param name="data">Data to write.</param>
        /// <returns>True if no error.</returns>
        public bool ControlTransferOut(int command, byte[] data) {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            libusbK.WINUSB_SETUP_PACKET pack;
            // 0x40 is a vendor request to the device, host to device.
            pack.RequestType = 0x40;
            pack.Request = (byte) command;
            pack.Value = 0;
            pack.Index = 0;
            pack.Length = (ushort) data.Length;
            int xferred;
            // Pinned so the garbage collector cannot move the array while native code reads it;
            // the finally releases the pin even if the transfer throws.
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try {
                // Only libusbK's success flag is returned; the byte count in xferred is not passed
                // back.
                return usb.ControlTransfer(pack, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out xferred, IntPtr.Zero);
            } finally {
                dataHandle.Free();
            }
        }

        /// <summary>
        /// Vendor control transfer.
        /// </summary>
        /// <param name="command">Command id.</param>
        /// <returns>Data read (possibly empty), if no error.</returns>
        public byte[] ControlTransferIn(int command) {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            int xferred;
            libusbK.WINUSB_SETUP_PACKET pack;
            // 0xC0 is a vendor request from device to host, asking for up to 64 bytes.
            pack.RequestType = 0xC0;
            pack.Request = (byte)command;
            pack.Value = 0;
            pack.Index = 0;
            pack.Length = 64;
            byte[] data = new byte[64];
            bool res;
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try {
                res = usb.ControlTransfer(pack, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out xferred, IntPtr.Zero);
            } finally {
                dataHandle.Free();
            }
            if (!res) {
                // The Win32 error is read right after the failed transfer, so the message shows
                // the code for that transfer.
                string err = string.Format("Error reading data. Command={0}. Error code={1}", command, Marshal.GetLastWin32Error());
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, err, "USB");
                throw new VendorRequestFailedException(err);
            }
            if (xferred > 64)
                throw new VendorRequestFailedException(string.Format("Error reading data. Length of transferred data should not be > 64. Value={0}.", xferred));
            // Copies only the bytes received: a 5-byte reply gives a 5-element array, and a
            // zero-length reply gives an empty one.
            byte[] ret = new ArraySegment<byte>(data, 0, xferred).ToArray();
            return ret;
        }

        /// <summary>
        /// Reset USB pipe.
        /// </summary>
        /// <param name="pipeNumber">Pipe number.</param>
        public void ResetPipe(int pipeNumber) {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            // The pipe number is truncated to a byte.
            usb.ResetPipe((byte)pipeNumber);
        }

        /// <summary>
        /// Reset USB device.
        /// </summary>
        public void ResetDevice() {
            if (usbUnplugged)
                throw new UsbDeviceUnpluggedException();
            usb.ResetDevice();
        }
    }
}
