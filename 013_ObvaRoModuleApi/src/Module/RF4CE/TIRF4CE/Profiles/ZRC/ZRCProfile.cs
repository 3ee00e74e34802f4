/*
 * Implements the ZRC profile on a TIRF4CE module. Construction switches the module into ZRC
 * operational mode. Pair is synchronous: it holds the module lock, listens for the radio's pair
 * confirm and sends the request. It then blocks for up to PAIR_TIMEOUT seconds until
 * NlmePairEventHandler records the outcome and signals networkPairWait. SendKey sends each key
 * state as a two-byte payload under the ZRC profile id: the command code followed by the key's
 * command value.
 */
using System.Diagnostics;
using System.Threading;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC
{

    public class ZRCProfile : RF4CEProfile
    {
        private const string traceCat = "ZRCProfile";
        /// <summary>
        /// Pair multiplies this by 1000, so the wait is 30000 ms.
        /// </summary>
        public const int PAIR_TIMEOUT = 30; //seconds

        public ZRCProfile(TIRF4CE module) : base(module)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "Created ZRCProfile", traceCat);
            // Constructing the profile changes shared module state, not just this object.
            module.ModuleOperationalMode = TIRF4CE.RtiProfileId.RTI_PROFILE_ZRC;
        }

        public override void Dispose()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "ZRCProfile.Dispose()", traceCat);
        }

        /// <summary>
        /// Reset by Pair before each request and set by NlmePairEventHandler on both success and
        /// failure, so the wait ends early whenever any confirm arrives.
        /// </summary>
        protected ManualResetEvent networkPairWait = new ManualResetEvent(false);
        protected ManualResetEvent pairWait = new ManualResetEvent(false);
        /// <summary>
        /// Written on the radio event thread and read after the wait. Pair sets it to UNPAIRED
        /// before each request, so if no confirm arrives it stays UNPAIRED.
        /// </summary>
        protected PairStateEnum pairResult;

        /// <summary>
        /// Returns true only when the handler recorded PAIRED before the wait ended. If the timeout
        /// elapses, the result stays UNPAIRED and false is returned. The module lock is held for
        /// the whole wait, so other lock users block for up to 30 seconds.
        /// </summary>
        public override bool Pair(NlmeDiscoveredEvent discoveredTargetInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair()", traceCat);
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"Initiating pair with {discoveredTargetInfo.UserString} at {discoveredTargetInfo.IeeeAddress}", traceCat);
                // TargetInfo is passed through an "as" cast, so listeners receive null when it is
                // not an RF4CETargetInfo.
                OnPairingStateChange(PairStateEnum.PAIRING, TargetInfo as RF4CETargetInfo);
                // Subscribing and resetting the event before the request is sent means a confirm
                // that arrives immediately is neither missed nor cleared.
                module.Rcn.NlmePairEvent += NlmePairEventHandler;
                networkPairWait.Reset();
                pairResult = PairStateEnum.UNPAIRED;
                module.Rcn.RcnNlmePairRequest(discoveredTargetInfo);
                // The target address is set as soon as the request has been sent, whether or not
                // pairing later succeeds.
                TargetInfo.Address = discoveredTargetInfo.IeeeAddress;
                // The return value of the wait is ignored. On timeout pairResult keeps the
                // UNPAIRED value set before the request.
                networkPairWait.WaitOne(PAIR_TIMEOUT * 1000);
                // Detaching before raising the final state means a late confirm after a timeout
                // can no longer change pairResult.
                module.Rcn.NlmePairEvent -= NlmePairEventHandler;
                // Listeners see a PAIRING notification followed by exactly one PAIRED or UNPAIRED
                // notification.
                OnPairingStateChange(pairResult, TargetInfo as RF4CETargetInfo);
            }
            finally
            {
                module.ReleaseModule();
            }
            return (pairResult == PairStateEnum.PAIRED);
        }

        /// <summary>
        /// Runs on the radio event thread. On a non-success status it records UNPAIRED and leaves
        /// TargetInfo.Index untouched. The finally block signals the waiter in every case,
        /// including the early return and any exception.
        /// </summary>
        private void NlmePairEventHandler(object sender, NlmePairConfirmEventArgs npce)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmePairEventHandler()", traceCat);
            try
            {
                if (npce.Status != RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
                {
                    var msg = "Pair failed.";
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, msg, traceCat);
                    pairResult = PairStateEnum.UNPAIRED;
                    return;
                }
                // The pairing reference is stored before PAIRED is recorded and before the waiter
                // is signalled, so Pair sees the index in place once it reads PAIRED.
                TargetInfo.Index = npce.PairConfirm.PairingRef;
                pairResult = PairStateEnum.PAIRED;
            }
            finally
            {
                networkPairWait.Set();
            }

        }

        /// <summary>
        /// The values are the command bytes sent as the second payload byte, so every member must
        /// fit in a byte. ZRC_UNKNOWN (255) is the fallback that ZRCKeyNameMap returns for
        /// unmatched names.
        /// </summary>
        public enum ZrcCommand
        {
            ZRC_SELECT = 0,
            ZRC_UP = 1,
            ZRC_DOWN = 2,
            ZRC_LEFT = 3,
            ZRC_RIGHT = 4,
            ZRC_RIGHT_UP = 5,
            ZRC_RIGHT_DOWN = 6,
            ZRC_LEFT_UP = 7,
            ZRC_LEFT_DOWN = 8,
            ZRC_ROOT_MENU = 9,
            ZRC_SETUP_MENU = 10,
            ZRC_CONTENTS_MENU = 11,
            ZRC_FAVORITE_MENU = 12,
            ZRC_EXIT = 13,
            ZRC_NUM_11 = 30,
            ZRC_NUM_12 = 31,
            ZRC_NUM_0 = 32,
            ZRC_NUM_1 = 33,
            ZRC_NUM_2 = 34,
            ZRC_NUM_3 = 35,
            ZRC_NUM_4 = 36,
            ZRC_NUM_5 = 37,
            ZRC_NUM_6 = 38,
            ZRC_NUM_7 = 39,
            ZRC_NUM_8 = 40,
            ZRC_NUM_9 = 41,
            ZRC_DOT = 42,
            ZRC_ENTER = 43,
            ZRC_CLEAR = 44,
            ZRC_NEXT_FAVORITE = 47,
            ZRC_CHANNEL_UP = 48,
            ZRC_CHANNEL_DOWN = 49,
            ZRC_PREVIOUS_CHANNEL = 50,
            ZRC_SOUND_SELECT = 51,
            ZRC_INPUT_SELECT = 52,
            ZRC_DISPLAY_INFORMATION = 53,
            ZRC_HELP = 54,
            ZRC_PAGE_UP = 55,
            ZRC_PAGE_DOWN = 56,
            ZRC_POWER = 64,
            ZRC_VOLUME_UP = 65,
            ZRC_VOLUME_DOWN = 66,
            ZRC_MUTE = 67,
            ZRC_PLAY = 68,
            ZRC_STOP = 69,
            ZRC_PAUSE = 70,
            ZRC_RECORD = 71,
            ZRC_REWIND = 72,
            ZRC_FAST_FORWARD = 73,
            ZRC_EJECT = 74,
            ZRC_FORWARD = 75,
            ZRC_BACKWARD = 76,
            ZRC_STOP_RECORD = 77,
            ZRC_PAUSE_RECORD = 78,
            ZRC_ANGLE = 80,
            ZRC_SUB_PICTURE = 81,
            ZRC_VIDEO_ON_DEMAND = 82,
            ZRC_ELECTRONIC_PROGRAM_GUIDE = 83,
            ZRC_TIMER_PROGRAMMING = 84,
            ZRC_INITIAL_CONFIGURATION = 85,
            ZRC_PLAY_FUNCTION = 96,
            ZRC_PAUSE_PLAY_FUNCTION = 97,
            ZRC_RECORD_FUNCTION = 98,
            ZRC_PAUSE_RECORD_FUNCTION = 99,
            ZRC_STOP_FUNCTION = 100,
            ZRC_MUTE_FUNCTION = 101,
            ZRC_RESTORE_VOLUME_FUNCTION = 102,
            ZRC_TUNE_FUNCTION = 103,
            ZRC_SELECT_MEDIA_FUNCTION = 104,
            ZRC_SELECT_AV_INPUT_FUNCTION = 105,
            ZRC_SELECT_AUDIO_INPUT_FUNCTION = 106,
            ZRC_POWER_TOGGLE_FUNCTION = 107,
            ZRC_POWER_OFF_FUNCTION = 108,
            ZRC_POWER_ON_FUNCTION = 109,
            ZRC_F1_BLUE = 113,
            ZRC_F2_RED = 114,
            ZRC_F3_GREEN = 115,
            ZRC_F4_YELLOW = 116,
            ZRC_F5 = 117,
            ZRC_DATA = 118,
            ZRC_UNKNOWN = 255
        }

        /// <summary>
        /// Sent as the first payload byte to say whether the key was pressed, repeated or released.
        /// </summary>
        public enum ZrcCommandCodeEnum : byte
        {
            Reserved = 0x00,
            UserControlPressed = 0x01,
            UserControlRepeated = 0x02,
            UserControlReleased = 0x03,
            CommandDiscoveryRequest = 0x04,
            CommandDiscoveryResponse = 0x05
        }
    
        /// <summary>
        /// The key byte is cast straight to ZrcCommand without validation, so any byte value is
        /// sent as given. Unlike the ZID path, a release carries the same key value as the press.
        /// Any other key state only traces a warning.
        /// </summary>
        public override void SendKey(byte key, int targetIndex, TIRF4CE.KeyState keyState)
        {
            switch (keyState)
            {
                case TIRF4CE.KeyState.Pressed:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlPressed);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key press: '{keyState}'");
                    return;

                case TIRF4CE.KeyState.Repeated:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlRepeated);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key repeat: '{keyState}'");
                    return;

                case TIRF4CE.KeyState.Released:
                    ZRCSendUserCommand(targetIndex, (ZrcCommand) key, ZrcCommandCodeEnum.UserControlReleased);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Sent MSO key release: '{keyState}'");
                    return;

                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    return;
            }
        }
        
        /// <summary>
        /// The lock is taken before the try and released in finally, so a send that throws still
        /// frees the module. The vendor id here comes from GetNIB(), cast to ushort.
        /// </summary>
        protected void ZRCSendUserCommand(int targetIndex, ZrcCommand command,
            ZrcCommandCodeEnum pressHoldRelease)
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"ZRCSendUserCommand(): '{command}' - {pressHoldRelease}", traceCat);
                var options = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED | TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY;
                // For example, pressing volume up gives { 0x01, 65 }: UserControlPressed, then
                // ZRC_VOLUME_UP.
                byte[] pressHoldReleaseCommandArguments = { (byte)pressHoldRelease, (byte)command };
                module.Rcn.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_ZRC,
                    TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)Module.GetNIB().VendorId, options, pressHoldReleaseCommandArguments);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        /// <summary>
        /// Shows the current TargetInfo after a fixed prefix.
        /// </summary>
        public override string ToString()
        {
            return $"ZRC Control: {TargetInfo}";
        }
        
    }
}
