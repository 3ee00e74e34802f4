using System;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;

namespace ObvaRo.ObvaRo4
{
    /// <summary>
    /// Called when an async IR output finishes.
    /// </summary>
    public delegate void IROutputAsyncCallback(IROutputAsyncResult asyncResult);

    public interface IObvaRo4 : IObvaRo3
    {
        event EventHandler<IROutputChangedEventArgs> IROutputsChanged;
        event EventHandler<ConnStateChangedEventArgs> ConnStateChanged;

        /// <summary>
        /// LockRR4 and ReleaseRR4 must be called in pairs around exclusive use of the device.
        /// </summary>
        void LockRR4();
        void ReleaseRR4();
        /// <summary>
        /// Declared again with new, which hides the IObvaRo members of the same name; a class may
        /// implement them apart.
        /// </summary>
        new void Connect();
        new void Disconnect();
        /// <summary>
        /// Sets the drive level for one output; DisableIROutput turns it off.
        /// </summary>
        void EnableIROutput(int output, int power);
        void DisableIROutput(int output);
        void SetAllIROutputsEnabled(bool onOff);
        OutputList EnabledIROutputs { get; set; }
        int NumIROutputs { get; }
    }
}
