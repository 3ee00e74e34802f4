/*
 * Implements the ZID profile as a decorator over another RF4CE profile. Discovery, pairing,
 * unpairing, plain key sending, the pair-table and target properties, and the pairing event are
 * all forwarded to the wrapped controller. Only ZID key commands are handled locally.
 * SendZidCommand maps a press, repeat or release to ZIDSendCommand, which locks the shared module,
 * builds a keyboard report and sends it on the ZID profile id. Subclasses override ZIDSendCommand
 * to change the report format.
 */
using System;
using System.Collections.Generic;
using ObvaRo.Module.Target;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZID;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZID {
    public class ZIDProfile : IRF4CEProfile {
        private const string traceCat = "ZIDProfile";

        /// <summary>
        /// This is the profile that all non-ZID calls go to. Subclasses also use it in ToString to
        /// describe the chain of profiles.
        /// </summary>
        protected readonly IRF4CEProfile baseController; 

        public ZIDProfile(IRF4CEProfile baseController) {
            this.baseController = baseController;
        }

        /// <summary>
        /// Subscriptions are stored on the wrapped controller, so handlers added here fire for
        /// pairings started through either object.
        /// </summary>
        public event System.EventHandler<PairingEventArgs> ParingStateChangeEvent {
            add { this.baseController.ParingStateChangeEvent += value; }
            remove { this.baseController.ParingStateChangeEvent -= value; }
        }

        /// <summary>
        /// Module comes from the wrapped controller, so ZIDSendCommand locks and sends through the
        /// same module instance as the base profile.
        /// </summary>
        public TIRF4CE Module {
            get { return baseController.Module; }
        }

        public IList<NlmeDiscoveredEvent> Discover(int responsePeriod, TIRF4CEConfigInfo configInfo) {
            return baseController.Discover(responsePeriod, configInfo);
        }

        public bool Pair(NlmeDiscoveredEvent discoveredTargetInfo) {
            return baseController.Pair(discoveredTargetInfo);
        }

        public void Unpair(RF4CETargetInfo target) {
            baseController.Unpair(target);
        }

        public PairTableEntry PairTableEntry {
            get { return baseController.PairTableEntry; }
            set { baseController.PairTableEntry = value; }
        }

        public TargetInfo TargetInfo {
            get { return baseController.TargetInfo; }
            set { baseController.TargetInfo = value; }
        }

        /// <summary>
        /// Plain keys bypass the ZID report path and go out through the wrapped profile's own
        /// format.
        /// </summary>
        public void SendKey(byte key, int index, TIRF4CE.KeyState keyState) {
            baseController.SendKey(key,index,keyState);
        }

        /// <summary>
        /// Each call sends exactly one report for a known state. A key press is normally followed
        /// by zero or more repeats and then a release with the same targetIndex; the release
        /// ignores zidHidCode.
        /// </summary>
        public void SendZidCommand(ZidUtil.ZidHidCode zidHidCode, int targetIndex,TIRF4CE.KeyState keyState) {
            switch (keyState) {
                case TIRF4CE.KeyState.Pressed:
                    this.ZIDSendCommand(targetIndex, zidHidCode, ZRCProfile.ZrcCommandCodeEnum.UserControlPressed);
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key press: '{0}'", keyState));
                    break;

                case TIRF4CE.KeyState.Repeated:
                    this.ZIDSendCommand(targetIndex, zidHidCode, ZRCProfile.ZrcCommandCodeEnum.UserControlRepeated);
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key repeat: '{0}'", keyState));
                    break;

                case TIRF4CE.KeyState.Released:
                    // A release sends a report carrying HID_KEYBOARD_RESERVED instead of the
                    // pressed key. The report is built from the HID code alone, so this is what
                    // tells the target that no key is held.
                    this.ZIDSendCommand(targetIndex, ZidUtil.ZidHidCode.HID_KEYBOARD_RESERVED,
                                        ZRCProfile.ZrcCommandCodeEnum.UserControlReleased);
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key release: '{0}'", keyState));
                    break;

                // Any other KeyState value sends nothing and only writes a warning trace.
                default:
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    break;
            }
        }

        /// <summary>
        /// This method is virtual so a subclass can keep the same lock, options and send call while
        /// building a different report. The pressHoldRelease value reaches only the trace line; the
        /// payload depends on zidHidCode alone.
        /// </summary>
        protected virtual void ZIDSendCommand(int targetIndex, ZidUtil.ZidHidCode zidHidCode, ZRCProfile.ZrcCommandCodeEnum pressHoldRelease) {
            // Holds the module lock for the whole build-and-send sequence so that concurrent
            // senders cannot interleave on the module. The finally block releases the lock even if
            // building or sending throws.
            this.Module.LockModule();
            try {

                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("ZIDSendCommand(): '{0}' - {1}", zidHidCode, pressHoldRelease), traceCat);

                // Each report is sent acknowledged and with security enabled, by combining the two
                // flags into one value.
                TIRF4CE.RtiTxOptions options = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED | TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY;

                byte[] pldu = ZidUtil.BuildZidKeyboardReportData(zidHidCode);

                // The vendor id is read from the module's config table on every send and narrowed
                // to ushort; any higher bits are dropped.
                this.Module.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZID, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) this.Module.GetConfigTable().VendorId, options, pldu);
            } finally {
                this.Module.ReleaseModule();
            }
        }

        /// <summary>
        /// Produces text such as "ZID + " followed by the wrapped profile's own ToString, so nested
        /// wrappers read as a chain.
        /// </summary>
        public override string ToString() {
            return string.Format("ZID + {0}", baseController);
        }
    }
}
