/*
 * Event data carrying IR output states as a bool array for IRR4Events.
 */
using System.Windows.Forms;

namespace ObvaRo.CCW {
    public interface IIROutputChangedEventArgs {
        bool[] IROutputState { get; }
    }
}
