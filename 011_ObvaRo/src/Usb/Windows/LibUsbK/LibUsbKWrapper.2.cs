/*
 * Drives one opened libusbK device behind the UsbDriverWrapper interface: interface claim and
 * release, vendor control transfers in both directions, and pipe and device reset. Each wrapper
 * subscribes to the shared hot-plug handler's internal event when it is constructed and
 * unsubscribes in Dispose. It reacts only to events carrying its own serial number. On removal it
 * releases interface 0, frees the handle and sets usbUnplugged, after which each driver call here
 * throws UsbDeviceUnpluggedException. Exit disposes the shared hot-plug handler.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using libusbK;
using ObvaRo.Util;
using ObvaRo.USB.Xmos;

namespace ObvaRo.USB.Windows.LibUsbK
{
    public class LibUsbKWrapper : UsbDriverWrapper
    {
        /// <summary>
        /// A TypeInitializationException raised while reaching or disposing the handler is traced
        /// rather than rethrown.
        /// </summary>
        public static void Exit()
        {
            try
            {
                LibUsbKHotPlugHandler.Instance.Dispose();
            }
            catch (TypeInitializationException ex)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, ex, traceCat);
            }
        }
        
        internal LibUsbKWrapper(LibUsbKDeviceInfo usbDeviceInfo) : base(usbDeviceInfo)
        {    
            UsbDevice = usbDeviceInfo.UsbDevice;               
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbKWrapper.ctor(). {UsbDeviceInfo.SerialNumber}", traceCat);

            // Reaching Instance creates and registers the hot-plug handler if it does not exist
            // yet.
            LibUsbKHotPlugHandler.Instance.InternalUsbPlugEvent += this.HotPlugEventHandler;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Added hot plug handler for device {UsbDeviceInfo.SerialNumber}", traceCat);
        }

        public override void Dispose()
        {
            // Nulling UsbDevice makes a second Dispose skip the free, while the unsubscribe below
            // still runs every time.
            if (UsbDevice != null)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbKWrapper.Dispose(). {UsbDeviceInfo.SerialNumber}", traceCat);
                this.UsbDevice.Free();
                this.UsbDevice.Dispose();
                UsbDevice = null;
            }
            LibUsbKHotPlugHandler.Instance.InternalUsbPlugEvent -= this.HotPlugEventHandler;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Removed hot plug handler for device {UsbDeviceInfo.SerialNumber}", traceCat);
        }

        private libusbK.UsbK UsbDevice { get; set; }
        
        private void HotPlugEventHandler(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs)
        {
            // All wrappers share one handler, so events for other devices are ignored here.
            if (plugEventArgs.deviceSerialNumber != UsbDeviceInfo.SerialNumber)
            {
                return;
            }
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, 
                $"HotPlugEventHandler() {UsbDeviceInfo.SerialNumber} {plugEventArgs.plugEventType}", traceCat);

            if (plugEventArgs.plugEventType == UsbHotPlugHandler.DevicePlugEventEnum.Removed)
            {
                // The interface is released before usbUnplugged is set, because once the flag is
                // set ReleaseInterface throws.
                this.ReleaseInterface(0);
                this.UsbDevice?.Free();
                this.UsbDevice = null;
                this.usbUnplugged = true;
            }
            
            // Both added and removed events for this device are forwarded to the wrapper's own
            // subscribers.
            RaiseInternalPlugEvent(plugEventArgs);
        }

        //----------------------------------------------------------------------
        // Driver calls - claim interfaces etc.
        //----------------------------------------------------------------------
        public override void ClaimInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ClaimInterface( {interfaceIndex} )", traceCat);
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            // Passing true makes libusbK treat the byte as an interface index rather than an
            // interface number.
            var isSuccess = UsbDevice.ClaimInterface((byte)interfaceIndex, true);

            if (isSuccess)
            {
                // Recorded only on success; a failed claim throws and leaves the previous record
                // unchanged.
                this.claimedInterfaceInfo.interfaceIndex = interfaceIndex;
                this.claimedInterfaceInfo.isInterfaceClaimed = true;
                return;
            }
 
            var message = $"Unable to claim USB interface {interfaceIndex} so no connection to device available. Maybe in use by another application?";
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, message, traceCat);
            throw new LibUsbKException(message);
        }

        public override void ReleaseInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ReleaseInterface( {interfaceIndex} )", traceCat);
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            var isSuccess = UsbDevice.ReleaseInterface((byte)interfaceIndex, true);

            // A failed release is only traced, and isInterfaceClaimed stays true.
            if (isSuccess)
            {
                this.claimedInterfaceInfo.isInterfaceClaimed = false;
                return;
            }
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, $"Error when attempting to release USB interface {interfaceIndex}.", traceCat);
        }

        public override int ControlTransferOut(int command, byte[] data)
        {
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            // 0x40 is host-to-device, vendor request, device recipient; Value and Index are always
            // 0 and the data length goes in the setup packet.
            var setup = new WINUSB_SETUP_PACKET
            {
                RequestType = 0x40,
                Request = (byte)command,
                Value = 0,
                Index = 0,
                Length = (ushort)data.Length
            };

            bool isSuccess;
            int transfered;
            // Pinning gives the native call a fixed address; the finally block unpins it even if
            // the transfer throws.
            var dataHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                isSuccess = UsbDevice.ControlTransfer(setup, Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out transfered, IntPtr.Zero);
            }
            finally
            {
                dataHandle.Free();
            }
            if (isSuccess)
            {
                return transfered;
            }
            
            // The last Win32 error is wrapped as the inner exception so that the native cause is
            // kept.
            var ex = new LibUsbKException(
                $"Error sending command {command} on ControlTransferOut().", new Win32Exception(Marshal.GetLastWin32Error()));
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, ex.Message, "USB");
            throw ex;
        }

        /// <summary>
        /// Assumes that the read packet will be 64 bytes or less. Use BulkIn() for larger.
        /// </summary>
        public override byte[] ControlTransferIn(int command)
        {
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            // 0xC0 is device-to-host, vendor request, device recipient; it always asks for up to
            // 64 bytes.
            var setup = new WINUSB_SETUP_PACKET
            {
                RequestType = 0xC0,
                Request = (byte)command,
                Value = 0,
                Index = 0,
                Length = (ushort)64
            };

            var dataIn = new byte[64];
            bool isSuccess;
            int transfered;
            var dataInHandle = GCHandle.Alloc(dataIn, GCHandleType.Pinned);
            try
            {
                isSuccess = UsbDevice.ControlTransfer(setup, Marshal.UnsafeAddrOfPinnedArrayElement(dataIn, 0), dataIn.Length, out transfered, IntPtr.Zero);
            }
            finally
            {
                dataInHandle.Free();
            }

            if (!isSuccess)
            {
                var ex = new LibUsbKException(
                    $"Error with command {command} on ControlTransferIn().", new Win32Exception(Marshal.GetLastWin32Error()));
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, ex.Message, traceCat);
                throw ex;
            }
            if (transfered > 64)
            {
                throw new VendorRequestFailedException($"Error reading data. Length of transferred data should not be > 64. Value={transfered}.");
            }
            // Only the bytes actually received are returned; for example, 12 transferred bytes
            // give a 12-element array.
            return dataIn.Take(transfered).ToArray();
        }
        
        public override void ResetPipe(int pipeNumber)
        {
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            // The int is cast to a byte, so only its low 8 bits reach libusbK.
            UsbDevice.ResetPipe((byte)pipeNumber);
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Pipe {pipeNumber} reset.", traceCat);
        }

        public override void ResetDevice()
        {
            if (this.usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }

            UsbDevice.ResetDevice();
        }
    }
}
