/*
 * Reports a failed update search and lets the user turn start-up update checks on or off. The
 * checkbox shows the inverse of the stored disable flag, and on closing it writes the flag back
 * inverted as the text "True" or "False". The static ShowDialog builds the form, sizes it around
 * the wrapped label, and shows it modally.
 */
using System.ComponentModel;
using System.Windows.Forms;
using ObvaRo.Config;

namespace ObvaRo.Gui.SoftwareUpdate
{
    public class UpdateErrorMessageBox : Form
    {
        private readonly string text;
        private readonly ConfigValue updateRegKey;

        private IContainer components;
        internal PictureBox icon;
        internal Label labelText;
        internal Button btnOK;
        internal Panel panel;
        public CheckBox autoUpdateCheckBox;

        public UpdateErrorMessageBox(string text, ConfigValue updateRegKey)
        {
            this.text = text;
            this.updateRegKey = updateRegKey;
            InitializeComponent();
            // A ticked box means checks are enabled, hence the negation of the disable flag. With
            // a null key the box keeps its default and nothing is saved on close.
            if (updateRegKey != null) autoUpdateCheckBox.Checked = !updateRegKey.BooleanValue;
        }

        public static DialogResult ShowDialog(string text, ConfigValue updateRegKey)
        {
            //create a new form
            UpdateErrorMessageBox messageBoxForm = new UpdateErrorMessageBox(text, updateRegKey)
            {
                Text = @"Search for software update failed",
                labelText = {Text = text},
                icon = { Image = CustomMessageBox.GetIcon(CustomMessageBox.Icon.Error) }
            };

            //set form's size based on text
            int labelX = messageBoxForm.labelText.Location.X + messageBoxForm.labelText.Width / 2;
            // Twice the label's centre X gives equal side margins. A label at X 75 wrapped to its
            // 294 maximum width gives 444, and a short label is widened to at least 300.
            int clientWidth = 2 * labelX;
            if (clientWidth < 300) clientWidth = 300;
            // Twice the label's vertical centre places the panel as far below the label as the
            // label sits from the top: Y 45 with height 30 gives 120, and the panel height is
            // added to that for the client height.
            int labelY = 2 * (messageBoxForm.labelText.Location.Y + messageBoxForm.labelText.Height / 2);
            int clientHeight = labelY + messageBoxForm.panel.Height;

            messageBoxForm.ClientSize = new System.Drawing.Size(clientWidth, clientHeight);
            messageBoxForm.panel.Location = new System.Drawing.Point(0, labelY);
            messageBoxForm.panel.Width = messageBoxForm.ClientSize.Width;
            messageBoxForm.StartPosition = FormStartPosition.CenterParent;

            return (messageBoxForm.ShowDialog());
        }

        private void UpdateErrorMessageBoxFormClosing(object sender, FormClosingEventArgs e)
        {
            if (updateRegKey == null) return;
            // Unticked stores "True", meaning automatic checks are disabled.
            updateRegKey.Value = autoUpdateCheckBox.Checked ? "False" : "True";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelText = new System.Windows.Forms.Label();
            this.icon = new System.Windows.Forms.PictureBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.panel = new System.Windows.Forms.Panel();
            this.autoUpdateCheckBox = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.icon)).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelText
            // 
            this.labelText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.labelText.AutoSize = true;
            this.labelText.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelText.Location = new System.Drawing.Point(75, 45);
            this.labelText.MaximumSize = new System.Drawing.Size(294, 0);
            this.labelText.Name = "labelText";
            this.labelText.Size = new System.Drawing.Size(0, 15);
            this.labelText.TabIndex = 0;
            // 
            // icon
            // 
            this.icon.ErrorImage = null;
            this.icon.InitialImage = null;
            this.icon.Location = new System.Drawing.Point(36, 43);
            this.icon.Name = "icon";
            this.icon.Size = new System.Drawing.Size(34, 33);
            this.icon.TabIndex = 0;
            this.icon.TabStop = false;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(302, 16);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            // 
            // panel
            // 
            this.panel.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.panel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel.Controls.Add(this.autoUpdateCheckBox);
            this.panel.Controls.Add(this.btnOK);
            this.panel.Location = new System.Drawing.Point(0, 112);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(395, 80);
            this.panel.TabIndex = 7;
            // 
            // autoUpdateCheckBox
            // 
            this.autoUpdateCheckBox.AutoSize = true;
            this.autoUpdateCheckBox.Location = new System.Drawing.Point(22, 50);
            this.autoUpdateCheckBox.Name = "autoUpdateCheckBox";
            this.autoUpdateCheckBox.Size = new System.Drawing.Size(250, 17);
            this.autoUpdateCheckBox.TabIndex = 4;
            this.autoUpdateCheckBox.Text = "Always check for software updates on start-up?";
            this.autoUpdateCheckBox.UseVisualStyleBackColor = true;
            // 
            // UpdateErrorMessageBox
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 193);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.icon);
            this.Controls.Add(this.labelText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateErrorMessageBox";
            this.Padding = new System.Windows.Forms.Padding(15);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.UpdateErrorMessageBoxFormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.icon)).EndInit();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
