/*
 * Checks the signal database. MakeDb builds two devices, a TV with plain and double signals and an
 * amplifier with keyboard signals and its own RC correction, and each test starts from a fresh
 * one. The tests cover writing it to XML and reading it back, telling a one-device file from a
 * database, naming captured signals by device and signal, choosing the decoder through
 * DecoderClass, and keeping device and signal names unique. Files go to the temp folder under
 * random names and are deleted in finally blocks, even when an assert fails.
 */
using System;
using System.IO;
using System.Linq;
using ObvaRo.AvDeviceDb;
using ObvaRo.AvDeviceDb.Decode;
using ObvaRo.IR;
using ObvaRo.Util.Serialization;
using Xunit;

namespace ObvaRo.Tests {
  public class AvDeviceDbTests {
    /// <summary>
    /// Every byte of main picks an entry of lengths, so with Nec only 0 to 3 occur and the same
    /// bytes mean other timings under another table.
    /// </summary>
    static ModulatedSignal Sig(string name, double[] lengths, params byte[] main) {
      return new ModulatedSignal { Name = name, ModulationFreq = 38000, Lengths = lengths, MainSignal = main };
    }

    // NEC-like: 9 ms header, 0.56 ms bursts, 0.56 / 1.69 ms spaces.
    static readonly double[] Nec = { 9.0, 4.5, 0.56, 1.69 };

    /// <summary>
    /// POWER and MUTE differ only in where the single 3 falls, so the decoder must match the whole
    /// byte run to tell them apart. The second part of CH+ is what a capture of CH+ is matched
    /// against later.
    /// </summary>
    static AVDeviceDB MakeDb() {
      var tv = new AVDevice("TV", AVDevice.AVDeviceType.TV) { Manufacturer = "M", DeviceModelNumber = "D1", RemoteModelNumber = "R1" };
      tv.AddSignal(Sig("POWER", Nec, 0, 1, 2, 2, 2, 3, 2), false);
      tv.AddSignal(Sig("MUTE", Nec, 0, 1, 2, 3, 2, 2, 2), false);
      tv.AddSignal(new DoubleSignal(Sig("a", Nec, 0, 1, 2, 2, 2, 2, 2), Sig("b", Nec, 0, 1, 2, 3, 2, 3, 2, 2, 2)) { Name = "CH+" }, false);
      // KeyboardSignals makes the device's SignalType KEYBOARD. The own RC correction of 0.1 ms
      // sets the tolerance that the decoder test steps past.
      var amp = new AVDevice("Amp", AVDevice.AVDeviceType.AUDIO) { KeyboardSignals = true, DecoderClass = "default",
        RCCorrection = new AVDevice.RcCorrectionData { useDefault = false, rcCorrVal = 0.1 } };
      amp.AddSignal(Sig("VOLUP", Nec, 0, 1, 2, 3, 2, 3, 2), false);
      // Key down, hold and key up parts.
      amp.AddSignal(new KeyboardModulatedSignal { Name = "VOLDOWN", Lengths = Nec,
        SigData = new byte[] { 0, 1, 2, 3, 2, 3, 2, 3, 2, 0x7F, 0x7E, 0, 1, 2, 2, 2, 0x7F } }, false);
      var db = new AVDeviceDB();
      db.AddAVDevice(tv);
      db.AddAVDevice(amp);
      return db;
    }

    static string TempFile() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

    [Fact]
    public void DatabaseSavedAndOpenedAgainIsEqual() {
      var db = MakeDb();
      string file = TempFile();
      try {
        GenericXmlSerializer<AVDeviceDB>.ToFile(db, file);
        var result = Serializer.AvDeviceDbFromXmlFile(file);
        Assert.True(result.Successful);
        var back = result.Object;
        // Devices come back in the order they were added.
        Assert.Equal(new[] { "TV", "Amp" }, back.GetAVDeviceNames());
        var amp = back.GetAVDevice("Amp");
        Assert.Equal(AVDevice.AVDeviceType.AUDIO, amp.DeviceType);
        Assert.Equal(AVDevice.SignalTypeEnum.KEYBOARD, amp.SignalType);
        Assert.False(amp.RCCorrection.useDefault);
        Assert.Equal(0.1, amp.RCCorrection.rcCorrVal);
        Assert.Equal("D1", back.GetAVDevice("TV").DeviceModelNumber);
        Assert.Equal(new[] { "POWER", "MUTE", "CH+" }, back.GetAVDevice("TV").GetSignalNames());
        Assert.Equal(new byte[] { 0, 1, 2, 2, 2 }, ((KeyboardModulatedSignal) back.GetIRPacket("Amp", "VOLDOWN")).KeyUpSignal);
        var mute = (ModulatedSignal) back.GetIRPacket("TV", "MUTE");
        Assert.Equal(Nec, mute.Lengths);
        Assert.Equal(new byte[] { 0, 1, 2, 3, 2, 2, 2 }, mute.MainSignal);
        Assert.Equal(38000, mute.ModulationFreq);
        // An unknown signal or an unknown device gives null rather than an exception.
        Assert.Null(back.GetIRPacket("TV", "VOLUP"));
        Assert.Null(back.GetIRPacket("Radio", "POWER"));
        // Equal XML text for the saved and the reloaded database shows that the round trip loses
        // nothing the asserts above do not check.
        Assert.Equal(GenericXmlSerializer<AVDeviceDB>.ToString(db), GenericXmlSerializer<AVDeviceDB>.ToString(back));
      } finally {
        File.Delete(file);
      }
    }

    [Fact]
    public void SingleDeviceFileIsRecognised() {
      string file = TempFile();
      try {
        GenericXmlSerializer<AVDevice>.ToFile(MakeDb().GetAVDevice("TV"), file);
        var result = Serializer.AvDeviceDbFromXmlFile(file);
        // A file that holds one AVDevice is not taken as a database; the result names the root
        // type it found instead.
        Assert.False(result.Successful);
        Assert.Equal("AVDevice", result.EncounteredType);
      } finally {
        File.Delete(file);
      }
    }

    [Fact]
    public void DecoderNamesDeviceAndSignalOrSaysUnknown() {
      var db = MakeDb();
      var log = new StringWriter();
      db.DecoderLogOutput = log;
      db.DecoderLogEnabled = true;
      db.CreateDecoder();
      // As an RC detector gives it: bursts 0.12 ms longer, spaces shorter.
      var captured = Sig("in", new[] { 9.12, 4.38, 0.68, 1.57 }, 0, 1, 2, 3, 2, 3, 2);
      SignalKey key = db.DecodeSignal(captured);
      Assert.Equal("Amp", key.Device.Name);
      Assert.Equal("VOLUP", key.Signal.Name);
      Assert.Equal("Amp: VOLUP", key.ToString());
      // Beyond the Amp's own RC correction of 0.1 ms plus 10%.
      captured.Lengths = new[] { 9.12, 4.38, 0.68, 1.40 };
      // 1.69 − 1.40 = 0.29 ms is more than 0.269 ms, so no device matches.
      Assert.Equal(SignalKey.Status.UNKNOWN, db.DecodeSignal(captured).KeyStatus);
      // Five bytes are a prefix of MUTE and VOLUP but not a whole signal, and a prefix does not
      // match.
      Assert.Equal(SignalKey.Status.UNKNOWN, db.DecodeSignal(Sig("in", Nec, 0, 1, 2, 3, 2)).KeyStatus);
      Assert.Equal("TV: POWER", db.DecodeSignal(Sig("in", Nec, 0, 1, 2, 2, 2, 3, 2)).ToString());
      Assert.Equal("TV: CH+", db.DecodeSignal(Sig("in", Nec, 0, 1, 2, 3, 2, 3, 2, 2, 2)).ToString());
      // These five bytes are the key-up part of VOLDOWN, so the match is reported as a release,
      // although POWER begins with the same bytes.
      Assert.Equal("Amp: VOLDOWN (release)", db.DecodeSignal(Sig("in", Nec, 0, 1, 2, 2, 2)).ToString());
      var lines = log.ToString().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
      // Each of the six DecodeSignal calls above writes one log line; the second call is the one
      // the decoder could not match.
      Assert.Equal(6, lines.Length);
      Assert.EndsWith("Unknown", lines[1].TrimEnd());
    }

    [Fact]
    public void CreateDecoderBuildsTheDecoderTheDeviceNames() {
      // RCMM: header, then burst and space pairs whose sums (0.445..0.945 ms) carry two bits each.
      double[] rcmm = { 0.417, 0.278, 0.167, 0.278, 0.444, 0.611, 0.778 };
      var dev = new AVDevice("Box", AVDevice.AVDeviceType.SETTOPBOX) { DecoderClass = "RCMMDecoder" };
      dev.AddSignal(Sig("OK", rcmm, 0, 1, 2, 3, 2, 4, 2, 5, 2, 6, 2), false);
      var db = new AVDeviceDB();
      db.AddAVDevice(dev);
      db.CreateDecoder();
      // The RCMM decoder skips the header, which the default decoder would not.
      var captured = Sig("in", new[] { 1.0, 0.278, 0.167, 0.278, 0.444, 0.611, 0.778 }, 0, 1, 2, 3, 2, 4, 2, 5, 2, 6, 2);
      Assert.Equal("Box: OK", db.DecodeSignal(captured).ToString());

      dev.DecoderClass = "NoSuchDecoder";
      // Throws requires the exact type, so an unknown class name must give a plain Exception, not
      // a subclass.
      Assert.Throws<Exception>(() => db.CreateDecoder());
    }

    [Fact]
    public void NamesStayUnique() {
      var db = MakeDb();
      var tv = db.GetAVDevice("TV");
      Assert.Throws<ArgumentException>(() => db.AddAVDevice(new AVDevice("TV", AVDevice.AVDeviceType.TV)));
      // A name already in use is refused unless replacing is asked for.
      Assert.Throws<ArgumentException>(() => tv.AddSignal(Sig("POWER", Nec), false));
      // Replacing keeps POWER in its first place and swaps in the new signal.
      tv.AddSignal(Sig("POWER", Nec, 0), true);
      Assert.Equal(new[] { "POWER", "MUTE", "CH+" }, tv.GetSignalNames());
      Assert.Equal(new byte[] { 0 }, ((ModulatedSignal) tv.GetSignal("POWER")).MainSignal);

      // The first suggested name is "New Device", the one removed below; once it is taken, the
      // suggestion gains the number 2.
      db.AddAVDevice(new AVDevice { Name = AVDeviceDB.GetNewUniqueDeviceName(db) });
      Assert.Equal("New Device 2", AVDeviceDB.GetNewUniqueDeviceName(db));
      tv.AddSignal(Sig(AVDevice.GetNewUniqueSignalName(tv), Nec), false);
      Assert.Equal("New Signal 2", AVDevice.GetNewUniqueSignalName(tv));
      db.RemoveAVDevice("New Device");
      db.RemoveAVDevice(tv);
      Assert.Equal(new[] { "Amp" }, db.GetAVDeviceNames());
    }
  }
}
