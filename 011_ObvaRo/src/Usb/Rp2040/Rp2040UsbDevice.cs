/*
 * Abstract base for an RP2040 USB device, reached through a driver wrapper made by a shared
 * factory. The constructor creates the wrapper, three named mutexes for endpoint 0, endpoint 1 IN
 * and endpoint 1 OUT keyed by the device name, and a BulkTransferProtocolHandler sharing the
 * wrapper and the OUT mutex. Connect claims interface 0 and starts the bulk reader; vendor
 * requests then go over endpoint 0 under its mutex, and bulk commands go through the handler.
 * Disconnect and Dispose undo this, and a removal event from the wrapper runs the same teardown by
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Usb.LibUsb;
using ObvaRo.Util;
using TTrace = ObvaRo.RRTrace;

namespace ObvaRo.Usb.Rp2040 {
    public abstract class Rp2040UsbDevice : IObvaRo, IDisposable {
        // ReSharper disable once InconsistentNaming
        public enum FirmwareStatusCodes : ushort {
            RET_OK = 0,
            ERR_IR_SIG_DATA_TOO_LARGE = 1,
            ERR_IR_RX_BUFF_TOO_SMALL = 2,
            ERR_IR_RX_INSUFF_LENGTHS = 3,
            ERR_IR_RX_INSUFF_SIGDATA = 4,
            ERR_BULK_TX_BUFF_TOO_SMALL = 5,
            ERR_BULK_TX_NOT_COMPLETE = 6,
            ERR_UNKNOWN_BULK_COMMAND = 7,
            ERR_IR_TX_NOT_IMPLEMENTED = 8,
            ERR_XBEE3_NOT_AVAILABLE = 48,
            ERR_XBEE3_COMMS_BUSY = 49,
            ERR_XBEE_NOT_CMD_MODE = 50,
            ERR_XBEE3_CMD_TOO_LONG = 51,
            ERR_HID_DATA_TOO_SMALL = 96,
            ERR_HID_DATA_LEN_INCORRECT = 97,
            ERR_HID_TX_BUFF_FULL = 98
        }

        public enum Rp2040BulkCommandsEnum : ushort {
            BC_TEST_BULK_LOOPBACK = 512,
            BC_TEST_LARGE_BULK_RTN = 513,
            BC_TEST_UNKNOWN_CMD = 514,
            BC_LOG_MESSAGE = 514
        }

        public enum Rp2040VendorCommandsEnum : byte {
            VR_FIRMWARE_VERSION = 16,
            VR_SET_GLOBAL_NAME = 17,
            VR_GET_GLOBAL_NAME = 18,
            VR_BLINK = 19,
            VR_RESET = 20,
            VR_RESET_USB_BOOT = 21,
            VR_SET_SERIAL_NUMBER = 24,
            VR_SET_DEVICE_VERSION = 25,
            VR_START_USB_LOG = 32,
            VR_STOP_USB_LOG = 33,
            VR_TEST = 48,
            VR_TEST_UNKNOWN_CMD = 49
        }

        public const int CLK = 125000000;

        public const int DEVICE_NAME_MAX_LEN = 32;
        /// <summary>
        /// Largest packet TransmitBulkData sends; the first packet of a message holds the 4-byte
        /// header and at most 60 data bytes.
        /// </summary>
        public const int USB_BUFSIZE         = 64;

        public event EventHandler<string> DeviceLogMessageHandler;

        private const string                 traceCat = "RP2040USB";
        protected              UsbDriverWrapper usb;
        private readonly ProductDescriptor.ProductId productId;

        /// <summary>
        /// Serialises device search and creation across all instances; the creation factory is
        /// built on first use and kept for later devices, while each search uses its own finder,
        /// disposed afterwards.
        /// </summary>
        private static readonly object usbStaticLock = new object();
        private static UsbDeviceFactory deviceCreationFactory = null;

        public DeviceInfo DeviceInformation { get; }
        public LocationInfo LocationInformation { get; set; }

        private readonly ASCIIEncoding ascii = new ASCIIEncoding();

        protected readonly Mutex endPoint0Mutex;
        protected          Mutex endPoint1InMutex;
        protected readonly Mutex endPoint1OutMutex;

        protected readonly BulkTransferProtocolHandler bulkTransferHandler;

        protected abstract void RemoveInstance();

        #region ctor
        protected Rp2040UsbDevice(UsbLocationInfo locationInfo, ProductDescriptor.ProductId productId) {
            LocationInformation = locationInfo;
            this.productId      = productId;
            usb                 = CreateUsbDevice(locationInfo);
            // A null wrapper stops construction before any mutex or handler is created.
            if (usb == null) {
                throw new Exception("Unable to create USB device.");
            }
            DeviceInformation         =  usb.UsbDeviceInfo;
            usb.InternalPlugEvent     += UsbDeviceOnInternalPlugEvent;
            // Mutex names include the location's DeviceName, so each device's endpoints get their
            // own locks and every holder of the same name shares them.
            endPoint0Mutex            =  FeatureSet.CreateGlobalMutex(false, $"ObvaRo.USB.RR_EP0_{locationInfo.DeviceName}");
            endPoint1InMutex          =  FeatureSet.CreateGlobalMutex(false, $"ObvaRo.USB.RR_EP1_IN_{locationInfo.DeviceName}");
            endPoint1OutMutex         =  FeatureSet.CreateGlobalMutex(false, $"ObvaRo.USB.RR_EP1_OUT_{locationInfo.DeviceName}");
            bulkTransferHandler       =  new BulkTransferProtocolHandler(usb, endPoint1OutMutex);
            bulkTransferHandler.DeviceLogMessageHandler += BulkTransferHandlerOnDeviceLogMessageHandler;

            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Rp2040UsbDevice.ctor() Device created {locationInfo.SerialNumber}", traceCat);
        }

        /// <summary>
        /// Runs on the bulk reader's thread: the payload is decoded as ASCII, trimmed of whitespace
        /// and re-raised as a string.
        /// </summary>
        private void BulkTransferHandlerOnDeviceLogMessageHandler(object sender, BulkDataIn logData) {
            string msg = Encoding.ASCII.GetString(logData.Data).Trim();
            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, "Device log " + msg, traceCat);
            DeviceLogMessageHandler?.Invoke(this, msg);
        }

        protected static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : UsbLocationInfo {
            lock (usbStaticLock) {
                using (UsbDeviceFactory finder = UsbDeviceFactory.Finder()) {
                    return finder.FindDevices<T>(productId);
                }
            }
        }

        private static UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo) {
            lock (usbStaticLock) {
                if (deviceCreationFactory==null) {
                    deviceCreationFactory = UsbDeviceFactory.Creator();
                }
                return deviceCreationFactory.CreateUsbDevice(locationInfo);
            }
        }

        // Callback when this device is removed.
        private void UsbDeviceOnInternalPlugEvent(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs) {
            // IsConnected is cleared before Dispose, so the Disconnect inside it skips
            // StopDeviceLog, which would need the removed device; RemoveInstance lets the subclass
            // react first.
            if (plugEventArgs.plugEventType == UsbHotPlugHandler.DevicePlugEventEnum.Removed) {
                bulkTransferHandler.Stop();
                IsConnected = false;
                RemoveInstance();
                Dispose();
            }
        }

        public virtual void Dispose() {
            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Rp20400UsbDevice.Dispose().", traceCat);
            // The null check comes before Disconnect, so a second Dispose does nothing.
            if (usb == null) {
                return;
            }
            // Disconnect needs usb, so it runs before the wrapper is disposed and set to null.
            Disconnect();
            usb.InternalPlugEvent -= UsbDeviceOnInternalPlugEvent;
            bulkTransferHandler.Dispose();
            usb.Dispose();
            usb = null;
        }

        public BulkTransferProtocolHandler BulkTransferProtocolHandler => bulkTransferHandler;

        public virtual void Connect() {
            if (IsConnected) {
                return;
            }
            // Interface 0 is claimed before the reader starts, so its first bulk read happens on a
            // claimed interface.
            usb.ClaimInterface(0);
            bulkTransferHandler.Start();
            IsConnected = true;
            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Connected to {LocationInformation.Name}", traceCat);
        }

        public virtual void Disconnect() {
            // Only a connected device is asked to stop logging; a failure is traced as a warning
            // and teardown continues.
            if (IsConnected) {
                try {
                    StopDeviceLog();
                }
                catch (Exception ex) {
                    Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceWarning, $"StopDeviceLog() not supported on this device.", traceCat);
                }
            }
            // The rest runs even when not connected, so Disconnect also works on an unconnected
            // device; every call waits 150 ms before returning.
            bulkTransferHandler.Stop();
            usb.ReleaseInterface(0);
            IsConnected = false;
            Trace.WriteLineIf(TTrace.usbTraceSwitch.TraceInfo, $"Disconnected from {LocationInformation.Name}", traceCat);
            Thread.Sleep(150);
        }

        public bool IsConnected { get; private set; }

        protected void CheckConnected() {
            if (!IsConnected) {
                throw new ObvaRoPicoException("Not connected to ObvaRo " + LocationInformation.Name + ". Please connect first.");
            }
        }

        /// <summary>
        /// Endpoint 0 requests require a connection and hold endPoint0Mutex for the whole transfer,
        /// so they never overlap with other holders of that mutex; both ControlTransferOut
        /// overloads follow the same pattern.
        /// </summary>
        protected byte[] ControlTransferIn(int vendorCmd, int value = 0, int index = 0) {
            CheckConnected();
            MutexWaitOneHandleError(endPoint0Mutex);
            try {
                return this.usb.ControlTransferIn(vendorCmd, value, index);
            }
            finally {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        protected void ControlTransferOut(int vendorCmd, byte[] data) {
            CheckConnected();
            MutexWaitOneHandleError(endPoint0Mutex);
            try {
                this.usb.ControlTransferOut(vendorCmd, data);
            }
            finally {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        protected void ControlTransferOut(int vendorCmd, int value, byte[] data) {
            CheckConnected();
            MutexWaitOneHandleError(endPoint0Mutex);
            try {
                this.usb.ControlTransferOut(vendorCmd, value, data);
            }
            finally {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        public string FirmwareVersion {
            get {
                byte[] data = ControlTransferIn((int)Rp2040VendorCommandsEnum.VR_FIRMWARE_VERSION);
                // The returned bytes are decoded as ASCII as they are; a terminating zero byte, if
                // the device sends one, stays in the string.
                return ascii.GetString(data);
            }
        }

        public void Blink() {
            ControlTransferOut((int) Rp2040VendorCommandsEnum.VR_BLINK, new byte[]{});
        }

        public string GlobalName {
            get {
                byte[] data   = ControlTransferIn((int)Rp2040VendorCommandsEnum.VR_GET_GLOBAL_NAME);
                return ascii.GetString(data);
            }
            set {
                // The device gets at most 31 UTF-8 bytes plus a zero, but LocationInformation.Name
                // keeps the full value given.
                byte[] data = ConvertAndTruncateName(value);
                ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_SET_GLOBAL_NAME, data);
                LocationInformation.Name = value;
            }
        }

        public void SetSerialNumber(int serialNumber) {
            // Sent as eight zero-padded digits, e.g. 1234 becomes "00001234"; larger values give
            // more digits.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(string.Format("{0:D8}", serialNumber));
            ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_SET_SERIAL_NUMBER, data);
        }

        public void SetDeviceVersion(int versionMajor, int versionMinor) {
            byte[] data = new byte[2];
            // In the default unchecked context the cast keeps only the low 8 bits, so 300 would be
            // sent as 44.
            data[0] = (byte) versionMajor;
            data[1] = (byte) versionMinor;
            ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_SET_DEVICE_VERSION, data);

        }

        public void ResetDevice(bool bootMode) {
            // The reset command is sent while still connected, since ControlTransferOut requires
            // it; only then is the interface released and the driver-level reset done.
            if (bootMode) {
                ControlTransferOut((int) Rp2040VendorCommandsEnum.VR_RESET_USB_BOOT, new byte[]{});
            }
            else {
                ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_RESET, new byte[]{});
            }
            Disconnect();
            usb.ResetDevice();
        }

        public void StartDeviceLog() {
            ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_START_USB_LOG, new byte[]{});
        }

        public void StopDeviceLog() {
            ControlTransferOut((int)Rp2040VendorCommandsEnum.VR_STOP_USB_LOG, new byte[]{});
        }

        public BulkDataIn RunFirmwareTest(ushort testCommand, byte[] data) {
            CheckConnected();
            try {
                // Any failure, including a reply timeout or a non-OK firmware status, comes back
                // wrapped in an ObvaRoException with the original as inner exception.
                return bulkTransferHandler.BulkOut(testCommand, data);
            }
            catch (Exception ex) {
                throw new ObvaRoException("Error running firmware test command: " + ex.Message, ex);
            }
        }

        public void RunFirmwareTest(Rp2040VendorCommandsEnum testCommand, byte[] data) {
            try {
                // No separate connection check here: ControlTransferOut makes it, and its
                // exception is wrapped too.
                ControlTransferOut((int)testCommand, data);
            }
            catch (Exception ex) {
                throw new ObvaRoException("Error running firmware test command: " + ex.Message, ex);
            }
        }
           
        #endregion

        /// <summary>
        /// Produces a zero-terminated name of at most DEVICE_NAME_MAX_LEN bytes: "Lab" gives 4
        /// bytes ending in 0, and a 40-byte name is cut to 31 bytes plus 0, 32 in all.
        /// </summary>
        public static byte[] ConvertAndTruncateName(string name) {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(name);
            int dataLen = data.Length >= Rp2040UsbDevice.DEVICE_NAME_MAX_LEN ? Rp2040UsbDevice.DEVICE_NAME_MAX_LEN - 1 : data.Length;
            byte[] nameOut = new byte[dataLen + 1];
            Array.Copy(data, 0, nameOut, 0, dataLen);
            return nameOut;
        }

        /// <summary>
        /// Waits for the mutex even if a previous owner ended without releasing it. The thread that
        /// gets an AbandonedMutexException already owns the mutex, so the handler releases that
        /// ownership (ignoring a failed release when Mutex is null) and waits again, leaving the
        /// caller owning it once; callers release it in a finally block.
        /// </summary>
        public static void MutexWaitOneHandleError(Mutex mutex) {
            try {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException ab) {
                if (ab.Mutex != null) {
                    ab.Mutex.ReleaseMutex();
                }
                else {
                    try {
                        mutex.ReleaseMutex();
                    }
                    catch (Exception ) {
                        // Do nothing. 
                    }
                }
                mutex.WaitOne();
            }
        }
    }
}
