/*
 * Carries Bluetooth protocol failures as an exception and turns whatever error information is
 * available into readable text. It is built either from a plain message, optionally with a numeric
 * stack error code, or from a command reply, whose first four data bytes are read as the stack
 * code. Stack codes from -500 down to -755 are also converted into a controller code. The typed
 * properties cast the stored integers to enums, and Message chooses between the controller code,
 * the stack code and the plain message depending on which constructor built the instance.
 */
using System;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.TIDualBluetooth;
namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    /// <summary>
    /// Represents an error in the Bluetooth management protocol. Contains members for retrieving the error through various means.
    /// </summary>
    public class BluetoothProtocolException : ObvaRoException
    {
        /// <summary>
        /// Reply the exception was built from; the message constructors leave it at its default
        /// value.
        /// </summary>
        private readonly TIDualBTProtocolHandler.CommandReturn commandReturn;

        /// <summary>
        /// True only when the exception was built from a command reply.
        /// </summary>
        private readonly bool hasCommandReturn;

        /// <summary>
        /// Signed stack error code. It stays 0 when no code was given or the reply had fewer than
        /// four data bytes, and 0 casts to UNKNOWN.
        /// </summary>
        private readonly int btpsErrorCode;
        /// <summary>
        /// Controller code, derived from btpsErrorCode only in the reply constructor; it stays 0
        /// otherwise, and Message reads 0 as having no controller code.
        /// </summary>
        private readonly int hciErrorCode;
        /// <summary>
        /// Leaves both codes at 0 and hasCommandReturn false, so Message returns this text
        /// unchanged.
        /// </summary>
        public BluetoothProtocolException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// The code is stored as given and only appended to the message; no controller code is
        /// derived here, even for values between -500 and -755.
        /// </summary>
        public BluetoothProtocolException(String message, int btpsErrorCode)
            : base(message)
        {
            this.btpsErrorCode = btpsErrorCode;
        }

        /// <summary>
        /// Constructor, handmade exceptions are usually associated with another exception, which is passed in during the constructor call.
        /// </summary>
        /// <param name="message">Error description.</param>
        /// <param name="ex">Related exception</param>
        public BluetoothProtocolException(String message, Exception ex)
            : base(message, ex)
        {
        }

        /// <summary>
        /// Uses the base constructor without a message, so the text comes solely from the Message
        /// override.
        /// </summary>
        public BluetoothProtocolException(TIDualBTProtocolHandler.CommandReturn commandReturn)
        {
            this.commandReturn = commandReturn;
            this.hasCommandReturn = true;
            // Replies with fewer than four data bytes leave both codes at 0, so Message reports
            // UNKNOWN (0) as the error.
            if(commandReturn.data.Length >= 4)
            {
                // Reads the first four bytes as a signed 32-bit integer in the machine's byte
                // order; any further bytes are ignored.
                this.btpsErrorCode = BitConverter.ToInt32(commandReturn.data, 0);
                // Stack codes from -500 to -755 wrap a controller status; these bounds map onto
                // controller codes 0 through 255.
                if(this.btpsErrorCode <= -500
                    && this.btpsErrorCode >= -755)
                {
                    // Example: -502 becomes -(-502 + 500) = 2, and -755 becomes 255. At -500 the
                    // result is 0, which Message handles as if no controller code existed.
                    this.hciErrorCode = -(this.btpsErrorCode + 500);
                }
            }
            
        }

        /// <summary>
        /// Exposes the stored reply so callers can inspect its status and data directly.
        /// </summary>
        public TIDualBTProtocolHandler.CommandReturn CommandStatusReturn
        {
            get
            {
                return commandReturn;
            }
        }

        /// <summary>
        /// Stack error codes are negative; 0 is UNKNOWN, which is what a missing code casts to.
        /// </summary>
        public enum BtpsErrorCodeEnum
        {
            UNKNOWN = 0x00,
            BTPS_ERROR_INVALID_PARAMETER = (-1),
            BTPS_ERROR_INVALID_BLUETOOTH_STACK_ID = (-2),
            BTPS_ERROR_STACK_INITIALIZATION_ERROR = (-3),
            BTPS_ERROR_HCI_INITIALIZATION_ERROR = (-4),
            BTPS_ERROR_GAP_INITIALIZATION_ERROR = (-5),
            BTPS_ERROR_SCO_INITIALIZATION_ERROR = (-6),
            BTPS_ERROR_L2CAP_INITIALIZATION_ERROR = (-7),
            BTPS_ERROR_RFCOMM_INITIALIZATION_ERROR = (-8),
            BTPS_ERROR_SDP_INITIALIZATION_ERROR = (-9),
            BTPS_ERROR_SPP_INITIALIZATION_ERROR = (-10),
            BTPS_ERROR_GOEP_INITIALIZATION_ERROR = (-11),
            BTPS_ERROR_OTP_INITIALIZATION_ERROR = (-12),
            BTPS_ERROR_DEBUG_CALLBACK_ALREADY_INSTALLED = (-13),
            BTPS_ERROR_HCI_DRIVER_ERROR = (-14),
            BTPS_ERROR_DEVICE_RESET_ERROR = (-15),
            BTPS_ERROR_HCI_RESPONSE_ERROR = (-16),
            BTPS_ERROR_HCI_TIMEOUT_ERROR = (-17),
            BTPS_ERROR_UNSUPPORTED_HCI_VERSION = (-18),
            BTPS_ERROR_UNKNOWN_SUPPORTED_FEATURES = (-19),
            BTPS_ERROR_UNKNOWN_HCI_BUFFER_SIZE = (-20),
            BTPS_ERROR_UNABLE_TO_REGISTER_EVENT_CALLBACK = (-21),
            BTPS_ERROR_UNABLE_TO_REGISTER_ACL_CALLBACK = (-22),
            BTPS_ERROR_UNABLE_TO_REGISTER_SCO_CALLBACK = (-23),
            BTPS_ERROR_SIGNALLING_MTU_EXCEEDED = (-24),
            BTPS_ERROR_UNABLE_TO_REGISTER_PSM = (-25),
            BTPS_ERROR_L2CAP_NOT_INITIALIZED = (-26),
            BTPS_ERROR_UNABLE_TO_UNREGISTER_PSM = (-27),
            BTPS_ERROR_PSM_NOT_REGISTERED = (-28),
            BTPS_ERROR_ATTEMPTING_CONNECTION_TO_DEVICE = (-29),
            BTPS_ERROR_ACCEPTING_CONNECTION_FROM_DEVICE = (-30),
            BTPS_ERROR_INVALID_FLUSH_TIMEOUT_VALUE = (-31),
            BTPS_ERROR_INVALID_STATE_FOR_CONFIG = (-32),
            BTPS_ERROR_ADDING_CID_INFORMATION = (-33),
            BTPS_ERROR_ADDING_CONNECTION_INFORMATION = (-34),
            BTPS_ERROR_ADDING_IDENTIFIER_INFORMATION = (-35),
            BTPS_ERROR_INVALID_CONNECTION_STATE = (-36),
            BTPS_ERROR_CHANNEL_NOT_IN_OPEN_STATE = (-37),
            BTPS_ERROR_INVALID_CID = (-38),
            BTPS_ERROR_WRITING_DATA_TO_DEVICE = (-39),
            BTPS_ERROR_MEMORY_ALLOCATION_ERROR = (-40),
            BTPS_ERROR_NEGOTIATED_MTU_EXCEEDED = (-41),
            BTPS_ERROR_CONECTIONLESS_MTU_EXCEEDED = (-42),
            BTPS_ERROR_CID_NOT_GROUP_CID = (-43),
            BTPS_ERROR_GROUP_MEMBER_ALREADY_EXISTS = (-44),
            BTPS_ERROR_GROUP_MEMBER_NOT_FOUND = (-45),
            BTPS_ERROR_CONNECTION_TO_DEVICE_LOST = (-46),
            BTPS_ERROR_INVALID_CID_TYPE = (-47),
            BTPS_ERROR_SDP_DATA_ELEMENT_EXPECTED = (-48),
            BTPS_ERROR_SDP_INVALID_DATA_ELEMENT_LENGTH = (-49),
            BTPS_ERROR_SDP_NOT_INITIALIZED = (-50),
            BTPS_ERROR_SDP_INVALID_DATA_ELEMENT = (-51),
            BTPS_ERROR_ADDING_SERVICE_ATTRIBUTE = (-52),
            BTPS_ERROR_DELETING_SERVICE_RECORD = (-53),
            BTPS_ERROR_EXPECTED_UUID_ENTRY = (-54),
            BTPS_ERROR_SDP_INVALID_DATA_TYPE = (-55),
            BTPS_ERROR_GAP_NOT_INITIALIZED = (-56),
            BTPS_ERROR_DEVICE_HCI_ERROR = (-57),
            BTPS_ERROR_INVALID_MODE = (-58),
            BTPS_ERROR_ADDING_CALLBACK_INFORMATION = (-59),
            BTPS_ERROR_DELETING_CALLBACK_INFORMATION = (-60),
            BTPS_ERROR_NO_CALLBACK_REGISTERED = (-61),
            BTPS_ERROR_SCO_NOT_INITIALIZED = (-62),
            BTPS_ERROR_MAX_SCO_CONNECTIONS = (-63),
            BTPS_ERROR_INTERNAL_ERROR = (-64),
            BTPS_ERROR_INSUFFICIENT_BUFFER_SPACE = (-65),
            BTPS_ERROR_INSUFFICIENT_RESOURCES = (-66),
            BTPS_ERROR_RFCOMM_NOT_INITIALIZED = (-67),
            BTPS_ERROR_RFCOMM_ADDING_SERVER_INFORMATION = (-68),
            BTPS_ERROR_RFCOMM_REMOVING_SERVER_INFORMATION = (-69),
            BTPS_ERROR_RFCOMM_UNABLE_TO_ADD_CONNECTION_INFORMATION = (-70),
            BTPS_ERROR_RFCOMM_UNABLE_TO_ADD_CHANNEL_INFORMATION = (-71),
            BTPS_ERROR_RFCOMM_UNABLE_TO_CONNECT_TO_REMOTE_DEVICE = (-72),
            BTPS_ERROR_RFCOMM_UNABLE_TO_COMMUNICATE_WITH_REMOTE_DEVICE = (-73),
            BTPS_ERROR_RFCOMM_INVALID_TEI = (-74),
            BTPS_ERROR_RFCOMM_INVALID_DLCI = (-75),
            BTPS_ERROR_RFCOMM_DISC_ALREADY_PENDING = (-76),
            BTPS_ERROR_RFCOMM_TEI_IS_DISCONNECTING = (-77),
            BTPS_ERROR_RFCOMM_CONTROL_MESSAGE_CURRENTLY_PENDING = (-78),
            BTPS_ERROR_RFCOMM_FLOW_IS_DISABLED = (-79),
            BTPS_ERROR_RFCOMM_INVALID_MAX_FRAME_SIZE = (-80),
            BTPS_ERROR_RFCOMM_COMMAND_NOT_ALLOWED = (-81),
            BTPS_ERROR_RFCOMM_ADDING_MESSAGE_INFORMATION = (-82),
            BTPS_ERROR_RFCOMM_INVALID_FLOW_STATE = (-83),
            BTPS_ERROR_RFCOMM_MAX_FRAME_SIZE_EXCEEDED = (-84),
            BTPS_ERROR_SPP_NOT_INITIALIZED = (-85),
            BTPS_ERROR_SPP_PORT_NOT_OPENED = (-86),
            BTPS_ERROR_SPP_BUFFER_FULL = (-87),
            BTPS_ERROR_OUTSTANDING_TRANSACTION = (-88),
            BTPS_ERROR_TIMER_VALUE_OUT_OF_RANGE = (-89),
            BTPS_ERROR_GOEP_NOT_INITIALIZED = (-90),
            BTPS_ERROR_GOEP_COMMAND_NOT_ALLOWED = (-91),
            BTPS_ERROR_OTP_NOT_INITIALIZED = (-92),
            BTPS_ERROR_OTP_REQUEST_OUTSTANDING = (-93),
            BTPS_ERROR_OTP_ERROR_PARSING_DATA = (-94),
            BTPS_ERROR_OTP_ALREADY_CONNECTED = (-95),
            BTPS_ERROR_OTP_NO_CONNECTION = (-96),
            BTPS_ERROR_OTP_ACTION_NOT_ALLOWED = (-97),
            BTPS_ERROR_DEVICE_NOT_CONNECTED = (-98),
            BTPS_ERROR_ACTION_NOT_ALLOWED = (-99),
            BTPS_ERROR_SPP_BUFFER_EMPTY = (-100),
            BTPS_ERROR_VS_HCI_ERROR = (-101),
            BTPS_ERROR_ALREADY_OUTSTANDING = (-102),
            BTPS_ERROR_FEATURE_NOT_AVAILABLE = (-103),
            BTPS_ERROR_LOCAL_CONTROLLER_DOES_NOT_SUPPORT_LE = (-104),
            BTPS_ERROR_SCAN_ACTIVE = (-105),
            BTPS_ERROR_SLAVE_CONNECTION_PRESENT = (-106),
            BTPS_ERROR_INVALID_DEVICE_ROLE_MODE = (-107),
            BTPS_ERROR_DEVICE_IS_SLAVE = (-108),
            BTPS_ERROR_INVALID_CONNECTION_HANDLE = (-109),
            BTPS_ERROR_READ_REMOTE_FEATURES_OUTSTANDING = (-110),
            BTPS_ERROR_CREATE_CONNECTION_OUTSTANDING = (-111),
            BTPS_ERROR_INVALID_CONNECTION_PARAMETERS = (-112),
            BTPS_ERROR_WHITE_LIST_SIZE_EXCEEDED = (-113),
            BTPS_ERROR_WHITE_LIST_IN_USE = (-114),
            BTPS_ERROR_INVALID_RANDOM_ADDRESS = (-115),
            BTPS_ERROR_RANDOM_ADDRESS_IN_USE = (-116),
            BTPS_ERROR_PAIRING_ACTIVE = (-117),
            BTPS_ERROR_PAIRING_NOT_ACTIVE = (-118),
            BTPS_ERROR_INVALID_STATE = (-119),
            BTPS_ERROR_FEATURE_NOT_CURRENTLY_ACTIVE = (-120),

            /// <summary>
            /// These profile codes sit at -1000 and below, outside the -500 to -755 range that the
            /// reply constructor converts into controller codes.
            /// </summary>
            BTHID_ERROR_INVALID_PARAMETER = (-1000),
            BTHID_ERROR_NOT_INITIALIZED = (-1001),
            BTHID_ERROR_INVALID_BLUETOOTH_STACK_ID = (-1002),
            BTHID_ERROR_INSUFFICIENT_RESOURCES = (-1004),

            /// <summary>
            /// GATT codes reuse the numeric values of the HID codes above, starting again at -1000.
            /// </summary>
            BTGATT_ERROR_INVALID_PARAMETER = (-1000),
            BTGATT_ERROR_NOT_INITIALIZED = (-1001),
            BTGATT_ERROR_CONTEXT_ALREADY_EXISTS = (-1002),
            BTGATT_ERROR_INVALID_BLUETOOTH_STACK_ID = (-1004),
            BTGATT_ERROR_INSUFFICIENT_RESOURCES = (-1005),
            BTGATT_ERROR_INVALID_RESPONSE = (-1006),
            BTGATT_ERROR_INVALID_OPERATION = (-1007),
            BTGATT_ERROR_INVALID_HANDLE_VALUE = (-1008),
            BTGATT_ERROR_INVALID_CONNECTION_ID = (-1009),
            BTGATT_ERROR_OUTSTANDING_REQUEST_EXISTS = (-1010),
            BTGATT_ERROR_INVALID_SERVICE_TABLE_FORMAT = (-1011),
            BTGATT_ERROR_INVALID_TRANSACTION_ID = (-1012),
            BTGATT_ERROR_INSUFFICIENT_HANDLES = (-1013),
        }

        /// <summary>
        /// A plain cast with no range check. A code with no matching member formats as its number,
        /// so -300 prints as -300.
        /// </summary>
        public BtpsErrorCodeEnum BtpsErrorCode
        {
            get
            {
                return (BtpsErrorCodeEnum)this.btpsErrorCode;
            }
        }

        /// <summary>
        /// Cast of the derived controller code; 0 whenever none was derived.
        /// </summary>
        public HciErrorCodes HciErrorCode
        {
            get
            {
                return (HciErrorCodes)this.hciErrorCode;
            }
        }

        public ReturnStatus ReturnStatus
        {
            get
            {
                // A reply status of Success is reported as Unknown, so this property never returns
                // Success.
                if(commandReturn.status != ReturnStatus.Success)
                {
                    return commandReturn.status;
                }
                else
                {
                    return ReturnStatus.Unknown;
                }
            }
        }

        /// <summary>
        /// The controller code is shown when one was derived, because it is more specific than the
        /// wrapping stack code. Otherwise the stack code is shown by name and number.
        /// An exception built from a message shows that message, with the stack code when one was given.
        /// </summary>
        public override string Message
        {
            get
            {
                // Message-built instance. For example, message "Open failed" with code -98 gives
                // "Open failed: Error=BTPS_ERROR_DEVICE_NOT_CONNECTED (-98)".
                if(!this.hasCommandReturn)
                {
                    return this.btpsErrorCode == 0
                        ? base.Message
                        : $"{base.Message}: Error={BtpsErrorCode} ({btpsErrorCode})";
                }
                // Reply-built instance with no controller code, which covers short replies and
                // stack code -500; the stack code is shown instead.
                if(this.hciErrorCode == 0)
                {
                    return $"BluetoothProtocolException: Status={ReturnStatus}, Error={BtpsErrorCode} ({btpsErrorCode})";
                }
                else
                {
                    // Example: stack code -502 gives controller code 2, shown with its
                    // HciErrorCodes name, or the bare number if no member matches, followed by
                    // (2).
                    return $"BluetoothProtocolException: Status={ReturnStatus}, Error={HciErrorCode} ({hciErrorCode})";
                }
                
            }
        }
    }
}
