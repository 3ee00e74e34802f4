using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObvaRo.SignalDBUtil.Options
{
    partial class OptionsDialog
    {
        #region Disposal
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.irNetBoxSearchCheckBox = new System.Windows.Forms.CheckBox();
            this.fileBrowseButton = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.decoderLogFileTextBox = new System.Windows.Forms.TextBox();
            this.logDecoderOutputCheckBox = new System.Windows.Forms.CheckBox();
            this.openLastFileCheckBox = new System.Windows.Forms.CheckBox();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.irNetBoxSearchCheckBox);
            this.groupBox1.Controls.Add(this.fileBrowseButton);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.decoderLogFileTextBox);
            this.groupBox1.Controls.Add(this.logDecoderOutputCheckBox);
            this.groupBox1.Controls.Add(this.openLastFileCheckBox);
            this.groupBox1.Location = new System.Drawing.Point(6, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(485, 189);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Signal DB Utility Options";
            // 
            // irNetBoxSearchCheckBox
            // 
            this.irNetBoxSearchCheckBox.AutoSize = true;
            this.irNetBoxSearchCheckBox.Location = new System.Drawing.Point(78, 77);
            this.irNetBoxSearchCheckBox.Name = "irNetBoxSearchCheckBox";
            this.irNetBoxSearchCheckBox.Size = new System.Drawing.Size(263, 17);
            this.irNetBoxSearchCheckBox.TabIndex = 5;
            this.irNetBoxSearchCheckBox.Text = "Include network devices in ObvaRo device search";
            this.irNetBoxSearchCheckBox.UseVisualStyleBackColor = true;
            // 
            // fileBrowseButton
            // 
            this.fileBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.fileBrowseButton.Enabled = false;
            this.fileBrowseButton.Location = new System.Drawing.Point(421, 142);
            this.fileBrowseButton.Name = "fileBrowseButton";
            this.fileBrowseButton.Size = new System.Drawing.Size(39, 20);
            this.fileBrowseButton.TabIndex = 4;
            this.fileBrowseButton.Text = "...";
            this.fileBrowseButton.UseVisualStyleBackColor = true;
            this.fileBrowseButton.Click += new System.EventHandler(this.FileBrowseButtonClick);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(20, 145);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(52, 13);
            this.label1.TabIndex = 3;
            this.label1.Text = "Filename:";
            // 
            // decoderLogFileTextBox
            // 
            this.decoderLogFileTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.decoderLogFileTextBox.Enabled = false;
            this.decoderLogFileTextBox.Location = new System.Drawing.Point(78, 142);
            this.decoderLogFileTextBox.Name = "decoderLogFileTextBox";
            this.decoderLogFileTextBox.Size = new System.Drawing.Size(336, 20);
            this.decoderLogFileTextBox.TabIndex = 2;
            // 
            // logDecoderOutputCheckBox
            // 
            this.logDecoderOutputCheckBox.AutoSize = true;
            this.logDecoderOutputCheckBox.Location = new System.Drawing.Point(78, 118);
            this.logDecoderOutputCheckBox.Name = "logDecoderOutputCheckBox";
            this.logDecoderOutputCheckBox.Size = new System.Drawing.Size(147, 17);
            this.logDecoderOutputCheckBox.TabIndex = 1;
            this.logDecoderOutputCheckBox.Text = "Log decoder output to file";
            this.logDecoderOutputCheckBox.UseVisualStyleBackColor = true;
            this.logDecoderOutputCheckBox.CheckedChanged += new System.EventHandler(this.LogDecoderOutputCheckBoxCheckedChanged);
            // 
            // openLastFileCheckBox
            // 
            this.openLastFileCheckBox.AutoSize = true;
            this.openLastFileCheckBox.Location = new System.Drawing.Point(78, 37);
            this.openLastFileCheckBox.Name = "openLastFileCheckBox";
            this.openLastFileCheckBox.Size = new System.Drawing.Size(137, 17);
            this.openLastFileCheckBox.TabIndex = 0;
            this.openLastFileCheckBox.Text = "Open last file on startup";
            this.openLastFileCheckBox.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(408, 202);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(327, 202);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // OptionsDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(496, 237);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.groupBox1);
            this.MinimumSize = new System.Drawing.Size(380, 270);
            this.Name = "OptionsDialog";
            this.Text = "Application Options";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

        private IContainer components;
        private GroupBox groupBox1;
        private Button cancelButton;
        private Button okButton;
        private CheckBox irNetBoxSearchCheckBox;
        private Button fileBrowseButton;
        private Label label1;
        private TextBox decoderLogFileTextBox;
        private CheckBox logDecoderOutputCheckBox;
        private CheckBox openLastFileCheckBox;
    }

}
