/*
 * Shows one update dialog whose text, buttons and behavior are chosen by the Instruction passed to
 * the constructor: report an error, report that the app is up to date, offer a download, or offer
 * to install an installer that was already downloaded. A download runs PbBgWork on a
 * BackgroundWorker while a modal progress dialog is shown, and it leaves the extracted installer
 * in the temp folder at swFileName. For INSTALL_UPDATE, Yes launches that installer and exits the
 * application, and No moves the installer to a file the user picks. Closing stores the auto-update
 * choice and dialog position, or deletes the installer if it was offered and not launched.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using ObvaRo.Config;

namespace ObvaRo.Gui.SoftwareUpdate
{
    public class UpdateSearchDialog : Form
    {
        /// <summary>
        /// Used to build both swFileName and the default file name in the save dialog.
        /// </summary>
        private readonly string appName;

        /// <summary>
        /// Full path of the installer in the temp folder. For example, appName "Tool" gives the
        /// temp path followed by "ToolInstaller.msi". It stays null when appName is null.
        /// </summary>
        private readonly string swFileName;

        private readonly Version latestVersion;

        /// <summary>
        /// Name of the update zip. It is the last segment of the download address and also the file
        /// name written to the temp folder.
        /// </summary>
        private readonly string zipFileFullName;

        private readonly string changeHistoryUrl;

        /// <summary>
        /// Receives the inverted auto-update choice on close. When it is null, the checkbox is
        /// hidden and nothing is stored.
        /// </summary>
        private readonly ConfigValue updateRegKey;

        /// <summary>
        /// Used only to show the save dialog through the host's UI thread.
        /// </summary>
        private readonly HostAppWrapper parent;

        /// <summary>
        /// Set only after both the download and the extraction succeed.
        /// </summary>
        private bool _updateDownloaded;

        /// <summary>
        /// Set when Process.Start returned a process, so the closing handler keeps the installer
        /// file instead of deleting it.
        /// </summary>
        private bool installerLaunched;

        private ProgressBarDialog pbDlg;

        private UpdateSearchDialog.Instruction _updateInstruction;

        private IContainer components;
        private Button yesButton;
        private Button noButton;
        private CheckBox autoUpdateCheckBox;
        private Label dialogLabel;
        private Panel panel;
        internal PictureBox dialogLabelIcon;
        private LinkLabel dialogLinkLabel;

        public bool UpdateDownloaded { get => _updateDownloaded; set => _updateDownloaded = value; }
        public UpdateSearchDialog.Instruction UpdateInstruction { get => _updateInstruction; set => _updateInstruction = value; }

        #region Init
        /// <summary>
        /// ERROR is 0, so a default Instruction value selects the error presentation.
        /// </summary>
        public enum Instruction
        {
            ERROR = 0x00,
            UP_TO_DATE = 0x01,
            DOWNLOAD_UPDATE = 0x02,
            INSTALL_UPDATE = 0x03
        }

        /// <summary>
        ///     Creates a dialog which informs the user that an update is available.
        /// </summary>
        /// <param name="parent">The WinForm in which this update is being checked.</param>
        /// <param name="instruction">An enumeration which defines the dialog presentation</param>
        /// <param name="assemblyTitle">The title of the application.</param>
        /// <param name="disableAutoUpdate">
        ///     Whether automatic update checking is disabled or not. Used to set the autoUpdate
        ///     checkbox.
        /// </param>
        /// <param name="updateRegKey">A Registry item to store automatic update checking.</param>
        /// <param name="appName">The name of the application, used to access update files.</param>
        /// <param name="version">The version of the update.</param>
        /// <param name="file">The name of the downloadable update .zip file.</param>
        /// <param name="url">A URL to view the change history for the update.</param>
        public UpdateSearchDialog(HostAppWrapper parent, UpdateSearchDialog.Instruction instruction, string assemblyTitle, bool disableAutoUpdate,
                       ConfigValue updateRegKey, string appName = null, Version version = null, string file = "",
                       string url = "")
        {
            this.parent = parent;
            // Must run first, because the switch below sets properties of the controls it creates.
            InitializeComponent();
            _updateInstruction = instruction;
            this.updateRegKey = updateRegKey;
            this.appName = appName;
            latestVersion = version;
            zipFileFullName = file;
            changeHistoryUrl = url;
            if (appName != null)
                swFileName = Path.GetTempPath() + appName + "Installer.msi";
            string message = "";
            CustomMessageBox.Icon icon = CustomMessageBox.Icon.Information;
            try
            {
                switch (_updateInstruction)
                {
                    case Instruction.DOWNLOAD_UPDATE:
                        message =
                            string.Format(
                                "V{0} of {1} is now available, would you like to download it?",
                                latestVersion, assemblyTitle);
                        dialogLinkLabel.Text = "View recent changes.";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        // The checkbox shows the opposite of disableAutoUpdate, so passing false
                        // leaves it checked.
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        icon = CustomMessageBox.Icon.Question;
                        break;
                    case Instruction.INSTALL_UPDATE:
                        message = string.Format("Would you like to install V{0} now or save and install later?",
                                                latestVersion);
                        Text = @"Install update now?";
                        yesButton.Text = @"Install";
                        noButton.Text = @"Save";
                        autoUpdateCheckBox.Visible = false;
                        icon = CustomMessageBox.Icon.Question;
                        break;
                    case Instruction.UP_TO_DATE:
                        message = assemblyTitle + " is up to date.";
                        Text = @"No update available";
                        yesButton.Visible = false;
                        noButton.Text = @"OK";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        icon = CustomMessageBox.Icon.Information;
                        break;
                    case Instruction.ERROR:
                        message = "Unable to verify if a new version of " + assemblyTitle + " is available.";
                        Text = @"Search for software update failed";
                        yesButton.Visible = false;
                        noButton.Text = @"OK";
                        autoUpdateCheckBox.Visible = updateRegKey != null;
                        autoUpdateCheckBox.Checked = !disableAutoUpdate;
                        icon = CustomMessageBox.Icon.Error;
                        break;
                    // An unknown value throws here, but the catch below only reports it. The form
                    // is then still built with an empty message and the designer's default buttons
                    // and title.
                    default:
                        throw new ArgumentException();
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("An error has occurred when sending instructions to the " + assemblyTitle + ".",
                                        ex).ShowDialog();
            }
            // Runs after the catch, so the label, icon and width are set even when the instruction
            // failed.
            SetFormProperties(message, icon);
        }

        private void SetFormProperties(string labelMsg, CustomMessageBox.Icon icon)
        {
            dialogLabel.Text = labelMsg;
            dialogLabelIcon.Image = CustomMessageBox.GetIcon(icon);

            // Sizes the form so that the label's centre falls in the middle. For example, with the
            // label at X 75 and 300 wide, 2 * (75 + 150) gives 450, which leaves a 75-pixel margin
            // on each side. Width / 2 is integer division, so a width of 301 also gives 450.
            int clientWidth = 2 * (dialogLabel.Location.X + dialogLabel.Width / 2);
            ClientSize = new Size(clientWidth,ClientSize.Height);

            // Keeps the bottom button strip as wide as the resized client area.
            panel.Width = ClientSize.Width;
        }

        #endregion

        #region Events
        /// <summary>
        ///     Download and install a new version of the software if YES is selected, security access to the Program Files folder will
        ///     be required to install the software.
        /// </summary>
        private void YesButtonClick(object sender, EventArgs e)
        {
            switch (UpdateInstruction)
            {
                case Instruction.DOWNLOAD_UPDATE:
                    {
                        pbDlg = new ProgressBarDialog(this, "Update Download",
                                                    "Currently downloading update...",
                                                    true);
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += PbBgWork;
                        bw.RunWorkerCompleted += PbBgWorkCompleted;
                        // The worker starts before ShowDialog because ShowDialog blocks until
                        // PbBgWorkCompleted closes the progress dialog.
                        bw.RunWorkerAsync();
                        pbDlg.ShowDialog();
                        break;
                    }
                case Instruction.INSTALL_UPDATE:
                    {
                        try
                        {
                            // Launches the installer left at swFileName by an earlier download. If
                            // Process.Start returns null, nothing else happens and this dialog
                            // stays open.
                            Process downloadedSwProcess = Process.Start(swFileName);
                            if (downloadedSwProcess != null)
                            {
                                installerLaunched = true;
                                // Waits two seconds after launch, then exits the whole WinForms
                                // application.
                                Thread.Sleep(2000);
                                System.Windows.Forms.Application.Exit();
                            }
                        }
                        catch (Exception ex)
                        {
                            new ExceptionMessageBox("Software Installation Failed", ex).ShowDialog();
                        }
                        break;
                    }
                // Any other instruction only closes the dialog.
                default:
                    Close();
                    break;
            }
        }

        private void PbBgWork(object sender, DoWorkEventArgs e)
        {
            //Download the zip file
            string tempPath = Path.GetTempPath();
            WebClient wc = new WebClient();
            // The download address is a fixed base joined to zipFileFullName, and the zip is saved
            // under the same name in the temp folder.
            string fileAddress = "https://www.softwaredownloads.example/downloads/" + zipFileFullName;
            try
            {
                    wc.DownloadFile(fileAddress, tempPath + zipFileFullName);
                    // Removes any earlier installer before extraction, since
                    // ZipFile.ExtractToDirectory throws IOException when a file it would write
                    // already exists.
                    if (File.Exists(swFileName))
                    File.Delete(swFileName);
                try
                {
                    ZipFile.ExtractToDirectory(tempPath + zipFileFullName, tempPath);
                }
                catch (IOException x)
                {
                    // Extraction IOExceptions are rewrapped so the message box below reports an
                    // unzip failure. Download errors reach it unchanged.
                    throw new Exception("Failed to unzip software", x);
                }
                UpdateDownloaded = true;
            }
            catch (Exception ex)
            {
                // Errors are reported and swallowed, so the worker always completes normally and
                // UpdateDownloaded stays false.
                new ExceptionMessageBox("Software Download Failed", ex) { Icon = Icon }.ShowDialog();
            }
            finally
            {
                //Clean up zip
                if (File.Exists(tempPath + zipFileFullName))
                    File.Delete(tempPath + zipFileFullName);
            }
        }

        private void PbBgWorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once PbBgWork returns, whether it succeeded or not. It closes the progress
            // dialog first and then this dialog.
            pbDlg.Close(true);
            Close();
        }

        /// <summary>
        ///     No was pressed, the action to be taken depends on the current dialog instruction.
        /// </summary>
        private void NoButtonClick(object sender, EventArgs e)
        {
            switch (UpdateInstruction)
            {
                case Instruction.DOWNLOAD_UPDATE:
                    Close();
                    break;
                // The suggested file name joins appName, "Installer_V" and the version. For
                // example, appName "Tool" and version 1.2.3 give "ToolInstaller_V1.2.3".
                case Instruction.INSTALL_UPDATE:
                    {
                        //Update has been previously downloaded but not installed, prompt the user to save and install later.
                        var saveDownloadDialog = new SaveFileDialog
                        {
                            FileName = appName + "Installer_V" + latestVersion,
                            Filter = @"msi files (*.msi)|*.msi|All files (*.*)|*.*"
                        };
                        //Must invoke the dialog in the applications 'foreground' thread.
                        DialogResult saveUpdateResult = DialogResult.Cancel;
                        // The closure writes the result into saveUpdateResult, which stays Cancel
                        // unless the dialog sets it. A result other than OK or Cancel matches
                        // neither case below and goes straight to Close.
                        parent.Invoke(new Action(() => { saveUpdateResult = saveDownloadDialog.ShowDialog(); }));
                      
                        switch (saveUpdateResult)
                        {
                            case DialogResult.OK:
                                try
                                {
                                    // File.Move fails when the target exists, so a file the user
                                    // chose to overwrite is deleted first. After the move nothing
                                    // remains at swFileName, so the closing handler has nothing to
                                    // delete.
                                    if (File.Exists(saveDownloadDialog.FileName))
                                        File.Delete(saveDownloadDialog.FileName);
                                    File.Move(swFileName, saveDownloadDialog.FileName);
                                }
                                catch (Exception ex)
                                {
                                    new ExceptionMessageBox("Failed to save software package", ex).ShowDialog();
                                }
                                break;
                            case DialogResult.Cancel:
                                CustomMessageBox.ShowDialog(
                                    "The latest software version has not been installed or saved locally.", "Information",
                                    CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Information, false);
                                break;
                        }
                        Close();
                        break;
                    }
                default:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// An INSTALL_UPDATE dialog deletes its unlaunched installer here. Every other instruction
        /// saves its position and its auto-update choice instead.
        /// </summary>
        private void UpdateSearchDialogClosing(object sender, EventArgs e)
        {
            if (UpdateInstruction.Equals(Instruction.INSTALL_UPDATE))
            {
                // The launched installer still needs the file, so it is left in place.
                if (installerLaunched) return;
                try
                {
                    // Only IOException is ignored. Other exceptions from the delete propagate out
                    // of the Closing handler.
                    if (File.Exists(swFileName))
                        File.Delete(swFileName);
                }
                catch (IOException)
                {
                }
            }
            else
            {
                // Stored in a static on UpdateSearch. UpdateSearchDialogLoad reads it back only
                // when a later dialog is an INSTALL_UPDATE one, so the install prompt opens where
                // the previous dialog closed.
                UpdateSearch.UpdateSearchDialogLoc = Location;
                // Stores the opposite of Checked, so a checked box stores "False" and an unchecked
                // box stores "True". This is the same inversion the constructor applies to
                // disableAutoUpdate.
                if (updateRegKey != null)
                    updateRegKey.Value = autoUpdateCheckBox.Checked ? "False" : "True";
            }
        }

        /// <summary>
        ///     See if there is a cached Location for the UpdateSearch dialog, if so, use it.
        /// </summary>
        private void UpdateSearchDialogLoad(object sender, EventArgs e)
        {
            // Replaces the designer's CenterParent start position, but only for the install
            // prompt.
            if (UpdateInstruction.Equals(Instruction.INSTALL_UPDATE))
                Location = UpdateSearch.UpdateSearchDialogLoc;
        }

        private void DialogLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // A null or empty URL makes the click do nothing. Any other value is passed to
            // Process.Start.
            if (!string.IsNullOrEmpty(changeHistoryUrl))
            {
                System.Diagnostics.Process.Start(changeHistoryUrl);
            }
        }

        #endregion

        #region Designer

        /// <summary>
        /// Child controls are disposed by the base Form. components is disposed only when it is
        /// non-null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls at fixed positions in a 528 by 187 client area, whose width
        /// SetFormProperties changes later. The No button is the AcceptButton and returns
        /// DialogResult.Cancel, so pressing Enter triggers No.
        /// </summary>
        private void InitializeComponent()
        {
            yesButton = new Button();
            noButton = new Button();
            autoUpdateCheckBox = new CheckBox();
            dialogLabel = new Label();
            panel = new Panel();
            dialogLabelIcon = new PictureBox();
            dialogLinkLabel = new LinkLabel();
            panel.SuspendLayout();
            ((ISupportInitialize)dialogLabelIcon).BeginInit();
            SuspendLayout();
            // 
            // yesButton
            // 
            yesButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            yesButton.Location = new Point(351, 16);
            yesButton.Name = "yesButton";
            yesButton.Size = new Size(75, 23);
            yesButton.TabIndex = 1;
            yesButton.Text = @"Yes";
            yesButton.UseVisualStyleBackColor = true;
            yesButton.Click += YesButtonClick;
            // 
            // noButton
            // 
            noButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            noButton.DialogResult = DialogResult.Cancel;
            noButton.Location = new Point(441, 16);
            noButton.Name = "noButton";
            noButton.Size = new Size(75, 23);
            noButton.TabIndex = 0;
            noButton.Text = @"No";
            noButton.UseVisualStyleBackColor = true;
            noButton.Click += NoButtonClick;
            // 
            // autoUpdateCheckBox
            // 
            autoUpdateCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            autoUpdateCheckBox.AutoSize = true;
            autoUpdateCheckBox.BackColor = SystemColors.ControlLight;
            autoUpdateCheckBox.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            autoUpdateCheckBox.Location = new Point(18, 162);
            autoUpdateCheckBox.Name = "autoUpdateCheckBox";
            autoUpdateCheckBox.Size = new Size(275, 19);
            autoUpdateCheckBox.TabIndex = 2;
            autoUpdateCheckBox.Text = @"Always check for software updates on start-up?";
            autoUpdateCheckBox.UseVisualStyleBackColor = false;
            // 
            // dialogLabel
            // 
            dialogLabel.AutoSize = true;
            dialogLabel.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            dialogLabel.Location = new Point(75, 45);
            dialogLabel.Name = "dialogLabel";
            dialogLabel.Size = new Size(0, 15);
            dialogLabel.TabIndex = 4;
            // 
            // panel
            // 
            panel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            panel.BackColor = SystemColors.ControlLight;
            panel.Controls.Add(noButton);
            panel.Controls.Add(yesButton);
            panel.Location = new Point(0, 112);
            panel.Name = "panel";
            panel.Size = new Size(528, 75);
            panel.TabIndex = 5;
            // 
            // dialogLabelIcon
            // 
            dialogLabelIcon.ErrorImage = null;
            dialogLabelIcon.InitialImage = null;
            dialogLabelIcon.Location = new Point(36, 43);
            dialogLabelIcon.Name = "dialogLabelIcon";
            dialogLabelIcon.Size = new Size(34, 33);
            dialogLabelIcon.TabIndex = 6;
            dialogLabelIcon.TabStop = false;
            // 
            // dialogLinkLabel
            // 
            dialogLinkLabel.AutoSize = true;
            dialogLinkLabel.Location = new Point(75, 65);
            dialogLinkLabel.Name = "dialogLinkLabel";
            dialogLinkLabel.Size = new Size(0, 13);
            dialogLinkLabel.TabIndex = 7;
            dialogLinkLabel.LinkClicked += DialogLinkLabelLinkClicked;
            // 
            // UpdateSearchDialog
            // 
            AcceptButton = noButton;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(528, 187);
            Controls.Add(dialogLinkLabel);
            Controls.Add(dialogLabelIcon);
            Controls.Add(dialogLabel);
            Controls.Add(autoUpdateCheckBox);
            Controls.Add(panel);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Name = "UpdateSearchDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = @"Update available";
            Closing += UpdateSearchDialogClosing;
            Load += UpdateSearchDialogLoad;
            panel.ResumeLayout(false);
            ((ISupportInitialize)dialogLabelIcon).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
