/*
 * Models the RTI configuration table of a TI RF4CE node: startup option, node and application
 * capabilities, supported target and device types, profile list, vendor and user string. The
 * static helpers turn the lists and the raw user string into short readable text, and ToString
 * combines them into a multi-line, tab-indented report.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE {
	public class ConfigTable {
		/// <summary>
		/// No values are given, so these take the byte values 0, 1 and 2 in order.
		/// </summary>
		public enum StartupOptionEnum : byte {
			RestoreState,
			ClearState,
			SetDefaultState
		}

		/// <summary>
		/// Each name carries the RTI_DEVICE_ prefix, which DeviceTypesAsString strips for display;
		/// a byte outside this list prints as its number.
		/// </summary>
		public enum RtiDeviceType : byte {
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

		public StartupOptionEnum StartupOption { get; set; }

		public NodeCapabilities NodeCapabilities { get; set; }

		// The list of device types the attribute value of TARGET_TYPE_IDX
		public List<RtiDeviceType> SupportTargetTypes { get; set; }

		// The application capabilities
		public ApplicationCapabilities ApplicationCapabilities { get; set; }

		// The list of device types the attribute value of DEVICE_TYPE_IDX
		public List<RtiDeviceType> DeviceTypes { get; set; }

		// The list of profile ids the attribute value of PROFILE_LIST_IDX
		public List<TIRF4CE.RtiProfileId> ProfileList { get; set; }

		public int VendorId { get; set; }

		public string VendorName { get; set; }

		public byte[] UserString { get; set; }

		/// <summary>
		/// Null or empty input returns an empty string, which also stops Aggregate from throwing on
		/// an empty sequence; otherwise the prefix is removed and the names are joined with ", ",
		/// so TELEVISION then SET_TOP_BOX gives "TELEVISION, SET_TOP_BOX".
		/// </summary>
		public static string DeviceTypesAsString(IList<RtiDeviceType> deviceTypes) {
			if (deviceTypes == null || deviceTypes.Count == 0) {
				return "";
			}
			return deviceTypes.Select(t => t.ToString().Replace("RTI_DEVICE_", "")).Aggregate((current, next) => current + ", " + next);
		}

		/// <summary>
		/// Same rules as DeviceTypesAsString, but it strips the RTI_PROFILE_ prefix from each
		/// profile name.
		/// </summary>
		public static string ProfileListAsString(IList<TIRF4CE.RtiProfileId> profileList) {
			if (profileList == null || profileList.Count == 0) {
				return "";
			}
			return profileList.Select(t => t.ToString().Replace("RTI_PROFILE_", "")).Aggregate((current, next) => current + ", " + next);
		}
		
		/// <summary>
		/// The bytes are decoded as ASCII and trailing NUL characters are trimmed, so a zero-padded
		/// buffer prints only its text; a null array gives an empty string.
		/// </summary>
		public static string UserStringAsString(byte[] userString) {
			return userString != null ? new ASCIIEncoding().GetString(userString).TrimEnd('\0') : "";
		}

		/// <summary>
		/// A null capabilities object or a null list prints as empty instead of throwing, because
		/// interpolation renders null as empty and the helpers handle null.
		/// </summary>
		public override string ToString() {
			return $"RTI CONFIGURATION TABLE: \n" +
			       $"\tStartup Option: {StartupOption}\n" +
			       $"\t{NodeCapabilities}\n" +
			       $"\tTarget Types: {DeviceTypesAsString(SupportTargetTypes)}\n" +
			       $"\t{ApplicationCapabilities}\n" +
			       $"\tDevice Types: {DeviceTypesAsString(DeviceTypes)}\n" +
			       $"\tProfiles: {ProfileListAsString(ProfileList)}\n" +
			       $"\tVendor: {VendorId} - {VendorName}\n" +
			       $"\tUser string: {UserStringAsString(UserString)}\n";
		}
	}
}
