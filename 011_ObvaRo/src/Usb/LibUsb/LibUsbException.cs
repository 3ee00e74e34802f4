/*
 * Exception for libusb failures; the constructors taking a LibUsbError keep it in ErrorCode and
 * append it to the message, e.g. "Claim failed: Error LIBUSB_ERROR_IO".
 */
using System;

namespace ObvaRo.Usb.LibUsb {
    public class LibUsbException : Exception {
        public LibUsbException(LibUsbImports.LibUsbError errorCode) : 
                base($"Error {errorCode}") {
                    ErrorCode = errorCode;
        }

        public LibUsbException(string msg, LibUsbImports.LibUsbError errorCode) : 
                    base($"{msg}: Error {errorCode}") {
                    ErrorCode = errorCode;
        }

        public LibUsbException(string msg) : 
                    base(msg) {
            
                }

        public LibUsbException(string msg, Exception ex) : 
                    base(msg, ex) {
            
        }

        /// <summary>
        /// Stays at the enum's default value when the exception is built by a message-only
        /// constructor.
        /// </summary>
        public LibUsbImports.LibUsbError ErrorCode { get; }
    }
}
