/*
 * Extends RfConfigInfo with an RTI configuration table, profile type names, a profile list and the
 * device type to search for.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class TIRF4CEConfigInfo : RfConfigInfo {
    public ConfigTable RtiConfigTable { get; set; }

    public string ProfileType { get; set; }

    public string DecoratorProfileType { get; set; }

    public List<ProfileEnum> Profiles { get; set; }

    public ConfigTable.RtiDeviceType SearchDeviceType { get; set; }

    /// <summary>
    /// Each member has a distinct bit, so members combine: ZID | ZRC gives 3.
    /// </summary>
    [Flags]
    public enum ProfileEnum {
      ZID = 0x01,
      ZRC = 0x02,
      MSO = 0x04
    }
  }
}
