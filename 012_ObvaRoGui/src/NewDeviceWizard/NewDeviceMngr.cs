/*
 * Runs a three-step device wizard over one shared AVDevice: Step1 shows the NewDevice dialog,
 * Step2 the SignalList form and Step3 the SignalCapture form, and all of them edit that same
 * device object. Steps move by calling one another directly, so each Next or Back nests another
 * call. Start returns only when that chain unwinds, after a Cancel or after Step3 finishes. The
 * last dialog's location is carried forward, so each step opens where the previous one closed.
 * Only a Next from Step3 sets the result to SUCCESS and writes the device into the database.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Resources;
using ObvaRo.AvDeviceDb;
using ObvaRo.IR;

namespace ObvaRo.Gui.NewDeviceWizard
{
    public class NewDeviceMngr
    {
        /// <summary>
        /// May be null; then Step3 skips the database update, and a new device gets the fixed
        /// default name.
        /// </summary>
        protected AVDeviceDB devDB = null;
        /// <summary>
        /// Passed on to SignalCapture; when null, capturing shows a warning instead of learning
        /// signals.
        /// </summary>
        protected LocationInfo rrIOLocation = null;
        /// <summary>
        /// True only through the editing constructor; it makes Step3 remove the stored entry before
        /// adding the device again.
        /// </summary>
        protected bool editing = false;
        /// <summary>
        /// Point.Empty until a dialog has closed; while it is empty, Step1 centres its dialog on
        /// screen.
        /// </summary>
        protected Point dialogPosition = Point.Empty;

        //does not need to be disposed  in here
        protected AVDevice avDevice = new();
        protected bool createList = true;

        /// <summary>
        /// Stays CANCEL unless Step3 ends with Next.
        /// </summary>
        protected WizardResult result = WizardResult.CANCEL;
        public enum WizardDirection
        {
            NEXT,
            BACK
        }
        public enum WizardResult
        {
            SUCCESS,
            CANCEL
        }
        public NewDeviceMngr(AVDeviceDB initDevDB, LocationInfo initRRIOLocation)
        {
            this.devDB = initDevDB;
            if (devDB != null)
            {
                this.avDevice.Name = AVDeviceDB.GetNewUniqueDeviceName(devDB);
            }
            else
            {
                this.avDevice.Name = "New Device";
            }

            this.rrIOLocation = initRRIOLocation;
            this.editing = false;
        }
        /// <summary>
        /// If initAVDevice is null, the device created by the field initializer is kept and is
        /// still treated as being edited.
        /// </summary>
        public NewDeviceMngr(AVDeviceDB initDevDB, AVDevice initAVDevice, LocationInfo initRRIOLocation)
        {
            if (initAVDevice != null)
            {
                this.avDevice = initAVDevice;
            }
            this.devDB = initDevDB;
            this.rrIOLocation = initRRIOLocation;
            this.editing = true;
        }
        /// <summary>
        /// Blocks until the nested step chain returns; the result tells only whether Step3 was
        /// finished with Next.
        /// </summary>
        public WizardResult Start()
        {
            Step1();
            return this.result;
        }
        /// <summary>
        /// The same object every dialog edited, so check the result of Start before using it.
        /// </summary>
        public AVDevice NewAVDevice
        {
            get
            {
                return this.avDevice;
            }
        }
        protected void Step1()
        {
            NewDevice newDeviceDialog = new(this.avDevice);
            if (this.dialogPosition == Point.Empty)
            {
                newDeviceDialog.StartPosition = FormStartPosition.CenterScreen;
            }
            else
            {
                newDeviceDialog.Location = this.dialogPosition;
            }

            // The cancel confirmation is hooked for this dialog only and is unhooked after
            // ShowDialog, so the handler does not stay attached to a closed form.
            newDeviceDialog.Closing += this.dlg_Closing;
            DialogResult dr = newDeviceDialog.ShowDialog();
            // Read after ShowDialog because the Back and Next buttons set the direction in their
            // Click handlers before the form closes.
            WizardDirection dir = newDeviceDialog.Direction;
            this.dialogPosition = newDeviceDialog.Location;
            newDeviceDialog.Closing -= this.dlg_Closing;

            if (dr == DialogResult.Cancel)
            {
                return;
            }
            if (dir == WizardDirection.NEXT)
            {
                Step2();
            }
        }

        protected void Step2()
        {
            // Defaults are seeded only while the device has no signals, so coming back to this
            // step with Back does not add them a second time; a device whose signals were all
            // removed gets them again.
            if (this.createList && this.avDevice.Signals.Length == 0)
            {
                //start by inserting all the default signals with the specified names
                string[] defaultNames = AVDevice.GetDefaultSignalNameSet(this.avDevice.DeviceType);
                for (int i = 0; i < defaultNames.Length; i++)
                {
                    ModulatedSignal sig = new ModulatedSignal
                    {
                        Name = defaultNames[i]
                    };
                    this.avDevice.AddSignal(sig, true);
                }
            }

            SignalList sigsDialog = new SignalList(this.avDevice)
            {
                Location = this.dialogPosition
            };
            sigsDialog.Closing += this.dlg_Closing;
            DialogResult dr = sigsDialog.ShowDialog();
            WizardDirection dir = sigsDialog.Direction;
            this.dialogPosition = sigsDialog.Location;
            sigsDialog.Closing -= this.dlg_Closing;

            if (dr == DialogResult.Cancel)
            {
                return;
            }
            if (dir == WizardDirection.NEXT)
            {
                Step3();
            }
            else if (dir == WizardDirection.BACK)
            {
                Step1();
            }
        }

        protected void Step3()
        {
            SignalCapture signalCaptureDialog = new SignalCapture(this.avDevice, this.rrIOLocation)
            {
                Location = this.dialogPosition
            };
            signalCaptureDialog.Closing += this.dlg_Closing;
            DialogResult dr = signalCaptureDialog.ShowDialog();
            WizardDirection dir = signalCaptureDialog.Direction;
            this.dialogPosition = signalCaptureDialog.Location;
            signalCaptureDialog.Closing -= this.dlg_Closing;

            if (dr == DialogResult.Cancel)
            {
                return;
            }
            if (dir == WizardDirection.NEXT)
            {
                this.result = WizardResult.SUCCESS;
                // When editing, the stored entry under the device's current name is removed first,
                // and the device is then added again.
                if (this.editing && this.devDB != null)
                {
                    this.devDB.RemoveAVDevice(this.avDevice.Name);
                }
                this.devDB?.AddAVDevice(this.avDevice);
                return;
            }
            if (dir == WizardDirection.BACK)
            {
                Step2();
            }
        }

        /// <summary>
        /// Runs while a wizard dialog closes. If it is closing with Cancel, the user is asked to
        /// confirm: No sets e.Cancel and keeps the dialog open, while Yes lets ShowDialog return
        /// Cancel, which ends the current step without moving on.
        /// </summary>
        private void dlg_Closing(object sender, CancelEventArgs e)
        {
            Form f = (Form)sender;
            if (f.DialogResult == DialogResult.Cancel)
            {
                if (MessageBox.Show("Are you sure you want to stop the wizard? All changes will be lost.", "Warning", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                {
                    e.Cancel = true;
                    this.result = NewDeviceMngr.WizardResult.CANCEL;
                }
            }
        }
    }
}
