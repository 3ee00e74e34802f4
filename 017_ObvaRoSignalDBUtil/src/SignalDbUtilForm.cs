/*
 * Runs the main window of a desktop tool that edits a database of AV devices and their IR signals,
 * stored as XML files. Most menu handlers take the tree's selected node and pass it to the
 * SignalTreeDisplay control, and each call is wrapped so that a failure shows in a message box.
 * The form holds the current AVDeviceDB, its file name and an unsaved-changes flag.
 * SetProgramState pushes a new database to the tree and to any open decode window, and
 * CheckDataChanged guards New, Open and closing. A device search at start-up fills the devices
 * menu, and SelectObvaRo makes one entry the default, whose key is kept in a configuration value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Config;
using ObvaRo.Gui;
using ObvaRo.Gui.IROutput;
using ObvaRo.Gui.ObvaRoList;
using ObvaRo.Gui.SignalTree;
using ObvaRo.Gui.SoftwareUpdate;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.SignalDBUtil.Options;
using ObvaRo.Usb;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;

namespace ObvaRo.SignalDbUtil
{
    public class SignalDbUtilForm : Form
    {
        /// <summary>
        /// Shared with the options dialog and the decode window. LoadLastFile and LastFile decide
        /// what the constructor opens, and every successful open or save writes LastFile back.
        /// </summary>
        private readonly OptionValues options = new OptionValues();

        private const string UHANDLED_ERR_MSG =
            "Unhandled error - please contact ObvaRo support - support@vendor.example";

        /// <summary>
        /// Set by every tree data-change event and cleared only after a save or a full database
        /// open. CheckDataChanged prompts only while this is true.
        /// </summary>
        private bool dataChanged;
        private AVDeviceDB avDeviceDB = new AVDeviceDB();
        /// <summary>
        /// Relative base name used when no file is set. New takes its directory, which is the
        /// current directory, and Save offers it as the starting name in the file dialog.
        /// </summary>
        private string defaultFilename = "AVDeviceDB";
        /// <summary>
        /// Created on first use in DoUpdateSearch and reused for later checks.
        /// </summary>
        private UpdateSearch updateSearch;
        /// <summary>
        /// At most one decode window exists. DecodeFormClosing sets this back to null so that the
        /// next menu click opens a fresh window.
        /// </summary>
        private DecodeForm decodeForm;
        private ObvaRoSearchDialog searchDlg;
        /// <summary>
        /// A non-null value blocks opening a second output-configuration dialog. SelectObvaRo
        /// closes it when the default device changes.
        /// </summary>
        private IROutputConfig irOpDlg;
        /// <summary>
        /// Result of the last device search. It is left as it was if the background search throws.
        /// </summary>
        private LocationInfo[] rrs;
        /// <summary>
        /// Menu items for the found devices plus any added by IP address. SelectObvaRo ticks the
        /// item whose unique key matches the default.
        /// </summary>
        private List<ObvaRoMenuItem> rrMIs;
        private LocationInfo defaultLocInfo;
        /// <summary>
        /// Stored unique key of the default device, or the text "null" while none has been chosen.
        /// </summary>
        private string defaultRr;
        /// <summary>
        /// Configuration entry that keeps the default device key between runs. The DefaultLocInfo
        /// setter writes it.
        /// </summary>
        private readonly ConfigValue defaultRrRk;
        private string filename;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MenuStrip menuStrip;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private ObvaRo.Gui.SignalTree.SignalTreeDisplay signalTreeDisplay;
        private System.Windows.Forms.StatusStrip statusStrip;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem redRatsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem newToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openSignalDBToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveAsToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem onlineDocumentationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem findRedRatsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addIPAddressToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator obvaRoToolStripSeparator;
        private System.Windows.Forms.ToolStripMenuItem newDeviceToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem addDeviceRemoteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editDeviceRemoteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteDeviceRemoteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editViaPropToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem editUsingWizardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportDeviceRemoteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportStandardXMLFormatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportIRNetBoxSignalDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportProntoDataToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportLIRCFormatLinuxToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportIrOutputFormatLinuxToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importDeviceRemoteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem addSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem importSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem viewEditSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem deleteSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem testSignalOutputToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportSignalToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem optionsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem decodeWindowToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem signalCaptureParamatersToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem iROutputConfigurationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ImportStandardXMLFormatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ImportIrTransFormatToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fromFileirNetBoxTxtDataToolStripMenuItem;
        
        /// <summary>
        /// Lets the search worker ask the dialog's own thread to run Close.
        /// </summary>
        private delegate void CloseDialogCallback();

        public SignalDbUtilForm()
        {
            try
            {
                // The controls must exist before the handlers below are attached to them.
                InitializeComponent();
                // Unhandled exceptions, whether on the UI thread or on any other thread, show an
                // error box and then end the application.
                Application.ThreadException +=
                    ApplicationThreadException;
                AppDomain.CurrentDomain.UnhandledException +=
                    CurrentDomainUnhandledException;
                Closing += SignalDbUtilFormClosing;
                signalTreeDisplay.DataChanged += SignalTreeDisplayDataChanged;

                // The default device key is read once at start-up; "null" is stored when nothing
                // has been chosen, so it must match the check in DoObvaRoDeviceSearch.
                defaultRrRk = Configuration.Provider.GetOrCreateValue("SignalDBUtil",
                    "DefaultObvaRo", "null", false);
                defaultRr = (string)defaultRrRk.Value;

                // Runs the search without showing the device list. This fills the menu and picks a
                // default before the tree is used.
                DoObvaRoDeviceSearch(false);

                // Starts from the empty database created with the field.
                SetProgramState(avDeviceDB);
                signalTreeDisplay.Icon = Icon;
                UsbDeviceFactory.UsbHotplugHandler.UsbPlugEvent += UsbPlugEventHandler;
                // Load any database file passed as command line argument, or load last file if it exists
                var cmdParams = Environment.GetCommandLineArgs();
                // The first argument after the program path is opened as a database file and takes
                // priority over reopening the last file.
                if (cmdParams.Length > 1)
                {
                    OpenFile(cmdParams[1]);
                }
                else if (options.LoadLastFile && !string.IsNullOrEmpty(options.LastFile) &&
                         new FileInfo(options.LastFile).Exists)
                {
                    OpenFile(options.LastFile);
                }

                // The automatic update check runs in the background, so the constructor does not
                // wait for it.
                DoUpdateSearch(true);
            }
            catch (Exception ex)
            {
                ShowExceptionBox("Error starting Signal DB Utility: ", ex);
            }
            // This is attached outside the try, so a database file dropped on the tree is still
            // handled if start-up failed partway.
            signalTreeDisplay.AttemptToLoadDatabaseFile +=
                SignalTreeDisplayAttemptedToLoadDatabaseFile;
        }

        /// <summary>
        /// Closing is cancelled when the user picks Cancel at the save prompt or backs out of the
        /// save dialog.
        /// </summary>
        private void SignalDbUtilFormClosing(object sender, CancelEventArgs e)
        {
            if (!CheckDataChanged())
                e.Cancel = true;
        }

        protected void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ShowExceptionBox(UHANDLED_ERR_MSG + ": ", (Exception) e.ExceptionObject);
            Application.Exit();
        }

        protected void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            ShowExceptionBox(UHANDLED_ERR_MSG + ": ", e.Exception);
            Application.Exit();
        }


        /// <summary>
        /// Replaces the data with a one-device database and picks a file name that is not yet on
        /// disk, in the same folder as the current file. Nothing is written until Save.
        /// </summary>
        private void NewMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (!CheckDataChanged())
                    return;
                var newAvDeviceDb = new AVDeviceDB();
                newAvDeviceDb.AddAVDevice(new AVDevice {Name = "New Device"});
                SetProgramState(newAvDeviceDb);
                // With no file loaded, the relative defaultFilename resolves against the current
                // directory.
                var fileInfo = new FileInfo((FileName ?? defaultFilename));
                var newFileInfo = new FileInfo(fileInfo.DirectoryName + @"\NewAvDeviceDB.xml");
                int count = 0;
                // Example: if NewAvDeviceDB.xml exists, NewAvDeviceDB-[1].xml is tried, then
                // NewAvDeviceDB-[2].xml, and so on until a name is free.
                while (newFileInfo.Exists)
                {
                    newFileInfo =
                        new FileInfo(String.Format(@"{0}\NewAvDeviceDB-[{1}].xml", newFileInfo.DirectoryName,
                            ++count));
                }

                FileName = newFileInfo.FullName;
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error creating new database file: " + ex.Message, ex).ShowDialog();
            }
        }

        private void OpenMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (!CheckDataChanged())
                    return;
                var fileDlg = new OpenFileDialog
                {
                    Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*",
                    RestoreDirectory = true
                };
                if (fileDlg.ShowDialog() == DialogResult.OK)
                    OpenFile(fileDlg.FileName);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error opening database file: " + ex.Message, ex).ShowDialog();
            }
        }

        /// <summary>
        /// With no file set yet, the save goes through the file dialog, seeded with
        /// defaultFilename. Otherwise the data is written straight to the current file.
        /// </summary>
        private void SaveMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var file = FileName;
                bool sel = false;
                if (file == null)
                {
                    file = defaultFilename;
                    sel = true;
                }
                Save(file, sel);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error saving database: " + ex.Message, ex).ShowDialog();
            }
        }

        /// <summary>
        /// Always shows the file dialog, starting from the current name or the default one.
        /// </summary>
        private void SaveAsMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                Save(FileName ?? defaultFilename, true);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error saving database: " + ex.Message, ex).ShowDialog();
            }
        }

        private void ExitMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        private void NewDeviceWizardMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                signalTreeDisplay.NewDeviceWizard();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error while creating a new device: " + ex.Message, ex).ShowDialog();
            }
        }

        private void AddDeviceMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                signalTreeDisplay.AddAVDevice();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error adding new device: " + ex.Message, ex).ShowDialog();
            }
        }

        private void EditDeviceMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // The as-cast gives null when a signal node or nothing is selected, so the action
                // is skipped without a message. The other device handlers below do the same.
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.EditAVDevice(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error editing device: " + ex.Message, ex).ShowDialog();
            }
        }

        private void EditDevWizardMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.EditDeviceWizard(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error while editing this device: " + ex.Message, ex).ShowDialog();
            }
        }

        private void DeleteDeviceMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.DeleteAVDevice(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error deleting device: " + ex.Message, ex).ShowDialog();
            }
        }

        private void ImportDeviceFromXmlMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                signalTreeDisplay.ImportDeviceFromXML();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error importing device from XML format", ex).ShowDialog();
            }
        }


        private void ImportDeviceFromRr4FileMenuItemClick(object sender,
            EventArgs e)
        {
            try
            {
                signalTreeDisplay.ImportDeviceFromRr4TxtFile();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error while importing IR signal data (irNetBox text format)", ex).ShowDialog();
            }
        }

        private void ImportDeviceFromIrTransFileMenuItemClick(object sender,
            EventArgs e)
        {
            try
            {
                signalTreeDisplay.ImportDeviceFromIrTransRemFile();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error while importing IR signal data (IR trans rem file format)", ex).ShowDialog();
            }
        }

        private void DeviceExportXMLFormatMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.ExportDeviceToXML(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting device to XML: " + ex.Message, ex).ShowDialog();
            }
        }

        private void DeviceExportIRNetBoxSignalDataMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.ExportDeviceToRR4(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting device to irNetBox data block format: " + ex.Message,
                    ex).ShowDialog();
            }
        }

        private void DeviceExportProntoDataMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // Unlike the other export handlers, this casts directly, so selecting a non-device
                // node throws InvalidCastException, which is caught and shown below.
                signalTreeDisplay.ExportDeviceToPronto(
                    (AVDeviceTreeNode) signalTreeDisplay.SelectedTreeNode);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting device to Pronto format: " + ex.Message, ex).ShowDialog();
            }
        }

        private void DeviceExportLircFormatMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.BeginExportDeviceToLirc(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting device to LIRC format: " + ex.Message, ex).ShowDialog();
            }
        }

        private void DeviceExportIrOutputFormatMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as AVDeviceTreeNode;
                if (node != null)
                    signalTreeDisplay.BeginExportDeviceToIrOutput(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting device to IrOutput format: " + ex.Message, ex).ShowDialog();
            }
        }

        private void AddSignalMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                signalTreeDisplay.AddSignal();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error adding a signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void ImportSignalMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                signalTreeDisplay.ImportSignal();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error importing this IR signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void ViewEditSignalMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                // Signal actions run only when the selection is a SignalTreeNode; otherwise
                // nothing happens.
                var node = signalTreeDisplay.SelectedTreeNode as SignalTreeNode;
                if (node != null)
                    signalTreeDisplay.EditSignal(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error editing this IR signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void DeleteSignalMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as SignalTreeNode;
                if (node != null)
                    signalTreeDisplay.DeleteSignal(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error deleting this signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void TestSignalOutputMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as SignalTreeNode;
                if (node != null)
                    signalTreeDisplay.SignalOutput(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error outputting this IR signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void ExportSignalMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var node = signalTreeDisplay.SelectedTreeNode as SignalTreeNode;
                if (node != null)
                    signalTreeDisplay.ExportSignal(node);
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error exporting this IR signal: " + ex.Message, ex).ShowDialog();
            }
        }

        private void OptionsMenuItemClick(object sender, EventArgs e)
        {
            // OptionsDialog receives the same options object, so changes it makes are seen at once
            // by the device search and by file loading.
            new OptionsDialog(options) {Icon = Icon}.ShowDialog();
        }

        private void DecodeWindowMenuItemClick(object sender, EventArgs e)
        {
            // Needs a default device, which is set by the search or by choosing an entry in the
            // devices menu.
            if (DefaultLocInfo == null)
            {
                CustomMessageBox.ShowDialog("No ObvaRo available or set for IR input.",
                    "No ObvaRo for IR input");
                return;
            }
            try
            {
                IObvaRo3 obvaRo3 = null;
                // X devices are checked first and get their own instance; other IR input hardware
                // is reached through GetObvaRo.
                if (LocationInfo.IsObvaRoX(DefaultLocInfo.RRType))
                {
                    obvaRo3 = ObvaRoX.GetInstance(DefaultLocInfo);
                }
                else if (LocationInfo.IsObvaRo3(DefaultLocInfo.RRType))
                {
                    obvaRo3 = DefaultLocInfo.GetObvaRo() as IObvaRo3;
                }
                else if (LocationInfo.IsObvaRoPico(DefaultLocInfo.RRType))
                {
                    // Returns after the warning, so no decode window is opened for this device
                    // type.
                    CustomMessageBox.ShowDialog("ObvaRo Pico firmware doesn't yet support this. Coming soon!", "Warning", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                    return;
                }
                // Still null when the type matched no branch, or when GetObvaRo returned something
                // that is not an IObvaRo3.
                if (obvaRo3 != null)
                {
                    // Connect and create happen only on the first open; later clicks just bring
                    // the existing window to the front.
                    if (decodeForm == null)
                    {
                        obvaRo3.Connect();
                        decodeForm = new DecodeForm(obvaRo3, avDeviceDB, options){Icon = Icon};
                        decodeForm.Show();
                        // The handler clears decodeForm when the window closes, so reopening
                        // works.
                        decodeForm.Closing += DecodeFormClosing;
                    }
                    decodeForm.Focus();
                }
                else
                {
                    CustomMessageBox.ShowDialog("Selected ObvaRo does not support decoding of remote signals.",
                        "Warning", CustomMessageBox.Buttons.OK, CustomMessageBox.Icon.Warning);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.ShowDialog(ex.Message, "Unable to open Decode Window");
            }
        }

        private void SignalCaptureParamatersMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                if (DefaultLocInfo == null)
                {
                    CustomMessageBox.Show("No ObvaRo available for reading or writing the IR signal capture parameters.", "No ObvaRo Available");
                    return;
                }
                // The device is looked up under both interfaces, since one object can implement
                // either or both.
                var rr = DefaultLocInfo.GetObvaRo();
                IObvaRo3 obvaRo3 = rr as IObvaRo3;
                IObvaRo4 rr4 = rr as IObvaRo4;
                // Devices that are not IObvaRo3 are tried as X devices, which act as both device
                // kinds.
                if (obvaRo3 == null)
                {
                    var rrx = ObvaRoX.GetInstance(DefaultLocInfo);
                    rr4 = rrx;
                    obvaRo3 = rrx;
                }
                // If Connect fails, a warning is shown and the method returns before the inner
                // try, so Disconnect is never called for a link that was never opened.
                if (rr4 != null)
                {
                    try
                    {
                        rr4.Connect();
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(
                            "Not able to connect to the irNetBox to read the signal capture parameters.\nMaybe another application is connected to it.",
                            "Can't read parameters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                }
                try
                {
                    // A return here still runs the finally block, so a connected IObvaRo4 is
                    // disconnected.
                    if (obvaRo3 == null) return;
                    Form f = new Rr3CaptureParamsDialog(obvaRo3);
                    f.Icon = Icon;
                    f.ShowDialog();
                }
                finally
                {
                    // Runs after the modal dialog closes, matching the Connect above.
                    if (rr4 != null) rr4.Disconnect();
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error trying to set signal capture parameters: " + ex.Message, ex).
                    ShowDialog();
            }
        }

        private void IrOutputConfigurationMenuItemClick(object sender, EventArgs e)
        {
            if (DefaultLocInfo == null)
            {
                CustomMessageBox.ShowDialog("No ObvaRo available or set to configure IR output.",
                    "No ObvaRo for IR output");
                return;
            }
            try
            {
                // Only IObvaRo4 devices and X USB devices are configured here; any other device
                // returns without a message.
                if (!(DefaultLocInfo.GetObvaRo() is ObvaRo4.IObvaRo4) &&
                    !(DefaultLocInfo.GetObvaRo() is ObvaRoXUsbDevice))
                {
                    return;
                }
                // Only one configuration dialog may be open at a time.
                if (irOpDlg != null) return;
                try
                {
                    // The X USB case is not an IObvaRo4, so it falls through to an X instance for
                    // the same location.
                    var rr4 = DefaultLocInfo.GetObvaRo() as ObvaRo4.IObvaRo4 ??
                              ObvaRoX.GetInstance(DefaultLocInfo);
                    irOpDlg = new IROutputConfig(rr4){ Icon = Icon};
                }
                catch (ObvaRo4SIORemoteException)
                {
                    CustomMessageBox.ShowDialog("Unable to connect to device - maybe another application is using it.",
                        "Information");
                    return;
                }
                catch (ArgumentException argex)
                {
                    CustomMessageBox.ShowDialog(argex.Message, "Unable to display output config.");
                    return;
                }
                // The dialog is modeless. IrOutputDlgClosed clears irOpDlg when it closes.
                irOpDlg.Closed += IrOutputDlgClosed;
                irOpDlg.Show();
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error trying to get/set the irNetBox configuration: " + ex.Message, ex).ShowDialog();
            }
        }


        private void FindRedRatsMenuItemClick(object sender, EventArgs e)
        {
            // Unlike the start-up search, this one also shows the list dialog so the user can
            // choose a device.
            DoObvaRoDeviceSearch(true);
        }

        private void ObvaRoMenuItemClick(object sender, EventArgs e)
        {
            var rrMi = sender as ObvaRoMenuItem;
            // Every device menu item, whether found by the search or added by IP, routes here.
            if (rrMi != null) SelectObvaRo(rrMi.LocationInfo);
        }

        private void AddViaIpAddressMenuItemClick(object sender, EventArgs e)
        {
            IPAddressDialog ipDlg = new IPAddressDialog(Icon);
            if (ipDlg.ShowDialog() != DialogResult.OK)
                return;
            // The address text from the dialog is parsed outside the try, before any connection
            // attempt.
            var addr = System.Net.IPAddress.Parse(ipDlg.IPAddressString);
            try
            {
                bool exists = false;
                // Only IP entries are compared. The first one with the same address shows the box
                // and ends the method without adding anything.
                foreach (var rrMi in rrMIs)
                {
                    var rr4IpLi = rrMi.LocationInfo as ObvaRo4IpLocationInfo;
                    if (rr4IpLi != null)
                    {
                        if (!rr4IpLi.IPAddress.Equals(addr)) continue;
                        exists = true;
                    }
                    if (exists)
                    {
                        CustomMessageBox.ShowDialog(
                            "A device with this IP address already exists in the list: " + addr,
                            "Already in List");
                        return;
                    }
                }
                // Connects to the address to learn which device type answers. Socket failures go
                // to the catch below.
                var locInfo = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(addr, true);
                var rrXIpLocInfo = locInfo as ObvaRoXIpLocationInfo;
                if (rrXIpLocInfo != null)
                {
                    // An X device reached over IP is refused when a USB entry from the last search
                    // has the same serial number, so the same unit is not listed twice.
                    if (rrs.OfType<ObvaRoXUsbLocationInfo>().Any(
                        li => li.SerialNumber == rrXIpLocInfo.SerialNumber))
                    {
                        CustomMessageBox.ShowDialog(
                            "A device with this IP address already exists in the list as a USB device: " +
                            locInfo.Name,
                            "Already in List");
                        return;
                    }
                }
                // Stored as found by its address, so a later search finds the device again.
                if (locInfo is ObvaRo4IpLocationInfo ipLocInfo) ipLocInfo.ResolveMethod = ObvaRo4IpLocationInfo.RESOLVE.IP_ADDRESS;
                var newRrMi = new ObvaRoMenuItem(locInfo) {Enabled = true, Visible = true};
                newRrMi.Click += ObvaRoMenuItemClick;
                // Added both to rrMIs, so SelectObvaRo can tick it, and to the menu. The next
                // search rebuilds both from the search result alone.
                rrMIs.Add(newRrMi);
                redRatsToolStripMenuItem.DropDownItems.Add(newRrMi);
            }
            catch (SocketException sEx)
            {
                // The two codes handled here get plain messages; any other code goes to the full
                // exception box.
                switch (sEx.ErrorCode)
                {
                    case 10060:
                        CustomMessageBox.ShowDialog("Unable to connect to host at IP address: " + addr,
                            "Unable to Connect");
                        break;
                    case 10061:
                        CustomMessageBox.ShowDialog(
                            "No connection could be made - probably not an irNetBox at this IP address: " +
                            addr, "Unable to Connect");
                        break;
                    default:
                        ShowExceptionBox("Error Connecting", sEx);
                        break;
                }
            }
            catch (Exception ex)
            {
                ShowExceptionBox("Error Connecting", ex);
            }
        }

        private void AboutMenuItemClick(object sender, EventArgs e)
        {
            new AboutBox(Assembly.GetExecutingAssembly()).ShowDialog();
        }

        private void OnlineDocumentationMenuItemClick(object sender, EventArgs e)
        {
            // Opens the help page with the system's default handler for web addresses.
            Process.Start("http://www.vendor.example/software/ir-signal-database-utility");
        }

        private void CheckForUpdatesMenuItemClick(object sender, EventArgs e)
        {
            DoUpdateSearch(false);
        }

        /// <summary>
        /// Enables the device actions and disables the signal actions.
        /// SignalTreeDisplaySignalSelected does the reverse, so the menu matches the kind of node
        /// selected.
        /// </summary>
        private void SignalTreeDisplayAvDeviceSelected(object sender, EventArgs e)
        {
            editDeviceRemoteToolStripMenuItem.Enabled = true;
            deleteDeviceRemoteToolStripMenuItem.Enabled = true;
            addSignalToolStripMenuItem.Enabled = true;
            importSignalToolStripMenuItem.Enabled = true;
            exportDeviceRemoteToolStripMenuItem.Enabled = true;

            deleteSignalToolStripMenuItem.Enabled = false;
            testSignalOutputToolStripMenuItem.Enabled = false;
            exportSignalToolStripMenuItem.Enabled = false;
            viewEditSignalToolStripMenuItem.Enabled = false;
        }

        private void SignalTreeDisplaySignalSelected(object sender, EventArgs e)
        {
            editDeviceRemoteToolStripMenuItem.Enabled = false;
            deleteDeviceRemoteToolStripMenuItem.Enabled = false;
            addSignalToolStripMenuItem.Enabled = false;
            importSignalToolStripMenuItem.Enabled = false;
            exportDeviceRemoteToolStripMenuItem.Enabled = false;

            deleteSignalToolStripMenuItem.Enabled = true;
            testSignalOutputToolStripMenuItem.Enabled = true;
            exportSignalToolStripMenuItem.Enabled = true;
            viewEditSignalToolStripMenuItem.Enabled = true;
        }

        public void UsbPlugEventHandler(object sender,
            UsbHotPlugHandler.UsbPlugHandlerEventArgs usbPlugEventArgs)
        {
            switch (usbPlugEventArgs.plugEventType)
            {
                case UsbHotPlugHandler.DevicePlugEventEnum.Added:
                {
                    break;
                }
                case UsbHotPlugHandler.DevicePlugEventEnum.Removed:
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Any change marks the data unsaved. A FileChanged change also replaces the file name
        /// shown in the status bar.
        /// </summary>
        private void SignalTreeDisplayDataChanged(object sender, SignalDbDataChangedEventArgs e)
        {
            dataChanged = true;
            if (e.DataChangeType == SignalDbDataChangedEventArgs.DataChangeTypeEnum.FileChanged)
            {
                FileName = e.NewFilename;
            }
        }

        /// <summary>
        /// Returns true when the caller may drop the current data: nothing changed, the user chose
        /// No, or the save succeeded. It returns false on Cancel or when the save dialog is
        /// dismissed.
        /// </summary>
        private bool CheckDataChanged()
        {
            if (!dataChanged) return true;

            switch (MessageBox.Show(this, "Data changed - do you want to save?", "Configuration Changed",
                MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1))
            {
                case DialogResult.Cancel:
                    return false;
                case DialogResult.Yes:
                    // With no file name yet, the save dialog is shown so the user can choose one.
                    return Save(FileName, string.IsNullOrEmpty(FileName));
            }
            return true;
        }

        /// <summary>
        /// Asks first only when the current database holds devices; an empty one is replaced at
        /// once. Unsaved changes are not checked on this path.
        /// </summary>
        private void SignalTreeDisplayAttemptedToLoadDatabaseFile(string filePath)
        {
            if (avDeviceDB.AVDevices.Any())
            {
                if (MessageBox.Show(
                    "This is a database file. Would you like to close the current database and open this one instead?",
                    "Load database?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    OpenFile(filePath);
                }
            }
            else
            {
                OpenFile(filePath);
            }
        }

        protected void DoObvaRoDeviceSearch(bool showRrList)
        {
            try
            {
                // With network devices included, the search runs on a worker thread behind a modal
                // dialog. Otherwise a type-filtered search runs directly on the UI thread.
                if (options.IncludeIrNetBoxInSearch)
                {
                    searchDlg = new ObvaRoSearchDialog();
                    Exception searchEx = null;
                    // The task is started once the dialog is shown, so its window handle exists
                    // for Invoke, and the modal dialog blocks the user while the search runs.
                    searchDlg.Shown += (s, a) => Task.Run(() =>
                    {
                        try
                        {
                            // Device objects from earlier searches are released before searching
                            // again.
                            RRUtil.DisposeOfAllRedRats();
                            rrs = RRUtil.FindRedRats();
                        }
                        catch (Exception ex)
                        {
                            // The exception is kept and shown after ShowDialog returns, on the UI
                            // thread.
                            searchEx = ex;
                        }
                        finally
                        {
                            // Close must run on the dialog's thread. Doing it in finally ensures
                            // the dialog also closes after a failure, so ShowDialog returns.
                            searchDlg.Invoke(new CloseDialogCallback(searchDlg.Close), null);
                        }
                    });
                    searchDlg.ShowDialog();
                    if (searchEx != null) new ExceptionMessageBox("Error search for ObvaRo devices", searchEx).Show();
                }
                else
                {
                    rrs = RRUtil.FindRedRats((LocationInfo.ObvaRoType)292);
                }
                // The menu is rebuilt before the empty check, so an empty search still resets the
                // menu to its three fixed entries.
                CreateObvaRoMenu(rrs);
                if (rrs == null || rrs.Length == 0)
                {
                    var msg = "No ObvaRo devices found.";
                    if (!options.IncludeIrNetBoxInSearch)
                    {
                        msg = "No USB devices found. To include network devices in the device search, enable in the options dialog.";
                    }
                    MessageBox.Show(msg, "Warning",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                // The stored key is matched first. SingleOrDefault throws if two entries share a
                // key, which the catch below reports. When nothing matches, the first USB entry is
                // used, so the default stays null when only network devices were found.
                if (rrs.Length >= 1)
                {
                    if (defaultRr != null && !defaultRr.Equals("null"))
                        defaultLocInfo = rrs.SingleOrDefault(rr => rr.GetUniqueKey().Equals(defaultRr));
                    if (defaultLocInfo == null)
                        defaultLocInfo = rrs.FirstOrDefault(rr => rr is UsbLocationInfo);
                }
                // SelectObvaRo returns at once for null, so no default leaves the tree's location
                // unchanged.
                SelectObvaRo(DefaultLocInfo);
                if (showRrList)
                {
                    ObvaRoListDialog dlg = new ObvaRoListDialog {Icon = Icon};
                    foreach (var li in rrs)
                    {
                        dlg.AddObvaRo(li);
                    }
                    dlg.ShowDialog();

                    // SelectObvaRo returns at once on null, so closing the list without choosing
                    // keeps the current default.
                    SelectObvaRo(dlg.SelectedLocInfo);
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error searching for ObvaRo hardware: " + ex.Message, ex).ShowDialog();
            }
        }

        protected void CreateObvaRoMenu(LocationInfo[] redRats)
        {
            // After clearing, the three fixed entries are added back so that they stay above the
            // device entries.
            redRatsToolStripMenuItem.DropDownItems.Clear();
            redRatsToolStripMenuItem.DropDownItems.Add(findRedRatsToolStripMenuItem);
            redRatsToolStripMenuItem.DropDownItems.Add(addIPAddressToolStripMenuItem);
            redRatsToolStripMenuItem.DropDownItems.Add(obvaRoToolStripSeparator);

            // A null array leaves rrMIs as it was, so entries from an earlier search stay in the
            // list used by SelectObvaRo.
            if (redRats == null) return;
            rrMIs = new List<ObvaRoMenuItem>();
            for (int idx = 0; idx < redRats.Length; ++idx)
            {
                rrMIs.Add(new ObvaRoMenuItem(redRats[idx]) { Enabled = true, Visible = true });
                rrMIs[idx].Click += (ObvaRoMenuItemClick);
            }
            redRatsToolStripMenuItem.DropDownItems.AddRange(rrMIs.ToArray());
        }

        protected void SelectObvaRo(LocationInfo rrli)
        {
            if (rrli == null) return;
            // Closes the output dialog bound to the previous device. Its Closed handler clears
            // irOpDlg.
            irOpDlg?.Close();

            foreach (var rrMi in rrMIs)
            {
                // Ticks the item whose unique key matches and unticks all the others.
                rrMi.Checked = rrMi.LocationInfo.GetUniqueKey().Equals(rrli.GetUniqueKey());
            }

            // The property setter also stores this device's key in configuration as the new
            // default.
            DefaultLocInfo = rrli;
            var rr = DefaultLocInfo.GetObvaRo();

            // Without a device object, the tree keeps its previous IO location.
            if (rr == null) return;
            signalTreeDisplay.RRIOLocation = DefaultLocInfo;

            // Only for this USB implementation: the detector is turned off and an open decode
            // window is switched to the new device.
            if (!(rr is ObvaRo3USBImpl)) return;
            var rr3 = (IObvaRo3) rr;
            rr3.RCDetectorEnabled = false;
            if (decodeForm != null) decodeForm.ObvaRo3 = rr3;
        }

        protected void OpenFile(string fName)
        {
            AVDeviceDB newAVDeviceDB = null;
            try
            {
                // The result either holds a full database or reports the root type it found
                // instead.
                var parseResult = Serializer.AvDeviceDbFromXmlFile(fName);
                if (parseResult.Successful)
                {
                    newAVDeviceDB = parseResult.Object;
                    options.LastFile = fName;
                }
                else if (parseResult.EncounteredType == "AVDevice")
                {
                    if (!avDeviceDB.AVDevices.Any())
                    {
                        if (MessageBox.Show(
                            "You have opened a device file. Would you like to add this device to a new database?",
                            "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // When the current data has no devices, a fresh database is installed
                            // before the device is imported into it.
                            SetProgramState(new AVDeviceDB());
                            signalTreeDisplay.ImportDeviceFromXML(fName);
                            options.LastFile = fName;
                        }
                    }
                    else
                    {
                        if (MessageBox.Show(
                            "You have opened a device file. Would you like to add this device to the current database?",
                            "Information", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            signalTreeDisplay.ImportDeviceFromXML(fName);
                            options.LastFile = fName;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Failed to parse XML file - it might not be in the correct format", "Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox(ex) {Icon = Icon}.ShowDialog();
            }
            finally
            {
                // The database and file name are replaced only when the full parse succeeded.
                // Device imports and failed parses leave both as they were.
                if (newAVDeviceDB != null)
                {
                    FileName = fName;
                    SetProgramState(newAVDeviceDB);
                    // A database just opened holds no unsaved change (one the user declined to save before the open is gone).
                    dataChanged = false;
                }
            }
        }

        /// <summary>
        /// Setting the name also shows it in the status bar, so the label always matches the file
        /// that a plain Save writes to.
        /// </summary>
        private string FileName
        {
            get { return filename; }
            set
            {
                filename = value;
                statusLabel.Text = filename;
            }
        }

        /// <summary>
        /// The setter stores the device's unique key unless the configuration entry is missing.
        /// Reading the value back keeps defaultRr equal to what was stored.
        /// </summary>
        public LocationInfo DefaultLocInfo
        {
            get { return defaultLocInfo; }
            set
            {
                defaultLocInfo = value;
                if (defaultRrRk == null) return;
                defaultRrRk.Value = defaultLocInfo.GetUniqueKey();
                defaultRr = (string) defaultRrRk.Value;
            }
        }


        /// <summary>
        /// Returns false only when the file dialog is cancelled. Serializer errors go to the
        /// caller's catch.
        /// </summary>
        protected bool Save(string fName, bool fileSelector)
        {
            if (fileSelector)
            {
                SaveFileDialog fileDlg = new SaveFileDialog
                {
                    Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*",
                    RestoreDirectory = true
                };
                // CheckDataChanged can pass null here when no file has been set yet.
                if (fName != null) fileDlg.FileName = fName; // might be null
                if (fileDlg.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                FileName = fileDlg.FileName;
            }
            // Writes to FileName, which the dialog has just set when it was shown; fName is used
            // only to seed the dialog.
            GenericXmlSerializer<AVDeviceDB>.ToFile(avDeviceDB, FileName);
            options.LastFile = FileName;
            dataChanged = false;
            return true;
        }

        /// <summary>
        /// Every replacement of the database goes through here, so the tree and any open decode
        /// window show the same object.
        /// </summary>
        private void SetProgramState(AVDeviceDB newAVDeviceDB)
        {
            avDeviceDB = newAVDeviceDB;
            signalTreeDisplay.SetComponentState(avDeviceDB);
            if (decodeForm != null)
                decodeForm.AvDeviceDb = avDeviceDB;
        }

        /// <summary>
        /// The update searcher is created once and reused. Its search runs on the thread pool so
        /// the form is not blocked. autoCheck is true at start-up and false from the menu.
        /// </summary>
        private void DoUpdateSearch(bool autoCheck)
        {
            if (updateSearch == null)
            {
                updateSearch = new UpdateSearch("SignalDBUtil", "SignalDBUtility", this, Icon);
            }
            Task.Run(async () => { await updateSearch.DoSearchAsync(autoCheck); });

        }

        /// <summary>
        /// Unsubscribes and clears the field so the next menu click builds a fresh window.
        /// </summary>
        private void DecodeFormClosing(object sender, CancelEventArgs e)
        {
            decodeForm.Closing -= DecodeFormClosing;
            decodeForm = null;
        }

        /// <summary>
        /// Unsubscribes and clears the field so that SelectObvaRo and the menu handler see no open
        /// dialog.
        /// </summary>
        private void IrOutputDlgClosed(object sender, EventArgs e)
        {
            irOpDlg.Closed -= IrOutputDlgClosed;
            irOpDlg = null;
        }

        /// <summary>
        /// Shown modeless, so the caller continues at once; the unhandled-exception handlers exit
        /// the application right after calling this.
        /// </summary>
        protected void ShowExceptionBox(string msg, Exception ex)
        {
            (new ExceptionMessageBox(msg, ex) {Icon = Icon, Text = "Signal DB Utility Error"}).Show();
        }

        /// <summary>
        /// Builds the menus, the tree and the status bar, and wires each menu item's Click to its
        /// handler. The tree's two selection events drive which Edit items are enabled.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignalDbUtilForm));
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openSignalDBToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveAsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.newDeviceToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addDeviceRemoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editDeviceRemoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editViaPropToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editUsingWizardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteDeviceRemoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importDeviceRemoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ImportStandardXMLFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fromFileirNetBoxTxtDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ImportIrTransFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportDeviceRemoteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportStandardXMLFormatToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportIRNetBoxSignalDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportProntoDataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportLIRCFormatLinuxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportIrOutputFormatLinuxToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.addSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.importSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewEditSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.deleteSignalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.testSignalOutputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.optionsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.viewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.decodeWindowToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.signalCaptureParamatersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.iROutputConfigurationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.redRatsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.findRedRatsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.addIPAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.obvaRoToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.onlineDocumentationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.signalTreeDisplay = new ObvaRo.Gui.SignalTree.SignalTreeDisplay();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.viewToolStripMenuItem,
            this.redRatsToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip.Location = new System.Drawing.Point(0, 0);
            this.menuStrip.Name = "menuStrip";
            this.menuStrip.Size = new System.Drawing.Size(372, 24);
            this.menuStrip.TabIndex = 0;
            this.menuStrip.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newToolStripMenuItem,
            this.openSignalDBToolStripMenuItem,
            this.toolStripSeparator1,
            this.saveToolStripMenuItem,
            this.saveAsToolStripMenuItem,
            this.toolStripSeparator2,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "File";
            // 
            // newToolStripMenuItem
            // 
            this.newToolStripMenuItem.Name = "newToolStripMenuItem";
            this.newToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.newToolStripMenuItem.Text = "New";
            this.newToolStripMenuItem.Click += new System.EventHandler(this.NewMenuItemClick);
            // 
            // openSignalDBToolStripMenuItem
            // 
            this.openSignalDBToolStripMenuItem.Name = "openSignalDBToolStripMenuItem";
            this.openSignalDBToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.openSignalDBToolStripMenuItem.Text = "Open Signal DB";
            this.openSignalDBToolStripMenuItem.Click += new System.EventHandler(this.OpenMenuItemClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(153, 6);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.saveToolStripMenuItem.Text = "Save";
            this.saveToolStripMenuItem.Click += new System.EventHandler(this.SaveMenuItemClick);
            // 
            // saveAsToolStripMenuItem
            // 
            this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
            this.saveAsToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.saveAsToolStripMenuItem.Text = "Save As";
            this.saveAsToolStripMenuItem.Click += new System.EventHandler(this.SaveAsMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(153, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(156, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.ExitMenuItemClick);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.newDeviceToolStripMenuItem,
            this.addDeviceRemoteToolStripMenuItem,
            this.editDeviceRemoteToolStripMenuItem,
            this.deleteDeviceRemoteToolStripMenuItem,
            this.importDeviceRemoteToolStripMenuItem,
            this.exportDeviceRemoteToolStripMenuItem,
            this.toolStripSeparator3,
            this.addSignalToolStripMenuItem,
            this.importSignalToolStripMenuItem,
            this.exportSignalToolStripMenuItem,
            this.viewEditSignalToolStripMenuItem,
            this.deleteSignalToolStripMenuItem,
            this.testSignalOutputToolStripMenuItem,
            this.toolStripSeparator4,
            this.optionsToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
            this.editToolStripMenuItem.Text = "Edit";
            // 
            // newDeviceToolStripMenuItem
            // 
            this.newDeviceToolStripMenuItem.Name = "newDeviceToolStripMenuItem";
            this.newDeviceToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.newDeviceToolStripMenuItem.Text = "New Device/Remote Wizard";
            this.newDeviceToolStripMenuItem.Click += new System.EventHandler(this.NewDeviceWizardMenuItemClick);
            // 
            // addDeviceRemoteToolStripMenuItem
            // 
            this.addDeviceRemoteToolStripMenuItem.Name = "addDeviceRemoteToolStripMenuItem";
            this.addDeviceRemoteToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.addDeviceRemoteToolStripMenuItem.Text = "Add Device/Remote";
            this.addDeviceRemoteToolStripMenuItem.Click += new System.EventHandler(this.AddDeviceMenuItemClick);
            // 
            // editDeviceRemoteToolStripMenuItem
            // 
            this.editDeviceRemoteToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.editViaPropToolStripMenuItem,
            this.editUsingWizardToolStripMenuItem});
            this.editDeviceRemoteToolStripMenuItem.Name = "editDeviceRemoteToolStripMenuItem";
            this.editDeviceRemoteToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.editDeviceRemoteToolStripMenuItem.Text = "Edit Device/Remote";
            // 
            // editViaPropToolStripMenuItem
            // 
            this.editViaPropToolStripMenuItem.Name = "editViaPropToolStripMenuItem";
            this.editViaPropToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.editViaPropToolStripMenuItem.Text = "Properties";
            this.editViaPropToolStripMenuItem.Click += new System.EventHandler(this.EditDeviceMenuItemClick);
            // 
            // editUsingWizardToolStripMenuItem
            // 
            this.editUsingWizardToolStripMenuItem.Name = "editUsingWizardToolStripMenuItem";
            this.editUsingWizardToolStripMenuItem.Size = new System.Drawing.Size(143, 22);
            this.editUsingWizardToolStripMenuItem.Text = "Using Wizard";
            this.editUsingWizardToolStripMenuItem.Click += new System.EventHandler(this.EditDevWizardMenuItemClick);
            // 
            // deleteDeviceRemoteToolStripMenuItem
            // 
            this.deleteDeviceRemoteToolStripMenuItem.Name = "deleteDeviceRemoteToolStripMenuItem";
            this.deleteDeviceRemoteToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.deleteDeviceRemoteToolStripMenuItem.Text = "Delete Device/Remote";
            this.deleteDeviceRemoteToolStripMenuItem.Click += new System.EventHandler(this.DeleteDeviceMenuItemClick);
            // 
            // importDeviceRemoteToolStripMenuItem
            // 
            this.importDeviceRemoteToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ImportStandardXMLFormatToolStripMenuItem,
            this.fromFileirNetBoxTxtDataToolStripMenuItem,
            this.ImportIrTransFormatToolStripMenuItem});
            this.importDeviceRemoteToolStripMenuItem.Name = "importDeviceRemoteToolStripMenuItem";
            this.importDeviceRemoteToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.importDeviceRemoteToolStripMenuItem.Text = "Import Device/Remote";
            // 
            // ImportStandardXMLFormatToolStripMenuItem
            // 
            this.ImportStandardXMLFormatToolStripMenuItem.Name = "ImportStandardXMLFormatToolStripMenuItem";
            this.ImportStandardXMLFormatToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.ImportStandardXMLFormatToolStripMenuItem.Text = "From File (standard XML)";
            this.ImportStandardXMLFormatToolStripMenuItem.Click += new System.EventHandler(this.ImportDeviceFromXmlMenuItemClick);
            // 
            // fromFileirNetBoxTxtDataToolStripMenuItem
            // 
            this.fromFileirNetBoxTxtDataToolStripMenuItem.Name = "fromFileirNetBoxTxtDataToolStripMenuItem";
            this.fromFileirNetBoxTxtDataToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.fromFileirNetBoxTxtDataToolStripMenuItem.Text = "From File (irNetBox txt data)";
            this.fromFileirNetBoxTxtDataToolStripMenuItem.Click += new System.EventHandler(this.ImportDeviceFromRr4FileMenuItemClick);
            // 
            // ImportIrTransFormatToolStripMenuItem
            // 
            this.ImportIrTransFormatToolStripMenuItem.Name = "ImportIrTransFormatToolStripMenuItem";
            this.ImportIrTransFormatToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.ImportIrTransFormatToolStripMenuItem.Text = "From File (IR Trans rem file)";
            this.ImportIrTransFormatToolStripMenuItem.Click += new System.EventHandler(this.ImportDeviceFromIrTransFileMenuItemClick);
            // 
            // exportDeviceRemoteToolStripMenuItem
            // 
            this.exportDeviceRemoteToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exportStandardXMLFormatToolStripMenuItem,
            this.exportIRNetBoxSignalDataToolStripMenuItem,
            this.exportProntoDataToolStripMenuItem,
            this.exportLIRCFormatLinuxToolStripMenuItem,
            this.exportIrOutputFormatLinuxToolStripMenuItem});
            this.exportDeviceRemoteToolStripMenuItem.Name = "exportDeviceRemoteToolStripMenuItem";
            this.exportDeviceRemoteToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.exportDeviceRemoteToolStripMenuItem.Text = "Export Device/Remote";
            // 
            // exportStandardXMLFormatToolStripMenuItem
            // 
            this.exportStandardXMLFormatToolStripMenuItem.Name = "exportStandardXMLFormatToolStripMenuItem";
            this.exportStandardXMLFormatToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.exportStandardXMLFormatToolStripMenuItem.Text = "Standard XML Format";
            this.exportStandardXMLFormatToolStripMenuItem.Click += new System.EventHandler(this.DeviceExportXMLFormatMenuItemClick);
            // 
            // exportIRNetBoxSignalDataToolStripMenuItem
            // 
            this.exportIRNetBoxSignalDataToolStripMenuItem.Name = "exportIRNetBoxSignalDataToolStripMenuItem";
            this.exportIRNetBoxSignalDataToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.exportIRNetBoxSignalDataToolStripMenuItem.Text = "IRNetBox Signal Data";
            this.exportIRNetBoxSignalDataToolStripMenuItem.Click += new System.EventHandler(this.DeviceExportIRNetBoxSignalDataMenuItemClick);
            // 
            // exportProntoDataToolStripMenuItem
            // 
            this.exportProntoDataToolStripMenuItem.Name = "exportProntoDataToolStripMenuItem";
            this.exportProntoDataToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.exportProntoDataToolStripMenuItem.Text = "Pronto Data";
            this.exportProntoDataToolStripMenuItem.Click += new System.EventHandler(this.DeviceExportProntoDataMenuItemClick);
            // 
            // exportLIRCFormatLinuxToolStripMenuItem
            // 
            this.exportLIRCFormatLinuxToolStripMenuItem.Name = "exportLIRCFormatLinuxToolStripMenuItem";
            this.exportLIRCFormatLinuxToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.exportLIRCFormatLinuxToolStripMenuItem.Text = "LIRC Format (Linux)";
            this.exportLIRCFormatLinuxToolStripMenuItem.Click += new System.EventHandler(this.DeviceExportLircFormatMenuItemClick);
            // 
            // exportIrOutputFormatLinuxToolStripMenuItem
            // 
            this.exportIrOutputFormatLinuxToolStripMenuItem.Name = "exportIrOutputFormatLinuxToolStripMenuItem";
            this.exportIrOutputFormatLinuxToolStripMenuItem.Size = new System.Drawing.Size(200, 22);
            this.exportIrOutputFormatLinuxToolStripMenuItem.Text = "IrOutput Format (Linux)";
            this.exportIrOutputFormatLinuxToolStripMenuItem.Click += new System.EventHandler(this.DeviceExportIrOutputFormatMenuItemClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(218, 6);
            // 
            // addSignalToolStripMenuItem
            // 
            this.addSignalToolStripMenuItem.Name = "addSignalToolStripMenuItem";
            this.addSignalToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.addSignalToolStripMenuItem.Text = "Add Signal";
            this.addSignalToolStripMenuItem.Click += new System.EventHandler(this.AddSignalMenuItemClick);
            // 
            // importSignalToolStripMenuItem
            // 
            this.importSignalToolStripMenuItem.Name = "importSignalToolStripMenuItem";
            this.importSignalToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.importSignalToolStripMenuItem.Text = "Import Signal";
            this.importSignalToolStripMenuItem.Click += new System.EventHandler(this.ImportSignalMenuItemClick);
            // 
            // exportSignalToolStripMenuItem
            // 
            this.exportSignalToolStripMenuItem.Name = "exportSignalToolStripMenuItem";
            this.exportSignalToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.exportSignalToolStripMenuItem.Text = "Export Signal";
            this.exportSignalToolStripMenuItem.Click += new System.EventHandler(this.ExportSignalMenuItemClick);
            // 
            // viewEditSignalToolStripMenuItem
            // 
            this.viewEditSignalToolStripMenuItem.Name = "viewEditSignalToolStripMenuItem";
            this.viewEditSignalToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.viewEditSignalToolStripMenuItem.Text = "View/Edit Signal";
            this.viewEditSignalToolStripMenuItem.Click += new System.EventHandler(this.ViewEditSignalMenuItemClick);
            // 
            // deleteSignalToolStripMenuItem
            // 
            this.deleteSignalToolStripMenuItem.Name = "deleteSignalToolStripMenuItem";
            this.deleteSignalToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.deleteSignalToolStripMenuItem.Text = "Delete Signal";
            this.deleteSignalToolStripMenuItem.Click += new System.EventHandler(this.DeleteSignalMenuItemClick);
            // 
            // testSignalOutputToolStripMenuItem
            // 
            this.testSignalOutputToolStripMenuItem.Name = "testSignalOutputToolStripMenuItem";
            this.testSignalOutputToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.testSignalOutputToolStripMenuItem.Text = "Test Signal Output";
            this.testSignalOutputToolStripMenuItem.Click += new System.EventHandler(this.TestSignalOutputMenuItemClick);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(218, 6);
            // 
            // optionsToolStripMenuItem
            // 
            this.optionsToolStripMenuItem.Name = "optionsToolStripMenuItem";
            this.optionsToolStripMenuItem.Size = new System.Drawing.Size(221, 22);
            this.optionsToolStripMenuItem.Text = "Options...";
            this.optionsToolStripMenuItem.Click += new System.EventHandler(this.OptionsMenuItemClick);
            // 
            // viewToolStripMenuItem
            // 
            this.viewToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.decodeWindowToolStripMenuItem,
            this.toolStripSeparator5,
            this.signalCaptureParamatersToolStripMenuItem,
            this.toolStripSeparator6,
            this.iROutputConfigurationToolStripMenuItem});
            this.viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            this.viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.viewToolStripMenuItem.Text = "View";
            // 
            // decodeWindowToolStripMenuItem
            // 
            this.decodeWindowToolStripMenuItem.Name = "decodeWindowToolStripMenuItem";
            this.decodeWindowToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.decodeWindowToolStripMenuItem.Text = "Decode Window";
            this.decodeWindowToolStripMenuItem.Click += new System.EventHandler(this.DecodeWindowMenuItemClick);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(210, 6);
            // 
            // signalCaptureParamatersToolStripMenuItem
            // 
            this.signalCaptureParamatersToolStripMenuItem.Name = "signalCaptureParamatersToolStripMenuItem";
            this.signalCaptureParamatersToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.signalCaptureParamatersToolStripMenuItem.Text = "Signal Capture Paramaters";
            this.signalCaptureParamatersToolStripMenuItem.Click += new System.EventHandler(this.SignalCaptureParamatersMenuItemClick);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(210, 6);
            // 
            // iROutputConfigurationToolStripMenuItem
            // 
            this.iROutputConfigurationToolStripMenuItem.Name = "iROutputConfigurationToolStripMenuItem";
            this.iROutputConfigurationToolStripMenuItem.Size = new System.Drawing.Size(213, 22);
            this.iROutputConfigurationToolStripMenuItem.Text = "IR Output Configuration";
            this.iROutputConfigurationToolStripMenuItem.Click += new System.EventHandler(this.IrOutputConfigurationMenuItemClick);
            // 
            // redRatsToolStripMenuItem
            // 
            this.redRatsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.findRedRatsToolStripMenuItem,
            this.addIPAddressToolStripMenuItem,
            this.obvaRoToolStripSeparator});
            this.redRatsToolStripMenuItem.Name = "redRatsToolStripMenuItem";
            this.redRatsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.redRatsToolStripMenuItem.Text = "RedRats";
            // 
            // findRedRatsToolStripMenuItem
            // 
            this.findRedRatsToolStripMenuItem.Name = "findRedRatsToolStripMenuItem";
            this.findRedRatsToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.findRedRatsToolStripMenuItem.Text = "Find RedRats";
            this.findRedRatsToolStripMenuItem.Click += new System.EventHandler(this.FindRedRatsMenuItemClick);
            // 
            // addIPAddressToolStripMenuItem
            // 
            this.addIPAddressToolStripMenuItem.Name = "addIPAddressToolStripMenuItem";
            this.addIPAddressToolStripMenuItem.Size = new System.Drawing.Size(162, 22);
            this.addIPAddressToolStripMenuItem.Text = "Add (IP Address)";
            this.addIPAddressToolStripMenuItem.Click += new System.EventHandler(this.AddViaIpAddressMenuItemClick);
            // 
            // obvaRoToolStripSeparator
            // 
            this.obvaRoToolStripSeparator.Name = "obvaRoToolStripSeparator";
            this.obvaRoToolStripSeparator.Size = new System.Drawing.Size(159, 6);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.onlineDocumentationToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.aboutToolStripMenuItem.Text = "About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.AboutMenuItemClick);
            // 
            // onlineDocumentationToolStripMenuItem
            // 
            this.onlineDocumentationToolStripMenuItem.Name = "onlineDocumentationToolStripMenuItem";
            this.onlineDocumentationToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.onlineDocumentationToolStripMenuItem.Text = "Online Documentation";
            this.onlineDocumentationToolStripMenuItem.Click += new System.EventHandler(this.OnlineDocumentationMenuItemClick);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check for Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.CheckForUpdatesMenuItemClick);
            // 
            // signalTreeDisplay
            // 
            this.signalTreeDisplay.AllowDrop = true;
            this.signalTreeDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
            this.signalTreeDisplay.Icon = null;
            this.signalTreeDisplay.Location = new System.Drawing.Point(0, 24);
            this.signalTreeDisplay.Name = "signalTreeDisplay";
            this.signalTreeDisplay.Padding = new System.Windows.Forms.Padding(6, 2, 6, 26);
            this.signalTreeDisplay.RRIOLocation = null;
            this.signalTreeDisplay.Size = new System.Drawing.Size(372, 298);
            this.signalTreeDisplay.TabIndex = 1;
            this.signalTreeDisplay.AVDeviceSelected += new System.EventHandler(this.SignalTreeDisplayAvDeviceSelected);
            this.signalTreeDisplay.SignalSelected += new System.EventHandler(this.SignalTreeDisplaySignalSelected);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel});
            this.statusStrip.Location = new System.Drawing.Point(0, 300);
            this.statusStrip.Name = "statusStrip";
            this.statusStrip.Size = new System.Drawing.Size(372, 22);
            this.statusStrip.TabIndex = 2;
            this.statusStrip.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new System.Drawing.Size(88, 17);
            this.statusLabel.Text = "No data loaded";
            // 
            // SignalDbUtilForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(372, 322);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.signalTreeDisplay);
            this.Controls.Add(this.menuStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip;
            this.Name = "SignalDbUtilForm";
            this.Text = "ObvaRo IR Signal Database Utility";
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
