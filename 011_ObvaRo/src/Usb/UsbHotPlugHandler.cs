/*
 * Base for platform hotplug watchers, which report devices being added or removed, by serial
 * number, through two events. RaiseUsbPlugEvent calls the public subscribers and logs any
 * exception they throw rather than passing it back to the watcher. RaiseInternalUsbPlugEvent
 * serves listeners inside the assembly and lets their exceptions propagate.
 */
using System;
using System.Diagnostics;

namespace ObvaRo.Usb
{
    public abstract class UsbHotPlugHandler : IDisposable
    {
        public enum DevicePlugEventEnum
        {
            Added,
            Removed
        }

        /// <summary>
        /// Event payload holding the kind of change and the device serial number; ToString gives
        /// for example Device #1234 Added.
        /// </summary>
        public struct UsbPlugHandlerEventArgs
        {
            public DevicePlugEventEnum plugEventType;
            public int deviceSerialNumber;

            public override string ToString()
            {
                return string.Format("Device #{0} {1}", deviceSerialNumber, plugEventType);
            }
        }

        public abstract void Dispose();

        public event EventHandler<UsbPlugHandlerEventArgs> UsbPlugEvent;

        internal event EventHandler<UsbPlugHandlerEventArgs> InternalUsbPlugEvent; 

        protected void RaiseUsbPlugEvent(object sender, UsbPlugHandlerEventArgs args)
        {
            try
            {
                UsbPlugEvent?.Invoke(sender, args);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Error calling hot plug handler: " + e.Message, "USBDRWP");
            }
        }

        protected void RaiseInternalUsbPlugEvent(object sender, UsbPlugHandlerEventArgs args)
        {
            InternalUsbPlugEvent?.Invoke(sender, args);
        }

    }
}
