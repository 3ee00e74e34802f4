/*
 * Offers to run an installer package from the temp folder now, or to move it to a place the user
 * picks. The constructor builds the temp path from AppNameFull, relabels the buttons Install and
 * Save, and widens the form to fit the label. Install starts the package and, once a process is
 * returned, flags the launch, waits two seconds and exits the whole application. Save moves the
 * package to the chosen file. When the form closes, the temp copy is deleted unless the installer
 * was launched or the package was already moved away.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Media;
using System.Threading;
using System.Windows.Forms;
using ObvaRo.Config;

namespace ObvaRo.Gui.SoftwareUpdate
{
    /// <summary>
    /// Provides user with ability to accept or dismiss a detected update to the project software. 
    /// </summary>
    public class SaveOrInstallDialog : Form
    {
        
        private readonly UpdateCheckResult updateCheckResult;
        private ProgressBarDialog pbDlg;
        private readonly string swFileName;
        private bool installerLaunched;

        private IContainer components;
        private Button yesButton;
        private Button noButton;
        private Label dialogLabel;
        private Panel panel;
        internal PictureBox dialogLabelIcon;
        private LinkLabel dialogLinkLabel;

        public SaveOrInstallDialog(UpdateCheckResult updateCheckResult)
        {
            this.updateCheckResult = updateCheckResult;
            InitializeComponent();
            // Both buttons and the closing handler act on this one path, for example the temp
            // folder followed by "FooInstaller.msi" when AppNameFull is "Foo".
            swFileName = Path.GetTempPath() + updateCheckResult.AppNameFull + "Installer.msi";

            string labelMsg = string.Format("Would you like to install V{0} now or save and install later?", updateCheckResult.LatestVersion);
            Text = "Install update now?";
            yesButton.Text = @"Install";
            noButton.Text = @"Save";

            SetFormProperties(labelMsg, CustomMessageBox.Icon.Question);
        }

        private void SetFormProperties(string labelMsg, CustomMessageBox.Icon icon)
        {
            dialogLabel.Text = labelMsg;
            dialogLabelIcon.Image = CustomMessageBox.GetIcon(icon);
            // The width is twice the label's centre X, so the right margin equals the left one: a
            // label at X 75 that is 300 wide gives a centre of 225 and a client width of 450.
            int labelX = dialogLabel.Location.X + dialogLabel.Width / 2;
            int clientWidth = 2 * labelX;
            ClientSize = new System.Drawing.Size(clientWidth, ClientSize.Height);
            panel.Width = ClientSize.Width;
        }

        private void YesButtonClick(object sender, EventArgs e)
        {
            try
            {
                // If Process.Start returns null, nothing is flagged and the dialog stays open.
                if (System.Diagnostics.Process.Start(swFileName) != null)
                {
                    // The flag must be set before Application.Exit, because Exit raises the
                    // Closing handler, which would otherwise delete the package the installer is
                    // about to read.
                    installerLaunched = true;
                    //allow time for window to launch
                    Thread.Sleep(2000);
                    System.Windows.Forms.Application.Exit();
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox(@"Software Installation Failed", ex).ShowDialog();
            }
        }

        private void NoButtonClick(object sender, EventArgs e)
        {
            SaveFileDialog saveDownloadDialog = new SaveFileDialog
            {
                FileName = updateCheckResult.AppNameFull + "Installer_V" + updateCheckResult.LatestVersion,
                Filter = @"msi files (*.msi)|*.msi|All files (*.*)|*.*"
            };
            DialogResult saveUpdateResult = DialogResult.Cancel;

            // saveUpdateResult starts as Cancel, so the informational message below shows unless
            // the save dialog returns OK.
            Invoke(new Action(() =>
            {
                saveUpdateResult = saveDownloadDialog.ShowDialog();
            }));
            switch (saveUpdateResult)
            {
                case DialogResult.OK:
                    try
                    {
                        // Any existing target is removed first because File.Move throws when the
                        // destination file exists.
                        if (File.Exists(saveDownloadDialog.FileName)) File.Delete(saveDownloadDialog.FileName);
                        // After the move the temp file is gone, so the closing handler's
                        // File.Exists check finds nothing to delete.
                        File.Move(swFileName, saveDownloadDialog.FileName);
                    }
                    catch (Exception ex)
                    {
                        new ExceptionMessageBox(@"Failed to save software package", ex).ShowDialog();
                    }
                    break;
                case DialogResult.Cancel:
                    CustomMessageBox.ShowDialog(
                        @"The latest software version has not been installed or saved locally.",
                        @"Information", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information, false);
                    break;
            }
            // Close runs on every path, including after a failed move, and the Closing handler
            // then removes any temp file that is left.
            Close();
        }
        

        private void UpdateSearchDialogClosing(object sender, EventArgs e)
        {
            // Skipping the delete here keeps the package in place for the installer that was just
            // started.
            if (installerLaunched) return;
            try
            {
                // Only IOException is swallowed; other failures, such as a denied access,
                // propagate out of the close.
                if(File.Exists(swFileName)) File.Delete(swFileName);
            }
            catch (IOException)
            {
            }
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
            this.yesButton = new System.Windows.Forms.Button();
            this.noButton = new System.Windows.Forms.Button();
            this.dialogLabel = new System.Windows.Forms.Label();
            this.panel = new System.Windows.Forms.Panel();
            this.dialogLabelIcon = new System.Windows.Forms.PictureBox();
            this.dialogLinkLabel = new System.Windows.Forms.LinkLabel();
            this.panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dialogLabelIcon)).BeginInit();
            this.SuspendLayout();
            // 
            // yesButton
            // 
            this.yesButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.yesButton.Location = new System.Drawing.Point(360, 14);
            this.yesButton.Name = "yesButton";
            this.yesButton.Size = new System.Drawing.Size(75, 24);
            this.yesButton.TabIndex = 1;
            this.yesButton.Text = "Yes";
            this.yesButton.UseVisualStyleBackColor = true;
            this.yesButton.Click += new System.EventHandler(this.YesButtonClick);
            // 
            // noButton
            // 
            this.noButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.noButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.noButton.Location = new System.Drawing.Point(441, 14);
            this.noButton.Name = "noButton";
            this.noButton.Size = new System.Drawing.Size(75, 24);
            this.noButton.TabIndex = 0;
            this.noButton.Text = "No";
            this.noButton.UseVisualStyleBackColor = true;
            this.noButton.Click += new System.EventHandler(this.NoButtonClick);
            // 
            // dialogLabel
            // 
            this.dialogLabel.AutoSize = true;
            this.dialogLabel.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dialogLabel.Location = new System.Drawing.Point(75, 45);
            this.dialogLabel.Name = "dialogLabel";
            this.dialogLabel.Size = new System.Drawing.Size(0, 15);
            this.dialogLabel.TabIndex = 4;
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panel.Controls.Add(this.noButton);
            this.panel.Controls.Add(this.yesButton);
            this.panel.Location = new System.Drawing.Point(0, 118);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(528, 49);
            this.panel.TabIndex = 5;
            // 
            // dialogLabelIcon
            // 
            this.dialogLabelIcon.ErrorImage = null;
            this.dialogLabelIcon.InitialImage = null;
            this.dialogLabelIcon.Location = new System.Drawing.Point(36, 43);
            this.dialogLabelIcon.Name = "dialogLabelIcon";
            this.dialogLabelIcon.Size = new System.Drawing.Size(34, 33);
            this.dialogLabelIcon.TabIndex = 6;
            this.dialogLabelIcon.TabStop = false;
            // 
            // dialogLinkLabel
            // 
            this.dialogLinkLabel.AutoSize = true;
            this.dialogLinkLabel.Location = new System.Drawing.Point(75, 65);
            this.dialogLinkLabel.Name = "dialogLinkLabel";
            this.dialogLinkLabel.Size = new System.Drawing.Size(0, 13);
            this.dialogLinkLabel.TabIndex = 7;
            // 
            // SaveOrInstallDialog
            // 
            this.AcceptButton = this.noButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(528, 167);
            this.Controls.Add(this.dialogLinkLabel);
            this.Controls.Add(this.dialogLabelIcon);
            this.Controls.Add(this.dialogLabel);
            this.Controls.Add(this.panel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Name = "SaveOrInstallDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update available";
            this.Closing += new System.ComponentModel.CancelEventHandler(this.UpdateSearchDialogClosing);
            this.panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dialogLabelIcon)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
