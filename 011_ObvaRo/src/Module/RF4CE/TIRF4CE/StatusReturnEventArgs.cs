/*
 * Event data that wraps a single RtiStatusReturn for status events.
 */
namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class StatusReturnEventArgs : System.EventArgs {
    public RtiStatusReturn RtiStatusReturn { get; set; }
  }
}
