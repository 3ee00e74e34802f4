/*
 * Drives one opened libusb device: control transfers, bulk transfers on endpoint 1 in both
 * directions, and claiming and releasing an interface. It takes over the device handle from the
 * LibUsbDeviceInfo that LibUsbDeviceFactory gives it, and disposes that handle in Dispose or when
 * the device is unplugged. It listens to the shared hot-plug handler but acts only on events for
 * its own serial number. After a removal, ClaimInterface and ReleaseInterface throw
 * UsbDeviceUnpluggedException.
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
    public class LibUsbWrapper : UsbDriverWrapper
    {
        private readonly LibUsbHotPlugHandler hotPlugHandler;

        /// <summary>
        /// The wrapper takes over the handle stored in the info, so that handle must not be
        /// disposed separately while the wrapper is in use.
        /// </summary>
        internal LibUsbWrapper(LibUsbDeviceInfo usbDeviceInfo, LibUsbHotPlugHandler hotPlugHandler) : base(
            usbDeviceInfo)
        {
            this.UsbDevice = usbDeviceInfo.UsbDeviceHandle;
            this.hotPlugHandler = hotPlugHandler;

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbWrapper.ctor(). {this.UsbDeviceInfo.SerialNumber}", traceCat);

            // Bind to hotplug handler
            this.hotPlugHandler.InternalUsbPlugEvent += this.HotPlugEventHandler;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Added hot plug handler for device {this.UsbDeviceInfo.SerialNumber}", traceCat);
        }

        /// <summary>
        /// Also works after an unplug has already closed the handle, since UsbDevice is then null.
        /// Unsubscribing stops the shared handler from keeping a reference to this wrapper and
        /// calling it after disposal.
        /// </summary>
        public override void Dispose()
        {
            this.UsbDevice?.Dispose();
            this.UsbDevice = null;

            // Remove hotplug event handler
            this.hotPlugHandler.InternalUsbPlugEvent -= this.HotPlugEventHandler;

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Removed hot plug handler for device {this.UsbDeviceInfo.SerialNumber}", traceCat);
        }

        private LibUsbDeviceHandle UsbDevice { get; set; }

        /// <summary>
        /// Device has been removed. Release any interfaces claimed
        /// previously.
        /// </summary>
        private void HotPlugEventHandler(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs)
        {
            // The hot-plug handler raises events for every device, so events for other serial
            // numbers are ignored here.
            if (plugEventArgs.deviceSerialNumber != this.UsbDeviceInfo.SerialNumber)
            {
                return;
            }

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"HotPlugEventHandler() {this.UsbDeviceInfo.SerialNumber} {plugEventArgs.plugEventType}", traceCat);

            if (plugEventArgs.plugEventType == UsbHotPlugHandler.DevicePlugEventEnum.Removed)
            {
                // The interface must be released before usbUnplugged is set, because
                // ReleaseInterface throws once that flag is true. Interface 0 is released whatever
                // index was claimed.
                this.ReleaseInterface(0);

                this.UsbDevice?.Dispose();
                this.UsbDevice = null;
                
                // From here on, ClaimInterface and ReleaseInterface throw
                // UsbDeviceUnpluggedException.
                this.usbUnplugged = true;
            }

            // Every event for this device, whether a removal or not, is passed on to the wrapper's
            // own listeners.
            this.RaiseInternalPlugEvent(plugEventArgs);
        }

        public override void ClaimInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ClaimInterface( {interfaceIndex} )", LibUsbDeviceFactory.traceCat);
            
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            
            LibUsbImports.LibUsbError result = LibUsbImports.ClaimInterface(this.UsbDevice, interfaceIndex);
            if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
            {
                throw new LibUsbException(
                    $"Unable to claim USB interface {interfaceIndex} so no connection to device available. Maybe in use by another application?", result);
            }

            // The claim is recorded in claimedInterfaceInfo only after libusb reports success.
            this.claimedInterfaceInfo.interfaceIndex = interfaceIndex;
            this.claimedInterfaceInfo.isInterfaceClaimed = true;
        }

        public override void ReleaseInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ReleaseInterface( {interfaceIndex} )", LibUsbDeviceFactory.traceCat);
            
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }

            // A failed release is only traced, and the interface is still marked as not claimed.
            LibUsbImports.LibUsbError result = LibUsbImports.ReleaseInterface(this.UsbDevice, interfaceIndex);
            if (result != LibUsbImports.LibUsbError.LIBUSB_SUCCESS)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, $"Error when attempting to release USB interface {interfaceIndex}.", traceCat);
            }

            this.claimedInterfaceInfo.isInterfaceClaimed = false;
        }

        public override int ControlTransferOut(int command, byte[] data)
        {
            // Sends the request with a value of 0.
            return ControlTransferOut(command, 0, data);
        }

        public override int ControlTransferOut(int command, int value, byte[] data)
        {
            // The request type is vendor, with the direction bit clear (host to device) and
            // recipient device. The index is always zero. A timeout of 0 tells libusb to
            // wait with no limit.
            int bytesTransferred = LibUsbImports.ControlTransfer(UsbDevice, (byte)LibUsbImports.LibUsbRequestType.LIBUSB_REQUEST_TYPE_VENDOR, (byte)command, 
                (ushort)value, 0, 
                data, (ushort)data.Length, 0);
            // A negative count is a libusb error code, cast to LibUsbError for the exception.
            if (bytesTransferred < 0)
            {
                throw new LibUsbException("Error in control transfer.", (LibUsbImports.LibUsbError)bytesTransferred);
            }

            return bytesTransferred;
        }

        /// <summary>
        /// Setting 0x80 turns the vendor request around to device-to-host. At most 64 bytes come
        /// back, and the result is cut to the bytes actually transferred: a 10-byte reply gives a
        /// 10-element array. The timeout of 0 waits with no limit.
        /// </summary>
        public override byte[] ControlTransferIn(int command, int value = 0, int index = 0)
        {
            byte[] data = new byte[64];
            int transferred = LibUsbImports.ControlTransfer(UsbDevice, (byte)(0x80 | (byte)LibUsbImports.LibUsbRequestType.LIBUSB_REQUEST_TYPE_VENDOR | (byte)LibUsbImports.LibUsbRequestRecipient.LIBUSB_RECIPIENT_DEVICE),
                (byte)command, (ushort)value, (ushort)index, 
                data, (ushort)data.Length, 0);

            if (transferred < 0)
            {
                throw new LibUsbException("Error in control transfer.", (LibUsbImports.LibUsbError)transferred);
            }
                
            return new ArraySegment<byte>(data, 0, transferred).ToArray();
        }

        /// <summary>
        /// Bulk data goes out on endpoint 1 OUT (0x01) and comes in on endpoint 1 IN (0x81), 64 bytes at most per
        /// read; a read that times out returns no data.
        /// </summary>
        public override void BulkTransferOut(byte[] data)
        {
            int result = LibUsbImports.BulkTransfer(UsbDevice, 0x01, data, (ushort)data.Length, out IntPtr transferred, BulkTimeout);
            // A write that sends fewer bytes than it was given also throws.
            if (result < 0 || (int)transferred != data.Length)
                throw new LibUsbException("Error with bulk transfer on EP1 out.", (LibUsbImports.LibUsbError)result);
        }

        public override byte[] BulkTransferIn()
        {
            byte[] data = new byte[64];
            int result = LibUsbImports.BulkTransfer(UsbDevice, 0x81, data, (ushort)data.Length, out IntPtr transferred, BulkTimeout);
            // A timeout is not an error here: whatever bytes arrived are returned, so the result
            // may be empty.
            if (result < 0 && (LibUsbImports.LibUsbError)result != LibUsbImports.LibUsbError.LIBUSB_ERROR_TIMEOUT)
                throw new LibUsbException("Error with bulk transfer on EP1 in.", (LibUsbImports.LibUsbError)result);
            return new ArraySegment<byte>(data, 0, (int)transferred).ToArray();
        }

        /// <summary>
        /// In milliseconds, as libusb takes it, and used for both bulk directions.
        /// </summary>
        private const int BulkTimeout = 1000;

        /// <summary>
        /// Transfers here are synchronous, so no transfer is left on a pipe to abort.
        /// </summary>
        public override void AbortPipe(int pipeNumber)
        {
        }

        public override void ResetPipe(int pipeNumber)
        {
            // The pipe number is used as the endpoint address, such as 0x81 for the bulk IN
            // endpoint.
            LibUsbImports.ClearHalt(UsbDevice, (byte)pipeNumber);
        }

        public override void ResetDevice()
        {
            LibUsbImports.ResetDevice(UsbDevice);
        }
    }
}
