/*
 * Extends the generic target record with RF4CE pairing status and the discovery event that found
 * the target; ToString prints only the inherited address, index and name.
 */
using System;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using ObvaRo.ModuleApi.Module.Target;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    public class RF4CETargetInfo : TargetInfo
    {
        public bool IsPaired { get; set; }
        public NlmeDiscoveredEvent DiscoveryInfo { get; set; }

        public override string ToString()
        {
            return $"RF4CETargetInfo: Address={Address}, Index={Index}, Name={Name}";
        }
    }
}
