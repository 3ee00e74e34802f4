/*
 * Provides the wizard's third step: a form listing the device's signals, each flagged by whether
 * it already holds data, with a Start Capture button that learns them one at a time. The capture
 * loop takes the selected rows, or every row when none is selected. For each row it opens a
 * SignalInputDialog on the configured location, repeats it while that dialog asks for a retry, and
 * stops at the first cancel. A learned packet is named after its row, added to the device and
 * shown as a new row. Finish and Back only record a direction, which NewDeviceMngr reads after the
 * form closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;
using ObvaRo.Usb;

namespace ObvaRo.Gui.NewDeviceWizard
{
    public class SignalCapture : Form
    {
        /// <summary>
        /// Defaults to NEXT, the first enum value, until Finish or Back is clicked.
        /// </summary>
        protected NewDeviceMngr.WizardDirection direction;

        protected AVDevice avDevice = null;
        protected LocationInfo rrIOLocation = null;

        protected enum CaptureResult
        {
            OK,
            RETRY,
            CANCEL
        }

        private Button cancelButton;
        private Button backButton;
        private Button finishButton;
        private GroupBox groupBox1;
        private Label label1;
        private ListView signalListView;
        private ColumnHeader columnHeader1;
        private Button startButton;
        private ImageList sigStateImageList;
        private Label label2;
        private Label label3;
        private IContainer components;
        /// <summary>
        /// Position of the capture input dialog, kept between captures; it is separate from the
        /// wizard's own position.
        /// </summary>
        protected Point dialogPosition = Point.Empty;

        public SignalCapture(AVDevice initAVDevice, LocationInfo initRRIOLocation)
        {
            this.InitializeComponent();
            this.avDevice = initAVDevice;
            this.rrIOLocation = initRRIOLocation;

            // One row per signal, in the device's order.
            IRPacket[] sigs = avDevice.Signals;
            for (int i = 0; i < sigs.Length; i++)
            {
                _ = this.signalListView.Items.Add(new SignalListViewItem(sigs[i]));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.components?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Back and Finish both carry DialogResult.OK, so either one closes the form after its
        /// Click handler records the direction. Cancel carries DialogResult.Cancel, which the
        /// wizard's closing handler asks about. StartPosition is Manual so that the Location the
        /// wizard assigns is used.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new(typeof(SignalCapture));
            this.cancelButton = new Button();
            this.backButton = new Button();
            this.finishButton = new Button();
            this.groupBox1 = new GroupBox();
            this.startButton = new Button();
            this.signalListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.sigStateImageList = new ImageList(this.components);
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();

            this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cancelButton.DialogResult = DialogResult.Cancel;
            this.cancelButton.FlatStyle = FlatStyle.System;
            this.cancelButton.Location = new Point(131, 320);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.TabIndex = 15;
            this.cancelButton.Text = "Cancel";

            this.backButton.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Left));
            this.backButton.DialogResult = DialogResult.OK;
            this.backButton.FlatStyle = FlatStyle.System;
            this.backButton.Location = new Point(10, 320);
            this.backButton.Name = "backButton";
            this.backButton.TabIndex = 17;
            this.backButton.Text = "<< Back";
            this.backButton.Click += this.backButton_Click;

            this.finishButton.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
            this.finishButton.DialogResult = DialogResult.OK;
            this.finishButton.FlatStyle = FlatStyle.System;
            this.finishButton.Location = new Point(250, 320);
            this.finishButton.Name = "finishButton";
            this.finishButton.TabIndex = 16;
            this.finishButton.Text = "Finish";
            this.finishButton.Click += this.finishButton_Click;

            this.groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.startButton);
            this.groupBox1.Controls.Add(this.signalListView);
            this.groupBox1.FlatStyle = FlatStyle.System;
            this.groupBox1.Location = new Point(8, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(320, 280);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;

            this.startButton.FlatStyle = FlatStyle.System;
            this.startButton.Location = new Point(24, 136);
            this.startButton.Name = "startButton";
            this.startButton.Size = new Size(88, 23);
            this.startButton.TabIndex = 2;
            this.startButton.Text = "Start Capture";
            this.startButton.Click += this.startButton_Click;

            this.signalListView.Activation = ItemActivation.TwoClick;
            this.signalListView.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right));
            this.signalListView.Columns.AddRange(new ColumnHeader[] {
                                                                this.columnHeader1});
            this.signalListView.FullRowSelect = true;
            this.signalListView.HideSelection = false;
            this.signalListView.LabelEdit = true;
            this.signalListView.Location = new Point(136, 16);
            this.signalListView.Name = "signalListView";
            this.signalListView.Size = new Size(176, 256);
            this.signalListView.StateImageList = this.sigStateImageList;
            this.signalListView.TabIndex = 1;
            this.signalListView.View = View.Details;

            this.columnHeader1.Text = "Signals in set";
            this.columnHeader1.Width = 153;

            this.sigStateImageList.ImageSize = new Size(16, 16);
            this.sigStateImageList.ImageStream = (ImageListStreamer)(resources.GetObject("sigStateImageList.ImageStream"));
            this.sigStateImageList.TransparentColor = Color.Transparent;

            this.label1.Anchor = ((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right));
            this.label1.Font = new Font("Microsoft Sans Serif", 11.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(23, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(288, 23);
            this.label1.TabIndex = 14;
            this.label1.Text = "Step 3: Capture IR Signals...";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;

            this.label2.Location = new Point(16, 24);
            this.label2.Name = "label2";
            this.label2.Size = new Size(104, 40);
            this.label2.TabIndex = 3;
            this.label2.Text = "All signals will be captured by default.";

            this.label3.Location = new Point(16, 64);
            this.label3.Name = "label3";
            this.label3.Size = new Size(104, 40);
            this.label3.TabIndex = 4;
            this.label3.Text = "To capture specific signals, select them in the list.";

            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(336, 350);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.backButton);
            this.Controls.Add(this.finishButton);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "SignalCapture";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Device Wizard - Step 3";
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

        protected CaptureResult CaptureSignal(SignalListViewItem slvi)
        {
            // Returning CANCEL here also ends the capture loop in startButton_Click.
            if (this.rrIOLocation == null)
            {
                _ = MessageBox.Show("ObvaRo for signal input has not been set. Please press 'Finish', set a ObvaRo for input and return to wizard.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return CaptureResult.CANCEL;
            }

            SignalInputDialog sigInput = null;
            try
            {
                sigInput = new SignalInputDialog(this.rrIOLocation, this.avDevice.DoubleSignals, this.avDevice.SignalType);
                if (this.dialogPosition == Point.Empty)
                {
                    sigInput.StartPosition = FormStartPosition.CenterScreen;
                }
                else
                {
                    sigInput.StartPosition = FormStartPosition.Manual;
                    sigInput.Location = this.dialogPosition;
                }

                sigInput.Text = "Signal Capture: " + this.avDevice.Name + "->" + slvi.Text;
                // Leaves only the row being captured selected and scrolls it into view.
                this.signalListView.SelectedItems.Clear();
                slvi.EnsureVisible();
                slvi.Selected = true;

                DialogResult dr = sigInput.ShowDialog();
                this.dialogPosition = sigInput.Location;

                if (dr == DialogResult.OK)
                {
                    IRPacket sig = sigInput.IRPacket;
                    sig.Name = slvi.Text;
                    this.avDevice.AddSignal(sig, true);

                    // The row is swapped for a new item because a SignalListViewItem fixes its
                    // text and state icon when it is built.
                    this.signalListView.BeginUpdate();
                    int index = this.signalListView.Items.IndexOf(slvi);
                    this.signalListView.Items[index] = new SignalListViewItem(sig);
                    this.signalListView.EndUpdate();
                }
                else if (dr == DialogResult.Abort)
                {
                    // A VendorRequestFailedException inside the input error is reported as
                    // unsupported hardware, and the capture loop stops.
                    if (sigInput.InputException.InnerException is VendorRequestFailedException)
                    {
                        _ = MessageBox.Show("Hardware does not currently support this operation.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return CaptureResult.CANCEL;
                    }
                    else
                    {
                        // Any other error is wrapped and thrown, then caught just below and shown
                        // in an ExceptionMessageBox; the method then returns OK, so the loop moves
                        // on to the next signal.
                        throw new Exception("Error learning signal.", sigInput.InputException);
                    }
                }
                else if (dr == DialogResult.Cancel)
                {
                    if (sigInput.Retry)
                    {
                        return CaptureResult.RETRY;
                    }
                    else
                    {
                        return CaptureResult.CANCEL;
                    }
                }
            }
            catch (Exception ex)
            {
                new ExceptionMessageBox(ex).ShowDialog();
            }
            finally
            {
                // Runs on every path, including the early returns above.
                sigInput?.Dispose();
            }

            return CaptureResult.OK;
        }

        private void finishButton_Click(object sender, EventArgs e)
        {
            this.direction = NewDeviceMngr.WizardDirection.NEXT;
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            this.direction = NewDeviceMngr.WizardDirection.BACK;
        }

        private void startButton_Click(object sender, EventArgs e)
        {
            // Milliseconds slept between captures; Thread.Sleep runs on the UI thread, so the form
            // does not respond during the pause.
            int pauseTime = 300;

            ListView.SelectedListViewItemCollection selectedSignals = this.signalListView.SelectedItems;
            IEnumerator sigEnum = null;
            if (selectedSignals.Count > 0)
            {
                sigEnum = selectedSignals.GetEnumerator();
            }
            else
            {
                sigEnum = this.signalListView.Items.GetEnumerator();
            }

            while (sigEnum.MoveNext())
            {
                SignalListViewItem slvi = (SignalListViewItem)sigEnum.Current;
                CaptureResult cr;

                // Retries the same row for as long as the input dialog closes with Cancel and its
                // Retry flag set.
                do
                {
                    cr = this.CaptureSignal(slvi);
                } while (cr == CaptureResult.RETRY);

                if (cr == CaptureResult.CANCEL)
                {
                    break;
                }

                Thread.Sleep(pauseTime);
            }
        }
    }
}
