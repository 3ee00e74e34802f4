using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.IR;

namespace ObvaRo.Gui.SignalTree
{
    /// <summary>
    /// Takes a signal as Pronto hex words. OK is refused, with a message, while the text is not a
    /// Pronto code of a learned signal.
    /// </summary>
    public class ProntoDataEntryDialog : Form
    {
        private readonly TextBox prontoTextBox;
        private ProntoModulatedSignal prontoSignal;

        public ProntoDataEntryDialog()
        {
            Text = "Pronto Data Entry";
            ClientSize = new Size(420, 220);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            prontoTextBox = new TextBox
            {
                Location = new Point(12, 30), Size = new Size(396, 146), Multiline = true, ScrollBars = ScrollBars.Vertical,
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
            };
            var okButton = new Button
            {
                Location = new Point(252, 186), Text = "OK", DialogResult = DialogResult.OK,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            var cancelButton = new Button
            {
                Location = new Point(333, 186), Text = "Cancel", DialogResult = DialogResult.Cancel,
                Anchor = AnchorStyles.Bottom | AnchorStyles.Right
            };
            okButton.Click += OkButtonClick;
            Controls.AddRange(new Control[]
            {
                new Label { Location = new Point(12, 9), AutoSize = true, Text = "Pronto data (hex words):" },
                prontoTextBox, okButton, cancelButton
            });
            CancelButton = cancelButton;
        }

        public ProntoModulatedSignal ProntoSignal
        {
            get { return prontoSignal; }
            set
            {
                prontoSignal = value;
                prontoTextBox.Text = ToProntoCode(value);
            }
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            try
            {
                prontoSignal = new ProntoModulatedSignal(prontoTextBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Invalid Pronto Data", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>
        /// The Pronto code of a signal (type 0000, or 0100 without carrier): the main signal is the
        /// part sent once and the repeat part (the main signal again when there is none) is sent
        /// while the button is held, closed by the pause between signals and the repeat pause (where
        /// the signal has one).
        /// </summary>
        internal static string ToProntoCode(ModulatedSignal sig)
        {
            // Pronto counts in carrier periods of word × 0.241246 us; without a carrier 38 kHz is used.
            int carrierWord = (int)Math.Round(1e6 / ((sig.ModulationFreq > 0 ? sig.ModulationFreq : 38000) * 0.241246));
            double periodMs = carrierWord * 0.241246 / 1000.0;
            int[] ToCounts(byte[] part, double pause) => part.Select(i => sig.Lengths[i]).Concat(new[] { pause })
                .Select(ms => Math.Max(1, (int)Math.Round(ms / periodMs))).ToArray();

            int[] once = ToCounts(sig.MainSignal, sig.IntraSigPause);
            int[] repeat = sig.NoRepeats > 0 ? ToCounts(sig.RepeatSignal.Length > 0 ? sig.RepeatSignal : sig.MainSignal,
                sig.RepeatPause > 0 ? sig.RepeatPause : sig.IntraSigPause) : new int[0];
            var words = new[] { sig.ModulationFreq > 0 ? 0x0000 : 0x0100, carrierWord, once.Length / 2, repeat.Length / 2 }
                .Concat(once).Concat(repeat);
            return string.Join(" ", words.Select(w => w.ToString("X4")));
        }
    }
}
