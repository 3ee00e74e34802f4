using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui;
using ObvaRo.Gui.IROutput;
using ObvaRo.Gui.ObvaRoList;
using ObvaRo.IR;
using ObvaRo.SignalDbUtil;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;
using Xunit;
using static ObvaRo.Tests.Dialogs;

namespace ObvaRo.Tests
{
    /// <summary>
    /// The device jobs of the signal database utility (017), started from its menus with the dialogs answered from the
    /// test, against the device stand-in (stubs/DeviceStandIn) on 127.0.0.1, added through Add (IP Address).
    /// </summary>
    public class DeviceMenuTests : SignalDbUtilFormFixture
    {
        private const string ADDRESS = "127.0.0.1";
        private static readonly double[] Nec = { 9.0, 4.5, 0.56, 1.69 };
        /// <summary>
        /// It stays null in the test that needs no device, hence the null checks in Dispose.
        /// </summary>
        private DeviceStandIn standIn;

        public DeviceMenuTests() : base("DeviceMenuTests")
        {
        }

        public override void Dispose()
        {
            form?.Dispose();
            foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
            standIn?.Dispose();
            base.Dispose();
        }

        [Fact]
        public void AddedDeviceIsFoundAgainBySearchAndChosenDefaultKeptAfterRestart()
        {
            standIn = new DeviceStandIn();
            StartForm();
            AddByIpAddress(ADDRESS);
            SetOption("IncludeIrNbInSearch", true);
            string[] listed = null;
            string props = null;
            // The first device menu item runs the search; the handler lets the search dialog pass
            // and answers the result list, opening Properties for the first device before choosing
            // Select.
            Run(() => { DeviceMenu.DropDownItems[0].PerformClick(); return 0; }, d =>
            {
                if (d is ObvaRoSearchDialog) return;
                var list = Find<ListView>(d, null);
                listed = list.Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToArray();
                list.Items[0].Selected = true;
                Run(() => Click("Properties")(d), p => { props = Find<RichTextBox>(p, null).Text; Click("OK")(p); });
                Click("Select")(d);
            }, true);
            Assert.Equal(new[] { "ObvaRo-X IP" }, listed);
            // The serial number is appended as a decimal number, 0x12345 giving 74565.
            Assert.Contains("Serial Number:\t\t" + 0x12345, props);
            Assert.True(DeviceItems.Single().Checked);

            // After everything is disposed, the restarted form must find the chosen device again
            // from what the first run stored.
            form.Dispose();
            RRUtil.DisposeOfAllRedRats();
            StartForm();
            Assert.Equal("ObvaRo-X IP", DeviceItems.Single().LocationInfo.ProductName);
            Assert.True(DeviceItems.Single().Checked);
        }

        [Fact]
        public void AddByInvalidIpAddressIsRefusedWithAMessage()
        {
            // The address dialog of Add (IP Address): OK on an address that is not valid shows a message and leaves
            // the dialog open, so the menu never gets that address.
            using (var ipDialog = new IPAddressDialog(null))
            {
                ipDialog.Show();
                // 999 is not a valid octet, so the address fails to parse.
                Find<TextBox>(ipDialog, null).Text = "999.1.2.3";
                var messages = new List<string>();
                // The handler collects the text of every control on the message box and closes it.
                Run(() => Find<Button>(ipDialog, "OK").PerformClick(), box => { messages.AddRange(All(box).Select(c => c.Text)); box.Close(); });
                Assert.Contains("Not a valid IP address: 999.1.2.3", messages);
                Assert.True(ipDialog.Visible);
                Assert.Equal(DialogResult.None, ipDialog.DialogResult);
            }
        }

        [Fact]
        public void TestSignalOutputSendsSelectedSignalThroughDevice()
        {
            standIn = new DeviceStandIn();
            StartWithDatabase();
            SelectStandIn();
            Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
            Menu("Test Signal Output");
            Assert.Contains("lengths 9 4.5 0.56 1.69 ms", standIn.Line("IR output on"));
        }

        [Fact]
        public void TestSignalOutputSendsOnOutputsDeviceHolds()
        {
            // Outputs set in one run are kept by the device; the next run sends on them without opening the view.
            standIn = new DeviceStandIn("--xport");
            StartForm();
            SelectStandIn();
            Menu("IR Output Configuration");
            IROutputConfig config = null;
            // WaitUntil keeps the message loop running until the configuration window is open, or
            // gives up after 15 s.
            Assert.True(WaitUntil(() => (config = Application.OpenForms.OfType<IROutputConfig>().SingleOrDefault()) != null));
            Find<CheckBox>(config, "3").Checked = true;
            All(config).OfType<TrackBar>().Single().Value = 40;
            Assert.NotNull(standIn.Line("IR outputs set: 3@40%"));
            config.Close();
            form.Dispose();
            RRUtil.DisposeOfAllRedRats();
            // The new run opens no configuration view; the output port and power must come from
            // the device itself.
            StartWithDatabase();
            SelectStandIn();
            Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
            Menu("Test Signal Output");
            Assert.StartsWith("IR output on 3@40%: ", standIn.Line("IR output on"));
        }

        [Fact]
        public void DecodeWindowNamesPressFromDatabase()
        {
            standIn = new DeviceStandIn("--signal", SignalFile());
            StartWithDatabase();
            SelectStandIn();
            // A second window in the same run gets the press too.
            for (int window = 0; window < 2; window++)
            {
                Menu("Decode Window");
                DecodeForm decodeForm = null;
                Assert.True(WaitUntil(() => (decodeForm = Application.OpenForms.OfType<DecodeForm>().SingleOrDefault()) != null));
                var output = Find<RichTextBox>(decodeForm, "outputTextBox");
                // Passing the output text as the message shows what the window printed when the
                // wait times out.
                Assert.True(WaitUntil(() => output.Text.Contains("TV: POWER")), output.Text);
                decodeForm.Close();
            }
        }

        [Fact]
        public void CaptureParametersReadAndWrittenBack()
        {
            standIn = new DeviceStandIn();
            StartForm();
            SelectStandIn();
            decimal read = 0;
            Run(() => Menu("Signal Capture Paramaters"), d =>
            {
                // The second NumericUpDown is the minimum pause.
                var minPause = All(d).OfType<NumericUpDown>().ElementAt(1);
                read = minPause.Value;
                minPause.Value = 12.5m;
                Click("OK")(d);
            });
            Assert.Equal(10m, Math.Round(read, 1));
            Assert.StartsWith("Capture parameters set: ", standIn.Line("Capture parameters set"));
            Run(() => Menu("Signal Capture Paramaters"), d =>
            {
                read = All(d).OfType<NumericUpDown>().ElementAt(1).Value;
                Click("Cancel")(d);
            });
            // Reopening reads 12.5 back from the device, and Cancel sends nothing.
            Assert.Equal(12.5m, Math.Round(read, 1));
        }

        [Fact]
        public void IrOutputConfigurationSetsPortPowerAndReadsItBack()
        {
            standIn = new DeviceStandIn("--xport");
            StartForm();
            SelectStandIn();
            Menu("IR Output Configuration");
            var config = Application.OpenForms.OfType<IROutputConfig>().Single();
            Find<CheckBox>(config, "2").Checked = true;
            All(config).OfType<TrackBar>().Single().Value = 60;
            Assert.Equal("IR outputs set: 2@60%", standIn.Line("IR outputs set: 2@60%"));
            config.Close();

            Menu("IR Output Configuration");
            config = Application.OpenForms.OfType<IROutputConfig>().Single();
            // Only the port set before is checked, as read back from the device on opening.
            Assert.Equal(new[] { "2" }, All(config).OfType<CheckBox>().Where(c => c.Checked).Select(c => c.Text));
            config.Close();
        }

        [Fact]
        public void AddSignalLearnsStandInSignal()
        {
            // A network box (IV) shows the prompt while it learns.
            standIn = new DeviceStandIn("--mk4", "--signal", SignalFile());
            StartWithDatabase();
            SelectStandIn();
            Tree.SelectedNode = Tree.Nodes[0];
            Run(() => Menu("Add Signal"), d =>
            {
                Type(Find<TextBox>(d, "sigNameTextBox"), "LEARNT");
                // The dialog that learning opens gets a handler that does nothing.
                Run(() => Find<Button>(d, "learnIRButton").PerformClick(), _ => { });
                Find<Button>(d, "okButton").PerformClick();
            });
            Assert.NotNull(standIn.Line("Display: Waiting for IR  signal input..."));
            Assert.NotNull(standIn.Line("Display cleared"));
            // The database is read back from what Save As writes, not from the form's objects.
            var learnt = (ModulatedSignal)TreeDb().GetIRPacket("TV", "LEARNT");
            Assert.Equal(Sig().MainSignal, learnt.MainSignal);
            // Precision 0 compares the learnt frequency rounded to whole hertz.
            Assert.Equal(38000, learnt.ModulationFreq, 0);
        }

        [Fact]
        public void ProntoDataEnteredAfterACaptureReplacesIt()
        {
            standIn = new DeviceStandIn("--mk4", "--signal", SignalFile());
            StartWithDatabase();
            SelectStandIn();
            Tree.SelectedNode = Tree.Nodes[0];
            Run(() => Menu("Add Signal"), d =>
            {
                Type(Find<TextBox>(d, "sigNameTextBox"), "ENTERED");
                Run(() => Find<Button>(d, "learnIRButton").PerformClick(), _ => { });
                Run(() => Find<Button>(d, "prontoDataButton").PerformClick(), p =>
                {
                    Find<TextBox>(p, null).Text = "0000 006D 0002 0000 0020 0040 0020 0C00";
                    Find<Button>(p, "OK").PerformClick();
                });
                Find<Button>(d, "okButton").PerformClick();
            });
            // The entered Pronto data replaces the captured ModulatedSignal, so a
            // ProntoModulatedSignal is stored under the name.
            Assert.IsType<ProntoModulatedSignal>(TreeDb().GetIRPacket("TV", "ENTERED"));
        }

        [Fact]
        public void WizardCaptureStepLearnsSelectedSignal()
        {
            standIn = new DeviceStandIn("--signal", SignalFile());
            StartWithDatabase();
            SelectStandIn();
            Tree.SelectedNode = Tree.Nodes[0];
            // Two clicks on Next lead to the capture page, where the first listed signal is picked
            // and learnt.
            Run(() => Menu("Using Wizard"), Click("nextButton"), Click("nextButton"), d =>
            {
                Find<ListView>(d, "signalListView").Items[0].Selected = true;
                Run(() => Find<Button>(d, "startButton").PerformClick(), _ => { });
                Find<Button>(d, "finishButton").PerformClick();
            });
            Assert.Equal(Sig().MainSignal, ((ModulatedSignal)TreeDb().GetIRPacket("TV", "POWER")).MainSignal);
        }

        #region Helpers

        private static ModulatedSignal Sig()
        {
            return new ModulatedSignal { Name = "POWER", ModulationFreq = 38000, Lengths = Nec, MainSignal = new byte[] { 0, 1, 2, 2, 2, 3, 2 } };
        }

        private string SignalFile()
        {
            var file = Path.Combine(dir, "power.xml");
            Serializer.IrPacketToXmlFile(Sig(), file);
            return file;
        }

        /// <summary>
        /// Polls every 20 ms for up to 15 s and pumps the message loop with DoEvents, so the form's
        /// own work can run on this thread meanwhile; false means the time ran out.
        /// </summary>
        internal static bool WaitUntil(Func<bool> done)
        {
            for (var end = DateTime.Now.AddSeconds(15); DateTime.Now < end; Thread.Sleep(20))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            return false;
        }

        private void StartForm()
        {
            // The start-up search warns when it finds nothing; the test host's arguments are no database either.
            form = Run(() => new SignalDbUtilForm(), f => { if (!(f is ObvaRoSearchDialog)) f.Close(); }, true);
            form.Show();
        }

        /// <summary>
        /// Saves a database with one TV holding POWER into the fixture's folder, then opens it
        /// through the menu, answering the file dialog with its path.
        /// </summary>
        private void StartWithDatabase()
        {
            var db = new AVDeviceDB();
            var tv = new AVDevice("TV", AVDevice.AVDeviceType.TV);
            tv.AddSignal(Sig(), false);
            db.AddAVDevice(tv);
            var file = Path.Combine(dir, "db.xml");
            GenericXmlSerializer<AVDeviceDB>.ToFile(db, file);
            StartForm();
            Run(() => Menu("Open Signal DB"), FileName(file));
        }

        /// <summary>
        /// The second item of the device menu is Add (IP Address); its dialog gets the address in
        /// its one text box.
        /// </summary>
        private void AddByIpAddress(string address)
        {
            Run(() => DeviceMenu.DropDownItems[1].PerformClick(), d =>
            {
                Find<TextBox>(d, null).Text = address;
                Click("OK")(d);
            });
        }

        private void SelectStandIn()
        {
            AddByIpAddress(ADDRESS);
            DeviceItems.Single().PerformClick();
        }

        /// <summary>
        /// Found by position as the fourth main menu item, so a change in the menu order breaks
        /// these tests.
        /// </summary>
        private ToolStripMenuItem DeviceMenu => (ToolStripMenuItem)form.MainMenuStrip.Items[3];

        /// <summary>
        /// Only ObvaRoMenuItem entries stand for devices; the other items are commands.
        /// </summary>
        private ObvaRoMenuItem[] DeviceItems => DeviceMenu.DropDownItems.OfType<ObvaRoMenuItem>().ToArray();

        private TreeView Tree => All(form).OfType<TreeView>().Single();

        private AVDeviceDB TreeDb()
        {
            var file = Path.Combine(dir, "saved.xml");
            Run(() => Menu("Save As"), FileName(file));
            return Serializer.AvDeviceDbFromXmlFile(file).Object;
        }

        #endregion
    }
}
