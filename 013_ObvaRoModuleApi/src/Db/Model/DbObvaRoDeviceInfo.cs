/*
 * Stored record of a device that can host modules, with value equality over all ten properties.
 * ToString writes one line per property except Description and casts the int type to
 * LocationInfo.ObvaRoType for display. Equals and GetHashCode read the same fields, so records
 * with equal values hash alike and can serve as dictionary or set keys.
 */
namespace ObvaRo.ModuleApi.Db.Model
{
    public class DbObvaRoDeviceInfo
    {
        public string UniqueKey { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Stored as an int and cast to LocationInfo.ObvaRoType only for display.
        /// </summary>
        public int ObvaRoType { get; set; }
        public string IpAddress { get; set; }
        public bool IsModuleHost { get; set; }
        public DbUtil.OnlineStatusEnum OnlineStatus { get; set; }

        /// <summary>
        /// Description is left out of this text, though Equals compares it.
        /// </summary>
        public override string ToString()
        {
            LocationInfo.ObvaRoType obvaRoType = (LocationInfo.ObvaRoType)ObvaRoType;
            return
                "ObvaRoDevice:\n" +
                "\tKey=" + UniqueKey + "\n" +
                "\tName=" + Name + "\n" +
                string.Format("\tSerialNumber={0}\n", SerialNumber) +
                string.Format("\tObvaRoType={0}\n", obvaRoType) +
                "\tFirmware=" + FirmwareVersion + "\n" +
                "\tProduct Name=" + ProductName + "\n" +
                string.Format("\tIsModuleHost={0}\n", IsModuleHost) +
                "\tIpAddress=" + IpAddress + "\n" +
                string.Format("\tOnline={0}\n", OnlineStatus);
        }
        
        /// <summary>
        /// Compares every property; static string.Equals is ordinal and treats two nulls as equal.
        /// The argument must be non-null, which the object overload ensures before calling.
        /// </summary>
        protected bool Equals(DbObvaRoDeviceInfo other)
        {
            return string.Equals(UniqueKey, other.UniqueKey) && string.Equals(Name, other.Name) && string.Equals(Description, other.Description) && SerialNumber == other.SerialNumber && string.Equals(FirmwareVersion, other.FirmwareVersion) && string.Equals(ProductName, other.ProductName) && ObvaRoType == other.ObvaRoType && string.Equals(IpAddress, other.IpAddress) && IsModuleHost == other.IsModuleHost && OnlineStatus == other.OnlineStatus;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The is test also accepts subclasses, so a derived instance with the same values
            // compares equal.
            if (!(obj is DbObvaRoDeviceInfo)) return false;
            return Equals((DbObvaRoDeviceInfo) obj);
        }

        public override int GetHashCode()
        {
            // Folds each field into the running value by multiplying by 397 and XOR-ing the next
            // field in. Unchecked lets the multiplication wrap instead of throwing under checked
            // builds. A null string contributes 0, and the enum contributes its integer value.
            unchecked
            {
                int hashCode = (UniqueKey != null ? UniqueKey.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Description != null ? Description.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ SerialNumber;
                hashCode = (hashCode*397) ^ (FirmwareVersion != null ? FirmwareVersion.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (ProductName != null ? ProductName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ ObvaRoType;
                hashCode = (hashCode*397) ^ (IpAddress != null ? IpAddress.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ IsModuleHost.GetHashCode();
                hashCode = (hashCode*397) ^ (int) OnlineStatus;
                return hashCode;
            }
        }
    }
}
