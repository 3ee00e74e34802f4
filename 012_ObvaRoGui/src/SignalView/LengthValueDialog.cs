/*
 * A fixed-size modal form that asks for one length in milliseconds, entered in a NumericUpDown
 * with three decimal places and a range of 0 to 100000. The caller sets LengthValue to fill in a
 * starting value, shows the form, and after OK reads LengthValue back. The lengthIndex and edit
 * arguments only shape the title text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.Gui.SignalView
{
    /// <summary>
    /// Asks for one length value of a signal, in ms, shown to three places as in the length list.
    /// </summary>
    public class LengthValueDialog : Form
    {
        private readonly NumericUpDown valueUpDown;

        public LengthValueDialog(int lengthIndex, bool edit)
        {
            // For example, lengthIndex 2 with edit true gives the title "Edit Length Value 2", and
            // with edit false it gives "Add Length Value 2".
            Text = (edit ? "Edit" : "Add") + " Length Value " + lengthIndex;
            ClientSize = new Size(260, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            valueUpDown = new NumericUpDown
            {
                Location = new Point(110, 12), Size = new Size(138, 20), DecimalPlaces = 3,
                Increment = 0.001m, Maximum = 100000m
            };
            var okButton = new Button { Location = new Point(92, 46), Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Location = new Point(173, 46), Text = "Cancel", DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[]
            {
                new Label { Location = new Point(12, 14), Size = new Size(95, 20), Text = "Length (ms):" },
                valueUpDown, okButton, cancelButton
            });
            // Enter presses OK and Esc presses Cancel, and each closes the form with that button's
            // DialogResult.
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public double LengthValue
        {
            get { return (double)valueUpDown.Value; }
            // The double is converted to decimal. NumericUpDown throws ArgumentOutOfRangeException
            // when the value falls outside its range, so a negative value or one above 100000
            // fails here.
            set { valueUpDown.Value = (decimal)value; }
        }
    }
}
