/*
 * Dialog that names an IR signal and replaces its data by learning it from hardware, entering
 * Pronto data, or editing it in a signal view form. It works on irPacket, which is a clone of the
 * caller's packet or a fresh ModulatedSignal. A learned or view-edited replacement waits in
 * newIRPacket until OK. The OK click applies the typed name and moves the name and UID onto any
 * replacement, so the signal keeps its identity. DataChanged reports user edits and accepted
 * replacements, and the result is read through IRPacket.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;
using ObvaRo.Gui.SignalView;

namespace ObvaRo.Gui.SignalTree
{
    public class EditSignalDialog : Form
    {
        protected IRPacket irPacket;
        /// <summary>
        /// Pending replacement from learning or the view form; null when there is none, and cleared
        /// when Pronto data replaces irPacket.
        /// </summary>
        protected IRPacket newIRPacket;
        protected readonly LocationInfo rrIoLocation;
        protected bool allowDoubleSignals;
        protected AVDevice.SignalTypeEnum signalType;
        /// <summary>
        /// Without LearnSignal the Learn and Pronto buttons are disabled; without EditSignal the
        /// view form opens in learn mode.
        /// </summary>
        protected readonly SignalTreeDisplay.Features enabledFeatures;
        private Button cancelButton;
        private Button okButton;
        private readonly Container components;
        private GroupBox groupBox1;
        private Button prontoDataButton;
        private Button irDataButton;
        private Button learnIRButton;
        private Label label1;
        private SmartTextBox sigNameTextBox;

        public EditSignalDialog(IRPacket initIRPacket, LocationInfo rrIoLocation, bool allowDoubleSignals, AVDevice.SignalTypeEnum signalType, SignalTreeDisplay.Features enabledFeatures)
        {
            InitializeComponent();
            this.rrIoLocation = rrIoLocation;
            this.allowDoubleSignals = allowDoubleSignals;
            this.signalType = signalType;
            this.enabledFeatures = enabledFeatures;

            if (initIRPacket == null)
            {
                Text = "Add New Signal";
                // A new signal gets a fresh GUID's bytes as its UID, which OK later copies onto
                // any replacement.
                irPacket = new ModulatedSignal { Name = "New Signal", UID = Guid.NewGuid().ToByteArray() };
            }
            else
            {
                Text = "Edit Signal";
                // Because this is a clone, Cancel leaves the caller's packet unchanged.
                irPacket = initIRPacket.Clone();
            }
            sigNameTextBox.Text = irPacket.Name;

            if (!enabledFeatures.HasFlag(SignalTreeDisplay.Features.LearnSignal))
            {
                learnIRButton.Enabled = false;
                prontoDataButton.Enabled = false;
            }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                components?.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.sigNameTextBox = new ObvaRo.Gui.SmartTextBox();
            this.prontoDataButton = new System.Windows.Forms.Button();
            this.irDataButton = new System.Windows.Forms.Button();
            this.learnIRButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(240, 112);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 0;
            this.cancelButton.Text = "Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(152, 112);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.sigNameTextBox);
            this.groupBox1.Controls.Add(this.prontoDataButton);
            this.groupBox1.Controls.Add(this.irDataButton);
            this.groupBox1.Controls.Add(this.learnIRButton);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(8, 0);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(308, 104);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            // 
            // prontoDataButton
            // 
            this.prontoDataButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.prontoDataButton.Location = new System.Drawing.Point(116, 61);
            this.prontoDataButton.Name = "prontoDataButton";
            this.prontoDataButton.Size = new System.Drawing.Size(80, 23);
            this.prontoDataButton.TabIndex = 11;
            this.prontoDataButton.Text = "Pronto Data";
            this.prontoDataButton.Click += new System.EventHandler(this.ProntoDataButtonClick);
            // 
            // irDataButton
            // 
            this.irDataButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.irDataButton.Location = new System.Drawing.Point(212, 61);
            this.irDataButton.Name = "irDataButton";
            this.irDataButton.Size = new System.Drawing.Size(80, 23);
            this.irDataButton.TabIndex = 10;
            this.irDataButton.Text = "IR Data";
            this.irDataButton.Click += new System.EventHandler(this.IrDataButtonClick);
            // 
            // learnIRButton
            // 
            this.learnIRButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.learnIRButton.Location = new System.Drawing.Point(20, 61);
            this.learnIRButton.Name = "learnIRButton";
            this.learnIRButton.Size = new System.Drawing.Size(80, 23);
            this.learnIRButton.TabIndex = 9;
            this.learnIRButton.Text = "Learn IR";
            this.learnIRButton.Click += new System.EventHandler(this.LearnIRButtonClick);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(20, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 23);
            this.label1.TabIndex = 7;
            this.label1.Text = "Signal Name";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // sigNameTextBox
            // 
            this.sigNameTextBox.Location = new System.Drawing.Point(106, 23);
            this.sigNameTextBox.Name = "sigNameTextBox";
            this.sigNameTextBox.Size = new System.Drawing.Size(186, 20);
            this.sigNameTextBox.TabIndex = 12;
            this.sigNameTextBox.TextChangedEx += new System.EventHandler(this.SigNameTextBoxTextChangedEx);
            // 
            // EditSignalDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(322, 143);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "EditSignalDialog";
            this.Text = "New Signal";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        protected void ShowSignal(IRPacket irPacketToShow)
        {
            bool inLearnMode = !enabledFeatures.HasFlag(SignalTreeDisplay.Features.EditSignal);

            // Only modulated and double signals have a view form; any other type gets a warning
            // naming its runtime type.
            if (irPacketToShow is ModulatedSignal || irPacketToShow is DoubleSignal)
            {
                ModulatedSignalViewForm displayForm = new ModulatedSignalViewForm(inLearnMode);

                if (Icon != null)
                {
                    displayForm.Icon = Icon;
                }

                displayForm.IRPacket = irPacketToShow;
                // A replacement is taken only when the form returns OK and reports a change; the
                // name box is then updated from the form's packet.
                if (displayForm.ShowDialog() == DialogResult.OK)
                {
                    if (displayForm.DataChanged)
                    {
                        sigNameTextBox.Text = displayForm.IRPacket.Name;
                        newIRPacket = displayForm.IRPacket;
                        DataChanged = true;
                    }
                }
                displayForm.Dispose();
            }
            else
            {
                MessageBox.Show($"Display of this IR signal type is not supported: {irPacketToShow.GetType()}", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Set by a user edit of the name or by an accepted learn, view or Pronto result, and never
        /// cleared here.
        /// </summary>
        public bool DataChanged { get; private set; }

        /// <summary>
        /// Example: the user learns a signal and clicks OK; the learned packet gets the typed name
        /// and the original UID and becomes irPacket.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            irPacket.Name = sigNameTextBox.Text;
            if (newIRPacket != null)
            {
                newIRPacket.Name = irPacket.Name;
                newIRPacket.UID = irPacket.UID;
                irPacket = newIRPacket;
            }
        }

        private void LearnIRButtonClick(object sender, EventArgs e)
        {
            // Learning needs an input location; without one the user is warned and nothing else
            // happens.
            if (rrIoLocation == null)
            {
                MessageBox.Show("ObvaRo for signal input has not been set.", "Warning",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            SignalInputDialog inDlg = null;
            try
            {
                inDlg = new SignalInputDialog(rrIoLocation, allowDoubleSignals, signalType)
                {
                    Text = "Signal Capture: " + sigNameTextBox.Text
                };
                // Cancel and other results leave everything as it was.
                switch (inDlg.ShowDialog())
                {
                    case DialogResult.OK:
                        newIRPacket = inDlg.IRPacket;
                        newIRPacket.Name = sigNameTextBox.Text;
                        DataChanged = true;
                        break;
                    case DialogResult.Abort:
                        // Abort without an exception does nothing. A failed vendor request is
                        // shown as unsupported hardware, and any other error is wrapped and thrown
                        // to the catch below, which shows it.
                        if (inDlg.InputException != null)
                        {
                            if (inDlg.InputException.InnerException is ObvaRo.Usb.VendorRequestFailedException)
                            {
                                MessageBox.Show("Hardware does not currently support this operation.", "Warning",
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                throw new Exception("Error learning signal: " + inDlg.InputException.Message, inDlg.InputException);
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox(ex).ShowDialog();
            }
            finally
            {
                // The dialog is disposed on every path, including the thrown error.
                inDlg?.Dispose();
            }
        }

        private void IrDataButtonClick(object sender, EventArgs e)
        {
            // Shows the pending replacement if there is one, so a second edit continues from the
            // first.
            ShowSignal(newIRPacket ?? irPacket);
        }

        private void ProntoDataButtonClick(object sender, EventArgs e)
        {
            ProntoDataEntryDialog pDlg = new ProntoDataEntryDialog {Icon = Icon};
            // Only an existing Pronto signal preloads the entry dialog, and it is irPacket that is
            // checked, not the pending replacement.
            if (irPacket is ProntoModulatedSignal pSig)
            {
                pDlg.ProntoSignal = pSig;
            }
            if (pDlg.ShowDialog() == DialogResult.OK)
            {
                pDlg.ProntoSignal.Name = irPacket.Name;
                pDlg.ProntoSignal.UID = irPacket.UID;
                // Pronto data replaces irPacket directly and keeps its name and UID. Clearing
                // newIRPacket stops OK from putting an earlier learned signal back.
                irPacket = pDlg.ProntoSignal;
                newIRPacket = null;
                DataChanged = true;
            }
            pDlg.Dispose();
        }

        /// <summary>
        /// Holds the final result only after OK; before that, a pending replacement is not in it.
        /// </summary>
        public IRPacket IRPacket => irPacket;

        private void SigNameTextBoxTextChangedEx(object sender, EventArgs e)
        {
            // Only events whose cause is UserEdit mark the data as changed.
            if (((SmartTextBoxEventArgs)e).EventCause == SmartTextBoxEventArgs.EventType.UserEdit)
            {
                DataChanged = true;
            }
        }
    }
}
