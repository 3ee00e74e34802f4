/*
 * Shows live remote-control signals from a device as timestamped lines in a text box, decoding
 * each one through the device database when one is given. The constructor builds the controls,
 * attaches the device through the ObvaRo3 setter, which turns on its RC detector and subscribes
 * RCSignalDataIn, then sets up decoder logging and calls CreateDecoder. RCSignalDataIn turns each
 * detector event into a line, and PrintText writes it, moving to the UI thread when needed.
 * Dispose detaches the handler, disables and disconnects the device, and closes the log writer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui;
using ObvaRo.Gui.SignalView;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.SignalDBUtil.Options;

namespace ObvaRo.SignalDbUtil
{
    public partial class DecodeForm : Form
    {
        private IObvaRo3 rr3;
        private readonly OptionValues options;
        private bool showSignalViewer;
        private SignalViewerDialog sigViewDialog;
        private readonly StreamWriter logOut;

        public DecodeForm(IObvaRo3 rr3, AVDeviceDB avDeviceDB, OptionValues options)
        {
            // InitializeComponent must run before the ObvaRo3 setter, because the setter starts
            // input and incoming signals are written to outputTextBox.
            this.InitializeComponent();
            this.ObvaRo3 = rr3;
            this.AvDeviceDb = avDeviceDB;
            this.options = options;

            // With no database, no log file or decoder is made; the ObvaRo3 setter has already
            // started input, so signals print undecoded.
            if (avDeviceDB == null)
                return;

            if (options.LogDecoderOutput)
            {
                try
                {
                    // The form owns this writer and closes it in Dispose. If the file cannot be
                    // opened, the error is shown and CreateDecoder still runs.
                    this.logOut = new StreamWriter(options.DecoderOutputLogFile);
                    avDeviceDB.DecoderLogOutput = this.logOut;
                    avDeviceDB.DecoderLogEnabled = true;
                }
                catch (Exception ex)
                {
                    new ExceptionMessageBox("Error creating log file", ex) { Icon = Icon }.ShowDialog();
                }
            }
            else
                avDeviceDB.DecoderLogEnabled = false;

            avDeviceDB.CreateDecoder();

            if (this.showSignalViewer)
            {
                this.sigViewDialog = new SignalViewerDialog();
                this.sigViewDialog.Show();
                this.sigViewDialog.Closing += SignalViewDialogClosing;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing first means no more events reach this form while the detector is
                // switched off and the device disconnected.
                if (this.rr3 != null)
                {
                    this.rr3.RCDetectorSignalIn -= RCSignalDataIn;
                    this.rr3.RCDetectorEnabled = false;
                    this.rr3.Disconnect();
                }

                if (this.AvDeviceDb != null)
                    this.AvDeviceDb.DecoderLogEnabled = false;
                this.logOut?.Close();

                components?.Dispose();
            }
            base.Dispose(disposing);
        }

        private void SignalViewDialogClosing(object sender, CancelEventArgs e)
        {
            this.sigViewDialog.Closing -= SignalViewDialogClosing;
            this.sigViewDialog = null;
            if (this.AvDeviceDb != null)
                this.AvDeviceDb.DecoderLogEnabled = false;
            this.logOut?.Close();
        }

        public AVDeviceDB AvDeviceDb { get; set; }

        public IObvaRo3 ObvaRo3 
        { 
            get => this.rr3;
            set 
            {
                // The previous device is switched off and detached so that only the current one
                // feeds this form. Assigning null leaves no device attached.
                if (this.rr3 != null)
                {
                    this.rr3.RCDetectorEnabled = false;
                    this.rr3.RCDetectorSignalIn -= RCSignalDataIn;
                }
                this.rr3 = value;
                StartSignalDecoding();
            } 
        }

        private void StartSignalDecoding()
        {
            if (this.rr3 == null)
                return;
            
            try
            {
                // If enabling throws, the handler is never subscribed and the form shows nothing
                // for that device.
                this.rr3.RCDetectorEnabled = true;
                this.rr3.RCDetectorSignalIn += RCSignalDataIn;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to start signal input: " + ex.Message, @"Signal DB Utility Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        private void RCSignalDataIn(object sender, EventArgs e)
        {
            // For example, an ObvaRoX whose location is named Lab gives "RRX (Lab): ", and any
            // other device type gives "RR3 (Lab): ".
            var devName = $"{(this.rr3 is ObvaRo.ObvaRo4.StreamIO.X.ObvaRoX ? "RRX" : "RR3")} ({this.rr3.LocationInformation.Name}): ";

            if (!(e is SignalEventArgs signalIn))
            {
                this.PrintText(devName + "Unknown event type.\n");
                return;
            }

            switch (signalIn.Action)
            {
                case SignalEventAction.EXCEPTION:
                    this.PrintText(devName + "Error during RC detector input: " + signalIn.Exception.Message + "\n");
                    break;

                case SignalEventAction.MODULATED_SIGNAL:
                    if (AvDeviceDb != null)
                    {
                        // Try to decode signal
                        try
                        {
                            // The decode result is printed with the SigData length in brackets, so
                            // a 68-element signal ends in " (68)".
                            var irSigResult = AvDeviceDb.DecodeSignal(signalIn.ModulatedSignal);
                            var sig = signalIn.ModulatedSignal;
                            PrintText(devName + "Input RC signal: " + irSigResult + " (" + sig.SigData.Length + ")\n");
                            
                        }
                        catch (Exception ex)
                        {
                            // Decoding failures are caught here and written out with their stack
                            // trace, so a bad signal does not throw out of the event handler.
                            PrintText(devName + "Error during signal decoding: " + ex.Message + "\n" + ex.StackTrace + "\n");
                        }
                    }
                    else
                        PrintText(devName + "Input RC signal: \n");
                    break;

                // The detector being switched off and on needs no output.
                case SignalEventAction.RC_DETECTOR_DISABLED:
                case SignalEventAction.RC_DETECTOR_ENABLED:
                    break;

                default:
                    PrintText(devName + "Unknown return\n");
                    break;
            }
        }

        private delegate void OutputTextCallback(string text);

        private void PrintText(string msg)
        {
            // Each line gets a local-time prefix such as "[09:15:02] ", and callers supply the
            // trailing newline.
            var txt = $"[{DateTime.Now:HH:mm:ss}] {msg}";
            // Events can arrive off the UI thread, so the append is marshalled with Invoke, which
            // waits until the text has been added.
            if (this.outputTextBox.InvokeRequired)
            {
                var d = new OutputTextCallback(this.outputTextBox.AppendText);
                this.outputTextBox.Invoke(d, new object[] { txt });
            }
            else
                this.outputTextBox.AppendText(txt);
        }
    }
}
