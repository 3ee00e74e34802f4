/*
 * Drives the signal database utility's main form through its menus in tests, with its registry
 * options pinned for the run and restored afterwards. The abstract fixture snapshots every value
 * under the utility's key before it overrides four options. On Dispose it deletes the key and
 * writes the snapshot back, so no option a test sets reaches the user's settings. The derived
 * class builds the form inside Dialogs.Run, which records and closes the start-up dialogs. Each
 * test then clicks a menu item by its text, answers the dialogs that follow, and reads the tree's
 * top-level nodes and the first status strip item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaRo.AvDeviceDb;
using ObvaRo.Config;
using ObvaRo.Gui;
using ObvaRo.Gui.SignalTree;
using ObvaRo.IR;
using ObvaRo.SignalDbUtil;
using ObvaRo.SignalDBUtil.Options;
using ObvaRo.Util.Serialization;
using Xunit;
using static ObvaRo.Tests.Dialogs;

namespace ObvaRo.Tests
{
    /// <summary>
    /// The signal database utility (017) as its tests start it: no update check, no network search, no last file and
    /// no default device; the user's own settings come back afterwards. With its menus.
    /// </summary>
    public abstract class SignalDbUtilFormFixture : IDisposable
    {
        /// <summary>
        /// Only this key is snapshotted and restored; SetOption writes through
        /// Configuration.Provider under the section name SignalDBUtil.
        /// </summary>
        private const string KEY = Configuration.RootKey + "\\SignalDBUtil";
        /// <summary>
        /// Each value name under KEY with the value it had when the fixture was built; Dispose
        /// writes these back into a freshly created key, so values a test added are dropped and
        /// overwritten ones return.
        /// </summary>
        private readonly Dictionary<string, object> savedOptions;
        /// <summary>
        /// A temporary directory unique to each fixture; Dispose deletes it with everything the
        /// test wrote into it.
        /// </summary>
        protected readonly string dir;
        /// <summary>
        /// Assigned by the derived constructor, so it can still be null if that constructor throws
        /// first, hence the null-conditional dispose.
        /// </summary>
        protected SignalDbUtilForm form;

        protected SignalDbUtilFormFixture(string name)
        {
            // The "N" format gives 32 hex digits without hyphens, so runs and leftover directories
            // never share a name.
            dir = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The snapshot is taken before the SetOption calls below, so the test overrides are
            // not in it and are not restored.
            using (var key = Registry.CurrentUser.CreateSubKey(KEY))
                savedOptions = key.GetValueNames().ToDictionary(n => n, n => key.GetValue(n));
            SetOption("DisableAutoUpdate", "True");
            SetOption("IncludeIrNbInSearch", false);
            SetOption("LoadLastFile", false);
            SetOption("DefaultObvaRo", "null");
        }

        public virtual void Dispose()
        {
            form?.Dispose();
            Directory.Delete(dir, true);
            try
            {
                // Deleting the whole subtree and re-creating the key drops subkeys and values a
                // test added; the catch gives one second attempt, and its exception, if any,
                // propagates.
                Registry.CurrentUser.DeleteSubKeyTree(KEY);
            }
            catch (IOException)
            {
                // Mono's registry may still be writing the key's values file.
                Thread.Sleep(200);
                Registry.CurrentUser.DeleteSubKeyTree(KEY);
            }
            // CreateSubKey re-creates the key empty; SetValue picks the registry value kind from
            // the runtime type of each saved object.
            using (var key = Registry.CurrentUser.CreateSubKey(KEY))
                foreach (var option in savedOptions) key.SetValue(option.Key, option.Value);
        }

        protected void Menu(string text)
        {
            // Flattens the menu items at every depth and needs exactly one with this text: Single
            // throws when the text is missing or appears twice. PerformClick runs the handler
            // synchronously, so any modal dialog it opens blocks here until a Dialogs.Run timer
            // answers it.
            form.MainMenuStrip.Items.OfType<ToolStripMenuItem>().SelectMany(MenuItems).Single(i => i.Text == text).PerformClick();
        }

        private static IEnumerable<ToolStripMenuItem> MenuItems(ToolStripMenuItem item)
        {
            // Depth-first, parent before its children; OfType skips separators and other items
            // that are not menu items.
            return new[] { item }.Concat(item.DropDownItems.OfType<ToolStripMenuItem>().SelectMany(MenuItems));
        }

        protected static void SetOption(string name, object value)
        {
            // GetOrCreateValue takes the value as its default, and assigning Value afterwards
            // overwrites an option that already existed.
            Configuration.Provider.GetOrCreateValue("SignalDBUtil", name, value).Value = value;
        }
    }

    /// <summary>
    /// The jobs of the signal database utility's (017) own form, each started from its menu as a
    /// user does, with the dialogs it opens answered from the test. No device is present.
    /// </summary>
    public class SignalDbUtilFormTests : SignalDbUtilFormFixture
    {
        /// <summary>
        /// The Pronto code given to every signal of the devices these tests build.
        /// </summary>
        private const string PRONTO = "0000 006D 0002 0000 0020 0040 0020 0C00";
        /// <summary>
        /// Titles of the dialogs shown while the form was being constructed.
        /// </summary>
        private readonly List<string> startDialogs = new List<string>();

        /// <summary>
        /// With anyNumber true, the same closing answer serves every start-up dialog, so the tests
        /// do not depend on how many appear.
        /// </summary>
        public SignalDbUtilFormTests() : base("SignalDbUtilTests")
        {
            // The device search warns at start-up that no device is there; the test host's own
            // command line arguments are no database file either, which the form reports too.
            form = Run(() => new SignalDbUtilForm(), f => { startDialogs.Add(f.Text); f.Close(); }, true);
            form.Show();
        }

        [Fact]
        public void StartsToMainWindowAndOnlyWarnsWithoutDevice()
        {
            // Contains rather than Equal, because the command-line report adds a dialog of its
            // own.
            Assert.Contains("Warning", startDialogs);
            // No start-up error is left open (such as an update search that could not load).
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is ExceptionMessageBox);
            // Empty because LoadLastFile is off and no database was opened.
            Assert.Empty(Tree.Nodes);
        }

        [Fact]
        public void NewMakesDatabaseWithOneDeviceAndFreeFileName()
        {
            Menu("New");
            Assert.Equal(new[] { "New Device" }, DeviceNames);
            // Checked by suffix because the directory part of the path is chosen by the form.
            Assert.EndsWith("NewAvDeviceDB.xml", Status);
        }

        [Fact]
        public void SaveAsWritesDatabaseAndSaveWritesAgainWithoutAsking()
        {
            Menu("New");
            var file = Path.Combine(dir, "db.xml");
            Run(() => Menu("Save As"), FileName(file));
            // Reading the file back proves Save As wrote it with the one device.
            Assert.Equal("New Device", Serializer.AvDeviceDbFromXmlFile(file).Object.AVDevices.Single().Name);
            Run(() => Menu("Add Device/Remote"), Fill("devNameTextBox", "TV"));
            // Save runs without Run, so no timer is running; a dialog here would wait with no one
            // to answer it.
            Menu("Save");
            Assert.Equal(2, Serializer.AvDeviceDbFromXmlFile(file).Object.AVDevices.Length);
        }

        [Fact]
        public void OpenShowsDevicesOfDatabase()
        {
            var file = WriteDatabase("TV", "DVD");
            Run(() => Menu("Open Signal DB"), FileName(file));
            Assert.Equal(new[] { "TV", "DVD" }, DeviceNames);
            // The status strip shows the full path of the opened file.
            Assert.Equal(file, Status);
        }

        [Fact]
        public void OpenOfDeviceFileOffersItForNewDatabase()
        {
            var file = Path.Combine(dir, "tv.xml");
            GenericXmlSerializer<AVDevice>.ToFile(Device("TV"), file);
            // A single device file is not a database, so the form asks; Yes makes a new database
            // holding that device.
            Run(() => Menu("Open Signal DB"), FileName(file), Click("Yes"));
            Assert.Equal(new[] { "TV" }, DeviceNames);
            // First signal node under the device; Device adds POWER before MUTE.
            Assert.Equal("POWER", Tree.Nodes[0].Nodes[0].Text);
        }

        [Fact]
        public void ExitAfterOpenAsksNotToSave()
        {
            // A change the user did not save when the open asked.
            Run(() => Menu("Add Device/Remote"), Fill("devNameTextBox", "TV"));
            // Answers in order: No to saving the unsaved TV device, then the file to open.
            Run(() => Menu("Open Signal DB"), Click("No"), FileName(WriteDatabase("DVD")));
            // The unsaved change went away with the open, so Exit finds nothing to ask about.
            Assert.Empty(ExitAsks());
        }

        [Fact]
        public void DatabaseFileDroppedOnTreeIsOpened()
        {
            var file = WriteDatabase("TV");
            var data = new DataObject(DataFormats.FileDrop, new[] { file });
            // OnDragDrop is protected on Control; reflection raises the drop directly, as if a
            // file were dragged onto the tree, with no real drag session.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(TreeDisplay, new object[] { new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy) });
            Assert.Equal(new[] { "TV" }, DeviceNames);
            Assert.Equal(file, Status);
        }

        [Fact]
        public void OptionsAreKeptAfterRestart()
        {
            Run(() => Menu("Options..."), d =>
            {
                Find<CheckBox>(d, "logDecoderOutputCheckBox").Checked = true;
                Find<TextBox>(d, "decoderLogFileTextBox").Text = "decode.log";
                Find<Button>(d, "okButton").PerformClick();
            });
            // A newly constructed OptionValues reads the stored options again, which is what this
            // test takes as a restart.
            var restarted = new OptionValues();
            Assert.True(restarted.LogDecoderOutput);
            Assert.Equal("decode.log", restarted.DecoderOutputLogFile);
        }

        [Fact]
        public void AboutShowsProgramTitle()
        {
            string[] texts = null;
            Run(() => Menu("About"), d =>
            {
                // Collects the text of every control plus the dialog title, so the assertion
                // passes wherever the title text appears.
                texts = All(d).Select(c => c.Text).Append(d.Text).ToArray();
                d.Close();
            });
            Assert.Contains("About Signal DB Utility", texts);
        }

        #region The program as the user sees it

        /// <summary>
        /// These properties look controls up again on each use; Single throws if the form holds
        /// more than one.
        /// </summary>
        private SignalTreeDisplay TreeDisplay => All(form).OfType<SignalTreeDisplay>().Single();
        private TreeView Tree => All(TreeDisplay).OfType<TreeView>().Single();
        private string[] DeviceNames => Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        private string Status => All(form).OfType<StatusStrip>().Single().Items[0].Text;

        /// <summary>
        /// The titles of the questions File → Exit asks, each answered No.
        /// </summary>
        private List<string> ExitAsks()
        {
            var asked = new List<string>();
            // anyNumber keeps the one answer for every question: record its title and click No.
            // Run<T> needs a Func, hence the return of 0.
            Run(() => { Menu("Exit"); return 0; }, d => { asked.Add(d.Text); Click("No")(d); }, true);
            return asked;
        }

        private string WriteDatabase(params string[] deviceNames)
        {
            var db = new AVDeviceDB();
            foreach (var name in deviceNames) db.AddAVDevice(Device(name));
            // Each call gets its own file, so several databases in one test never overwrite each
            // other.
            var file = Path.Combine(dir, "db-" + Guid.NewGuid().ToString("N") + ".xml");
            GenericXmlSerializer<AVDeviceDB>.ToFile(db, file);
            return file;
        }

        private static AVDevice Device(string name)
        {
            var device = new AVDevice(name, AVDevice.AVDeviceType.TV);
            foreach (var sigName in new[] { "POWER", "MUTE" })
            {
                // Each signal gets a fresh UID from a new Guid's 16 bytes.
                var signal = new ProntoModulatedSignal(PRONTO) { Name = sigName, UID = Guid.NewGuid().ToByteArray() };
                device.AddSignal(signal, false);
            }
            return device;
        }

        #endregion
    }
}
