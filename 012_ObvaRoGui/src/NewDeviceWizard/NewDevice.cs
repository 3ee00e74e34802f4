/*
 * Shows the first wizard step as a fixed dialog that edits the name, type, manufacturer, device
 * model and remote model of an AVDevice handed in by the caller. The constructor copies the
 * device's values into the controls, and only the Next button writes them back, so Cancel leaves
 * these five fields as they were. The Signal Type button opens a modal dialog on the same device
 * object, and Direction reports NEXT only after Next was clicked.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui.NewDeviceWizard.SignalType;

namespace ObvaRo.Gui.NewDeviceWizard
{
	public class NewDevice : Form
	{
		/// <summary>
		/// Keeps the default value of the enum until Next is clicked; Cancel never sets it.
		/// </summary>
		protected NewDeviceMngr.WizardDirection direction;
		/// <summary>
		/// The caller's object, edited in place here and by SignalTypeDialog, so changes are seen
		/// by the caller without a copy back.
		/// </summary>
		protected AVDevice avDevice;		
		private Label label1;
		private Button nextButton;
		private Button cancelButton;
		private GroupBox groupBox1;
		private Label label5;
		private TextBox remoteModelTextBox;
		private Label label4;
		private TextBox devModelTextBox;
		private Label label3;
		private TextBox manufTextBox;
		private ComboBox devTypeComboBox;
		private Label label2;
		private Label label6;
		private TextBox devNameTextBox;
		private Button signalTypeButton;
		private System.ComponentModel.Container components;

		public NewDevice(AVDevice initAVDevice)
		{
			InitializeComponent();
			avDevice = initAVDevice;
			// The items are the enum names, so the ToString value below selects a matching item
			// and GetAVDeviceType can parse the selection back.
			devTypeComboBox.Items.AddRange(Enum.GetNames(typeof(AVDevice.AVDeviceType)));
			devNameTextBox.Text = avDevice.Name;
			devTypeComboBox.SelectedItem = avDevice.DeviceType.ToString();
			manufTextBox.Text = avDevice.Manufacturer;
			devModelTextBox.Text = avDevice.DeviceModelNumber;
			remoteModelTextBox.Text = avDevice.RemoteModelNumber;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.nextButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.signalTypeButton = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.remoteModelTextBox = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.devModelTextBox = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.manufTextBox = new System.Windows.Forms.TextBox();
			this.devTypeComboBox = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.devNameTextBox = new System.Windows.Forms.TextBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(306, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Step 1: Device Properties";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nextButton
			// 
			this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.nextButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextButton.Location = new System.Drawing.Point(250, 320);
			this.nextButton.Name = "nextButton";
			this.nextButton.TabIndex = 8;
			this.nextButton.Text = "Next >>";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(132, 320);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 7;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.signalTypeButton);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.Controls.Add(this.remoteModelTextBox);
			this.groupBox1.Controls.Add(this.label4);
			this.groupBox1.Controls.Add(this.devModelTextBox);
			this.groupBox1.Controls.Add(this.label3);
			this.groupBox1.Controls.Add(this.manufTextBox);
			this.groupBox1.Controls.Add(this.devTypeComboBox);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Controls.Add(this.devNameTextBox);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 40);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(322, 266);
			this.groupBox1.TabIndex = 3;
			this.groupBox1.TabStop = false;
			// 
			// signalTypeButton
			// 
			this.signalTypeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.signalTypeButton.Location = new System.Drawing.Point(200, 224);
			this.signalTypeButton.Name = "signalTypeButton";
			this.signalTypeButton.Size = new System.Drawing.Size(88, 23);
			this.signalTypeButton.TabIndex = 6;
			this.signalTypeButton.Text = "Signal Type";
			this.signalTypeButton.Click += new System.EventHandler(this.signalTypeButton_Click);
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(32, 184);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(80, 23);
			this.label5.TabIndex = 32;
			this.label5.Text = "Remote Model";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// remoteModelTextBox
			// 
			this.remoteModelTextBox.Location = new System.Drawing.Point(128, 184);
			this.remoteModelTextBox.Name = "remoteModelTextBox";
			this.remoteModelTextBox.Size = new System.Drawing.Size(160, 20);
			this.remoteModelTextBox.TabIndex = 5;
			this.remoteModelTextBox.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(32, 144);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(80, 23);
			this.label4.TabIndex = 30;
			this.label4.Text = "Device Model";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// devModelTextBox
			// 
			this.devModelTextBox.Location = new System.Drawing.Point(128, 144);
			this.devModelTextBox.Name = "devModelTextBox";
			this.devModelTextBox.Size = new System.Drawing.Size(160, 20);
			this.devModelTextBox.TabIndex = 4;
			this.devModelTextBox.Text = "";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(40, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 23);
			this.label3.TabIndex = 28;
			this.label3.Text = "Manufacturer";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// manufTextBox
			// 
			this.manufTextBox.Location = new System.Drawing.Point(128, 104);
			this.manufTextBox.Name = "manufTextBox";
			this.manufTextBox.Size = new System.Drawing.Size(160, 20);
			this.manufTextBox.TabIndex = 3;
			this.manufTextBox.Text = "";
			// 
			// devTypeComboBox
			// 
			this.devTypeComboBox.Location = new System.Drawing.Point(128, 64);
			this.devTypeComboBox.Name = "devTypeComboBox";
			this.devTypeComboBox.Size = new System.Drawing.Size(160, 21);
			this.devTypeComboBox.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(40, 64);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 23);
			this.label2.TabIndex = 25;
			this.label2.Text = "Device Type";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(40, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(72, 23);
			this.label6.TabIndex = 24;
			this.label6.Text = "Device Name";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// devNameTextBox
			// 
			this.devNameTextBox.Location = new System.Drawing.Point(128, 24);
			this.devNameTextBox.Name = "devNameTextBox";
			this.devNameTextBox.Size = new System.Drawing.Size(160, 20);
			this.devNameTextBox.TabIndex = 1;
			this.devNameTextBox.Text = "";
			// 
			// NewDevice
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(338, 352);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.nextButton);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "NewDevice";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Device Wizard - Step 1";
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		public NewDeviceMngr.WizardDirection Direction 
		{
			get { return direction; }
		}
	
		protected AVDevice.AVDeviceType GetAVDeviceType()
		{
			// When nothing is selected, SelectedItem is null and the device keeps its current type.
			if (devTypeComboBox.SelectedItem == null)
				return avDevice.DeviceType;
			return (AVDevice.AVDeviceType)Enum.Parse(typeof(AVDevice.AVDeviceType), 
				(string)devTypeComboBox.SelectedItem);
		}


		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			// Next has DialogResult OK, so the form closes after this handler and the caller can
			// read Direction and the updated device.
			direction = NewDeviceMngr.WizardDirection.NEXT;
			avDevice.Name = devNameTextBox.Text;
			avDevice.DeviceType = GetAVDeviceType();
			avDevice.Manufacturer = manufTextBox.Text;
			avDevice.DeviceModelNumber = devModelTextBox.Text;
			avDevice.RemoteModelNumber = remoteModelTextBox.Text;
		}

        private void signalTypeButton_Click(object sender, EventArgs e)
        {
            // Passes the same device object, so any signal type edits are made on it directly,
            // even if this step is later cancelled.
            new SignalTypeDialog(avDevice).ShowDialog();
        }
    }
}
