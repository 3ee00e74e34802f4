/*
 * Holds the RF4CE application capabilities byte as three separate fields, which can be set one by
 * one or packed and unpacked together through ByteValue; ByteValue is left out of XML so only the
 * fields are stored.
 */
using System.Xml.Serialization;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE {
	public class ApplicationCapabilities {
		[XmlIgnore]
		public byte ByteValue {
			// Bit 0 is the user string flag, bits 1-2 the device type count and bits 4-6 the
			// profile count; for example true, 2 and 1 give 1 + 4 + 16 = 0x15.
			get => (byte) ((UserStringSpecified ? 1 : 0) + (NumSupportedDeviceTypes << 1) + (NumSupportedProfiles << 4));
			set {
				UserStringSpecified = (value & 0x01) == 0x01;
				// The device type count is read from two bits (0 to 3) and the profile count from
				// three bits (0 to 7); bits 3 and 7 of the value are dropped.
				NumSupportedDeviceTypes = (value & 0x06) >> 1;
				NumSupportedProfiles = (value & 0x70) >> 4;
			}
		}

		public bool UserStringSpecified { get; set; }

		public int NumSupportedDeviceTypes { get; set; }

		public int NumSupportedProfiles { get; set; }
		
		public override string ToString() {
			return string.Format("App capabilities: User string={0}, Num device types={1}, Num profiles={2}",
				UserStringSpecified, NumSupportedDeviceTypes, NumSupportedProfiles);
		}
		
	}
}
