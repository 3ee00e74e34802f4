/*
 * Wraps libusbK device handles behind the UsbDriverWrapper contract. FindDevices lists the devices
 * that match the vendor and product id. For each one it reads a persistent-id string and a factory
 * flag, frees the handle and returns a location object. CreateUsbDevice then reopens the device
 * whose serial matches a location and builds a wrapper. Each wrapper listens to the shared
 * hot-plug handler: it replaces its handle when its device comes back and marks itself unplugged
 * when the device leaves. Transfers and resets throw while it is unplugged. Dispose frees the
 * handle and unsubscribes, and the static Exit disposes the shared handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using libusbK;
using ObvaRo.StreamIO;
using ObvaRo.USB.Xmos.Mono;

namespace ObvaRo.USB.Xmos.Windows {
    /// <summary>
    /// Carries the last Win32 error, read when the exception is constructed, alongside the inner
    /// exception.
    /// </summary>
    public class LibUsbKException : Exception {
        public LibUsbKException(string message, Exception ex) : base(CreateMessage(message), ex) {
            Win32ErrorCode = Marshal.GetLastWin32Error();
        }

        public int Win32ErrorCode { get; private set; }

        /// <summary>
        /// Error 5 adds an access-denied hint. With any other code the result is the original text
        /// followed by a single space.
        /// </summary>
        private static string CreateMessage(string origMessage) {
            int error = Marshal.GetLastWin32Error();
            var message = "";
            if (error == 5) {
                message = "Access denied - may be in use by another application.";
            }
            return string.Format("{0} {1}", origMessage, message);
        }
    }

    // ReSharper disable once InconsistentNaming
    public class LibUsbKWrapper : UsbDriverWrapper {
        private const string traceCat = "LIBUSBK";

        /// <summary>
        /// Private, so CreateUsbDevice is the only way to get an instance. The base getDescriptor
        /// delegate is pointed at the forwarding method below. Every wrapper hears every plug event
        /// and filters by id itself, so Dispose must run to drop the subscription.
        /// </summary>
        private LibUsbKWrapper(UsbK usb, string deviceId) : base(deviceId) {
            Usb = usb;
            getDescriptor = GetDescriptor;
            HotPlugHandler.Instance.DevicePlugEvent += HotPlugEventHandler;
        }

        /// <summary>
        /// Disposes the hot-plug handler singleton that every wrapper subscribes to.
        /// </summary>
        public static void Exit() {
            HotPlugHandler.Instance.Dispose();
        }

        private UsbK Usb { get; set; }

        private void HotPlugEventHandler(object sender, InternalDevicePlugEventArgs internalDevicePlugEventArgs) {
            var kInfo = internalDevicePlugEventArgs.deviceInfoK;
            // Events for other devices are ignored by comparing their id with the id this wrapper
            // was created with.
            if (!deviceId.Equals(internalDevicePlugEventArgs.deviceId)) {
                return;
            }
            int serialNumber;
            int.TryParse(internalDevicePlugEventArgs.deviceInfoK.SerialNumber, out serialNumber);
            // On re-arrival the stale handle is freed before a new one is opened from the event's
            // device info. The unplugged flag is then cleared, and if an interface was claimed
            // before the unplug, index 0 is claimed again. Subscribers are told only after this,
            // so they see a usable device.
            if (internalDevicePlugEventArgs.eventType == UsbPlugHandler.DevicePlugEventEnum.Added) {
                if (Usb != null) {
                    Usb.Free();
                }
                Usb = new UsbK(kInfo);
                usbUnplugged = false;
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Created new USB device: '{0}' - {1}", kInfo.DeviceDesc, internalDevicePlugEventArgs.deviceInfoK.DeviceID), traceCat);
                if (claimedInterfaceInfo.isInterfaceClaimed) {
                    ClaimInterface(0);
                }  
                RaisePlugEvent(internalDevicePlugEventArgs);
            } else if (internalDevicePlugEventArgs.eventType == UsbPlugHandler.DevicePlugEventEnum.Removed) {
                usbUnplugged = true;
                RaisePlugEvent(internalDevicePlugEventArgs);
                Usb.Free();
                Usb = null;
            }
        }

        /// <summary>
        /// T is built through Activator with (serial, device number, persistent id), so a type
        /// without a matching constructor fails only at run time.
        /// </summary>
        public static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : XmosUsbLocationInfo{
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindDevices()", traceCat);
            var foundDevices = new List<LocationInfo>();

            // VID and PID are written as four uppercase hex digits and followed by a wildcard; for
            // example, a product id of 10 gives "PID_000A*".
            var pattern = new KLST_PATTERN_MATCH {
                DeviceID = string.Format("USB\\VID_{0:X4}&PID_{1:X4}*", XmosUsbDevice.OBVARO_VID, (int)productId)
            };
            try {
                var usbDevs = new LstK(KLST_FLAG.NONE, ref pattern);
                KLST_DEVINFO_HANDLE kInfo;
                while (usbDevs.MoveNext(out kInfo)) {
                    int usbSerialNo;
                    // TryParse leaves 0 when it fails, so after the warning such a device is
                    // listed with serial 0.
                    if (!int.TryParse(kInfo.SerialNumber, out usbSerialNo)) {
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", kInfo.SerialNumber), traceCat);
                    }
                    var usb = new UsbK(kInfo);

                    //the persistent ID string is read from the device at index 6.
                    var descriptorData = new byte[50];
                    int transferred;
                    // Type 3 is the USB string descriptor. Its first two bytes are the length and
                    // type, so they are skipped, and the rest is decoded as UTF-16LE with NUL and
                    // space padding trimmed. If nothing arrives, the id is empty.
                    usb.GetDescriptor(0x3, 6, 0, descriptorData, descriptorData.Length, out transferred);
                    var persistentIdString = transferred > 0 ? Encoding.Unicode.GetString(descriptorData.Skip(2).ToArray()).Trim('\0', ' ') : "";

                    var factoryMode = false;
                    // The buffer is cleared so bytes left from the string read cannot be taken for
                    // this reply. Factory mode is set when the reply's third byte is non-zero.
                    Array.Clear(descriptorData, 0, descriptorData.Length);
                    usb.GetDescriptor(0x40, 0x00, 0, descriptorData, descriptorData.Length, out transferred);
                    if (transferred > 0) {
                        factoryMode = descriptorData[2] != 0;
                    }

                    // The handle is freed before the location object is made; only CreateUsbDevice
                    // opens the device again.
                    usb.Free();
                    var locInfo = (T)Activator.CreateInstance(typeof(T), new object[] { usbSerialNo, GetDeviceNumber((int)productId, usbSerialNo), persistentIdString });
                    locInfo.IsFactoryMode = factoryMode;
                    foundDevices.Add(locInfo);
                } 
                usbDevs.Free();
            } catch (TypeInitializationException ) {   //TypeInitializationException can be thrown if LibUsbK can't load one of its drivers, 
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Unable to connect to USB device", traceCat);
            }
            return foundDevices;
        }

        public override void Dispose() {
            if (Usb != null) {
                Usb.Free();
                Usb = null;
            }
            HotPlugHandler.Instance.DevicePlugEvent -= HotPlugEventHandler;
        }

        // ReSharper disable once InconsistentNaming
        public static UsbDriverWrapper CreateUsbDevice(XmosUsbLocationInfo locationInfo, ProductDescriptor.ProductId productId) {
            // Scans with the same pattern as FindDevices and opens the first device whose parsed
            // serial equals the location's serial. Unparseable serials compare as 0.
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "CreateUsbDevice()", traceCat);
            UsbK usbDevice = null;

            KLST_DEVINFO_HANDLE kInfo;
            var pattern = new KLST_PATTERN_MATCH {
                DeviceID = string.Format("USB\\VID_{0:X4}&PID_{1:X4}*", XmosUsbDevice.OBVARO_VID, (int)productId)
            };

            var usbDevs = new LstK(KLST_FLAG.NONE, ref pattern );
            while (usbDevs.MoveNext(out kInfo)) {
                int usbSerialNo;
                if (!int.TryParse(kInfo.SerialNumber, out usbSerialNo)) {
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", kInfo.SerialNumber), traceCat);
                }
                if (usbSerialNo == locationInfo.SerialNumber) {
                    try {
                        usbDevice = new UsbK(kInfo);
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Created new USB device: '{0}' - {1}", kInfo.DeviceDesc, kInfo.DeviceID), traceCat);
                    } catch (Exception ex) {
                        // Wrapping the failure in LibUsbKException records the Win32 error code.
                        throw new LibUsbKException("Error creating USB device.", ex);
                    }
                    break;
                }
            }
            // The id is read while the list is still held. If no serial matched, a wrapper with a
            // null Usb and an empty id is returned, and later calls on it will fail.
            var matchedDeviceId = usbDevice != null ? kInfo.DeviceID : string.Empty;
            usbDevs.Free();
            return new LibUsbKWrapper(usbDevice, matchedDeviceId);
        }

        /// <summary>
        /// Recording the claim lets the hot-plug handler claim the interface again after a re-plug.
        /// A refused claim is reported as StreamIOTimeoutException.
        /// </summary>
        public override void ClaimInterface(int interfaceIndex) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("ClaimInterface( {0} )", interfaceIndex), traceCat);
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            if (Usb.ClaimInterface((byte)interfaceIndex, true)) {
                claimedInterfaceInfo.interfaceIndex = interfaceIndex;
                claimedInterfaceInfo.isInterfaceClaimed = true;
            } else {
                var message = "Timeout when attempting to claim interface. No connection available. Maybe in use by another application.";
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, message, traceCat);
                throw new StreamIOTimeoutException(message);
            }
        }

        public override void ReleaseInterface(int interfaceIndex) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("ReleaseInterface( {0} )", interfaceIndex), traceCat);
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            // If release fails it is only traced. The claim flag stays set, so a later re-arrival
            // still claims the interface again.
            if (Usb.ReleaseInterface((byte)interfaceIndex, true)) {
                claimedInterfaceInfo.isInterfaceClaimed = false;
            } else {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Error when attempting to release USB interface.", traceCat);
            }
        }
        
        /// <summary>
        /// Request type 0x40 is a vendor request, host to device, sent to the device. The array is
        /// pinned for the native call and unpinned in finally. The driver's boolean result is
        /// returned unchanged.
        /// </summary>
        public override bool ControlTransferOut(int command, byte[] data) {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }

            WINUSB_SETUP_PACKET SetupPacket;
            SetupPacket.RequestType = 0x40;
            SetupPacket.Request = (byte)command;
            SetupPacket.Value = 0;
            SetupPacket.Index = 0;
            SetupPacket.Length = (ushort)data.Length;
            int transferred;
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try {
                return Usb.ControlTransfer(SetupPacket, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out transferred, IntPtr.Zero);
            } finally {
                dataHandle.Free();
            }
        }

        /// <summary>
        /// Request type 0xC0 is a vendor request, device to host. It always asks for up to 64
        /// bytes, and the reply is cut to the transferred count. For example, 10 bytes received
        /// return a 10-byte array.
        /// </summary>
        public override byte[] ControlTransferIn(int command) {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            int transferred;
            WINUSB_SETUP_PACKET SetupPacket;
            SetupPacket.RequestType = 0xC0;
            SetupPacket.Request = (byte)command;
            SetupPacket.Value = 0;
            SetupPacket.Index = 0;
            SetupPacket.Length = 64;
            var buffer = new byte[64];

            bool transferOk;
            var bufferHandle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try {
                transferOk = Usb.ControlTransfer(SetupPacket, Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0), buffer.Length, out transferred, IntPtr.Zero);
            } finally {
                bufferHandle.Free();
            }
            // A failed transfer throws VendorRequestFailedException with the command and the last
            // Win32 error in its message.
            if (!transferOk) {
                var message = string.Format("Error reading data. Command={0}. Error code={1}", command, Marshal.GetLastWin32Error());
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, message, traceCat);
                throw new VendorRequestFailedException(message);
            }
            if (transferred > 64) {
                throw new VendorRequestFailedException(string.Format("Error reading data. Length of transferred data should not be > 64. Value={0}.", transferred));
            }
            return new ArraySegment<byte>(buffer, 0, transferred).ToArray();
        }

        public override void ResetPipe(int pipeNumber) {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            Usb.ResetPipe((byte)pipeNumber);
        }

        public override void ResetDevice() {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            Usb.ResetDevice();
        }

        /// <summary>
        /// Forwards to whichever handle Usb holds when the delegate is called.
        /// </summary>
        private bool GetDescriptor(byte type, byte index, int id, IntPtr buff, int len, out int transferred) {
            return Usb.GetDescriptor(type, index, id, buff, len, out transferred);
        }
    }
}
