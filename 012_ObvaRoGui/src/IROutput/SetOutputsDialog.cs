/*
 * Dialog that lets the user name an IR output group and choose which of its outputs are enabled.
 * The constructor builds one device-specific output view and links it both ways: the view's
 * single-output events update the group, and each group change is pushed back to the view through
 * IrOutputsChanged, together with a refreshed label. Select All and Clear All change the whole
 * group at once, after turning off the view's trackbar or slider. OK keeps the dialog open until a
 * name is entered, and closing detaches the view's handlers.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Microsoft.Win32;
using ObvaRo.Gui.ObvaRo4;
using ObvaRo.Gui.ObvaRoX;
using ObvaRo.IROutput;
using ObvaRo.ObvaRo4;
using IROutputChangedEventArgs = ObvaRo.IROutput.IROutputChangedEventArgs;

namespace ObvaRo.Gui.IROutput
{
	/// <summary>
	/// Allows the selection of IR outputs by the user.
	/// </summary>
	public class SetOutputsDialog : Form
	{
		/// <summary>
		/// The IR output group this dialog is looking after.
		/// </summary>
		protected IROutputGroup irGroup;

		private GroupBox groupBox1;
		private Button cancelButton;
		private Button okButton;
		private Label selOutputLabel;
		private Label label1;
		private TextBox groupNameTextBox;
		private Button selAllButton;
		private Button clearAllButton;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.Container components;
		private readonly LEDView ledView;
		private readonly PowerLevelDisplayPanel powerLevelDP;
		private readonly PowerLevelPortSelector powerLevelPS;
		/// <summary>
		/// Decides which of the three view fields was created, so at most one of them is non-null.
		/// Closing and DisableTrackbar branch on it in the same way as the constructor.
		/// </summary>
		private readonly LocationInfo.ObvaRoType rrType;

		/// <summary>
		/// Raised whenever the set of enabled IR outputs changes.
		/// </summary>
		public event EventHandler IrOutputsChanged;

		/// <summary>
		/// Public constructor.
		/// </summary>
		/// <param name="initIRGroup">Output group to look after.</param>
		/// <param name="rrType">Type of ObvaRo this output group will use.</param>
		public SetOutputsDialog(IROutputGroup initIRGroup, LocationInfo.ObvaRoType rrType) {
			// Must run first, because the view is added below into groupBox1, which is created
			// here.
			InitializeComponent();

			irGroup = initIRGroup;
			this.rrType = rrType;
			// Exactly one output view is built, chosen by device model: a power-level panel for
			// MKIV, an LED view for other ObvaRo4 models, a hosted WPF port selector for
			// ObvaRoX. Any other model gets none, and only the name and buttons work.
			if (LocationInfo.IsObvaRo4(rrType)) {
				if (LocationInfo.IsMKIV(rrType)) {
					powerLevelDP = new PowerLevelDisplayPanel {
						Location = new Point(7, 52),
						Size = new Size(367, 85)
					};
					groupBox1.Controls.Add(powerLevelDP);

					IrOutputsChanged += powerLevelDP.OnIrOutputsChanged;
					powerLevelDP.SingleIrOutputChanged += OnSingleIrOutputChanged;
				}
				else {
					ledView = new LEDView {
						RR4Type = rrType,
						Location = new Point(87, 70),
						Size = new Size(209, 56)
					};
					// Only MKIII keeps the LED view's trackbar visible.
					if (!LocationInfo.IsMKIII(rrType)) {
						ledView.HideTrackbar();
					}
					groupBox1.Controls.Add(ledView);

					IrOutputsChanged += ledView.OnIrOutputsChanged;
					ledView.SingleIrOutputChanged += OnSingleIrOutputChanged;
				}
			}
			else if (LocationInfo.IsObvaRoX(rrType)) {
				ElementHost emHost = new ElementHost {
					Location = new Point(65, 72),
					Size = new Size(270,57)
				};
				powerLevelPS = new PowerLevelPortSelector();
				emHost.Child = powerLevelPS;

				groupBox1.Controls.Add(emHost);

				IrOutputsChanged += powerLevelPS.OnIrOutputsChanged;
				powerLevelPS.SingleIrOutputChanged += OnSingleIrOutputChanged;
			}

			if (irGroup == null) { // no outputs given so have none to show
				return;
			}

			groupNameTextBox.Text = irGroup.Name;
			// The views subscribed above receive the group's current outputs here, so subscribing
			// has to come before this call.
			OnIrOutputsChanged();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				components?.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			groupBox1 = new GroupBox();
			clearAllButton = new Button();
			selAllButton = new Button();
			selOutputLabel = new Label();
			cancelButton = new Button();
			okButton = new Button();
			label1 = new Label();
			groupNameTextBox = new TextBox();
			groupBox1.SuspendLayout();
			SuspendLayout();
			// 
			// groupBox1
			// 
			groupBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) 
			                    | AnchorStyles.Left)
			                   | AnchorStyles.Right;
			groupBox1.BackColor = Color.WhiteSmoke;
			groupBox1.Controls.Add(clearAllButton);
			groupBox1.Controls.Add(selAllButton);
			groupBox1.Controls.Add(selOutputLabel);
			groupBox1.FlatStyle = FlatStyle.System;
			groupBox1.Location = new Point(8, 48);
			groupBox1.Name = "groupBox1";
			groupBox1.Size = new Size(377, 200);
			groupBox1.TabIndex = 1;
			groupBox1.TabStop = false;
			groupBox1.Text = "Select Required Outputs";
			// 
			// clearAllButton
			// 
			clearAllButton.FlatStyle = FlatStyle.System;
			clearAllButton.Location = new Point(229, 24);
			clearAllButton.Name = "clearAllButton";
			clearAllButton.Size = new Size(75, 23);
			clearAllButton.TabIndex = 3;
			clearAllButton.Text = "Clear All";
			clearAllButton.Click += ClearAllButtonClick;
			// 
			// selAllButton
			// 
			selAllButton.FlatStyle = FlatStyle.System;
			selAllButton.Location = new Point(78, 24);
			selAllButton.Name = "selAllButton";
			selAllButton.Size = new Size(75, 23);
			selAllButton.TabIndex = 2;
			selAllButton.Text = "Select All";
			selAllButton.Click += SelAllButtonClick;
			// 
			// selOutputLabel
			// 
			selOutputLabel.Location = new Point(16, 140);
			selOutputLabel.Name = "selOutputLabel";
			selOutputLabel.Size = new Size(331, 50);
			selOutputLabel.TabIndex = 1;
			selOutputLabel.Text = "Selected Outputs:";
			selOutputLabel.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// cancelButton
			// 
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.FlatStyle = FlatStyle.System;
			cancelButton.Location = new Point(325, 258);
			cancelButton.Name = "cancelButton";
			cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 2;
			cancelButton.Text = "Cancel";
			cancelButton.Click += CancelButtonClick;
			// 
			// okButton
			// 
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			okButton.DialogResult = DialogResult.OK;
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new Point(237, 258);
			okButton.Name = "okButton";
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 3;
			okButton.Text = "OK";
			okButton.Click += OkButtonClick;
			// 
			// label1
			// 
			label1.Location = new Point(24, 16);
			label1.Name = "label1";
			label1.Size = new Size(72, 23);
			label1.TabIndex = 4;
			label1.Text = "Group Name:";
			label1.TextAlign = ContentAlignment.MiddleRight;
			// 
			// groupNameTextBox
			// 
			groupNameTextBox.Anchor = ((AnchorStyles.Top | AnchorStyles.Left)
			                           | AnchorStyles.Right);
			groupNameTextBox.Location = new Point(104, 17);
			groupNameTextBox.Name = "groupNameTextBox";
			groupNameTextBox.Size = new Size(191, 20);
			groupNameTextBox.TabIndex = 5;
			// 
			// SetOutputsDialog
			// 
			AcceptButton = okButton;
			AutoScaleBaseSize = new Size(5, 13);
			BackColor = Color.WhiteSmoke;
			CancelButton = cancelButton;
			ClientSize = new Size(413, 288);
			Controls.Add(groupNameTextBox);
			Controls.Add(label1);
			Controls.Add(okButton);
			Controls.Add(cancelButton);
			Controls.Add(groupBox1);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			Name = "SetOutputsDialog";
			Text = "Select Outputs";
			FormClosing += SetOutputsDialogFormClosing;
			groupBox1.ResumeLayout(false);
			ResumeLayout(false);
			PerformLayout();
		}

		/// <summary>
		/// The IR Output Group that has been updated by the user.
		/// </summary>
		public IROutputGroup IROutputGroup => irGroup;

		/// <summary>
		/// Called whenever the IR Output Group changes.
		/// </summary>
		protected void OnIrOutputsChanged() {
			// When no view is subscribed, the label is not updated either.
			if (IrOutputsChanged == null) return;

			// Only enabled outputs are sent, each reduced to a port number and power level in a
			// new OutputList.
			IROutputChangedEventArgs e =
				new IROutputChangedEventArgs(new OutputList(irGroup.GetEnabledMkIIIOutputs(true).Select(op => new OutputPort(op.PortNumber, op.PowerLevel))));
			IrOutputsChanged(this, e);
			selOutputLabel.Text = "Selected: " + irGroup;
		}

		/// <summary>
		/// The views raise different args types. Each recognised type sets that port's power in the
		/// group and then sends the full set back to the view, and args of any other type are
		/// ignored. The port selector's args are matched separately, after the switch.
		/// </summary>
		private void OnSingleIrOutputChanged(object sender, EventArgs e) {
			switch (e) {
				case LEDView.MKIILedOpChangedEventArgs mkIIArgs:
					irGroup.SetOutputState(mkIIArgs.SelectedPort, mkIIArgs.OutputPower);
					OnIrOutputsChanged();
					break;

				case LEDView.MKIIILedOpChangedEventArgs mkIIIArgs:
					irGroup.SetOutputState(mkIIIArgs.MKIIIOutputPort.PortNumber, mkIIIArgs.MKIIIOutputPort.PowerLevel);
					OnIrOutputsChanged();
					break;

				case PowerLevelDisplayPanel.MKIVPanelOpChangedEventArgs mkIVArgs:
					irGroup.SetOutputState(mkIVArgs.MKIVOutputPort.PortNumber, mkIVArgs.MKIVOutputPort.PowerLevel);
					OnIrOutputsChanged();
					break;
			}
			if (!(e is PowerLevelPortSelector.OpChangedEventArgs selectorArgs)) return;
			irGroup.SetOutputState(selectorArgs.OutputPort.PortNumber, selectorArgs.OutputPort.PowerLevel);
			OnIrOutputsChanged();
		}

		private void SelAllButtonClick(object sender, EventArgs e) {
			// Turns off the view's trackbar or slider, then selects every output and refreshes the
			// view and the label.
			DisableTrackbar();
			irGroup.SelectAllOutputs();
			OnIrOutputsChanged();
		}

		private void ClearAllButtonClick(object sender, EventArgs e) {
			DisableTrackbar();
			irGroup.ClearAllOutputs();
			OnIrOutputsChanged();
		}


		private void OkButtonClick(object sender, EventArgs e) {
			if (string.IsNullOrEmpty(groupNameTextBox.Text)) {
				MessageBox.Show(@"Please give the OutputGroup a name.", @"No Name!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// The form's DialogResult has already been set to the OK button's value before
				// Click runs, and resetting it to None keeps the dialog open so a name can be
				// entered.
				DialogResult = DialogResult.None;
				return;
			}
			// The typed name is copied into the group only when OK passes the check.
			irGroup.Name = groupNameTextBox.Text;
		}


		private void CancelButtonClick(object sender, EventArgs e) {
			// Removes the registry value stored under the group's name in its key. If the key is
			// missing nothing happens, and a missing value is ignored as well.
			RegistryKey obvaRoKey = Registry.CurrentUser.OpenSubKey("Software\\ObvaRo\\" + irGroup.RegKey, true);
			obvaRoKey?.DeleteValue(irGroup.Name, false);
		}


		/// <summary>
		/// Removes exactly the handlers the constructor added, chosen by the same rrType checks, so
		/// the two places must be changed together.
		/// </summary>
		private void SetOutputsDialogFormClosing(object sender, FormClosingEventArgs e) {
			if (LocationInfo.IsObvaRo4(rrType)) {
				if (LocationInfo.IsMKIV(rrType)) {
					IrOutputsChanged -= powerLevelDP.OnIrOutputsChanged;
					powerLevelDP.SingleIrOutputChanged -= OnSingleIrOutputChanged;
				}
				else {
					IrOutputsChanged -= ledView.OnIrOutputsChanged;
					ledView.SingleIrOutputChanged -= OnSingleIrOutputChanged;
				}
			}
			else if (LocationInfo.IsObvaRoX(rrType)) {
				IrOutputsChanged -= powerLevelPS.OnIrOutputsChanged;
				powerLevelPS.SingleIrOutputChanged -= OnSingleIrOutputChanged;
			}
		}

		/// <summary>
		/// Models that got no view have nothing to disable.
		/// </summary>
		private void DisableTrackbar() {
			if (LocationInfo.IsObvaRo4(rrType)) {
				if (LocationInfo.IsMKIV(rrType)) {
					powerLevelDP.DisableTrackbar();
				}
				else {
					ledView.DisableTrackbar();
				}
			}
			else if (LocationInfo.IsObvaRoX(rrType)) {
				powerLevelPS.DisableSlider();
			}
		}
	}
}
