/*
 * A dialog that shows an IR packet and lets the user edit it, with a hosted WPF viewer drawing the
 * waveform. Assigning the IRPacket property clones the packet and loads the controls from the
 * clone. For a double signal, a part selector picks which half is loaded. Each control's change
 * handler writes its value back into the clone, or into the selected part of a double signal,
 * redraws the viewer and raises DataChanged. The caller reads IRPacket back, typically after the
 * OK button closes the dialog. For XMP1 signals, four parameter boxes replace direct editing and
 * regenerate the signal data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ObvaRo.IR;
using ObvaRo.IR.Protocols;
using System.Windows.Forms.Integration;
using ObvaRo.Gui.SignalView.WpfSignalViewer;

namespace ObvaRo.Gui.SignalView
{
    public class ModulatedSignalViewForm : Form
    {
        /// <summary>
        /// Length table shown in the list box; the signal bytes index into it. SetGuiState takes it
        /// from the loaded part, and the add and edit actions change it.
        /// </summary>
        protected double[] tempLenValues;
        /// <summary>
        /// Working copy owned by this form, never the caller's object; every edit handler writes
        /// into it or into one of its parts.
        /// </summary>
        protected IRPacket sig;
        /// <summary>
        /// Backing field for DataChanged, kept in step with the red "Data Changed" label.
        /// </summary>
        private bool dataChanged;
        private GroupBox groupBox;
        private Button editLengthButton;
        private Button addLengthButton;
        private NumericUpDown sigPauseBox;
        private NumericUpDown noRepeatsBox;
        private NumericUpDown carrierFreqBox;
        private SignalBytesTextBox repSigTextBox;
        private Label repSigLabel;
        private SignalBytesTextBox mainSigTextBox;
        private Label mainSigLabel;
        private Label label7;
        private Label label6;
        private Label label2;
        private ListBox lengthValueListBox;
        private Label label1;
        private Panel panel1;
        private Button okButton;
        private Button cancelButton;
        private Label label5;
        private ComboBox doubleSignalPartBox;
        private Label upSigLabel;
        private SignalBytesTextBox upSigTextBox;
        private TextBox sigNameBox;
        private GroupBox xmp1GroupBox;
        private Label label3;
        private Label label4;
        private Label label9;
        private Label label8;
        private NumericUpDown regCodeNumericUpDown;
        private NumericUpDown keyDataNumericUpDown;
        private NumericUpDown tagNumericUpDown;
        private NumericUpDown ownerNumericUpDown;
        private Label invalidXmpLabel;
        private Label dataChangedLabel;
        private SplitContainer splitContainer1;
        private ElementHost elementHost1;
        private SignalViewer signalViewer;
        private Container components;

        /// <summary>
        /// Read-only mode disables the whole editing group box, but the OK and Cancel buttons sit
        /// outside it and stay usable.
        /// </summary>
        public ModulatedSignalViewForm(bool isReadOnly = false)
        {
            InitializeComponent();
            groupBox.Enabled = !isReadOnly;
            dataChangedLabel.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// Layout: a horizontal splitter holds the editing group box on top and the ElementHost
        /// with the WPF viewer below. The OK and Cancel buttons set DialogResult, so a modal
        /// ShowDialog closes on either. The XMP1 box, the key-up row and the part selector start
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.dataChangedLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.xmp1GroupBox = new System.Windows.Forms.GroupBox();
            this.invalidXmpLabel = new System.Windows.Forms.Label();
            this.ownerNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.tagNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.keyDataNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.regCodeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label9 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.sigNameBox = new System.Windows.Forms.TextBox();
            this.upSigLabel = new System.Windows.Forms.Label();
            this.upSigTextBox = new ObvaRo.Gui.SignalView.SignalBytesTextBox();
            this.doubleSignalPartBox = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.editLengthButton = new System.Windows.Forms.Button();
            this.addLengthButton = new System.Windows.Forms.Button();
            this.sigPauseBox = new System.Windows.Forms.NumericUpDown();
            this.noRepeatsBox = new System.Windows.Forms.NumericUpDown();
            this.carrierFreqBox = new System.Windows.Forms.NumericUpDown();
            this.repSigTextBox = new ObvaRo.Gui.SignalView.SignalBytesTextBox();
            this.repSigLabel = new System.Windows.Forms.Label();
            this.mainSigTextBox = new ObvaRo.Gui.SignalView.SignalBytesTextBox();
            this.mainSigLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lengthValueListBox = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.signalViewer = new ObvaRo.Gui.SignalView.WpfSignalViewer.SignalViewer();
            this.panel1.SuspendLayout();
            this.groupBox.SuspendLayout();
            this.xmp1GroupBox.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ownerNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tagNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keyDataNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.regCodeNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sigPauseBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.noRepeatsBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.carrierFreqBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.Controls.Add(this.dataChangedLabel);
            this.panel1.Controls.Add(this.okButton);
            this.panel1.Controls.Add(this.cancelButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel1.Location = new System.Drawing.Point(0, 532);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(823, 34);
            this.panel1.TabIndex = 9;
            // 
            // dataChangedLabel
            // 
            this.dataChangedLabel.AutoSize = true;
            this.dataChangedLabel.ForeColor = System.Drawing.Color.Red;
            this.dataChangedLabel.Location = new System.Drawing.Point(8, 12);
            this.dataChangedLabel.Name = "dataChangedLabel";
            this.dataChangedLabel.Size = new System.Drawing.Size(76, 13);
            this.dataChangedLabel.TabIndex = 16;
            this.dataChangedLabel.Text = "Data Changed";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(645, 6);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(74, 23);
            this.okButton.TabIndex = 14;
            this.okButton.Text = "OK";
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(740, 6);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";
            // 
            // groupBox
            // 
            this.groupBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox.Controls.Add(this.xmp1GroupBox);
            this.groupBox.Controls.Add(this.sigNameBox);
            this.groupBox.Controls.Add(this.upSigLabel);
            this.groupBox.Controls.Add(this.upSigTextBox);
            this.groupBox.Controls.Add(this.doubleSignalPartBox);
            this.groupBox.Controls.Add(this.label5);
            this.groupBox.Controls.Add(this.editLengthButton);
            this.groupBox.Controls.Add(this.addLengthButton);
            this.groupBox.Controls.Add(this.sigPauseBox);
            this.groupBox.Controls.Add(this.noRepeatsBox);
            this.groupBox.Controls.Add(this.carrierFreqBox);
            this.groupBox.Controls.Add(this.repSigTextBox);
            this.groupBox.Controls.Add(this.repSigLabel);
            this.groupBox.Controls.Add(this.mainSigTextBox);
            this.groupBox.Controls.Add(this.mainSigLabel);
            this.groupBox.Controls.Add(this.label7);
            this.groupBox.Controls.Add(this.label6);
            this.groupBox.Controls.Add(this.label2);
            this.groupBox.Controls.Add(this.lengthValueListBox);
            this.groupBox.Controls.Add(this.label1);
            this.groupBox.Location = new System.Drawing.Point(3, 0);
            this.groupBox.MinimumSize = new System.Drawing.Size(300, 200);
            this.groupBox.Name = "groupBox";
            this.groupBox.Size = new System.Drawing.Size(817, 337);
            this.groupBox.TabIndex = 4;
            this.groupBox.TabStop = false;
            // 
            // xmp1GroupBox
            // 
            this.xmp1GroupBox.Controls.Add(this.invalidXmpLabel);
            this.xmp1GroupBox.Controls.Add(this.ownerNumericUpDown);
            this.xmp1GroupBox.Controls.Add(this.tagNumericUpDown);
            this.xmp1GroupBox.Controls.Add(this.keyDataNumericUpDown);
            this.xmp1GroupBox.Controls.Add(this.regCodeNumericUpDown);
            this.xmp1GroupBox.Controls.Add(this.label9);
            this.xmp1GroupBox.Controls.Add(this.label8);
            this.xmp1GroupBox.Controls.Add(this.label4);
            this.xmp1GroupBox.Controls.Add(this.label3);
            this.xmp1GroupBox.Location = new System.Drawing.Point(467, 19);
            this.xmp1GroupBox.Name = "xmp1GroupBox";
            this.xmp1GroupBox.Size = new System.Drawing.Size(228, 156);
            this.xmp1GroupBox.TabIndex = 24;
            this.xmp1GroupBox.TabStop = false;
            this.xmp1GroupBox.Text = "XMP1 Details";
            this.xmp1GroupBox.Visible = false;
            // 
            // invalidXmpLabel
            // 
            this.invalidXmpLabel.AutoSize = true;
            this.invalidXmpLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.invalidXmpLabel.ForeColor = System.Drawing.Color.Red;
            this.invalidXmpLabel.Location = new System.Drawing.Point(50, 132);
            this.invalidXmpLabel.Name = "invalidXmpLabel";
            this.invalidXmpLabel.Size = new System.Drawing.Size(113, 13);
            this.invalidXmpLabel.TabIndex = 25;
            this.invalidXmpLabel.Text = "Invalid XMP1 Data";
            this.invalidXmpLabel.Visible = false;
            // 
            // ownerNumericUpDown
            // 
            this.ownerNumericUpDown.Location = new System.Drawing.Point(102, 101);
            this.ownerNumericUpDown.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.ownerNumericUpDown.Name = "ownerNumericUpDown";
            this.ownerNumericUpDown.Size = new System.Drawing.Size(100, 20);
            this.ownerNumericUpDown.TabIndex = 11;
            this.ownerNumericUpDown.ValueChanged += new System.EventHandler(this.OwnerNumericUpDownValueChanged);
            // 
            // tagNumericUpDown
            // 
            this.tagNumericUpDown.Location = new System.Drawing.Point(102, 77);
            this.tagNumericUpDown.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.tagNumericUpDown.Name = "tagNumericUpDown";
            this.tagNumericUpDown.Size = new System.Drawing.Size(100, 20);
            this.tagNumericUpDown.TabIndex = 10;
            this.tagNumericUpDown.ValueChanged += new System.EventHandler(this.TagNumericUpDownValueChanged);
            // 
            // keyDataNumericUpDown
            // 
            this.keyDataNumericUpDown.Location = new System.Drawing.Point(102, 53);
            this.keyDataNumericUpDown.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.keyDataNumericUpDown.Name = "keyDataNumericUpDown";
            this.keyDataNumericUpDown.Size = new System.Drawing.Size(100, 20);
            this.keyDataNumericUpDown.TabIndex = 9;
            this.keyDataNumericUpDown.ValueChanged += new System.EventHandler(this.KeyDataNumericUpDownValueChanged);
            // 
            // regCodeNumericUpDown
            // 
            this.regCodeNumericUpDown.Location = new System.Drawing.Point(102, 28);
            this.regCodeNumericUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.regCodeNumericUpDown.Name = "regCodeNumericUpDown";
            this.regCodeNumericUpDown.Size = new System.Drawing.Size(100, 20);
            this.regCodeNumericUpDown.TabIndex = 8;
            this.regCodeNumericUpDown.ValueChanged += new System.EventHandler(this.RegCodeNumericUpDownValueChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(38, 103);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(41, 13);
            this.label9.TabIndex = 4;
            this.label9.Text = "Owner:";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(50, 79);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(29, 13);
            this.label8.TabIndex = 3;
            this.label8.Text = "Tag:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(25, 55);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(54, 13);
            this.label4.TabIndex = 2;
            this.label4.Text = "Key Data:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 28);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Reg Code:";
            // 
            // sigNameBox
            // 
            this.sigNameBox.Location = new System.Drawing.Point(154, 19);
            this.sigNameBox.Name = "sigNameBox";
            this.sigNameBox.Size = new System.Drawing.Size(94, 20);
            this.sigNameBox.TabIndex = 23;
            this.sigNameBox.TextChanged += new System.EventHandler(this.SigNameBoxTextChanged);
            // 
            // upSigLabel
            // 
            this.upSigLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.upSigLabel.Location = new System.Drawing.Point(6, 300);
            this.upSigLabel.Name = "upSigLabel";
            this.upSigLabel.Size = new System.Drawing.Size(134, 23);
            this.upSigLabel.TabIndex = 22;
            this.upSigLabel.Text = "Key Up Signal Data:";
            this.upSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.upSigLabel.Visible = false;
            // 
            // upSigTextBox
            // 
            this.upSigTextBox.AllowToggleBits = false;
            this.upSigTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.upSigTextBox.BackColor = System.Drawing.Color.Tomato;
            this.upSigTextBox.LengthValueCount = 0;
            this.upSigTextBox.Location = new System.Drawing.Point(152, 302);
            this.upSigTextBox.Multiline = false;
            this.upSigTextBox.Name = "upSigTextBox";
            this.upSigTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.upSigTextBox.Size = new System.Drawing.Size(657, 20);
            this.upSigTextBox.TabIndex = 21;
            this.upSigTextBox.Text = "";
            this.upSigTextBox.Visible = false;
            // 
            // doubleSignalPartBox
            // 
            this.doubleSignalPartBox.FormattingEnabled = true;
            this.doubleSignalPartBox.Items.AddRange(new object[] {
            "Signal 1",
            "Signal 2"});
            this.doubleSignalPartBox.Location = new System.Drawing.Point(254, 19);
            this.doubleSignalPartBox.Name = "doubleSignalPartBox";
            this.doubleSignalPartBox.Size = new System.Drawing.Size(121, 21);
            this.doubleSignalPartBox.TabIndex = 20;
            this.doubleSignalPartBox.Visible = false;
            this.doubleSignalPartBox.SelectedIndexChanged += new System.EventHandler(this.DoubleSignalPartBoxSelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(78, 22);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(68, 13);
            this.label5.TabIndex = 19;
            this.label5.Text = "Signal name:";
            // 
            // editLengthButton
            // 
            this.editLengthButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.editLengthButton.Location = new System.Drawing.Point(254, 100);
            this.editLengthButton.Name = "editLengthButton";
            this.editLengthButton.Size = new System.Drawing.Size(56, 23);
            this.editLengthButton.TabIndex = 17;
            this.editLengthButton.Text = "Edit";
            this.editLengthButton.Click += new System.EventHandler(this.EditLengthButtonClick);
            // 
            // addLengthButton
            // 
            this.addLengthButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.addLengthButton.Location = new System.Drawing.Point(254, 71);
            this.addLengthButton.Name = "addLengthButton";
            this.addLengthButton.Size = new System.Drawing.Size(56, 23);
            this.addLengthButton.TabIndex = 16;
            this.addLengthButton.Text = "Add";
            this.addLengthButton.Click += new System.EventHandler(this.AddLengthButtonClick);
            // 
            // sigPauseBox
            // 
            this.sigPauseBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.sigPauseBox.DecimalPlaces = 2;
            this.sigPauseBox.Location = new System.Drawing.Point(152, 198);
            this.sigPauseBox.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.sigPauseBox.Name = "sigPauseBox";
            this.sigPauseBox.Size = new System.Drawing.Size(96, 20);
            this.sigPauseBox.TabIndex = 15;
            this.sigPauseBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.sigPauseBox.ValueChanged += new System.EventHandler(this.SigPauseBoxValueChanged);
            // 
            // noRepeatsBox
            // 
            this.noRepeatsBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.noRepeatsBox.Location = new System.Drawing.Point(152, 224);
            this.noRepeatsBox.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.noRepeatsBox.Name = "noRepeatsBox";
            this.noRepeatsBox.Size = new System.Drawing.Size(96, 20);
            this.noRepeatsBox.TabIndex = 4;
            this.noRepeatsBox.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.noRepeatsBox.ValueChanged += new System.EventHandler(this.NumberOfRepeatsBoxValueChanged);
            // 
            // carrierFreqBox
            // 
            this.carrierFreqBox.DecimalPlaces = 3;
            this.carrierFreqBox.Location = new System.Drawing.Point(154, 45);
            this.carrierFreqBox.Maximum = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.carrierFreqBox.Name = "carrierFreqBox";
            this.carrierFreqBox.Size = new System.Drawing.Size(96, 20);
            this.carrierFreqBox.TabIndex = 1;
            this.carrierFreqBox.Value = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.carrierFreqBox.ValueChanged += new System.EventHandler(this.CarrierFreqBoxValueChanged);
            // 
            // repSigTextBox
            // 
            this.repSigTextBox.AllowToggleBits = false;
            this.repSigTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.repSigTextBox.BackColor = System.Drawing.Color.Tomato;
            this.repSigTextBox.LengthValueCount = 0;
            this.repSigTextBox.Location = new System.Drawing.Point(152, 276);
            this.repSigTextBox.Multiline = false;
            this.repSigTextBox.Name = "repSigTextBox";
            this.repSigTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.repSigTextBox.Size = new System.Drawing.Size(657, 20);
            this.repSigTextBox.TabIndex = 6;
            this.repSigTextBox.Text = "";
            this.repSigTextBox.SignalDataChanged += new ObvaRo.Gui.SignalView.SignalBytesTextBox.SignalDataChangedHandler(this.RepSigTextBoxSignalDataChanged);
            // 
            // repSigLabel
            // 
            this.repSigLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.repSigLabel.Location = new System.Drawing.Point(6, 274);
            this.repSigLabel.Name = "repSigLabel";
            this.repSigLabel.Size = new System.Drawing.Size(140, 23);
            this.repSigLabel.TabIndex = 14;
            this.repSigLabel.Text = "Repeat Signal Data:";
            this.repSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mainSigTextBox
            // 
            this.mainSigTextBox.AllowToggleBits = false;
            this.mainSigTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mainSigTextBox.BackColor = System.Drawing.Color.Tomato;
            this.mainSigTextBox.LengthValueCount = 0;
            this.mainSigTextBox.Location = new System.Drawing.Point(152, 250);
            this.mainSigTextBox.Multiline = false;
            this.mainSigTextBox.Name = "mainSigTextBox";
            this.mainSigTextBox.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.mainSigTextBox.Size = new System.Drawing.Size(657, 20);
            this.mainSigTextBox.TabIndex = 5;
            this.mainSigTextBox.Text = "";
            this.mainSigTextBox.SignalDataChanged += new ObvaRo.Gui.SignalView.SignalBytesTextBox.SignalDataChangedHandler(this.MainSigTextBoxSignalDataChanged);
            // 
            // mainSigLabel
            // 
            this.mainSigLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.mainSigLabel.Location = new System.Drawing.Point(6, 248);
            this.mainSigLabel.Name = "mainSigLabel";
            this.mainSigLabel.Size = new System.Drawing.Size(140, 23);
            this.mainSigLabel.TabIndex = 12;
            this.mainSigLabel.Text = "Main Signal Data:";
            this.mainSigLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label7
            // 
            this.label7.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label7.Location = new System.Drawing.Point(34, 221);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(112, 23);
            this.label7.TabIndex = 10;
            this.label7.Text = "No. of Repeats:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label6
            // 
            this.label6.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.label6.Location = new System.Drawing.Point(10, 195);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(136, 23);
            this.label6.TabIndex = 7;
            this.label6.Text = "Main/Repeat Pause (ms):";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(18, 71);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 23);
            this.label2.TabIndex = 4;
            this.label2.Text = "Length Values (ms):";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lengthValueListBox
            // 
            this.lengthValueListBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lengthValueListBox.IntegralHeight = false;
            this.lengthValueListBox.Location = new System.Drawing.Point(152, 71);
            this.lengthValueListBox.Name = "lengthValueListBox";
            this.lengthValueListBox.Size = new System.Drawing.Size(96, 121);
            this.lengthValueListBox.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 42);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Carrier Frequency (kHz):";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.groupBox);
            this.splitContainer1.Panel1.Margin = new System.Windows.Forms.Padding(3);
            this.splitContainer1.Panel1MinSize = 260;
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.elementHost1);
            this.splitContainer1.Panel2MinSize = 120;
            this.splitContainer1.Size = new System.Drawing.Size(823, 528);
            this.splitContainer1.SplitterDistance = 339;
            this.splitContainer1.TabIndex = 9;
            // 
            // elementHost1
            // 
            this.elementHost1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.elementHost1.Location = new System.Drawing.Point(3, 0);
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Size = new System.Drawing.Size(817, 185);
            this.elementHost1.TabIndex = 9;
            this.elementHost1.Text = "elementHost1";
            this.elementHost1.Child = this.signalViewer;
            // 
            // ModulatedSignalViewForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(823, 566);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(440, 600);
            this.Name = "ModulatedSignalViewForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "IR Signal Data";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox.ResumeLayout(false);
            this.groupBox.PerformLayout();
            this.xmp1GroupBox.ResumeLayout(false);
            this.xmp1GroupBox.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ownerNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tagNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keyDataNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.regCodeNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sigPauseBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.noRepeatsBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.carrierFreqBox)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Loads every control from one packet or part. Setting the controls fires their change
        /// handlers, which write the same values back and set DataChanged, so callers clear
        /// DataChanged afterwards.
        /// </summary>
        protected void SetGuiState(IRPacket newSig)
        {
            if (newSig == null) return;
            
            sigNameBox.Text = newSig.Name;

            // Only modulated signals carry a carrier, lengths, pause and repeats. Other packet
            // types keep whatever those controls already show.
            if (newSig is ModulatedSignal modSig)
            {
                tempLenValues = modSig.Lengths;
                // The signal stores hertz and the box shows kHz, e.g. 36000 Hz appears as 36.000.
                // The NumericUpDown throws if the result falls outside 0 to 500.
                carrierFreqBox.Value = (decimal) modSig.ModulationFreq / 1000;
                SetLengthValues();
                sigPauseBox.Value = (decimal) modSig.IntraSigPause;
                noRepeatsBox.Value = modSig.NoRepeats;
                if (modSig is XMP1Signal xmp1Sig) SetXmp1GuiState(xmp1Sig);
            }
            
            // Keyboard signals have three parts, so the labels are renamed and the hidden key-up
            // row is shown. The main and repeat boxes then hold key-down and key-hold data.
            if (newSig is IKeyboardSignal)
            {
                upSigTextBox.FromSignal(newSig, SignalBytesTextBox.SignalPart.KeyUp);
                mainSigTextBox.FromSignal(newSig, SignalBytesTextBox.SignalPart.KeyDown);
                repSigTextBox.FromSignal(newSig, SignalBytesTextBox.SignalPart.KeyHold);
                mainSigLabel.Text = "Key Down Signal Data:";
                repSigLabel.Text = "Key Hold Signal Data:";
                upSigLabel.Visible = true;
                upSigTextBox.Visible = true;
            }
            else
            {
                mainSigTextBox.FromSignal(newSig, SignalBytesTextBox.SignalPart.MainSignal);
                repSigTextBox.FromSignal(newSig, SignalBytesTextBox.SignalPart.RepeatSignal);
            }
            
            // A packet that is not a ModulatedSignal gives the viewer null.
            signalViewer.Signal = newSig as ModulatedSignal;
        }

        /// <summary>
        /// Shows the XMP1 parameter box and fills it from the signal's decoded data. On success,
        /// raw editing is disabled, because the data is regenerated from the four parameters.
        /// </summary>
        protected void SetXmp1GuiState(XMP1Signal xmpSignal)
        {
            Text = "XMP1 IR Signal";
            xmp1GroupBox.Visible = true;
            try
            {
                // Decodes the parameters from the current data. A throw here, or a decoded value
                // beyond a box's maximum, lands in the catch.
                xmpSignal.SetXmp1ParamsFromModSigData();
                regCodeNumericUpDown.Value = xmpSignal.RegCode;
                keyDataNumericUpDown.Value = xmpSignal.KeyData;
                tagNumericUpDown.Value = xmpSignal.Tag;
                ownerNumericUpDown.Value = xmpSignal.Owner;
                carrierFreqBox.Enabled = false;
                addLengthButton.Enabled = false;
                editLengthButton.Enabled = false;
                sigPauseBox.Enabled = false;
                mainSigTextBox.Enabled = false;
                repSigTextBox.Enabled = false;
                upSigTextBox.Enabled = false;
            }
            catch
            {
                // When decoding fails, the parameter boxes are locked and the warning is shown.
                // The raw controls stay enabled, since they run only on the success path.
                regCodeNumericUpDown.Enabled = keyDataNumericUpDown.Enabled = tagNumericUpDown.Enabled = ownerNumericUpDown.Enabled = false;
                invalidXmpLabel.Visible = true;
            }
        }

        /// <summary>
        /// Rebuilds the list as "index - value" with three decimals, e.g. {0.56, 1.69} gives "0 -
        /// 0.560" and "1 - 1.690". EditLengthValue parses this exact format back.
        /// </summary>
        protected void SetLengthValues()
        {
            lengthValueListBox.Items.Clear();
            if (tempLenValues == null) return;
            
            for (int i = 0; i < tempLenValues.Length; i++)
                lengthValueListBox.Items.Add($"{i} - {tempLenValues[i]:F3}");
            
            // Tells each bytes box how many length entries exist. This also happens on the null
            // path before the early return, which leaves the counts unchanged.
            mainSigTextBox.LengthValueCount = tempLenValues.Length;
            repSigTextBox.LengthValueCount = tempLenValues.Length;
            upSigTextBox.LengthValueCount = tempLenValues.Length;
        }

        #region Properties

        /// <summary>
        /// Raised by every edit handler and cleared only by the IRPacket setter. The label is shown
        /// whenever the flag is true.
        /// </summary>
        public bool DataChanged
        {
            get { return dataChanged;}
            private set { dataChanged = value; dataChangedLabel.Visible = value;}
        }
        
        public IRPacket IRPacket
        {
            set
            {
                // Cloning keeps edits away from the caller's packet until it reads IRPacket back.
                sig = value.Clone();
                if (sig is ModulatedSignal)
                    SetGuiState(sig);
                else if (sig is DoubleSignal)
                {
                    // The selector starts at -1, so setting 0 fires its handler, which loads
                    // Signal1 through SetGuiState.
                    doubleSignalPartBox.SelectedIndex = 0;
                    doubleSignalPartBox.Visible = true;
                }
                // Cleared last, because loading the controls fires handlers that have already set
                // the flag.
                DataChanged = false;
            }
            get { return sig; }
        }

        #endregion

        /// <summary>
        /// Recovers the index and value from the selected item's text rather than from a separate
        /// store. It shows the dialog and, if the value changed, writes the new value into
        /// tempLenValues and rebuilds the list.
        /// </summary>
        protected void EditLengthValue(bool edit)
        {
            string lengthValueString = (string) lengthValueListBox.SelectedItem;
            if (lengthValueString == null) return;
            
            Regex lengthValueRegex = new Regex("(?<lenNo>[0-9]+) - (?<lenValue>[0-9]+.[0-9]+)");
            Match regMatch = lengthValueRegex.Match(lengthValueString);
            if (!regMatch.Success) return;
            
            // For the item "3 - 12.500", lengthValueNo is 3 and lengthValue is 12.5. The new value
            // then replaces tempLenValues[3].
            int lengthValueNo = int.Parse(regMatch.Result("${lenNo}"));
            double lengthValue = double.Parse(regMatch.Result("${lenValue}"));
            
            LengthValueDialog lengthValueDialog = new LengthValueDialog(lengthValueNo, edit)
            {
                LengthValue = lengthValue
            };

            // Cancel, or OK with the same value, leaves the table and DataChanged untouched.
            if (lengthValueDialog.ShowDialog() == DialogResult.OK)
            {
                double newLengthValue =  lengthValueDialog.LengthValue;
                if (lengthValue != newLengthValue)
                {
                    tempLenValues[lengthValueNo] = newLengthValue;
                    SetLengthValues();
                    DataChanged = true;
                }
            }
            
            lengthValueDialog.Dispose();
        }

        private void UpdateViewOnXmpParamChange()
        {
            if (!(sig is XMP1Signal xmpSig)) return;
            xmpSig.CreateModSigDataFromXmpParams();
            mainSigTextBox.FromSignal(sig, SignalBytesTextBox.SignalPart.MainSignal);
            repSigTextBox.FromSignal(sig, SignalBytesTextBox.SignalPart.RepeatSignal);
        }

        private void LengthValueListBoxDoubleClick(object sender, EventArgs e)
        {
            EditLengthValue(true);
        }
        
        private void AddLengthButtonClick(object sender, EventArgs e)
        {
            // The next index is the current count, or 0 when there is no table, and the dialog
            // starts at 1. On OK, the table is copied into an array one entry longer with the new
            // value last.
            LengthValueDialog lengthValueDialog = new LengthValueDialog(tempLenValues?.Length ?? 0, false)
            {
                LengthValue = 1
            };
            
            if (lengthValueDialog.ShowDialog() == DialogResult.OK)
            {
                double[] newTempLenValues; 
                if (tempLenValues == null)
                    newTempLenValues = new [] {lengthValueDialog.LengthValue};
                else
                {
                    newTempLenValues = new double[tempLenValues.Length + 1];
                    tempLenValues.CopyTo(newTempLenValues, 0);
                    newTempLenValues[newTempLenValues.Length - 1] = lengthValueDialog.LengthValue;
                }
                tempLenValues = newTempLenValues;
                // A new array is built, so it has to be assigned to the selected part's Lengths
                // explicitly for the signal to see it.
                if (GetSelectedPart() is ModulatedSignal lenSig) lenSig.Lengths = tempLenValues;
                SetLengthValues();
                DataChanged = true;
            }
            
            lengthValueDialog.Dispose();
        }

        private void EditLengthButtonClick(object sender, EventArgs e)
        {
            EditLengthValue(true);
        }

        private void MainSigTextBoxSignalDataChanged(byte[] newsignaldata)
        {
            // Only typed data is written back; data loaded into the box is the part's own.
            if (mainSigTextBox.Focused && GetSelectedPart() is ModulatedSignal modSig)
            {
                modSig.MainSignal = newsignaldata;
                // Toggle bits are rebuilt from both boxes, so an edit in one box keeps the other
                // box's bits.
                modSig.ToggleData = GetFullToggleData().ToArray();
                signalViewer.Redraw();
            }
            DataChanged = true;
        }

        private void RepSigTextBoxSignalDataChanged(byte[] newsignaldata)
        {
            if (repSigTextBox.Focused && GetSelectedPart() is ModulatedSignal modSig)
            {
                modSig.RepeatSignal = newsignaldata;
                modSig.ToggleData = GetFullToggleData().ToArray();
                signalViewer.Redraw();
            }
            DataChanged = true;
        }

        /// <summary>
        /// Main-box bits come first, then repeat-box bits. For example, two main and one repeat
        /// give three entries in that order; a box with null data adds none.
        /// </summary>
        private IEnumerable<ToggleBit> GetFullToggleData()
        {
            if (mainSigTextBox.ToggleData != null)
                foreach (ToggleBit tb in mainSigTextBox.ToggleData)
                    yield return tb;
            
            if (repSigTextBox.ToggleData != null)
                foreach (ToggleBit tb in repSigTextBox.ToggleData)
                    yield return tb;
        }

        /// <summary>
        /// For a double signal, index 0 gives Signal1 and any other index, including -1, gives
        /// Signal2. Other packets are edited whole.
        /// </summary>
        private IRPacket GetSelectedPart()
        {
            if (sig is DoubleSignal dblSig)
                return doubleSignalPartBox.SelectedIndex == 0 ? dblSig.Signal1 : dblSig.Signal2;
            return sig;
        }

        private void DoubleSignalPartBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            DoubleSignal dblSig = sig as DoubleSignal;
            // Reloading fires the control handlers, and they write back into the newly selected
            // part because GetSelectedPart reads the same index.
            SetGuiState(doubleSignalPartBox.SelectedIndex == 0 ? dblSig.Signal1 : dblSig.Signal2);
        }

        private void RegCodeNumericUpDownValueChanged(object sender, EventArgs e)
        {
            // The box maximum of 65535 bounds the value. Each parameter change regenerates the
            // signal data through UpdateXmpParam.
            UpdateXmpParam(sender, (s, x) => s.RegCode = (int) x);
        }

        private void KeyDataNumericUpDownValueChanged(object sender, EventArgs e)
        {
            // Box maxima (255 for key data, 15 for tag and owner) keep these byte casts in range.
            UpdateXmpParam(sender, (s, x) => s.KeyData = (byte) x);
        }

        private void TagNumericUpDownValueChanged(object sender, EventArgs e)
        {
            UpdateXmpParam(sender, (s, x) => s.Tag = (byte) x);
        }

        private void OwnerNumericUpDownValueChanged(object sender, EventArgs e)
        {
            UpdateXmpParam(sender, (s, x) => s.Owner = (byte) x);
        }

        private void SigNameBoxTextChanged(object sender, EventArgs e)
        {
            // The name goes to the selected part, so each half of a double signal keeps its own
            // name.
            GetSelectedPart().Name = sigNameBox.Text;
            DataChanged = true;
        }

        private void SigPauseBoxValueChanged(object sender, EventArgs e)
        {
            UpdateModSigParam(GetSelectedPart() as ModulatedSignal, (double)sigPauseBox.Value, (s, x) => s.IntraSigPause = (double)x);
        }

        private void NumberOfRepeatsBoxValueChanged(object sender, EventArgs e)
        {
            // Same part choice as GetSelectedPart, written inline.
            IRPacket sigPart = sig;
            if (sig is DoubleSignal dblSig)
                sigPart = doubleSignalPartBox.SelectedIndex == 0 ? dblSig.Signal1 : dblSig.Signal2;
            
            UpdateModSigParam(sigPart as ModulatedSignal, (int)noRepeatsBox.Value, (s, x) => s.NoRepeats = (int)x);
        }

        private void CarrierFreqBoxValueChanged(object sender, EventArgs e)
        {
            // The box holds kHz and the signal holds hertz, e.g. 38.000 is stored as 38000.
            UpdateModSigParam(GetSelectedPart() as ModulatedSignal, (double)carrierFreqBox.Value, (s, x) => s.ModulationFreq = (double)x*1000);
        }

        private void UpdateXmpParam(object sender, Action<XMP1Signal, decimal> updateSignal)
        {
            // Casts the whole packet, not the selected part, and requires the sender to be one of
            // the four parameter boxes.
            XMP1Signal xmp1 = (XMP1Signal) sig;
            NumericUpDown numUpDown = (NumericUpDown)sender;
            updateSignal(xmp1, numUpDown.Value);
            
            UpdateViewOnXmpParamChange();
            DataChanged = true;
        }

        private void UpdateModSigParam(ModulatedSignal modSig, object value, Action<ModulatedSignal, object> updateSignal)
        {
            // A null signal, a part that is not a modulated signal, changes nothing and does not
            // mark the data as changed.
            if (modSig == null) return;
            updateSignal(modSig, value);
            // The viewer is asked to redraw after each parameter change, so the waveform follows
            // every edit.
            signalViewer.Redraw();
            DataChanged = true;
        }
    }
}
