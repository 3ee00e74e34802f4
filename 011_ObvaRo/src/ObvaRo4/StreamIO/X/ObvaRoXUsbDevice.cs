/*
 * Wraps the X product as an XMOS USB device and keeps one device object per location key in a
 * static dictionary guarded by a lock. GetInstance returns the cached device or creates it, since
 * the constructor is private. Dispose first takes the object out of the cache, so later lookups
 * build a fresh device, and then runs base disposal. Blink is done by sending a RESET message
 * through the message router.
 */
using System.Collections.Generic;
using System.Diagnostics;
using ObvaRo.Usb;
using ObvaRo.Usb.Xmos;

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    public class ObvaRoXUsbDevice : XmosUsbDevice
    {
        private ObvaRoXUsbDevice(ObvaRoXUsbLocationInfo locationInfo) : base(locationInfo, ProductDescriptor.ProductId.ObvaRo_X)
        {
        }

        public override void Dispose()
        {
            // Removed before base disposal so that GetInstance cannot hand out this object while
            // it is being torn down.
            RemoveInstance();
            base.Dispose();
        }

        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices<ObvaRoXUsbLocationInfo>(ProductDescriptor.ProductId.ObvaRo_X);
        }

        private static readonly Dictionary<string, ObvaRoXUsbDevice> instances = new();
        private static readonly object instancesLockObject = new();

        public static ObvaRoXUsbDevice GetInstance(ObvaRoXUsbLocationInfo locInfo)
        {
            lock (instancesLockObject)
            {
                // A null location gives null and nothing is cached.
                if (locInfo == null) return null;

                if (!instances.ContainsKey(locInfo.GetUniqueKey()))
                {
                    ObvaRoXUsbDevice d = new(locInfo);
                    instances.Add(locInfo.GetUniqueKey(), d);
                }

                // Every call with the same unique key returns the same object until Dispose
                // removes it.
                return instances[locInfo.GetUniqueKey()];
            }
        }

        protected override void RemoveInstance()
        {
            lock (instancesLockObject)
            {
                // Returns without tracing when the key is already gone, for example on a second
                // Dispose.
                if (!instances.ContainsKey(LocationInformation.GetUniqueKey())) return;
                instances.Remove(LocationInformation.GetUniqueKey());
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "ObvaRoX (USB) instance removed.", "USB");
            }
        }

        public override LocationInfo LocationInformation { get; set; }

        public override void IndicateModuleOutput(int moduleId)
        {
            //Do nothing:
        }

        public override void Blink()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Blink()", "USB");
            messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.RESET, null, true, true);
        }
    }
}
