/*
 * Event data that pairs an NlmePairConfirm result with the RTI status code reported alongside it.
 */
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class NlmePairConfirmEventArgs : System.EventArgs {
    public NlmePairConfirm PairConfirm { get; set; }

    public RtiStatusReturn.RtiStatusCode Status { get; set; }
  }
}
