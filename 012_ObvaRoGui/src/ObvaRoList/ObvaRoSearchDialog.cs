using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui.ObvaRoList
{
    /// <summary>
    /// Shown modally while the device search runs in the background; the search closes it when done.
    /// </summary>
    public class ObvaRoSearchDialog : Form
    {
        public ObvaRoSearchDialog()
        {
            Text = "ObvaRo Search";
            ClientSize = new Size(300, 72);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            Controls.Add(new Label { Location = new Point(12, 12), Size = new Size(276, 20), Text = "Searching for ObvaRo devices..." });
            Controls.Add(new ProgressBar { Location = new Point(12, 38), Size = new Size(276, 20), Style = ProgressBarStyle.Marquee });
        }
    }
}
