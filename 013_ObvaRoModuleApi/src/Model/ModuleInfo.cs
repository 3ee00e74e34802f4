/*
 * Pairs a module serial number with its target list, which starts empty rather than null.
 */
using System.Collections.Generic;
using ObvaRo.ModuleApi.Module.Target;

namespace ObvaRo.ModuleApi.Model
{
    public class ModuleInfo
    {
        public ModuleInfo()
        {
            TargetList = new List<TargetInfo>();
        }

        public int SerialNumber { get; set; }

        public IList<TargetInfo> TargetList { get; set; }
    }
}
