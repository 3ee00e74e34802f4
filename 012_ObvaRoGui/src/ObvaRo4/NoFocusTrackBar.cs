using System.Windows.Forms;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>
    /// A track bar that draws no focus rectangle.
    /// </summary>
    public class NoFocusTrackBar : TrackBar
    {
        protected override bool ShowFocusCues => false;
    }
}
