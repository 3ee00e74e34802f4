/*
 * Represents one Bluetooth module board at a host position and turns high-level calls into
 * subsystem commands sent through TIDualBTProtocolHandler. Each Send*Command method, and each
 * native message sent by this class, holds moduleLock for the whole request and reply, so callers
 * on different threads take turns. Asynchronous replies arrive in AsyncMessageHandler, which
 * routes them by subsystem to lazily created GAP, GATT and HID profile objects that call back into
 * this class to send. Init must run before CurrentActiveConfig is used, and device information is
 * queried from the board on first read and then cached.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using ObvaRo.Module;
using ObvaRo.MiroMex.FlashLib;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth {
    [ModuleType(ModuleType.BluetoothTiStack)]
    public class TIDualBluetooth : IModuleBoard {
        /// <summary>
        /// Carries every command and native message for this board, addressed by the position id
        /// given to its constructor.
        /// </summary>
        private readonly TIDualBTProtocolHandler protocolHandler;
        private readonly TIDualBluetoothDeviceInfo deviceInfo;
        /// <summary>
        /// Null until Init runs; CurrentActiveConfig throws ModuleNotInitialisedException while it
        /// is null.
        /// </summary>
        private DeviceConfigDictionary deviceConfigDictionary;

        /// <summary>
        /// Guards each request-reply exchange with the board; LockModule can hold it across several
        /// calls so no other thread's commands interleave.
        /// </summary>
        private readonly object moduleLock = new object();
        /// <summary>
        /// Each profile is built on first access, whether from a caller or from
        /// AsyncMessageHandler. The default Lazy mode runs the factory only once even under
        /// concurrent access, so every path sees the same instance.
        /// </summary>
        private Lazy<GapProfile> gapProfile;
        private Lazy<GattProfile> gattProfile;
        private Lazy<HidProfile> hidProfile;

        /// <summary>
        /// Opcodes for the StackController subsystem, passed to SendStackControllerCommand.
        /// </summary>
        public enum StackControllerCommand : byte {
            FirmwareVersion = 0x04,
            SerialNumber = 0x08,

            StackCmdSetKey = 0x20,
            StackCmdAddtKey = 0x21,
            StackCmdGetKey = 0x22,

            StackCmdSetValue = 0x23,
            StackCmdGetValue = 0x24,

            StoreConfiguration = 0x2A,
            LoadConfiguration = 0x2B,

            SetConfigAutoLoadFlag = 0x2C,
            GetConfigAutoLoadFlag = 0x2D,

            SetAutoDisconnectTimeout = 0x2E,
            GetAutoDisconnectTimeout = 0x2F,

            AsyncTest = 0x45,
            FailTest = 0x46
        }

        public enum ReturnStatus : byte {
            Success = 0,
            UnknownSubsystem = 1,
            UnknownOpcode = 2,
            UnimplementedCommand = 3,
            InvalidParameters = 4,
            FunctionSpecificError = 5,
            Unknown = 0xFF
        }

        /// <summary>
        /// Sent as the subsystem byte of each command and used by AsyncMessageHandler to route
        /// replies; only GAP, GATT and HID have routes there.
        /// </summary>
        public enum SubSystem : byte {
            StackController = 0,
            HCI = 1,
            L2CAP = 2,
            SDP = 3,
            RFCOMM = 4,
            GAP = 5,
            GATT = 6,
            HID = 7,
            TEST = 16
        }

        public event EventHandler ModuleStalledEvent;
        public event EventHandler<CommandEventArgs> CommandSentEvent;


        /// <summary>
        /// Subscribes to the protocol handler's async and stall events before any command is sent.
        /// Stall events are re-raised with this board as sender, so subscribers see the board
        /// rather than the handler.
        /// </summary>
        public TIDualBluetooth(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler) {
            Host = host;
            PositionId = positionId;

            deviceInfo = new TIDualBluetoothDeviceInfo(new Version(2, 0), "Dual BT based on TI CC2564");

            protocolHandler = new TIDualBTProtocolHandler(moduleHostProtocolHandler, (byte)positionId);
            protocolHandler.AsyncMessageEvent += AsyncMessageHandler;
            protocolHandler.ModuleStalledEvent += (sender, args) => ModuleStalledEvent?.Invoke(this, args);

            gapProfile = new Lazy<GapProfile>(() => new GapProfile(this));
            gattProfile = new Lazy<GattProfile>(() => new GattProfile(this));
            hidProfile = new Lazy<HidProfile>(() => new HidProfile(this));

            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"BT module board at position '{positionId}' constructed.", "BLUETOOTH");
        }

        #region IModuleBoard implementation
        /// <summary>
        /// Monitor is reentrant, so the inner Enter adds a second hold and leaving the lock block
        /// drops only one, leaving the calling thread holding moduleLock after return. Other
        /// threads then block in the Send* methods until ReleaseModule runs on this same thread;
        /// Monitor.Exit from another thread throws SynchronizationLockException.
        /// </summary>
        public void LockModule() {
            lock (moduleLock) {
                Monitor.Enter(moduleLock);
            }
        }

        /// <summary>
        /// Takes the lock once more, then Monitor.Exit and the end of the block drop two holds,
        /// undoing exactly one LockModule call; nested LockModule calls need matching releases.
        /// </summary>
        public void ReleaseModule() {
            lock (moduleLock) {
                Monitor.Exit(moduleLock);
            }
        }

        public string FirmwareVersion {
            get {
                lock (moduleLock) {
                    // Queried from the board on every read and decoded as UTF-8; nothing is
                    // cached.
                    byte[] data = protocolHandler.SendNativeMessage(NativeMessageType.READ_FIRMWARE_VERSION, null);
                    return Encoding.UTF8.GetString(data);
                }
            }
        }
        public IModuleHost Host { get; }

        public int PositionId { get; }

        public ModuleType ModuleType => ModuleType.BluetoothTiStack;

        public DeviceInfo DeviceInformation {
            get {
                // The serial number and address are fetched only on the first read; if either
                // query throws, IsPopulated stays false and the next read retries both.
                if (!deviceInfo.IsPopulated) {
                    deviceInfo.SerialNumber = GetSerialNumber();
                    deviceInfo.BtAddress = GetLocalBtAddress();
                    deviceInfo.IsPopulated = true;
                }
                return deviceInfo;
            }
        }

        private int GetSerialNumber() {
            lock (moduleLock) {
                const int expectedLength = 18;

                // The reply must start with a length byte of 18 and a type byte of 0x03, and an
                // empty reply throws IndexOutOfRangeException at the first check. Every byte after
                // those two is decoded as UTF-16 little-endian whatever byte 0 says, so an 18-byte
                // reply yields an 8-character string.
                byte[] simBtSerialNumberResult = protocolHandler.SendNativeMessage(NativeMessageType.READ_SERIAL_NUMBER, null);

                // First byte is length
                if (simBtSerialNumberResult[0] != expectedLength) {
                    throw new Exception($"Byte 0 doesn't give the correct length. Should be 0x{expectedLength:X2}.");
                }

                // Second byte is type
                const byte expectedType = 0x03;
                if (simBtSerialNumberResult[1] != expectedType) {
                    throw new Exception($"Byte 1 doesn't give the correct type. Should be 0x{expectedType:X2}.");
                }

                string serialNumberString = Encoding.Unicode.GetString(simBtSerialNumberResult.Skip(2).ToArray());
                return DeviceInfo.CheckAndConvertSerialNumber(serialNumberString, false);
            }
        }

        private Address GetLocalBtAddress() {
            lock (moduleLock) {
                // Runs the GAP address query under moduleLock; since the lock is reentrant, Send*
                // calls made on this thread during the query do not block on it.
                return GapProfile.QueryLocalBdAddr();
            }
        }

        /// <summary>
        /// Raised after HID reports and GATT notifications so listeners learn that this board,
        /// identified by PositionId, was sent a command.
        /// </summary>
        public void IndicateCommandSend() {
            CommandSentEvent?.Invoke(this,
                new CommandEventArgs() {
                    ModuleId = PositionId
                });
        }

        public void Init() {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "Init()", "BLUETOOTH");
            // Each call replaces the dictionary, so configuration access works only after the
            // first Init.
            deviceConfigDictionary = new DeviceConfigDictionary(this);
        }

        public string CurrentActiveConfig {
            get {
                if (deviceConfigDictionary == null) {
                    throw new ModuleNotInitialisedException();
                }

                return deviceConfigDictionary.GetValue(DeviceConfigDictionary.DeviceConfigKey.ActiveConfig);
            }
            set {
                if (deviceConfigDictionary == null) {
                    throw new ModuleNotInitialisedException();
                }

                // Names of 24 characters or more are cut to their first 23, so a 30-character name
                // keeps 23 and a 23-character name passes unchanged; a null value throws
                // NullReferenceException here.
                string activeConfig = value.Length >= 24 ? value.Substring(0, 23) : value;
                deviceConfigDictionary.SetValue(DeviceConfigDictionary.DeviceConfigKey.ActiveConfig, activeConfig);
            }
        }

        public void StoreConfiguration(string configName) {
            if (string.IsNullOrEmpty(configName)) {
                throw new Exception("Configuration name cannot be NULL or empty.");
            }

            // Same 23-character cut as CurrentActiveConfig; the limit counts characters, so a name
            // with non-ASCII characters can still encode to more than 23 UTF-8 bytes.
            if (configName.Length >= 24) {
                configName = configName.Substring(0, 23);
            }

            SendStackControllerCommand(StackControllerCommand.StoreConfiguration, Encoding.UTF8.GetBytes(configName));
            // Set after the store so the board loads the stored configuration on startup; if the
            // store command throws, the flag is left unchanged.
            ConfigAutoLoadFlag = true;
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "Configuration " + configName + " stored and set to load on startup.", "BLUETOOTH");
        }
        #endregion

        #region Stack Controller
        public bool ConfigAutoLoadFlag {
            get {
                byte[] result = SendStackControllerCommand(StackControllerCommand.GetConfigAutoLoadFlag, null);
                // Any nonzero first byte counts as true; an empty reply throws
                // IndexOutOfRangeException.
                return result[0] != 0x00;
            }
            set {
                SendStackControllerCommand(StackControllerCommand.SetConfigAutoLoadFlag,
                    new[] { value ? (byte)0x01 : (byte)0x00 });
            }
        }

        public int AutoDisconnectTimeout {
            get {
                byte[] result = SendStackControllerCommand(StackControllerCommand.GetAutoDisconnectTimeout, null);
                // Reads the first four reply bytes in the machine's byte order, so on
                // little-endian hosts 1E 00 00 00 gives 30 seconds; a reply shorter than four
                // bytes throws.
                int timeout = BitConverter.ToInt32(result, 0);
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"AutoDisconnectTimeout: get = {timeout}s", "BLUETOOTH");
                return timeout;
            }
            set {
                // Sent as four bytes in the machine's byte order, matching the getter.
                SendStackControllerCommand(StackControllerCommand.SetAutoDisconnectTimeout, BitConverter.GetBytes(value));
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"AutoDisconnectTimeout: set = {value}s", "BLUETOOTH");
            }
        }
        #endregion

        #region GAP
        public GapProfile GapProfile => gapProfile.Value;
        public GattProfile GattProfile => gattProfile.Value;
        public HidProfile HidProfile => hidProfile.Value;

        public void MakeDiscoverable(int time) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "MakeDiscoverable()", "BLUETOOTH");
            // Payload is 0x01, the time cast to one byte, then three zero bytes; the cast keeps
            // only the low eight bits, so 300 is sent as 44.
            byte[] data = new byte[] { 0x01, (byte)time, 0x00, 0x00, 0x00 };

            SendGapCommand(GapProfile.GapCommand.Set_Discoverability_Mode, data);
        }
        #endregion 

        #region HID API
        public HidProfile.HidServerState GetServerState() {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "GetServerState()", "BLUETOOTH");
            byte[] response = SendHidCommand(HidProfile.HidCommand.Get_Server_State, null);
            // Only the first reply byte is used; a value outside the HidServerState members is
            // cast without error.
            if (response.Length < 1) {
                throw new BluetoothProtocolException("No data returned.");
            }

            return (HidProfile.HidServerState)response[0];
        }
        #endregion

        #region Gatt API
        public void SendGattNotification(int connId, ushort attributeHandle, byte[] payload)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "SendGattNotification()", "BLUETOOTH");
            // Payload is the connection id as four bytes, the attribute handle as two, then the
            // notification bytes, with both numbers in the machine's byte order. On little-endian
            // hosts, connId 1 and handle 0x0010 start the message with 01 00 00 00 10 00. A null
            // payload throws ArgumentNullException.
            var buff = new System.Collections.Generic.List<byte>(BitConverter.GetBytes(connId));
            buff.AddRange(BitConverter.GetBytes(attributeHandle));
            buff.AddRange(payload);
            SendGattCommand(GattProfile.GattCommand.Handle_Value_Notification, buff.ToArray());
            IndicateCommandSend();
        }

        #endregion

        /// <summary>
        /// Raised by the protocol handler for asynchronous replies. The profile property creates
        /// the profile if needed, so a message arriving before anyone subscribes is still decoded
        /// but reaches no handler.
        /// </summary>
        protected void AsyncMessageHandler(object sender, TIDualBTProtocolHandler.CommandReturn commandReturn) {
            switch ((SubSystem)commandReturn.subSystem) {
                case SubSystem.GAP:
                    GapProfile.HandleAsyncGapMessage(commandReturn);
                    break;
                case SubSystem.HID:
                    HidProfile.HandleAsyncHidMessage(commandReturn);
                    break;
                case SubSystem.GATT:
                    GattProfile.HandleAsyncGattMessage(commandReturn);
                    break;
                default:
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle async command from '{commandReturn.subSystem}' subsystem.", "BLUETOOTH");
                    break;
            }
        }


        /// <summary>
        /// Each Send*Command holds moduleLock across the whole SendCommand round trip, so
        /// concurrent callers cannot interleave requests and replies. Each returns only the reply's
        /// data bytes.
        /// </summary>
        internal byte[] SendGapCommand(GapProfile.GapCommand gapCommand, byte[] data) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendGapCommand() - {gapCommand}", "BLUETOOTH");
            lock (moduleLock) {
                return protocolHandler.SendCommand(SubSystem.GAP, (byte)gapCommand, data).data;
            }
        }

        public byte[] SendGattCommand(GattProfile.GattCommand gattCommand, byte[] data) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendGattCommand() - {gattCommand}", "BLUETOOTH");
            lock (moduleLock) {
                return protocolHandler.SendCommand(SubSystem.GATT, (byte)gattCommand, data).data;
            }
        }

        public byte[] SendHidCommand(HidProfile.HidCommand hidCommand, byte[] data) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendHidCommand() - {hidCommand}", "BLUETOOTH");
            lock (moduleLock) {
                return protocolHandler.SendCommand(SubSystem.HID, (byte)hidCommand, data).data;
            }
        }

        public byte[] SendStackControllerCommand(StackControllerCommand scCommand, byte[] data) {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendStackControllerCommand() - {scCommand}", "BLUETOOTH");
            lock (moduleLock) {
                return protocolHandler.SendCommand(SubSystem.StackController, (byte)scCommand, data).data;
            }
        }


        /// <summary>
        /// The first 42 members take implicit values 0 to 41, and the later explicit values reuse
        /// some of them. So HCI_ERROR_CODE_NO_ERROR equals HCI_ERROR_CODE_SUCCESS (both 0),
        /// HCI_ERROR_CODE_KEY_MISSING equals HCI_ERROR_CODE_PIN_MISSING (both 6), and ToString on a
        /// shared value may return either name.
        /// </summary>
        public enum HciErrorCodes {
            HCI_ERROR_CODE_NO_ERROR,
            HCI_ERROR_CODE_UNKNOWN_HCI_COMMAND,
            HCI_ERROR_CODE_NO_CONNECTION,
            HCI_ERROR_CODE_HARDWARE_FAILURE,
            HCI_ERROR_CODE_PAGE_TIMEOUT,
            HCI_ERROR_CODE_AUTHENTICATION_FAILURE,
            HCI_ERROR_CODE_KEY_MISSING,
            HCI_ERROR_CODE_MEMORY_FULL,
            HCI_ERROR_CODE_CONNECTION_TIMEOUT,
            HCI_ERROR_CODE_MAX_NUMBER_OF_CONNECTIONS,
            HCI_ERROR_CODE_MAX_NUMBER_OF_SCO_CONNECTIONS_TO_A_DEVICE,
            HCI_ERROR_CODE_ACL_CONNECTION_ALREADY_EXISTS,
            HCI_ERROR_CODE_COMMAND_DISALLOWED,
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_LIMITED_RESOURCES,
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_SECURITY_REASONS,
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_REMOTE_DEVICE_IS_PERSONAL,
            HCI_ERROR_CODE_HOST_TIMEOUT,
            HCI_ERROR_CODE_UNSUPPORTED_FEATURE_OR_PARAMETER_VALUE,
            HCI_ERROR_CODE_INVALID_HCI_COMMAND_PARAMETERS,
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_USER_ENDED,
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_LOW_RESOURCES,
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_ABOUT_TO_PWR_OFF,
            HCI_ERROR_CODE_CONNECTION_TERMINATED_BY_LOCAL_HOST,
            HCI_ERROR_CODE_REPEATED_ATTEMPTS,
            HCI_ERROR_CODE_PAIRING_NOT_ALLOWED,
            HCI_ERROR_CODE_UNKNOWN_LMP_PDU,
            HCI_ERROR_CODE_UNSUPPORTED_REMOTE_FEATURE,
            HCI_ERROR_CODE_SCO_OFFSET_REJECTED,
            HCI_ERROR_CODE_SCO_INTERVAL_REJECTED,
            HCI_ERROR_CODE_SCO_AIR_MODE_REJECTED,
            HCI_ERROR_CODE_INVALID_LMP_PARAMETERS,
            HCI_ERROR_CODE_UNSPECIFIED_ERROR,
            HCI_ERROR_CODE_UNSUPPORTED_LMP_PARAMETER_VALUE,
            HCI_ERROR_CODE_ROLE_CHANGE_NOT_ALLOWED,
            HCI_ERROR_CODE_LMP_RESPONSE_TIMEOUT,
            HCI_ERROR_CODE_LMP_ERROR_TRANSACTION_COLLISION,
            HCI_ERROR_CODE_LMP_PDU_NOT_ALLOWED,
            HCI_ERROR_CODE_ENCRYPTION_MODE_NOT_ACCEPTABLE,
            HCI_ERROR_CODE_UNIT_KEY_USED,
            HCI_ERROR_CODE_QOS_NOT_SUPPORTED,
            HCI_ERROR_CODE_INSTANT_PASSED,
            HCI_ERROR_CODE_PAIRING_WITH_UNIT_KEY_NOT_SUPPORTED,

            /// <summary>
            /// Explicit values start again at zero, and every one below 0x2A equals an implicit
            /// member; from 0x2A upward they follow the implicit block without overlap.
            /// </summary>
            HCI_ERROR_CODE_SUCCESS = 0x00,
            HCI_ERROR_CODE_UNKNOWN_CONNECTION_IDENTIFIER = 0x02,
            HCI_ERROR_CODE_PIN_MISSING = 0x06,
            HCI_ERROR_CODE_MEMORY_CAPACITY_EXCEEDED = 0x07,
            HCI_ERROR_CODE_CONNECTION_LIMIT_EXCEEDED = 0x09,
            HCI_ERROR_CODE_SYNCHRONOUS_CONNECTION_LIMIT_TO_A_DEVICE_EXCEEDED = 0x0A,
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_LIMITED_RESOURCES = 0x0D,
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_SECURITY_REASONS = 0x0E,
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_UNACCEPTABLE_BD_ADDR = 0x0F,
            HCI_ERROR_CODE_CONNECTION_ACCEPT_TIMEOUT_EXCEEDED = 0x10,
            HCI_ERROR_CODE_REMOTE_USER_TERMINATED_CONNECTION = 0x13,
            HCI_ERROR_CODE_REMOTE_DEVICE_TERMINATED_CONNECTION_LOW_RESOURCES = 0x14,
            HCI_ERROR_CODE_REMOTE_DEVICE_TERMINATED_CONNECTION_DUE_TO_PWR_OFF = 0x15,
            HCI_ERROR_CODE_LINK_KEY_CANNOT_BE_CHANGED = 0x26,
            HCI_ERROR_CODE_REQUESTED_QOS_NOT_SUPPORTED = 0x27,
            HCI_ERROR_CODE_DIFFERENT_TRANSACTION_COLLISION = 0x2A,
            HCI_ERROR_CODE_QOS_UNACCEPTABLE_PARAMETER = 0x2C,
            HCI_ERROR_CODE_QOS_REJECTED = 0x2D,
            HCI_ERROR_CODE_CHANNEL_CLASSIFICATION_NOT_SUPPORTED = 0x2E,
            HCI_ERROR_CODE_INSUFFICIENT_SECURITY = 0x2F,
            HCI_ERROR_CODE_PARAMETER_OUT_OF_MANDATORY_RANGE = 0x30,
            HCI_ERROR_CODE_ROLE_SWITCH_PENDING = 0x32,
            HCI_ERROR_CODE_RESERVED_SLOT_VIOLATION = 0x34,
            HCI_ERROR_CODE_ROLE_SWITCH_FAILED = 0x35,
            HCI_ERROR_CODE_EXTENDED_INQUIRY_RESPONSE_TOO_LARGE = 0x36,
            HCI_ERROR_CODE_SECURE_SIMPLE_PAIRING_NOT_SUPPORTED_BY_HOST = 0x37,
            HCI_ERROR_CODE_HOST_BUSY_PAIRING = 0x38,
            HCI_ERROR_CODE_CONNECTION_REJECTED_NO_SUITABLE_CHANNEL_FOUND = 0x39,
            HCI_ERROR_CODE_CONTROLLER_BUSY = 0x3A,
            HCI_ERROR_CODE_UNACCEPTABLE_CONNECTION_INTERVAL = 0x3B,
            HCI_ERROR_CODE_DIRECTED_ADVERTISING_TIMEOUT = 0x3C,
            HCI_ERROR_CODE_CONNECTION_FAILED_DUE_TO_MIC_FAILURE = 0x3D,
            HCI_ERROR_CODE_CONNECTION_FAILED_TO_BE_ESTABLISHED = 0x3E,
            HCI_ERROR_CODE_MAC_CONNECTION_FAILED = 0x3F
        }
    }
}
