/*
 * Base class for devices that speak the ObvaRo4 protocol over USB control transfers. The
 * constructor gets a driver wrapper from the shared creator factory under a static lock, attaches
 * a protocol handler whose connection events keep isConnected current, and builds a poll loop
 * whose reads come back out as DataRead. Open sets the stream state to OPEN and starts polling,
 * while Connect claims interface 0 and connects the protocol. Control transfers in both directions
 * are serialised by one lock, and each write resets the poll throttle. A removal event stops
 * polling and disposes the device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.StreamIO;
using ObvaRo.Util;

namespace ObvaRo.Usb.Xmos
{
    public abstract class XmosUsbDevice : IObvaRo, IDisposable, IStreamIo, IFlashLibDevice
    {
        public const string traceCat = "XMOSUSB";
        
        private readonly object controlTransferLock = new object();

        protected UsbDriverWrapper usb;

        protected UsbDeviceInfo deviceInformation;

        protected readonly ASCIIEncoding ascii = new ASCIIEncoding();

        protected IMessageRouter messageRouter;
        
        protected bool isConnected;

        protected XmosUsbDevice(UsbLocationInfo locationInfo, ProductDescriptor.ProductId productId)
        {
            LocationInformation = locationInfo;
            this.productId = productId;
            // Done under the static USB lock through the cached creator factory; a null result is
            // rejected below.
            usb = CreateUsbDevice(locationInfo);
            if(usb == null) {
                throw new Exception("Unable to create USB device.");
            }

            messageRouter = new ObvaRo4ProtocolHandler(this);
            // isConnected is set only by this handler, so it follows the protocol's connection
            // state.
            messageRouter.ConnectionStateChanged += (sender, args) =>
                                                    isConnected = args.ConnectionState == ConnectionStatus.CONNECTED;
            
            DeviceInformation = usb.UsbDeviceInfo;

            // Removed again in Dispose before the wrapper is disposed.
            usb.InternalPlugEvent += UsbOnInternalPlugEvent;

            poll = new UsbPoll(() => ControlTransferIn(VR_LEGACY_MESSAGE));
            poll.DataRead += (sender, args) => OnDataRead(args);

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"XmosUsbDevice.ctor() Device created {locationInfo.SerialNumber}", traceCat);
        }

        private void UsbOnInternalPlugEvent(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs)
        {
            // isConnected is cleared before Dispose, so Disconnect inside Dispose returns early
            // and does not talk to a removed device.
            if (plugEventArgs.plugEventType == UsbHotPlugHandler.DevicePlugEventEnum.Removed) {
                StopUsbReadPoll();
                isConnected = false;
                Dispose();
            }
            // Forwarded for both added and removed events, after any clean-up.
            InternalPlugEvent?.Invoke(sender, plugEventArgs);
        }

        public abstract void Blink();

        public void Connect()
        {
            if (isConnected) {
                return;
            }

            // Interface 0 is claimed before the protocol connects. If connecting fails, the
            // protocol is disconnected, the interface is released and the exception is rethrown.
            usb.ClaimInterface(0);
            try {
                messageRouter.Connect();
            }
            catch (Exception) {
                messageRouter.Disconnect();
                isConnected = false;
                usb.ReleaseInterface(0);
                throw;
            }
        }

        public void Disconnect()
        {
            if (!isConnected) {
                return;
            }

            try {
                messageRouter.Disconnect();
            }
            finally {
                // The interface is released even when the protocol disconnect throws.
                usb.ReleaseInterface(0);
            }
        }

        public bool IsConnected => isConnected;

        private void StartUsbReadPoll()
        {
            // Starts only when the stream is OPEN and no poll is running, so repeated calls start
            // one loop.
            if (ConnState != StreamIoConnState.OPEN || poll.PollRunning) {
                return;
            }
            
            // This is a dummy read, to flush the ports of any unread data.
            usb.ControlTransferIn(VR_LEGACY_MESSAGE);
            poll.Start();
        }

        private void StopUsbReadPoll() => poll.Stop();

        public const int UsbLockWaitTimeout = 2000;
        protected static readonly object usbStaticLock = new object();

        /// <summary>
        /// Each call uses a new Finder factory that is disposed afterwards, so device numbers start
        /// from 1 on every search.
        /// </summary>
        protected static IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : UsbLocationInfo
        {
            lock (usbStaticLock) {
                using (var f = UsbDeviceFactory.Finder()) {
                    return f.FindDevices<T>(productId);
                }
            }
        }

        private static UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo)
        {
            lock (usbStaticLock) {
                // Caches the shared creator factory on first use; the lock keeps creations one at
                // a time.
                if (deviceCreationFactory == null) {
                    deviceCreationFactory = UsbDeviceFactory.Creator();
                }

                return deviceCreationFactory.CreateUsbDevice(locationInfo);
            }
        }

        private static UsbDeviceFactory deviceCreationFactory = null;

        public virtual void Dispose()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "XmosUsbDevice.Dispose().", traceCat);

            // Runs first; it does nothing when not connected.
            Disconnect();
            
            // A null wrapper means the device was already disposed, so a second call stops here.
            if (usb == null) {
                return;
            }

            if (poll.PollRunning) {
                StopUsbReadPoll();
            }
            usb.InternalPlugEvent -= UsbOnInternalPlugEvent;
            // The wrapper is set to null after disposal so later calls take the early return
            // above.
            usb.Dispose();
            usb = null;
        }

        public DeviceInfo DeviceInformation { get; }
        internal IMessageRouter ProtocolHandler => messageRouter;
        
        public void ResetDevice(bool factory = false)
        {
            byte factoryByte = factory ? (byte)1 : (byte)0;
            // Sends RESET with one data byte, 1 for a factory reset and 0 otherwise, without
            // waiting for a reply, then blocks the caller for 1.5 s.
            SendNativeCommand(NativeMessageType.RESET, new[]{factoryByte}, false);
            Thread.Sleep(1500);
        }

        public string FirmwareVersion
        {
            get {
                // Asks the protocol for the firmware id and decodes the returned bytes as ASCII.
                var returnMsg = messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.FIRMWARE_ID, null, true, true);
                return ascii.GetString(returnMsg.data);
            }
        }

        public const int VR_LEGACY_MESSAGE = 0;

        protected readonly ProductDescriptor.ProductId productId;

        protected void ControlTransferOut(int command, byte[] data)
        {
            lock(controlTransferLock) {
                usb.ControlTransferOut(command, data);
                // Resetting the poll after each write makes the loop read without sleeping until
                // it sees 20 empty reads.
                poll.Reset();
            }

            // Tracing is done outside the lock so it does not delay other transfers.
            if (RRTrace.usbTraceSwitch.TraceVerbose) {
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("OUT", data), "USB " + ConnectionDescription);
            }
        }

        protected byte[] ControlTransferIn(int command)
        {
            lock (controlTransferLock) {
                var result = usb.ControlTransferIn(command);
                // Only non-empty results are traced, which keeps idle polls out of the log.
                if (RRTrace.usbTraceSwitch.TraceVerbose && result.Length > 0) {
                    Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("IN", result), "USB " + ConnectionDescription);
                }
                return result;
            }
        }

        public ObvaRo4ProtocolHandler.ReturnMsg SendNativeCommand(NativeMessageType command, byte[] data, bool expectResponse)
        {
            return messageRouter.SendNativeMessage(command, data, expectResponse);
        }

        protected StreamIoConnState connectionState = StreamIoConnState.CLOSED;
        public StreamIoConnState ConnState {
            get => connectionState;
            private set {
                // Setting the current state again does nothing, so ConnectionClosed fires once per
                // change into CLOSED.
                if (value == connectionState) {
                    return;
                }
                connectionState = value;
                if (connectionState == StreamIoConnState.CLOSED && ConnectionClosed != null) {
                    ConnectionClosed(this, new EventArgs());
                }
            }
        }
        
        public event EventHandler<DataReadEventArgs> DataRead;
        public void OnDataRead(DataReadEventArgs drea) => DataRead?.Invoke(this, drea);

        public event EventHandler ConnectionClosed;

        public void Open()
        {
            // The state is set to OPEN first because StartUsbReadPoll does nothing unless the
            // stream is OPEN.
            ConnState = StreamIoConnState.OPEN;
            StartUsbReadPoll();
        }

        public void Close()
        {
            // Polling is stopped before the state changes, so ConnectionClosed handlers run with
            // no poll running.
            StopUsbReadPoll();
            ConnState = StreamIoConnState.CLOSED;
        }

        public void SendMsg(byte[] msg)
        {
            ControlTransferOut(VR_LEGACY_MESSAGE, msg);
        }

        public string IoPortName => throw new NotSupportedException();
        
        public abstract LocationInfo LocationInformation { get; set; }
        public string ConnectionDescription => LocationInformation.ToString();

        protected UsbPoll poll;

        protected void WaitHandleWaitOneHandleError(EventWaitHandle eventWaitHandle, int timeout)
        {
            // Waits up to UsbLockWaitTimeout, 2000 ms, then traces and throws
            // StreamIOTimeoutException if the handle was not signalled.
            if (eventWaitHandle.WaitOne(UsbLockWaitTimeout) == false) {
                // Could not get USB when required.
                string errStr = ConnectionDescription + " Timeout when attempting to connect to usb device.";
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errStr);
                throw new StreamIOTimeoutException(errStr);
            }
        }
        
        public abstract void IndicateModuleOutput(int moduleId);

        protected abstract void RemoveInstance();
        internal event EventHandler<UsbHotPlugHandler.UsbPlugHandlerEventArgs> InternalPlugEvent;
    }
}
