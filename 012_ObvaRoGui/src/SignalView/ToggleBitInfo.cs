/*
 * Plain data holder for a toggled flag and two integer values, ToggleOff and ToggleOn.
 */
namespace ObvaRo.Gui.SignalView
{
    internal class ToggleBitInfo
    {
        public bool IsToggled { get; set; }
        public int ToggleOff { get; set; }
        public int ToggleOn { get; set; }
    }
}
