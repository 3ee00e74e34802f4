/*
 * Edits a device's decoder class and RC detector correction for an EditAVDeviceDialog. The
 * constructor copies the parent's values into the controls, and the OK handler writes them back.
 * Cancel leaves the parent untouched.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;

namespace ObvaRo.Gui.SignalTree
{
	public class AdvancedDeviceDialog : Form
	{
		#region Member Variables
		protected EditAVDeviceDialog parentDlg;

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox decoderTextBox;
		private System.Windows.Forms.NumericUpDown rcCorrUpDown;

        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox useDefaultCheckBox;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion

		#region Constructor & Disposal
		public AdvancedDeviceDialog(EditAVDeviceDialog initParentDlg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		    this.parentDlg = initParentDlg;

		    // A null decoder class is shown as the text "Default". The OK handler writes the box
		    // text back exactly as it stands.
		    if(parentDlg.DecoderClass != null) 
		    {
		        decoderTextBox.Text = parentDlg.DecoderClass;
		    }
		    else
		    {
		        decoderTextBox.Text = @"Default";
            }

		    // Setting Checked raises CheckedChanged, which resets the value to 0.16. The stored
		    // value must therefore be assigned after this line.
		    this.useDefaultCheckBox.Checked = parentDlg.RCCorrection.useDefault;
		    this.rcCorrUpDown.Enabled       = !this.useDefaultCheckBox.Checked;

		    // The box allows -2.00 to 2.00 in steps of 0.01, so a stored rcCorrVal outside that
		    // range makes this assignment throw.
		    if(parentDlg.RCCorrection.useDefault)    rcCorrUpDown.Value = 0.16m;
		    else                                     rcCorrUpDown.Value = (decimal)parentDlg.RCCorrection.rcCorrVal;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.useDefaultCheckBox = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.rcCorrUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.decoderTextBox = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.rcCorrUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.okButton.Location = new System.Drawing.Point(228, 140);
            this.okButton.Name = "okButton";
            this.okButton.TabIndex = 3;
            this.okButton.Text = "OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.cancelButton.Location = new System.Drawing.Point(316, 140);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 2;
            this.cancelButton.Text = "Cancel";
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.useDefaultCheckBox);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.rcCorrUpDown);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.decoderTextBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(384, 124);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Signal Decoding";
            // 
            // useDefaultCheckBox
            // 
            this.useDefaultCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.useDefaultCheckBox.Location = new System.Drawing.Point(248, 63);
            this.useDefaultCheckBox.Name = "useDefaultCheckBox";
            this.useDefaultCheckBox.TabIndex = 32;
            this.useDefaultCheckBox.Text = "Use default";
            this.useDefaultCheckBox.CheckedChanged += new System.EventHandler(this.useDefaultCheckBox_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 23);
            this.label1.TabIndex = 31;
            this.label1.Text = "RC Detector Correction (ms):";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // rcCorrUpDown
            // 
            this.rcCorrUpDown.DecimalPlaces = 2;
            this.rcCorrUpDown.Increment = new decimal(new int[] {
																	 1,
																	 0,
																	 0,
																	 131072});
            this.rcCorrUpDown.Location = new System.Drawing.Point(176, 65);
            this.rcCorrUpDown.Maximum = new System.Decimal(new int[] {
																		 2,
																		 0,
																		 0,
																		 0});
            this.rcCorrUpDown.Minimum = new System.Decimal(new int[] {
																		 2,
																		 0,
																		 0,
																		 -2147483648});
            this.rcCorrUpDown.Name = "rcCorrUpDown";
            this.rcCorrUpDown.Size = new System.Drawing.Size(56, 20);
            this.rcCorrUpDown.TabIndex = 30;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(112, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(56, 23);
            this.label6.TabIndex = 28;
            this.label6.Text = "Decoder";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // decoderTextBox
            // 
            this.decoderTextBox.Location = new System.Drawing.Point(176, 24);
            this.decoderTextBox.Name = "decoderTextBox";
            this.decoderTextBox.Size = new System.Drawing.Size(176, 20);
            this.decoderTextBox.TabIndex = 27;
            this.decoderTextBox.Text = "";
            // 
            // AdvancedDeviceDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(400, 173);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Name = "AdvancedDeviceDialog";
            this.Text = "Advanced Device Properties";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.rcCorrUpDown)).EndInit();
            this.ResumeLayout(false);
        }
		#endregion

		#region Event Handling Code
		/// <summary>
		/// Runs before the dialog closes, because the button carries DialogResult.OK.
		/// </summary>
		private void okButton_Click(object sender, System.EventArgs e)
		{
		    this.parentDlg.DecoderClass   = decoderTextBox.Text;

		    // This is a struct local, so both fields must be assigned before it is copied to the
		    // parent.
		    AVDevice.RcCorrectionData data;
		    data.useDefault               = this.useDefaultCheckBox.Checked;
		    data.rcCorrVal                = (double)this.rcCorrUpDown.Value;
		    this.parentDlg.RCCorrection   = data;
		}

		private void useDefaultCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
		    this.rcCorrUpDown.Enabled = !this.useDefaultCheckBox.Checked;
		    // In both directions the value returns to 0.16, which discards any typed value.
		    this.rcCorrUpDown.Value   = 0.16m;
		}
		#endregion
	}
}
