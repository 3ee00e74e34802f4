using System.Runtime.InteropServices;


namespace ObvaRo.CCW {
    /// <summary>
    /// Declaration of the event handler interface.  ISignalInEventArgs is the interface that defines the parameters.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRR3Events {
        /// <summary>
        /// DispIds are part of the COM contract, so changing them breaks late-bound clients.
        /// </summary>
        [DispId(1)]
        void RCSignalIn(ICCWObvaRo3 sender, ISignalInEventArgs e);
        [DispId(2)]
        void LearningSignalIn(ICCWObvaRo3 sender, ISignalInEventArgs e);
    }
}
