/*
 * Exercises the SignalTreeDisplay commands for editing, importing and exporting directly on a tree
 * hosted in a bare Form, and defines Dialogs, which both test files use to answer modal dialogs.
 * Each test starts from a database with one TV device holding POWER and MUTE. It calls a tree
 * method, answers the dialogs it opens through Run with Fill, Click or FileName, and then checks
 * the database, the TreeView nodes and the DataChanged events recorded in changes. Run starts a 50
 * ms WinForms timer before the job. A modal dialog pumps the same thread's messages, so the timer
 * ticks inside it, picks out each new modal form and hands it to the next answer. Files go to a
 * temporary directory, unique per test, that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using ObvaRo.AvDeviceDb;
using ObvaRo.Gui.SignalTree;
using ObvaRo.IR;
using ObvaRo.Util.Serialization;
using Xunit;
using static ObvaRo.Tests.Dialogs;

// The suite's static look-up tables (the device error lists among them) are built on first use without a lock, and
// several tests use fixed ports: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvaRo.Tests
{
    /// <summary>
    /// The edits of the signal database utility (017) as its menus start them on the tree, with
    /// the dialogs they open answered from the test. No device is present.
    /// </summary>
    public class SignalDbUtilTests : IDisposable
    {
        private const string PRONTO = "0000 006D 0002 0000 0020 0040 0020 0C00";
        /// <summary>
        /// Unique per test instance; the constructor creates it and Dispose removes it recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "SignalDbUtilTests-" + Guid.NewGuid().ToString("N"));
        private readonly Form form = new Form();
        /// <summary>
        /// AllowDrop is set as a drop target would have it; Drop raises OnDragDrop directly either
        /// way.
        /// </summary>
        private readonly SignalTreeDisplay tree = new SignalTreeDisplay { Dock = DockStyle.Fill, AllowDrop = true };
        private readonly AVDeviceDB db = new AVDeviceDB();
        /// <summary>
        /// The arguments of every DataChanged event, in order, raised after the handler is
        /// attached.
        /// </summary>
        private readonly List<SignalDbDataChangedEventArgs> changes = new List<SignalDbDataChangedEventArgs>();

        public SignalDbUtilTests()
        {
            Directory.CreateDirectory(dir);
            db.AddAVDevice(Device("TV"));
            form.Controls.Add(tree);
            // Called after TV is added, so the tree starts with that device node.
            tree.SetComponentState(db);
            // Attached after loading, so the initial state adds no entries; tests that only cancel
            // can assert that changes is empty.
            tree.DataChanged += (s, e) => changes.Add(e);
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AddEditAndDeleteDevice()
        {
            // Adding selects the new device, which the following edit reaches through
            // SelectedTreeNode.
            Run(() => tree.AddAVDevice(), Fill("devNameTextBox", "DVD"));
            Assert.Equal(new[] { "TV", "DVD" }, DeviceNames);
            Assert.Equal("DVD", Tree.SelectedNode.Text);
            Run(() => tree.EditAVDevice((AVDeviceTreeNode)tree.SelectedTreeNode), d =>
            {
                // Type raises key events around the text change, so the dialog counts the new name
                // as a user edit.
                Type(Find<TextBox>(d, "devNameTextBox"), "Lounge DVD");
                // A nested Run answers the advanced dialog that the button opens from inside the
                // edit dialog.
                Run(() => Find<Button>(d, "advButton").PerformClick(), Fill("decoderTextBox", "MyDecoder"));
                Find<Button>(d, "okButton").PerformClick();
            });
            Assert.Equal(new[] { "TV", "Lounge DVD" }, db.GetAVDeviceNames());
            Assert.Equal("Lounge DVD", Tree.Nodes[1].Text);
            Assert.Equal("MyDecoder", db.GetAVDevice("Lounge DVD").DecoderClass);
            Run(() => tree.DeleteAVDevice((AVDeviceTreeNode)tree.SelectedTreeNode), Click("Yes"));
            Assert.Equal(new[] { "TV" }, db.GetAVDeviceNames());
            Assert.Equal(new[] { "TV" }, DeviceNames);
            // The delete raises DeviceDeleted as the last recorded change.
            Assert.Equal(SignalDbDataChangedEventArgs.DataChangeTypeEnum.DeviceDeleted, changes.Last().DataChangeType);
        }

        [Fact]
        public void WizardGoesThroughDevicePropertiesToSignalList()
        {
            string[] listed = null;
            // Run never hands an answered form out again, so the signal list must come up as a new
            // modal form after Next; the second answer reads it and then cancels, confirming with
            // Yes.
            Run(() => tree.NewDeviceWizard(), Fill("devNameTextBox", "Box", "nextButton"), d =>
            {
                listed = Find<ListView>(d, "signalListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                Run(() => Find<Button>(d, "cancelButton").PerformClick(), Click("Yes"));
            });
            Assert.Equal("POWER 0 1 2 3 4 5 6 7 8 9 CHANNELUP CHANNELDOWN VOLUP VOLDOWN MUTE MENU UP DOWN LEFT RIGHT OK".Split(' '), listed);
            // With the device type cleared, the wizard goes on with the device's type.
            Run(() => tree.NewDeviceWizard(), d =>
            {
                // An index of -1 leaves no device type selected before the name and Next are
                // filled in.
                Find<ComboBox>(d, "devTypeComboBox").SelectedIndex = -1;
                Fill("devNameTextBox", "Box", "nextButton")(d);
            }, d => Run(() => Find<Button>(d, "cancelButton").PerformClick(), Click("Yes")));
            // Cancelling at the signal list adds no device and raises no DataChanged.
            Assert.Equal(new[] { "TV" }, db.GetAVDeviceNames());
            Assert.Empty(changes);
        }

        [Fact]
        public void ExportedDeviceImportsBack()
        {
            var file = Path.Combine(dir, "export.xml");
            // A round trip: export to XML, delete the device, then import the file again.
            Run(() => tree.ExportDeviceToXML((AVDeviceTreeNode)Tree.Nodes[0]), FileName(file));
            Run(() => tree.DeleteAVDevice((AVDeviceTreeNode)Tree.Nodes[0]), Click("Yes"));
            Run(() => tree.ImportDeviceFromXML(), FileName(file));
            Assert.Equal(new[] { "TV" }, DeviceNames);
            // The re-imported device keeps its signals in their original order.
            Assert.Equal(new[] { "POWER", "MUTE" }, db.GetAVDevice("TV").GetSignalNames());
            Assert.Equal(new[] { "POWER", "MUTE" }, Tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void DroppedDatabaseIsOfferedAndDroppedDeviceImported()
        {
            var dbFile = Path.Combine(dir, "db.xml");
            GenericXmlSerializer<AVDeviceDB>.ToFile(db, dbFile);
            var devFile = Path.Combine(dir, "dvd.xml");
            GenericXmlSerializer<AVDevice>.ToFile(Device("DVD"), devFile);
            var offered = new List<string>();
            // The event carries the database path instead of loading it, so the test only records
            // what was offered.
            tree.AttemptToLoadDatabaseFile += offered.Add;
            Drop(dbFile, devFile);
            Assert.Equal(new[] { dbFile }, offered);
            // Polls until the tree holds its TreeView again before device names are read after the
            // drop.
            Assert.True(DeviceMenuTests.WaitUntil(() => All(tree).OfType<TreeView>().Any()));
            Assert.Equal(new[] { "TV", "DVD" }, DeviceNames);
        }

        [Fact]
        public void AddSignalFromProntoDataAndExportItAsJson()
        {
            Run(() => tree.AddSignal(), d =>
            {
                Type(Find<TextBox>(d, "sigNameTextBox"), "VOLUP");
                Run(() => Find<Button>(d, "prontoDataButton").PerformClick(), p =>
                {
                    // With null, Find takes the first text box in the Pronto dialog.
                    Find<TextBox>(p, null).Text = PRONTO;
                    Find<Button>(p, "OK").PerformClick();
                });
                Find<Button>(d, "okButton").PerformClick();
            });
            var signal = (ModulatedSignal)db.GetIRPacket("TV", "VOLUP");
            Assert.InRange(signal.ModulationFreq, 37000, 39000);
            Assert.Equal("VOLUP", Tree.SelectedNode.Text);
            var file = Path.Combine(dir, "volup.json");
            Run(() => tree.ExportSignal((SignalTreeNode)Tree.SelectedNode), FileName(file));
            // The JSON export is read back to show the signal was written under its name.
            Assert.Equal("VOLUP", Serializer.IrPacketFromJsonFile(file).Name);
        }

        [Fact]
        public void ProntoDataThatIsNoProntoCodeIsRefused()
        {
            Run(() => tree.AddSignal(), d =>
            {
                Run(() => Find<Button>(d, "prontoDataButton").PerformClick(), p =>
                {
                    Find<TextBox>(p, null).Text = "0000 zz";
                    // A code that is not valid brings up a message box answered with OK; the
                    // Pronto dialog itself stays open.
                    Run(() => Find<Button>(p, "OK").PerformClick(), Click("OK"));
                    Assert.True(p.Visible);
                    Find<Button>(p, "Cancel").PerformClick();
                });
                Find<Button>(d, "cancelButton").PerformClick();
            });
            // Cancelling both dialogs leaves the signal list unchanged.
            Assert.Equal(new[] { "POWER", "MUTE" }, db.GetAVDevice("TV").GetSignalNames());
        }

        [Fact]
        public void ExportedSignalImportsBack()
        {
            var device = db.GetAVDevice("TV");
            // The XML form of POWER before export, for an exact comparison after the import.
            var power = Serializer.IrPacketToXml(device.GetSignal("POWER"));
            var file = Path.Combine(dir, "power.xml");
            Run(() => tree.ExportSignal((SignalTreeNode)Tree.Nodes[0].Nodes[0]), FileName(file));
            Run(() => tree.DeleteSignal((SignalTreeNode)Tree.Nodes[0].Nodes[0]), Click("Yes"));
            // Selects the device so the import below adds the signal to it.
            Tree.SelectedNode = Tree.Nodes[0];
            Run(() => tree.ImportSignal(), FileName(file));
            // The re-imported signal is added after MUTE.
            Assert.Equal(new[] { "MUTE", "POWER" }, device.GetSignalNames());
            Assert.Equal(power, Serializer.IrPacketToXml(device.GetSignal("POWER")));
        }

        [Fact]
        public void EditSignalRenamesAndDeleteSignalRemoves()
        {
            Run(() => tree.EditSignal((SignalTreeNode)Tree.Nodes[0].Nodes[1]), d =>
            {
                Type(Find<TextBox>(d, "sigNameTextBox"), "QUIET");
                Find<Button>(d, "okButton").PerformClick();
            });
            var device = db.GetAVDevice("TV");
            Assert.Equal(new[] { "POWER", "QUIET" }, device.GetSignalNames());
            Assert.Equal("QUIET", Tree.Nodes[0].Nodes[1].Text);
            // Only the rename raised a change, and OldSignal still holds the name before the
            // rename.
            Assert.Equal("MUTE", changes.Single().OldSignal.Name);
            Run(() => tree.DeleteSignal((SignalTreeNode)Tree.Nodes[0].Nodes[0]), Click("Yes"));
            Assert.Equal(new[] { "QUIET" }, device.GetSignalNames());
        }

        [Fact]
        public void RenameToNameInUseIsRefusedAndLosesNothing()
        {
            Run(() => tree.AddAVDevice(), Fill("devNameTextBox", "DVD"));
            // The job's exception passes out of Run's try; the finally still disposes the timer
            // and checks for dialogs left unanswered.
            Assert.Throws<ArgumentException>(() => Run(() => tree.EditSignal((SignalTreeNode)Tree.Nodes[0].Nodes[1]), Fill("sigNameTextBox", "POWER")));
            Assert.Throws<ArgumentException>(() => Run(() => tree.EditAVDevice((AVDeviceTreeNode)Tree.Nodes[1]), Fill("devNameTextBox", "TV")));
            // The wizard pages are answered in order: name and Next, Next again, then Finish, each
            // as its own modal form.
            var wizard = Assert.Throws<ArgumentException>(() => Run(() => tree.EditDeviceWizard((AVDeviceTreeNode)Tree.Nodes[1]),
                Fill("devNameTextBox", "TV", "nextButton"), Click("nextButton"), Click("finishButton")));
            Assert.Equal("A device with the name TV already exists.", wizard.Message);
            // A refused rename leaves the database and the tree exactly as they were.
            Assert.Equal(new[] { "TV", "DVD" }, db.GetAVDeviceNames());
            Assert.Equal(new[] { "TV", "DVD" }, DeviceNames);
            Assert.Equal(new[] { "POWER", "MUTE" }, db.GetAVDevice("TV").GetSignalNames());
        }

        [Fact]
        public void TreeSelectionTellsDeviceFromSignal()
        {
            var selected = new List<string>();
            tree.AVDeviceSelected += (s, e) => selected.Add("device");
            tree.SignalSelected += (s, e) => selected.Add("signal");
            Tree.SelectedNode = Tree.Nodes[0].Nodes[0];
            Tree.SelectedNode = Tree.Nodes[0];
            // Selecting a signal node fires SignalSelected and a device node fires
            // AVDeviceSelected, in the order selected.
            Assert.Equal(new[] { "signal", "device" }, selected);
        }

        [Fact]
        public void Rr4SignalDataExportImportsBackEqual()
        {
            // The import names the device after the file name without its extension, which gives
            // "TV copy" below.
            var file = Path.Combine(dir, "TV copy.txt");
            Run(() => tree.ExportDeviceToRR4((AVDeviceTreeNode)Tree.Nodes[0]), FileName(file));
            Run(() => tree.ImportDeviceFromRr4TxtFile(), FileName(file));
            Assert.Equal(new[] { "TV", "TV copy" }, DeviceNames);
            var again = Path.Combine(dir, "again.txt");
            Run(() => tree.ExportDeviceToRR4((AVDeviceTreeNode)Tree.Nodes[1]), FileName(again));
            // Exporting the imported copy again gives the same lines, so the RR4 format
            // round-trips without loss.
            Assert.Equal(File.ReadAllLines(file), File.ReadAllLines(again));
            // Each line starts with the signal name and a tab.
            Assert.StartsWith("POWER\t16 ", File.ReadAllLines(file)[0]);
        }

        [Fact]
        public void MalformedRr4SignalDataIsRefused()
        {
            var file = Path.Combine(dir, "bad.txt");
            // The first line is empty and the second has no signal data, so the import throws
            // InvalidDataException and adds no device.
            File.WriteAllText(file, "\nMUTE no data\n");
            Assert.Throws<InvalidDataException>(() => Run(() => tree.ImportDeviceFromRr4TxtFile(), FileName(file)));
            Assert.Equal(new[] { "TV" }, db.GetAVDeviceNames());
        }

        [Fact]
        public void ProntoExportGivesProntoCodeOfEachSignal()
        {
            // The repeat closes with its own gap (0E94), not the pause after the first part (0689).
            const string repeated = "0000 006D 0002 0002 0157 00AC 0015 0689 0157 0056 0015 0E94";
            db.GetAVDevice("TV").AddSignal(new ProntoModulatedSignal(repeated) { Name = "CH+" }, false);
            var file = Path.Combine(dir, "tv.txt");
            Run(() => tree.ExportDeviceToPronto((AVDeviceTreeNode)Tree.Nodes[0]), FileName(file));
            // One line per signal, in the order added: the name, a tab, then its Pronto code.
            Assert.Equal(new[] { "POWER\t" + PRONTO, "MUTE\t" + PRONTO, "CH+\t" + repeated }, File.ReadAllLines(file));
        }

        [Fact]
        public void ExportsSkipSignalsTheWizardLeftUnlearned()
        {
            // Finishing the wizard without learning leaves signals with no data; both exports
            // write empty files for them.
            Run(() => tree.NewDeviceWizard(), Fill("devNameTextBox", "Box", "nextButton"), Click("nextButton"), Click("finishButton"));
            var pronto = Path.Combine(dir, "pronto.txt");
            var rr4 = Path.Combine(dir, "rr4.txt");
            Run(() => tree.ExportDeviceToPronto((AVDeviceTreeNode)Tree.Nodes[1]), FileName(pronto));
            Run(() => tree.ExportDeviceToRR4((AVDeviceTreeNode)Tree.Nodes[1]), FileName(rr4));
            Assert.Empty(File.ReadAllLines(pronto));
            Assert.Empty(File.ReadAllLines(rr4));
        }

        [Fact]
        public void LircExportWritesRawCodesInMicroseconds()
        {
            var file = Path.Combine(dir, "tv.conf");
            Task export = null;
            // The Begin method returns its Task once the file dialog is answered; Wait blocks
            // until the file is written before it is read.
            Run(() => export = tree.BeginExportDeviceToLirc((AVDeviceTreeNode)Tree.Nodes[0]), FileName(file));
            export.Wait();
            // Trimmed because the configuration lines are indented.
            var lines = File.ReadAllLines(file).Select(l => l.Trim()).ToList();
            Assert.Equal("begin remote", lines[0]);
            Assert.Contains("frequency    38029", lines);
            // The line after a signal's name holds its raw durations.
            Assert.Equal("841 1683 841", lines[lines.IndexOf("name MUTE") + 1]);
            Assert.Equal("end remote", lines.Last());
        }

        [Fact]
        public void IrOutputExportWritesCarrierPulsesAndSpaces()
        {
            var file = Path.Combine(dir, "tv.txt");
            Task export = null;
            Run(() => export = tree.BeginExportDeviceToIrOutput((AVDeviceTreeNode)Tree.Nodes[0]), FileName(file));
            export.Wait();
            var block = new[] { "carrier 38029", "pulse 841", "space 1683", "pulse 841" };
            // A blank line separates signal blocks; none follows the last one.
            Assert.Equal(new[] { "# POWER" }.Concat(block).Concat(new[] { "", "# MUTE" }).Concat(block), File.ReadAllLines(file));
        }

        [Fact]
        public void IrTransRemoteImportsTimedAndRawCommands()
        {
            var file = Path.Combine(dir, "box.rem");
            // The remote file defines a TIMING entry, a command that uses it, and a RAW command
            // with its own frequency and durations.
            File.WriteAllText(file, "[REMOTE]\n  [NAME]box\n\n[TIMING]\n  [0][N]3[1]2400 600[2]1200 600[3]600 600[RC]3[RP]25[FREQ]40[SB]\n\n" +
                "[COMMANDS]\n  [power][T]0[D]S12\n  [mute][RAW]3[FREQ]36[D]900 450 900\n");
            Run(() => tree.ImportDeviceFromIrTransRemFile(), FileName(file));
            var device = db.GetAVDevice("box");
            Assert.Equal(new[] { "power", "mute" }, device.GetSignalNames());
            var power = (ModulatedSignal)device.GetSignal("power");
            // Durations given in microseconds in the file come out in milliseconds: the pair 2400
            // 600 appears as 2.4 and 0.6.
            Assert.Equal(new[] { 2.4, 0.6, 1.2, 0.6, 0.6 }, power.MainSignal.Select(i => power.Lengths[i]));
            // FREQ 40 gives 40000, RP 25 gives an IntraSigPause of 25, and RC 3 gives two repeats.
            Assert.Equal(40000, power.ModulationFreq);
            Assert.Equal(25, power.IntraSigPause);
            Assert.Equal(2, power.NoRepeats);
            var mute = (ModulatedSignal)device.GetSignal("mute");
            Assert.Equal(new[] { 0.9, 0.45, 0.9 }, mute.MainSignal.Select(i => mute.Lengths[i]));
            // The RAW command's own FREQ 36 gives 36000, and its 900 450 900 becomes 0.9 0.45 0.9.
            Assert.Equal(36000, mute.ModulationFreq);
        }

        private TreeView Tree => All(tree).OfType<TreeView>().Single();
        private string[] DeviceNames => Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();

        private void Drop(params string[] files)
        {
            // The same reflection drop as in the form tests, but onto the SignalTreeDisplay, with
            // several files at once.
            var data = new DataObject(DataFormats.FileDrop, files);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(tree, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
        }

        private static AVDevice Device(string name)
        {
            var device = new AVDevice(name, AVDevice.AVDeviceType.TV);
            foreach (var sigName in new[] { "POWER", "MUTE" })
            {
                device.AddSignal(new ProntoModulatedSignal(PRONTO) { Name = sigName, UID = Guid.NewGuid().ToByteArray() }, false);
            }
            return device;
        }
    }

    /// <summary>
    /// Answers the modal dialogs a job opens, as a user would, from a timer that ticks in the
    /// dialogs' own message loop.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Runs a job and answers, in order, the modal dialogs it opens; a timer ticks in the
        /// dialogs' own message loop. A dialog beyond the answers given is closed and fails the
        /// test, unless any number of dialogs is allowed.
        /// </summary>
        internal static T Run<T>(Func<T> job, Action<Form> answer, bool anyNumber)
        {
            // A queue holding the one answer; with anyNumber, Peek keeps it there, so every dialog
            // gets the same answer.
            var answers = new Queue<Action<Form>>(new[] { answer });
            return Run(job, answers, anyNumber);
        }

        internal static void Run(Action job, params Action<Form>[] answers)
        {
            // Wraps the Action as a Func; an empty params array means the job must open no dialog
            // at all.
            Run(() => { job(); return 0; }, new Queue<Action<Form>>(answers), false);
        }

        internal static T Run<T>(Func<T> job, Queue<Action<Form>> answers, bool anyNumber)
        {
            // Forms open before the job, such as the main form or an outer dialog, are never
            // answered.
            var seen = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var unexpected = new List<string>();
            // A WinForms timer ticks on the UI thread in whichever message loop is running,
            // including a dialog's ShowDialog loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The most recently opened visible modal form not yet handled.
                var dlg = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !seen.Contains(f));
                if (dlg == null) return;
                // Marked before answering, so a tick during the answer's own nested loop does not
                // handle it twice.
                seen.Add(dlg);
                if (answers.Count > 0)
                    (anyNumber ? answers.Peek() : answers.Dequeue())(dlg);
                else
                {
                    // Records the title and all control texts for the failure message, then closes
                    // the dialog so the job can return.
                    unexpected.Add(dlg.Text + ": " + string.Join(" | ", All(dlg).Select(c => c.Text)));
                    dlg.Close();
                }
            };
            timer.Start();
            try
            {
                return job();
            }
            finally
            {
                // Disposed before the assertions, so no tick runs after the job ends.
                timer.Dispose();
                Assert.Empty(unexpected);
                // Answers left over mean an expected dialog never appeared; with anyNumber the
                // queue always keeps its one answer, so it is not checked.
                if (!anyNumber) Assert.Empty(answers);
            }
        }

        /// <summary>
        /// Answers a message box (or dialog) with the button of this text.
        /// </summary>
        internal static Action<Form> Click(string button)
        {
            return d => Find<Button>(d, button).PerformClick();
        }

        /// <summary>
        /// Answers a file dialog with this file.
        /// </summary>
        internal static Action<Form> FileName(string file)
        {
            return d =>
            {
                // The file-name box is the plain ComboBox with DropDown style; the exact-type
                // check skips subclasses of ComboBox.
                All(d).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(d).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
        }

        /// <summary>
        /// Types a text into a dialog's text box and presses its button (okButton by default).
        /// </summary>
        internal static Action<Form> Fill(string textBox, string text, string button = "okButton")
        {
            return d =>
            {
                Type(Find<TextBox>(d, textBox), text);
                Find<Button>(d, button).PerformClick();
            };
        }

        /// <summary>
        /// Sets the text as typing does, with the key events the dialogs watch for user edits.
        /// </summary>
        internal static void Type(TextBox box, string text)
        {
            // A local function that calls protected Control methods through reflection.
            void Raise(string method, EventArgs e) =>
                typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { e });
            Raise("OnKeyDown", new KeyEventArgs(Keys.A));
            Raise("OnKeyPress", new KeyPressEventArgs('a'));
            // The text changes between key press and key up, as it does when typing.
            box.Text = text;
            Raise("OnKeyUp", new KeyEventArgs(Keys.A));
        }

        /// <summary>
        /// The control of this name, or button of this text; the first of its kind for null.
        /// </summary>
        internal static T Find<T>(Control parent, string nameOrText) where T : Control
        {
            // First throws if nothing matches; a control matches by Name or by Text, and null
            // takes the first of type T in depth-first order.
            return All(parent).OfType<T>().First(c => nameOrText == null || c.Name == nameOrText || c.Text == nameOrText);
        }

        internal static IEnumerable<Control> All(Control parent)
        {
            // Every descendant, depth-first, with each parent before its children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }
    }
}
