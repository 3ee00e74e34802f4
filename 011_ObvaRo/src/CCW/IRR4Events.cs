/*
 * IDispatch callbacks for version-4 devices; dispatch IDs 1 to 3 mark RCSignalIn, LearningSignalIn
 * and IROuputsChanged for late-bound COM clients.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.CCW {
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRR4Events {
        [DispId(1)]
        void RCSignalIn(ICCWObvaRo4 sender, ISignalInEventArgs e);
        [DispId(2)]
        void LearningSignalIn(ICCWObvaRo4 sender, ISignalInEventArgs e);
        [DispId(3)]
        void IROuputsChanged(ICCWObvaRo4 sender, IIROutputChangedEventArgs e);
    }
}
