/*
 * Base for the driver layer that talks to one USB device. Subclasses provide claiming and
 * releasing interfaces, control transfers in and out, pipe and device reset, and Dispose. The base
 * holds the device info and an internal plug event that can be raised with this wrapper as sender.
 */
using System;

namespace ObvaRo.USB.Xmos
{
    public abstract class UsbDriverWrapper : IDisposable
    {
        public const string traceCat = "USBDRWP";

        protected bool usbUnplugged;
        
        protected UsbDriverWrapper(UsbDeviceInfo usbDeviceInfo) {
            UsbDeviceInfo = usbDeviceInfo;
        }
        
        public abstract void Dispose();

        public struct ClaimedInterfaceInfo {
            public bool isInterfaceClaimed;
            public int interfaceIndex;
        };
        /// <summary>
        /// Records whether an interface is claimed and which one; subclasses keep it up to date.
        /// </summary>
        protected ClaimedInterfaceInfo claimedInterfaceInfo;

        public abstract void ClaimInterface(int index);
        public abstract void ReleaseInterface(int index);
        
        public abstract bool ControlTransferOut(int command, byte[] data);
        public abstract byte[] ControlTransferIn(int command);
        
        public abstract void ResetPipe(int pipeNumber);
        public abstract void ResetDevice();

        public UsbDeviceInfo UsbDeviceInfo { get; }

        internal event EventHandler<UsbHotPlugHandler.UsbPlugHandlerEventArgs> InternalPlugEvent;

        /// <summary>
        /// Raises the event with this wrapper as sender; XmosUsbDevice handles it to react when the
        /// device is removed.
        /// </summary>
        internal void RaiseInternalPlugEvent(UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs) => InternalPlugEvent?.Invoke(this, plugEventArgs);
    }
}
