/*
 * A WPF menu item bound to a LocationInfo, whose header shows the location's ToString text. The
 * header is set in the constructor and refreshed each time LocationInfo is assigned, so changes
 * inside the same location object do not update it.
 */
using System.Windows.Controls;
using ObvaRo.ObvaRo4;

namespace ObvaRo.Scheduler
{
    public class ObvaRoWpfMenuItem : System.Windows.Controls.MenuItem
    {
        protected LocationInfo locInfo;

        public ObvaRoWpfMenuItem(LocationInfo initLocInfo)
        {
            this.locInfo = initLocInfo;
            this.Header = this.locInfo.ToString();
        }

        public LocationInfo LocationInfo
        {
            get
            {
                return this.locInfo;
            }
            set
            {
                this.locInfo = value;
                this.Header = this.locInfo.ToString();
            }
        }
    }
}
