/*
 * Signals that two presses cannot be joined into one toggle signal.
 */
using System;

namespace ObvaRo.IR
{
    public class DifferentSignalsException : Exception
    {
        public DifferentSignalsException(string message) : base(message) { }
    }
}
