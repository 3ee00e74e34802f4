/*
 * Packs a user-string flag, a device type count and a profile count into one byte and unpacks them
 * again. XML serialization skips ByteValue and uses the three properties instead.
 */
using System.Xml.Serialization;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class ApplicationCapabilities {
    [XmlIgnore]
    public byte ByteValue {
      // Bit 0 holds the flag, bits 1–2 the device type count and bits 4–6 the profile count. For
      // example, true, 2 and 3 give 1 + 4 + 48 = 53. The setter therefore yields counts of 0–3 and
      // 0–7.
      get { return (byte) ((UserStringSpecified ? 1 : 0) + (NumSupportedDeviceTypes << 1) + (NumSupportedProfiles << 4)); }
      set {
        UserStringSpecified = (value & 1) == 1;
        NumSupportedDeviceTypes = (value & 6) >> 1;
        NumSupportedProfiles = (value & 112) >> 4;
      }
    }

    public bool UserStringSpecified { get; set; }

    public int NumSupportedDeviceTypes { get; set; }

    public int NumSupportedProfiles { get; set; }

    public override string ToString() {
      return string.Format("App capabilities: User string={0}, Num device types={1}, Num profiles={2}", UserStringSpecified, NumSupportedDeviceTypes, NumSupportedProfiles);
    }

  }
}
