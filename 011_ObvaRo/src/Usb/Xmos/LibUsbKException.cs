/*
 * Exception for libusbK failures that records the calling thread's last Win32 error and, when that
 * code is 5, appends an access-denied hint to the given message.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.USB.Xmos {
    /// <summary>
    /// LibUsbK Exception type.
    /// </summary>
    public class LibUsbKException : Exception {
        public LibUsbKException(string message, Exception ex) : base(CreateMessage(message), ex) {
            // Read in the constructor body, after CreateMessage has already read the same
            // last-error value for the message text.
            Win32ErrorCode = Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Win32 error code returned.
        /// </summary>
        public int Win32ErrorCode { get; private set; }

        private static string CreateMessage(string origMessage) {
            int error = Marshal.GetLastWin32Error();
            string sugg = "";
            if (error == 5)
                sugg = "Access denied - may be in use by another application.";
            return string.Format("{0} {1}", origMessage, sugg);
        }
    }
}
