/*
 * Drives a USB device through LibUsbDotNet's Mono libusb backend. GetUsbDevices scans for devices
 * with the OBVARO_VID vendor ID and a given product ID, parsing each serial number and reading a
 * name from string descriptor 6. FindDevices turns the results into location infos, and
 * CreateUsbDevice opens one device by serial number. Each instance listens to DeviceNotifyHandler
 * plug events: on removal it marks itself unplugged and closes the handle, and on addition it
 * finds its serial number again and reclaims a claimed interface. Transfers throw
 * UsbDeviceUnpluggedException while the device is unplugged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using LibUsbDotNet;
using LibUsbDotNet.LudnMonoLibUsb;
using LibUsbDotNet.Main;
using ObvaRo.StreamIO;


namespace ObvaRo.USB.Xmos.Mono {
    public class LibUsbDotNetWrapper : UsbDriverWrapper {
        private const string traceCat = "LIBUSBDOTNET";

        readonly ProductDescriptor.ProductId productId;
        readonly int    serialNumber;

        /// <summary>
        /// Replaced when the device is plugged in again, and set to null when it is removed.
        /// </summary>
        private MonoUsbDevice Usb { get; set; }

        /// <summary>
        /// Receives plug events for every device on the system, so it filters them. Added events
        /// are matched by serial number, and removed events by the bus:address device id.
        /// </summary>
        private void DeviceNotifyEventHandler(object sender, InternalDevicePlugEventArgs internalDevicePlugEventArgs) {
            // Device plug-in event
            if (internalDevicePlugEventArgs.eventType == UsbPlugHandler.DevicePlugEventEnum.Added) {
                // Newly-added device may actually not be the device in question so
                // need to see if it has the corresponding serial number that we
                // are looking for
                // Do new query for USB devices on the system
                UsbDeviceProperties props = GetUsbDevices(productId).FirstOrDefault(d => d.serialNumber == serialNumber);
                // If we have not found the device we are looking for...
                if (props.usbDevice == null) {
                    // ...exit
                    return;
                }
                // If we aren't using the new device, then close whatever we were using...
                if (Usb != null) {
                    Usb.Close();
                    Usb = null;
                }
                // ...and use the new USB device
                Usb = props.usbDevice;
                usbUnplugged = false;
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Created new USB device: {0} - {1}", serialNumber, internalDevicePlugEventArgs.deviceId), "USB");
                // Claim the interface again, if we need to
                if (claimedInterfaceInfo.isInterfaceClaimed) {
                    ClaimInterface(0);
                }
                Console.WriteLine("Serial number PLUG is: " + serialNumber);
                RaisePlugEvent(internalDevicePlugEventArgs);
            }
            else if (internalDevicePlugEventArgs.eventType == UsbPlugHandler.DevicePlugEventEnum.Removed) {
                // Check if this is the event that we are after. The object that is
                // passed here is a string of the form rrdev... (USB cypress
                // device) so we need to find the cypress device here or not, as the
                // case may be
                if (!deviceId.Equals(internalDevicePlugEventArgs.deviceId)) {
                    return;
                }
                Console.WriteLine("Serial number UNPLUG is: " + serialNumber);
                // The flag is set before subscribers are notified, so any transfer they start
                // throws UsbDeviceUnpluggedException. The handle is closed afterwards.
                usbUnplugged = true;
                RaisePlugEvent(internalDevicePlugEventArgs);
                Usb.Close();
                Usb = null;
            }
        }


        /// <summary>
        /// Throws StreamIOTimeoutException when libusb refuses the claim. On success it records the
        /// index and the flag, which a later plug-in event uses to reclaim the interface.
        /// </summary>
        public override void ClaimInterface(int interfaceIndex) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("ClaimInterface( {0} )", interfaceIndex), traceCat);
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            if (Usb.ClaimInterface(interfaceIndex)) {
                claimedInterfaceInfo.interfaceIndex = interfaceIndex;
                claimedInterfaceInfo.isInterfaceClaimed = true;
            } else {
                var err = "Timeout when attempting to claim interface.";
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, err);
                throw new StreamIOTimeoutException(err);
            }
        }

        /// <summary>
        /// A failed release is only traced, and the claimed flag then stays true.
        /// </summary>
        public override void ReleaseInterface(int interfaceIndex) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("ReleaseInterface( {0} )", interfaceIndex), traceCat);
            if (Usb.ReleaseInterface(interfaceIndex)) {
                claimedInterfaceInfo.isInterfaceClaimed = false;
            } else {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Error when attempting to release USB interface.");
            }
        }

        /// <summary>
        /// Request type 0x40 means host-to-device, vendor type, device recipient. wValue and wIndex
        /// are 0, and wLength is the data length. Returns libusb's success flag instead of
        /// throwing.
        /// </summary>
        public override bool ControlTransferOut(int command, byte[] data) {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            var bRequest       = (byte)command;                         // EZ_USB_VENDOR_PACKET class
            var wValue         = (short)0;                                  // Always 0
            var wIndex         = (short)0;                                  // Always 0
            var setupPacket    = new UsbSetupPacket((byte)0x40, bRequest, wValue, wIndex, (short)data.Length);
            int bytesTransferred;
            return Usb.ControlTransfer(ref setupPacket, data, data.Length, out bytesTransferred);
        }

        /// <summary>
        /// Request type 0xC0 means device-to-host, vendor type, device recipient. Failure throws
        /// VendorRequestFailedException carrying the last Win32 error code. The result is cut to
        /// the bytes actually received, for example 10 of the 64-byte buffer.
        /// </summary>
        public override byte[] ControlTransferIn(int command) {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            var bRequest       = (byte)command;                       // EZ_USB_VENDOR_PACKET class
            var wValue         = (short)0;                                  // Always 0
            var wIndex         = (short)0;                                  // Always 0
            var data           = new byte[64];
            var setupPacket    = new UsbSetupPacket((byte)0xC0, bRequest, wValue, wIndex, 0);
            int bytesTransferred;
            // Read result
            if (!Usb.ControlTransfer(ref setupPacket, data, data.Length, out bytesTransferred)) {         
                var errormsg = string.Format("Error reading data. Command={0}. Error code={1}", command, Marshal.GetLastWin32Error());
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errormsg, "USB");
                throw new VendorRequestFailedException(errormsg);
            }
            if (bytesTransferred > 64) {
                throw new VendorRequestFailedException($"Error reading data. Length of transferred data should not be > 64. Value={bytesTransferred}.");
            }
            return data.Take(bytesTransferred).ToArray();
        }

        public override void ResetPipe(int pipeNumber) {
            throw new NotSupportedException();
        }

        public override void ResetDevice() {
            if (usbUnplugged) {
                throw new UsbDeviceUnpluggedException();
            }
            Usb.ResetDevice();
        }

        /// <summary>
        /// getDescriptor forwards to the given MonoUsbDevice's GetDescriptor, narrowing id to
        /// short. Subscribing to the static event keeps this object reachable until Dispose
        /// unsubscribes.
        /// </summary>
        private LibUsbDotNetWrapper(MonoUsbDevice usb, ProductDescriptor.ProductId productId, int serialNumber, string deviceId) : base(deviceId) {
            Usb                 = usb;
            this.productId      = productId;
            this.serialNumber   = serialNumber;
            getDescriptor       = (byte type, byte index, int id, IntPtr buff, int len, out int transferred) => usb.GetDescriptor(type, index, (short)id, buff, len, out transferred);
            DeviceNotifyHandler.DevicePlugEvent += DeviceNotifyEventHandler;
        }

        /// <summary>
        /// Unsubscribes so that the static plug event no longer calls into this object.
        /// </summary>
        public override void Dispose() {
            if (Usb != null) {
                Usb.Close();
            }
            DeviceNotifyHandler.DevicePlugEvent -= DeviceNotifyEventHandler;
        }

        /// <summary>
        /// Runs once per process and hooks the library-wide UsbErrorEvent to trace every USB error.
        /// </summary>
        static LibUsbDotNetWrapper() {
            UsbDevice.UsbErrorEvent += (s, e) => Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, string.Format("USB error: {0}", e), traceCat);
        }

        public static void Exit() {
            DeviceNotifyHandler.Exit();
            UsbDevice.Exit();
        }

        internal struct UsbDeviceProperties {
            public string            deviceId;
            public int               serialNumber;
            public MonoUsbDevice usbDevice;
            public string globalName;
        }


        /// <summary>
        /// Keeps the libusb devices that match the vendor ID and productId and are MonoUsbDevice
        /// instances. Each kept device gets a parsed serial number, a name and a bus:address id.
        /// </summary>
        internal static IList<UsbDeviceProperties> GetUsbDevices(ProductDescriptor.ProductId productId) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("GetUsbDevices( {0} )", productId), traceCat);
            var usbDevices = new List<UsbDeviceProperties>();
            var allDevices = UsbDevice.AllLibUsbDevices;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Have {0} usb devices.", allDevices.Count()), traceCat);
            foreach (UsbRegistry regDevice in allDevices) {
                if (regDevice.Vid == XmosUsbDevice.OBVARO_VID && regDevice.Pid == (int)productId) {
                    var usbDevice = regDevice.Device as LibUsbDotNet.LudnMonoLibUsb.MonoUsbDevice;

                    if (usbDevice != null) {
                        var serialString = usbDevice.Info.SerialString;
                        // On a parse failure TryParse leaves serialNumber at 0 and the device is
                        // still added, so a lookup for serial 0 can match it.
                        if (!int.TryParse(serialString, out var serialNumber)) {
                            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, string.Format("Unable to parse USB serial number as int - '{0}'", serialString), "MODULE");
                        }

                        byte[] buffer = new byte[50];
                        int transferred;
                        // Descriptor type 0x03 is a USB string descriptor, requested here at index
                        // 6 with language id 0 into a 50-byte buffer.
                        usbDevice.GetDescriptor(0x03, 6, 0, buffer, buffer.Length, out transferred);

                        string nameName = "";
                        if (transferred > 0) {
                            // A string descriptor begins with a length byte and a type byte, so
                            // Skip(2) drops them and the rest is decoded as UTF-16LE. The unfilled
                            // zero bytes of the buffer decode to NUL characters, which Trim
                            // removes along with spaces.
                            nameName = System.Text.Encoding.Unicode.GetString(buffer.Skip(2).ToArray()).Trim(new char[] { '\0', ' ' });
                        }

                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("Have found USB device '{0}' - {1}. Name = '{2}'.", usbDevice.Info.ProductString, serialNumber, nameName), traceCat);

                        usbDevices.Add(new UsbDeviceProperties { serialNumber = serialNumber, deviceId = CreateDeviceId(usbDevice.BusNumber, usbDevice.DeviceAddress), usbDevice = usbDevice, globalName = nameName });
                    }
                }
            }
            return usbDevices;
        }


        /// <summary>
        /// For example, bus 2 and address 7 give "rrdev-2:7".
        /// </summary>
        internal static string CreateDeviceId(byte busNumber, byte deviceAddress) {
            return string.Format("rrdev-{0}:{1}", busNumber, deviceAddress);
        }

        /// <summary>
        /// Builds one T per device through Activator, passing serial number, device number and name
        /// to T's constructor. A TypeInitializationException ends the loop and returns the infos
        /// built so far.
        /// </summary>
        public static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : XmosUsbLocationInfo
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindDevices()", traceCat);
            var usbDevices   = GetUsbDevices(productId);
            var locInfos     = new List<LocationInfo>();
            try {
                foreach (var regDevice in usbDevices) {
                    var locInfo      = (T)Activator.CreateInstance(typeof (T), regDevice.serialNumber, UsbDriverWrapper.GetDeviceNumber((int)productId, regDevice.serialNumber), regDevice.globalName);
                    locInfos.Add(locInfo);
                }
            }
            catch (TypeInitializationException) {
                Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, "Unable to connect to USB device", "MODULE");
            }
            return locInfos;
        }

        /// <summary>
        /// Throws when no serial number matches, detected by the default struct's null usbDevice.
        /// If two devices share a serial number, the first one enumerated is used.
        /// </summary>
        public static UsbDriverWrapper CreateUsbDevice(XmosUsbLocationInfo locationInfo, ProductDescriptor.ProductId productId) {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "CreateUsbDevice()", traceCat);
            UsbDeviceProperties deviceProperties = GetUsbDevices(productId).FirstOrDefault(d => d.serialNumber == locationInfo.SerialNumber);
            if (deviceProperties.usbDevice == null) {
                throw new Exception("Unable to find USB device with serial number: " + locationInfo.SerialNumber);
            }
            return new LibUsbDotNetWrapper(deviceProperties.usbDevice, productId, locationInfo.SerialNumber, deviceProperties.deviceId);
        }
    }
}
