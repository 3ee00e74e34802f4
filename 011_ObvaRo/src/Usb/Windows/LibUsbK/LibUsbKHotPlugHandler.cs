/*
 * Keeps a single libusbK hot-plug registration for devices whose ID matches the vendor ID pattern,
 * and turns its add and remove callbacks into events that carry the device's serial number. On an
 * add, internal subscribers such as the driver wrappers are raised before application subscribers;
 * on a remove the order is reversed. Dispose frees the libusbK handle and clears the singleton, so
 * the next access to Instance creates and registers a new one. On a system that is not Windows or
 * lacks libusbK, the constructor returns before creating any handle.
 */
using ObvaRo.Util;
using System;
using System.Diagnostics;
using System.Linq;

namespace ObvaRo.Usb.Windows.LibUsbK
{
    public class LibUsbKHotPlugHandler : UsbHotPlugHandler
    {
        
        
        /// <summary>
        /// Created on first access; wrappers and Exit both reach the handler through this property.
        /// </summary>
        public static LibUsbKHotPlugHandler Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LibUsbKHotPlugHandler();
                }
                return instance;
            }
        }

        private LibUsbKHotPlugHandler()
        {
            // Returning early leaves hotPlugHandler null, so Dispose then only clears the
            // singleton.
            if (!Util.FeatureSet.IsWindows || !Util.FeatureSet.IsLibUsbKInstalled)
            {
                return;
            }

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsbKHotPlugHandler().ctor.", "USB");
            
            // Matches any product from the vendor ID, written as four uppercase hex digits after
            // USB\VID_ and followed by a wildcard.
            var pattern = new libusbK.KLST_PATTERN_MATCH
            {
                DeviceID = $@"USB\VID_{UsbDeviceInfo.OBVARO_VID:X4}*"
            };
            // PLUG_ALL_ON_INIT makes libusbK report devices already attached as added when the
            // handler is registered.
            this.hotPlugParams = new libusbK.KHOT_PARAMS
            {
                Flags = libusbK.KHOT_FLAG.PLUG_ALL_ON_INIT,
                OnHotPlug = HotPlugEventHandler,
                PatternMatch = pattern
            };
            this.hotPlugHandler = new libusbK.HotK(ref this.hotPlugParams);
        }

        public override void Dispose()
        {
            if (this.hotPlugHandler != null)
            {
                this.hotPlugHandler.Free();
                System.Diagnostics.Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "LibUsbKHotPlugHandler() Disposed of the hot plug handler.", "USB");
            }
            instance = null;
        }

        
        /// <summary>
        /// Any exception from subscribers is caught and traced, so none propagates back into the
        /// libusbK callback.
        /// </summary>
        private void HotPlugEventHandler(libusbK.KHOT_HANDLE hotHandle, libusbK.KLST_DEVINFO_HANDLE deviceInfoK, libusbK.KLST_SYNC_FLAG plugType)
        {
            try
            {
                switch (plugType)
                {
                    case libusbK.KLST_SYNC_FLAG.ADDED:
                        {
                            var args = this.CreateEventArgs(UsbHotPlugHandler.DevicePlugEventEnum.Added, deviceInfoK);
                            // Important to call internal events first so the USB device is opened ready for when application receives the event.       
                            this.RaiseInternalUsbPlugEvent(this, args);
                            this.RaiseUsbPlugEvent(this, args);
                        }
                        break;

                    case libusbK.KLST_SYNC_FLAG.REMOVED:
                        {
                            var args = this.CreateEventArgs(UsbHotPlugHandler.DevicePlugEventEnum.Removed, deviceInfoK);
                            // On removal, application subscribers hear first; internal subscribers
                            // then release and free the device.
                            this.RaiseUsbPlugEvent(this, args);
                            this.RaiseInternalUsbPlugEvent(this, args);
                        }
                        break;

                    // Other sync flags are traced and no event is raised.
                    default:
                        System.Diagnostics.Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceWarning, 
                            $"LibUsbKHotPlugHandler. HOT PLUG: Unknown plug type '{plugType}'.", "USB");
                        break;
                }
            }
            catch (Exception ex)
            {
                string message = "LibUsbKHotPlugHandler() Error from USB plug handler: " + ex.Message;
                System.Diagnostics.Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, message, "USB");
            }
        }

        private UsbHotPlugHandler.UsbPlugHandlerEventArgs CreateEventArgs(UsbHotPlugHandler.DevicePlugEventEnum eventType, libusbK.KLST_DEVINFO_HANDLE deviceInfoK)
        {
            // Wrappers compare this converted serial against their own to decide whether an event
            // is theirs.
            var serialNumber = DeviceInfo.CheckAndConvertSerialNumber(deviceInfoK.SerialNumber, false);

            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, 
                $"LibUsbKHotPlugHandler. HOT PLUG: {eventType}. Device={serialNumber}", "USB");
            return new UsbHotPlugHandler.UsbPlugHandlerEventArgs { plugEventType = eventType, deviceSerialNumber = serialNumber };
        }


        private static LibUsbKHotPlugHandler instance;

        private readonly libusbK.HotK hotPlugHandler;
        private readonly libusbK.KHOT_PARAMS hotPlugParams;
    }
}
