/*
 * Lets the user choose one of four exclusive signal kinds for an AVDevice, and whether one button
 * may carry two signals. The constructor loads the device's flags into the controls, and the OK
 * click copies them back. Cancel or closing the window changes nothing. OK also carries
 * DialogResult.OK, so the form closes after its click handler has run.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;

namespace ObvaRo.Gui.NewDeviceWizard.SignalType
{
    /// <summary>
    /// Chooses the kind of signals a device's remote sends, as the Signal Type group of
    /// EditAVDeviceDialog does. The device's flags are written only on OK.
    /// </summary>
    public class SignalTypeDialog : Form
    {
        private readonly AVDevice avDevice;
        /// <summary>
        /// All four radio buttons share the group box, so checking one unchecks the others.
        /// </summary>
        private readonly RadioButton standardSigRadioButton, keyboardSigRadioButton, xmpSigRadioButton, gewaSigRadioButton;
        private readonly CheckBox doubleSigCheckBox;

        public SignalTypeDialog(AVDevice avDevice)
        {
            this.avDevice = avDevice;
            Text = "Signal Type";
            ClientSize = new Size(260, 170);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            var groupBox = new GroupBox { Location = new Point(11, 8), Size = new Size(237, 123), Text = "Signal Type" };
            standardSigRadioButton = new RadioButton { Location = new Point(40, 30), AutoSize = true, Text = "Standard" };
            xmpSigRadioButton = new RadioButton { Location = new Point(146, 30), AutoSize = true, Text = "XMP" };
            keyboardSigRadioButton = new RadioButton { Location = new Point(40, 53), AutoSize = true, Text = "Keyboard" };
            gewaSigRadioButton = new RadioButton { Location = new Point(146, 53), AutoSize = true, Text = "GEWA" };
            // This check box sits in the same group box but is independent of the radio buttons.
            doubleSigCheckBox = new CheckBox { Location = new Point(40, 89), AutoSize = true, Text = "Allow Two Signals Per Button" };
            groupBox.Controls.AddRange(new Control[]
                { standardSigRadioButton, xmpSigRadioButton, keyboardSigRadioButton, gewaSigRadioButton, doubleSigCheckBox });
            var okButton = new Button { Location = new Point(92, 139), Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Location = new Point(173, 139), Text = "Cancel", DialogResult = DialogResult.Cancel };
            okButton.Click += OkButtonClick;
            Controls.AddRange(new Control[] { groupBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;

            // As in EditAVDeviceDialog: Standard unless one of the other flags is set.
            standardSigRadioButton.Checked = true;
            // Standard was checked just above. Each true flag here takes over the group; false
            // ones leave the choice alone. With several flags set the last one wins: GEWA over XMP
            // over Keyboard.
            keyboardSigRadioButton.Checked = avDevice.KeyboardSignals;
            xmpSigRadioButton.Checked = avDevice.Xmp1Signals;
            gewaSigRadioButton.Checked = avDevice.GewaSignals;
            doubleSigCheckBox.Checked = avDevice.DoubleSignals;
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // A radio button can't be cleared by clicking it, so one of them is always checked. At
            // most one of the three flags ends up true, and Standard is stored as all three false.
            avDevice.KeyboardSignals = keyboardSigRadioButton.Checked;
            avDevice.Xmp1Signals = xmpSigRadioButton.Checked;
            avDevice.GewaSignals = gewaSigRadioButton.Checked;
            avDevice.DoubleSignals = doubleSigCheckBox.Checked;
        }
    }
}
