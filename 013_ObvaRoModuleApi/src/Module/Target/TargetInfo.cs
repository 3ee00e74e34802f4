/*
 * Describes a known target by address, name, description and config name, plus an index that XML
 * serialization skips; ToString prints them as "[Index] Name - Address".
 */
using System.Xml.Serialization;

namespace ObvaRo.ModuleApi.Module.Target {
	public class TargetInfo {

		public Address Address { get; set; }

		public virtual string Name { get; set; }

		public string Description { get; set; }
		
		public string ConfigName { get; set; }
		
		[XmlIgnore]
		public int Index { get; set; }
		
		public override string ToString() {
			return $"[{Index}] {Name} - {Address}";
		}
		
		/// <summary>
		/// Two targets are equal only when all five fields match, Index included. Addresses are
		/// compared with the static object.Equals, so two nulls count as equal and otherwise
		/// Address.Equals compares the bytes.
		/// </summary>
		public override bool Equals(object obj) {
			TargetInfo other = obj as TargetInfo;
			if (other == null)
				return false;
			if (!string.Equals(Name, other.Name))
				return false;
			if (!string.Equals(Description, other.Description))
				return false;
			if (!string.Equals(ConfigName, other.ConfigName))
				return false;
			if (!Equals(Address, other.Address))
				return false;
			if (Index != other.Index)
				return false;
			return true;
		}
	}
}
