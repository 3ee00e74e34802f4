/*
 * Exception for a failed USB vendor request, built on the project's base exception.
 */
using System;

namespace ObvaRo.USB
{
    /// <summary>
    /// Summary description for VendorRequestFailedException.
    /// </summary>
    public class VendorRequestFailedException : ObvaRoException
    {
        public VendorRequestFailedException(string initMessage) : base(initMessage) {}

        /// <summary>
        /// Keeps the underlying exception as the inner exception.
        /// </summary>
        public VendorRequestFailedException(string initMessage,Exception origEx) : base(initMessage,origEx) {}
    }
}
