using System;

namespace ObvaRo.Usb.Windows.LibUsbK
{
    /// <summary>
    /// LibUsbK exception class.
    /// </summary>
    public class LibUsbKException : Exception
    {
        /// <summary>
        /// Embedded constructor with error messages.
        /// </summary>
        /// <param name="message">The message to be output.</param>
        public LibUsbKException(string message) : base (message) {}

        /// <summary>
        /// Embedded constructor with exception and error messages.
        /// </summary>
        /// <param name="message">The message to be output.</param>
        /// <param name="ex">Wrapped exception.</param>
        public LibUsbKException(string message, Exception ex) : base (message, ex) {}

        /// <summary>
        /// Message.
        /// </summary>
        public override string Message => InnerException == null ? base.Message : base.Message + " " + InnerException.Message + ".";
    }
}
