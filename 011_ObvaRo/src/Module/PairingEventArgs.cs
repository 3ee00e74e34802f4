namespace ObvaRo.Module
{
  using System;
  using ObvaRo.Module.RF4CE.TIRF4CE;
  using ObvaRo.Module.RF4CE.TIRF4CE.Profiles;

  /// <summary>
  /// Raised when the pairing state of a target changes. ModuleSerialNumber tells which connected
  /// module reported the change.
  /// </summary>
  public class PairingEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the type of change that has occured.
    /// </summary>
    public RF4CEProfile.PairStateEnum ParingChange { get; set; }

    /// <summary>
    /// Gets or sets the target information.
    /// </summary>
    public RF4CETargetInfo TargetInfo { get; set; }

    /// <summary>
    /// Gets or sets the module serial number.
    /// </summary>
    public int ModuleSerialNumber { get; set; }
  }
}
