/*
 * Names the one-byte RCN status found in the first byte of replies and notifications, and turns
 * any non-success status into an exception.
 */
using System;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn
{
    public class RcnStatusReturn
    {
        public enum RcnStatusCode: byte
        {
            RCN_SUCCESS = 0x00,

            RCN_ERROR_INVALID_INDEX=0xf9,
            RCN_ERROR_INVALID_PARAMETER = 0xe8,
            RCN_ERROR_UNSUPPORTED_ATTRIBUTE = 0xf4,
            RCN_ERROR_NO_ORG_CAPACITY = 0xb0,
            RCN_ERROR_NO_REC_CAPACITY = 0xb1,
            RCN_ERROR_NO_PAIRING = 0xb2,
            RCN_ERROR_NO_RESPONSE = 0xb3,
            RCN_ERROR_NOT_PERMITTED = 0xb4,
            RCN_ERROR_DUPLICATE_PAIRING = 0xb5,
            RCN_ERROR_FRAME_COUNTER_EXPIRED = 0xb6,
            RCN_ERROR_DISCOVERY_ERROR = 0xb7,
            RCN_ERROR_DISCOVERY_TIMEOUT = 0xb8,
            RCN_ERROR_SECURITY_TIMEOUT = 0xb9,
            RCN_ERROR_SECURITY_FAILURE = 0xba,
            RCN_ERROR_NO_SECURITY_KEY = 0xbd,
            RCN_ERROR_OUT_OF_MEMORY = 0xbe,
            RCN_ERROR_COMMUNICATION = 0xbf,
            RCN_DISCOVERY_ABORT = 0xc0,
        };

        /// <summary>
        /// Throws System.Exception for every code other than RCN_SUCCESS, naming the operation and
        /// status. For example, 0xb3 from RcnNlmeStart() gives "RcnNlmeStart() failed:
        /// RCN_ERROR_NO_RESPONSE". A byte that is not in the enum prints as its decimal number.
        /// </summary>
        public static void CheckReturnStatus(RcnStatusCode statusCode, string operation)
        {
            if (statusCode != RcnStatusCode.RCN_SUCCESS)
            {
                throw new Exception($"{operation} failed: {statusCode}");
            }
        }

    }
}
