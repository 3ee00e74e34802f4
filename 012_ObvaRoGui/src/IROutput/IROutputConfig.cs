using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using ObvaRo.Gui.ObvaRo4;
using ObvaRo.Gui.ObvaRoX;
using ObvaRo.ObvaRo4;
using IROutputChangedEventArgs = ObvaRo.IROutput.IROutputChangedEventArgs;

namespace ObvaRo.Gui.IROutput
{
    /// <summary>
    /// Modeless IR output configuration of an ObvaRo4 network box or ObvaRo-X, with the output view SetOutputsDialog picks for the
    /// device type. Each output changed in the view is set on the device at once, and the view then shows the outputs
    /// read back from the device. The device is connected while the dialog is open.
    /// </summary>
    public class IROutputConfig : Form
    {
        private readonly IObvaRo4 rr4;

        private event EventHandler IrOutputsChanged;

        public IROutputConfig(IObvaRo4 rr4)
        {
            this.rr4 = rr4;
            LocationInfo.ObvaRoType rrType = rr4.LocationInformation.RRType;
            Text = "IR Output Configuration - " + rr4.LocationInformation;
            ClientSize = new Size(390, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            if (LocationInfo.IsObvaRo4(rrType) && LocationInfo.IsMKIV(rrType))
            {
                var panel = new PowerLevelDisplayPanel { Location = new Point(8, 8), Size = new Size(367, 85) };
                Controls.Add(panel);
                IrOutputsChanged += panel.OnIrOutputsChanged;
                panel.SingleIrOutputChanged += (s, e) => SetOutput(((PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs)e).MKIVOutputPort);
            }
            else if (LocationInfo.IsObvaRo4(rrType))
            {
                var ledView = new LEDView { RR4Type = rrType, Location = new Point(90, 20), Size = new Size(209, 56) };
                if (!LocationInfo.IsMKIII(rrType)) ledView.HideTrackbar();
                Controls.Add(ledView);
                IrOutputsChanged += ledView.OnIrOutputsChanged;
                ledView.SingleIrOutputChanged += (s, e) => SetOutput(e is LEDView.MKIIILedOpChangedEventArgs mkIII
                    ? new OutputPort(mkIII.MKIIIOutputPort.PortNumber, mkIII.MKIIIOutputPort.PowerLevel)
                    : new OutputPort(((LEDView.MKIILedOpChangedEventArgs)e).SelectedPort, ((LEDView.MKIILedOpChangedEventArgs)e).OutputPower));
            }
            else if (LocationInfo.IsObvaRoX(rrType))
            {
                AddPortSelector();
            }
            else
            {
                throw new ArgumentException("This device has no IR output configuration: " + rr4.LocationInformation);
            }
            rr4.Connect();
            FormClosed += (s, e) => rr4.Disconnect();
            OnIrOutputsChanged();
        }

        /// <summary>
        /// The WPF view stays in a method of its own, so the other views open where WPF is missing.
        /// </summary>
        private void AddPortSelector()
        {
            var selector = new PowerLevelPortSelector();
            Controls.Add(new ElementHost { Location = new Point(60, 20), Size = new Size(270, 57), Child = selector });
            IrOutputsChanged += selector.OnIrOutputsChanged;
            selector.SingleIrOutputChanged += (s, e) => SetOutput(((PowerLevelPortSelector.OpChangedEventArgs)e).OutputPort);
        }

        private void SetOutput(OutputPort op)
        {
            if (op.PowerLevel > 0) rr4.EnableIROutput(op.PortNumber, op.PowerLevel);
            else rr4.DisableIROutput(op.PortNumber);
            OnIrOutputsChanged();
        }

        private void OnIrOutputsChanged()
        {
            IrOutputsChanged?.Invoke(this, new IROutputChangedEventArgs(rr4.EnabledIROutputs));
        }
    }
}
