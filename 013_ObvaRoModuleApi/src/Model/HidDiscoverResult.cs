/*
 * Discovery result adding HidInfo, a nullable value that may be absent.
 */
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.HidProfile;

namespace ObvaRo.ModuleApi.Model
{
    public class HidDiscoverResult : DiscoverResult
    {
        public HidInfo? HidInfo { get; set; }
    }
}
