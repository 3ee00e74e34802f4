/*
 * An exception that carries only its message, passed to Exception.
 */
using System;

namespace ObvaRo.IR
{
    public class NoRepeatException : Exception
    {
        public NoRepeatException(string message) : base(message) { }
    }
}
