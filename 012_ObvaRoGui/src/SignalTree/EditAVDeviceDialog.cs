/*
 * Dialog that creates a new AVDevice or edits an existing one, using text boxes, a device-type
 * list, a two-signals check box and a signal-type radio group. The constructor copies the device's
 * values into the controls. It also puts the decoder class and a clone of the RC correction into
 * fields that the Advanced dialog can reach through internal properties. The OK click writes the
 * controls and those fields back into the device and sets Changed when a compared value differs,
 * while control events set it as the user types or picks a type. Cancel writes nothing back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui.SignalView;

namespace ObvaRo.Gui.SignalTree
{
    public class EditAVDeviceDialog : Form
    {
        /// <summary>
        /// The device the dialog writes into: the caller's own object when editing, a new one when
        /// adding.
        /// </summary>
        protected AVDevice avDevice;
        protected String decoderClass;
        /// <summary>
        /// Working copy of the device's RC correction, cloned so edits made through RCCorrection
        /// reach the device only when OK is clicked.
        /// </summary>
        protected AVDevice.RcCorrectionData rcCorr;
        /// <summary>
        /// Set by any typed key or type change, and by OkButtonClick when a compared value differs;
        /// callers read it through Changed.
        /// </summary>
        protected bool changed;
        private Button cancelButton;
        private Button okButton;
        private GroupBox groupBox;
        private Label label5;
        private TextBox remoteModelTextBox;
        private Label label4;
        private TextBox devModelTextBox;
        private Label label3;
        private TextBox manufTextBox;
        private ComboBox devTypeComboBox;
        private Label label2;
        private Label label1;
        private TextBox devNameTextBox;
        private CheckBox doubleSigCheckBox;
        private Button advButton;
        private GroupBox signalTypeGroupBox;
        private RadioButton gewaSigRadioButton;
        private RadioButton keyboardSigRadioButton;
        private RadioButton xmpSigRadioButton;
        private RadioButton standardSigRadioButton;
        private Container components;

        public EditAVDeviceDialog(AVDevice initAVDevice, String uniqueDeviceName)
        {
            InitializeComponent();
            // The list holds the enum's names as strings, which GetAVDeviceType parses back, so
            // they must be added before any selection is made.
            devTypeComboBox.Items.AddRange(Enum.GetNames(typeof (AVDevice.AVDeviceType)));
            if (initAVDevice == null)
            {
                // Selecting the first name gives GetAVDeviceType something to parse for the new
                // device's type.
                devTypeComboBox.SelectedIndex = 0;
                if (uniqueDeviceName != null)
                {
                    avDevice = new AVDevice(uniqueDeviceName, GetAVDeviceType());
                }
                else
                {
                    avDevice = new AVDevice("New AVDevice", GetAVDeviceType());
                }
                Text = "Add New AV Device";
            }
            else
            {
                Text = "Edit Device";
                avDevice = initAVDevice;
            }
            devNameTextBox.Text = avDevice.Name;
            // Setting the selection raises the combo box events wired to DataChanged, as
            // SelectedIndex above does, so changed must be cleared only at the end.
            devTypeComboBox.SelectedItem = avDevice.DeviceType.ToString();
            manufTextBox.Text = avDevice.Manufacturer;
            devModelTextBox.Text = avDevice.DeviceModelNumber;
            remoteModelTextBox.Text = avDevice.RemoteModelNumber;
            doubleSigCheckBox.Checked = avDevice.DoubleSignals;
            // Standard is checked first as the fallback. The radio buttons share a group box, so
            // checking a later one unchecks it, and if several device flags are true the last one
            // set here wins.
            standardSigRadioButton.Checked = true;
            keyboardSigRadioButton.Checked = avDevice.KeyboardSignals;
            xmpSigRadioButton.Checked = avDevice.Xmp1Signals;
            gewaSigRadioButton.Checked = avDevice.GewaSignals;
            decoderClass = avDevice.DecoderClass;
            rcCorr = avDevice.RCCorrection.Clone();
            changed = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// OK and Cancel carry DialogResult values, so either click closes the dialog; OK's Click
        /// handler writes the values back as part of that click.
        /// </summary>
        private void InitializeComponent()
        {
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.advButton = new System.Windows.Forms.Button();
            this.doubleSigCheckBox = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.remoteModelTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.devModelTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.manufTextBox = new System.Windows.Forms.TextBox();
            this.devTypeComboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.devNameTextBox = new System.Windows.Forms.TextBox();
            this.standardSigRadioButton = new System.Windows.Forms.RadioButton();
            this.signalTypeGroupBox = new System.Windows.Forms.GroupBox();
            this.xmpSigRadioButton = new System.Windows.Forms.RadioButton();
            this.keyboardSigRadioButton = new System.Windows.Forms.RadioButton();
            this.gewaSigRadioButton = new System.Windows.Forms.RadioButton();
            this.groupBox.SuspendLayout();
            this.signalTypeGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(200, 384);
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
            this.okButton.Location = new System.Drawing.Point(112, 384);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.signalTypeGroupBox);
            this.groupBox.Controls.Add(this.advButton);
            this.groupBox.Controls.Add(this.label5);
            this.groupBox.Controls.Add(this.remoteModelTextBox);
            this.groupBox.Controls.Add(this.label4);
            this.groupBox.Controls.Add(this.devModelTextBox);
            this.groupBox.Controls.Add(this.label3);
            this.groupBox.Controls.Add(this.manufTextBox);
            this.groupBox.Controls.Add(this.devTypeComboBox);
            this.groupBox.Controls.Add(this.label2);
            this.groupBox.Controls.Add(this.label1);
            this.groupBox.Controls.Add(this.devNameTextBox);
            this.groupBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox.Location = new System.Drawing.Point(8, 8);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(266, 367);
            this.groupBox.TabIndex = 2;
            this.groupBox.TabStop = false;
            // 
            // advButton
            // 
            this.advButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.advButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.advButton.Location = new System.Drawing.Point(176, 332);
            this.advButton.Name = "advButton";
            this.advButton.Size = new System.Drawing.Size(75, 23);
            this.advButton.TabIndex = 25;
            this.advButton.Text = "Advanced";
            this.advButton.Click += new System.EventHandler(this.AdvButtonClick);
            // 
            // doubleSigCheckBox
            // 
            this.doubleSigCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.doubleSigCheckBox.Location = new System.Drawing.Point(40, 89);
            this.doubleSigCheckBox.Name = "doubleSigCheckBox";
            this.doubleSigCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.doubleSigCheckBox.Size = new System.Drawing.Size(169, 18);
            this.doubleSigCheckBox.TabIndex = 23;
            this.doubleSigCheckBox.Text = @"  Allow Two Signals Per Button   ";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(8, 152);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(80, 23);
            this.label5.TabIndex = 22;
            this.label5.Text = "Remote Model";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // remoteModelTextBox
            // 
            this.remoteModelTextBox.Location = new System.Drawing.Point(104, 152);
            this.remoteModelTextBox.Name = "remoteModelTextBox";
            this.remoteModelTextBox.Size = new System.Drawing.Size(144, 20);
            this.remoteModelTextBox.TabIndex = 21;
            this.remoteModelTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DataChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(8, 120);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 23);
            this.label4.TabIndex = 20;
            this.label4.Text = "Device Model";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // devModelTextBox
            // 
            this.devModelTextBox.Location = new System.Drawing.Point(104, 120);
            this.devModelTextBox.Name = "devModelTextBox";
            this.devModelTextBox.Size = new System.Drawing.Size(144, 20);
            this.devModelTextBox.TabIndex = 19;
            this.devModelTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DataChanged);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(16, 88);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(72, 23);
            this.label3.TabIndex = 18;
            this.label3.Text = "Manufacturer";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // manufTextBox
            // 
            this.manufTextBox.Location = new System.Drawing.Point(104, 88);
            this.manufTextBox.Name = "manufTextBox";
            this.manufTextBox.Size = new System.Drawing.Size(144, 20);
            this.manufTextBox.TabIndex = 17;
            this.manufTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DataChanged);
            // 
            // devTypeComboBox
            // 
            this.devTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.devTypeComboBox.Location = new System.Drawing.Point(104, 56);
            this.devTypeComboBox.Name = "devTypeComboBox";
            this.devTypeComboBox.Size = new System.Drawing.Size(144, 21);
            this.devTypeComboBox.TabIndex = 16;
            this.devTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.DataChanged);
            this.devTypeComboBox.SelectedValueChanged += new System.EventHandler(this.DataChanged);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(72, 23);
            this.label2.TabIndex = 15;
            this.label2.Text = "Device Type";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(72, 23);
            this.label1.TabIndex = 14;
            this.label1.Text = "Device Name";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // devNameTextBox
            // 
            this.devNameTextBox.Location = new System.Drawing.Point(104, 24);
            this.devNameTextBox.Name = "devNameTextBox";
            this.devNameTextBox.Size = new System.Drawing.Size(144, 20);
            this.devNameTextBox.TabIndex = 13;
            this.devNameTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.DataChanged);
            // 
            // standardSigRadioButton
            // 
            this.standardSigRadioButton.AutoSize = true;
            this.standardSigRadioButton.Location = new System.Drawing.Point(40, 30);
            this.standardSigRadioButton.Name = "standardSigRadioButton";
            this.standardSigRadioButton.Size = new System.Drawing.Size(68, 17);
            this.standardSigRadioButton.TabIndex = 27;
            this.standardSigRadioButton.TabStop = true;
            this.standardSigRadioButton.Text = "Standard";
            this.standardSigRadioButton.UseVisualStyleBackColor = true;
            // 
            // signalTypeGroupBox
            // 
            this.signalTypeGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.signalTypeGroupBox.Controls.Add(this.gewaSigRadioButton);
            this.signalTypeGroupBox.Controls.Add(this.keyboardSigRadioButton);
            this.signalTypeGroupBox.Controls.Add(this.doubleSigCheckBox);
            this.signalTypeGroupBox.Controls.Add(this.xmpSigRadioButton);
            this.signalTypeGroupBox.Controls.Add(this.standardSigRadioButton);
            this.signalTypeGroupBox.Location = new System.Drawing.Point(11, 193);
            this.signalTypeGroupBox.Name = "signalTypeGroupBox";
            this.signalTypeGroupBox.Size = new System.Drawing.Size(237, 123);
            this.signalTypeGroupBox.TabIndex = 28;
            this.signalTypeGroupBox.TabStop = false;
            this.signalTypeGroupBox.Text = "Signal Type";
            // 
            // xmpSigRadioButton
            // 
            this.xmpSigRadioButton.AutoSize = true;
            this.xmpSigRadioButton.Location = new System.Drawing.Point(146, 30);
            this.xmpSigRadioButton.Name = "xmpSigRadioButton";
            this.xmpSigRadioButton.Size = new System.Drawing.Size(48, 17);
            this.xmpSigRadioButton.TabIndex = 28;
            this.xmpSigRadioButton.TabStop = true;
            this.xmpSigRadioButton.Text = "XMP";
            this.xmpSigRadioButton.UseVisualStyleBackColor = true;
            // 
            // keyboardSigRadioButton
            // 
            this.keyboardSigRadioButton.AutoSize = true;
            this.keyboardSigRadioButton.Location = new System.Drawing.Point(40, 53);
            this.keyboardSigRadioButton.Name = "keyboardSigRadioButton";
            this.keyboardSigRadioButton.Size = new System.Drawing.Size(70, 17);
            this.keyboardSigRadioButton.TabIndex = 29;
            this.keyboardSigRadioButton.TabStop = true;
            this.keyboardSigRadioButton.Text = "Keyboard";
            this.keyboardSigRadioButton.UseVisualStyleBackColor = true;
            // 
            // gewaSigRadioButton
            // 
            this.gewaSigRadioButton.AutoSize = true;
            this.gewaSigRadioButton.Location = new System.Drawing.Point(146, 53);
            this.gewaSigRadioButton.Name = "gewaSigRadioButton";
            this.gewaSigRadioButton.Size = new System.Drawing.Size(58, 17);
            this.gewaSigRadioButton.TabIndex = 30;
            this.gewaSigRadioButton.TabStop = true;
            this.gewaSigRadioButton.Text = "GEWA";
            this.gewaSigRadioButton.UseVisualStyleBackColor = true;
            // 
            // EditAVDeviceDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(282, 415);
            this.Controls.Add(this.groupBox);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "EditAVDeviceDialog";
            this.Text = "New Device";
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.signalTypeGroupBox.ResumeLayout(false);
            this.signalTypeGroupBox.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        /// <summary>
        /// Reflects the user's input only after OK has been clicked.
        /// </summary>
        public AVDevice AVDevice
        {
            get
            {
                return avDevice;
            }
        }

        /// <summary>
        /// The list style (DropDownList) keeps the item the constructor selects, so SelectedItem is not null here.
        /// </summary>
        protected AVDevice.AVDeviceType GetAVDeviceType()
        {
            return (AVDevice.AVDeviceType)Enum.Parse(typeof(AVDevice.AVDeviceType), (String)(devTypeComboBox.SelectedItem));
        }

        /// <summary>
        /// The setter lets a caller reset or force the flag.
        /// </summary>
        public bool Changed
        {
            get
            {
                return changed;
            }
            set
            {
                changed = value;
            }
        }

        /// <summary>
        /// Decoder class held apart from the device until OK; an empty or null value makes OK write
        /// "default".
        /// </summary>
        internal String DecoderClass
        {
            get { return decoderClass; }
            set { decoderClass = value; }
        }

        internal AVDevice.RcCorrectionData RCCorrection
        {
            get { return rcCorr; }
            set { rcCorr = value; }
        }

        /// <summary>
        /// Text fields and the type are copied without comparison, because typing or selecting has
        /// already set changed. The flags, decoder class and RC correction set changed only when
        /// they differ.
        /// </summary>
        private void OkButtonClick(object sender, EventArgs e)
        {
            avDevice.Name = devNameTextBox.Text;
            avDevice.DeviceType = GetAVDeviceType();
            avDevice.Manufacturer = manufTextBox.Text;
            avDevice.DeviceModelNumber = devModelTextBox.Text;
            avDevice.RemoteModelNumber = remoteModelTextBox.Text;
            if (avDevice.DoubleSignals != doubleSigCheckBox.Checked)
            {
                avDevice.DoubleSignals = doubleSigCheckBox.Checked;
                changed = true;
            }

            if (avDevice.KeyboardSignals != keyboardSigRadioButton.Checked)
            {
                avDevice.KeyboardSignals = keyboardSigRadioButton.Checked;
                changed = true;
            }

            if (avDevice.Xmp1Signals != xmpSigRadioButton.Checked)
            {
                avDevice.Xmp1Signals = xmpSigRadioButton.Checked;
                changed = true;
            }

            if (avDevice.GewaSignals != gewaSigRadioButton.Checked)
            {
                avDevice.GewaSignals = gewaSigRadioButton.Checked;
                changed = true;
            }

            // Example: if the device already has "default" and decoderClass is empty, the else
            // branch still writes "default" and marks a change, while a non-empty equal value
            // leaves changed alone.
            if (!String.IsNullOrEmpty(decoderClass))
            {
                if (avDevice.DecoderClass != decoderClass)
                {
                    avDevice.DecoderClass = decoderClass;
                    changed = true;
                }
            }
            else
            {
                avDevice.DecoderClass = "default";
                changed = true;
            }

            // Only useDefault and rcCorrVal are compared; when either differs, the working copy
            // object itself becomes the device's RC correction.
            if (avDevice.RCCorrection.useDefault != rcCorr.useDefault ||
                avDevice.RCCorrection.rcCorrVal != rcCorr.rcCorrVal)
            {
                avDevice.RCCorrection = rcCorr;    
                changed = true;
            }
        }

        /// <summary>
        /// KeyPress version for the text boxes; the EventArgs overload below serves the combo box.
        /// </summary>
        private void DataChanged(object sender, KeyPressEventArgs e)
        {
            changed = true;
        }

        /// <summary>
        /// Modal; the Advanced dialog receives this dialog, whose DecoderClass and RCCorrection
        /// hold the values OK will apply.
        /// </summary>
        private void AdvButtonClick(object sender, EventArgs e)
        {
            new AdvancedDeviceDialog(this).ShowDialog();
        }

        private void DataChanged(object sender, EventArgs e)
        {
            changed = true;
        }
    }
}
