/*
 * Owns an open libusb device handle as a SafeHandle; on release a valid handle is passed to
 * LibUsbImports.Close, marked invalid and the close is traced.
 */
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using ObvaRo.ObvaRo4;

namespace ObvaRo.Usb.LibUsb {
    public class LibUsbDeviceHandle : SafeHandleZeroOrMinusOneIsInvalid {

        public LibUsbDeviceHandle() : base(true) {
        }

        override protected bool ReleaseHandle(){
            if (!IsInvalid) {
                LibUsbImports.Close(base.handle);
                SetHandleAsInvalid();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsb device handle closed.", "LIBUSB");
            }
            return true;
        }
    }
}
