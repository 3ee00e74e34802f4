/*
 * Builds one label and number box for each capture parameter of the IObvaRo3 and reads each
 * current value once, in the constructor. The boxes go top to bottom through the shared row
 * counter, so the order of the AddRow calls sets the layout. The OK click handler copies every box
 * back to the device before the modal dialog ends; Cancel writes nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.ObvaRo3;

namespace ObvaRo.Gui
{
    /// <summary>
    /// Shows the IR signal capture parameters read from a connected device; OK writes them all back.
    /// </summary>
    public class Rr3CaptureParamsDialog : Form
    {
        private readonly IObvaRo3 obvaRo3;
        private readonly NumericUpDown maxNumLengths, minPauseSize, endOfSignalTimeout, lengthDelta, modFreqPeriods;
        /// <summary>
        /// Counts the rows added so far; AddRow reads and increments it.
        /// </summary>
        private int row;

        public Rr3CaptureParamsDialog(IObvaRo3 obvaRo3)
        {
            this.obvaRo3 = obvaRo3;
            Text = "Signal Capture Parameters";
            ClientSize = new Size(300, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            maxNumLengths = AddRow("Max. number of lengths:", obvaRo3.MaxNumLengths, 0);
            minPauseSize = AddRow("Min. pause size (ms):", obvaRo3.MinPauseSize, 2);
            endOfSignalTimeout = AddRow("End of signal timeout (ms):", obvaRo3.EndOfSignalTimeout, 2);
            lengthDelta = AddRow("Length measurement delta:", obvaRo3.LengthMeasurementDelta, 0);
            modFreqPeriods = AddRow("Carrier periods to measure:", obvaRo3.ModFreqPeriodsToMeasure, 0);
            var okButton = new Button { Text = "OK", Location = new Point(132, 166), DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", Location = new Point(213, 166), DialogResult = DialogResult.Cancel };
            okButton.Click += OkButtonClick;
            Controls.AddRange(new Control[] { okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        private NumericUpDown AddRow(string label, double value, int decimals)
        {
            // Rows are 30 pixels apart. For example, row 0 is at y 12 and row 4 at y 132, which
            // stays above the buttons at 166.
            int y = 12 + 30 * row++;
            var box = new NumericUpDown { Location = new Point(180, y), Width = 108, DecimalPlaces = decimals, Maximum = 100000 };
            // NumericUpDown throws for a value outside Minimum (0 by default) to Maximum, so the
            // device value is clamped first. For example, -5 shows as 0 and 250000 shows as
            // 100000.
            box.Value = Math.Min(box.Maximum, Math.Max(box.Minimum, (decimal)value));
            // The 3-pixel offset lines the label text up with the text in the box.
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 3), AutoSize = true });
            Controls.Add(box);
            return box;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // The integer parameters use boxes with 0 decimals, so the casts take whole numbers.
            obvaRo3.MaxNumLengths = (int)maxNumLengths.Value;
            obvaRo3.MinPauseSize = (double)minPauseSize.Value;
            obvaRo3.EndOfSignalTimeout = (double)endOfSignalTimeout.Value;
            obvaRo3.LengthMeasurementDelta = (int)lengthDelta.Value;
            obvaRo3.ModFreqPeriodsToMeasure = (int)modFreqPeriods.Value;
        }
    }
}
