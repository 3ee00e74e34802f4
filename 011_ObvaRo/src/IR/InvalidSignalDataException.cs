/*
 * An exception carrying a message and, optionally, the underlying exception that caused it.
 */
using System;

namespace ObvaRo.IR
{
    public class InvalidSignalDataException : Exception
    {
        public InvalidSignalDataException(string message) : base(message) { }

        public InvalidSignalDataException(string message, Exception innerException) : base(message, innerException) { }
    }
}
