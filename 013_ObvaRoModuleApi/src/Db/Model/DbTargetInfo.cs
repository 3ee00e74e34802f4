/*
 * Stored record of a remote target reached over Bluetooth or RF4CE. The address is kept as text,
 * and every assignment also parses it into AddressObj so both forms stay in step. Equals compares
 * every field including RSSI, and the hash mixes the concatenated strings with device class, LE
 * address type and connection type.
 */
namespace ObvaRo.ModuleApi.Db.Model
{
    public class DbTargetInfo
    {
        public enum ConnTypeEnum
        {
            Bluetooth = 1,
            RF4CE = 2
        }

        private string address;
        public string Address
        {
            get { return address; }
            set
            {
                address = value;
                // AddressObj has a private setter, so this parse is the only place outside the
                // class's own code that changes it.
                AddressObj = Module.Address.Parse(address);
            }
        }

        public Module.Address AddressObj { get; private set; }

        public string Name { get; set; }
        public string Description { get; set; }
        public int DeviceClass { get; set; }

        public int RSSI { get; set; }
        public ConnTypeEnum ConnType { get; set; }
        public int LEAddressType { get; set; }

        public override string ToString()
        {
            return
                "Target:\n" +
                string.Format("\t\t\t\tConn type={0},\n", ConnType) +
                "\t\t\t\tAddress=" + Address + ",\n" +
                "\t\t\t\tName=" + Name + "\n";
        }

        public override bool Equals(object o)
        {
            DbTargetInfo ti = o as DbTargetInfo;
            if (ti == null)
            {
                return false;
            }
            return Address == ti.Address && Name == ti.Name && Description == ti.Description
                && DeviceClass == ti.DeviceClass && RSSI == ti.RSSI && ConnType == ti.ConnType
                && LEAddressType == ti.LEAddressType;
        }

        public override int GetHashCode()
        {
            // The connection type is shifted four bits before being added to the LE address type;
            // for example, Bluetooth (1) with type 2 gives 16 + 2 = 18.
            return ((Address + Name + Description).GetHashCode() * 37 + DeviceClass) * 37 + (LEAddressType + ((int)ConnType << 4));
        }
    }
}
