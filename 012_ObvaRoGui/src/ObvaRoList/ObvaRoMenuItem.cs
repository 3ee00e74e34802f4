using System.Windows.Forms;

namespace ObvaRo.Gui.ObvaRoList
{
    /// <summary>
    /// Menu entry for one device, shown by the location's text; the text follows a rename.
    /// </summary>
    public class ObvaRoMenuItem : ToolStripMenuItem
    {
        public ObvaRoMenuItem(LocationInfo locationInfo) : base(locationInfo.ToString())
        {
            LocationInfo = locationInfo;
            locationInfo.NameChanged += (s, e) => Text = locationInfo.ToString();
        }

        public LocationInfo LocationInfo { get; }
    }
}
