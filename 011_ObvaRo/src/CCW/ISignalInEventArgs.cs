using System;
using ObvaRo.AVDeviceMngmt;

namespace ObvaRo.CCW {
    /// <summary>
    /// COM callback interface for signal in events
    /// </summary>
    public interface ISignalInEventArgs {
        /// <summary>
        /// Action says what the event reports; Exception carries a failure, if any.
        /// </summary>
        SignalEventAction Action { get; }
        CCWModulatedSignal ModulatedSignal { get; }
        System.Exception Exception { get; }
        DateTime TimeStamp { get; }
        int QueueSize { get; }
    }
}
