/*
 * Base class for platform USB drivers: subclasses supply the control, bulk, pipe and reset
 * operations, while this class keeps the device description, an unplug flag and a
 * claimed-interface record for them to share. The no-data ControlTransferOut overload forwards to
 * the three-argument form with an empty buffer. RaiseInternalPlugEvent lets code inside the
 * assembly pass plug events to listeners on a single wrapper.
 */
using System;

namespace ObvaRo.Usb
{
    public abstract class UsbDriverWrapper : IUsbDriverWrapper
    {
        /// <summary>
        /// Records whether an interface has been claimed and which index it has.
        /// </summary>
        public struct ClaimedInterfaceInfo
        {
            public bool isInterfaceClaimed;
            public int interfaceIndex;
        }

        public const string traceCat = "USBDRWP";

        protected UsbDriverWrapper(UsbDeviceInfo usbDeviceInfo)
        {
            UsbDeviceInfo = usbDeviceInfo;
        }

        public UsbDeviceInfo UsbDeviceInfo { get; }

        /// <summary>
        /// Starts false; subclasses set it when the device goes away.
        /// </summary>
        protected bool usbUnplugged = false;
        protected ClaimedInterfaceInfo claimedInterfaceInfo;

        public abstract void Dispose();

        public abstract void ClaimInterface(int index);

        public abstract void ReleaseInterface(int index);

        public abstract int ControlTransferOut(int command, byte[] data);

        public abstract int ControlTransferOut(int command, int value, byte[] data);

        /// <summary>
        /// A vendor command with no data.
        /// </summary>
        public int ControlTransferOut(int command, int value = 0) => ControlTransferOut(command, value, new byte[0]);
        
        public abstract byte[] ControlTransferIn(int command, int value = 0, int index = 0);

        public abstract void BulkTransferOut(byte[] data);

        public abstract byte[] BulkTransferIn();

        public abstract void AbortPipe(int pipeNumber);

        public abstract void ResetPipe(int pipeNumber);

        public abstract void ResetDevice();

        /// <summary>
        /// Internal, so only code in this assembly can subscribe.
        /// </summary>
        internal event EventHandler<UsbHotPlugHandler.UsbPlugHandlerEventArgs> InternalPlugEvent;

        internal void RaiseInternalPlugEvent(UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs)
        {
            InternalPlugEvent?.Invoke(this, plugEventArgs);
        }

    }
}
