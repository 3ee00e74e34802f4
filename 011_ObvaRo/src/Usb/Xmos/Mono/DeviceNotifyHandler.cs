/*
 * Turns LibUsbDotNet device-notifier callbacks into the library's internal plug events. The static
 * constructor opens the notifier and subscribes once, before the class is first used, and Exit
 * turns delivery off and unsubscribes. Each notification that carries Linux device info is reduced
 * to a bus and address device id, classed as added or removed, and passed to the per-device and
 * global subscribers.
 */
using System;
using System.Diagnostics;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;
using LibUsbDotNet.Main;
using ObvaRo.StreamIO;
using ObvaRo.USB.Xmos.Windows;

namespace ObvaRo.USB.Xmos.Mono {
    public class DeviceNotifyHandler {
        private static readonly IDeviceNotifier usbDeviceNotifier;

        static DeviceNotifyHandler() {
            usbDeviceNotifier = DeviceNotifier.OpenDeviceNotifier();
            usbDeviceNotifier.OnDeviceNotify += DeviceNotifyEventHandler;
            usbDeviceNotifier.Enabled = true;
        }
        internal static void Exit() {
            usbDeviceNotifier.Enabled = false;
            usbDeviceNotifier.OnDeviceNotify -= DeviceNotifyEventHandler;
        }
        
        internal static event EventHandler<UsbDriverWrapper.InternalDevicePlugEventArgs> DevicePlugEvent;
        internal static event EventHandler<UsbDriverWrapper.InternalDevicePlugEventArgs> GlobalDevicePlugEvent;

        private static void DeviceNotifyEventHandler(object sender, DeviceNotifyEventArgs deviceNotifyEventArgs) {
            var internalDevicePlugEventArgs = new UsbDriverWrapper.InternalDevicePlugEventArgs {
                notifyEventArgs = deviceNotifyEventArgs
            };
            // Notifications whose device info is not the Linux kind are dropped without raising
            // any event, so nothing reaches subscribers from here unless that info is present.
            var linuxDeviceInfo = deviceNotifyEventArgs.Device as LibUsbDotNet.DeviceNotify.Linux.LinuxUsbDeviceNotifyInfo;
            if (linuxDeviceInfo == null) {
                return;
            }
            // The id comes from the same helper the other wrapper code uses, so subscribers can
            // compare it with ids they already hold.
            var deviceId = LibUsbDotNetWrapper.CreateDeviceId(linuxDeviceInfo.BusNumber, linuxDeviceInfo.DeviceAddress);
            internalDevicePlugEventArgs.deviceId = deviceId;
            switch (deviceNotifyEventArgs.EventType) {
                // On arrival the per-device event fires before the global one; on removal the
                // order is reversed and the global event fires first.
                case EventType.DeviceArrival:
                    internalDevicePlugEventArgs.eventType = UsbPlugHandler.DevicePlugEventEnum.Added;
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("PLUG EVENT: USB device added. Device={0}", deviceId), "USB");
                    DevicePlugEvent?.Invoke(null, internalDevicePlugEventArgs);
                    GlobalDevicePlugEvent?.Invoke(null, internalDevicePlugEventArgs);
                    break;
                case EventType.DeviceRemoveComplete:
                    internalDevicePlugEventArgs.eventType = UsbPlugHandler.DevicePlugEventEnum.Removed;
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("PLUG EVENT: USB device removed. Device={0}", deviceId), "USB");
                    GlobalDevicePlugEvent?.Invoke(null, internalDevicePlugEventArgs);
                    DevicePlugEvent?.Invoke(null, internalDevicePlugEventArgs);
                    break;
                // Any other event type is only traced; subscribers are not told.
                default:
                    Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, string.Format("PLUG PLUG: Unactioned event {0}. Device={1}", deviceNotifyEventArgs.EventType, deviceId), "USB");
                    break;
            }
        }
    }
}
