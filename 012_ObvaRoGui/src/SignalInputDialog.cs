/*
 * Runs a modal dialog that learns one IR button from a capture device. ShowDialog arms capture for
 * the chosen signal type, and the device's events report each captured signal back, possibly off
 * the UI thread. For most types SignalDataIn gathers two presses and merges them into a toggle
 * signal, or keeps them as a double signal when that is allowed. XMP1 instead enables the RC
 * detector with changed capture settings, and ObvaRoRCDetectorSignalIn builds the packet once four
 * captures have arrived. Results and failures leave through IRPacket, InputException, Retry and
 * DialogResult. Dispose unsubscribes, restores the saved XMP1 settings and disconnects a device
 * the dialog connected itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.IR.Protocols;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Gui.SignalView;
using ObvaRo.AvDeviceDb;
using System.Threading;
using System.Threading.Tasks;

namespace ObvaRo.Gui {

	public class SignalInputDialog : Form {
		/// <summary>
		/// The first and second captured presses. SignalDataIn fills them in that order and
		/// combines them once both are set.
		/// </summary>
		protected ModulatedSignal irSignal1, irSignal2;
		/// <summary>
		/// The finished result, read through IRPacket. SignalInputDialogClosing treats a null value
		/// with no irInEx as a cancel.
		/// </summary>
		protected IRPacket irPacket;
		/// <summary>
		/// An error from a device EXCEPTION event or from combining the signals, read through
		/// InputException.
		/// </summary>
		protected Exception irInEx;

		private Label label1;
		private Button cancelButton;
		
		protected delegate void Callback();
		protected delegate void CheckCallback(bool check);
		
		private Container components;
		
		protected IObvaRo3 obvaRo;
		/// <summary>
		/// True only when ShowDialog opened the connection itself. Dispose then disconnects the
		/// device and clears the flag.
		/// </summary>
		protected bool localConnect;

		/// <summary>
		/// When set, two presses that do not match are kept as a DoubleSignal instead of being
		/// rejected.
		/// </summary>
		protected bool allowDoubleSignals;

		protected AVDevice.SignalTypeEnum signalType;
		/// <summary>
		/// Set when capture ends with Abort after a mismatch, a NoRepeatException, another combine
		/// error or bad XMP-1 input, so the caller can offer another try through Retry.
		/// </summary>
		protected bool retry;
		
		// Variables to store original values to restore on close
		protected struct RRCapParams {
			public int modFreqPeriodsToMeasure;
			public int maxNumLengths;
			public int lengthMeasurementDelta;
			public double minPauseSize;
			public bool hiSpeedMode;
		}

		protected bool showSignalViewer;
		protected SignalViewerDialog sigViewDialog;

		/// <summary>
		/// Throws if there is no location, or if the location has neither an IObvaRo3 nor an
		/// ObvaRoX instance. XMP1 listens on RCDetectorSignalIn and every other type on
		/// LearningSignalIn. Dispose unsubscribes by the same signalType, so it must not change
		/// after construction.
		/// </summary>
		public SignalInputDialog(LocationInfo obvaRoIOLocation, bool allowDoubleSignals, AVDevice.SignalTypeEnum signalType) {
			InitializeComponent();

			this.allowDoubleSignals = allowDoubleSignals;
			this.signalType = signalType;

			if(obvaRoIOLocation == null) {
                throw new Exception("Do not have ObvaRo hardware for signal input.");
            }

            // Prefer the location's own IObvaRo3, and fall back to the ObvaRoX instance for that
            // location.
            obvaRo = obvaRoIOLocation.GetObvaRo() as IObvaRo3;
			if (obvaRo == null) {
				obvaRo = global::ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX.GetInstance(obvaRoIOLocation);
				if (obvaRo == null) {
                    throw new Exception("This device does not support IR signal input.");
                }
			}

            if (signalType != AVDevice.SignalTypeEnum.XMP1) {
                label1.Text = String.Format("Point remote at '{0}' and press button twice...", obvaRoIOLocation);
            }
			else {
				label1.Text = String.Format("Point remote at '{0}' and press button once...", obvaRoIOLocation);
				sig1CheckBox.Text = "    Waiting for XMP-1 data";
				sig2CheckBox.Visible = false;
			}


			if (showSignalViewer) {
				sigViewDialog = new SignalViewerDialog();
				sigViewDialog.Show();
				sigViewDialog.Closing += SignalViewDialog_Closing;
			}

			if (signalType == AVDevice.SignalTypeEnum.XMP1)
				obvaRo.RCDetectorSignalIn += ObvaRoRCDetectorSignalIn;
			else
				obvaRo.LearningSignalIn += SignalDataIn;
		}
		
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Unsubscribes from the same event the constructor chose by signalType.
			if (obvaRo != null) {
                if (signalType == AVDevice.SignalTypeEnum.XMP1) {
                    obvaRo.RCDetectorSignalIn -= ObvaRoRCDetectorSignalIn;
					// Puts back the values ShowDialog saved for XMP1 capture on ObvaRo3 and
					// ObvaRoX locations. A locally connected device that has dropped is
					// reconnected first so these settings reach it.
					if (LocationInfo.IsObvaRo3(obvaRo.LocationInformation.RRType) || LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType)) {
                        if (localConnect && !obvaRo.IsConnected)
                            obvaRo.Connect();
                        obvaRo.RCDetectorEnabled = false;
                        obvaRo.ModFreqPeriodsToMeasure = rrCapParamsSave.modFreqPeriodsToMeasure;
                        obvaRo.MaxNumLengths = rrCapParamsSave.maxNumLengths;
                        obvaRo.LengthMeasurementDelta = rrCapParamsSave.lengthMeasurementDelta;
                        obvaRo.MinPauseSize = rrCapParamsSave.minPauseSize;
					}
                }
				else
					obvaRo.LearningSignalIn -= SignalDataIn;
                // Only a connection opened in ShowDialog is closed. A device that was already
                // connected stays connected.
                if (localConnect) {
                    obvaRo.Disconnect();
                    localConnect = false;
                }
            }

			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.label1 = new Label();
			this.cancelButton = new Button();
			this.sig1CheckBox = new CheckBox();
			this.sigInGroupBox = new GroupBox();
			this.sig2CheckBox = new CheckBox();
			this.xmpInfoLabel = new Label();
			this.sigInGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(336, 23);
			this.label1.TabIndex = 0;
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = AnchorStyles.Top;
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.FlatStyle = FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(140, 176);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 1;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += CancelButtonClick;
			// 
			// sig1CheckBox
			// 
			this.sig1CheckBox.Anchor = AnchorStyles.Top;
			this.sig1CheckBox.AutoCheck = false;
			this.sig1CheckBox.FlatStyle = FlatStyle.System;
			this.sig1CheckBox.Location = new System.Drawing.Point(118, 26);
			this.sig1CheckBox.Name = "sig1CheckBox";
			this.sig1CheckBox.RightToLeft = RightToLeft.No;
			this.sig1CheckBox.Size = new System.Drawing.Size(162, 24);
			this.sig1CheckBox.TabIndex = 2;
			this.sig1CheckBox.Text = "   Signal 1";
			// 
			// sigInGroupBox
			// 
			this.sigInGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.sigInGroupBox.Controls.Add(this.xmpInfoLabel);
			this.sigInGroupBox.Controls.Add(this.sig2CheckBox);
			this.sigInGroupBox.Controls.Add(this.sig1CheckBox);
			this.sigInGroupBox.FlatStyle = FlatStyle.System;
			this.sigInGroupBox.Location = new System.Drawing.Point(8, 56);
			this.sigInGroupBox.Name = "sigInGroupBox";
			this.sigInGroupBox.Size = new System.Drawing.Size(344, 100);
			this.sigInGroupBox.TabIndex = 3;
			this.sigInGroupBox.TabStop = false;
			// 
			// sig2CheckBox
			// 
			this.sig2CheckBox.Anchor = AnchorStyles.Top;
			this.sig2CheckBox.AutoCheck = false;
			this.sig2CheckBox.FlatStyle = FlatStyle.System;
			this.sig2CheckBox.Location = new System.Drawing.Point(118, 56);
			this.sig2CheckBox.Name = "sig2CheckBox";
			this.sig2CheckBox.RightToLeft = RightToLeft.No;
			this.sig2CheckBox.Size = new System.Drawing.Size(162, 24);
			this.sig2CheckBox.TabIndex = 3;
			this.sig2CheckBox.Text = "   Signal 2";
			// 
			// xmpInfoLabel
			// 
			this.xmpInfoLabel.AutoSize = true;
			this.xmpInfoLabel.Location = new System.Drawing.Point(8, 61);
			this.xmpInfoLabel.Name = "xmpInfoLabel";
			this.xmpInfoLabel.Size = new System.Drawing.Size(80, 13);
			this.xmpInfoLabel.TabIndex = 4;
			this.xmpInfoLabel.Text = "XMP Info Label";
			this.xmpInfoLabel.Visible = false;
			// 
			// SignalInputDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(362, 216);
			this.Controls.Add(this.sigInGroupBox);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "SignalInputDialog";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Signal Input";
			this.Closing += SignalInputDialogClosing;
			this.sigInGroupBox.ResumeLayout(false);
			this.sigInGroupBox.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private CheckBox sig1CheckBox;
		private CheckBox sig2CheckBox;
		private GroupBox sigInGroupBox;
		/// <summary>
		/// Set by the Cancel button, so an EXCEPTION event handled afterwards yields Cancel rather
		/// than Abort.
		/// </summary>
		private bool cancelled;
		/// <summary>
		/// haveSig1 decides whether the next capture fills irSignal1 or irSignal2. haveSig2
		/// triggers the combine step.
		/// </summary>
		private bool haveSig1 = false, haveSig2 = false;

		/// <summary>
		/// Capture settings read before XMP1 capture changes them, and written back in Dispose.
		/// </summary>
		protected SignalInputDialog.RRCapParams rrCapParamsSave;

		/// <summary>
		/// The flags are reset so a dialog can be shown more than once. A disconnected IObvaRo4 is
		/// connected here and marked localConnect, so Dispose disconnects it. Each branch arms
		/// capture for one press; SignalDataIn arms the second.
		/// </summary>
		public DialogResult ShowDialog() {
			haveSig1 = false; haveSig2 = false;	cancelled = false;
			IObvaRo4 obvaRo4 = obvaRo as IObvaRo4;
			if (obvaRo4 != null) {
				if (!obvaRo4.IsConnected) {
					obvaRo4.Connect();
					localConnect = true;
					(obvaRo4 as IObvaRo4_IV)?.DisplayText("Waiting for IR" + new string(' ', 2) + "signal input...");
                }
			}
			// Each arm call passes 0, here and when SignalDataIn re-arms for the second press.
			if (signalType == AVDevice.SignalTypeEnum.KEYBOARD) {
				obvaRo.GetKeyboardModulatedSignal(0);
			}
			else {
				// GEWA on anything other than an ObvaRoPico falls through to the plain
				// GetModulatedSignal below.
				if (signalType == AVDevice.SignalTypeEnum.GEWA) {
					// An ObvaRoPico arms its own GEWA capture, and the dialog opens at once.
					if (obvaRo is ObvaRoPico obvaRoPico) {
						obvaRoPico.GetGewaModulatedSignal(0);
						return base.ShowDialog();
					}
				}
				if (signalType == AVDevice.SignalTypeEnum.XMP1) {
					// On an ObvaRo4 location this returns Cancel without showing the dialog and
					// without changing any capture setting.
					if (LocationInfo.IsObvaRo4(obvaRo.LocationInformation.RRType)) {
						CustomMessageBox.ShowDialog("It is not possible to learn XMP type signals via an irNetBox.", "Unable to learn signal", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information, false);
						return DialogResult.Cancel;
					}
					// Save value to restore at end
					rrCapParamsSave.modFreqPeriodsToMeasure = obvaRo.ModFreqPeriodsToMeasure;
                    rrCapParamsSave.maxNumLengths = obvaRo.MaxNumLengths;
                    rrCapParamsSave.lengthMeasurementDelta = obvaRo.LengthMeasurementDelta;
                    rrCapParamsSave.minPauseSize = obvaRo.MinPauseSize;
                    // XMP1 captures allow up to 18 lengths. The length delta becomes 2 on ObvaRoX
                    // and 0 on ObvaRo3, and is left unchanged on any other location.
                    obvaRo.MaxNumLengths = 18;
                    obvaRo.MinPauseSize = 4.0;	// 4 ms
					if (LocationInfo.IsObvaRoX(obvaRo.LocationInformation.RRType))
						obvaRo.LengthMeasurementDelta = 2;
					else if (LocationInfo.IsObvaRo3(obvaRo.LocationInformation.RRType))
						obvaRo.LengthMeasurementDelta = 0;
                    // XMP1 uses the RC detector instead of a one-shot armed capture, so its
                    // results arrive through RCDetectorSignalIn.
                    obvaRo.RCDetectorEnabled = true;
                }
                else
					obvaRo.GetModulatedSignal(0);
			}
			return base.ShowDialog();
		}

		public bool Retry {
			get { return retry; }
		}

		/// <summary>
		/// Called directly or through Control.Invoke, because the device events may arrive off the
		/// UI thread.
		/// </summary>
		protected void SetCheckBox1(bool check) {
			sig1CheckBox.Checked = check;
		}

		protected void SetCheckBox2(bool check) {
			sig2CheckBox.Checked = check;
		}

		/// <summary>
		/// Handles LearningSignalIn for every type except XMP1. The first MODULATED_SIGNAL is
		/// stored and the device is re-armed; the second completes the pair. An EXCEPTION event
		/// stores the error and ends the dialog, and any other action is ignored.
		/// </summary>
		public void SignalDataIn(object sender, EventArgs e) {
			
			SignalEventArgs irDataEvRecArgs = e as SignalEventArgs;
			if (irDataEvRecArgs == null) return;

            switch(irDataEvRecArgs.Action) {
				
				case SignalEventAction.MODULATED_SIGNAL: {
						
                        // While the viewer is open, it receives every capture.
                        sigViewDialog?.AddIRPacket(irDataEvRecArgs.ModulatedSignal);

						if (!haveSig1) {
							irSignal1 = irDataEvRecArgs.ModulatedSignal;
							if (sig1CheckBox.InvokeRequired) sig1CheckBox.Invoke(new CheckCallback(SetCheckBox1), new object[]{true});
							else SetCheckBox1(true);
							haveSig1 = true;
							// Re-arms for the second press with the same call that ShowDialog used
							// for this signal type.
							if (signalType == AVDevice.SignalTypeEnum.KEYBOARD) obvaRo.GetKeyboardModulatedSignal(0);
							else {
								if (signalType == AVDevice.SignalTypeEnum.GEWA) {
									if (obvaRo is ObvaRoPico obvaRoPico) {
										obvaRoPico.GetGewaModulatedSignal(0);
										// Leaves the switch with haveSig2 still false, so nothing
										// more happens until the next capture arrives.
										break;
									}
                                }
                                obvaRo.GetModulatedSignal(0);
                            }
						}
						else {
							irSignal2 = irDataEvRecArgs.ModulatedSignal;
							this.Invoke(new CheckCallback(SetCheckBox2), new object[]{true});
							haveSig2 = true;
						}
						break;
					}
				case SignalEventAction.EXCEPTION: {
						irInEx = irDataEvRecArgs.Exception;
						// The result is Cancel if the Cancel button was pressed, and Abort
						// otherwise.
						DialogResult = cancelled ? DialogResult.Cancel : DialogResult.Abort;
						InvokeHide();
						return;
					}
				default:
					return;
			}

			if (haveSig2) {
				try {
					// KEYBOARD keeps only the second capture. Other types pass both presses to
					// CreateToggleSignal, whose mismatch and repeat failures are caught below.
					irPacket = signalType == AVDevice.SignalTypeEnum.KEYBOARD ?
									irSignal2 : ModulatedSignal.CreateToggleSignal(irSignal1, irSignal2);
					// Setting DialogResult on a modally shown form closes it, and the 300 ms sleep
					// delays that.
					Thread.Sleep(300);
					DialogResult = DialogResult.OK;
				}
				catch(DifferentSignalsException de) {
					// Mismatched presses become a DoubleSignal only when allowDoubleSignals is
					// set. Otherwise the user is told the reason, and Retry becomes true.
					if (allowDoubleSignals) {
						irPacket = new DoubleSignal(irSignal1, irSignal2);
						Thread.Sleep(300);
						DialogResult = DialogResult.OK;
					}
					else {
						MessageBox.Show("The two input signals are different for the following reason:\n" + de.Message +
						"\nThis could be the result of:\n \t1) Inaccurate signal sampling, or\n\t2) The remote could have two alternating signals per button.\n\n" +
						"Please re-try signal input, or check 'Allow two signals per button' in the device properties dialog.",
						"Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
						DialogResult = DialogResult.Abort;
						retry = true;
					}
				}
				catch(NoRepeatException ne) {
					// Shows the exception's own message, then ends with Abort and Retry set.
					MessageBox.Show(ne.Message, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
					DialogResult = DialogResult.Abort;
					retry = true;
				}
				catch (Exception ex) {
					// Any other failure is stored for InputException rather than shown.
					irInEx = ex;
					DialogResult = DialogResult.Abort;
					retry = true;
                }
				InvokeHide();
			}
		}

		/// <summary>
		/// Handles RCDetectorSignalIn for XMP1. Captures pile up in xmpSigs, and nothing happens
		/// until four are held. Then CreateXMP1Signal builds the packet, an IObvaRo3 sender has its
		/// detector switched off, the packet text is shown, and a background task sets OK after 2.5
		/// seconds. A failed build clears xmpSigs and ends with Abort and Retry set.
		/// </summary>
		protected void ObvaRoRCDetectorSignalIn(object sender, EventArgs e) {
			SignalEventArgs irDataEvRecArgs = e as SignalEventArgs;
			if (irDataEvRecArgs == null) return;

			switch (irDataEvRecArgs.Action) {
				case SignalEventAction.MODULATED_SIGNAL: {
						xmpSigs.Add(irDataEvRecArgs.ModulatedSignal);
						if (xmpSigs.Count < 4) return;

                        if (sig1CheckBox.InvokeRequired) sig1CheckBox.Invoke(new CheckCallback(SetCheckBox1), new object[] { true });
						else SetCheckBox1(true);
						try {
							irPacket = XMP1Signal.CreateXMP1Signal(xmpSigs);
							IObvaRo3 senderObvaRo = sender as IObvaRo3;
							if (senderObvaRo != null) senderObvaRo.RCDetectorEnabled = false;
							this.Invoke(new Action(() => {
								xmpInfoLabel.Text = irPacket.ToString();
								xmpInfoLabel.Visible = true;
                            }));
							Task.Run(new Action(() => {
								Thread.Sleep(2500);
								DialogResult = DialogResult.OK;
                            }));
							
                        }
						catch (Exception ex) {
							xmpSigs.Clear();
							MessageBox.Show("Error in XMP-1 input: " + ex.Message + " Are you sure that this is an XMP-1 remote control?", 
										"Error in XMP-1 input", MessageBoxButtons.OK, MessageBoxIcon.Information);
							DialogResult = DialogResult.Abort;
							retry = true;
						}
						break;
					}
				case SignalEventAction.EXCEPTION: {
						irInEx = irDataEvRecArgs.Exception;
						DialogResult = cancelled ? DialogResult.Cancel : DialogResult.Abort;
						InvokeHide();
						return;
					}
			}
			InvokeHide();
		}

		protected void InvokeHide() {
			if (!this.Disposing) return;
			if (this.InvokeRequired)
				Invoke(new Callback(this.Hide));
			else
				this.Hide();
		}

		/// <summary>
		/// Captures gathered for one XMP-1 packet. The list is cleared after a failed build so the
		/// next attempt starts empty.
		/// </summary>
		protected IList<ModulatedSignal> xmpSigs = new List<ModulatedSignal>();
		Label xmpInfoLabel;

		/// <summary>
		/// Returns true only when NoRepeats is exactly 1. A value of 0 reports a missing release
		/// signal and more than 1 reports too many repeats; for example, 3 shows the too-many
		/// message and returns false.
		/// </summary>
		protected bool CheckRepeats(ModulatedSignal modSig) {
			if (modSig.NoRepeats == 1) return true;
			string errMess = "";
			if (modSig.NoRepeats == 0) errMess =
				"Require a button press and button release signal for a \"keyboard\" type remote,\nbut do not appear to have the release signal. Please try again or change device properties.";
			if (modSig.NoRepeats > 1) errMess =
				 "Have had too many signal repeats, so the button release signal will be lost.\nPlease try again with a shorter button press.";
			MessageBox.Show(errMess, "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return false;
		}

		private void CancelButtonClick(object sender, EventArgs e) {
			// Set before the device is asked to stop, so an EXCEPTION event handled after this
			// point yields Cancel.
			cancelled = true;
			obvaRo.CancelSignalInput();
		}

		private void SignalInputDialogClosing(object sender, CancelEventArgs e) {
			// Closing with neither a packet nor an error, for example from the window's close box,
			// is reported as Cancel. Text that ShowDialog put on the device display is cleared.
			if (irInEx == null && irPacket == null)
				DialogResult = DialogResult.Cancel;
			(obvaRo as ObvaRo.ObvaRo4.IObvaRo4_IV)?.ClearDisplayText();
		}

		public IRPacket IRPacket
		{
			get { return irPacket; }
		}

		public Exception InputException
		{
			get { return irInEx; }
		}

		private void SignalViewDialog_Closing(object sender, CancelEventArgs e) {
			// Drops the reference when the viewer closes, so captures stop being sent to it.
			sigViewDialog.Closing -= SignalViewDialog_Closing;
			sigViewDialog = null;
		}

    }
}
