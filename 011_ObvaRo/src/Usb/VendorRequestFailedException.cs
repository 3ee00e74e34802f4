using System;

namespace ObvaRo.Usb
{
    /// <summary>
    /// Raised when a USB vendor control request fails.
    /// </summary>
    public class VendorRequestFailedException : ObvaRoException
    {      
        
        /// <summary>
        /// Constructor as require, passing string up to ObvaRoException constructor that
        /// is handed this string.
        /// </summary>    
        public VendorRequestFailedException(string initMessage) : base(initMessage) {}

        /// <summary>
        /// Keeps the underlying exception as the inner exception.
        /// </summary>
        public VendorRequestFailedException(string initMessage, Exception origEx) : base(initMessage, origEx) { }


    } // VendorRequestFailedException



} // ObvaRo.Usb
