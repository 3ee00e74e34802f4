/*
 * Wraps another RF4CE profile and forwards discovery, pairing, unpairing, pairing-table and
 * target-info access, event subscriptions and plain key sends to it unchanged. The only behaviour
 * it adds is SendZidCommand. That method turns a key state into a press, repeat or release command
 * code and hands it to ZIDSendCommand. ZIDSendCommand holds the module lock while it builds a
 * keyboard report from the HID code and sends it, acknowledged and secured, under the ZID profile
 * id with the configured vendor id. Subclasses override ZIDSendCommand to change how the report is
 * built, and they inherit all of the forwarding.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.ModuleApi.Module.Target;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZID
{
    public class ZIDProfile : IRF4CEProfile, IDisposable
    {
        private const string traceCat = "ZIDProfile";
        /// <summary>
        /// Every forwarded member goes through this reference, and the constructor does not check
        /// it. A null base controller therefore fails with a NullReferenceException on first use
        /// rather than at construction.
        /// </summary>
        protected readonly IRF4CEProfile baseController;

        public ZIDProfile(IRF4CEProfile baseController)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "Created ZIDProfile", traceCat);
            this.baseController = baseController;
        }

        public void Dispose()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "ZIDProfile.Dispose()", traceCat);
        }

        /// <summary>
        /// The accessors attach handlers directly to the base controller's event. Subscribing here
        /// and unsubscribing on the base, or the other way round, affects the same handler list.
        /// </summary>
        public event EventHandler<PairingEventArgs> ParingStateChangeEvent
        {
            add { baseController.ParingStateChangeEvent += value; }
            remove { baseController.ParingStateChangeEvent -= value; }
        }

        public event EventHandler<NlmeDiscoveredEvent> DiscoveryEvent
        {
            add { baseController.DiscoveryEvent += value; }
            remove { baseController.DiscoveryEvent -= value; }
        }

        /// <summary>
        /// This is the module of the wrapped profile, so ZIDSendCommand locks and sends through the
        /// same module the base controller uses.
        /// </summary>
        public TIRF4CE Module => baseController.Module;

        public IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo)
        {
            return baseController.Discover(responsePeriod, configInfo);
        }

        public void AbortDiscovery()
        {
            baseController.AbortDiscovery();
        }

        public bool Pair(NlmeDiscoveredEvent discoveredTargetInfo)
        {
            return baseController.Pair(discoveredTargetInfo);
        }

        public void Unpair(RF4CETargetInfo target)
        {
            baseController.Unpair(target);
        }

        public PairTableEntry PairTableEntry { get => baseController.PairTableEntry;  set => baseController.PairTableEntry = value; }
        public TargetInfo TargetInfo { get => baseController.TargetInfo; set => baseController.TargetInfo = value;  }

        public void SendKey(byte key, int index, TIRF4CE.KeyState keyState)
        {
            baseController.SendKey(key, index, keyState);
        }
        /// <summary>
        /// Pressed and Repeated send the given HID code. Released ignores zidHidCode and always
        /// sends HID_KEYBOARD_RESERVED. Any other key state only traces a warning and sends
        /// nothing.
        /// </summary>
        public void SendZidCommand(ZidUtil.ZidHidCode zidHidCode, int targetIndex, TIRF4CE.KeyState keyState)
        {
            switch (keyState)
            {
                case TIRF4CE.KeyState.Pressed:
                    ZIDSendCommand(targetIndex, zidHidCode, ZRCProfile.ZrcCommandCodeEnum.UserControlPressed);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key press: '{keyState}'");
                    return;

                case TIRF4CE.KeyState.Repeated:
                    ZIDSendCommand(targetIndex, zidHidCode, ZRCProfile.ZrcCommandCodeEnum.UserControlRepeated);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key repeat: '{keyState}'");
                    return;

                case TIRF4CE.KeyState.Released:
                    ZIDSendCommand(targetIndex, ZidUtil.ZidHidCode.HID_KEYBOARD_RESERVED, ZRCProfile.ZrcCommandCodeEnum.UserControlReleased);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key release: '{keyState}'");
                    return;

                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    return;
            }
        }

        /// <summary>
        /// The report bytes come from the HID code alone; pressHoldRelease appears only in the
        /// trace text. The lock is taken before the try, so a failed LockModule is never paired
        /// with a ReleaseModule. The finally block releases the lock even if building or sending
        /// the report throws.
        /// </summary>
        protected virtual void ZIDSendCommand(int targetIndex, ZidUtil.ZidHidCode zidHidCode,
            ZRCProfile.ZrcCommandCodeEnum pressHoldRelease)
        {
            Module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"ZIDSendCommand(): '{zidHidCode}' - {pressHoldRelease}", traceCat);
                // The two flags are OR-ed, so every ZID report is sent both acknowledged and
                // secured.
                var options = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED | TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY;
                byte[] pressHoldReleaseCommandArguments = ZidUtil.BuildZidKeyboardReportData(zidHidCode);
                // The vendor id is read from the module's RtiConfigTable on every send and cast to
                // ushort, which keeps only its low 16 bits.
                Module.Rcn.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZID,
                                           TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)Module.GetConfigInfo().RtiConfigTable.VendorId, options,
                                           pressHoldReleaseCommandArguments);
            }
            finally
            {
                Module.ReleaseModule();
            }
        }

        /// <summary>
        /// The text is "ZID + " followed by the wrapped profile's own ToString, so nested wrappers
        /// show as a chain.
        /// </summary>
        public override string ToString()
        {
            return $"ZID + {baseController}";
        }
    }
}
