/*
 * Drives one RF4CE target through the MSO profile: pairing, binding, validation, sending keys and
 * handling incoming MSO data. Pair subscribes a pair-confirm handler, sends the pair request, then
 * blocks on networkPairWait until that handler signals or 30 seconds pass, and finally starts
 * validation with a check-validation request. Replies arrive through NlmeDataEventHandler, whose
 * status byte drives the validation and binding states. Each state setter raises its event only
 * when the value really changes. Every outgoing frame is a byte array led by an MSOCommandCodeEnum
 * value, sent acknowledged, secured and vendor-specific through module.RcnNlmeSendData.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;

using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.Control;
using ObvaRo.ObvaRo3.Hardware;
using ObvaRo.Util;
using ObvaRo.Control.XMLNormLib;

using ObvaRo.Remote;

using ObvaRo.Module.RF4CE.TIRF4CE;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Profiles.MSO
{
    ///<summary>
    /// MSOProfile inherits from RF4CEProfile.
    /// All sending / results / events are in hex data.
    /// </summary>
    public class MSOProfile : RF4CEProfile
    {
        /// <summary>
        /// Trace category used by most trace lines in this class. The key-send traces in SendKey
        /// are written without it.
        /// </summary>
        private const string traceCat = "MSOProfile";

        /// <summary>
        /// Starts as NOTBOUND from the constructor. It changes only through OnBindingStateChange,
        /// so the event fires exactly once per real transition.
        /// </summary>
        private BindingStateEnum bindingState;
        /// <summary>
        /// Never set in the constructor, so it starts at the enum default NOTVALIDATED (0). SendKey
        /// reads it to decide whether a key release also triggers a check-validation request.
        /// </summary>
        private ValidationStateEnum validationState;
        /// <summary>
        /// Holds the last status decoded from a CheckValidationResponse. It is overwritten on every
        /// response, even when the value repeats.
        /// </summary>
        private CheckValidationStateEnum checkValidationStatus;

        public event EventHandler<MSOBindingStateChangeEventArgs> BindingStateChangeEvent;
        public event EventHandler<ValidationStateChangeEventArgs> ValidationStateChangeEvent;

        /// <summary>
        /// Byte values sent as the second byte of a user-control frame in MSOSendUserCommand.
        /// SendKey casts the caller's byte to this type, so a value with no member here is still
        /// sent unchanged.
        /// </summary>
        public enum MSOKeyCodes : byte
        {
            TV_POWER = 0x40,                // 64
            MUTE = 0x43,                    // 67
            ALL_POWER_OFF = 0x6C,           // 108
            ALL_POWER_ON = 0x6D,            // 109
            VOL_UP = 0x41,                  // 65
            VOL_DOWN = 0x42,                // 66
            REPLAY = 0x4C,                  // 76
            CH_PLUS = 0x30,                 // 48
            CH_MINUS = 0x31,                // 49
            REWIND = 0x48,                  // 72
            PLAY_PAUSE = 0x61,              // 97   
            FAST_FORWARD = 0x49,            // 73
            EXIT = 0x0D,                    // 13
            MENU = 0x09,                    // 9
            RECORD = 0x47,                  // 71   
            GUIDE = 0x53,                   // 83
            PAGE_UP = 0x37,                 // 55
            UP_ARROW = 0x01,                // 1
            LEFT_ARROW = 0x03,              // 3
            OK = 0x00,                      // 0
            RIGHT_ARROW = 0x04,             // 4
            DOWN_ARROW = 0x02,              // 2       
            LAST = 0x32,                    // 50
            INFO = 0x35,                    // 53
            PAGE_DOWN = 0x38,               // 56
            OCAP_A = 0x74,             
            OCAP_B = 0x71,
            OCAP_C = 0x72,
            OCAP_D = 0x73,
            Digit_0 = 0x20,                  // 32       

            Digit_1 = 0x21,                 // 33
            Digit_2 = 0x22,                 // 34
            Digit_3 = 0x23,                 // 35
            Digit_4 = 0x24,                 // 36
            Digit_5 = 0x25,                 // 37
            Digit_6 = 0x26,                 // 38
            Digit_7 = 0x27,                 // 39
            Digit_8 = 0x28,                 // 40
            Digit_9 = 0x29,                 // 41
            Skip_30_Seconds = 0x4B,         // 75
            Input_Select = 0x34,            // 52
            HOME = 0x10,                    // 16
            PROFILE = 0xA0,                  // 160
            CALL = 0xA1,                     // 161
            HOLD = 0xA2,                     // 162
            END = 0xA3,                      // 163
            VIEWS = 0xA4,                    // 164
            SELF_VIEW = 0xA5,                // 165                 
            ZOOM_IN = 0xA6,                  // 166       
            ZOOM_OUT = 0xA7,                 // 167              
            MUTE_MIC = 0x65,                 // 101             
            STOP_VIDEO = 0x64,               // 100           

            // Skype ALPHANUMERIC Commands
            A = 0xB0,                        // 176
            B = 0xB1,
            C = 0xB2,
            D = 0xB3,
            E = 0xB4,
            F = 0xB5,
            G = 0xB6,
            H = 0xB7,
            I = 0xB8,
            J = 0xB9,
            K = 0xBA,
            L = 0xBB,
            M = 0xBC,
            N = 0xBD,
            O = 0xBE,
            P = 0xBF,
            Q = 0xC0,
            R = 0xC1,
            S = 0xC2,
            T = 0xC3,
            U = 0xC4,
            V = 0xC5,
            W = 0xC6,
            X = 0xC7,
            Y = 0xC8,
            Z = 0xC9,
            a = 0xCA,
            b = 0xCB,
            c = 0xCC,
            d = 0xCD,
            e = 0xCE,
            f = 0xCF,
            g = 0xD0,
            h = 0xD1,
            i = 0xD2,
            j = 0xD3,
            k = 0xD4,
            l = 0xD5,
            m = 0xD6,
            n = 0xD7,
            o = 0xD8,
            p = 0xD9,
            q = 0xDA,
            r = 0xDB,
            s = 0xDC,
            t = 0xDD,
            u = 0xDE,
            v = 0xDF,
            w = 0xE0,
            x = 0xE1,
            y = 0xE2,
            z = 0xE3,
            QUESTION_MARK = 0xE4,           // 228
            SHRIEK = 0xE5,                  // 229
            HASH = 0xE6,                    // 230
            DOLLAR = 0xE7,                  // 231
            PERCENT = 0xE8,                 // 232
            AMPERSAND = 0xE9,               // 233
            STAR = 0xEA,                    // 234
            OPEN_BRACKET = 0xEB,            // 235
            CLOSE_BRACKET = 0xEC,           // 236
            PLUS = 0xED,                    // 237
            MINUS = 0xEE,                   // 238
            EQUALS = 0xEF,                  // 239
            SLASH = 0xF0,                   // 240
            UNDERSCORE = 0xF1,              // 241
            DOUBLE_QUOTE = 0xF2,            // 242
            COLON = 0xF3,                   // 243
            SEMI_COLON = 0xF4,              // 244
            AT = 0xF5,                      // 245
            DOT = 0x2A,                     // 42
            SINGLE_QUOTE = 0xF6,            // 246
            COMMA = 0xF7,                   // 247
            BACKSPACE = 0xA8,               // 168
            RETURN = 0x2B,                  // 43 
            LOCK_UNLOCK = 0xA9,             // 169
            CAPS = 0xAA,                    // 170
            ALT = 0xAB,                     // 171
            SPACE = 0xAC,                   // 172
            WWW_DOT = 0xAD,                 // 173
            DOT_COM = 0xAE,                 // 174


            On_Demand = 0xF8,               // 248
            RF_Bypass = 0xF9,               // 249
            Next_Favorite_Channel = 0xFA,   // 250                      
            MSO_UNKNOWN = 0xFF              // 255
        };

        // MSO Section 4.6.3 
        public enum MSOCommandCodeEnum : byte
        {
            /// <summary>
            /// Incoming data is dispatched on the first payload byte, read as this enum. Only
            /// CheckValidationResponse (0x21) is acted on.
            /// </summary>
            Reserved = 0x00,
            UserControlPressed = 0x01,
            UserControlRepeated = 0x02,
            UserControlReleased = 0x03,
            // 04–1F Reserved
            CheckValidationRequest = 0x20,
            CheckValidationResponse = 0x21,
            SetAttributeRequest = 0x22,
            SetAttributeResponse = 0x23,
            GetAttributeRequest = 0x24,
            GetAttributeResponse = 0x24,
            // 26–2F Reserved
            // 30–3F Vendor Private
        };


        // MSO Section 4.8
        public enum ValidationStateEnum
        {
            /// <summary>
            /// The value is mirrored into validationState and reported through
            /// ValidationStateChangeEvent.
            /// </summary>
            NOTVALIDATED = 0x00,
            VALIDATING = 0x01,
            REJECTED = 0x02,
            VALIDATED = 0x03,
            REVALIDATING = 0x04,
            PREVIOUSLYVALIDATED = 0x05
        };

        // MSO Section 4.6.5.2 Table 4.37
        public enum CheckValidationStateEnum : byte
        {
            /// <summary>
            /// Read from the second payload byte of a CheckValidationResponse.
            /// OnCheckValidationStatusChange acts only on SUCCESS, PENDING and ABORT; any other
            /// status is traced and leaves the state unchanged.
            /// </summary>
            SUCCESS = 0x00,
            // 0x01—0x7F Vendor Private
            // 0x80—0xBF Reserved
            PENDING = 0xC0,
            TIMEOUT = 0xC1,
            COLLISION = 0xC2,
            FAILURE = 0xC3,
            ABORT = 0xC4,
            FULLABORT = 0xC5
            // 0xC6 - 0xFF Reserved
        };

        // Section 4.2
        public enum BindingStateEnum
        {
            /// <summary>
            /// Pair moves the state to BINDING. The pair-confirm handler drops it back to NOTBOUND
            /// on failure, and a SUCCESS validation status sets BOUND.
            /// </summary>
            NOTBOUND,               // This target is not bound.
            BINDING,                // Currently sending a bind request.
            BOUND                   // This target is bound.
        }


        /// <summary>
        /// Reset just before each pair request and set by NlmePairEventHandler on success or
        /// failure, so Pair wakes either when the confirm arrives or when its 30-second wait ends.
        /// </summary>
        protected ManualResetEvent networkPairWait = new ManualResetEvent(false);

        public MSOProfile(TIRF4CE module) : base(module)
        {
            bindingState = BindingStateEnum.NOTBOUND;
        }

        private void OnBindingStateChange(BindingStateEnum newBindingState, string msg)
        {
            // Setting the same state again raises no event and writes no trace. Pair relies on
            // this after a failed confirm: the handler has already set NOTBOUND, so the later
            // "Pair timed out." call changes nothing.
            if (newBindingState != bindingState)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("OnBindingStateChange(): Binding state set to {0}", newBindingState), traceCat);


                bindingState = newBindingState;

                // The handler list is read twice, once for the null check and once for the call.
                if (BindingStateChangeEvent != null)
                {
                    BindingStateChangeEvent(this, new MSOBindingStateChangeEventArgs { BindingState = bindingState, Message = msg });
                }


            }
        }

        private void OnValidationStateChange(ValidationStateEnum newValidationState)
        {
            if (newValidationState != validationState)
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("OnValidationStateChange(): Validation state set to '{0}'", newValidationState), traceCat);

                validationState = newValidationState;

                if (ValidationStateChangeEvent != null)
                {
                    ValidationStateChangeEvent(this, new ValidationStateChangeEventArgs { ValidationState = validationState });
                }
            }
        }

        private void OnCheckValidationStatusChange(CheckValidationStateEnum newCheckValidationStatusEnum, int pairingRef)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("OnCheckValidationStatusChange(): Check validation status set to '{0}'", newCheckValidationStatusEnum), traceCat);

            // Stored before the switch, so later reads see the latest status even for cases that
            // are only traced.
            checkValidationStatus = newCheckValidationStatusEnum;

            switch (checkValidationStatus)
            {
                case CheckValidationStateEnum.SUCCESS:
                    // Validation is marked done first, then binding, so listeners see VALIDATED
                    // before BOUND.
                    OnValidationStateChange(ValidationStateEnum.VALIDATED);
                    OnBindingStateChange(BindingStateEnum.BOUND, "Bind succeeded");
                    break;
                case CheckValidationStateEnum.PENDING:
                    OnValidationStateChange(ValidationStateEnum.VALIDATING);
                    break;
                case CheckValidationStateEnum.ABORT:
                    OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, "Bind aborted");
                    // The target is unpaired on a separate task, so this handler returns without
                    // waiting for the unpair.
                    Task.Run(() => Unpair(TargetInfo as RF4CETargetInfo)); // Need to run on separate task to prevent deadlock
                    break;
                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("CheckValudationStatus(): Can't yet handle this response: {0}", checkValidationStatus), traceCat);
                    break;
            }
        }

        public override bool Pair(NlmeDiscoveredEvent discoveredTargetInfo)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair()", traceCat);


            try
            {

                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("Initiating pair with {0} at {1}", discoveredTargetInfo.UserString, TIRF4CE.Eui64AddressAsString(discoveredTargetInfo.IeeeAddress)), traceCat);

                // Listeners are told PAIRING, NOTVALIDATED and BINDING before anything is sent.
                // BINDING is the state that the check after the wait compares against.
                OnPairingStateChange(PairStateEnum.PAIRING, TargetInfo as RF4CETargetInfo);
                OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);
                OnBindingStateChange(BindingStateEnum.BINDING, "Starting pair");
                // The handler is subscribed before the request is sent, so a confirm that arrives
                // quickly is still caught. It is removed right after the wait, whatever the
                // outcome.
                module.NlmePairEvent += NlmePairEventHandler;
                networkPairWait.Reset();
                module.RcnNlmePairRequest ( discoveredTargetInfo );
                TargetInfo.Address = TIRF4CE.Eui64AddressAsString ( discoveredTargetInfo.IeeeAddress );
                // Waits up to 30 seconds. A timeout counts as a failed pair.
                bool pairConfirmed = networkPairWait.WaitOne(30000);
                // The flag is false on a timeout. If the confirm arrived but failed, the handler
                // has already moved bindingState away from BINDING.
                module.NlmePairEvent -= NlmePairEventHandler;

                // Both cases end the same way: NOTBOUND, UNPAIRED, NOTVALIDATED, and a false
                // result. The finally block still releases the module.
                if (!pairConfirmed || bindingState != BindingStateEnum.BINDING)
                {
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, "Pair timed out.");
                    OnPairingStateChange(PairStateEnum.UNPAIRED, TargetInfo as RF4CETargetInfo);
                    OnValidationStateChange(ValidationStateEnum.NOTVALIDATED);
                    return false; // Failed to pair.
                }

                // A confirmed pair only reaches PAIRED and VALIDATING here. BOUND comes later,
                // when a SUCCESS check-validation response arrives.
                OnPairingStateChange(PairStateEnum.PAIRED, TargetInfo as RF4CETargetInfo);
                OnValidationStateChange(ValidationStateEnum.VALIDATING);
            }
            finally
            {
                module.ReleaseModule();
            }

            // Sent after the finally block has released the module; MSOCheckValidationRequest
            // takes and releases the lock itself.
            MSOCheckValidationRequest();

            return true;
        }
        private void NlmePairEventHandler(object sender, NlmePairConfirmEventArgs npce)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmePairEventHandler()", traceCat);

            try
            {
                // On a failed status, binding is set back to NOTBOUND and the pairing reference is
                // not stored. The finally block still wakes Pair, which then returns false.
                if (npce.Status != TIRF4CE.PublicRcnStatus.RCN_STATUS_SUCCESS)
                {
                    string msg = "Pair failed.";
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, msg, traceCat);
                    OnBindingStateChange(BindingStateEnum.NOTBOUND, msg);
                    return;
                }
                //Critical that this is the only place where index is set!!!
                TargetInfo.Index = npce.PairConfirm.PairingRef;

            }
            finally
            {
                // Set in finally, so Pair is released on success, on failure and if the handler
                // throws.
                networkPairWait.Set();
            }
        }

        public void NlmeDataEventHandler(object sender, NlmeDataEventArgs ndea)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "NlmeDataEventHandler()", traceCat);

            // The first payload byte selects the command. For example, Nsdu {0x21, 0xC0} is a
            // CheckValidationResponse with status PENDING, which moves validation to VALIDATING.
            MSOCommandCodeEnum command = (MSOCommandCodeEnum)ndea.NlmeData.Nsdu[0];

            switch (command)
            {
                case MSOCommandCodeEnum.CheckValidationResponse:
                    {
                        OnCheckValidationStatusChange ( ( CheckValidationStateEnum )ndea.NlmeData.Nsdu[1], ndea.NlmeData.PairingRef );
                        break;
                    }

                default:
                    {
                        // Unknown commands are only traced in hex and leave all state unchanged.
                        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("Unrecognised MSO command: 0x{0:X}", ndea.NlmeData.Nsdu[0]), traceCat);
                        break;
                    }
            }
        }

        // MSO Section 4.9.2
        public void MSOCheckValidationRequest()
        {
            // The lock is held only while the frame is built and sent, and is released in finally
            // even if the send throws.
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "MSOCheckValidationRequest()", traceCat);

                // The frame is the CheckValidationRequest code (0x20) followed by one further
                // byte.
                byte[] nsdu = { (byte)MSOCommandCodeEnum.CheckValidationRequest, 0x01 };

                TIRF4CE.RtiTxOptions txOptions = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;


                // The frame goes to TargetInfo.Index, the pairing reference stored by the
                // pair-confirm handler. The vendor ID comes from the module's NIB, narrowed to 16
                // bits.
                module.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetNIB().VendorId, txOptions, nsdu);
            }
            finally
            {
                module.ReleaseModule();
            }
       }

        public override void SendKey(byte key, int targetIndex, TIRF4CE.KeyState keyState)
        {

            // Each key state maps to one user-control command code: Pressed to 0x01, Repeated to
            // 0x02, Released to 0x03.
            switch (keyState)
            {
                case TIRF4CE.KeyState.Pressed:
                    {
                        MSOSendUserCommand(targetIndex, (MSOKeyCodes)key, MSOCommandCodeEnum.UserControlPressed);
                        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key press: '{0}'", ( MSOKeyCodes )key));
                        break;
                    }
                  
                case TIRF4CE.KeyState.Repeated:
                    {
                        MSOSendUserCommand(targetIndex, (MSOKeyCodes)key, MSOCommandCodeEnum.UserControlRepeated);
                        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key repeat: '{0}'", ( MSOKeyCodes )key));
                        break;
                    }
                case TIRF4CE.KeyState.Released:
                    {
                        MSOSendUserCommand(targetIndex, (MSOKeyCodes)key, MSOCommandCodeEnum.UserControlReleased);
                        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, string.Format("Sent MSO key release: '{0}'", ( MSOKeyCodes )key));
                        // The check-validation request goes out after the release frame, so the
                        // target sees the release first.
                        if (validationState == ValidationStateEnum.VALIDATING)
                        {
                            MSOCheckValidationRequest();
                        }
                        // While validating, each USER_CONTROL.RELEASED is followed by a CHECK_VALIDATION.REQUEST.
                        
                        break;
                    }

                // Any other key state sends nothing and only writes a warning trace.
                default:
                    Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceWarning, "Unknown key press operation.");
                    break;
            }
        }
        // MSO Section 4.8
        private void MSOSendUserCommand(int targetIndex, MSOKeyCodes command, MSOCommandCodeEnum pressHoldRelease)
        {
            // Each call locks the module around a single send, so a press and its release are two
            // separate lock cycles.
            module.LockModule();
            try
            {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, String.Format("MSOSendUserCommand(): '{0}' - {1}", command, pressHoldRelease), traceCat);

                TIRF4CE.RtiTxOptions txOptions =  TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;


                // The frame is the command code followed by the key code. For example, pressing
                // VOL_UP gives {0x01, 0x41} and releasing it gives {0x03, 0x41}.
                byte[] nsdu = { (byte)pressHoldRelease, (byte)command };

                // Unlike MSOCheckValidationRequest, this sends to the targetIndex the caller
                // passes in, not to TargetInfo.Index.
                module.RcnNlmeSendData(targetIndex, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetNIB().VendorId, txOptions, nsdu);
            }
            finally
            {
                module.ReleaseModule();
            }
        }
        
        // MSO Section 4.6.4
        // Payload for attribute set includes the following data:
        // • Attribute ID - This field specifies the ID of the attribute to set.
        // • Attribute Size - This field specifies the size (in bytes) of the attribute value specified in the subsequent value field.
        // • Attribute Value - This field specifies the attribute value to be set.
        public void TempSendVersioning()
        {
            // Sends three SetAttributeRequest (0x22) frames in a fixed order to TargetInfo.Index.
            // There is a 100 ms pause after each frame, including the last, so the call takes at
            // least 300 ms.
            TIRF4CE.RtiTxOptions txOptions = TIRF4CE.RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_SECURITY |
                                                   TIRF4CE.RtiTxOptions.RTI_TX_OPTION_VENDOR_SPECIFIC;
            byte[] nsdu2 = { (byte)MSOCommandCodeEnum.SetAttributeRequest, 0x00, 0x04, 0x01, 0x04, 0x01, 0x08 };
            byte[] nsdu3 = { (byte)MSOCommandCodeEnum.SetAttributeRequest, 0x01, 0x04, 0x10, 0x01, 0x00, 0x50 };
            byte[] nsdu4 = { (byte)MSOCommandCodeEnum.SetAttributeRequest, 0x02, 0x04, 0x00, 0x02, 0x01, 0x00 };
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "TempSendVersioning()", traceCat);

            module.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetNIB().VendorId, txOptions, nsdu2);
            Thread.Sleep(100);
            module.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetNIB().VendorId, txOptions, nsdu3);
            Thread.Sleep(100);
            module.RcnNlmeSendData(TargetInfo.Index, TIRF4CE.RtiProfileId.RTI_PROFILE_MSO, TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN, (ushort)this.Module.GetNIB().VendorId, txOptions, nsdu4);
            Thread.Sleep(100);

        }

        public override string ToString()
        {
            // The text is the prefix followed by TargetInfo's own string form.
            return String.Format("MSO Control: {0}", TargetInfo);
        }
    }
}
