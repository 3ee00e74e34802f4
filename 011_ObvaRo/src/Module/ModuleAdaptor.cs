using System.Collections.Generic;
using System.Diagnostics;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.Usb.Xmos;

namespace ObvaRo.Module
{
    /// <summary>
    /// The USB module adaptor (a host for an RF module), one live object per unique location key.
    /// </summary>
    public class ModuleAdaptor : XmosUsbDevice
    {
        private static readonly Dictionary<string, ModuleAdaptor> instances = new Dictionary<string, ModuleAdaptor>();

        private ModuleAdaptor(ModuleAdaptorLocationInfo locationInfo) : base(locationInfo, ProductDescriptor.ProductId.ModAdaptor)
        {
        }

        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices<ModuleAdaptorLocationInfo>(ProductDescriptor.ProductId.ModAdaptor);
        }

        public static ModuleAdaptor GetInstance(ModuleAdaptorLocationInfo locInfo)
        {
            lock (instances)
            {
                if (locInfo == null) return null;
                if (!instances.ContainsKey(locInfo.GetUniqueKey()))
                    instances.Add(locInfo.GetUniqueKey(), new ModuleAdaptor(locInfo));
                return instances[locInfo.GetUniqueKey()];
            }
        }

        public static void DisposeOfAll()
        {
            foreach (ModuleAdaptor adaptor in new List<ModuleAdaptor>(instances.Values))
                adaptor.Dispose();
        }

        public override void Dispose()
        {
            RemoveInstance();
            base.Dispose();
        }

        protected override void RemoveInstance()
        {
            lock (instances)
            {
                instances.Remove(LocationInformation.GetUniqueKey());
            }
        }

        public override LocationInfo LocationInformation { get; set; }

        public override void IndicateModuleOutput(int moduleId)
        {
        }

        public override void Blink()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Blink()", "USB");
            messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.RESET, null, true, true);
        }
    }
}
