using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ObvaRo.IR;
using ObvaRo.Macro;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.Scheduler;
using ObvaRo.Util.Serialization;
using Xunit;

namespace ObvaRo.Tests {
  // Only the scheduler's engine classes: its window is WPF, which Mono does not have.
  public class SchedulerTests {
    /// <summary>
    /// Writes to a fresh GUID-named temp file, so tests never share a file, and returns its path
    /// for the caller to delete.
    /// </summary>
    static string Save(SchedulerState state) {
      // As Scheduler.SaveState writes the state file.
      string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
      using (var writer = new StreamWriter(file)) new XmlSerializer(typeof(SchedulerState)).Serialize(writer, state);
      return file;
    }

    // As Scheduler.LoadState reads it.
    static SchedulerState Load(string file) =>
      GenericXmlSerializer<SchedulerState>.FromString(Serializer.MapOldSignalObjectsToNew(File.ReadAllText(file))).Object;

    [Fact]
    public void StateSavedAndLoadedAgainIsEqual() {
      var state = new SchedulerState();
      state.AddMacro(new Macro.Macro { Name = "Lights", MacroActions = {
        new SignalAction { Position = 1, Pause = 250, DeviceName = "TV", SignalName = "POWER",
          Signal = new ModulatedSignal { Name = "POWER", ModulationFreq = 38000, Lengths = new[] { 9.0, 4.5 }, MainSignal = new byte[] { 0, 1, 0 } } },
        new BeepAction { Position = 2, NumTimes = 2 } } });
      state.AddScheduledAction(new ScheduledAction { Name = "Evening", Enabled = true, MacroName = "Lights",
        StartDateTime = new DateTime(2030, 1, 2, 18, 30, 0), ActionCount = 5, RepeatPeriod = TimeSpan.FromHours(25) });
      // again starts as file, so the finally block has a path even if Load or the second Save
      // throws; deleting the same file twice is harmless because File.Delete ignores a missing
      // file.
      string file = Save(state), again = file;
      try {
        var loaded = Load(file);

        again = Save(loaded);
        // Comparing the second file's text with the first shows any field that the round trip
        // drops or changes, not just the ones asserted below.
        Assert.Equal(File.ReadAllText(file), File.ReadAllText(again));
        var action = loaded.Actions.Single();
        Assert.Equal(("Lights", TimeSpan.FromHours(25), 5), (action.MacroName, action.RepeatPeriod, action.ActionCount));
        // The loaded signal must still hold the bytes 0, 1, 0 after passing through
        // MapOldSignalObjectsToNew.
        Assert.Equal(new[] { 0, 1, 0 }, ((ModulatedSignal)((SignalAction)loaded.Macros.Single().MacroActions[0]).Signal).MainSignal.Select(b => (int)b));
      } finally {
        File.Delete(file);
        File.Delete(again);
      }
    }

    static ModulatedSignal Sig(string name, params byte[] main) =>
      new ModulatedSignal { Name = name, ModulationFreq = 38000, Lengths = new[] { 9.0, 4.5, 0.56 }, MainSignal = main };

    [Fact]
    public void WorkerRunsItsMacroToTheDeviceWhenDue() {
      using var standIn = new DeviceStandIn();
      {
        // The device as the program finds it by its address.
        var device = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(IPAddress.Loopback);
        var state = new SchedulerState();
        state.AddMacro(new Macro.Macro { Name = "Lights", MacroActions = {
          new SignalAction { Position = 1, DeviceName = "TV", SignalName = "POWER", Signal = Sig("POWER", 0, 1, 2, 1), IROutputLocation = device },
          new SignalAction { Position = 2, DeviceName = "TV", SignalName = "MUTE", Signal = Sig("MUTE", 0, 1, 1, 2), IROutputLocation = device } } });
        // The lower-case "lights" must still find the macro "Lights", as the two outputs asserted
        // below require. The start two seconds ahead leaves room to check that nothing runs early.
        var action = new ScheduledAction { Name = "Soon", Enabled = true, MacroName = "lights", StartDateTime = DateTime.Now.AddSeconds(2), ActionCount = 1 };
        state.AddScheduledAction(action);
        var worker = new ScheduledActionWorker(action, state);
        var done = new List<ActionDoneEventArgs>();
        // ActionDone is raised on the worker's thread, so the list is locked against the test
        // thread reading it.
        worker.ActionDone += (s, e) => { lock (done) done.Add((ActionDoneEventArgs)e); };

        worker.SetupWorker();
        Thread.Sleep(1000);
        Assert.Empty(done);
        Assert.True(DeviceMenuTests.WaitUntil(() => { lock (done) return done.Count > 0; }));

        // A run that succeeds raises ActionDone once, from the finally block.
        Thread.Sleep(500);
        Assert.Equal(new Exception[] { null }, done.Select(e => e.Exception));
        // The single run uses up the count: 1 becomes 0 and the worker ends Completed.
        Assert.Equal(0, action.ActionCount);
        Assert.Equal(ScheduledActionWorker.WorkerStateEnum.Completed, worker.WorkerState);
        string[] outputs = standIn.Lines.Where(l => l.StartsWith("IR output on")).ToArray();
        Assert.Equal(2, outputs.Length);
        // The signals reach the device in macro order: POWER's data 0-1-2-1 first, then MUTE's
        // 0-1-1-2.
        Assert.Contains("data 00-01-02-01-", outputs[0]);
        Assert.Contains("data 00-01-01-02-", outputs[1]);
        worker.Dispose();
      }
    }

    [Fact]
    public void RepeatsWithoutPeriodRunOnceMoreWithoutFailing() {
      // A state file may hold repeats with a zero period, which the editor refuses.
      var action = new ScheduledAction { Name = "Zero", Enabled = true, StartDateTime = DateTime.Now.AddHours(1), ActionCount = 3 };
      var worker = new ScheduledActionWorker(action, new SchedulerState());
      // The timer callback is called directly rather than waiting an hour. One run lowers the
      // count from 3 to 2 and leaves the worker repeating.
      worker.DoTimerAction(null);
      Assert.Equal((ScheduledActionWorker.WorkerStateEnum.DoingRepeat, 2), (worker.WorkerState, action.ActionCount));
      worker.Dispose();
    }

    [Fact]
    public void PastStartWithoutRepeatIsDisabled() {
      var action = new ScheduledAction { Name = "Late", Enabled = true, MacroName = "Lights",
        StartDateTime = DateTime.Now.AddMinutes(-5), ActionCount = 1 };
      var worker = new ScheduledActionWorker(action, new SchedulerState());
      // The worker tells the user in a message box, which is closed here once it shows.
      var setup = new Thread(worker.SetupWorker) { IsBackground = true };
      setup.Start();
      Form box = null;
      Assert.True(DeviceMenuTests.WaitUntil(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Event disabled")) != null));
      // The box is closed through Invoke on the thread that owns it, which lets SetupWorker
      // return.
      box.Invoke((Action)box.Close);

      Assert.True(setup.Join(5000));
      Assert.False(action.Enabled);
      worker.Dispose();
    }
  }
}
