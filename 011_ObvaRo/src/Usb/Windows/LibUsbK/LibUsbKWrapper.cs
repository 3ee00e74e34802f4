/*
 * Drives a USB device through a libusbK handle taken from LibUsbKDeviceInfo, offering vendor
 * control transfers on endpoint 0, bulk transfers on endpoint 1, and pipe and device resets. Each
 * wrapper subscribes to the shared LibUsbKHotPlugHandler when constructed and unsubscribes in
 * Dispose. When a removal event names this device's serial number, the handle is freed and
 * usbUnplugged is set. After that every claim, transfer and reset throws
 * UsbDeviceUnpluggedException, while ReleaseInterface and AbortPipe return quietly on the null
 * handle. Plug events for this device are passed on through RaiseInternalPlugEvent.
 */
using System;
using System.Diagnostics;
using System.Linq;
using ObvaRo.Util;
using usb_device_t = libusbK.UsbK;
using static ObvaRo.Util.FormatConversion;

namespace ObvaRo.Usb.Windows.LibUsbK
{
    /// <summary>
    /// Wraps using the drivers produced by LibusbK to do the actual work.
    /// LibusbK works by having a WinUSB driver provide basic access to a USB device that we can then communicate
    /// with and we provide the driver .inf files for that purpose.
    /// </summary>
    public class LibUsbKWrapper : UsbDriverWrapper
    {
        /// <summary>
        /// Null after Dispose or an unplug event; the methods that skip the usbUnplugged check test
        /// it for null instead.
        /// </summary>
        private usb_device_t UsbDevice { get; set; }

        /// <summary>
        /// Called when application is exiting to perform cleanup.
        /// </summary>
        public static void Exit()
        {
            // Disposes the shared hot plug handler. A failure, including one from the handler's
            // static initialisation, is traced and not rethrown.
            try
            {
                LibUsbKHotPlugHandler.Instance.Dispose();
            }
            catch(TypeInitializationException ex)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, ex, traceCat);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, ex, traceCat);
            }
        }


        /// <summary>
        /// Takes the handle from the device info and subscribes to hot plug events, so each wrapper
        /// must be disposed to drop its subscription.
        /// </summary>
        internal LibUsbKWrapper(LibUsbKDeviceInfo usbDeviceInfo) :  base(usbDeviceInfo)
        {
            UsbDevice = usbDeviceInfo.UsbDevice;

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbKWrapper.ctor(). {UsbDeviceInfo.SerialNumber}", traceCat);

            LibUsbKHotPlugHandler.Instance.InternalUsbPlugEvent += HotPlugEventHandler;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Added hot plug handler for device {usbDeviceInfo.SerialNumber}", traceCat);

        }


        public override void Dispose()
        {
            // Frees and disposes the handle only if it is still held, because the unplug handler
            // may already have freed and cleared it. The hot plug subscription is removed either
            // way.
            if (UsbDevice != null)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"LibUsbKWrapper.Dispose(). {UsbDeviceInfo.SerialNumber}", traceCat);
                UsbDevice.Free();
                UsbDevice.Dispose();
                UsbDevice = null;
            }
            LibUsbKHotPlugHandler.Instance.InternalUsbPlugEvent -= HotPlugEventHandler;
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Removed hot plug handler for device {UsbDeviceInfo.SerialNumber}", traceCat);
        }


        private void HotPlugEventHandler(object sender, UsbHotPlugHandler.UsbPlugHandlerEventArgs plugEventArgs)
        {
            // Events for other serial numbers are ignored. On removal, interface 0 is released
            // before the handle is freed and nulled, because ReleaseInterface returns early on a
            // null handle. The event is then forwarded for both additions and removals.
            if (plugEventArgs.deviceSerialNumber != UsbDeviceInfo.SerialNumber)
            {
                return;
            }

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"HotPlugEventHandler() {UsbDeviceInfo.SerialNumber} {plugEventArgs.plugEventType}", traceCat);
            if (plugEventArgs.plugEventType is UsbHotPlugHandler.DevicePlugEventEnum.Removed)
            {
                ReleaseInterface(0);
                UsbDevice?.Free();
                UsbDevice = null;
                usbUnplugged = true;
            }

            RaiseInternalPlugEvent(plugEventArgs);
        }


        /// <summary>
        /// Records the claimed index and flag only on success; a refused claim is traced and thrown
        /// as LibUsbKException.
        /// </summary>
        public override void ClaimInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ClaimInterface( {interfaceIndex} )", traceCat);
            if(usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            if (UsbDevice.ClaimInterface((byte)interfaceIndex, true))
            {
                claimedInterfaceInfo.interfaceIndex = interfaceIndex;
                claimedInterfaceInfo.isInterfaceClaimed = true;
            }
            else
            {
                string errorStr = $"Unable to claim USB interface {interfaceIndex} so no connection to device available. Maybe in use by another application?";
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errorStr, traceCat);
                throw new LibUsbKException(errorStr);
            }
        }




        /// <summary>
        /// Returns quietly when the handle is gone. A failed release is only traced and leaves the
        /// claimed flag set.
        /// </summary>
        public override void ReleaseInterface(int interfaceIndex)
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"ReleaseInterface( {interfaceIndex} )", traceCat);
            if (UsbDevice == null)
            {
                return;
            }
            if (UsbDevice.ReleaseInterface((byte)interfaceIndex, true))
            {
                claimedInterfaceInfo.isInterfaceClaimed = false;
            }
            else
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, $"Error when attempting to release USB interface {interfaceIndex}.", traceCat);
            }
        }



        /// <summary>
        /// Sends the request with value 0.
        /// </summary>
        public override int ControlTransferOut(int command, byte[] data)
        {
            return this.ControlTransferOut(command, 0, data);
        }




        /// <summary>
        /// Sends data as a host-to-device vendor request with index 0 and returns the byte count
        /// the driver reports. A failed transfer throws LibUsbKException wrapping the Win32 error.
        /// </summary>
        public override int ControlTransferOut(int command, int value, byte[] data)
        {
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            libusbK.WINUSB_SETUP_PACKET vendorCmd = default;

            unsafe
            {
                vendorCmd.RequestType = 0x40; // endpoint = 00000000, vendor = 01000000
                vendorCmd.Request = (byte)command;
                vendorCmd.Value = (ushort)value;
                vendorCmd.Index = 0; // future use
                vendorCmd.Length = (ushort)data.Length;

                // fixed pins the array, so the address from UnsafeAddrOfPinnedArrayElement stays
                // valid for the duration of the call.
                fixed (byte* p = data)
                {
                    if (UsbDevice.ControlTransfer(vendorCmd, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out var lengthTransferred, System.IntPtr.Zero))
                    {
                        return lengthTransferred;
                    }

                    LibUsbKException errEx = new($"Error sending command {command} on ControlTransferOut().",
                        new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errEx.Message, "USB");
                    throw errEx;
                }
            }
        }




        /// <summary>
        /// Asks for up to 64 bytes in a device-to-host vendor request and returns only the bytes
        /// received, so an 8-byte reply yields an 8-element array. A reported count above the
        /// buffer size throws VendorRequestFailedException.
        /// </summary>
        public override byte[] ControlTransferIn(int command, int value = 0, int index = 0)
        {
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            libusbK.WINUSB_SETUP_PACKET vendorCmd = default;
            const int maxBuffer = 64;

            unsafe
            {
                vendorCmd.RequestType = 0xC0; // endpoint = 00000000, vendor = 01000000, In = 10000000
                vendorCmd.Request = (byte)command;
                vendorCmd.Value = (ushort)value;
                vendorCmd.Index = (ushort)index;
                vendorCmd.Length = maxBuffer;

                byte[] data = new byte[maxBuffer];

                fixed (byte* _x = data)
                {
                    if (! UsbDevice.ControlTransfer(vendorCmd, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data, 0), data.Length, out var lengthTransferred, System.IntPtr.Zero))
                    {
                        LibUsbKException errEx = new($"Error with command {command} on ControlTransferIn().", 
                                                        new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errEx.Message, traceCat);
                        throw errEx;
                    }

                    if (lengthTransferred > maxBuffer)
                    {
                        throw new VendorRequestFailedException($"Error reading data. Length of transferred data should not be > {maxBuffer}. Value={lengthTransferred}.");
                    }
                    
                    return new ArraySegment<byte>(data, 0, lengthTransferred).ToArray();                    
                }
            }
        }
        

        /// <summary>
        /// Writes the whole array to pipe 0x01 (endpoint 1 OUT) in one call. A partial write, such
        /// as 40 of 64 bytes, throws instead of retrying.
        /// </summary>
        public override void BulkTransferOut(byte[] data)
        {
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            const byte pipeID = 0x01;
            unsafe
            {
                fixed (byte* p = data)
                {
                    if (!UsbDevice.WritePipe(pipeID, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data, 0),
                            data.Length, out var total, System.IntPtr.Zero))
                    {
                        string errorMsg = "Error with Bulk transfer on EP1 out.";
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errorMsg, "USB");
                        throw new LibUsbKException(errorMsg,
                            new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error()));

                    }
                    if (total != data.Length)
                    {
                        string errorMsg = $@"Bulk transfer error EP1 out. Only {total} bytes of {data.Length} transferred.";
                        Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errorMsg, "USB");
                        throw new LibUsbKException(errorMsg);
                    }
                }
            }
        }




        /// <summary>
        /// Reads up to 64 bytes from pipe 0x81 (endpoint 1 IN) and returns only the bytes received.
        /// </summary>
        public override byte[] BulkTransferIn()
        {
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            const byte pipeID = 0x81;
            const int maxbuffer = 64;
            unsafe
            {
                byte[] data = new byte[maxbuffer];
                int lengthTransferred = 0;
                fixed (byte* x = data)
                {

                    if (UsbDevice.ReadPipe(pipeID, System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(data, 0),
                            data.Length, out lengthTransferred, System.IntPtr.Zero) == false)
                    {
                        // When the error is 995 nothing is thrown; the method returns the first
                        // lengthTransferred bytes, which may be none.
                        int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                        //995 is a bit different for libusbK - seems to occur when no response form device to a cmd which asks for active signals
                        if (err != 995)
                        {
                            string errorMsg = $@"Error with Bulk transfer on EP1 in. Error code = {err}";
                            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, errorMsg, "USB");
                            throw new LibUsbKException(errorMsg, new System.ComponentModel.Win32Exception(err));
                        }
                    }
                }
                return data.Take(lengthTransferred).ToArray();
            }
        }




        /// <summary>
        /// Throws once unplugged; the pipe number is narrowed to a byte, as in AbortPipe.
        /// </summary>
        public override void ResetPipe(int pipeNumber)
        {
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            UsbDevice.ResetPipe((byte)pipeNumber);
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Pipe {pipeNumber} reset.", traceCat);
        }



        public override void AbortPipe(int pipeNumber)
        {
            // Unlike the transfer methods, this does not check usbUnplugged; it returns quietly
            // when an unplug or Dispose has freed the handle.
            if (UsbDevice == null)
            {
                return;
            }
            UsbDevice.AbortPipe((byte)pipeNumber);
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, $"Pipe {pipeNumber} aborted.", traceCat);
        }




        public override void ResetDevice()
        {
            // Throws once unplugged; otherwise asks libusbK to reset the device.
            if (usbUnplugged)
            {
                throw new UsbDeviceUnpluggedException();
            }
            UsbDevice.ResetDevice();
        }
    }


}
