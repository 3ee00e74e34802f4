/*
 * Provides the wizard's second step, where the device's signal names are listed and edited. Add,
 * Remove and rename change the shared AVDevice at once as well as the list, so leaving this form
 * does not undo them. Renaming uses in-place label editing: the old name is saved before the edit
 * and used afterwards to find the packet, and a name that already exists is rejected and the
 * editor reopened. Next and Back record a direction that NewDeviceMngr reads once the form closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;

namespace ObvaRo.Gui.NewDeviceWizard
{
    public class SignalList : Form
    {
        /// <summary>
        /// Defaults to NEXT until Next or Back is clicked.
        /// </summary>
        protected NewDeviceMngr.WizardDirection direction;

        protected AVDevice avDevice = null;

        private GroupBox groupBox1;
        private Button cancelButton;
        private Button nextButton;
        private Label label1;
        private Button backButton;
        /// <summary>
        /// Text of the row as it was when label editing began; AfterLabelEdit looks up the packet
        /// by it.
        /// </summary>
        protected string editLabel = null;
        private ListView signalListView;
        private Button addButton;
        private Button removeButton;
        private Button renameButton;
        private ColumnHeader columnHeader1;
        private ImageList sigStateImageList;
        private IContainer components;

        public SignalList(AVDevice initAVDevice)
        {
            this.InitializeComponent();

            this.avDevice = initAVDevice;
            IRPacket[] sigs = this.avDevice.Signals;
            for (int i = 0; i < sigs.Length; i++)
            {
                _ = this.signalListView.Items.Add(new SignalListViewItem(sigs[i]));
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new(typeof(SignalList));
            this.groupBox1 = new GroupBox();
            this.renameButton = new Button();
            this.removeButton = new Button();
            this.addButton = new Button();
            this.signalListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.sigStateImageList = new ImageList(this.components);
            this.cancelButton = new Button();
            this.nextButton = new Button();
            this.label1 = new Label();
            this.backButton = new Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.groupBox1.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.groupBox1.Controls.Add(this.renameButton);
            this.groupBox1.Controls.Add(this.removeButton);
            this.groupBox1.Controls.Add(this.addButton);
            this.groupBox1.Controls.Add(this.signalListView);
            this.groupBox1.FlatStyle = FlatStyle.System;
            this.groupBox1.Location = new Point(8, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(320, 280);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;

            this.renameButton.FlatStyle = FlatStyle.System;
            this.renameButton.Location = new Point(32, 112);
            this.renameButton.Name = "renameButton";
            this.renameButton.TabIndex = 3;
            this.renameButton.Text = "Rename";
            this.renameButton.Click += this.renameButton_Click;

            this.removeButton.FlatStyle = FlatStyle.System;
            this.removeButton.Location = new Point(32, 80);
            this.removeButton.Name = "removeButton";
            this.removeButton.TabIndex = 2;
            this.removeButton.Text = "Remove";
            this.removeButton.Click += this.removeButton_Click;

            this.addButton.FlatStyle = FlatStyle.System;
            this.addButton.Location = new Point(32, 48);
            this.addButton.Name = "addButton";
            this.addButton.TabIndex = 1;
            this.addButton.Text = "Add";
            this.addButton.Click += this.addButton_Click;

            this.signalListView.Activation = ItemActivation.TwoClick;
            this.signalListView.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.signalListView.Columns.AddRange(new ColumnHeader[] {
                                                                this.columnHeader1});
            this.signalListView.FullRowSelect = true;
            this.signalListView.LabelEdit = true;
            this.signalListView.Location = new Point(136, 16);
            this.signalListView.Name = "signalListView";
            this.signalListView.Size = new Size(176, 256);
            this.signalListView.StateImageList = this.sigStateImageList;
            this.signalListView.TabIndex = 0;
            this.signalListView.View = View.Details;
            this.signalListView.AfterLabelEdit += this.signalListView_AfterLabelEdit;
            this.signalListView.BeforeLabelEdit += this.signalListView_BeforeLabelEdit;

            this.columnHeader1.Text = "Signals in set";
            this.columnHeader1.Width = 153;

            this.sigStateImageList.ImageSize = new Size(16, 16);
            this.sigStateImageList.ImageStream = (ImageListStreamer)(resources.GetObject("sigStateImageList.ImageStream"));
            this.sigStateImageList.TransparentColor = Color.Transparent;

            this.cancelButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.System;
            this.cancelButton.Location = new Point(131, 320);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 10;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.Click += this.cancelButton_Click;

            this.nextButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.nextButton.DialogResult = DialogResult.OK;
            this.nextButton.FlatStyle = FlatStyle.System;
            this.nextButton.Location = new Point(250, 320);
            this.nextButton.Name = "nextButton";
            this.nextButton.TabIndex = 11;
            this.nextButton.Text = "Next >>";
            this.nextButton.Click += this.nextButton_Click;

            this.label1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
            this.label1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(23, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(288, 23);
            this.label1.TabIndex = 9;
            this.label1.Text = "Step 2: List Buttons on Remote Control";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;

            this.backButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            this.backButton.DialogResult = DialogResult.OK;
            this.backButton.FlatStyle = FlatStyle.System;
            this.backButton.Location = new Point(10, 320);
            this.backButton.Name = "backButton";
            this.backButton.TabIndex = 12;
            this.backButton.Text = "<< Back";
            this.backButton.Click += this.backButton_Click;

            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(336, 350);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.nextButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "SignalList";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Device Wizard - Step 2";
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        public NewDeviceMngr.WizardDirection Direction
        {
            get
            {
                return this.direction;
            }
        }

        private void nextButton_Click(object sender, EventArgs e)
        {
            this.direction = NewDeviceMngr.WizardDirection.NEXT;
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            this.direction = NewDeviceMngr.WizardDirection.BACK;
        }

        /// <summary>
        /// The button also carries DialogResult.Cancel, so the wizard's closing handler asks for
        /// confirmation.
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            ModulatedSignal newSig = new();
            // A unique name is taken so the new row does not clash with the duplicate-name check
            // in AfterLabelEdit.
            newSig.Name = AVDevice.GetNewUniqueSignalName(this.avDevice);
            this.avDevice.AddSignal(newSig, true);
            SignalListViewItem newSLVI = new SignalListViewItem(newSig);
            _ = this.signalListView.Items.Add(newSLVI);
            // Opens the new row for renaming right away.
            newSLVI.BeginEdit();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection items = this.signalListView.SelectedItems;
            // The prompt appears even when nothing is selected; answering Yes then removes
            // nothing.
            if (MessageBox.Show("Are you sure you want to delete the selected signal(s)?", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                IEnumerator it = items.GetEnumerator();
                while (it.MoveNext())
                {
                    this.signalListView.Items.Remove((ListViewItem)it.Current);
                    // The device signal is removed by the row's text, which matches the packet
                    // name after any accepted rename.
                    this.avDevice.RemoveSignal(((ListViewItem)it.Current).Text);
                }
            }
        }

        private void renameButton_Click(object sender, EventArgs e)
        {
            ListView.SelectedListViewItemCollection items = this.signalListView.SelectedItems;
            if (items.Count == 0)
            {
                // With no selection, the first row is opened for editing; an empty list does
                // nothing.
                if (this.signalListView.Items.Count > 0)
                {
                    this.signalListView.Items[0].BeginEdit();
                }
                return;
            }

            items[0].BeginEdit();
        }

        private void signalListView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            this.editLabel = this.signalListView.Items[e.Item].Text;
        }

        private void signalListView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            // Label is null when the edit is cancelled, and then nothing is renamed.
            if (e.Label == null)
            {
                return;
            }

            // Example: renaming "Power" to "Mute" while "Mute" exists shows the warning, keeps
            // "Power" and reopens the editor on the same row.
            if (this.avDevice.GetSignal(e.Label) != null)
            {
                _ = MessageBox.Show("A signal with the name " + e.Label + " already exists.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.CancelEdit = true;
                this.signalListView.Items[e.Item].BeginEdit();
            }
            else
            {
                // The packet is found under the name saved in BeforeLabelEdit; the row's own text
                // updates once the edit is accepted.
                IRPacket sig = this.avDevice.GetSignal(this.editLabel);
                sig.Name = e.Label;
            }
        }
    }
}
