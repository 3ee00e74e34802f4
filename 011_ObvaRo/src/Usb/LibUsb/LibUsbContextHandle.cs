/*
 * Owns a native libusb context as a SafeHandle; when the runtime releases it, a valid handle is
 * passed to LibUsbImports.Exit, marked invalid and the close is traced.
 */
using System.Diagnostics;
using Microsoft.Win32.SafeHandles;
using ObvaRo.ObvaRo4;

namespace ObvaRo.Usb.LibUsb {
    public sealed class LibUsbContextHandle : SafeHandleZeroOrMinusOneIsInvalid {

        public LibUsbContextHandle() : base(true) {
        }

        override protected bool ReleaseHandle(){
            if (!IsInvalid) {
                LibUsbImports.Exit(base.handle);
                SetHandleAsInvalid();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsb context closed.", "LIBUSB");
            }
            return true;
        }
    }
}
