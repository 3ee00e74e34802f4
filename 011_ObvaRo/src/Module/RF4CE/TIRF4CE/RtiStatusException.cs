/*
 * Exception carrying a message, an optional inner exception and a separately settable RTI status
 * code.
 */
using System;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
    public class RtiStatusException : Exception
    {
        public RtiStatusException(string message)
            : base(message)
        { }

        public RtiStatusException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Neither constructor assigns this, so callers set it after construction.
        /// </summary>
        public RtiStatusReturn.RtiStatusCode RtiStatusCode { get; set; }
    }
}
