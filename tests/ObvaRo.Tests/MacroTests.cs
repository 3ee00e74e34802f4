using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ObvaRo.AvDeviceDb;
using ObvaRo.Config;
using ObvaRo.Gui.MacroEditor;
using ObvaRo.IR;
using ObvaRo.Gui.IROutput;
using ObvaRo.Macro;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.Util;
using ObvaRo.Util.Serialization;
using Xunit;

namespace ObvaRo.Tests {
  public class MacroTests {
    /// <summary>
    /// Runs the macro and collects the log messages that begin with prefix, each with the time it
    /// arrived; it waits at most 10 seconds for the run to end.
    /// </summary>
    static List<(string msg, DateTime at)> RunLogged(Func<Task> run, string prefix) {
      var log = new List<(string, DateTime)>();
      // The log event can be raised from the macro's own threads, so additions are made under a
      // lock.
      EventHandler<string> h = (s, m) => { if (m.StartsWith(prefix)) lock (log) log.Add((m, DateTime.Now)); };
      MacroAction.MacroActionLog += h;
      try {
        var t = run();
        // A faulted run makes Wait throw an AggregateException, which is swallowed below, so the
        // messages logged before the failure are still returned.
        Assert.True(t.Wait(TimeSpan.FromSeconds(10)) || t.IsFaulted, "macro did not end");
      }
      catch (AggregateException) { }
      finally { MacroAction.MacroActionLog -= h; }
      return log;
    }

    [Fact]
    public void ActionsRunInPositionOrderWithTheirPauses() {
      // The actions are listed as positions 3, 1, 2 but run as 1, 2, 3; the pause of 400 belongs
      // to position 1 and shows up as the gap before position 2's beep.
      var macro = new Macro.Macro { Name = "Order", MacroActions = {
        new BeepAction { Position = 3, Pitch = BeepAction.BeepPitch.HIGH, Duration = 50 },
        new BeepAction { Position = 1, Pitch = BeepAction.BeepPitch.LOW, Duration = 50, Pause = 400 },
        new BeepAction { Position = 2, Pitch = BeepAction.BeepPitch.MEDIUM, Duration = 50, NumTimes = 2 } } };

      var log = RunLogged(macro.ExecuteAsync, "Beep");

      Assert.Equal(new[] { "Beep: LOW, 1 times", "Beep: MEDIUM, 2 times", "Beep: HIGH, 1 times" }, log.Select(l => l.msg));
      Assert.True(log[1].at - log[0].at >= TimeSpan.FromMilliseconds(400));
    }

    [Fact]
    public void UnknownSignalEndsTheMacroInAnError() {
      var macro = new Macro.Macro { Name = "Broken", MacroActions = {
        new BeepAction { Position = 1, Duration = 50 },
        new SignalAction { Position = 2, DeviceName = "TV", SignalName = "NoSuchSignal" },
        new BeepAction { Position = 3, Duration = 50 } } };

      var task = macro.ExecuteAsync();
      // The unknown signal faults the task, and Wait wraps that failure in an AggregateException.
      var ex = Assert.Throws<AggregateException>(() => task.Wait(TimeSpan.FromSeconds(10)));
      Assert.Contains("NoSuchSignal", ex.InnerException.Message);
    }

    [Fact]
    public void SavedMacroListKeepsItsActions() {
      // Serial 77 is the reason the cleanup below deletes the ObvaRoX\77 key.
      var loc = new ObvaRoXIpLocationInfo(new byte[] { 0, 0x23, 0x2D, 1, 2, 3 }, 77, IPAddress.Loopback, LocationInfo.ObvaRoType.ObvaRoX_IP);
      var list = new MacroList();
      list.AddMacro(new Macro.Macro { Name = "Evening", MacroActions = {
        new SignalAction { Position = 1, Pause = 500, DeviceName = "TV", SignalName = "POWER", IROutputLocation = loc,
          Signal = new ModulatedSignal { Name = "POWER", ModulationFreq = 38000, Lengths = new[] { 9.0, 4.5, 0.56 }, MainSignal = new byte[] { 0, 1, 2, 1 } } },
        new BeepAction { Position = 2, Pitch = BeepAction.BeepPitch.HIGH, NumTimes = 3, Duration = 120 } } });
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

      try {
        // The list is written as a plain Macro array and read back into a fresh MacroList, the
        // same round trip a save and a later load make.
        GenericXmlSerializer<Macro.Macro[]>.ToFile(list.Macros, file);
        var loaded = new MacroList { Macros = GenericXmlSerializer<Macro.Macro[]>.FromFile(file).Object };

        // ListMacros reads the macro names straight from the saved file.
        Assert.Equal(new List<string> { "Evening" }, OutputUtil.Instance.ListMacros(file));
        // Asking for EVENING finds the macro named Evening, so GetMacro ignores case.
        var actions = loaded.GetMacro("EVENING").MacroActions;
        var sa = Assert.IsType<SignalAction>(actions[0]);
        // The location read back compares equal to the one that was saved.
        Assert.Equal((1, 500, "TV", "POWER", loc), (sa.Position, sa.Pause, sa.DeviceName, sa.SignalName, sa.IROutputLocation));
        var sig = Assert.IsType<ModulatedSignal>(sa.Signal);
        Assert.Equal(new byte[] { 0, 1, 2, 1 }, sig.MainSignal);
        // Fractional lengths such as 0.56 survive the trip through XML unchanged.
        Assert.Equal(new[] { 9.0, 4.5, 0.56 }, sig.Lengths);
        var beep = Assert.IsType<BeepAction>(actions[1]);
        Assert.Equal((BeepAction.BeepPitch.HIGH, 3, 120), (beep.Pitch, beep.NumTimes, beep.Duration));
      } finally {
        File.Delete(file);
        // The device location keeps its settings under its serial number.
        Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRoX\\77", false);
      }
    }

    [Fact]
    public void EditorReportsNewMacroItsStepsAndRenameBeforeTheMacroTakesTheName() {
      var events = new List<string>();
      using var dlg = new MacroEditorDialog();
      dlg.AddMacros(new[] { new Macro.Macro { Name = "Morning" } });
      // The handlers are attached after AddMacros, so loading Morning adds nothing to the event
      // list.
      dlg.MacroAdded += (s, e) => events.Add("added " + e.Macro.Name);
      dlg.DataChanged += (s, e) => events.Add(e is MacroEditorNameChangeEventArgs n
        ? $"rename {n.OldName}->{n.NewName} while {n.Macro.Name}" : $"changed {e.Macro.Name} {e.Macro.MacroActions.Count}");
      dlg.Show();
      // Waits until the dialog has built its buttons, text box and list before anything is
      // clicked.
      Assert.True(DeviceMenuTests.WaitUntil(() => dlg.Controls.OfType<Button>().Any(b => b.Text == "New")
        && dlg.Controls.OfType<TextBox>().Any() && dlg.Controls.OfType<ListBox>().Any()));
      void Click(string text) => dlg.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

      Click("New");
      Click("Add Beep");
      dlg.Controls.OfType<TextBox>().Single().Text = "Evening";
      Click("Rename");

      // A new macro is named New Macro, and adding a beep reports a change with one action. The
      // rename event fires while the macro still has its old name, and only then comes the change
      // under the new name.
      Assert.Equal(new[] { "added New Macro", "changed New Macro 1", "rename New Macro->Evening while New Macro", "changed Evening 1" }, events);
      // Evening is listed before Morning although it was added later, so the list is ordered by
      // name.
      Assert.Equal(new[] { "Evening", "Morning" }, dlg.Controls.OfType<ListBox>().Single().Items.Cast<Macro.Macro>().Select(m => m.Name));
    }
  }

  /// <summary>
  /// The device stand-in (stubs/DeviceStandIn) on this machine's device ports; Lines holds what it prints.
  /// </summary>
  sealed class DeviceStandIn : IDisposable {
    const int Serial = 0x12345;
    public readonly List<string> Lines = new List<string>();
    readonly Process process;

    public DeviceStandIn(params string[] options) {
      // Runs DeviceStandIn.exe from the test output folder under mono with its output redirected;
      // extra options such as --mk4 follow the serial.
      process = new Process { StartInfo = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe")
        + " --serial " + Serial + " " + string.Join(" ", options)) { UseShellExecute = false, RedirectStandardOutput = true } };
      // Output lines arrive on another thread; a null Data marks the end of the stream.
      process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
      process.Start();
      process.BeginOutputReadLine();
      DeviceMenuTests.WaitUntil(() => { lock (Lines) return Lines.Count > 0; });
    }

    // The first line the device printed that starts so, waited for (the windows of the test's thread go on working).
    public string Line(string start) {
      string line = null;
      // If the wait ends with no match, the last lookup leaves line null, and null is returned.
      DeviceMenuTests.WaitUntil(() => { lock (Lines) return (line = Lines.FirstOrDefault(l => l.StartsWith(start))) != null; });
      return line;
    }

    // The device objects and the address the program stored for the device go with it (an ObvaRo-X keeps it by
    // serial, a network box by MAC).
    public void Dispose() {
      // The process is killed first. Then every device object is disposed and both possible stored
      // entries are deleted, with false so that a missing key is not an error.
      process.Kill();
      RRUtil.DisposeOfAllRedRats();
      Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRoX\\" + Serial, false);
      Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRo4\\00-23-2D-5A-00-01", false);
    }
  }

  public class OutputGroupEditorTests {
    [Fact]
    public void GroupMadeInTheEditorIsKeptForItsDevice() {
      using var standIn = new DeviceStandIn("--mk4");
      // A network box (IV), added by its address, then found by the device search, where the editor looks for it.
      var device = (ObvaRo4IpLocationInfo)ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(IPAddress.Loopback);
      device.ResolveMethod = ObvaRo4IpLocationInfo.RESOLVE.IP_ADDRESS;
      RRUtil.FindRedRats();
      // A fresh name on each run keeps a group left from an earlier run from matching.
      string name = "Group" + Guid.NewGuid().ToString("N");
      // Disposing the editor closes it before the group is read back through a new collection.
      using (var editor = new IROutputGroupEditor(device.Name)) {
        editor.Show();
        editor.Controls.OfType<Button>().Single(b => b.Text == "New").PerformClick();
        editor.Controls.OfType<TextBox>().Single().Text = name;
        editor.Controls.OfType<Button>().Single(b => b.Text == "Rename").PerformClick();
        // Item 1 is the second output; the check below finds it at LOW, and the signal later goes
        // out on port 2.
        editor.Controls.OfType<CheckedListBox>().Single().SetItemChecked(1, true);
      }

      // As a new start of the program reads the device's groups.
      var group = new IROutputGroupCollection(device).GetGroup(name);
      string file = Path.GetTempFileName();
      try {
        Assert.Equal(device, group.ParentLocationInfo);
        // Only the checked output is on, at LOW power; only the first three entries are compared.
        Assert.Equal(new[] { OutputPower.OFF, OutputPower.LOW, OutputPower.OFF }, group.GetEnabledOutputs(true).Take(3).ToArray());

        // A signal sent by the group's name goes out on the group's output.
        var tv = new AVDevice("TV", AVDevice.AVDeviceType.TV);
        tv.AddSignal(new ModulatedSignal { Name = "POWER", ModulationFreq = 38000, Lengths = new[] { 9.0, 4.5 }, MainSignal = new byte[] { 0, 1 } }, false);
        var db = new AVDeviceDB();
        db.AddAVDevice(tv);
        GenericXmlSerializer<AVDeviceDB>.ToFile(db, file);
        // Sends the signal POWER of device TV from the saved database file, addressed by the
        // group's name instead of a device.
        OutputUtil.Instance.OutputSignal(name, file, "TV", "POWER");
        Assert.StartsWith("IR output on 2@", standIn.Line("IR output on"));
      } finally {
        Registry.CurrentUser.DeleteSubKeyTree(Configuration.RootKey + "\\ObvaRo4\\" + device.GetUniqueKey(), false);
        File.Delete(file);
      }
    }
  }
}
