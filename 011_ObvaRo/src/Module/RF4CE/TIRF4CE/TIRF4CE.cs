/*
 * Controls an RF4CE radio module board through a framed command protocol that offers two command
 * sets, RTI and RCN. ApiInUse picks one of them, and most public entry points check it through
 * CheckApi. Each request packs a byte payload and sends it through the protocol handler while
 * holding moduleLock; the first reply byte is treated as a status that must be SUCCESS.
 * Unsolicited replies arrive through AsyncMessageHandler and are republished as pairing, discovery
 * and data events. The network information base and the RTI configuration table are cached, and
 * both are dropped whenever init, reset, pairing, unpairing or a configuration write may have
 * changed them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObvaRo.ObvaRo3;
using ObvaRo.MiroMex;
using ObvaRo.Util;

namespace ObvaRo.Module.RF4CE.TIRF4CE {

    /// <summary>
    /// Implements both IRF4CE and IModuleBoard. One instance stands for the board at one host
    /// position, and all of its radio traffic goes through the single protocol handler created in
    /// the constructor.
    /// </summary>
    public class TIRF4CE : IRF4CE, IModuleBoard {


        /// <summary>
        /// Picks which command set the wrappers accept. RTI requests go to the RPC_SYS_RCAF
        /// subsystem and RCN requests to RPC_SYS_RCN. CheckApi compares the required value against
        /// ApiInUse before most calls and throws on a mismatch.
        /// </summary>
        public enum ApiEnum {
            RTI = 0,
            RCN = 1,

        };

        /// <summary>
        /// RtiSendDataReq raises this right after the send, before the status check.
        /// RcnNlmeSendData raises it only after a non-ack reply carrying SUCCESS.
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandSentEvent;
        /// <summary>
        /// Raised from AsyncMessageHandler when an RTI pair confirm arrives. The args carry the
        /// status, destination index and device type taken from the first three reply bytes.
        /// </summary>
        public event EventHandler<StatusReturnEventArgs> RtiPairConfirmEvent;
        /// <summary>
        /// Raised once per discovered node, with DiscoveryEvent set, or null when that node's
        /// status is not SUCCESS. It is raised once more when discovery ends, with
        /// DiscoveryComplete true. Subscribers tell the two kinds apart by that flag.
        /// </summary>
        public event EventHandler<NlmeDiscoveryEventArgs> NlmeDiscoveryEvent;
        /// <summary>
        /// Raised for every RCN pair confirm, whether it succeeded or not. PairConfirm is null when
        /// the status is not SUCCESS.
        /// </summary>
        public event EventHandler<NlmePairConfirmEventArgs> NlmePairEvent;
        /// <summary>
        /// Raised for each incoming RCN data indication. An MSOProfile passed to
        /// SetProfileController is subscribed to it.
        /// </summary>
        public event EventHandler<NlmeDataEventArgs> NlmeDataEvent;

        /// <summary>
        /// Size limits used when packing config lists and the fixed buffers below. Device type
        /// lists are cut to 3 entries and profile lists to 7, and the supported target type list is
        /// written as RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL - 2 = 6 bytes. SetNIB writes
        /// RCN_SEC_KEY_LENGTH (16) as its first NIB value.
        /// </summary>
        public const int RCN_MAX_NUM_DEV_TYPES = 3;
        public const int RCN_SEC_KEY_LENGTH = 16;
        public const int RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL = 8;
        public const int RCN_MAX_NUM_PROFILE_IDS = 7;
        public const int RCN_VENDOR_STRING_LENGTH = 7;
        public const int RCN_USER_STRING_LENGTH = 15;
        public const int RCN_SEC_KEY_SEED_LENGTH = 80;
        public const int RCN_PROFILE_DISCS_SIZE = 1;


        /// <summary>
        /// Ids of RTI confirms and indications. AsyncMessageHandler compares the reply's second
        /// command byte against them, and the RTI request methods pass the matching confirm id to
        /// SendCommand as its last argument.
        /// </summary>
        public enum RtiConfirmIds : byte {
            RTIS_CMD_ID_RTI_INIT_CNF = 0x01,    /*!< RTI_InitRequest confirm command ID */
            RTIS_CMD_ID_RTI_PAIR_CNF = 0x02,    /*!< RTI_PairRequest confirm command ID */
            RTIS_CMD_ID_RTI_SEND_DATA_CNF = 0x03,   /*!< RTI_SendDataRequest confirm command ID */
            RTIS_CMD_ID_RTI_ALLOW_PAIR_CNF = 0x04,  /*!< RTI_AllowPairRequest confirm command ID */
            RTIS_CMD_ID_RTI_REC_DATA_IND = 0x05,    /*!< RTI_ReceiveDataIndication command ID */
            RTIS_CMD_ID_RTI_STANDBY_CNF = 0x06, /*!< RTI_StandbyRequest confirm command ID */
            RTIS_CMD_ID_RTI_RX_ENABLE_CNF = 0x07,   /*!< RTI_RxEnableRequest confirm command ID */
            RTIS_CMD_ID_RTI_ENABLE_SLEEP_CNF = 0x08,    /*!< RTI_EnableSleepRequest confirm command ID */
            RTIS_CMD_ID_RTI_DISABLE_SLEEP_CNF = 0x09,   /*!< RTI_DisableSleepRequest confirm command ID */
            RTIS_CMD_ID_RTI_UNPAIR_CNF = 0x0A,  /*!< RTI_UnpairRequest confirm command ID */
            RTIS_CMD_ID_RTI_UNPAIR_IND = 0x0B,  /*!< RTI_UnpairIndication command ID */
            RTIS_CMD_ID_RTI_PAIR_ABORT_CNF = 0x0C,  /*!< RTI_PairAbortRequest confirm command ID */
            RTIS_CMD_ID_RTI_RESET_IND = 0x0D,   /*!< RTI_ResetIndication command ID */

        };

        /// <summary>
        /// Ids of RCN confirms and indications. RCN_NLME_EVENTID_RESERVED_0 has no explicit value,
        /// so it takes the number after 0x11, which is 0x12. These values overlap the numbers in
        /// RtiConfirmIds, so one byte value can name two different messages.
        /// </summary>
        public enum RcnNlmConfirmIds {
            RCN_NLDE_DATA_IND = 0x0001,             /*!< NLDE_DATA_Indication ID */
            RCN_NLDE_DATA_CNF = 0x0002,             /*!< NLDE_DATA_Confirm ID */
            RCN_NLME_COMM_STATUS_IND = 0x0003,      /*!< NLME_COMM_STATUS_Indication ID */
            RCN_NLME_DISCOVERY_IND = 0x0004,        /*!< NLME_DISCOVERY_Indication ID */
            RCN_NLME_DISCOVERED_EVENT = 0x0005,     /*!< NLME_DISCOVERED_Event ID */
            RCN_NLME_DISCOVERY_CNF = 0x0006,        /*!< NLME_DISCOVERY_Confirm ID */
            RCN_NLME_GET_CNF = 0x0007,              /*!< NLME_GET_Confirm ID */
            RCN_NLME_PAIR_IND = 0x0008,             /*!< NLME_PAIR_Indication ID */
            RCN_NLME_PAIR_CNF = 0x0009,             /*!< NLME_PAIR_Confirmation ID */
            RCN_NLME_RESET_CNF = 0x00A,             /*!< NLME_RESET_Confirm ID */
            RCN_NLME_RX_ENABLE_CNF = 0x000B,        /*!< NLME_RX_ENABLE_Confirm ID */
            RCN_NLME_SET_CNF = 0x000C,              /*!< NLME_SET_Confirm ID */
            RCN_NLME_START_CNF = 0x000D,            /*!< NLME_START_Confirm ID */
            RCN_NLME_UNPAIR_CNF = 0x000E,           /*!< NLME_UNPAIR_Confirmation ID */
            RCN_NLME_UNPAIR_IND = 0x000F,           /*!< NLME_UNPAIR_Indication ID */
            RCN_NLME_AUTO_DISCOVERY_CNF = 0x0010,   /*!< NLME_AUTO_DISCOVERY Confirmation */
            RCN_NLME_DISCOVERY_ABORT_CNF = 0x0011, /*!< NLME_DISCOVERY_ABORT Confirmation */
            RCN_NLME_EVENTID_RESERVED_0
        }

        /// <summary>
        /// Request ids for the RCN subsystem, sent as the command byte by the RCN wrappers.
        /// </summary>
        public enum RcnNlmCommandIds {
            RCN_NLDE_DATA_REQ = 0x01,           /*!< NLDE_DATA_Request Command ID */
            RCN_NLME_DISCOVERY_REQ = 0x02,      /*!< NLME_DISCOVERY_Request Command ID */
            RCN_NLME_DISCOVERY_RSP = 0x03,      /*!< NLME_DISCOVERY_Response Command ID */
            RCN_NLME_GET_REQ = 0x04,            /*!< NLME_GET_Request Command ID */
            RCN_NLME_PAIR_REQ = 0x05,           /*!< NLME_PAIR_Request Command ID */
            RCN_NLME_PAIR_RSP = 0x06,           /*!< NLME_PAIR_Response Command ID */
            RCN_NLME_RESET_REQ = 0x07,          /*!< NLME_RESET_Request Command ID */
            RCN_NLME_RX_ENABLE_REQ = 0x08,      /*!< NLME_RX_ENABLE_Request Command ID */
            RCN_NLME_SET_REQ = 0x09,            /*!< NLME_SET_Request Command ID */
            RCN_NLME_START_REQ = 0x0A,          /*!< NLME_START_Request Command ID */
            RCN_NLME_UNPAIR_REQ = 0x0B,         /*!< NLME_UNPAIR_Request Command ID */
            RCN_NLME_UNPAIR_RSP = 0x0C,         /*!< NLME_UNPAIR_Response Command ID */
            RCN_NLME_AUTO_DISCOVERY_REQ = 0x0D, /*!< NLME_AUTO_DISCOVERY_Request Command ID */
            RCN_NLME_AUTO_DISCOVERY_ABORT_REQ = 0x0E,   /*!< NLME_AUTO_DISCOVERY_ABORT_Request Command ID */
            RCN_NLME_DISCOVERY_ABORT_REQ = 0x0F,    /*!< NLME_DISCOVERY_ABORT_Request Command ID */
        }

        /// <summary>
        /// Subsystem numbers passed to SendCommand. The RTI wrappers use RPC_SYS_RCAF (10) and the
        /// RCN wrappers use RPC_SYS_RCN (11). The exception is RcnNlmeSendData, which takes the
        /// subsystem from its caller.
        /// </summary>
        public enum RpcCommandSubsystem : byte {
            RPC_SYS_RES0 = 0,
            RPC_SYS_SYS = 1,
            RPC_SYS_MAC = 2,
            RPC_SYS_NWK = 3,
            RPC_SYS_AF = 4,
            RPC_SYS_ZDO = 5,
            RPC_SYS_SAPI = 6,
            RPC_SYS_UTIL = 7,
            RPC_SYS_DBG = 8,
            RPC_SYS_APP = 9,
            RPC_SYS_RCAF = 10, // RTI API
            RPC_SYS_RCN = 11,
            RPC_SYS_RCN_CLIENT = 12,
            RPC_SYS_BOOT = 13,
            RPC_SYS_MAX = 14,
        }

        /// <summary>
        /// Each value uses only bits 5 and 6 (0x20, 0x40, 0x60), leaving the low five bits clear;
        /// that is wide enough for the subsystem numbers 0 to 14. Here SREQ is used for item reads
        /// and writes and for NIB get and set. AREQ is used for init, pairing, reset, start,
        /// unpair, discovery abort and data sends.
        /// </summary>
        public enum RpcCommandFieldType : byte {
            RPC_CMD_POLL = 0x00,
            RPC_CMD_SREQ = 0x20,
            RPC_CMD_AREQ = 0x40,
            RPC_CMD_SRSP = 0x60,
        }

        /// <summary>
        /// Request ids for the RTI subsystem. Item reads and writes pass their own id again as the
        /// expected reply id. The other RTI requests pass the matching RtiConfirmIds value instead.
        /// </summary>
        public enum RtiCommandId : byte {
            RTIS_CMD_ID_RTI_READ_ITEM = 0x01,           /*!< RTI_ReadItem command ID */
            RTIS_CMD_ID_RTI_WRITE_ITEM = 0x02,      /*!< RTI_WriteItem command ID */
            RTIS_CMD_ID_RTI_INIT_REQ = 0x03,            /*!< RTI_InitRequest command ID */
            RTIS_CMD_ID_RTI_PAIR_REQ = 0x04,            /*!< RTI_PairRequest command ID */
            RTIS_CMD_ID_RTI_SEND_DATA_REQ = 0x05,       /*!< RTI_SendDataRequest command ID */
            RTIS_CMD_ID_RTI_ALLOW_PAIR_REQ = 0x06,      /*!< RTI_AllowPairRequest command ID */
            RTIS_CMD_ID_RTI_STANDBY_REQ = 0x07,         /*!< RTI_StandbyRequest command ID */
            RTIS_CMD_ID_RTI_RX_ENABLE_REQ = 0x08,       /*!< RTI_RxEnableRequest command ID */
            RTIS_CMD_ID_RTI_ENABLE_SLEEP_REQ = 0x09,    /*!< RTI_EnableSleepRequest command ID */
            RTIS_CMD_ID_RTI_DISABLE_SLEEP_REQ = 0x0A,   /*!< RTI_DisableSleepRequest command ID */
            RTIS_CMD_ID_RTI_UNPAIR_REQ = 0x0B,              /*!< RTI_UnpairRequest command ID */
            RTIS_CMD_ID_RTI_PAIR_ABORT_REQ = 0x0C,      /*!< RTI_PairAbortRequest command ID */
            RTIS_CMD_ID_RTI_ALLOW_PAIR_ABORT_REQ = 0x0D,    /*!< RTI_AllowPairAbortRequest command ID */
            RTIS_CMD_ID_TEST_PING_REQ = 0x10,           /*!< TEST_PingRequest command ID */
            RTIS_CMD_ID_RTI_TEST_MODE_REQ = 0x11,       /*!< RTI_TestModeRequest command ID */
            RTIS_CMD_ID_RTI_RX_COUNTER_GET_REQ = 0x12,      /*!< RTI_GetChannelRx get that command ID */
            RTIS_CMD_ID_RTI_SW_RESET_REQ = 0x13,        /*!< RTI software reset command ID */
            RTIS_CMD_ID_RTI_READ_ITEM_EX = 0x21,    /*!< RTI_ReadItemEx command ID */
            RTIS_CMD_ID_RTI_WRITE_ITEM_EX = 0x22,   /*!< RTI_WriteItemEx command ID */
        }

        /**
         *  Enumration of RTI Config Parameter
         */
        public enum RtiConfigParameter : byte {
            /// <summary>
            /// Item ids fall into ranges: state attributes from 96, configuration parameters from
            /// 160 to 175, pairing table access from 176 to 179, and read-only constants from 192.
            /// The START markers share their value with the first item of their range, so ToString
            /// on such a value may give either name.
            /// </summary>
            RTI_SA_ITEM_START = 96,
            RTI_SA_ITEM_STANDBY_ACTIVE_PERIOD = 96, /* Ivalue */
            RTI_SA_ITEM_CURRENT_CHANNEL = 97,       /* Ivalue */
            RTI_SA_ITEM_DISCOVERY_LQI_THRESHOLD = 98,   /* Ivalue */
            RTI_SA_ITEM_DUTY_CYCLE = 100,           /* Ivalue */
            RTI_SA_ITEM_FRAME_COUNTER = 101,        /* Ivalue */
            RTI_SA_ITEM_IN_POWER_SAVE = 103,        /* Bvalue */
            RTI_SA_ITEM_RESPONSE_WAIT_TIME = 109,   /* Ivalue */
            RTI_SA_ITEM_SCAN_DURATION = 110,        /* Ivalue */
            RTI_SA_ITEM_USER_STRING = 111,      /* Avalue */
            RTI_SA_ITEM_PAN_ID = 133,               /* Svalue */
            RTI_SA_ITEM_SHORT_ADDRESS = 134,        /* Svalue */
            RTI_SA_ITEM_AGILITY_ENABLE = 135,       /* Bvalue */
            RTI_SA_ITEM_TRANSMIT_POWER = 136,       /* Ivalue */
            RTI_CP_ITEM_START = 160,
            RTI_CP_ITEM_STARTUP_CTRL = 160,                     /* Bvalue */
            RTI_CP_ITEM_NODE_CAPABILITIES = 161,                /* Bvalue */
            RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES = 162,         /* Avalue */
            RTI_CP_ITEM_APPL_CAPABILITIES = 163,                /* Bvalue */
            RTI_CP_ITEM_APPL_DEV_TYPE_LIST = 164,               /* Avalue */
            RTI_CP_ITEM_APPL_PROFILE_ID_LIST = 165,             /* Avalue */
            RTI_CP_ITEM_STDBY_DEFAULT_ACTIVE_PERIOD = 166,      /* Ivalue */
            RTI_CP_ITEM_STDBY_DEFAULT_DUTY_CYCLE = 167,         /* Ivalue */
            RTI_CP_ITEM_VENDOR_ID = 168,                        /* Svalue */
            RTI_CP_ITEM_VENDOR_NAME = 169,                      /* Avalue */
            RTI_CP_ITEM_DISCOVERY_DURATION = 170,               /* Ivalue */
            RTI_CP_ITEM_DEFAULT_DISCOVERY_LQI_THRESHOLD = 171,  /* Ivalue */
            RTI_CP_ITEM_END = 175,
            /// <summary>
            /// The pairing table is read one entry at a time. Write the wanted index to
            /// PT_CURRENT_ENTRY_INDEX, then read PT_CURRENT_ENTRY, as StateTable does.
            /// </summary>
            RTI_SA_ITEM_PT_NUMBER_OF_ACTIVE_ENTRIES = 176,      /* Bvalue */
            RTI_SA_ITEM_PT_CURRENT_ENTRY_INDEX = 177,           /* Bvalue */
            RTI_SA_ITEM_PT_CURRENT_ENTRY = 178,                 /* Bvalue */
            RTI_SA_ITEM_PT_END = 179,
            RTI_CONST_ITEM_START = 192,
            RTI_CONST_ITEM_SW_VERSION = 192,
            RTI_CONST_ITEM_MAX_PAIRING_TABLE_ENTRIES = 193,
            RTI_CONST_ITEM_NWK_PROTOCOL_IDENTIFIER = 194,
            RTI_CONST_ITEM_NWK_PROTOCOL_VERSION = 195,
            RTI_CONST_ITEM_RR_FW_VERSION = 196,
            RTI_CONST_ITEM_RR_FW_TYPE = 197,
            RTI_CONST_ITEM_OAD_IMAGE_ID = 208,
            RTI_CONST_ITEM_RNP_IMAGE_ID = 209, /* Bvalue */
            DPP_CP_ITEM_KEY_TRANSFER_CNT = 210, /* Bvalue - number of attempts when a procedure is started */
        }

        /// <summary>
        /// Profile ids are sent as one byte in data requests and stored in config profile lists.
        /// moduleOperationalMode holds either the MSO or the ZRC value, chosen by the profile
        /// controller.
        /// </summary>
        public enum RtiProfileId : byte {
            RTI_PROFILE_RTI = 0xFF,
            RTI_PROFILE_GDP = 0x00,
            RTI_PROFILE_ZRC = 0x01,
            RTI_PROFILE_ZID = 0x02,
            RTI_PROFILE_Z3S = 0x03,
            RTI_PROFILE_MSO = 0xC0,
        }

        /// <summary>
        /// Vendor ids are 16 bits wide. Wherever this class sends a vendor id, it writes the low
        /// byte first, so 0x1234 goes out as 0x34, 0x12.
        /// </summary>
        public enum RtiVendorId : ushort {
            RTI_VENDOR_PANASONIC = 0x0001,  /* Vendor Identifier as defined in iAnywhere Document by Panasonic */
            RTI_VENDOR_SONY = 0x0002,  /* Vendor Identifier as defined in iAnywhere Document by Sony */
            RTI_VENDOR_SAMSUNG = 0x0003,  /* Vendor Identifier as defined in iAnywhere Document by Samsung */
            RTI_VENDOR_PHILIPS = 0x0004,  /* Vendor Identifier as defined in iAnywhere Document by Philips */
            RTI_VENDOR_FREESCALE = 0x0005,  /* Vendor Identifier as defined in iAnywhere Document by Freescale */
            RTI_VENDOR_OKI = 0x0006,  /* Vendor Identifier as defined in iAnywhere Document by OKI */
            RTI_VENDOR_TEXAS_INSTRUMENTS = 0x0007,  /* Vendor Identifier as defined in iAnywhere Document by Texas Instruments */
            RTI_VENDOR_COMCAST = 0x109D,  /* Vendor Identifier as defined in iAnywhere Document by Comcast (4253) */
        }

        /// <summary>
        /// Firmware type byte read from RTI_CONST_ITEM_RR_FW_TYPE. GetTiFirmwareVersion prints it
        /// by enum name, or as a plain number when the byte matches neither value.
        /// </summary>
        public enum RrFirmwareType : byte {
            RTI_FW_TYPE_STD = 0x01,
            RTI_FW_TYPE_5CH = 0x02,
        }

        public enum KeyState {
            Pressed = 0x00,
            Repeated = 0x01,
            Released = 0x02,
        }

        /// <summary>
        /// Internal, so instances come only from the module factory. The board starts in RCN mode.
        /// The protocol handler is bound to this position cast to a byte, so positions above 255
        /// wrap. Subscribing AsyncMessageHandler here means unsolicited replies are dispatched from
        /// construction onward, before Init.
        /// </summary>
        internal TIRF4CE(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler) {
            // Constructor (called via the factory)
            this.positionId = positionId;
            this.host = host;
            this.ApiInUse = ApiEnum.RCN;
            this.deviceInfo = new TiXsModuleDeviceInfo(new Version(2, 0), "RF4CE based on TI CC2533");
            protocolHandler = new TIRF4CEProtocolHandler(moduleHostProtocolHandler, (byte) positionId);
            protocolHandler.AsyncMessageHandler += AsyncMessageHandler;
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"TIRF4CE module board at position '{positionId}' constructed.", "TIRF4CE");
        }

        public ModuleFactory.ModuleType ModuleType =>
            ModuleFactory.ModuleType.RF4CE_TI;


        /// <summary>Adds the profile to the module.The module sends events to it and
        /// accepts information to control it's operation. If a null is passed,
        /// this is assumed to be an old controller that is being replaced.</summary>
        /// <param name="profile"></param>
        public void SetProfileController(Profiles.IRF4CEProfile profile) {
            // If we need to remove a controller.
            if (profile != null) UnhookController(profile);
            // If the module is not assigned to a profile,
            // the profile is used to set the behaviour of the module
            if (profile is Profiles.MSO.MSOProfile) moduleOperationalMode = RtiProfileId.RTI_PROFILE_MSO;
            else
                // Generic ZRC
                moduleOperationalMode = RtiProfileId.RTI_PROFILE_ZRC;
            // A handler is attached only for an MSOProfile; a null or any other profile gets
            // nothing hooked up, and the mode above is set to ZRC. The mode later decides how
            // NlmePairConfirm.FromData parses a successful pair confirm.
            HookupProfile(profile);
            // Clearing the cached config table makes the next GetConfigTable read it fresh from
            // the module.
            configTable = null;
        }

        /// <summary>
        /// Subscribes an MSO profile's data handler to NlmeDataEvent, so RCN data indications reach
        /// it. The as cast yields null for any other profile, and then nothing is subscribed.
        /// </summary>
        private void HookupProfile(Profiles.IRF4CEProfile profile) {
            var profMso = profile as Profiles.MSO.MSOProfile;
            // The profile implements all kinds of events from TIRF4CE Device
            if (profMso != null)
                NlmeDataEvent += profMso.NlmeDataEventHandler;
        }

        /// <summary>
        /// Mirror of HookupProfile: removes the MSO data handler. Removing a handler that was never
        /// added leaves the event unchanged.
        /// </summary>
        private void UnhookController(Profiles.IRF4CEProfile profile) {
            var profMso = profile as Profiles.MSO.MSOProfile;
            if (profMso != null)
                NlmeDataEvent -= profMso.NlmeDataEventHandler;
        }

        /// <summary>The RF module must be locked before it can be manipulated.
        /// This method will Lock the module - used to stop other devices
        /// grabbing the module after it is initialised.</summary>
        public void LockModule() {
            // moduleLockMutex is an auto-reset event created signalled. The first caller passes
            // and the event resets; later callers block until ReleaseModule sets it again. Unlike
            // a Mutex it has no owner thread, so any thread may release it.
            moduleLockMutex.WaitOne();
        }

        /// <summary>The RF module must be locked before it can be controlled</summary>
        public void ReleaseModule() {
            // Setting an already signalled auto-reset event leaves it signalled only once. Extra
            // releases therefore never let more than one waiting caller through.
            moduleLockMutex.Set();
        }


        /// <summary>Initialises the module - must be called before sending commands</summary>
        public void Init() {
            // moduleLock is a Monitor lock, which the same thread may take again. The RCN and RTI
            // helpers called below can therefore lock it while Init already holds it.
            lock (moduleLock) {
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Init()", "TIRF4CE");
                // RCN path: reset while keeping the module NIB (argument false), start the network
                // layer, then write the defaults from SetNIB. SetNIB runs last, after the reset
                // and start, so its values are the ones left in place.
                if (ApiInUse == ApiEnum.RCN) {
                    RcnNlmeReset(false);
                    RcnNlmeStart();
                    SetNIB();
                } else {
                    // RTI path: startup control is written as 0 before and after the init request,
                    // then set to 2. The init itself runs with 0, and the value stored once Init
                    // returns is 2.
                    RtiWriteItemEx(0xFF, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] {0x00});
                    RtiInitRequest();
                    RtiWriteItemEx(0xFF, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] {0x00});
                    RtiWriteItemEx(0xFF, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] {0x02});
                }
                // Both caches are dropped, because the reset and init may have changed the
                // configuration and pairing data they hold.
                configTable = null;
                InvalidateNIB();
            }
        }


        /* Get the firmware version number */
        private String GetTiFirmwareVersion() {
            // Reads the packed version byte using profile id 0xFF, the id used by every RTI item
            // access in this class.
            RtiStatusReturn srd = RtiReadItemEx(0xFF, (byte) RtiConfigParameter.RTI_CONST_ITEM_RR_FW_VERSION, 1);
            if (srd.Status != RtiStatusReturn.RtiStatusCode.SUCCESS)
                throw new Exception("Unable to read the firmware version (RTI_CONST_ITEM_RR_FW_VERSION) from the TIRF4CE module.");
            byte fw = srd.Value[0];
            // The byte packs three fields: bits 7-5 are major, bits 4-2 minor and bits 1-0
            // revision. For 0x45 (0100 0101), major = 0x40 >> 5 = 2, minor = 0x04 >> 2 = 1 and rev
            // = 1, giving "2.1.1".
            int major = (fw & 0xE0) >> 5;
            int minor = (fw & 0x1C) >> 2;
            int rev = (fw & 0x03);
            srd = RtiReadItemEx(0xFF, (byte) RtiConfigParameter.RTI_CONST_ITEM_RR_FW_TYPE, 1);
            if (srd.Status != RtiStatusReturn.RtiStatusCode.SUCCESS)
                throw new Exception("Unable to read the firmware type (RTI_CONST_ITEM_RR_FW_TYPE) from the TIRF4CE module.");
            byte fwType = srd.Value[0];
            // The type byte is shown by enum name, so type 1 gives "2.1.1 - RTI_FW_TYPE_STD". An
            // unlisted value such as 3 prints as "3".
            string retStr = $"{major}.{minor}.{rev} - {(RrFirmwareType) fwType}";
            return retStr;
        }


        /* Req the serial number from the module */

        private int GetSerialNumber() {
            lock (moduleLock) {
                // Sent as a native message rather than an RTI or RCN command, so it does not
                // depend on ApiInUse. The first two reply bytes are checked as a header, 0x12 then
                // 0x03, before anything is decoded.
                byte[] retVal = protocolHandler.SendNativeMessage(FlashLib.NativeMessageType.READ_SERIAL_NUMBER, null);
                if (retVal[0] != 0x12)
                    throw new Exception("Byte 0 doesn't give the correct length. Should be 0x12.");
                if (retVal[1] != 0x03)
                    throw new Exception("Byte 1 doesn't give the correct type. Should be 0x03.");

                // Everything after the two header bytes is decoded as UTF-16 little-endian; an
                // 18-byte reply leaves 16 bytes, which is 8 characters. The string is then
                // converted to an int by DeviceInfo.CheckAndConvertSerialNumber.
                string serialNumber = Encoding.Unicode.GetString(retVal.Skip(2).ToArray());
                return DeviceInfo.CheckAndConvertSerialNumber(serialNumber, false);
            }
        }

        /* Return the RF4CE code firmware */

        public string FirmwareVersion {
            get {
                lock (moduleLock) {
                    // The whole native reply is decoded as UTF-8 with no header bytes skipped,
                    // unlike the serial number reply.
                    byte[] retVal = protocolHandler.SendNativeMessage(FlashLib.NativeMessageType.READ_FIRMWARE_VERSION, null);
                    return Encoding.UTF8.GetString(retVal);
                }
            }
        }
        /// <summary>Wait time after a command has been sent. Used to give the devices time to process
        /// the command before it receives the next one.</summary>
        public static int PostCommandDelay { get; set; } = 100;

        /// <summary>
        /// The info is stored first, so passing null clears it and returns without touching the
        /// module. Otherwise the NIB cache is dropped and the config table is written with usingRcn
        /// true. That skips the RTI-only API check, so the item writes go out in either mode.
        /// </summary>
        public void SetConfigInfo(TIRF4CEConfigInfo configInfo) {
            this.configInfo = configInfo;
            if (configInfo == null) return;
            InvalidateNIB();
            SetConfigTable(configInfo.RtiConfigTable, true);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                "Config table set to: " + configInfo.RtiConfigTable, "TIRF4CE");
        }

        public TIRF4CEConfigInfo GetConfigInfo() {
            return configInfo;
        }

        public void AbortPair() {
        }

        /// <summary>
        /// In RTI mode the pairing table is read live from the module on every call, through
        /// StateTable. In RCN mode it comes from the cached NIB, which GetNIB rebuilds only after
        /// the cache was dropped.
        /// </summary>
        public IList<Structs.PairTableEntry> GetPairedDevices() {
            return ApiInUse == ApiEnum.RTI ? StateTable.PairTable : GetNIB().PairTable;
        }


        /// <summary>Erases the pairing information together with device paired address
		/// so that any devices previosly paired will need to be paired again.</summary>
        public void ClearPairingInfo() {
            // Holds moduleLock across the whole clear and re-init, so no other request can
            // interleave. Init takes the same lock again, which Monitor allows on one thread.
            lock (moduleLock) {
                // RTI: writes startup control 1 and sends an init request. Init below then sets
                // startup control to 0 and finally to 2.
                if (ApiInUse == ApiEnum.RTI) { // RTI Startup control I < Data.ResetStateTable>
                    RtiWriteItemEx(0xFF, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] {0x01});
                    RtiInitRequest();
                } else {
                    // RCN: unpairs each entry by its pairing reference. The list walked is the one
                    // GetNIB returned before the loop. Each RcnNlmeUnpairRequest sets the cached
                    // nib to null but does not change this list, so the enumeration continues.
                    foreach (Structs.PairTableEntry p in GetNIB().PairTable)
                        RcnNlmeUnpairRequest((byte) p.PairingRef);
                }
                // Re-initialises, so the module ends in the same state as after a plain Init, with
                // both caches cleared.
                Init();
            }
        }

        /// <summary>
        /// Only drops the cached NIB; the next GetNIB call queries every attribute again.
        /// </summary>
        public void InvalidateNIB() {
            nib = null;
        }


        /* Handles dealing with Async responses are recognises them and can either notify or discard */

        protected void AsyncMessageHandler(
            object sender, TIRF4CEProtocolHandler.CommandReturn commandReturn) {
            // Dispatches on the second command byte alone, so the case taken does not depend on
            // ApiInUse. The value 0x02 is always treated as an RTI pair confirm, and 0x01, 0x05,
            // 0x06 and 0x09 as RCN messages.
            byte commandId = commandReturn.commandByte2;
            switch (commandId) {
            case (byte) RtiConfirmIds.RTIS_CMD_ID_RTI_PAIR_CNF:
                PrintReturn(true, commandReturn.commandByte2);
                // Layout of the RTI pair confirm: data[0] is the status, data[1] the destination
                // index and data[2] the device type.
                var rcr = new RtiStatusReturn {
                    Status = (RtiStatusReturn.RtiStatusCode) commandReturn.data[0],
                    DestIndex = commandReturn.data[1],
                    DeviceType = commandReturn.data[2]
                };
                RtiNotifyPairConfirm(rcr);
                break;
            case (byte) RcnNlmConfirmIds.RCN_NLDE_DATA_IND:
                PrintReturn(false, commandReturn.commandByte2);
                RcnNlmeNotifyData(commandReturn.data);
                break;
            case (byte) RcnNlmConfirmIds.RCN_NLME_DISCOVERED_EVENT:
                PrintReturn(false, commandReturn.commandByte2);
                RcnNlmeNlmeNotifyDiscoveryEvent(commandReturn.data);
                break;
            case (byte) RcnNlmConfirmIds.RCN_NLME_DISCOVERY_CNF:
                PrintReturn(false, commandReturn.commandByte2);
                RcnNlmeNotifyDiscoveryConfirm(commandReturn.data);
                break;
            case (byte) RcnNlmConfirmIds.RCN_NLME_PAIR_CNF:
                PrintReturn(false, commandReturn.commandByte2);
                RcnNlmeNotifyPairConfirm(commandReturn.data);
                break;
            // Any id without a case throws here, and the exception goes back to whatever invoked
            // AsyncMessageHandler in the protocol handler. The RCN reset confirm (0x0A) is the one
            // id accepted and ignored.
            default:
                throw new Exception("Unable to handle returned command id: " + commandReturn.commandByte2);
            case (byte) RcnNlmConfirmIds.RCN_NLME_RESET_CNF:
                break;
            }
        }

        /// <summary>
        /// Trace helper. The flag picks which enum names the byte, because the same number means
        /// different messages in the two id sets.
        /// </summary>
        private void PrintReturn(bool rtiConf, byte command) {
            if (RRTrace.rf4ceTraceSwitch.TraceInfo)
                System.Diagnostics.Trace.WriteLine(
                    $"AsyncMessageHandler() - {(rtiConf ? ((RtiConfirmIds) command).ToString() : ((RcnNlmConfirmIds) command).ToString())}",
                    "TIRF4CE");
        }

        /// <summary>Sets the number of discovery responses expected in performing a
        /// discovery request - must be in range 1..255</summary>
        /// <param name="count"></param>
        public void SetDiscoveryCount(int count) {
            // The range keeps the count within a single byte, which is how it is sent. 0 and
            // values above 255 are rejected before any command goes out.
            if (count < 1 || count > 255)
                throw new Exception("Discovery count must be between 1 and 255 (inclusive).");
            if (ApiInUse == ApiEnum.RTI) {
                // In RTI mode the RCN NIB attribute id (0x6C) is written as an RTI item id with
                // profile 0xFF. In RCN mode it goes through a NIB set request at index 0.
                RtiWriteItemEx(0xFF, (byte) RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS, 1, new[] {(byte) count});
            } else {
                RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS,
                    0, new[] {(byte) count});
            }
        }

        /// <summary>Retreieves the configuration info of the RF4CE module.</summary>
        public ConfigTable GetConfigTable() {
            // RTI only. The cached table is returned without taking moduleLock. A fresh read
            // happens only after some action has set configTable to null.
            CheckApi(ApiEnum.RTI);
            if (configTable != null) return configTable;
            lock (moduleLock) {
                // Every read uses profile id 0xFF. Each RtiReadItemEx throws on a failed status,
                // so a partly read table is never cached.
                var rtiConfId = 0xFF;
                var table = new ConfigTable();
                RtiStatusReturn rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1);
                table.StartupOption = (ConfigTable.StartupOptionEnum) rsr.Value[0];

                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_NODE_CAPABILITIES, 1);
                table.NodeCapabilities = new NodeCapabilities {ByteValue = rsr.Value[0]};

                // Supported target types are read as a fixed 6-byte block
                // (RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL - 2), and zero bytes are dropped, so {1, 2,
                // 0, 0, 0, 0} becomes a list of two types. SetConfigTable pads to the same size
                // with zeros.
                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES,
                    (int) RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL - 2);
                List<ConfigTable.RtiDeviceType> sdt =
                    rsr.Value.Where(dt => dt != 0).Select(dt => (ConfigTable.RtiDeviceType) dt).ToList();
                table.SupportTargetTypes = sdt;

                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_CAPABILITIES, 1);
                table.ApplicationCapabilities = new ApplicationCapabilities {ByteValue = rsr.Value[0]};
                // The lengths of the device type and profile lists are not stored on their own.
                // They come from count fields inside the application capabilities byte just read,
                // so that byte must be read before the lists.
                int numDevTypes = table.ApplicationCapabilities.NumSupportedDeviceTypes;

                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_DEV_TYPE_LIST, numDevTypes);
                sdt = rsr.Value.Where(dt => dt != 0).Select(dt => (ConfigTable.RtiDeviceType) dt).ToList();
                table.DeviceTypes = sdt;


                int numProfiles = table.ApplicationCapabilities.NumSupportedProfiles;
                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_PROFILE_ID_LIST, numProfiles);
                // Unlike the two device type lists, zero bytes are kept here; zero equals
                // RTI_PROFILE_GDP.
                List<RtiProfileId> ps = rsr.Value.Select(p => (RtiProfileId) p).ToList();
                table.ProfileList = ps;

                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_VENDOR_ID, 2);
                // The vendor id arrives low byte first. Value[0] = 0x34 and Value[1] = 0x12 give
                // (0x12 << 8) + 0x34 = 0x1234.
                int vendorId = rsr.Value[1] << 8;
                vendorId += rsr.Value[0];
                table.VendorId = vendorId;

                rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_VENDOR_NAME, 7);
                // The vendor name is read as a fixed 7-byte field, and NUL padding is removed
                // after UTF-8 decoding.
                table.VendorName = Encoding.UTF8.GetString(rsr.Value).Replace("\0", "");
                configTable = table;
                return table;
            }
        }


        /* If using RCN then the API is not checked */

        protected void SetConfigTable(ConfigTable table, bool usingRcn = false) {
            // Ordinary callers must be in RTI mode. SetConfigInfo passes usingRcn true, so these
            // RTI item writes are sent even while ApiInUse is RCN.
            if (!usingRcn) CheckApi(ApiEnum.RTI);
            lock (moduleLock) {
                const byte rtiConfId = 0xFF;
                // Writes go in a fixed order: capabilities, target types, device types, profiles,
                // vendor id, vendor name and the optional user string. Then comes an init request,
                // and last the startup option.
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_NODE_CAPABILITIES,
                    1, new[] {table.NodeCapabilities.ByteValue});

                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_CAPABILITIES,
                    1, new[] {table.ApplicationCapabilities.ByteValue});

                // Array.Resize both pads and truncates, so the target type list always goes out as
                // exactly 6 bytes. Three types become those three values followed by three zeros,
                // which GetConfigTable drops again on reading.
                var sdt = table.SupportTargetTypes.Cast<byte>().ToArray();
                Array.Resize(ref sdt, ((int) RCN_MAX_ATTRIB_SIZE_EXCEPT_PAIR_TBL - 2));
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES,
                    sdt.Length, sdt);

                var dt = table.DeviceTypes.Cast<byte>().ToArray();
                // Device types and profiles are only cut down, never padded. Their written length
                // therefore matches the list size, up to 3 and 7 entries.
                if (dt.Length > RCN_MAX_NUM_DEV_TYPES) Array.Resize(ref dt, RCN_MAX_NUM_DEV_TYPES);
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_DEV_TYPE_LIST,
                    dt.Length, dt);

                var ps = table.ProfileList.Cast<byte>().ToArray();
                if (ps.Length > RCN_MAX_NUM_PROFILE_IDS) Array.Resize(ref ps, RCN_MAX_NUM_PROFILE_IDS);
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_APPL_PROFILE_ID_LIST,
                    ps.Length, ps);

                // The vendor id is split low byte first, matching how GetConfigTable reassembles
                // it: 0x1234 is written as {0x34, 0x12}.
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_VENDOR_ID, 2,
                    new[] {
                        (byte) (table.VendorId & 0xFF),
                        (byte) ((table.VendorId & 0xFF00) >> 8)
                    });

                // A null vendor name is sent as zero bytes. A name longer than 7 UTF-8 bytes is
                // cut to its first 7 bytes.
                byte[] vn = Encoding.UTF8.GetBytes(table.VendorName ?? "");
                if (vn.Length > RCN_VENDOR_STRING_LENGTH)
                    Array.Resize(ref vn, RCN_VENDOR_STRING_LENGTH);
                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_VENDOR_NAME, vn.Length, vn);

                // The user string is written only when present and non-empty, using its own
                // length. Otherwise the module's current user string is left as it is.
                if (table.UserString != null && table.UserString.Length > 0)
                    RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_SA_ITEM_USER_STRING,
                        table.UserString.Length, table.UserString);

                // The init request follows all the writes, and the startup option is written only
                // after it. The init therefore runs with whichever startup control value was
                // stored before this call.
                RtiInitRequest();

                RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1,
                    new[] {(byte) table.StartupOption});
                // Both caches are cleared because the module now holds new configuration, and the
                // init may have changed its state.
                configTable = null;
                InvalidateNIB();
            }
        }


        /// <summary>
        /// RTI only. It is rebuilt from the module on every access with no caching; unsafe is
        /// needed for sizeof on the pair table struct.
        /// </summary>
        public unsafe StateTable StateTable {
            get {
                CheckApi(ApiEnum.RTI);
                lock (moduleLock) {
                    const byte rtiConfId = 0xFF;
                    var st = new StateTable();

                    // The IEEE address is read as 8 raw bytes, passing the RCN NIB id 0x84 as an
                    // RTI item id.
                    RtiStatusReturn rsr = RtiReadItemEx(rtiConfId, (byte) RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS, 8);
                    st.IeeeAddress = rsr.Value;

                    rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_SA_ITEM_TRANSMIT_POWER, 1);
                    st.TransmitPower = rsr.Value[0];

                    rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_SA_ITEM_PT_NUMBER_OF_ACTIVE_ENTRIES, 1);
                    st.NumberOfActiveParTableEntries = rsr.Value[0];

                    var pts = new List<Structs.PairTableEntry>();
                    // For each active entry, the index is written first and the entry read second.
                    // The read returns whichever entry the last index write selected, so the two
                    // calls must stay in this order under the lock. With 0 active entries the list
                    // is empty.
                    for (int i = 0; i < st.NumberOfActiveParTableEntries; i++) {
                        RtiWriteItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_SA_ITEM_PT_CURRENT_ENTRY_INDEX,
                            1, new[] {(byte) i});
                        rsr = RtiReadItemEx(rtiConfId, (byte) RtiConfigParameter.RTI_SA_ITEM_PT_CURRENT_ENTRY,
                            sizeof(Structs.PairTableEntry.PairTableEntryStruct));
                        Structs.PairTableEntry pt = Structs.PairTableEntry.FromData(rsr.Value);
                        pts.Add(pt);
                    }
                    st.PairTable = pts;
                    return st;
                }
            }
        }


        /* Functions as detailed in RTI_API_Interface_Specification_102_RELEASE, Section 4.3 */

        protected RtiStatusReturn RtiInitRequest() {
            // Sent as an AREQ with an empty payload, passing the init confirm id as the expected
            // reply. Reply byte 0 is the status, and any failure throws.
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiInitRequest()", "TIRF4CE");
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF,
                    (byte) RtiCommandId.RTIS_CMD_ID_RTI_INIT_REQ, new byte[0], (byte) RtiConfirmIds.RTIS_CMD_ID_RTI_INIT_CNF);
                RtiStatusReturn srd = new RtiStatusReturn {Status = (RtiStatusReturn.RtiStatusCode) recv.data[0]};
                CheckRtiReturnStatus(srd.Status, "RtiInitRequest()");
                return srd;
            }
        }

        /* Specification doesn't force the pairing confirm event to be sent */

        public void RtiPairRequest() {
            // Only checks that an ack came back. The pairing result is not awaited here; it
            // arrives later through AsyncMessageHandler as RtiPairConfirmEvent.
            CheckApi(ApiEnum.RTI);
            //request pairing
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiPairRequest()", "TIRF4CE");
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF,
                    (byte) RtiCommandId.RTIS_CMD_ID_RTI_PAIR_REQ, new byte[0], (byte) RtiConfirmIds.RTIS_CMD_ID_RTI_PAIR_CNF);
                if (!recv.isAck)
                    throw new Exception("Have not had ACK from pair request.");
            }
        }

        protected RtiStatusReturn RtiReadItemEx(int profileId, byte item, int readLength) {
            // The name lookup only feeds the trace. RtiConfigParameter is tried first, so a value
            // present in both enums, such as 0x60, is named from it.
            if (RRTrace.rf4ceTraceSwitch.TraceInfo) {
                string itemName = "";
                if (Enum.IsDefined(typeof(RtiConfigParameter), item)) {
                    itemName = ((RtiConfigParameter) item).ToString();
                } else if (Enum.IsDefined(typeof(RcnNetworkInformationBase), item)) {
                    itemName = ((RcnNetworkInformationBase) item).ToString();
                }
                System.Diagnostics.Trace.WriteLine($"RtiReadItemEx() - 0x{item:X} - {itemName}", "TIRF4CE");
            }
            // The request payload is three bytes: profile id, item id and requested length.
            // profileId and readLength above 255 wrap when cast.
            var data = new byte[3];
            data[0] = (byte) profileId;
            data[1] = item;
            data[2] = (byte) readLength;
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_SREQ, RpcCommandSubsystem.RPC_SYS_RCAF,
                    (byte) RtiCommandId.RTIS_CMD_ID_RTI_READ_ITEM_EX, data,
                    (byte) RtiCommandId.RTIS_CMD_ID_RTI_READ_ITEM_EX);
                // Reply byte 0 is the status and the rest is the item value. A status-only reply
                // leaves Value unassigned, and a non-success status throws before anything is
                // returned.
                var srd = new RtiStatusReturn {Status = (RtiStatusReturn.RtiStatusCode) recv.data[0]};
                if (recv.data.Length > 1) {
                    srd.Value = new ArraySegment<byte>(recv.data, 1, recv.data.Length-1).ToArray();
                }
                CheckRtiReturnStatus(srd.Status, "RtiReadItemEx()");
                return srd;
            }
        }

        /// <summary>
        /// Overload that takes the enum and forwards its byte value.
        /// </summary>
        protected void RtiWriteItemEx(int profileId, RtiConfigParameter item, int writeLength, byte[] value) {
            RtiWriteItemEx(profileId, (byte)item, writeLength, value);
        }
        /// <summary>
        /// Unlike the read, the reply here is not inspected, so a rejected write does not throw.
        /// </summary>
        protected void RtiWriteItemEx(int profileId, byte item, int writeLength, byte[] value) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"RtiWriteItemEx() - 0x{item:X}", "TIRF4CE");
            // Payload: profile id, item id, the caller's length byte, then all of value.
            // writeLength is sent as given and is not compared with value.Length. Callers here
            // pass the array length, or 1 with a one-byte array. A null value throws before
            // anything is sent.
            var data = new byte[value.Length + 3];
            data[0] = (byte) profileId;
            data[1] = item;
            data[2] = (byte) writeLength;
            Array.Copy(value, 0, data, 3, value.Length);
            lock (moduleLock) {
                protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_SREQ,
                    RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_WRITE_ITEM_EX, data,
                    (byte)RtiCommandId.RTIS_CMD_ID_RTI_WRITE_ITEM_EX);
            }
        }

        /// <summary>
        /// RTI only. Frame: destination index, profile id, vendor id low then high byte, tx options
        /// fixed at 4 (the ACKNOWLEDGED bit in RtiTxOptions), payload length, then the payload.
        /// Index 2, ZRC, vendor 0x1234 and payload {0xAA, 0xBB} give {02, 01, 34, 12, 04, 02, AA,
        /// BB}.
        /// </summary>
        public RtiStatusReturn RtiSendDataReq(int destIndex, RtiProfileId profileId,
            ushort vendorId, byte[] payload) {
            CheckApi(ApiEnum.RTI);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"RtiSendDataReq() to destination {destIndex}", "TIRF4CE");
            byte[] data = new[] {(byte) destIndex, (byte) profileId,(byte) vendorId,(byte) (vendorId >> 8),
                /*Tx option*/(byte) 4,
            };
            var allData = new byte[data.Length + 1 + payload.Length];
            Array.Copy(data, 0, allData, 0, data.Length);
            var pos = data.Length;
            // The length is cast to a byte, so it describes the payload only up to 255 bytes.
            allData[pos++] = (byte) payload.Length;
            Array.Copy(payload, 0, allData, pos, payload.Length);
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF,
                    (byte) RtiCommandId.RTIS_CMD_ID_RTI_SEND_DATA_REQ, allData, (byte) RtiConfirmIds.RTIS_CMD_ID_RTI_SEND_DATA_CNF);
                // Raised before the status check, so listeners hear of the send even when this
                // method then throws on the status.
                CommandSentEvent?.Invoke(this, new CommandEventArgs {ModuleId = PositionId});
                var srd = new RtiStatusReturn {Status = (RtiStatusReturn.RtiStatusCode) recv.data[0]};
                CheckRtiReturnStatus(srd.Status, "Send data");
                return srd;
            }
        }


        /// <summary>
        /// Invoked synchronously from AsyncMessageHandler, so subscribers run inside that dispatch.
        /// </summary>
        protected void RtiNotifyPairConfirm(RtiStatusReturn rtiStatusReturn) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiNotifyPairConfirm()", "TIRF4CE");
            RtiPairConfirmEvent?.Invoke(this, new StatusReturnEventArgs {RtiStatusReturn = rtiStatusReturn});
        }

        /// <summary>
        /// Status gate shared by both APIs. Anything other than SUCCESS throws, with the operation
        /// name, the status name and its message text.
        /// </summary>
        public static void CheckRtiReturnStatus(RtiStatusReturn.RtiStatusCode statusCode, string operation) {
            if (statusCode != RtiStatusReturn.RtiStatusCode.SUCCESS)
                throw new Exception(
                    $"{operation} failed: ({statusCode}) {RtiStatusReturn.StatusCodeMessage(statusCode)}");
        }


        /* RF4CE Control-----------------------------*/
        /* Functions as detailed in RF4CE_Software_Interface_API_Specification_035_RELEASE.pdf, Section 4 */

        private NetworkInformationBase nib;

		/// <summary>
		/// Guards every exchange with the protocol handler, so requests from different threads do
		/// not interleave their sends and replies.
		/// </summary>
		private readonly object moduleLock = new object();
        /// <summary>
        /// Either MSO or ZRC, set by SetProfileController. It decides how a successful RCN pair
        /// confirm is parsed.
        /// </summary>
        private ObvaRo.Module.RF4CE.TIRF4CE.TIRF4CE.RtiProfileId moduleOperationalMode;
        /// <summary>
        /// Created signalled, so the first LockModule succeeds without any prior release.
        /// </summary>
        protected EventWaitHandle moduleLockMutex = new EventWaitHandle(true, EventResetMode.AutoReset);
        private readonly int positionId;
        private readonly IModuleHost host;
        private readonly TIRF4CEProtocolHandler protocolHandler;
        private readonly TiXsModuleDeviceInfo deviceInfo;
        /// <summary>
        /// The last value given to SetConfigInfo, possibly null.
        /// </summary>
        private TIRF4CEConfigInfo configInfo;
        /// <summary>
        /// Cache for GetConfigTable; null means the next call reads from the module.
        /// </summary>
        private ConfigTable configTable;

        /// <summary>
        /// The cached NIB is returned before the API check, so a cached copy still comes back after
        /// ApiInUse changes. Otherwise each attribute is fetched with an RCN get request at index 0
        /// and merged in, and then the pairing table is walked.
        /// </summary>
        public NetworkInformationBase GetNIB() {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "GetNIB()", "TIRF4CE");
            if (nib != null) return nib;
            CheckApi(ApiEnum.RCN);
            var newNib = new NetworkInformationBase();
            lock (moduleLock) {
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_START, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_BASE_CHANNEL, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_FRAME_COUNTER, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES, 0));
                newNib.AddData(
                    RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_USER_STRING, 0));
                // RCN_NIB_CUSTOM_START has the same value (0x80) as RCN_NIB_NWK_NODE_CAPABILITIES,
                // so this call fetches the node capabilities.
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_CUSTOM_START, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_STRING, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_STARTED, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_PAN_ID, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_SHORT_ADDRESS, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_AGILITY_ENABLE, 0));
                newNib.AddData(RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_TRANSMIT_POWER, 0));

                // Pairing table entries are requested at index 0, 1, 2 and so on until
                // AddPairTableEntry returns false. The index is cast to a byte, so it wraps after
                // 255.
                int ptEntry = 0;
                bool inPairingTableRange = true;
                while (inPairingTableRange) {
                    Structs.NlmeGetConfirm nResp = RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_PAIRING_TABLE, (byte) ptEntry++);
                    inPairingTableRange = newNib.AddPairTableEntry(nResp);
                }
                // The cache is set only after every request has succeeded. An exception part way
                // through leaves nib null, so the next call starts over.
                nib = newNib;
            }
            return newNib;
        }

        protected void SetNIB() {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "SetNIB()", "TIRF4CE");
            // Writes fixed defaults one set request at a time, and each request takes moduleLock
            // itself. BitConverter.GetBytes(int) gives four bytes in the machine's byte order,
            // little-endian on common hosts. For example, 1000 becomes {0xE8, 0x03, 0x00, 0x00}
            // with length byte 4. The two flag values are single bytes.
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_START, 0, BitConverter.GetBytes(RCN_SEC_KEY_LENGTH));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD, 0,
                BitConverter.GetBytes(0x00));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL, 0,
                BitConverter.GetBytes(1000));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE, 0, BitConverter.GetBytes(330));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS, 0, new byte[] {0});
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE, 0, new byte[] {1});
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS, 0,
                BitConverter.GetBytes(30));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS, 0,
                BitConverter.GetBytes(4));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES, 0,
                BitConverter.GetBytes(3));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS, 0,
                BitConverter.GetBytes(1));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME, 0,
                BitConverter.GetBytes(100));
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION, 0, BitConverter.GetBytes(3));
        }

        /// <summary>
        /// RCN only. Writes the node capabilities through attribute 0x80, then the vendor id low
        /// byte first. Both values come from the config info's RTI table.
        /// </summary>
        protected void SetNIBConfig(TIRF4CEConfigInfo configInfo) {
            CheckApi(ApiEnum.RCN);
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_CUSTOM_START, 0,
                new[] {configInfo.RtiConfigTable.NodeCapabilities.ByteValue});
            RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER, 0,
                new[] {
                    (byte) (configInfo.RtiConfigTable.VendorId & 0xFF),
                    (byte) ((configInfo.RtiConfigTable.VendorId & 0xFF00) >> 8)
                });
        }

        /// <summary>
        /// The one-byte flag asks the module to clear its NIB (1) or keep it (0). The local cache
        /// is dropped even if the reply then reports a failure. An ack reply returns at once, with
        /// no status check.
        /// </summary>
        public void RcnNlmeReset(bool resetNib) {
            CheckApi(ApiEnum.RCN);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeReset()", "TIRF4CE");
            lock (moduleLock) {
                var data = new byte[] {(byte) (resetNib ? 1 : 0)};
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_RESET_REQ, data, (byte) RcnNlmConfirmIds.RCN_NLME_RESET_CNF);
                InvalidateNIB();
                if (recv.isAck) return;
                CheckRtiReturnStatus((RtiStatusReturn.RtiStatusCode) recv.data[0], "RcnNlmeReset()");
            }
        }

        /// <summary>
        /// Starts the network layer with an empty payload. An ack reply returns without a status
        /// check; any other reply must carry SUCCESS in byte 0.
        /// </summary>
        public void RcnNlmeStart() {
            CheckApi(ApiEnum.RCN);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeStart()", "TIRF4CE");
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_START_REQ, new byte[0], (byte) RcnNlmConfirmIds.RCN_NLME_START_CNF);
                if (recv.isAck) return;
                CheckRtiReturnStatus((RtiStatusReturn.RtiStatusCode) recv.data[0], "RcnNlmeStart()");
            }
        }

        /// <summary>
        /// The payload is the attribute id and an entry index; the pairing table walk varies the
        /// index, and other attributes use 0. An ack reply gives null rather than a parsed confirm.
        /// Otherwise the whole reply, status byte included, goes to NlmeGetConfirm.FromData.
        /// </summary>
        public Structs.NlmeGetConfirm RcnNlmeGetRequest(RcnNetworkInformationBase item, byte index) {
            CheckApi(ApiEnum.RCN);
            var data = new byte[2];
            data[0] = (byte) item;
            data[1] = index;
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeGetRequest()", "TIRF4CE");
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_SREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_GET_REQ, data, (byte) RcnNlmConfirmIds.RCN_NLME_GET_CNF);
                if (recv.isAck) return null;
                CheckRtiReturnStatus((RtiStatusReturn.RtiStatusCode) recv.data[0], "RcnNlmeGetRequest()");
                return Structs.NlmeGetConfirm.FromData(recv.data);
            }
        }

        /* Can be used with for all writable attributes - used to write settings to RF4CE network */

        public void RcnNlmeSetRequest(RcnNetworkInformationBase nibAttribute, byte nibAttributeIndex, byte[] data) {
            // RCN only. Frame: attribute id, index, value length, then the value bytes, so setting
            // max reported descriptors to 5 sends {0x6C, 0x00, 0x01, 0x05}. The length is cast to
            // a byte, so it describes values only up to 255 bytes. The reply is not inspected.
            CheckApi(ApiEnum.RCN);
            lock (moduleLock) {
                var allData = new byte[3 + data.Length];
                allData[0] = (byte) nibAttribute;
                allData[1] = nibAttributeIndex;
                allData[2] = (byte) data.Length;
                Array.Copy(data, 0, allData, 3, data.Length);
                protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_SREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_SET_REQ, allData,
                    (byte) RcnNlmConfirmIds.RCN_NLME_SET_CNF);
            }
        }

        /*------------------------Data----------------------*/

        /* Data request has been replaced with separate functions for messages that can and cannot have Tx Options flags */

        public void RcnNlmeSendData(int pairingRef, RtiProfileId profileId, RpcCommandSubsystem subsystem,
            ushort vendorId, RtiTxOptions txOpts, byte[] payload) {
            // RCN only; the subsystem comes from the caller instead of being fixed to RPC_SYS_RCN.
            // Frame: pairing reference, profile id, vendor id low then high byte, payload length,
            // tx options, then the payload. The length comes before the tx options here, the
            // reverse of RtiSendDataReq.
            CheckApi(ApiEnum.RCN);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                $"RcnNlmeSendData() to destination {pairingRef}", "TIRF4CE");
            byte[] data = new[] {
                //Pairing reference
                (byte) pairingRef,
                //Profile ID of the data sent
                (byte) profileId,
                //Vendor ID
                (byte) vendorId, (byte) (vendorId >> 8),
                /*Length of the data*/(byte) payload.Length,
                /*Tx option*/(byte) txOpts,
            };
            // For example, reference 1, ZRC, vendor 0x1234, ACKNOWLEDGED | SECURITY (0x0C) and
            // payload {0xAA} give {01, 01, 34, 12, 01, 0C, AA}.
            var allData = new byte[data.Length + payload.Length];
            Array.Copy(data, 0, allData, 0, data.Length);
            var pos = data.Length;
            Array.Copy(payload, 0, allData, pos, payload.Length);
            lock (moduleLock) {
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, subsystem,
                    (byte) RcnNlmCommandIds.RCN_NLDE_DATA_REQ, allData, (byte) RcnNlmConfirmIds.RCN_NLDE_DATA_CNF);
                // An ack reply returns here, so neither CommandSentEvent nor the post-command
                // delay happens on that path.
                if (recv.isAck) return;
                CheckRtiReturnStatus((RtiStatusReturn.RtiStatusCode) recv.data[0], "RcnNlmeSendData()");
            }
            // Raised only after a non-ack reply carrying SUCCESS, and outside the lock. The sleep
            // that follows also runs with the lock released, so other threads may send during the
            // pause.
            CommandSentEvent?.Invoke(this, new CommandEventArgs {ModuleId = PositionId});
            if (PostCommandDelay > 0) Thread.Sleep(PostCommandDelay);
        }


        /* PAIRING  - untested with module */

        public void RcnNlmeDiscoveryAbort() {
            // Sends the abort with an empty payload; the reply is not inspected.
            CheckApi(ApiEnum.RCN);
            lock (moduleLock) {
                protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_DISCOVERY_ABORT_REQ, new byte[0],
                    (byte) RcnNlmConfirmIds.RCN_NLME_DISCOVERY_ABORT_CNF);
            }
        }

        /// <summary>
        /// Parses the indication payload and raises NlmeDataEvent synchronously. With no
        /// subscribers, the parsed data is dropped.
        /// </summary>
        protected void RcnNlmeNotifyData(byte[] data) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyData()", "TIRF4CE");
            var reply = Structs.NlmeDataInd.FromData(data);
            NlmeDataEvent?.Invoke(this, new NlmeDataEventArgs {NlmeData = reply});
        }

        protected unsafe void RcnNlmeNlmeNotifyDiscoveryEvent(byte[] data) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                "RcnNlmeNlmeNotifyDiscoveryEvent()", "TIRF4CE");
            // Check we have enough data to represent a discovery
            if (data.Length < sizeof(Structs.NlmeDiscoveredEvent.NlmeDiscoveredEventStruct))
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError,
                    "Insufficient discovery event data returned from RF4CE controller.", "TIRF4CE");
            // Byte 0 is the status. Only a SUCCESS status is parsed into an NlmeDiscoveredEvent;
            // otherwise the event is raised with DiscoveryEvent null, so subscribers still see the
            // status.
            var status = (RtiStatusReturn.RtiStatusCode) data[0];
            Structs.NlmeDiscoveredEvent devEvent = null;
            if (status == RtiStatusReturn.RtiStatusCode.SUCCESS)
                devEvent = Structs.NlmeDiscoveredEvent.FromData(data);
            else
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError,
                    $"Error in returned discovery event. Status=0x{(byte) status:X} - {status}",
                    "TIRF4CE");
            NlmeDiscoveryEvent?.Invoke(this, new NlmeDiscoveryEventArgs {DiscoveryEvent = devEvent, Status = status});
        }

        /// <summary>
        /// Marks the end of discovery by raising NlmeDiscoveryEvent with DiscoveryComplete true and
        /// the status. On success, data[1] holds the number of discovered nodes, which is only
        /// traced.
        /// </summary>
        protected void RcnNlmeNotifyDiscoveryConfirm(byte[] data) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                "RcnNlmeNotifyDiscoveryConfirm()", "TIRF4CE");
            var status = (RtiStatusReturn.RtiStatusCode) data[0];
            if (status == RtiStatusReturn.RtiStatusCode.SUCCESS)
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"Number of discovered nodes = {data[1]}", "TIRF4CE");
            else
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError,
                    $"Error in returned discovery confirm event. Status=0x{(byte) status:X} - {status}",
                    "TIRF4CE");
            NlmeDiscoveryEvent?.Invoke(this,
                new NlmeDiscoveryEventArgs {DiscoveryComplete = true, Status = status});
        }
         
  
        /// <summary>
        /// Runs once before the type is first used and sets the shared delay to 100 ms, the same
        /// value as the property initializer.
        /// </summary>
        static TIRF4CE() {
            PostCommandDelay = 100;
        }
        /// <summary>
        /// The NIB cache is dropped before the status is examined, so even a failed pairing makes
        /// the next GetNIB query the module again.
        /// </summary>
        protected void RcnNlmeNotifyPairConfirm(byte[] data) {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeNotifyPairConfirm()", "TIRF4CE");
            // Since this event is raised it hints the NIB has changed - we need to invalidate
            InvalidateNIB();
            Structs.NlmePairConfirm notePairConfirm = null;
            var status = (RtiStatusReturn.RtiStatusCode) data[0];
            if (status == RtiStatusReturn.RtiStatusCode.SUCCESS) {
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Pair succeeded", "TIRF4CE");
                // The second argument is true only when an MSO profile set the mode through
                // SetProfileController.
                notePairConfirm =
                    Structs.NlmePairConfirm.FromData(data, moduleOperationalMode == RtiProfileId.RTI_PROFILE_MSO);
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    notePairConfirm, "TIRF4CE");
            } else
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError,
                    $"Error in returned network pair confirm. Status=0x{status:X} - {status}",
                    "TIRF4CE");
            // Raised for success and failure alike; PairConfirm stays null on failure.
            NlmePairEvent?.Invoke(this,
                new NlmePairConfirmEventArgs {PairConfirm = notePairConfirm, Status = status});
        }

        /// <summary>
        /// RCN only. The cache is dropped before the request is sent, so it is cleared even if the
        /// request throws. An ack reply returns at once; otherwise byte 0 must be SUCCESS, and byte
        /// 1 is traced as the target.
        /// </summary>
        public void RcnNlmeUnpairRequest(byte pairingRef) {
            CheckApi(ApiEnum.RCN);
            System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RcnNlmeUnpairRequest()", "TIRF4CE");
            InvalidateNIB();
            lock (moduleLock) {
                var data = new[] {pairingRef};
                // we use CONF here as it seems the ACK doesn't contain useful info and the unpair is complete once we have that
                TIRF4CEProtocolHandler.CommandReturn recv = protocolHandler.SendCommand(
                    RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCN,
                    (byte) RcnNlmCommandIds.RCN_NLME_UNPAIR_REQ, data, (byte) RcnNlmConfirmIds.RCN_NLME_UNPAIR_CNF);
                if (recv.isAck) return;
                CheckRtiReturnStatus((RtiStatusReturn.RtiStatusCode) recv.data[0], "RcnNlmeUnpairRequest()");
                var devTarget = recv.data[1];
                System.Diagnostics.Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo,
                    $"Unpair succeeded. Target={devTarget}", "TIRF4CE");
            }
        }

        /* Before any commands are made in these wrapper functions we make sure that the desired API is in use */

        private void CheckApi(ApiEnum requiredApi) {
            // Throws rather than switching API, so a caller must set ApiInUse before using a
            // wrapper from the other command set.
            if (ApiInUse != requiredApi)
                throw new Exception(
                    $"Wrong API in use, required = {requiredApi}, in use is {ApiInUse}.");
        }

        /// <summary>
        /// Null gives an empty string. Otherwise the bytes are reversed, each is formatted by
        /// FormatConversion.UintToHexString, and the results are joined with '-'. The last stored
        /// byte therefore prints first; ParseIEEEAddress reverses the order back.
        /// </summary>
        public static string Eui64AddressAsString(byte[] address) {
            if (address == null) return ""; // Not yet set
            return address.Reverse().Select(b => FormatConversion.UintToHexString(b)).Aggregate((current, next) => current + "-" + next);
        }

        public static byte[] ParseIEEEAddress(string address) {
            // Null or empty input gives an empty array. Otherwise the text is split on ':' or '-',
            // and only two-character parts made of two hex digits are kept, parsed and put in
            // reverse order. "01:02:03" gives {0x03, 0x02, 0x01}, and a part such as "1" or "zz"
            // is dropped silently rather than rejected.
            if (string.IsNullOrEmpty(address)) return new byte[0];
            var regEx = new System.Text.RegularExpressions.Regex("([0-9A-Fa-f]{2})");
            return address.Split(':', '-').Where(s => s.Length == 2).Select(bStr => regEx.Match(bStr))
                .Where(match => match.Success).Select(match => byte.Parse(match.Value, System.Globalization.NumberStyles.HexNumber)).Reverse().ToArray();
        }


        public IModuleHost Host => host;


        public int PositionId => positionId;


        /// <summary>
        /// Set to RCN by the constructor. Changing it changes which wrappers CheckApi lets through
        /// and where GetPairedDevices reads from.
        /// </summary>
        public ApiEnum ApiInUse { get; set; }


        /// <summary>
        /// Filled on first access. The serial number comes from a native message and the firmware
        /// version from two RTI item reads; IsPopulated then stops further queries. If either read
        /// throws, IsPopulated stays false and the next access tries again.
        /// </summary>
        public DeviceInfo DeviceInformation {
            get {
                if (!deviceInfo.IsPopulated) {
                    deviceInfo.SerialNumber = GetSerialNumber();
                    deviceInfo.TiFirmwareVersion = GetTiFirmwareVersion();
                    deviceInfo.IsPopulated = true;
                }
                return deviceInfo;
            }
        }

        /// <summary>
        /// Packed with no padding (Pack = 1), with fields in declaration order, for 26 bytes in
        /// all: 2 + 2 + 1 + 3 + 7 + 1 + 1 + 7 + 2. The fixed buffers are sized by the RCN
        /// constants, so changing those constants changes this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected unsafe struct NlmeDiscoveryRequestStruct {
            public UInt16 destPanId;
            public UInt16 destNetworkAddress;
            public byte appCapabilities;
            public fixed byte deviceTypeList[RCN_MAX_NUM_DEV_TYPES];
            public fixed byte profileIdList[RCN_MAX_NUM_PROFILE_IDS];
            public byte searchDeviceType;
            public byte discProfileIdListSize;
            public fixed byte discProfileIdList[RCN_MAX_NUM_PROFILE_IDS];
            public UInt16 discDuration;
        }
        /// <summary>
        /// Same packing rules, giving 1 + 8 + 2 + 1 + 3 + 7 + 1 = 23 bytes, with the destination
        /// address held in an 8-byte fixed buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        protected unsafe struct NlmePairReqStruct {
            public byte logicalChannel;
            public fixed byte destNetworkAddress[8];
            public UInt16 destPanId;
            public byte appCapabilities;
            public fixed byte deviceTypeList[RCN_MAX_NUM_DEV_TYPES];
            public fixed byte profileIdList[RCN_MAX_NUM_PROFILE_IDS];
            public byte keyExTransferCount;
        }

        /* NIB attribute identifiers and indexes */

        public enum RcnNetworkInformationBase : byte {
            /// <summary>
            /// Attribute ids for NIB get and set requests. RCN_NIB_NWK_START and
            /// RCN_NIB_NWK_ACTIVE_PERIOD are both 0x60, and RCN_NIB_CUSTOM_START and
            /// RCN_NIB_NWK_NODE_CAPABILITIES are both 0x80. Some are also sent as RTI item ids,
            /// such as 0x84 for the IEEE address.
            /// </summary>
            RCN_NIB_NWK_START = 0x60,
            RCN_NIB_NWK_ACTIVE_PERIOD = 0x60,   /*!< Active period in Standby (set only) */
            RCN_NIB_NWK_BASE_CHANNEL = 0x61,        /*!< Preferred channel */
            RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD = 0x62, /*!< LQI threshold for the discovery procedure */
            RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL = 0x63,   /*!< Discovery repetitions repetitions interval */
            RCN_NIB_NWK_DUTY_CYCLE = 0x64,  /*!< Duty cycle */
            RCN_NIB_NWK_FRAME_COUNTER = 0x65,   /*!< Frame counter */
            RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS = 0x66, /*!< Indication of incoming discovery requests*/
            RCN_NIB_NWK_IN_POWER_SAVE = 0x67, /*!< Indication if in power save or not */
            /// <summary>
            /// Read one entry per request, passing the entry number as the index argument of
            /// RcnNlmeGetRequest, as GetNIB does when it walks the table.
            /// </summary>
            RCN_NIB_NWK_PAIRING_TABLE = 0x68, /*!< Pairing table */
            RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS = 0x69,   /*!< Maximum number of discovery repetitions*/
            RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS = 0x6A, /*!< Maximum CSMA backoffs on 1st attempt*/
            RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES = 0x6B, /*!< Maximum frame retries on 1st attempt*/
            RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS = 0x6C,   /*!< Maximum number of node descriptors of discovery responses*/
            RCN_NIB_NWK_RESPONSE_WAIT_TIME = 0x6D,  /*!< Response wait time*/
            RCN_NIB_NWK_SCAN_DURATION = 0x6E,   /*!< Scan duration*/
            RCN_NIB_NWK_USER_STRING = 0x6F, /*!< User string*/
            RCN_NIB_NWK_RESERVED_0 = 0x70,       /*!< Reserved */
            RCN_NIB_CUSTOM_START = 0x80,
            RCN_NIB_NWK_NODE_CAPABILITIES = 0x80,   /*!< Node Capabilities*/
            RCN_NIB_NWK_VENDOR_IDENTIFIER = 0x81,  /*!< Vendor Identifier*/
            RCN_NIB_NWK_VENDOR_STRING = 0x82,   /*!< Vendor string*/
            RCN_NIB_STARTED = 0x83, /*!< Indication the RCN is started, get only*/
            RCN_NIB_IEEE_ADDRESS = 0x84,    /*!< Full 64-bit extended address*/
            RCN_NIB_PAN_ID = 0x85,  /*!< PAN ID*/
            RCN_NIB_SHORT_ADDRESS = 0x86,   /*!< Short address*/
            RCN_NIB_AGILITY_ENABLE = 0x87,  /*!< Flag to indicate whether channel agility is supported*/
            RCN_NIB_TRANSMIT_POWER = 0x88,  /*!< Current transmit power*/
            RCN_NIB_TRANSMIT_LATENCY = 0x89,    /*!< Transmit latency for sending data*/
            RCN_NIB_ENERGY_SAMPLE = 0x8A,   /*!< Samples of power*/
            RCN_NIB_CUSTOM_RESERVED_0 = 0x8B,  /*!< Reserved */
            RCN_NIB_NWK_RANGE_END = 0x8F    /*!< Index of attibute range */
        }

        /// <summary>
        /// A flags enum, so options combine with |; for example, ACKNOWLEDGED | SECURITY is 0x0C.
        /// RcnNlmeSendData sends the combined byte as given, while RtiSendDataReq always sends 4,
        /// the ACKNOWLEDGED bit alone.
        /// </summary>
        [Flags]
        public enum RtiTxOptions : byte {
            /** Send the frame as a broadcast (only one hop) to all directly neighboring nodes*/
            RTI_TX_OPTION_BROADCAST = 0x01,

            /** Set destination IEEE address in inserted in the frame */
            RTI_TX_OPTION_IEEE_ADDRESS = 0x02,

            /** Send the frame with acknowledgment request*/
            RTI_TX_OPTION_ACKNOWLEDGED = 0x04,

            /** Send the frame with security*/
            RTI_TX_OPTION_SECURITY = 0x08,

            /** Send the frame on the current communication channel*/
            RTI_TX_OPTION_SINGLE_CHANNEL = 0x10,

            /** Send the frame on a logical single place channel of the RF4CE*/
            RTI_TX_OPTION_CHANNEL_DESIGNATOR = 0x20,

            /** Send the data with the Vendor ID field so that vendor-specific features on the other node can be utilized*/
            RTI_TX_OPTION_VENDOR_SPECIFIC = 0x40,
        }

    }
}
