/*
 * Shows one toggle button per IR output, coloured by level, and a level trackbar for the picked
 * output. Clicking an LED or moving the trackbar only raises SingleIrOutputChanged with the port
 * and power. The view's own state comes back only through OnIrOutputsChanged, which rebuilds
 * portState and repaints the LEDs. The updating flag and the detached trackbar handler keep those
 * refreshes from being reported as user changes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ObvaRo.ObvaRo4;
using IROutputChangedEventArgs = ObvaRo.IROutput.IROutputChangedEventArgs;

namespace ObvaRo.Gui.ObvaRo4
{
    /// <summary>
    /// Output view of the ObvaRo4 network box models before the MKIV: one LED per output. Checking an LED turns the output on at
    /// the Low level and picks it for the trackbar (MKIII only), which sets its level; unchecking turns it off. Changes
    /// are only raised through SingleIrOutputChanged; the LEDs are set again when OnIrOutputsChanged arrives.
    /// </summary>
    public class LEDView : UserControl
    {
        public event EventHandler SingleIrOutputChanged;
        private readonly CheckBox[] leds = new CheckBox[IROutputGroup.NO_OUTPUTS];
        /// <summary>
        /// Range 0 to 100. The trackbar is disabled until a port is picked, so it can't send a
        /// level to no port.
        /// </summary>
        private readonly NoFocusTrackBar tbOpPower = new NoFocusTrackBar
        {
            Location = new Point(0, 30), Size = new Size(209, 26), Maximum = 100, TickFrequency = 10, Enabled = false
        };
        /// <summary>
        /// Outputs with a level above 0 from the last OnIrOutputsChanged; the trackbar reads a
        /// port's level from here.
        /// </summary>
        private OutputList portState = new OutputList();
        private int? currentPort;
        private bool updating;

        public LEDView()
        {
            for (int i = 0; i < leds.Length; i++)
            {
                int port = i + 1;
                leds[i] = new CheckBox
                {
                    Appearance = Appearance.Button, Location = new Point(i * 13, 2), Size = new Size(12, 24), Text = port.ToString(),
                    Font = new Font(Font.FontFamily, 5), TextAlign = ContentAlignment.BottomCenter, FlatStyle = FlatStyle.Flat
                };
                leds[i].CheckedChanged += (s, e) => LedCheckedChanged(port);
                // A right-click picks the port for the trackbar without switching the output on or
                // off.
                leds[i].MouseUp += (s, e) => { if (e.Button == MouseButtons.Right) SelectPort(port); };
                Controls.Add(leds[i]);
            }
            tbOpPower.ValueChanged += TbOpPowerValueChanged;
            Controls.Add(tbOpPower);
        }

        public LocationInfo.ObvaRoType RR4Type { get; set; }

        public void HideTrackbar()
        {
            tbOpPower.Visible = false;
        }

        public void DisableTrackbar()
        {
            currentPort = null;
            SetTrackbar(0);
            tbOpPower.Enabled = false;
        }

        public void OnIrOutputsChanged(object sender, EventArgs e)
        {
            if (!(e is IROutputChangedEventArgs args)) return;
            portState = new OutputList(args.EnabledIROutputs.Where(op => op.PowerLevel > 0));
            updating = true;
            for (int i = 0; i < leds.Length; i++)
            {
                var op = portState.FirstOrDefault(p => p.PortNumber == i + 1);
                leds[i].Checked = op != null;
                // Outputs that are off show dark red. Outputs that are on run from red-orange to
                // yellow by level: green is 80 + level * 175 / 100, so 1 gives 81, 50 gives 167
                // and 100 gives 255.
                leds[i].BackColor = op == null ? Color.DarkRed : Color.FromArgb(255, 80 + op.PowerLevel * 175 / 100, 0);
            }
            updating = false;
        }

        private void LedCheckedChanged(int port)
        {
            // Set while OnIrOutputsChanged repaints, so the changes it makes are not sent back as
            // user clicks.
            if (updating) return;
            int power = leds[port - 1].Checked ? IROutputGroup.OutputPowerToInt(OutputPower.LOW) : 0;
            OnSetOutputPower(port, power);
            // Switching an LED on picks it for the trackbar. Switching off the picked port resets
            // and disables the trackbar.
            if (power > 0) SelectPort(port);
            else if (port == currentPort) DisableTrackbar();
        }

        private void SelectPort(int port)
        {
            currentPort = port;
            SetTrackbar(portState.FirstOrDefault(p => p.PortNumber == port)?.PowerLevel ?? 0);
            tbOpPower.Enabled = true;
        }

        private void SetTrackbar(int power)
        {
            // The handler is detached so that showing a port's level is not sent back as a change.
            // Values above 100 are clamped.
            tbOpPower.ValueChanged -= TbOpPowerValueChanged;
            tbOpPower.Value = Math.Min(power, tbOpPower.Maximum);
            tbOpPower.ValueChanged += TbOpPowerValueChanged;
        }

        private void TbOpPowerValueChanged(object sender, EventArgs e)
        {
            if (currentPort != null) OnSetOutputPower((int)currentPort, tbOpPower.Value);
        }

        private void OnSetOutputPower(int port, int power)
        {
            // MKIII devices get MKIIIOutputPort data; every other type gets the plain port and
            // power pair.
            SingleIrOutputChanged?.Invoke(this, LocationInfo.IsMKIII(RR4Type)
                ? new MKIIILedOpChangedEventArgs(new MKIIIOutputPort(port, power))
                : (EventArgs)new MKIILedOpChangedEventArgs(port, power));
        }

        public class MKIILedOpChangedEventArgs : EventArgs
        {
            public MKIILedOpChangedEventArgs(int selectedPort, int outputPower)
            {
                SelectedPort = selectedPort;
                OutputPower = outputPower;
            }

            public int SelectedPort { get; }
            public int OutputPower { get; }
        }

        public class MKIIILedOpChangedEventArgs : EventArgs
        {
            public MKIIILedOpChangedEventArgs(MKIIIOutputPort mkIIIOutputPort)
            {
                MKIIIOutputPort = mkIIIOutputPort;
            }

            public MKIIIOutputPort MKIIIOutputPort { get; }
        }
    }
}
