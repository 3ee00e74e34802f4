using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui.NewDeviceWizard;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.Util.Serialization;

namespace ObvaRo.Gui.SignalTree
{
    /// <summary>
    /// The devices of a signal database as a tree, each with its signals below it, and the edits
    /// made on them. Every edit is made on the database and the tree together and is reported
    /// through DataChanged.
    /// </summary>
    public partial class SignalTreeDisplay : UserControl
    {
        /// <summary>
        /// What the signal dialogs offer besides showing a signal.
        /// </summary>
        [Flags]
        public enum Features
        {
            LearnSignal = 1,
            EditSignal = 2
        }

        private const string SIGNAL_FILE_FILTER =
            "XML files (*.xml)|*.xml|JSON files (*.json)|*.json|Binary files (*.bin)|*.bin|All files (*.*)|*.*";

        private readonly TreeView treeView;
        private readonly Features enabledFeatures = Features.LearnSignal | Features.EditSignal;
        private AVDeviceDB avDeviceDB = new AVDeviceDB();

        public event EventHandler<SignalDbDataChangedEventArgs> DataChanged;
        public event EventHandler AVDeviceSelected;
        public event EventHandler SignalSelected;

        /// <summary>
        /// A database file was dropped on the tree; the owner decides whether to open it.
        /// </summary>
        public event Action<string> AttemptToLoadDatabaseFile;

        public SignalTreeDisplay()
        {
            treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
            treeView.AfterSelect += TreeViewAfterSelect;
            Controls.Add(treeView);
        }

        /// <summary>
        /// The icon of the dialogs the tree opens.
        /// </summary>
        public Icon Icon { get; set; }

        /// <summary>
        /// The device used to learn and send signals.
        /// </summary>
        public LocationInfo RRIOLocation { get; set; }

        public TreeNode SelectedTreeNode => treeView.SelectedNode;

        /// <summary>
        /// Shows the given database, with its first device selected.
        /// </summary>
        public void SetComponentState(AVDeviceDB newAVDeviceDB)
        {
            avDeviceDB = newAVDeviceDB;
            treeView.Nodes.Clear();
            foreach (var device in avDeviceDB.AVDevices)
            {
                treeView.Nodes.Add(new AVDeviceTreeNode(device));
            }
            if (treeView.Nodes.Count > 0)
                treeView.SelectedNode = treeView.Nodes[0];
        }

        #region Devices

        public void NewDeviceWizard()
        {
            var wizard = new NewDeviceMngr(avDeviceDB, RRIOLocation);
            // The wizard adds the device to the database itself when it finishes.
            if (wizard.Start() != NewDeviceMngr.WizardResult.SUCCESS) return;
            AddDeviceNode(wizard.NewAVDevice);
        }

        public void EditDeviceWizard(AVDeviceTreeNode node)
        {
            var oldName = node.AVDevice.Name;
            var wizard = new NewDeviceMngr(avDeviceDB, node.AVDevice, RRIOLocation);
            try
            {
                if (wizard.Start() != NewDeviceMngr.WizardResult.SUCCESS) return;
            }
            catch (ArgumentException)
            {
                // The database refused a name another device has, before removing anything; the device keeps its own.
                node.AVDevice.Name = oldName;
                OnDataChanged(new SignalDbDataChangedEventArgs { OldDeviceName = oldName, NewDeviceName = oldName });
                throw;
            }
            // The wizard stores the device again, at the end of the database, so its node moves too.
            node.Remove();
            var newNode = new AVDeviceTreeNode(wizard.NewAVDevice);
            treeView.Nodes.Add(newNode);
            treeView.SelectedNode = newNode;
            OnDataChanged(new SignalDbDataChangedEventArgs { OldDeviceName = oldName, NewDeviceName = wizard.NewAVDevice.Name });
        }

        public void AddAVDevice()
        {
            var dlg = new EditAVDeviceDialog(null, AVDeviceDB.GetNewUniqueDeviceName(avDeviceDB)) { Icon = Icon };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            avDeviceDB.AddAVDevice(dlg.AVDevice);
            AddDeviceNode(dlg.AVDevice);
        }

        public void EditAVDevice(AVDeviceTreeNode node)
        {
            var oldName = node.AVDevice.Name;
            var dlg = new EditAVDeviceDialog(node.AVDevice, null) { Icon = Icon };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            var newName = node.AVDevice.Name;
            // A name another device has is refused, as on add: the device keeps its own, its other edits stay.
            if (Array.FindAll(avDeviceDB.AVDevices, d => d.Name == newName).Length > 1) node.AVDevice.Name = oldName;
            node.Refresh();
            if (dlg.Changed) OnDataChanged(new SignalDbDataChangedEventArgs { OldDeviceName = oldName, NewDeviceName = node.AVDevice.Name });
            if (node.AVDevice.Name != newName) throw new ArgumentException("A device with the name " + newName + " already exists.");
        }

        public void DeleteAVDevice(AVDeviceTreeNode node)
        {
            if (MessageBox.Show(this, "Delete the device '" + node.AVDevice.Name + "' and all its signals?", "Delete Device",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            avDeviceDB.RemoveAVDevice(node.AVDevice);
            node.Remove();
            OnDataChanged(new SignalDbDataChangedEventArgs
            {
                DataChangeType = SignalDbDataChangedEventArgs.DataChangeTypeEnum.DeviceDeleted,
                OldDeviceName = node.AVDevice.Name
            });
        }

        public void ImportDeviceFromXML()
        {
            var fileName = AskForFile(new OpenFileDialog(), "XML files (*.xml)|*.xml|All files (*.*)|*.*", null);
            if (fileName != null) ImportDeviceFromXML(fileName);
        }

        /// <summary>
        /// Adds the device held in a device file (as ExportDeviceToXML writes it) to the database.
        /// </summary>
        public void ImportDeviceFromXML(string fileName)
        {
            var result = GenericXmlSerializer<AVDevice>.FromString(Serializer.MapOldSignalObjectsToNew(File.ReadAllText(fileName)));
            if (!result.Successful)
                throw new Exception("The file " + fileName + " does not hold a device (it holds: " + result.EncounteredType + ").");
            AddDevice(result.Object);
        }

        public void ExportDeviceToXML(AVDeviceTreeNode node)
        {
            var fileName = AskForFile(new SaveFileDialog(), "XML files (*.xml)|*.xml|All files (*.*)|*.*", node.AVDevice.Name + ".xml");
            if (fileName != null) GenericXmlSerializer<AVDevice>.ToFile(node.AVDevice, fileName);
        }

        private void AddDevice(AVDevice device)
        {
            avDeviceDB.AddAVDevice(device);
            AddDeviceNode(device);
        }

        private void AddDeviceNode(AVDevice device)
        {
            var node = new AVDeviceTreeNode(device);
            treeView.Nodes.Add(node);
            treeView.SelectedNode = node;
            OnDataChanged(new SignalDbDataChangedEventArgs
            {
                DataChangeType = SignalDbDataChangedEventArgs.DataChangeTypeEnum.DeviceAdded,
                NewDeviceName = device.Name
            });
        }

        #endregion

        #region Signals

        public void AddSignal()
        {
            var devNode = SelectedDeviceNode;
            var device = devNode.AVDevice;
            var dlg = new EditSignalDialog(null, RRIOLocation, device.DoubleSignals, device.SignalType, enabledFeatures) { Icon = Icon };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            AddSignalNode(devNode, dlg.IRPacket);
        }

        /// <summary>
        /// Adds a signal read from a signal file (XML, JSON or binary, told by the extension) to the
        /// selected device.
        /// </summary>
        public void ImportSignal()
        {
            var devNode = SelectedDeviceNode;
            var fileName = AskForFile(new OpenFileDialog(), SIGNAL_FILE_FILTER, null);
            if (fileName == null) return;
            IRPacket signal;
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".json": signal = Serializer.IrPacketFromJsonFile(fileName); break;
                case ".bin": signal = Serializer.IrPacketFromBinaryFile(fileName); break;
                default: signal = Serializer.IrPacketFromXmlFile(fileName); break;
            }
            // The XML reader gives null for the old flash code signals, which are no longer supported.
            if (signal == null)
                throw new Exception("The file " + fileName + " does not hold a supported IR signal.");
            AddSignalNode(devNode, signal);
        }

        public void ExportSignal(SignalTreeNode node)
        {
            var fileName = AskForFile(new SaveFileDialog(), SIGNAL_FILE_FILTER, node.IRPacket.Name + ".xml");
            if (fileName == null) return;
            switch (Path.GetExtension(fileName).ToLower())
            {
                case ".json": Serializer.IrPacketToJsonFile(node.IRPacket, fileName); break;
                case ".bin": Serializer.IrPacketToBinaryFile(node.IRPacket, fileName); break;
                default: Serializer.IrPacketToXmlFile(node.IRPacket, fileName); break;
            }
        }

        public void EditSignal(SignalTreeNode node)
        {
            var devNode = (AVDeviceTreeNode)node.Parent;
            var device = devNode.AVDevice;
            var oldSignal = node.IRPacket;
            var dlg = new EditSignalDialog(oldSignal, RRIOLocation, device.DoubleSignals, device.SignalType, enabledFeatures) { Icon = Icon };
            if (dlg.ShowDialog(this) != DialogResult.OK || !dlg.DataChanged) return;
            // A name another signal of the device has is refused, as on add, before the old signal is removed.
            if (dlg.IRPacket.Name != oldSignal.Name && device.GetSignal(dlg.IRPacket.Name) != null)
                throw new ArgumentException("A signal with the name " + dlg.IRPacket.Name + " already exists in device " + device.Name + ".");
            devNode.ReplaceSignal(oldSignal, dlg.IRPacket);
            OnDataChanged(new SignalDbDataChangedEventArgs
            {
                DataChangeType = SignalDbDataChangedEventArgs.DataChangeTypeEnum.SignalChanged,
                OldDeviceName = device.Name,
                NewDeviceName = device.Name,
                OldSignal = oldSignal,
                NewSignal = dlg.IRPacket
            });
        }

        public void DeleteSignal(SignalTreeNode node)
        {
            var device = ((AVDeviceTreeNode)node.Parent).AVDevice;
            if (MessageBox.Show(this, "Delete the signal '" + node.IRPacket.Name + "'?", "Delete Signal",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            device.RemoveSignal(node.IRPacket.Name);
            node.Remove();
            OnDataChanged(new SignalDbDataChangedEventArgs
            {
                DataChangeType = SignalDbDataChangedEventArgs.DataChangeTypeEnum.SignalDeleted,
                OldDeviceName = device.Name,
                OldSignal = node.IRPacket
            });
        }

        /// <summary>
        /// Sends the signal through the device set in RRIOLocation.
        /// </summary>
        public void SignalOutput(SignalTreeNode node)
        {
            if (RRIOLocation == null)
            {
                MessageBox.Show("ObvaRo for signal output has not been set.", "Warning",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // As in the main form: X devices are reached through their own instance.
            var rr = LocationInfo.IsObvaRoX(RRIOLocation.RRType)
                ? global::ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX.GetInstance(RRIOLocation)
                : RRIOLocation.GetObvaRo() as IObvaRo3;
            if (rr == null)
                throw new Exception("The selected ObvaRo cannot output IR signals.");
            rr.Connect();
            try
            {
                rr.OutputModulatedSignal(node.IRPacket);
            }
            finally
            {
                rr.Disconnect();
            }
        }

        /// <summary>
        /// The selected device, or the device of the selected signal.
        /// </summary>
        private AVDeviceTreeNode SelectedDeviceNode =>
            SelectedTreeNode as AVDeviceTreeNode ?? SelectedTreeNode?.Parent as AVDeviceTreeNode ??
            throw new InvalidOperationException("No device is selected.");

        private void AddSignalNode(AVDeviceTreeNode devNode, IRPacket signal)
        {
            devNode.AddSignal(signal, false);
            devNode.Expand();
            treeView.SelectedNode = devNode.LastNode;
            OnDataChanged(new SignalDbDataChangedEventArgs
            {
                DataChangeType = SignalDbDataChangedEventArgs.DataChangeTypeEnum.SignalChanged,
                NewDeviceName = devNode.AVDevice.Name,
                NewSignal = signal
            });
        }

        #endregion

        /// <summary>
        /// The file chosen in the dialog, or null when it was cancelled.
        /// </summary>
        private string AskForFile(FileDialog dlg, string filter, string fileName)
        {
            dlg.Filter = filter;
            dlg.RestoreDirectory = true;
            if (fileName != null) dlg.FileName = fileName;
            return dlg.ShowDialog(this) == DialogResult.OK ? dlg.FileName : null;
        }

        private void OnDataChanged(SignalDbDataChangedEventArgs e)
        {
            DataChanged?.Invoke(this, e);
        }

        private void TreeViewAfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Node is AVDeviceTreeNode)
                AVDeviceSelected?.Invoke(this, EventArgs.Empty);
            else if (e.Node is SignalTreeNode)
                SignalSelected?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy;
        }

        /// <summary>
        /// A dropped database file is offered to the owner; a dropped device file is imported.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            base.OnDragDrop(e);
            try
            {
                foreach (var fileName in (string[])e.Data.GetData(DataFormats.FileDrop))
                {
                    var result = Serializer.AvDeviceDbFromXmlFile(fileName);
                    if (result.Successful)
                        AttemptToLoadDatabaseFile?.Invoke(fileName);
                    else if (result.EncounteredType == "AVDevice")
                        ImportDeviceFromXML(fileName);
                    else
                        throw new Exception("The file " + fileName + " is neither a signal database nor a device.");
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox("Error loading the dropped file: " + ex.Message, ex) { Icon = Icon }.ShowDialog();
            }
        }
    }
}
