using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  /// <summary>
  /// This class is a local class representation of the Configuration Table - refer to the TRC Address in the RF4CE Controller API for further information.
  /// </summary>
  public class ConfigTable {
    /// <summary>
    /// Gets or sets the start up option.
    /// </summary>
    public StartupOptionEnum StartupOption { get; set; }

    /// <summary>
    /// Gets or sets the node capabilities.
    /// </summary>
    public NodeCapabilities NodeCapabilities { get; set; }

    /// <summary>
    /// Gets or sets a list of device types that this can pair with.
    /// </summary>
    public List<RtiDeviceType> SupportTargetTypes { get; set; }

    /// <summary>
    /// Gets or sets the application capabilities.
    /// </summary>
    public ApplicationCapabilities ApplicationCapabilities { get; set; }

    /// <summary>
    /// Gets or sets the device types that this supports
    /// </summary>
    public List<RtiDeviceType> DeviceTypes { get; set; }

    /// <summary>
    /// Gets or sets a list of the profiles supported by this unit.
    /// </summary>
    public List<TIRF4CE.RtiProfileId> ProfileList { get; set; }

    /// <summary>
    /// Gets or sets the vendor id.
    /// </summary>
    public int VendorId { get; set; }

    /// <summary>
    /// Gets or sets the vendor name, a summary of what the modules represents.
    /// </summary>
    public string VendorName { get; set; }

    /// <summary>
    /// Gets or sets a byte array of a user defined string - usually a reference string.
    /// </summary>
    public byte[] UserString { get; set; }

    /// <summary>
    /// Joins the type names without their RTI_DEVICE_ prefix, e.g. "TELEVISION, SET_TOP_BOX". Null
    /// or empty gives "", which also keeps Aggregate from throwing on an empty list.
    /// </summary>
    public static string DeviceTypesAsString(IList<RtiDeviceType> deviceTypes) {
      return deviceTypes == null || deviceTypes.Count == 0 ? "" : deviceTypes.Select(t => t.ToString().Replace("RTI_DEVICE_", "")).Aggregate((current, next) => current + ", " + next);
    }

    /// <summary>
    /// Same joining rule as device types, with the RTI_PROFILE_ prefix removed; null or empty gives
    /// "".
    /// </summary>
    public static string ProfileListAsString(IList<TIRF4CE.RtiProfileId> profileList) {
      return profileList == null || profileList.Count == 0 ? "" : profileList.Select(t => t.ToString().Replace("RTI_PROFILE_", "")).Aggregate((current, next) => current + ", " + next);
    }

    /// <summary>
    /// Decodes as ASCII and trims trailing NUL padding only, so a fixed-size buffer prints as its
    /// text. Null gives "".
    /// </summary>
    public static string UserStringAsString(byte[] userString) {
      return userString == null ? "" : new ASCIIEncoding().GetString(userString).TrimEnd((char) 0x00);
    }

    /// <summary>
    /// Multi-line dump for tracing; each list goes through the helpers, so null lists print empty.
    /// </summary>
    public override string ToString() {
      return string.Format("RTI CONFIGURATION TABLE: \n\tStartup Option: {0}\n\t{1}\n\tTarget Types: {2}\n\t{3}\n\tDevice Types: {4}\n\tProfiles: {5}\n\tVendor: {6} - {7}\n\tUser string: {8}\n", StartupOption, NodeCapabilities, DeviceTypesAsString(SupportTargetTypes), ApplicationCapabilities, DeviceTypesAsString(DeviceTypes), ProfileListAsString(ProfileList), VendorId, VendorName, UserStringAsString(UserString));
    }

    /// <summary>
    /// Byte-sized so a value maps to one byte; names carry the RTI_DEVICE_ prefix that the string
    /// helpers strip.
    /// </summary>
    public enum RtiDeviceType : byte {
      //From RF4CE API
      UNKNOWN = 0x00,

      RTI_DEVICE_REMOTE_CONTROL = 0x01,
      RTI_DEVICE_TELEVISION = 0x02,
      RTI_DEVICE_PROJECTOR = 0x03,
      RTI_DEVICE_PLAYER = 0x04,
      RTI_DEVICE_RECORDER = 0x05,
      RTI_DEVICE_VIDEO_PLAYER_RECORDER = 0x06,
      RTI_DEVICE_AUDIO_PLAYER_RECORDER = 0x07,
      RTI_DEVICE_AUDIO_VIDEO_RECORDER = 0x08,
      RTI_DEVICE_SET_TOP_BOX = 0x09,
      RTI_DEVICE_HOME_THEATER_SYSTEM = 0x0A,
      RTI_DEVICE_MEDIA_CENTER_PC = 0x0B,
      RTI_DEVICE_GAME_CONSOLE = 0x0C,
      RTI_DEVICE_SATELLITE_RADIO_RECEIVER = 0x0D,
      RTI_DEVICE_IR_EXTENDER = 0x0E,
      RTI_DEVICE_MONITOR = 0x0F,
      RTI_DEVICE_GENERIC = 0xFE,
      RTI_DEVICE_TYPE_WILDCARD = 0xFF
    }

    /// <summary>
    /// This enum defines how RTI should be started up and is used the in EEPROM struct.
    /// </summary>
    public enum StartupOptionEnum : byte {
      /// <summary>
      /// Byte values stored in the startup option field.
      /// </summary>
      RestoreState = 0x00,
      ClearState = 0x01,
      SetDefaultState = 0x02
    }
  }
}
