/*
 * Implements the ZRC profile on RF4CEProfile: pairing with a discovered target and sending
 * remote-control key events. Pair attaches NlmePairEventHandler, sends a pair request and waits up
 * to PAIR_TIMEOUT seconds on networkPairWait. The handler records the outcome in pairResult and
 * the pairing reference in TargetInfo.Index, then signals the wait. SendKey maps a key state to a
 * ZRC command code, and ZRCSendUserCommand sends a two-byte payload, code then command, to the
 * given pairing index under the module lock.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.ZRC
{
    public class ZRCProfile : RF4CEProfile
    {
        #region ZrcCommand enum

        /// <summary>
        /// Key codes sent as the second payload byte. SendKey casts any byte to this type, so bytes
        /// with no member here, such as 0x0E to 0x1D, are sent unchanged.
        /// </summary>
        public enum ZrcCommand
        {
            ZRC_SELECT = 0x00,
            ZRC_UP = 0x01,
            ZRC_DOWN = 0x02,
            ZRC_LEFT = 0x03,
            ZRC_RIGHT = 0x04,
            ZRC_RIGHT_UP = 0x05,
            ZRC_RIGHT_DOWN = 0x06,
            ZRC_LEFT_UP = 0x07,
            ZRC_LEFT_DOWN = 0x08,
            ZRC_ROOT_MENU = 0x09,
            ZRC_SETUP_MENU = 0x0A,
            ZRC_CONTENTS_MENU = 0x0B,
            ZRC_FAVORITE_MENU = 0x0C,
            ZRC_EXIT = 0x0D,
            ZRC_NUM_11 = 0x1E,
            ZRC_NUM_12 = 0x1F,
            ZRC_NUM_0 = 0x20,
            ZRC_NUM_1 = 0x21,
            ZRC_NUM_2 = 0x22,
            ZRC_NUM_3 = 0x23,
            ZRC_NUM_4 = 0x24,
            ZRC_NUM_5 = 0x25,
            ZRC_NUM_6 = 0x26,
            ZRC_NUM_7 = 0x27,
            ZRC_NUM_8 = 0x28,
            ZRC_NUM_9 = 0x29,
            ZRC_DOT = 0x2A,
            ZRC_ENTER = 0x2B,
            ZRC_CLEAR = 0x2C,
            ZRC_NEXT_FAVORITE = 0x2F,
            ZRC_CHANNEL_UP = 0x30,
            ZRC_CHANNEL_DOWN = 0x31,
            ZRC_PREVIOUS_CHANNEL = 0x32,
            ZRC_SOUND_SELECT = 0x33,
            ZRC_INPUT_SELECT = 0x34,
            ZRC_DISPLAY_INFORMATION = 0x35,
            ZRC_HELP = 0x36,
            ZRC_PAGE_UP = 0x37,
            ZRC_PAGE_DOWN = 0x38,
            ZRC_POWER = 0x40,
            ZRC_VOLUME_UP = 0x41,
            ZRC_VOLUME_DOWN = 0x42,
            ZRC_MUTE = 0x43,
            ZRC_PLAY = 0x44,
            ZRC_STOP = 0x45,
            ZRC_PAUSE = 0x46,
            ZRC_RECORD = 0x47,
            ZRC_REWIND = 0x48,
            ZRC_FAST_FORWARD = 0x49,
            ZRC_EJECT = 0x4A,
            ZRC_FORWARD = 0x4B,
            ZRC_BACKWARD = 0x4C,
            ZRC_STOP_RECORD = 0x4D,
            ZRC_PAUSE_RECORD = 0x4E,
            ZRC_ANGLE = 0x50,
            ZRC_SUB_PICTURE = 0x51,
            ZRC_VIDEO_ON_DEMAND = 0x52,
            ZRC_ELECTRONIC_PROGRAM_GUIDE = 0x53,
            ZRC_TIMER_PROGRAMMING = 0x54,
            ZRC_INITIAL_CONFIGURATION = 0x55,
            ZRC_PLAY_FUNCTION = 0x60,
            ZRC_PAUSE_PLAY_FUNCTION = 0x61,
            ZRC_RECORD_FUNCTION = 0x62,
            ZRC_PAUSE_RECORD_FUNCTION = 0x63,
            ZRC_STOP_FUNCTION = 0x64,
            ZRC_MUTE_FUNCTION = 0x65,
            ZRC_RESTORE_VOLUME_FUNCTION = 0x66,
            ZRC_TUNE_FUNCTION = 0x67,
            ZRC_SELECT_MEDIA_FUNCTION = 0x68,
            ZRC_SELECT_AV_INPUT_FUNCTION = 0x69,
            ZRC_SELECT_AUDIO_INPUT_FUNCTION = 0x6A,
            ZRC_POWER_TOGGLE_FUNCTION = 0x6B,
            ZRC_POWER_OFF_FUNCTION = 0x6C,
            ZRC_POWER_ON_FUNCTION = 0x6D,
            ZRC_F1_BLUE = 0x71,
            ZRC_F2_RED = 0x72,
            ZRC_F3_GREEN = 0x73,
            ZRC_F4_YELLOW = 0x74,
            ZRC_F5 = 0x75,
            ZRC_DATA = 0x76,
            ZRC_UNKNOWN = 0xFF,
        }

        #endregion

        #region ZrcCommandCodeEnum enum

        /// <summary>
        /// First payload byte of a user command; SendKey uses only the pressed, repeated and
        /// released codes.
        /// </summary>
        public enum ZrcCommandCodeEnum : byte
        {
            Reserved = 0x00,
            UserControlPressed = 0x01,
            UserControlRepeated = 0x02,
            UserControlReleased = 0x03,
            CommandDiscoveryRequest = 0x04,
            CommandDiscoveryResponse = 0x05,
        }

        #endregion

        private const string traceCat = "ZRCProfile";
        /// <summary>
        /// In seconds; Pair multiplies it by 1000, giving a 30000 ms wait.
        /// </summary>
        public const int PAIR_TIMEOUT = 30;

        /// <summary>
        /// Outcome of the current pairing, reset by Pair and written by NlmePairEventHandler.
        /// </summary>
        protected PairStateEnum pairResult;
        /// <summary>
        /// Set by NlmePairEventHandler on both success and failure, which ends Pair's wait before
        /// the timeout.
        /// </summary>
        protected ManualResetEvent networkPairWait = new ManualResetEvent(false);
        protected ManualResetEvent pairWait = new ManualResetEvent(false);

        public ZRCProfile(TIRF4CE module) : base(module)
        {}

        /// <summary>
        /// Raises PAIRING, runs the request, reports the final state through OnPairingStateChange,
        /// and returns true only when the handler recorded PAIRED. The target address is stored
        /// from the discovered IEEE address whether or not the pairing succeeds.
        /// </summary>
        public override bool Pair(NlmeDiscoveredEvent discoveredTargetInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair()", traceCat);
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                                  string.Format("Initiating pair with {0} at {1}", discoveredTargetInfo.UserString,
                                                TIRF4CE.Eui64AddressAsString(discoveredTargetInfo.IeeeAddress)), traceCat);
                OnPairingStateChange(PairStateEnum.PAIRING, this.TargetInfo as RF4CETargetInfo);
                pairResult = PairStateEnum.UNPAIRED;
                // Attach the handler and reset the wait before the request, so a fast confirmation
                // is not missed and no earlier signal ends the wait.
                module.NlmePairEvent += NlmePairEventHandler;
                networkPairWait.Reset();
                module.RcnNlmePairRequest(discoveredTargetInfo);
                TargetInfo.Address = TIRF4CE.Eui64AddressAsString(discoveredTargetInfo.IeeeAddress);
                // On timeout, pairResult stays UNPAIRED, because it is reset above and only the
                // handler assigns it afterwards.
                networkPairWait.WaitOne(PAIR_TIMEOUT * 1000); // Window of "opportunity" for target to pair.
                // Detaching before reporting means a confirmation that arrives after the timeout
                // no longer changes pairResult or TargetInfo.
                module.NlmePairEvent -= NlmePairEventHandler;
                OnPairingStateChange(pairResult, this.TargetInfo as RF4CETargetInfo);
            }
            finally
            {
                module.ReleaseModule();
            }
            return (pairResult == PairStateEnum.PAIRED);
        }

        /// <summary>
        /// The finally block sets networkPairWait on both the failure and the success path, so Pair
        /// wakes as soon as a confirmation of either kind arrives.
        /// </summary>
        private void NlmePairEventHandler(object sender, NlmePairConfirmEventArgs npce)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmePairEventHandler()", traceCat);
            try
            {
                if (npce.Status != TIRF4CE.RtiResultCodes.RTI_SUCCESS)
                {
                    string resultString = "Pair failed.";
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, resultString, traceCat);
                    pairResult = PairStateEnum.UNPAIRED;
                    return;
                }
                // TargetInfo.Index now holds the pairing reference assigned by the module, which
                // is the value Unpair later sends.
                TargetInfo.Index = npce.PairConfirm.PairingRef;
                pairResult = PairStateEnum.PAIRED;
            }
            finally
            {
                networkPairWait.Set();
            }
        }

        /// <summary>
        /// Each known key state becomes its command code. For example, Pressed with key 0x41 sends
        /// code 0x01 and command 0x41. Any other state sends nothing and only writes a warning
        /// trace.
        /// </summary>
        public override void SendKey(byte key, int targetIndex, TIRF4CE.KeyState keyState)
        {
            switch (keyState)
            {
                case TIRF4CE.KeyState.Pressed:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlPressed);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key press: '{0}'", keyState));
                    break;
                case TIRF4CE.KeyState.Repeated:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlRepeated);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key repeat: '{0}'", keyState));
                    break;
                case TIRF4CE.KeyState.Released:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlReleased);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key release: '{0}'", keyState));
                    break;
                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    break;
            }
        }

        /// <summary>
        /// Builds the payload as the code byte then the command byte; for example,
        /// UserControlReleased with ZRC_MUTE gives {0x03, 0x43}. Sends it acknowledged and secured
        /// to the given pairing index under the ZRC profile ID, with the vendor ID read from the
        /// module's network information base.
        /// </summary>
        protected void ZRCSendUserCommand(int targetIndex, ZrcCommand command, ZrcCommandCodeEnum pressHoldRelease)
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("ZRCSendUserCommand(): '{0}' - {1}", command, pressHoldRelease), traceCat);
                TIRF4CE.RtiTxOptions txOptions = (TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED) |
                                                       (TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY);

                byte[] nsdu = new byte[] {(byte) pressHoldRelease, (byte) command};

                module.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZRC, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN,
                                       (ushort)Module.GetNIB().VendorId, txOptions, nsdu);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        public override string ToString()
        {
            return string.Format("ZRC Control: {0}", TargetInfo);
        }
    }
}
