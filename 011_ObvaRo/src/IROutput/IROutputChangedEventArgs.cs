/*
 * Event data holding one OutputList, set at construction and exposed read-only.
 */
using System;
using ObvaRo.ObvaRo4;

namespace ObvaRo.IROutput;

[Serializable]
public class IROutputChangedEventArgs : EventArgs
{
    public IROutputChangedEventArgs(OutputList outputList) { EnabledIROutputs = outputList; }
    public OutputList EnabledIROutputs { get; }
}
