/*
 * Base for watching USB devices being plugged in and removed. It exposes two events: a public one
 * whose handler exceptions are caught and traced, and an internal one whose exceptions reach the
 * code that raised it. Subclasses supply Dispose and raise the events.
 */
using System;
using System.Diagnostics;
using ObvaRo.USB.Xmos;

namespace ObvaRo.USB
{
    /// <summary>
    /// Watch the hot plug events of the USB devices.
    /// </summary>
    public abstract class UsbHotPlugHandler : IDisposable
    {
        public enum DevicePlugEventEnum {
            Added,
            Removed
        }

        // NB Disposable
        public abstract void Dispose();

        internal event EventHandler<UsbPlugHandlerEventArgs> InternalUsbPlugEvent;
        public event EventHandler<UsbPlugHandlerEventArgs> UsbPlugEvent;

        protected void RaiseUsbPlugEvent(object sender, UsbPlugHandlerEventArgs args)
        {
            try {
                // A throwing handler is traced and not rethrown, so a fault in user code does not
                // stop the hot-plug source.
                UsbPlugEvent?.Invoke(sender, args);
            }
            catch (Exception e) {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Error calling hot plug handler: " + e.Message, UsbDriverWrapper.traceCat);
            }
        }

        protected void RaiseInternalUsbPlugEvent(object sender, UsbPlugHandlerEventArgs args)
        {
            // Unlike RaiseUsbPlugEvent, this raises without a catch, so handler exceptions reach
            // the caller.
            InternalUsbPlugEvent?.Invoke(sender, args);
        }

        public struct UsbPlugHandlerEventArgs {
            public DevicePlugEventEnum plugEventType;
            public int deviceSerialNumber;
            public override string ToString() => $"Device #{deviceSerialNumber} {plugEventType}";
        }
    }
}
