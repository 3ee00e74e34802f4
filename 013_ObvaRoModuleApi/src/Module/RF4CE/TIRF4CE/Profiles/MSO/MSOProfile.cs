/*
 * Implements the MSO RF4CE control profile on a TIRF4CE module: it pairs with a discovered target,
 * waits for the remote to validate the binding, and sends key presses as two-byte MSO commands.
 * Pair sends a pair request and blocks up to 30 s on networkPairWait until NlmePairEventHandler
 * stores the pairing reference in TargetInfo.Index and signals. Pair then starts a background poll
 * that repeats a check validation request every 500 ms. Replies come through NlmeDataEventHandler,
 * subscribed in the constructor, which feeds the status byte into OnCheckValidationStatusChange to
 * move the binding and validation states. State events fire only on actual transitions, and each
 * method that takes the module lock releases it in a finally block.
 */
#region Using

using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;

#endregion

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    public class MSOProfile : RF4CEProfile
    {
        #region Constants

        #region IR Operation Consts

        /// <summary>
        /// Poll length in seconds, compared against TotalSeconds in StartValidationRequestPoll.
        /// With a 500 ms pause between requests, this allows about 120 requests.
        /// </summary>
        public const int validationRequestPollDuration = 60;
        #endregion

        /// <summary>
        /// Pair moves NOTBOUND to BINDING, and a SUCCESS validation response later moves a
        /// confirmed pair to BOUND.
        /// </summary>
        public enum BindingStateEnum
        {
            NOTBOUND,
            BINDING,
            BOUND
        }

        /// <summary>
        /// The constructor leaves validationState at the enum default, NOTVALIDATED.
        /// </summary>
        public enum ValidationStateEnum
        {
            NOTVALIDATED,
            VALIDATING,
            REJECTED,
            VALIDATED,
            REVALIDATING,
            PREVIOUSLYVALIDATED
        }

        /// <summary>
        /// Status byte carried in the second NSDU byte of a check validation response. The byte is
        /// cast without checks, so values outside this list can still arrive.
        /// </summary>
        public enum CheckValidationStateEnum : byte
        {
            SUCCESS = 0x00,
            PENDING = 0xC0,
            TIMEOUT = 0xC1,
            COLLISION = 0xC2,
            FAILURE = 0xC3,
            ABORT = 0xC4,
            FULLABORT = 0xC5
        }

        #region Supoorted Commands

        /// <summary>
        /// Command code carried in the first NSDU byte of the MSO frames sent and received here.
        /// </summary>
        public enum MSOCommandCodeEnum : byte
        {
            Reserved = 0x00,
            UserControlPressed = 0x01,
            UserControlRepeated = 0x02,
            UserControlReleased = 0x03,
            CheckValidationRequest = 0x20,
            CheckValidationResponse = 0x21,
            SetAttributeRequest = 0x22,
            SetAttributeResponse = 0x23,
            GetAttributeRequest = 0x24,
            GetAttributeResponse = 0x24
        }

        #endregion

        #region MSO Key Codes

        /// <summary>
        /// Key code carried in the second NSDU byte of a user control command. MSOKeyNameMap
        /// returns MSO_UNKNOWN (0xff) for a name it cannot resolve.
        /// </summary>
        public enum MSOKeyCodes : byte
        {
            TV_POWER = 0x40,
            MUTE = 0x43,
            ALL_POWER_OFF = 0x6c,
            ALL_POWER_ON = 0x6d,
            VOL_UP = 0x41,
            VOL_DOWN = 0x42,
            REPLAY = 0x4c,
            CH_PLUS = 0x30,
            CH_MINUS = 0x31,
            REWIND = 0x48,
            PLAY_PAUSE = 0x61,
            FAST_FORWARD = 0x49,
            EXIT = 0x0D,
            MENU = 0x09,
            RECORD = 0x47,
            GUIDE = 0x53,
            PAGE_UP = 0x37,
            UP_ARROW = 0x01,
            LEFT_ARROW = 0x03,
            OK = 0x00,
            RIGHT_ARROW = 0x04,
            DOWN_ARROW = 0x02,
            LAST = 0x32,
            INFO = 0x35,
            PAGE_DOWN = 0x38,
            OCAP_A = 0x74,
            OCAP_B = 0x71,
            OCAP_C = 0x72,
            OCAP_D = 0x73,
            Digit_0 = 0x20,
            Digit_1 = 0x21,
            Digit_2 = 0x22,
            Digit_3 = 0x23,
            Digit_4 = 0x24,
            Digit_5 = 0x25,
            Digit_6 = 0x26,
            Digit_7 = 0x27,
            Digit_8 = 0x28,
            Digit_9 = 0x29,
            Skip_30_Seconds = 0x4b,
            INPUT_SELECT = 0x34,
            HOME = 0x10,
            PROFILE = 0xA0,
            CALL = 0xA1,
            HOLD = 0xA2,
            END = 0xA3,
            VIEWS = 0xA4,
            SELF_VIEW = 0xA5,
            ZOOM_IN = 0xA6,
            ZOOM_OUT = 0xA7,
            MUTE_MIC = 0x65,
            STOP_VIDEO = 0x64,
            A = 0xb0,
            B = 0xb1,
            C = 0xb2,
            D = 0xb3,
            E = 0xb4,
            F = 0xb5,
            G = 0xb6,
            H = 0xb7,
            I = 0xb8,
            J = 0xb9,
            K = 0xba,
            L = 0xbb,
            M = 0xbc,
            N = 0xbd,
            O = 0xbe,
            P = 0xbf,
            Q = 0xc0,
            R = 0xc1,
            S = 0xc2,
            T = 0xc3,
            U = 0xc4,
            V = 0xc5,
            W = 0xc6,
            X = 0xc7,
            Y = 0xc8,
            Z = 0xc9,
            a = 0xca,
            b = 0xcb,
            c = 0xcc,
            d = 0xcd,
            e = 0xce,
            f = 0xcf,
            g = 0xd0,
            h = 0xd1,
            i = 0xd2,
            j = 0xd3,
            k = 0xd4,
            l = 0xd5,
            m = 0xd6,
            n = 0xd7,
            o = 0xd8,
            p = 0xd9,
            q = 0xda,
            r = 0xdb,
            s = 0xdc,
            t = 0xdd,
            u = 0xde,
            v = 0xdf,
            w = 0xe0,
            x = 0xe1,
            y = 0xe2,
            z = 0xe3,
            QUESTION_MARK = 0xe4,
            SHRIEK = 0xe5,
            HASH = 0xe6,
            DOLLAR = 0xe7,
            PERCENT = 0xe8,
            AMPERSAND = 0xe9,
            STAR = 0xea,
            OPEN_BRACKET = 0xeb,
            CLOSE_BRACKET = 0xec,
            PLUS = 0xed,
            MINUS = 0xee,
            EQUALS = 0xef,
            SLASH = 0xf0,
            UNDERSCORE = 0xf1,
            DOUBLE_QUOTE = 0xf2,
            COLON = 0xf3,
            SEMI_COLON = 0xf4,
            AT = 0xf5,
            DOT = 0x2A,
            SINGLE_QUOTE = 0xf6,
            COMMA = 0xf7,
            BACKSPACE = 0xa8,
            RETURN = 0x2B,
            LOCK_UNLOCK = 0xa9,
            CAPS = 0xaa,
            ALT = 0xab,
            SPACE = 0xac,
            WWW_DOT = 0xad,
            DOT_COM = 0xae,
            On_Demand = 0xF8,
            RF_Bypass = 0xF9,
            Next_Favorite_Channel = 0xfa,
            MSO_UNKNOWN = 0xff,
            CC_SEARCH = 0x3C
        }

        #endregion

        #endregion

        #region Private Members

        private const string traceCat = "MSOProfile";


        /// <summary>
        /// Changed only through OnBindingStateChange. Pair reads it after the wait to tell a
        /// confirmed pair from a failed one.
        /// </summary>
        private BindingStateEnum bindingState;


        // Validation state
        private ValidationStateEnum validationState;


        /// <summary>
        /// Latest status from the remote, stored before OnCheckValidationStatusChange switches on
        /// it.
        /// </summary>
        private CheckValidationStateEnum checkValidationStatus;

        #endregion
        #region Events

        /// <summary>
        /// Raised synchronously on the thread that caused the change, which may be the Pair caller,
        /// a handler of the Rcn events, or the validation poll task.
        /// </summary>
        public event EventHandler<MSOBindingStateChangeEventArgs> BindingStateChangeEvent;


        public event EventHandler<ValidationStateChangeEventArgs> ValidationStateChangeEvent;

        #endregion

        #region Constructors, Initialisation and Finalisation

        /// <summary>
        /// Subscribing here lets validation responses arrive at any time after construction;
        /// Dispose removes the subscription.
        /// </summary>
        public MSOProfile(TIRF4CE module) : base(module)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "Created MSOProfile", traceCat);

            bindingState = BindingStateEnum.NOTBOUND;
      
            module.Rcn.NlmeDataEvent += NlmeDataEventHandler;
            module.ModuleOperationalMode = TIRF4CE.RtiProfileId.RTI_PROFILE_MSO;
        }

        public override void Dispose()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "MSOProfile.Dispose()", traceCat);
            module.Rcn.NlmeDataEvent -= NlmeDataEventHandler;
        }

        #endregion

        #region Event Dispatch Methods

        /// <summary>
        /// Pair resets it before each pair request, so a signal left from an earlier pair cannot
        /// end the wait early. NlmePairEventHandler sets it whatever the outcome.
        /// </summary>
        protected ManualResetEvent networkPairWait = new ManualResetEvent(false);


        /// <summary>
        /// A call that would not change the state is ignored, so subscribers see only transitions
        /// and a second NOTBOUND does not replace the earlier message. The field is updated before
        /// the event is raised.
        /// </summary>
        private void OnBindingStateChange(BindingStateEnum newBindingState, string msg)
        {
            if (newBindingState == bindingState)
            {
                return;
            }

            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"OnBindingStateChange(): Binding state set to {newBindingState}", traceCat);

            bindingState = newBindingState;
            BindingStateChangeEvent?.Invoke(this,
                new MSOBindingStateChangeEventArgs {BindingState = bindingState, Message = msg});
        }

        /// <summary>
        /// Same transition rule as for binding: a PENDING reply while already VALIDATING raises no
        /// event.
        /// </summary>
        private void OnValidationStateChange(ValidationStateEnum newValidationState)
        {
            if (newValidationState == validationState)
            {
                return;
            }

            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"OnValidationStateChange(): Validation state set to '{newValidationState}'", traceCat);

            validationState = newValidationState;
            ValidationStateChangeEvent?.Invoke(this, new ValidationStateChangeEventArgs {ValidationState = validationState});
        }

        /// <summary>
        /// SUCCESS marks VALIDATED and BOUND, which also ends the poll loop. PENDING keeps
        /// VALIDATING. ABORT clears both states and runs Unpair on a background task, so this
        /// handler returns without waiting for it. TIMEOUT, COLLISION, FAILURE, FULLABORT and
        /// unlisted values are only logged and leave the poll running.
        /// </summary>
        private void OnCheckValidationStatusChange(CheckValidationStateEnum newCheckValidationStatusEnum,
            int pairingRef)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"OnCheckValidationStatusChange(): Check validation status set to '{newCheckValidationStatusEnum}'", traceCat);

            checkValidationStatus = newCheckValidationStatusEnum;

            switch (checkValidationStatus)
            {
                case CheckValidationStateEnum.SUCCESS:
                    OnValidationStateChange(ValidationStateEnum.VALIDATED);
                    OnBindingStateChange(BindingStateEnum.BOUND, "Bind succeeded");
                    break;

                case CheckValidationStateEnum.PENDING:
                    OnValidationStateChange(ValidationStateEnum.VALIDATING);
                    break;

                case CheckValidationStateEnum.ABORT:
                    OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, "Bind aborted");
                    Task.Run(() => { Unpair(TargetInfo as RF4CETargetInfo); });
                    break;

                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                        $"CheckValudationStatus(): Can't yet handle this response: {checkValidationStatus}", traceCat);
                    break;
            }
        }

        #endregion

        #region RF4CE MSO Control Profile Implementation

        /// <summary>
        /// Returns true once the pair is confirmed, before validation finishes; validation is
        /// reported later through ValidationStateChangeEvent. The module stays locked for the whole
        /// exchange, including up to 30 s of waiting.
        /// </summary>
        public override bool Pair(NlmeDiscoveredEvent discoveredTargetInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair()", traceCat);

            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"Initiating pair with {discoveredTargetInfo.UserString} at {discoveredTargetInfo.IeeeAddress}",
                    traceCat);

                // Tell the client we want the user to press the pair button
                OnPairingStateChange(PairStateEnum.PAIRING, TargetInfo as RF4CETargetInfo);

                OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);

                // Carry out the bind
                OnBindingStateChange(BindingStateEnum.BINDING, "Starting pair");

                // Attached only for this exchange and detached once the wait ends.
                module.Rcn.NlmePairEvent += NlmePairEventHandler;

                networkPairWait.Reset();

                // Create the MSO network pair
                module.Rcn.RcnNlmePairRequest(discoveredTargetInfo);

                // Update our profile properties
                TargetInfo.Address = discoveredTargetInfo.IeeeAddress;

                // Wait
                var pairConfirmed = networkPairWait.WaitOne(30000);

                module.Rcn.NlmePairEvent -= NlmePairEventHandler;

                // A failed confirm moves the state out of BINDING, because
                // NlmePairEventHandler sets NOTBOUND; no confirm within the wait also fails.
                if (!pairConfirmed || bindingState != BindingStateEnum.BINDING)
                {
                    // Example: if a failed confirm has already set NOTBOUND with "Pair failed.",
                    // this call is ignored as no change and subscribers keep that message. Only a
                    // wait that expires while still BINDING reports "Pair timed out".
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, "Pair timed out");
                    OnPairingStateChange(PairStateEnum.UNPAIRED, TargetInfo as RF4CETargetInfo);
                    OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);
                    return false;
                }
                OnPairingStateChange(PairStateEnum.PAIRED, TargetInfo as RF4CETargetInfo);
                // VALIDATING is the condition that keeps the poll loop running once it starts.
                OnValidationStateChange(ValidationStateEnum.VALIDATING);
            }
            finally
            {
                module.ReleaseModule();
            }

            // Start the poll now we can be sure the module is released
            Task.Run(() => { StartValidationRequestPoll(); });
            return true;
        }

        /// <summary>
        /// Sends a request every 500 ms while the state stays VALIDATING and less than 60 s have
        /// passed. A SUCCESS or ABORT reply changes the state from the data handler, which ends the
        /// loop at its next check. If time runs out while still VALIDATING, the state becomes
        /// VALIDATED. Exceptions are logged and swallowed because the task started by Pair is never
        /// awaited.
        /// </summary>
        private void StartValidationRequestPoll()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "StartValidationRequestPoll()", traceCat);
            try
            {
                var pollStart = DateTime.Now;
                while ((DateTime.Now - pollStart).TotalSeconds < validationRequestPollDuration &&
                       (validationState == ValidationStateEnum.VALIDATING))
                {
                    MSOCheckValidationRequest();
                    Thread.Sleep(500);
                }

                if (validationState == ValidationStateEnum.VALIDATING)
                {
                    OnValidationStateChange(ValidationStateEnum.VALIDATED);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, e, traceCat);
            }
        }

        /// <summary>
        /// On failure it sets NOTBOUND, which Pair detects after the wait. On success it stores the
        /// pairing reference in TargetInfo.Index, the destination of later validation requests. The
        /// finally block releases Pair's wait in both cases.
        /// </summary>
        private void NlmePairEventHandler(object sender, NlmePairConfirmEventArgs npce)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmePairEventHandler()", traceCat);
            try
            {
                if (npce.Status != RcnStatusReturn.RcnStatusCode.RCN_SUCCESS)
                {
                    var errMsg = "Pair failed.";
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, errMsg, traceCat);
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, errMsg);
                    return;
                }
                TargetInfo.Index = npce.PairConfirm.PairingRef;
            }
            finally
            {
                networkPairWait.Set();
            }
        }

        /// <summary>
        /// Byte 0 is read as the MSO command code and byte 1 as the status. Only
        /// CheckValidationResponse (0x21) is acted on; anything else is logged. Because it is
        /// subscribed from construction, it also handles responses arriving outside a Pair call.
        /// </summary>
        public void NlmeDataEventHandler(object sender, NlmeDataEventArgs ndea)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmeDataEventHandler()", traceCat);
            if (ndea.NlmeData.Nsdu[0] == (byte) MSOCommandCodeEnum.CheckValidationResponse)
            {
                OnCheckValidationStatusChange((CheckValidationStateEnum) ndea.NlmeData.Nsdu[1],
                    ndea.NlmeData.PairingRef);
            }
            else
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"Unrecognised MSO command: 0x{ndea.NlmeData.Nsdu[0]:X}", traceCat);
            }
        }

        /// <summary>
        /// Sends the frame {0x20, 0x01} to TargetInfo.Index, so it relies on a successful pair
        /// confirm having set that index. The vendor id from the module's NIB is cast to ushort for
        /// the vendor-specific send.
        /// </summary>
        public void MSOCheckValidationRequest()
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "MSOCheckValidationRequest()", traceCat);

                var commandData = new byte[]
                {
                    (byte) MSOCommandCodeEnum.CheckValidationRequest,
                    0x01
                };

                TIRF4CE.RtiTxOptions rf4ceTxOptions = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                      TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                      TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;

                // Send the command to the remote
                module.Rcn.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO,
                    TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) Module.GetNIB().VendorId, rf4ceTxOptions, commandData);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        /// <summary>
        /// Maps the key state to a command code: Pressed 0x01, Repeated 0x02, Released 0x03. Any
        /// byte is cast to MSOKeyCodes without checking. Each log entry is written only after the
        /// send returns, and an unknown state sends nothing.
        /// </summary>
        public override void SendKey(byte key, int targetIndex, TIRF4CE.KeyState keyState)
        {
            switch (keyState)
            {
                case TIRF4CE.KeyState.Pressed:
                    MSOSendUserCommand(targetIndex, (MSOKeyCodes) key, MSOCommandCodeEnum.UserControlPressed);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                        $"Sent MSO key press: '{(MSOKeyCodes) key}'");
                    break;
                case TIRF4CE.KeyState.Repeated:
                    MSOSendUserCommand(targetIndex, (MSOKeyCodes) key, MSOCommandCodeEnum.UserControlRepeated);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                        $"Sent MSO key repeat: '{(MSOKeyCodes) key}'");
                    break;
                case TIRF4CE.KeyState.Released:
                    MSOSendUserCommand(targetIndex, (MSOKeyCodes) key, MSOCommandCodeEnum.UserControlReleased);
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                        $"Sent MSO key release: '{(MSOKeyCodes) key}'");
                    break;
                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    break;
            }
        }

        /// <summary>
        /// Sends to the given targetIndex rather than TargetInfo.Index. Example: pressing VOL_UP
        /// gives the NSDU {0x01, 0x41}.
        /// </summary>
        private void MSOSendUserCommand(int targetIndex, MSOKeyCodes command,
            MSOCommandCodeEnum pressHoldRelease)
        {
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"MSOSendUserCommand(): '{command}' - {pressHoldRelease}", traceCat);

                TIRF4CE.RtiTxOptions rf4ceTxOptions = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                      TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                      TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;


                // NSDU is hold command then key code
                var nsdu = new byte[]
                {
                    (byte) pressHoldRelease,
                    (byte) command
                };

                module.Rcn.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO,
                    TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) Module.GetNIB().VendorId, rf4ceTxOptions, nsdu);
            }
            finally
            {
                module.ReleaseModule();
            }
        }

        // This is used to send the attribute request messages for debugging purposes only 
        // after the bind has been confirmed.
        public void TempSendVersioning()
        {
            // Sends three SetAttributeRequest frames in order to TargetInfo.Index, pausing 100 ms
            // after each, so the call takes at least about 300 ms.
            TIRF4CE.RtiTxOptions rf4ceTxOptions = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                  TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                  TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;

            var object0 = new byte[]
            {
                (byte) MSOCommandCodeEnum.SetAttributeRequest, 0x00, 0x04, // MSO version attribute
                0x01, 0x04, 0x01, 0x08
            };

            var object1 = new byte[]
            {
                (byte) MSOCommandCodeEnum.SetAttributeRequest, 0x01, 0x04, // OEM Model Number attribute
                0x10, 0x01, 0x00, 0x50
            };

            var object2 = new byte[]
            {
                (byte) MSOCommandCodeEnum.SetAttributeRequest, 0x02, 0x04, // OEM Vendor Id attribute
                0x00, 0x02, 0x01, 0x00
            };

            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "TempSendVersioning()", traceCat);

            module.Rcn.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO,
                TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) Module.GetNIB().VendorId, rf4ceTxOptions, object0);

            Thread.Sleep(100);

            module.Rcn.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO,
                TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) Module.GetNIB().VendorId, rf4ceTxOptions, object1);

            Thread.Sleep(100);

            module.Rcn.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO,
                TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort) Module.GetNIB().VendorId, rf4ceTxOptions, object2);

            Thread.Sleep(100);
        }

        /// <summary>
        /// Prefixes TargetInfo's string form with "MSO Control: ".
        /// </summary>
        public override string ToString()
        {
            return $"MSO Control: {TargetInfo}";
        }
        #endregion
    }
}
