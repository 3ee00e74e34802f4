/*
 * Defines the byte-valued status codes the RTI stack reports, grouped under general, RF4CE, OSAL,
 * MAC and TI API headings, and maps them to readable messages through a static switch. The class
 * also carries one status result with a destination index, device type and raw value, which
 * StatusReturnEventArgs wraps for events. The message lookup needs no instance, so callers can
 * pass any code, named or not.
 */
namespace ObvaRo.Module.RF4CE.TIRF4CE {
  /// <summary>
  /// An instance bundles one returned status with its index, device type and payload. The nested
  /// enum and StatusCodeMessage can be used on their own.
  /// </summary>
  public class RtiStatusReturn {
    /// <summary>
    /// This enum defines the possible status return codes for the RTI.
    /// See RtiStatusReturn.StatusCodeMessage for enum to string conversion.
    /// </summary>
    public enum RtiStatusCode : byte {
      // General RTI SW status messages
      RTI_SUCCESS = 0x00, // API Related
      RTI_ERROR_INVALID_INDEX = 0xF9, // Returned upon NlmeDisableRequest or NlmeSetRequest
      RTI_ERROR_INVALID_PARAMETER = 0xE8, // API Related

      // --------- RF4CE status codes ---------
      RTI_ERROR_UNSUPPORTED_ATTRIBUTE = 0xF4, // API Related
      /// <summary>
      /// This block spans 0xB0 to 0xBF, but 0xBE within that range is listed under the OSAL
      /// heading. The hex value alone therefore does not tell which heading a code belongs to.
      /// </summary>
      RTI_ERROR_NO_ORG_CAPACITY = 0xB0, // NlmeDiscoveryRequest
      RTI_ERROR_NO_REC_CAPACITY = 0xB1, // NlmeDiscoveryRequest
      RTI_ERROR_NO_PAIRING_INDEX = 0xB2,
      RTI_ERROR_NO_RESPONSE = 0xB3, // NlmeDiscoveryRequest
      RTI_ERROR_NOT_PERMITTED = 0xB4,
      /// <summary>
      /// Unlike its neighbours this member has an RCN prefix. StatusCodeMessage gives it, and
      /// RCN_ERROR_COMMUNICATION, short RCN-labelled texts.
      /// </summary>
      RCN_ERROR_DUPLICATE_PAIRING = 0xB5,
      RTI_ERROR_FRAME_COUNTER_EXPIRED = 0xB6,
      RTI_ERROR_DISCOVERY_ERROR = 0xB7, // NlmeDiscoveryRequest
      RTI_ERROR_DISCOVERY_TIMEOUT = 0xB8, // NlmeDiscoveryRequest
      RTI_ERROR_SECURITY_TIMEOUT = 0xB9, // NlmePairRequest
      RTI_ERROR_SECURITY_FAILURE = 0xBA, // NlmePairRequest
      RTI_ERROR_NO_SECURITY_KEY = 0xBD, // NlmeStartPairingRequest
      RCN_ERROR_COMMUNICATION = 0xBF,

      // --------- OSAL return status codes ---------
      RTI_ERROR_OUT_OF_MEMORY = 0xBE,
      /// <summary>
      /// The OSAL codes sit in 0x08–0x0C, where no member has the value 0x0B. A byte of 0x0B cast
      /// to this enum therefore gets "Unknown" from StatusCodeMessage.
      /// </summary>
      RTI_ERROR_OSAL_NO_TIMER_AVAIL = 0x08,
      RTI_ERROR_OSAL_NV_OPER_FAILED = 0x0A,
      RTI_ERROR_OSAL_NV_ITEM_UNINIT = 0x09,
      RTI_ERROR_OSAL_NV_BAD_ITEM_LEN = 0x0C,

      // --------- Mac status codes ---------
      RTI_ERROR_MAC_TRANSACTION_EXPIRED = 0xF0,
      /// <summary>
      /// The MAC codes fall in two ranges, 0x18–0x1A and 0xE0–0xFC, and are not listed in numeric
      /// order. Check the whole enum for clashes before adding a value.
      /// </summary>
      RTI_ERROR_MAC_TRANSACTION_OVERFLOW = 0xF1,
      RTI_ERROR_MAC_NO_RESOURCES = 0x1A,
      RTI_ERROR_MAC_UNSUPPORTED = 0x18,
      RTI_ERROR_MAC_BAD_STATE = 0x19,
      RTI_ERROR_MAC_CHANNEL_ACCESS_FAILURE = 0xE1,
      RTI_ERROR_MAC_NO_ACK = 0xE9,
      RTI_ERROR_MAC_BEACON_LOST = 0xE0,
      RTI_ERROR_MAC_PAN_ID_CONFLICT = 0xEE,
      RTI_ERROR_MAC_SCAN_IN_PROGRESS = 0xFC,

      // --------- TI API defined status codes ------------
      RTI_ERROR_UNKNOWN_STATUS_RETURNED = 0x20,
      /// <summary>
      /// The codes under the TI API heading use 0x20–0x24 and 0x50–0x52. RTI_ERROR_PAIR_COMPLETE
      /// has an error prefix, but its message describes a pairing that has already finished and so
      /// cannot be aborted.
      /// </summary>
      RTI_ERROR_FAILED_TO_DISCOVER = 0x21,
      RTI_ERROR_FAILED_TO_PAIR = 0x22,
      RTI_ERROR_ALLOW_PAIRING_TIMEOUT = 0x23,
      RTI_ERROR_PAIR_COMPLETE = 0x24,
      RTI_ERROR_FAILED_TO_CONFIGURE_ZRC = 0x50,
      RTI_ERROR_FAILED_TO_CONFIGURE_ZID = 0x51,
      RTI_ERROR_FAILED_TO_CONFIGURE_Z3D = 0x52,
      /// <summary>
      /// 0xFF is the highest byte value. Its message ties it to a synchronous request over the
      /// inter-processor interface that timed out.
      /// </summary>
      RTI_ERROR_SYNCHRONOUS_NPI_TIMEOUT = 0xFF
    }

    /// <summary>
    /// Returns fixed English text for each code through one switch. The cases follow neither the
    /// enum's order nor numeric order, so a new member's case can go anywhere, but one without a
    /// case silently falls back to the default text. Because the parameter is the byte-backed enum,
    /// any byte cast to it is accepted and no exception is thrown.
    /// </summary>
    public static string StatusCodeMessage(RtiStatusCode statusCode) {
      switch (statusCode) {
        // General RTI SW status messages
        case RtiStatusCode.RTI_SUCCESS:
          return "SUCCESS.";

        case RtiStatusCode.RTI_ERROR_INVALID_INDEX:
          return "An invalid pairing table index was passed as a parameter.";

        case RtiStatusCode.RTI_ERROR_INVALID_PARAMETER:
          return "An invalid parameter was passed to an API call.";

        case RtiStatusCode.RTI_ERROR_UNSUPPORTED_ATTRIBUTE:
          return "An item identifier to access a table attribute was invalid.";

        case RtiStatusCode.RTI_ERROR_NO_ORG_CAPACITY:
          return "A pairing operation required additional pairing table space, but the pairing table of the pairing originator is full.";

        case RtiStatusCode.RTI_ERROR_NO_REC_CAPACITY:
          return "A pairing operation required additional pairing table space, but the pairing table of the pairing recipient is full.";

        case RtiStatusCode.RTI_ERROR_NO_RESPONSE:
          return "A request to pair timed out.";

        case RtiStatusCode.RTI_ERROR_NOT_PERMITTED:
          return "An attempt was made to pair when the RTI stack was not ready to perform a discovery/pair operation.";

        case RtiStatusCode.RTI_ERROR_FRAME_COUNTER_EXPIRED:
          return "Frame counter has reached its maximum value.";

        case RtiStatusCode.RTI_ERROR_DISCOVERY_ERROR:
          return "Failed pairing because more than one target device have been discovered.";

        case RtiStatusCode.RTI_ERROR_DISCOVERY_TIMEOUT:
          return "Failed pairing as no target device has been discovered.";

        case RtiStatusCode.RTI_ERROR_SECURITY_TIMEOUT:
          return "Failed pairing as security key exchange timed out.";

        case RtiStatusCode.RTI_ERROR_SECURITY_FAILURE:
          return "Failed pairing as security key verification failed.";

        case RtiStatusCode.RTI_ERROR_NO_SECURITY_KEY:
          return "Requested encryption while no security key is setup.";

        case RtiStatusCode.RTI_ERROR_OUT_OF_MEMORY:
          return "The operation requested required a memory resource that is not available.";

        case RtiStatusCode.RTI_ERROR_ALLOW_PAIRING_TIMEOUT:
          return "A timeout occurred before a pairing operation took place.";

        case RtiStatusCode.RTI_ERROR_UNKNOWN_STATUS_RETURNED:
          return "A status from one of the RTI’s subsystems returned a status that currently is not mapped to a RTI status.";

        // ------------------ OSAL Error codes ------------------------ //
        case RtiStatusCode.RTI_ERROR_OSAL_NO_TIMER_AVAIL:
          return "The operation requested required an OS timer resource that is not available.";

        case RtiStatusCode.RTI_ERROR_OSAL_NV_OPER_FAILED:
          return "The operation requested required access to OS NV memory, which failed.";

        case RtiStatusCode.RTI_ERROR_OSAL_NV_ITEM_UNINIT:
          return "The operation requested required access to an OS NV memory item that has not been previously initialized.";

        case RtiStatusCode.RTI_ERROR_OSAL_NV_BAD_ITEM_LEN:
          return "The operation requested required access to an OS NV memory item using an invalid length.";

        // ------------------ MAC Error codes ------------------------ //
        case RtiStatusCode.RTI_ERROR_MAC_TRANSACTION_EXPIRED:
          return "The operation requested required a MAC transaction which timed out.";

        case RtiStatusCode.RTI_ERROR_MAC_TRANSACTION_OVERFLOW:
          return "The operation requested required a MAC transaction that failed because a data queue was already full.";

        case RtiStatusCode.RTI_ERROR_MAC_NO_RESOURCES:
          return "The operation requested required a MAC resource that is unavailable.";

        case RtiStatusCode.RTI_ERROR_MAC_BAD_STATE:
          return "The operation requested required a MAC operation that failed because it was received in a state that was not allowed.";

        case RtiStatusCode.RTI_ERROR_MAC_CHANNEL_ACCESS_FAILURE:
          return "The operation requested required a MAC operation that failed because of activity on the channel.";

        case RtiStatusCode.RTI_ERROR_MAC_NO_ACK:
          return "The operation requested required a MAC operation that failed because no acknowledgement was received.";

        case RtiStatusCode.RTI_ERROR_MAC_BEACON_LOST:
          return "The operation requested required a MAC operation that failed because the beacon was lost following a synchronization request.";

        case RtiStatusCode.RTI_ERROR_MAC_PAN_ID_CONFLICT:
          return "The operation requested required a MAC operation that failed because a PAN identifier conflict was detected.";

        case RtiStatusCode.RTI_ERROR_MAC_SCAN_IN_PROGRESS:
          return "The operation requested required a MAC scan operation that failed because a scan was already in progress.";

        case RtiStatusCode.RTI_ERROR_FAILED_TO_DISCOVER:
          return "The RTI stack failed discovery, as part of API pair request.";

        case RtiStatusCode.RTI_ERROR_FAILED_TO_PAIR:
          return "The RTI stack discovered, but failed to pair a target.";

        case RtiStatusCode.RTI_ERROR_PAIR_COMPLETE:
          return "Pairing process already completed and hence cannot be aborted.";

        case RtiStatusCode.RTI_ERROR_FAILED_TO_CONFIGURE_ZRC:
          return "The configuration phase following the pairing process failed at the ZRC profile.";

        case RtiStatusCode.RTI_ERROR_FAILED_TO_CONFIGURE_ZID:
          return "The configuration phase following the pairing process failed at the ZID profile.";

        case RtiStatusCode.RTI_ERROR_NO_PAIRING_INDEX:
          return "The pairing table reference passed was not valid.";

        case RtiStatusCode.RTI_ERROR_SYNCHRONOUS_NPI_TIMEOUT:
          return "The synchronous request via the inter-processor interface timed out";

        case RtiStatusCode.RCN_ERROR_DUPLICATE_PAIRING:
          return "RCN error - duplicate pairing.";

        case RtiStatusCode.RCN_ERROR_COMMUNICATION:
          return "RCN communication error.";
      }
      // Reached by every value that has no case, such as a cast byte naming no member. The caller
      // gets the literal "Unknown" rather than an exception.
      return "Unknown";
    }

    /// <summary>
    /// On a new instance this defaults to RTI_SUCCESS, since that member has the enum's zero value.
    /// </summary>
    public RtiStatusCode Status { get; set; }

    /// <summary>
    /// DestIndex and DeviceType are plain ints that default to 0. Nothing here restricts their
    /// range or links them to ConfigTable.RtiDeviceType.
    /// </summary>
    public int DestIndex { get; set; }

    public int DeviceType { get; set; }

    /// <summary>
    /// Stays null until set, because no initializer assigns it.
    /// </summary>
    public byte[] Value { get; set; }
  }
}
