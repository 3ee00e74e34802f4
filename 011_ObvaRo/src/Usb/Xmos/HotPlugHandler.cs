/*
 * Lazily created single hot-plug source for USB devices. On Windows with libusbK installed, it
 * registers a libusbK HotK whose pattern limits events to device IDs starting with the vendor ID,
 * formatted as four uppercase hex digits, followed by a wildcard. On other setups the constructor
 * registers nothing, so no events are raised. The libusbK callback turns added and removed notices
 * into HotPlugEventArgs and raises DevicePlugEvent. Dispose frees the handle and clears the static
 * instance, so the next access to Instance creates a new handler.
 */
using System.Diagnostics;
using ObvaRo.Util;

namespace ObvaRo.USB.Xmos
{
    //Based on the code in LibUsbDotNet.USB.Main.HotPlug.cs 
    // Not to be used if Windows and LibUsbDk is not installed because libusbK looks after hot plugging in that situation.
    using System;
    using global::LibUsbDotNet;
    using global::LibUsbDotNet.Main;
    using global::LibUsbDotNet.WinUsb;

    using libusbK;

    /// <summary>
    /// Provides hot-plug events for USB devices.
    /// </summary>
    public class HotPlugHandler : IDisposable
    {
        private static HotPlugHandler instance;
        private readonly HotK hotPlugHandler;
        private readonly KHOT_PARAMS hotPlugParams;
        /// <summary>
        /// Default HotPlugEventHandler.
        /// </summary>
        public event EventHandler<HotPlugEventArgs> DevicePlugEvent;



        private HotPlugHandler()
        {
            // Without this condition both readonly fields stay null, and Dispose then only clears
            // the static instance.
            if (FeatureSet.IsWindows && FeatureSet.IsLibUsbKInstalled)
            {
                //The pattern is used to constrain the device's that are sent to the event handler. 
                KLST_PATTERN_MATCH pattern = new KLST_PATTERN_MATCH
                {
                    DeviceID = string.Format(@"USB\VID_{0:X4}*", XmosUsbDevice.OBVARO_VID),
                };

                // PLUG_ALL_ON_INIT makes libusbK report devices that are already connected as
                // arrivals when the handle is created.
                hotPlugParams = new KHOT_PARAMS
                {
                    Flags = KHOT_FLAG.PLUG_ALL_ON_INIT,
                    OnHotPlug = HotPlugEventHandler,
                    PatternMatch = pattern,
                };
                hotPlugHandler = new HotK(ref hotPlugParams);                
            }              
        }

        public static HotPlugHandler Instance
        {
            get
            {
                // Created on the first access. After Dispose sets instance to null, the next
                // access builds a fresh handler and registration.
                return instance ?? (instance = new HotPlugHandler());                
            }
        }



        public void Dispose()
        {
            if (hotPlugHandler != null)
            {
                hotPlugHandler.Free();
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Disposed of the hot plug handler.", "USB");
            }
            instance = null;            
        }


        private void HotPlugEventHandler(KHOT_HANDLE hotHandle,
                              KLST_DEVINFO_HANDLE deviceInfoK,
                              KLST_SYNC_FLAG plugType)
        {
            // The libusbK device handle is passed unchanged to listeners.
            HotPlugEventArgs args = new HotPlugEventArgs { deviceInfoK = deviceInfoK };

            switch (plugType)
            {
                case libusbK.KLST_SYNC_FLAG.ADDED:
                    args.eventType = HotPlugEventEnum.Added;
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("HOT PLUG: USB device added. Device={0}", deviceInfoK.DeviceID), "USB");
                    break;

                case libusbK.KLST_SYNC_FLAG.REMOVED:
                    args.eventType = HotPlugEventEnum.Removed;
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("HOT PLUG: USB device removed. Device={0}", deviceInfoK.DeviceID), "USB");
                    break;
                
                // Sync flags other than ADDED and REMOVED are logged and not passed on to
                // listeners.
                default:
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("HOT PLUG: Unactioned event {0}. Device={1}", plugType, deviceInfoK.DeviceID), "USB");
                    return;

            }

            //Fire off a message to anyone who is listening.
            if (DevicePlugEvent != null)
            {
                // Listeners run synchronously inside the libusbK callback, before it returns.
                DevicePlugEvent.Invoke(this, args);
            }
        }



        public enum HotPlugEventEnum
        {
            Added,
            Removed,
        }


        /// <summary>
        /// Because this is a struct, each listener receives its own copy of the event arguments.
        /// </summary>
        public struct HotPlugEventArgs
        {
            public HotPlugEventEnum eventType;
            public KLST_DEVINFO_HANDLE deviceInfoK;
        }
    }
}
