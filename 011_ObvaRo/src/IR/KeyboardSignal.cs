/*
 * Builds one key packet from two modulated signals that each have a single repeat: each signal's
 * main part becomes a press half and its repeat part a release half, and each pair of halves is
 * merged into one toggle signal, which takes this packet's name.
 */
using System;

namespace ObvaRo.IR {
  [System.Runtime.InteropServices.ComVisibleAttribute(false)]
  public class KeyboardSignal : IRPacket
  {
    // Describe the signal set to send for a key press and release
    protected IRPacket pressSignal;
    protected IRPacket releaseSignal;

    public KeyboardSignal() { }

    /// <summary>Construct the signal from an up-down pair of signals</summary>
    public KeyboardSignal(IRPacket initSig1, IRPacket initSig2)
    {
      // Both inputs must be ModulatedSignal instances; any other IRPacket makes these casts throw
      // before anything is built.
      ModulatedSignal sig1 = (ModulatedSignal)initSig1;
      ModulatedSignal sig2 = (ModulatedSignal)initSig2;
      // The check runs before any signal is created, so a rejected pair leaves pressSignal and
      // releaseSignal null.
      if (sig1.NoRepeats != 1 || sig2.NoRepeats != 1) {
        throw new Exception("Both input signals must have a single repeat.");
      }

      // Create signals to send for a down press
      ModulatedSignal pressSig1 = new ModulatedSignal();
      ModulatedSignal pressSig2 = new ModulatedSignal();

      pressSig1.ModulationFreq = sig1.ModulationFreq;
      pressSig2.ModulationFreq = sig2.ModulationFreq;
      pressSig1.Lengths = sig1.Lengths;
      pressSig2.Lengths = sig2.Lengths;
      pressSig1.MainSignal = sig1.MainSignal;
      pressSig2.MainSignal = sig2.MainSignal;

      // Create signals to send for the up signal
      ModulatedSignal releaseSig1 = new ModulatedSignal();
      ModulatedSignal releaseSig2 = new ModulatedSignal();
      releaseSig1.ModulationFreq = sig1.ModulationFreq;
      releaseSig2.ModulationFreq = sig2.ModulationFreq;
      releaseSig1.Lengths = sig1.Lengths;
      releaseSig2.Lengths = sig2.Lengths;
      // The release halves use each input's repeat part as their main part, with the same
      // frequency and lengths as the press halves.
      releaseSig1.MainSignal = sig1.RepeatSignal;
      releaseSig2.MainSignal = sig2.RepeatSignal;

      // Create the toggle signals
      pressSignal = ModulatedSignal.CreateToggleSignal(pressSig1, pressSig2);
      releaseSignal = ModulatedSignal.CreateToggleSignal(releaseSig1, releaseSig2);

      // Set meaningful names
      pressSignal.Name = Name;
      releaseSignal.Name = Name;
    }

    public override string Name
    {
      get { return name; }
      // Renaming also renames both toggle signals, skipping any not yet built, so all three names
      // stay in step.
      set
      {
        name = value;
        if (pressSignal != null) pressSignal.Name = name;
        if (releaseSignal != null) releaseSignal.Name = name;
      }
    }

    public IRPacket PressSignal
    {
      get { return pressSignal; }
      set { pressSignal = value; pressSignal.Name = Name; }
    }

    public IRPacket ReleaseSignal
    {
      get { return releaseSignal; }
      set { releaseSignal = value; releaseSignal.Name = Name; }
    }
  }
}
