/*
 * Drives one radio module board over a command/response protocol, exposing two API modes: RTI item
 * reads and writes sent directly through TIRF4CEProtocolHandler, and RCN network-layer calls made
 * through an RcnApi instance that shares the same handler. Most exchanges with the module take the
 * moduleLock monitor, so request/response pairs from different threads do not interleave.
 * Configuration, the RCN network information base and device information are read lazily and
 * cached. Init, SetConfigTable and SetNIBDefaults clear those caches so the next read queries the
 * module again. Unsolicited messages arrive through AsyncMessageHandler and are routed to RcnApi
 * or raised as events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Util;
using static ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn.RcnApi;
using PairTableEntry = ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs.PairTableEntry;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    /// <summary>
    /// Board implementation registered under ModuleType.TIRf4ce. The ApiInUse property selects RTI
    /// or RCN behaviour, and CheckApi guards the calls that only make sense in one mode.
    /// </summary>
    [ModuleType(ModuleType.TIRf4ce)]
    public class TIRF4CE : IRF4CE, IModuleBoard
    {
        #region Public Fields and Properties
        /// <summary>
        /// Number of pairing-table slots GetNIB reads. It queries indices 0 to 9 whether or not
        /// each slot is occupied.
        /// </summary>
        public const int MAX_PAIR_NUMBER = 10;
        public static int PostCommandDelay { get; set; } = 100;

        /// <summary>
        /// Raised after RtiSendDataReq gets its response, and through RaiseCommandSentEvent by
        /// other types in the assembly, carrying this board's PositionId.
        /// </summary>
        public event EventHandler<CommandEventArgs> CommandSentEvent;
        /// <summary>
        /// Raised from RtiNotifyPairConfirm when an RTI pair confirm arrives asynchronously,
        /// carrying its status, destination index and device type.
        /// </summary>
        public event EventHandler<StatusReturnEventArgs> RtiPairConfirmEvent;
        /// <summary>
        /// Re-raised from the protocol handler's own stall event, with this board as the sender in
        /// place of the handler.
        /// </summary>
        public event EventHandler ModuleStalledEvent;
        #endregion Public Fields and Properties

        #region Construction and Initialisation

        /// <summary>
        /// Starts in RCN mode. The protocol handler is bound to this slot by casting positionId to
        /// a byte, so only the low 8 bits of the position take part in addressing.
        /// </summary>
        public TIRF4CE(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler)
        {
            PositionId = positionId;
            Host = host;
            ApiInUse = ApiEnum.RCN;

            deviceInfo = new TiXsModuleDeviceInfo(new Version(2, 0), "RF4CE based on TI CC2533");
            // Each board owns its own TIRF4CEProtocolHandler wrapping the shared host handler.
            // Every command in this class and in RcnApi goes through this instance.
            protocolHandler = new TIRF4CEProtocolHandler(moduleHostProtocolHandler, (byte)positionId);
            protocolHandler.AsyncMessageHandler += AsyncMessageHandler;
            // A lambda is used so subscribers see this board, not the protocol handler, as the
            // event sender.
            protocolHandler.ModuleStalledEvent += (sender, args) =>
                                                  {
                                                      ModuleStalledEvent?.Invoke(this, args);
                                                  };
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"TIRF4CE module board at position '{positionId}' constructed.", "TIRF4CE");
            // Created last so RcnApi receives an already-wired protocol handler and board.
            Rcn = new RcnApi(this, protocolHandler);
        }

        /// <summary>
        /// Resets and starts the module only in RCN mode, then applies the NIB defaults. In RTI
        /// mode only the caches are cleared.
        /// </summary>
        public void Init()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Init()", "TIRF4CE");

            lock (moduleLock)
            {
                // The order reset, start, then SetNIBDefaults means the defaults are written after
                // the reset, which would otherwise replace them.
                if (ApiInUse == ApiEnum.RCN)
                {
                    Rcn.RcnNlmeReset(false);
                    Rcn.RcnNlmeStart();
                    SetNIBDefaults();
                }
            }

            // Dropping both caches forces GetConfigTable and GetNIB to re-read from the module,
            // which was just reset.
            configTable = null;
            InvalidateNIB();
        }
        #endregion Construction and Initialisation

        /// <summary>
        /// Lets RcnApi and other types in the assembly raise CommandSentEvent, since an event can
        /// only be invoked from its declaring class.
        /// </summary>
        internal void RaiseCommandSentEvent(object sender, CommandEventArgs args)
        {
            CommandSentEvent?.Invoke(sender, args);
        }

        #region Implementation of IModuleBoard, IRf4ceModule
        public ModuleType ModuleType => ModuleType.TIRf4ce;

        /// <summary>
        /// Populated once on first access and then returned as is. Each later read reuses the same
        /// serial number, factory flag and firmware version without querying the module.
        /// </summary>
        public DeviceInfo DeviceInformation
        {
            get
            {
                // First access performs up to three module exchanges: serial number, the firmware
                // string, and (outside factory mode) the version and type items.
                if (!deviceInfo.IsPopulated)
                {
                    deviceInfo.SerialNumber = GetSerialNumber();

                    // The firmware string is searched case-insensitively for "(Factory)". A match
                    // at index 0 does not count, because the test is greater than zero.
                    IsFactoryMode = FirmwareVersion.IndexOf("(Factory)", StringComparison.CurrentCultureIgnoreCase) > 0;

                    //Get the RR Firmware version from the TI device - this describes the version of the RR wrapper code running on the TI
                    if (!IsFactoryMode)
                    {
                        deviceInfo.TiFirmwareVersion = GetTiFirmwareVersion();
                    }
                     
                    // The flag is only set after every read succeeds. If any read throws, the next
                    // access tries the whole population again.
                    deviceInfo.IsPopulated = true;

                }
                return deviceInfo;
            }
        }

        public IModuleHost Host { get; }
        public int PositionId { get;  }
        #endregion Implementation of IModuleBoard, IRf4ceModule

        /// <summary>
        /// Builds a string such as "1.1.1 - RTI_FW_TYPE_STD" from two one-byte constant items. It
        /// throws if either read does not return RTI_SUCCESS.
        /// </summary>
        private string GetTiFirmwareVersion()
        {
            // Profile 255 is the value of RtiProfileId.RTI_PROFILE_RTI. The RTI configuration
            // items in this class are all addressed under it.
            RtiStatusReturn s = RtiReadItemEx(255, (byte)RtiConfigParameter.RTI_CONST_ITEM_RR_FW_VERSION, 1);
            if (s.Status != RtiStatusReturn.RtiStatusCode.RTI_SUCCESS)
            {
                throw new Exception("Unable to read the firmware version (RTI_CONST_ITEM_RR_FW_VERSION) from the TIRF4CE module.");
            }

            var version = s.Value[0];

            // The version byte is read as packed bit fields: bits 5-7 give major, bits 2-4 give
            // minor, bits 0-1 give fix. For example 0x25 gives major 1, minor 1, fix 1, so "1.1.1".
            var major = (version & 0xE0) >> 5;
            var minor = (version & 0x1C) >> 2;
            var fix = (version & 0x03) >> 0;

            // The type byte is read separately from the version byte and is named through the
            // RrFirmwareType enum.
            RtiStatusReturn t = RtiReadItemEx(255, (byte)RtiConfigParameter.RTI_CONST_ITEM_RR_FW_TYPE, 1);
            if (t.Status != RtiStatusReturn.RtiStatusCode.RTI_SUCCESS)
            {
                throw new Exception("Unable to read the firmware type (RTI_CONST_ITEM_RR_FW_TYPE) from the TIRF4CE module.");
            }

            var fwType = t.Value[0];

            // A type byte outside RrFirmwareType has no name, so the enum formats as its number;
            // for example 0x07 gives "1.1.1 - 7".
            return $"{major}.{minor}.{fix} - {(RrFirmwareType)fwType}";
        }

        /// <summary>
        /// Get the serial number held in the attached TIRf module.
        /// </summary>
        /// <returns>The serial number.</returns>
        private int GetSerialNumber()
        {
            lock (moduleLock)
            {
                // The native reply is checked byte by byte: byte 0 must be 0x12 and byte 1 must be
                // 0x03, otherwise it throws before any decoding.
                byte[] result = protocolHandler.SendNativeMessage(NativeMessageType.READ_SERIAL_NUMBER, null);
                if (result[0] != 0x12)
                {
                    throw new Exception($"Byte 0 doesn't give the correct length. Should be 0x12.");
                }
                if (result[1] != 0x03)
                {
                    throw new Exception($"Byte 1 doesn't give the correct type. Should be 0x03.");
                }

                // The bytes after the two-byte header are decoded as UTF-16 little-endian text
                // (Encoding.Unicode) and passed to DeviceInfo for checking and conversion to an
                // int.
                return DeviceInfo.CheckAndConvertSerialNumber(System.Text.Encoding.Unicode.GetString(result.Skip(2).ToArray()), false);
            }
        }

        /// <summary>
        /// Queries the module on every read; nothing is cached here. DeviceInformation uses it to
        /// decide factory mode.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                lock (moduleLock)
                {
                    byte[] result = protocolHandler.SendNativeMessage(NativeMessageType.READ_FIRMWARE_VERSION, null);
                    // The whole native reply is decoded as UTF-8, so any header or padding bytes
                    // in it end up in the string.
                    return System.Text.Encoding.UTF8.GetString(result);
                }
            }
        }

        /// <summary>
        /// Selects which set of calls the board accepts; CheckApi compares against this.
        /// </summary>
        public enum ApiEnum
        {
            RTI,
            RCN
        }

        public enum KeyState
        {
            Pressed,
            Repeated,
            Released
        }

        /// <summary>
        /// Message-type values that differ only in bits 5 and 6, so each can be combined with a
        /// subsystem number in the same byte.
        /// </summary>
        public enum RpcCommandFieldType : byte
        {
            RPC_CMD_POLL = 0x00,        /* Poll */
            RPC_CMD_SREQ = 0x20,        /* Synchronous Request */
            RPC_CMD_AREQ = 0x40,        /* Asynchronous Request */
            RPC_CMD_SRSP = 0x60         /* Synchronous Response */
        }

        /// <summary>
        /// RPC_SYS_MAX marks the end of the range, so valid subsystems are 1 to 13.
        /// </summary>
        public enum RpcCommandSubsystem : byte
        {
            RPC_SYS_RES0 = 0,       /* PC to Module: Not allowed */
            RPC_SYS_SYS = 1,
            RPC_SYS_MAC = 2,
            RPC_SYS_NWK = 3,
            RPC_SYS_AF = 4,
            RPC_SYS_ZDO = 5,
            RPC_SYS_SAPI = 6,
            RPC_SYS_UTIL = 7,
            RPC_SYS_DBG = 8,
            RPC_SYS_APP = 9,
            RPC_SYS_RCAF = 10,
            RPC_SYS_RCN = 11,
            RPC_SYS_RCN_CLIENT = 12,
            RPC_SYS_BOOT = 13,
            RPC_SYS_MAX = 14        /* MAX, used for bounds checking. */
        }

        /// <summary>
        /// Firmware application types supported by ObvaRo TIRf4ce Universal Transceiver.
        /// </summary>
        public enum RrFirmwareType : byte
        {
            RTI_FW_TYPE_STD                     = 0x01, //!< ObvaRo RTI2RF4CE_UniversalTransceiver app [STD]
            RTI_FW_TYPE_5CH                     = 0x02, //!< ObvaRo RTI2RF4CE_5ch app [5CH]
        }


        /// <summary>
        /// Request identifiers sent with RPC_SYS_RCAF. The _EX read and write ids are also used as
        /// the expected reply id for synchronous requests.
        /// </summary>
        public enum RtiCommandId : byte
        {
            #region Service and Status Primitives
            RTIS_CMD_ID_RTI_READ_ITEM       = 0x01,  //!< RTI-SAP RTI-READ service
            RTIS_CMD_ID_RTI_WRITE_ITEM      = 0x02,  //!< RTI-SAP RTI-WRITE service
            RTIS_CMD_ID_RTI_INIT_REQ        = 0x03,  //!< RTI-SAP RTI-INIT service
            RTIS_CMD_ID_RTI_PAIR_REQ        = 0x04,  //!< RTI-SAP RTI-PAIR service
            RTIS_CMD_ID_RTI_SEND_DATA_REQ   = 0x05,  //!< RTI-SAP RTI-SEND-DATA service
            RTIS_CMD_ID_RTI_ALLOW_PAIR_REQ  = 0x06,  //!< RTI-SAP RTI-ALLOW-PAIR service
            RTIS_CMD_ID_RTI_STANDBY_REQ     = 0x07,  //!< RTI-SAP RTI-STANDBY service
            RTIS_CMD_ID_RTI_RX_ENABLE_REQ   = 0x08,  //!< RTI-SAP RTI-RX-ENABLE service
            RTIS_CMD_ID_RTI_ENABLE_SLEEP_REQ = 0x09, //!< RTI-SAP RTI-ENABLE-SLEEP service
            RTIS_CMD_ID_RTI_DISABLE_SLEEP_REQ = 0x0A,//!< RTI-SAP RTI-DISABLE-SLEEP service
            RTIS_CMD_ID_RTI_UNPAIR_REQ      = 0x0B,  //!< RTI-SAP RTI-UNPAIR service
            RTIS_CMD_ID_RTI_PAIR_ABORT_REQ  = 0x0C,  //!< RTI-SAP RTI-PAIR-ABORT service
            RTIS_CMD_ID_RTI_ALLOW_PAIR_ABORT_REQ = 0x0D, //!< RTI-SAP RTI-ALLOW-PAIR-ABORT service
            #endregion
            RTIS_CMD_ID_TEST_PING_REQ       = 0x10,  //!< RTI-SAP PING service
            RTIS_CMD_ID_RTI_TEST_MODE_REQ   = 0x11,  //!< RTI-SAP RTI-TEST-MODE service
            RTIS_CMD_ID_RTI_RX_COUNTER_GET_REQ = 0x12,//!< RTI-SAP RTI-RX-COUNTER-GET service
            RTIS_CMD_ID_RTI_SW_RESET_REQ    = 0x13,  //!< RTI-SAP RTI-SW-RESET service
            #region Service Primitives for NP
            RTIS_CMD_ID_RTI_READ_ITEM_EX    = 0x21,  //!< RTI-SAP EX RTI-READ service
            RTIS_CMD_ID_RTI_WRITE_ITEM_EX   = 0x22,  //!< RTI-SAP EX RTI-WRITE service
            #endregion

        }

        /// <summary>
        /// Item ids passed to RtiReadItemEx and RtiWriteItemEx. Several START and END markers share
        /// a value with a real item.
        /// </summary>
        public enum RtiConfigParameter : byte
        {
            #region Standby Active Attributes
            /// <summary>
            /// Because RTI_SA_ITEM_START and RTI_SA_ITEM_STANDBY_ACTIVE_PERIOD share 0x60 (and
            /// similarly at 0xA0 and 0xC0), Enum.ToString on such a value may return either name in
            /// trace output.
            /// </summary>
            RTI_SA_ITEM_START   = 0x60,  //!< Start item (not used - defined for coding purposes).
            #region Non-Volatile Attributes
            RTI_SA_ITEM_STANDBY_ACTIVE_PERIOD = 0x60,
            RTI_SA_ITEM_CURRENT_CHANNEL = 0x61,
            RTI_SA_ITEM_DISCOVERY_LQI_THRESHOLD = 0x62,
            RTI_SA_ITEM_DUTY_CYCLE = 0x64,
            RTI_SA_ITEM_FRAME_COUNTER = 0x65,
            RTI_SA_ITEM_IN_POWER_SAVE = 0x67,
            RTI_SA_ITEM_RESPONSE_WAIT_TIME = 0x6D,
            RTI_SA_ITEM_SCAN_DURATION = 0x6E,
            RTI_SA_ITEM_USER_STRING = 0x6F,
            RTI_SA_ITEM_PAN_ID = 0x85,
            RTI_SA_ITEM_SHORT_ADDRESS = 0x86,
            RTI_SA_ITEM_AGILITY_ENABLE = 0x87,
            RTI_SA_ITEM_TRANSMIT_POWER = 0x88,
            #endregion
            #endregion
            #region Common Profile Attributes
            RTI_CP_ITEM_START = 0xA0,    //!< Start item (not used - defined for coding purposes).
            #region Non-Volatile Attributes
            RTI_CP_ITEM_STARTUP_CTRL = 0xA0,
            RTI_CP_ITEM_NODE_CAPABILITIES = 0xA1,
            RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES = 0xA2,
            RTI_CP_ITEM_APPL_CAPABILITIES = 0xA3,
            RTI_CP_ITEM_APPL_DEV_TYPE_LIST = 0xA4,
            RTI_CP_ITEM_APPL_PROFILE_ID_LIST = 0xA5,
            RTI_CP_ITEM_STDBY_DEFAULT_ACTIVE_PERIOD = 0xA6,
            RTI_CP_ITEM_STDBY_DEFAULT_DUTY_CYCLE  = 0xA7,
            RTI_CP_ITEM_VENDOR_ID = 0xA8,
            RTI_CP_ITEM_VENDOR_NAME = 0xA9,
            RTI_CP_ITEM_DISCOVERY_DURATION = 0xAA,
            RTI_CP_ITEM_DEFAULT_DISCOVERY_LQI_THRESHOLD = 0xAB,
            RTI_CP_ITEM_CONFIG_NAME = 0xAC,
            RTI_CP_ITEM_END = 0xAF,    //!< End item (not used - defined for coding purposes).
            #endregion
            #endregion
            #region Pairing Table Attributes
            RTI_SA_ITEM_PT_NUMBER_OF_ACTIVE_ENTRIES = 0xB0,
            RTI_SA_ITEM_PT_CURRENT_ENTRY_INDEX = 0xB1,
            RTI_SA_ITEM_PT_CURRENT_ENTRY = 0xB2,
            RTI_SA_ITEM_PT_END = 0xB3,
            #endregion
            #region Constant Attributes
            RTI_CONST_ITEM_START = 0xC0,    //!< Start item (not used - defined for coding purposes).
            RTI_CONST_ITEM_SW_VERSION = 0xC0,  //!< RF4CE protocol stack software version
            RTI_CONST_ITEM_MAX_PAIRING_TABLE_ENTRIES = 0xC1,
            RTI_CONST_ITEM_NWK_PROTOCOL_IDENTIFIER = 0xC2,
            RTI_CONST_ITEM_NWK_PROTOCOL_VERSION = 0xC3,
            RTI_CONST_ITEM_RR_FW_VERSION = 0xC4,              //!< ObvaRo application firmware version (1 byte)
            RTI_CONST_ITEM_RR_FW_TYPE = 0xC5,                 //!< ObvaRo application firmware type (1 byte)
            RTI_CONST_ITEM_OAD_IMAGE_ID = 0xD0,
            RTI_CONST_ITEM_RNP_IMAGE_ID = 0xD1,
            #endregion
            #region Decryptor Password Protection Configuration Attributes
                DPP_CP_ITEM_KEY_TRANSFER_CNT = 0xD2
            #endregion
        }

        /// <summary>
        /// Ids found in the second command byte of asynchronous messages; AsyncMessageHandler
        /// switches on them.
        /// </summary>
        public enum RtiConfirmIds : byte
        {
            RTIS_CMD_ID_RTI_INIT_CNF            =   0x01,  //!< RTI-SAP RTI-INIT confirm
            RTIS_CMD_ID_RTI_PAIR_CNF            =   0x02,  //!< RTI-SAP RTI-PAIR confirm
            RTIS_CMD_ID_RTI_SEND_DATA_CNF       =   0x03,  //!< RTI-SAP RTI-SEND-DATA confirm
            RTIS_CMD_ID_RTI_ALLOW_PAIR_CNF      =   0x04,  //!< RTI-SAP RTI-ALLOW-PAIR confirm
            RTIS_CMD_ID_RTI_REC_DATA_IND        =   0x05,  //!< RTI-SAP RTI-REC-DATA indication
            RTIS_CMD_ID_RTI_STANDBY_CNF         =   0x06,  //!< RTI-SAP RTI-STANDBY confirm
            RTIS_CMD_ID_RTI_RX_ENABLE_CNF       =   0x07,  //!< RTI-SAP RTI-RX-ENABLE confirm
            RTIS_CMD_ID_RTI_ENABLE_SLEEP_CNF    =   0x08,  //!< RTI-SAP RTI-ENABLE-SLEEP confirm
            RTIS_CMD_ID_RTI_DISABLE_SLEEP_CNF   =   0x09,  //!< RTI-SAP RTI-DISABLE-SLEEP confirm
            RTIS_CMD_ID_RTI_UNPAIR_CNF          =   0x0A,  //!< RTI-SAP RTI-UNPAIR confirm
            RTIS_CMD_ID_RTI_UNPAIR_IND          =   0x0B,  //!< RTI-SAP RTI-UNPAIR indication
            RTIS_CMD_ID_RTI_PAIR_ABORT_CNF      =   0x0C,  //!< RTI-SAP RTI-PAIR-ABORT confirm
            RTIS_CMD_ID_RTI_RESET_IND           =   0x0D,  //!< RTI-SAP RTI-RESET indication
        }

        /// <summary>
        /// Profile byte placed in outgoing RTI data requests. 0xFF doubles as the profile id for
        /// the RTI configuration item calls.
        /// </summary>
        public enum RtiProfileId : byte
        {
            RTI_PROFILE_RTI             = 0xFF,   //!< Special internal profile ID
            RTI_PROFILE_GDP             = 0x00,   //!< New in 4.0: generic device profile
            RTI_PROFILE_ZRC             = 0x01,   //!< ZigBee RC Profile
            RTI_PROFILE_ZID             = 0x02,   //!< ZigBee Input Device Profile
            RTI_PROFILE_Z3S             = 0x03,   //!< New in 4.0: ZigBee SmartPlug Manager Profile
            RTI_PROFILE_MSO             = 0xC0,   //!< cablelabs : downstream message profile
        }

        /// <summary>
        /// Flag bits that can be OR-ed together; RtiSendDataReq currently sends only
        /// RTI_TX_OPTION_ACKNOWLEDGED.
        /// </summary>
        [Flags]
        public enum RtiTxOptions : byte
        {
            RTI_TX_OPTION_BROADCAST            =   0x01,    //!< Broadcast transmission
            RTI_TX_OPTION_IEEE_ADDRESS         =   0x02,    //!< Use IEEE address
            RTI_TX_OPTION_ACKNOWLEDGED         =   0x04,    //!< Use acknowledged transmission
            RTI_TX_OPTION_SECURITY             =   0x08,    //!< Perform encryption on data
            RTI_TX_OPTION_SINGLE_CHANNEL       =   0x10,    //!< Transmit in single-channel mode
            RTI_TX_OPTION_CHANNEL_DESIGNATOR   =   0x20,    //!< Use class-based channel designator for transmission
            RTI_TX_OPTION_VENDOR_SPECIFIC      =   0x40,    //!< Use vendor specific cluster ID
        }

        /// <summary>
        /// Sixteen-bit vendor ids. They are sent low byte first, as in SetConfigTable and
        /// SetNIBConfig.
        /// </summary>
        public enum RtiVendorId : ushort
        {
            RTI_VENDOR_PANASONIC            =   1,
            RTI_VENDOR_SONY                 =   2,
            RTI_VENDOR_SAMSUNG              =   3,
            RTI_VENDOR_PHILIPS              =   4,
            RTI_VENDOR_FREESCALE            =   5,
            RTI_VENDOR_OKI                  =   6,
            RTI_VENDOR_TEXAS_INSTRUMENTS    =   7,
            RTI_VENDOR_COMCAST              =   4253,
        }

        #region Public members
        /// <summary>
        /// Monitor is re-entrant, so the extra Enter inside the lock block stays held after the
        /// block exits. The calling thread keeps moduleLock until it calls ReleaseModule.
        /// </summary>
        public void LockModule()
        {
            lock (moduleLock)
                Monitor.Enter(moduleLock);
        }

        /// <summary>
        /// Must be called on the thread that called LockModule. The lock block adds and removes its
        /// own count, and Monitor.Exit drops the one left by LockModule.
        /// </summary>
        public void ReleaseModule()
        {
            lock (moduleLock)
                Monitor.Exit(moduleLock);
        }
        #endregion

        #region BLE-Xplorer API Methods

        /// <summary>
        /// Indicates the particular subset of ObvaRo API supported by the application firmware on this module
        /// Different subsets of ObvaRo API are supported by different versions of the application firmware on the module
        /// By querying the module, the API that is exposed by the firmware on the module can be determined by this attribute
        /// </summary>
        public ApiEnum ApiInUse { get; set; }

        /// <summary>
        /// Network-layer API bound to this board and its protocol handler. Init, ClearPairingInfo,
        /// GetNIB and the NIB setters all go through it.
        /// </summary>
        public RcnApi Rcn { get; }

        /// <summary>
        /// Indicates the profile the module is operating with.
        /// </summary>
        public RtiProfileId ModuleOperationalMode
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether application firmware loaded on BLEX module is factory test firmware (i.e. test mode)
        /// </summary>
        public bool IsFactoryMode { get; set; }
        #endregion

        /// <summary>
        /// Reads the 20-byte config-name item and keeps bytes up to the first zero. For example,
        /// bytes 'A','B',0,... give "AB".
        /// </summary>
        public string GetConfigName()
        {
            // Read the name that is known by the module
            RtiStatusReturn s = RtiReadItemEx(255, (byte)RtiConfigParameter.RTI_CP_ITEM_CONFIG_NAME, 20);
            var nameAsBytes = s.Value;
            var byteList = new System.Collections.Generic.List<byte>() { };
            // The loop is fixed at 20 to match the requested read length, and the first zero byte
            // ends the name.
            for (int i = 0; i < 20; i++)
            {
                // If the end of the string, then data is determined.
                if (nameAsBytes[i] == 0)
                    break;
                byteList.Add(nameAsBytes[i]);
            }
            return System.Text.Encoding.ASCII.GetString(byteList.ToArray());
        }

        /// <summary>
        /// Guards every module exchange in this class. It is re-entrant, so methods such as
        /// ClearPairingInfo can call Init while already holding it.
        /// </summary>
        private readonly object moduleLock = new object();
        protected EventWaitHandle moduleLockMutex = new EventWaitHandle(true, EventResetMode.AutoReset);
        /// <summary>
        /// Shared with RcnApi; all traffic for this board passes through it.
        /// </summary>
        private readonly TIRF4CEProtocolHandler protocolHandler;
        private readonly TiXsModuleDeviceInfo deviceInfo;

        /// <summary>
        /// Last configuration given to SetConfig, returned as is by GetConfigInfo; it may be null.
        /// </summary>
        private TIRF4CEConfigInfo configInfo;
        /// <summary>
        /// Cache for GetConfigTable. Null means it must be re-read; Init and SetConfigTable set it
        /// back to null.
        /// </summary>
        private ConfigTable configTable;
        /// <summary>
        /// Cache for GetNIB. Null means it must be re-read; InvalidateNIB clears it.
        /// </summary>
        private NetworkInformationBase nib;

        public void SetConfig(TIRF4CEConfigInfo configInfo, bool pushToDevice)
        {
            // Always do this - configInfo can be null.
            this.configInfo = configInfo;

            // Without a config, only the name is set.
            if (configInfo == null)
            {
                SetConfigName("NULL");
                return;
            }

            // With pushToDevice false only the local reference changes and the module keeps its
            // current table and name.
            if (pushToDevice)
            {
                // Passing true for usingRcn skips the RTI-only guard, so a config can be pushed
                // while the board is in RCN mode.
                SetConfigTable(configInfo.RtiConfigTable, true);
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "Config table set to: " + configInfo.RtiConfigTable, "TIRF4CE");
                SetConfigName(configInfo.Name);
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"Config name set to: " + configInfo.Name, "TIRF4CE");
            }
        }

        public TIRF4CEConfigInfo GetConfigInfo()
        {
            return configInfo;
        }

        public void AbortPair()
        {

        }

        /// <summary>
        /// RTI mode reads the state table from the module on every call; RCN mode uses the cached
        /// NIB and only queries the module when that cache is empty.
        /// </summary>
        public IList<PairTableEntry> GetPairedDevices()
        {
            return ApiInUse == ApiEnum.RTI ? StateTable.PairTable : GetNIB().PairTable;
        }

        /// <summary>
        /// Runs under moduleLock so the clearing and the following Init form one sequence that
        /// other callers cannot interleave with.
        /// </summary>
        public void ClearPairingInfo()
        {
            lock (moduleLock)
            {
                if (ApiInUse == ApiEnum.RTI)
                {
                    // In RTI mode, pairings are cleared by writing the ClearState startup option.
                    // Init() then resets and starts the module.
                    RtiWriteItemEx(255, (byte)RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] { (byte)ConfigTable.StartupOptionEnum.ClearState });
                }
                else
                {
                    // Each pairing reference in the NIB is unpaired one by one. With nothing
                    // paired, the loop does nothing and only Init runs.
                    foreach (PairTableEntry p in GetNIB().PairTable)
                    {
                        Rcn.RcnNlmeUnpairRequest((byte)p.PairingRef);
                    }
                }

                // Init is called in both modes: it resets the module and clears the NIB cache, so
                // the next GetNIB reflects the cleared pairings.
                Init();
            }
        }

        /// <summary>
        /// Async command received from the module.
        /// </summary>
        protected void AsyncMessageHandler(object sender, TIRF4CEProtocolHandler.CommandReturn commandReturn)
        {
            // Dispatches on the second command byte. RTI confirm ids and RCN ids are mixed in one
            // switch, so each value can map to only one case.
            switch (commandReturn.commandByte2)
            {
                case (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_PAIR_CNF: // 0x02
                    PrintReturn(true, commandReturn.commandByte2);
                    // The RTI pair confirm payload is read as status in byte 0, destination index
                    // in byte 1 and device type in byte 2.
                    RtiStatusReturn rtiPairReturn = new RtiStatusReturn
                                                    {
                                                        Status = (RtiStatusReturn.RtiStatusCode) commandReturn.data[0],
                                                        DestIndex = commandReturn.data[1],
                                                        DeviceType = commandReturn.data[2]
                                                    };

                    RtiNotifyPairConfirm(rtiPairReturn);
                    break;

                case (byte)RcnNlmConfirmIds.RCN_NLDE_DATA_IND:
                    PrintReturn(false, commandReturn.commandByte2);
                    // RCN indications and confirms are passed unparsed to RcnApi, which decodes
                    // the raw data.
                    Rcn.RcnNlmeNotifyData(commandReturn.data);
                    break;

                case (byte)RcnNlmConfirmIds.RCN_NLME_DISCOVERED_EVENT:
                    PrintReturn(false, commandReturn.commandByte2);
                    Rcn.RcnNlmeNlmeNotifyDiscoveryEvent(commandReturn.data);
                    break;

                case (byte)RcnNlmConfirmIds.RCN_NLME_DISCOVERY_CNF:
                    PrintReturn(false, commandReturn.commandByte2);
                    Rcn.RcnNlmeNotifyDiscoveryConfirm(commandReturn.data);
                    break;

                case (byte)RcnNlmConfirmIds.RCN_NLME_PAIR_CNF:
                    PrintReturn(false, commandReturn.commandByte2);
                    Rcn.RcnNlmeNotifyPairConfirm(commandReturn.data);
                    break;

                // Any id not listed, apart from the unpair confirm below, throws from the handler,
                // on whatever thread the protocol handler raised it.
                default:
                    throw new Exception($"Unable to handle returned command id: {commandReturn.commandByte2}");

                // An unpair confirm is accepted and ignored.
                case (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_UNPAIR_CNF: // 0x0A
                    break;
            }
        }

        /// <summary>
        /// The same byte is named through RtiConfirmIds or RcnNlmConfirmIds depending on rtiConf.
        /// Only the pair confirm case passes true.
        /// </summary>
        private void PrintReturn(bool rtiConf, byte command)
        {
            if (RRTrace.rf4ceTraceSwitch.TraceInfo)
            {
                Trace.WriteLine($"AsyncMessageHandler() - {(rtiConf ? ((RtiConfirmIds)command).ToString() : ((RcnNlmConfirmIds)command).ToString())}", "TIRF4CE");
            }
        }

        /// <summary>
        /// Sets the discovery count.
        /// </summary>
        /// <param name="count">Count between 0 and 255, so 0 is max</param>
        public void SetDiscoveryCount(int count)
        {
            // The range check keeps the later byte cast from wrapping; 256 would otherwise be sent
            // as 0.
            if (count < 0 || count > 255)
            {
                throw new Exception("Discovery count must be between 0 and 255 (inclusive).");
            }
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"SetDiscoveryCount() set to: {count}", "TIRF4CE");
            // RTI mode writes one byte to raw item 0x6C; RCN mode sets the NIB attribute with
            // index 0.
            if (ApiInUse == ApiEnum.RTI)
            {
                RtiWriteItemEx(255, (byte)0x6C, 1, new byte[] { (byte)count });
            }
            else
            {
                Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS, 0, new byte[] { (byte)count });
            }
        }

        /// <summary>
        /// RTI-only. It returns the cached table if present, otherwise it reads each item in turn
        /// and caches the result.
        /// </summary>
        public ConfigTable GetConfigTable()
        {
            CheckApi(ApiEnum.RTI);

            if (configTable != null)
                return configTable;

            lock (moduleLock)
            {
                byte profileId = 0xFF;
                var table = new ConfigTable();

                // Each RtiReadItemEx call checks the status and throws on failure, so a partly
                // read table is never cached.
                RtiStatusReturn s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1);
                table.StartupOption = (ConfigTable.StartupOptionEnum)s.Value[0];

                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_NODE_CAPABILITIES, 1);
                table.NodeCapabilities = new NodeCapabilities { ByteValue = s.Value[0] };

                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES, 6);
                // Reads six bytes and drops zero entries, so unused slots in the target-type list
                // do not appear as device types.
                table.SupportTargetTypes = s.Value.Where(dt => dt != 0).Select(dt => (ConfigTable.RtiDeviceType)dt).ToList();

                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_CAPABILITIES, 1);
                table.ApplicationCapabilities = new ApplicationCapabilities { ByteValue = s.Value[0] };

                // The number of device types and profiles to read comes from the capabilities byte
                // just read, so this read must come first.
                int numberDeviceTypes = table.ApplicationCapabilities.NumSupportedDeviceTypes;
                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_DEV_TYPE_LIST, numberDeviceTypes);
                table.DeviceTypes = s.Value.Where(dt => dt != 0).Select(dt => (ConfigTable.RtiDeviceType)dt).ToList();

                int numberProfiles = table.ApplicationCapabilities.NumSupportedProfiles;
                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_PROFILE_ID_LIST, numberProfiles);
                table.ProfileList = s.Value.Select(p => (RtiProfileId)p).ToList();

                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_VENDOR_ID, 2);
                // Little-endian assembly: bytes 0x9D, 0x10 give 0x109D, which is 4253.
                table.VendorId = s.Value[1] << 8 | s.Value[0];

                s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_VENDOR_NAME, 7);
                // The seven-byte name is decoded as UTF-8 and every NUL is removed, not just
                // trailing ones.
                table.VendorName = System.Text.Encoding.UTF8.GetString(s.Value).Replace("\0", "");

                // Cached only after every read has succeeded.
                configTable = table;
                return table;
            }
        }

        /// <summary>
        /// Writes each config item between two RtiInitRequest calls, then sets startup control to
        /// RestoreState. Every write throws on a failed status, which stops the sequence.
        /// </summary>
        protected void SetConfigTable(ConfigTable table, bool usingRcn = false)
        {
            if (!usingRcn)
                CheckApi(ApiEnum.RTI);

            lock (moduleLock)
            {
                // Every item below is written under profile 0xFF, like the reads in
                // GetConfigTable.
                RtiInitRequest();

                byte profileId = 0xFF;
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_NODE_CAPABILITIES, 1, new byte[] { table.NodeCapabilities.ByteValue });
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_CAPABILITIES, 1, new byte[] { table.ApplicationCapabilities.ByteValue });

                // Array.Resize both truncates and zero-pads, so the target-type item is always six
                // bytes. For example, two types give two values followed by four zeros.
                byte[] targetTypes = table.SupportTargetTypes.Cast<byte>().ToArray();
                Array.Resize(ref targetTypes, 6);
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_NODE_SUPPORTED_TGT_TYPES, targetTypes.Length, targetTypes);

                byte[] deviceTypes = table.DeviceTypes.Cast<byte>().ToArray();
                // The device-type list is capped at three bytes and the profile list at seven.
                // Shorter lists are written at their own length.
                if (deviceTypes.Length > 3)
                    Array.Resize(ref deviceTypes, 3);
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_DEV_TYPE_LIST, deviceTypes.Length, deviceTypes);

                byte[] profileList = table.ProfileList.Cast<byte>().ToArray();
                if (profileList.Length > 7)
                    Array.Resize(ref profileList, 7);
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_APPL_PROFILE_ID_LIST, profileList.Length, profileList);

                // Low byte first: 4253 (0x109D) is sent as 0x9D, 0x10.
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_VENDOR_ID, 2, new[] { (byte)(table.VendorId & 0xFF), (byte)((table.VendorId & 0xFF00) >> 8) });

                // A null name is written as zero bytes. Names longer than seven UTF-8 bytes are
                // cut, which can split a multi-byte character.
                byte[] vendorName = System.Text.Encoding.UTF8.GetBytes(table.VendorName ?? "");
                if (vendorName.Length > 7)
                    Array.Resize(ref vendorName, 7);
                RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_CP_ITEM_VENDOR_NAME, vendorName.Length, vendorName);

                // The user string is only written when it is present and non-empty, and its own
                // length is used as the write length.
                if ((table.UserString != null) && table.UserString.Length > 0)
                    RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_SA_ITEM_USER_STRING, table.UserString.Length, table.UserString);

                // A second init after the writes, followed by RestoreState, leaves the module
                // starting from the stored state.
                RtiInitRequest();
                RtiSetStartupControl(ConfigTable.StartupOptionEnum.RestoreState);
                configTable = null; // so that it is re-initialised next time GetConfigTable() is called.
                // Also drops the RCN cache, since the module state it was read from has changed.
                InvalidateNIB();
            }
        }

        /// <summary>
        /// Writes the name as ASCII with a terminating zero. For example, "NULL" becomes five
        /// bytes, and GetConfigName stops at that zero.
        /// </summary>
        private void SetConfigName(string name)
        {
            byte[] nameTemp = System.Text.Encoding.ASCII.GetBytes(name);
            byte[] b = new byte[nameTemp.Length + 1];
            Array.Copy(nameTemp, b, nameTemp.Length);
            b[nameTemp.Length] = 0;
            RtiWriteItemEx(255, (byte)RtiConfigParameter.RTI_CP_ITEM_CONFIG_NAME, b.Length, b);
        }

        /// <summary>
        /// RTI-only, and read fresh from the module on every access. unsafe is needed for sizeof on
        /// the entry struct.
        /// </summary>
        public unsafe StateTable StateTable
        {
            get
            {
                CheckApi(ApiEnum.RTI);

                lock (moduleLock)
                {
                    byte profileId = 0xFF;
                    StateTable stateTable = new StateTable();

                    // Eight bytes from raw item 0x84 become the IeeeAddress.
                    RtiStatusReturn s = RtiReadItemEx(profileId, (byte)0x84, 8);
                    stateTable.IeeeAddress = new Address(s.Value);

                    s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_SA_ITEM_TRANSMIT_POWER, 1);
                    stateTable.TransmitPower = s.Value[0];

                    s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_SA_ITEM_PT_NUMBER_OF_ACTIVE_ENTRIES, 1);
                    stateTable.NumberOfActiveParTableEntries = s.Value[0];

                    List<PairTableEntry> pairEntries = new List<PairTableEntry>();
                    // The loop count comes from the active-entries item just read; zero entries
                    // gives an empty PairTable.
                    for (int i = 0; i < stateTable.NumberOfActiveParTableEntries; i++)
                    {
                        // Selects the entry index first; the following read of the current-entry
                        // item returns that entry, so the write must come before the read.
                        RtiWriteItemEx(profileId, (byte)RtiConfigParameter.RTI_SA_ITEM_PT_CURRENT_ENTRY_INDEX, 1, new[] { (byte)i });
                        s = RtiReadItemEx(profileId, (byte)RtiConfigParameter.RTI_SA_ITEM_PT_CURRENT_ENTRY, sizeof(PairTableEntry.PairTableEntryStruct));

                        pairEntries.Add(PairTableEntry.FromData(s.Value));
                    }

                    stateTable.PairTable = pairEntries;
                    return stateTable;
                }
            }
        }

        /// <summary>
        /// Sent as an asynchronous request that waits for the INIT confirm id. Byte 0 of the reply
        /// is the status, and anything but RTI_SUCCESS throws.
        /// </summary>
        protected RtiStatusReturn RtiInitRequest()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiInitRequest()", "TIRF4CE");

            lock (moduleLock)
            {
                TIRF4CEProtocolHandler.CommandReturn response = protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_INIT_REQ, new byte[] { }, (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_INIT_CNF);
                RtiStatusReturn ret = new RtiStatusReturn() { Status = (RtiStatusReturn.RtiStatusCode)response.data[0] };

                CheckRtiReturnStatus(ret.Status, "RtiInitRequest()");
                return ret;
            }
        }

        /// <summary>
        /// RTI-only. Only the acknowledgement of the request is checked here. A pair confirm that
        /// arrives through AsyncMessageHandler is forwarded as RtiPairConfirmEvent.
        /// </summary>
        public void RtiPairRequest()
        {
            CheckApi(ApiEnum.RTI);

            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiPairRequest()", "TIRF4CE");

            lock (moduleLock)
            {
                TIRF4CEProtocolHandler.CommandReturn response = protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_PAIR_REQ, new byte[] { }, (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_PAIR_CNF);
                // A missing acknowledgement throws; a negative pair outcome is not reported by
                // this method.
                if (!response.isAck)
                {
                    throw new Exception("Have not had ACK from pair request.");
                }
            }
        }

        /// <summary>
        /// Synchronous read. The payload is profile, item and length; the reply holds a status byte
        /// followed by the value bytes, and any status other than success throws.
        /// </summary>
        protected RtiStatusReturn RtiReadItemEx(int profileId, byte item, int readLength)
        {
            if (RRTrace.rf4ceTraceSwitch.TraceInfo)
            {
                string itemName = "";
                // Only used for tracing: the item byte is named from RtiConfigParameter first,
                // otherwise from RcnNetworkInformationBase, or left blank.
                if (Enum.IsDefined(typeof(RtiConfigParameter), item))
                    itemName = ((RtiConfigParameter)item).ToString();
                else if (Enum.IsDefined(typeof(RcnNetworkInformationBase), item))
                    itemName = ((RcnNetworkInformationBase)item).ToString();

                Trace.WriteLine($"RtiReadItemEx() - 0x{item:X} - {itemName}", "TIRF4CE");
            }

            // Profile and length are narrowed to bytes, so values above 255 keep only their low 8
            // bits.
            byte[] payload = new[] { (byte)profileId, item, (byte)readLength };

            lock (moduleLock)
            {
                TIRF4CEProtocolHandler.CommandReturn response = protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_SREQ, RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_READ_ITEM_EX, payload, (byte)RtiCommandId.RTIS_CMD_ID_RTI_READ_ITEM_EX);
                RtiStatusReturn ret = new RtiStatusReturn() { Status = (RtiStatusReturn.RtiStatusCode)response.data[0] };
                // Value is only set when the reply holds more than the status byte; it holds the
                // bytes after the status.
                if (response.data.Length > 1)
                {
                    ret.Value = new ArraySegment<byte>(response.data, 1, response.data.Length - 1).ToArray();
                }

                CheckRtiReturnStatus(ret.Status, "RtiReadItemEx()");
                return ret;
            }
        }

        /// <summary>
        /// Typed overload that forwards the enum's byte value.
        /// </summary>
        protected void RtiWriteItemEx(int profileId, RtiConfigParameter item, int writeLength, byte[] value)
        {
            RtiWriteItemEx(profileId, (byte)item, writeLength, value);
        }

        /// <summary>
        /// Synchronous write under moduleLock. The payload is a three-byte header of profile, item
        /// and writeLength followed by every byte of value.
        /// </summary>
        protected void RtiWriteItemEx(int profileId, byte item, int writeLength, byte[] value)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"RtiWriteItemEx() - 0x{item:X}", "TIRF4CE");

            // writeLength is sent as given and is separate from value.Length, which sets how many
            // bytes are actually copied.
            byte[] payload = new byte[value.Length + 3];
            payload[0] = (byte)profileId;
            payload[1] = item;
            payload[2] = (byte)writeLength;
            Array.Copy(value, 0, payload, 3, value.Length);

            lock (moduleLock)
            {
                protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_SREQ, RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_WRITE_ITEM_EX, payload, (byte)RtiCommandId.RTIS_CMD_ID_RTI_WRITE_ITEM_EX);
            }
        }

        /// <summary>
        /// RTI-only acknowledged send. It waits for the SEND_DATA confirm, raises CommandSentEvent,
        /// then throws if the confirm status is not success.
        /// </summary>
        public RtiStatusReturn RtiSendDataReq(int destIndex, RtiProfileId profileId, ushort vendorId, byte[] payload)
        {
            CheckApi(ApiEnum.RTI);

            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, $"RtiSendDataReq() to destination {destIndex}", "TIRF4CE");

            // The five-byte header is destination, profile, vendor id low byte then high byte, and
            // transmit options.
            byte[] pre = new byte[]
            {
                (byte) destIndex,
                (byte) profileId,
                FormatConversion.LoByte(vendorId), FormatConversion.HiByte(vendorId),
                (byte)RtiTxOptions.RTI_TX_OPTION_ACKNOWLEDGED
            };

            // The total is header plus a length byte plus the payload; a three-byte payload gives
            // 5 + 1 + 3 = 9 bytes.
            byte[] payloadFull = new byte[pre.Length + sizeof(byte) + payload.Length];

            // copy header
            Array.Copy(pre, 0, payloadFull, 0, pre.Length);

            // Hold the index and copy the length of the command payload
            int i = pre.Length;
            payloadFull[i++] = (byte)payload.Length;

            // Copy the command payload to the end of the array, starting at 'i' which is the end of the first copy.
            Array.Copy(payload, 0, payloadFull, i, payload.Length);
            lock (moduleLock)
            {
                TIRF4CEProtocolHandler.CommandReturn response = protocolHandler.SendCommand(RpcCommandFieldType.RPC_CMD_AREQ, RpcCommandSubsystem.RPC_SYS_RCAF, (byte)RtiCommandId.RTIS_CMD_ID_RTI_SEND_DATA_REQ, payloadFull, (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_SEND_DATA_CNF);

                // Raised before the status check, so subscribers see the send even when the module
                // then reports a failure.
                CommandSentEvent?.Invoke(this, new CommandEventArgs { ModuleId = PositionId });
                RtiStatusReturn ret = new RtiStatusReturn() { Status = (RtiStatusReturn.RtiStatusCode)response.data[0] };
                CheckRtiReturnStatus(ret.Status, "Send data");
                return ret;
            }
        }

        /// <summary>
        /// Called from AsyncMessageHandler, so the event fires on the thread that delivered the
        /// asynchronous message.
        /// </summary>
        protected void RtiNotifyPairConfirm(RtiStatusReturn rtiStatusReturn)
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "RtiNotifyPairConfirm()", "TIRF4CE");
            RtiPairConfirmEvent?.Invoke(this, new StatusReturnEventArgs
                                                   {
                                                       RtiStatusReturn = rtiStatusReturn
                                                   });
        }

        /// <summary>
        /// One-byte write to the startup-control item. SetConfigTable uses RestoreState and
        /// ClearPairingInfo writes ClearState directly.
        /// </summary>
        public void RtiSetStartupControl(ConfigTable.StartupOptionEnum startupOption)
        {
            RtiWriteItemEx(255, (byte)RtiConfigParameter.RTI_CP_ITEM_STARTUP_CTRL, 1, new byte[] { (byte)startupOption });
        }

        /// <summary>
        /// Throws with the operation name, status code and its message text for any status other
        /// than RTI_SUCCESS; success passes silently.
        /// </summary>
        public static void CheckRtiReturnStatus(RtiStatusReturn.RtiStatusCode statusCode, string operation)
        {
            if (statusCode != RtiStatusReturn.RtiStatusCode.RTI_SUCCESS)
                throw new Exception($"{operation} failed: ({statusCode}) {RtiStatusReturn.StatusCodeMessage(statusCode)}");
        }

        /// <summary>
        /// Forces the NIB to be re-queried from the module the next time GetNIB() is called.
        /// </summary>
        public void InvalidateNIB()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "InvalidateNIB()", "TIRF4CE");
            nib = null;
        }

        /// <summary>
        /// Returns the cached NIB when present, without checking the API mode. Otherwise it is
        /// RCN-only and reads each attribute in turn under moduleLock.
        /// </summary>
        public NetworkInformationBase GetNIB()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "GetNIB()", "TIRF4CE");

            if (nib != null)
                return nib;

            CheckApi(ApiEnum.RCN);

            // Built in a local and only stored in nib at the end, so a failed read part way
            // through leaves no partial cache.
            var newNib = new NetworkInformationBase();
            lock (moduleLock)
            {
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_START));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_BASE_CHANNEL));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_FRAME_COUNTER));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_USER_STRING));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_CUSTOM_START));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_STRING));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_STARTED));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_PAN_ID));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_SHORT_ADDRESS));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_AGILITY_ENABLE));
                newNib.AddData(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_TRANSMIT_POWER));

                // All MAX_PAIR_NUMBER slots are requested by index, from 0 to 9, and each reply is
                // handed to AddPairTableEntry.
                for (int i = 0; i < MAX_PAIR_NUMBER; i++)
                {
                    newNib.AddPairTableEntry(Rcn.RcnNlmeGetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_PAIRING_TABLE, (byte)i));
                }
                // Stays cached until InvalidateNIB runs, which Init, SetConfigTable and
                // SetNIBDefaults all call.
                nib = newNib;
            }
            return newNib;
        }

        /// <summary>
        /// Writes a fixed set of NIB attributes at index 0 and then clears the NIB cache. Init
        /// calls it right after the reset and start.
        /// </summary>
        public void SetNIBDefaults()
        {
            Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceInfo, "SetNIBDefaults()", "TIRF4CE");

            // BitConverter.GetBytes on an int gives four bytes in host byte order, so these
            // attributes are sent four bytes wide. The two single-byte arrays below are sent as
            // one byte.
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_START,                             0, BitConverter.GetBytes(0x10));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD,           0, BitConverter.GetBytes(0x00));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL,     0, BitConverter.GetBytes(1000));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE,                        0, BitConverter.GetBytes(0x14A));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS,       0, new byte[] { 0x00 });
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE,                     0, new byte[] { 0x01 });
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS,         0, BitConverter.GetBytes(0x1E));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS,   0, BitConverter.GetBytes(0x04));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES,   0, BitConverter.GetBytes(0x03));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS,     0, BitConverter.GetBytes(0x01));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME,                0, BitConverter.GetBytes(0x64));
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION,                     0, BitConverter.GetBytes(0x03));

            InvalidateNIB();
        }

        /// <summary>
        /// RCN-only. It writes the config table's node capabilities byte and vendor id into the NIB
        /// at index 0.
        /// </summary>
        protected void SetNIBConfig(TIRF4CEConfigInfo configInfo)
        {
            CheckApi(ApiEnum.RCN);

            // The node capabilities byte is stored under RCN_NIB_CUSTOM_START. The vendor id that
            // follows is sent low byte first.
            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_CUSTOM_START, 0, new byte[] { configInfo.RtiConfigTable.NodeCapabilities.ByteValue });

            this.Rcn.RcnNlmeSetRequest(RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER, 0, new byte[] { (byte)(configInfo.RtiConfigTable.VendorId & 0xFF), (byte)((configInfo.RtiConfigTable.VendorId & 0xFF00) >> 8) });
        }

        /// <summary>
        /// Throws when ApiInUse differs from the mode a method needs; the RTI-only and RCN-only
        /// entry points call it first.
        /// </summary>
        internal void CheckApi(ApiEnum requiredApi)
        {
            if (ApiInUse != requiredApi)
                throw new Exception($"Wrong API in use, required = {requiredApi}, in use is {ApiInUse}.");
        }

        /// <summary>
        /// Formats bytes in reverse order as hex joined with '-': bytes A, B, C give
        /// hex(C)-hex(B)-hex(A). Null gives an empty string.
        /// </summary>
        public static string ByteArrayToString(byte[] address)
        {
            if (address == null)
                return "";

            // Aggregate has no seed, so an empty array makes it throw InvalidOperationException,
            // while a single byte gives just its hex string.
            return Enumerable.Reverse(address).Select(b => FormatConversion.UintToHexString(b)).
                           Aggregate((current, next) => current + "-" + next);
        }
    }
}
