/*
 * Keeps one ObvaRo4XS per unit in a static map keyed by the location's unique key. Each instance
 * is created with a TCP protocol handler to the unit's IP address, wrapped in a retry router.
 * Module, display, IR display mode, clock and power commands go through the inherited
 * messageRouter, and their results are read from the reply's data bytes. Module boards are built
 * from the registration bytes held in the location info and share one lazily created
 * ModuleHostProtocolHandler on the raw protocol handler. Dispose removes the unit from the map, so
 * the next GetInstance creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.XPort;

namespace ObvaRo.ObvaRo4.StreamIO.XS
{
    /// <summary>
    /// The ObvaRo4 network box (IV) (XS): one instance per unit, a TCP message stream on the XPort port. It is a
    /// module host: the boards in its slots are reached through module messages on the same stream.
    /// </summary>
    public class ObvaRo4XS : ObvaRo4IPStreamIO, IObvaRo4_IV
    {
        /// <summary>
        /// Keyed by GetUniqueKey alone, without the RRType prefix that ObvaRoX adds.
        /// </summary>
        private static readonly Dictionary<string, ObvaRo4XS> instances = new Dictionary<string, ObvaRo4XS>();
        private ObvaRo4IpDeviceInfo devInfo;
        /// <summary>
        /// Created by the ModuleHostProtocolHandler property on first use.
        /// </summary>
        private ModuleHostProtocolHandler moduleHostProtocolHandler;

        private ObvaRo4XS(ObvaRo4XSLocationInfo locInfo, IMessageRouter retryMessageRouter, IMessageRouter protocolHandler)
            : base(retryMessageRouter, protocolHandler)
        {
            locationInfo = locInfo;
            outputListUtil = new OutputListUtil(locInfo.RRType, NumIROutputs);
        }

        public static ObvaRo4XS GetInstance(ObvaRo4XSLocationInfo locInfo)
        {
            lock (instances)
            {
                // A null locInfo throws a NullReferenceException here, inside the lock.
                if (!instances.TryGetValue(locInfo.GetUniqueKey(), out ObvaRo4XS xs))
                {
                    var protocolHandler = CreateTcpProtocolHandler(locInfo.IPAddress);
                    xs = new ObvaRo4XS(locInfo, new RetryMessageRouter(protocolHandler), protocolHandler);
                    instances.Add(locInfo.GetUniqueKey(), xs);
                }
                return xs;
            }
        }

        public static void DisposeOfAll()
        {
            foreach (ObvaRo4XS xs in instances.Values.ToArray())
                xs.Dispose();
        }

        public override void Dispose()
        {
            lock (instances)
            {
                instances.Remove(locationInfo.GetUniqueKey());
            }
            base.Dispose();
        }

        public override int NumIROutputs => ObvaRo4XPort.DEFAULT_LENGTH_ARRAY_SIZE;

        public override DeviceInfo DeviceInformation
        {
            get
            {
                var ipLocInfo = (ObvaRo4XSLocationInfo)locationInfo;
                // The info is built only once, but ReadDeviceVersion still runs on every get.
                devInfo ??= new ObvaRo4IpDeviceInfo(ipLocInfo.MACAddress, ipLocInfo.IPAddress, DeviceInfo.MicroTypeEnum.XS1L16, ipLocInfo.RRType);
                ReadDeviceVersion(devInfo);
                return devInfo;
            }
        }

        #region Module host

        /// <summary>
        /// Module replies come in on the router that reads the stream.
        /// </summary>
        public ModuleHostProtocolHandler ModuleHostProtocolHandler => moduleHostProtocolHandler ??= new ModuleHostProtocolHandler(protocolHandler);

        /// <summary>
        /// One board for each registration byte the box reported in its discovery block.
        /// </summary>
        public List<IModuleBoard> GetModuleBoards()
        {
            // Each call creates new board objects, and registration bytes for which the factory
            // returns null are dropped, so the list can be shorter than ModuleInformation.
            return ((ObvaRo4XSLocationInfo)locationInfo).ModuleInformation
                .Select(regByte => ModuleFactory.CreateModule(this, regByte, ModuleHostProtocolHandler)).Where(board => board != null).ToList();
        }

        public void IndicateModuleOutput(int moduleId)
        {
            // The id is cast to a byte without a check, so 257 is sent as 1.
            messageRouter.SendMessage(MsgType.INDICATE_MODULE_OUTPUT, new[] { (byte)moduleId }, true);
        }

        public bool ResetModule(int moduleId, bool factory = false)
        {
            byte[] reply = messageRouter.SendMessage(MsgType.RESET_MODULE, new[] { (byte)moduleId, (byte)(factory ? 1 : 0) }, true).data;
            // Succeeds only when the reply has data and its first byte is 1; an empty reply gives
            // false rather than throwing.
            return reply.Length > 0 && reply[0] == 1;
        }

        #endregion

        #region Display, clock and power

        public void DisplayText(string text)
        {
            // Uses character set 0; Encoding.ASCII turns characters outside ASCII into '?'.
            DisplayText(0, Encoding.ASCII.GetBytes(text));
        }

        public void DisplayText(byte characterSet, byte[] text)
        {
            messageRouter.SendMessage(MsgType.DISPLAY_TEXT, new[] { characterSet }.Concat(text).ToArray(), true);
        }

        public void ClearDisplayText()
        {
            // Clearing sends a payload of just the character-set byte 0 with no text.
            DisplayText(0, new byte[0]);
        }

        public byte GetDisplayType()
        {
            // Only the first reply byte is used; an empty reply throws IndexOutOfRangeException.
            return messageRouter.SendMessage(MsgType.GET_DISPLAY_TYPE, null, true).data[0];
        }

        public byte IrDisplayMode
        {
            get => messageRouter.SendMessage(MsgType.GET_IR_DISPLAY_MODE, null, true).data[0];
            set => messageRouter.SendMessage(MsgType.SET_IR_DISPLAY_MODE, new[] { value }, true);
        }

        public byte[] Clock
        {
            get => messageRouter.SendMessage(MsgType.GET_CLOCK, null, true).data;
            // The clock bytes are sent and returned unchanged, with no parsing here.
            set => messageRouter.SendMessage(MsgType.SET_CLOCK, value, true);
        }

        /// <summary>
        /// The supply voltages of the board, in volts.
        /// </summary>
        public double[] GetBoardPowerLevels()
        {
            byte[] data = messageRouter.SendMessage(MsgType.GET_BOARD_POWER_LEVELS, null, true).data;
            // Each byte pair is read big-endian and divided by 1000; for example, 0x13 0x88 is
            // 5000, giving 5.0. An odd trailing byte is ignored because the length is halved with
            // integer division.
            return Enumerable.Range(0, data.Length / 2).Select(i => ((data[2 * i] << 8) | data[2 * i + 1]) / 1000.0).ToArray();
        }

        #endregion
    }
}
