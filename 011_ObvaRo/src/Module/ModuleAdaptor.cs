/*
 * Keeps one ModuleAdaptor per location unique key in a static dictionary: GetInstance creates it
 * on first request and Dispose removes it. All talk with the adaptor goes through the inherited
 * messageRouter as request messages that wait for a reply. GetModuleBoards asks for the
 * registration bytes and turns each into a board through ModuleFactory. Every board built this way
 * shares one lazily created ModuleHostProtocolHandler on that same router.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.Usb.Xmos;

namespace ObvaRo.Module
{
    /// <summary>
    /// The USB module adaptor (a host for an RF module), one live object per unique location key. Its boards are
    /// reached through module messages on its USB message stream.
    /// </summary>
    public class ModuleAdaptor : XmosUsbDevice, IModuleHost
    {
        private static readonly Dictionary<string, ModuleAdaptor> instances = new Dictionary<string, ModuleAdaptor>();
        private ModuleHostProtocolHandler moduleHostProtocolHandler;

        private ModuleAdaptor(ModuleAdaptorLocationInfo locationInfo) : base(locationInfo, ProductDescriptor.ProductId.ModAdaptor)
        {
        }

        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices<ModuleAdaptorLocationInfo>(ProductDescriptor.ProductId.ModAdaptor);
        }

        /// <summary>
        /// The same unique key gives back the same object until that object is disposed; a null
        /// locInfo gives null.
        /// </summary>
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
            // Works on a copy of the values because each Dispose removes its own entry through
            // RemoveInstance, which would change the dictionary during enumeration.
            foreach (ModuleAdaptor adaptor in new List<ModuleAdaptor>(instances.Values))
                adaptor.Dispose();
        }

        public override void Dispose()
        {
            // The entry goes first, so a later GetInstance for this key builds a fresh adaptor
            // instead of returning the disposed one.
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

        public ModuleHostProtocolHandler ModuleHostProtocolHandler => moduleHostProtocolHandler ??= new ModuleHostProtocolHandler(messageRouter);

        /// <summary>
        /// One board for each registration byte the adaptor reports.
        /// </summary>
        public List<IModuleBoard> GetModuleBoards()
        {
            // Registration bytes for which ModuleFactory returns null are dropped, so the list can
            // be shorter than the reply.
            return messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.GET_MODULE_REGISTRATION, null, true).data
                .Select(regByte => ModuleFactory.CreateModule(this, regByte, ModuleHostProtocolHandler)).Where(board => board != null).ToList();
        }

        public override void IndicateModuleOutput(int moduleId)
        {
            messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.INDICATE_MODULE_OUTPUT, new[] { (byte)moduleId }, true);
        }

        public bool ResetModule(int moduleId, bool factory = false)
        {
            // The payload is the slot then a flag, so ResetModule(2, true) sends the bytes 2, 1.
            byte[] reply = messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.RESET_MODULE, new[] { (byte)moduleId, (byte)(factory ? 1 : 0) }, true).data;
            // True only when the first reply byte is 1; an empty reply gives false.
            return reply.Length > 0 && reply[0] == 1;
        }

        public override void Blink()
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "Blink()", "USB");
            messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.RESET, null, true, true);
        }
    }
}
