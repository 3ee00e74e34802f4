/*
 * Adds pairing state and the discovery event to the shared target info, and gives a one-line text
 * form built from address, index and name.
 */
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.Target;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public partial class RF4CETargetInfo : TargetInfo {
    public bool IsPaired { get; set; }

    public NlmeDiscoveredEvent DiscoveryInfo { get; set; }

    public override string ToString() {
      return string.Format("RF4CETargetInfo: Address={0}, Index={1}, Name={2}", Address, Index, Name);
    }
  }
}
