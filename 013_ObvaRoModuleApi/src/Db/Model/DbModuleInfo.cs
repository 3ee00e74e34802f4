/*
 * Stored record of one module: serial number, module type held as an int, address, firmware,
 * online status, disconnect timeout, its host device and its pair entries. ToString casts the int
 * to the ModuleType enum and appends each pair entry's own text, so the output nests module, pairs
 * and targets by tab depth. An int with no matching enum member prints as the bare number.
 */
using System.Collections.Generic;
using System.Text;
using ObvaRo.Module;

namespace ObvaRo.ModuleApi.Db.Model
{
    public class DbModuleInfo
    {
        public DbModuleInfo()
        {
            // Starts empty so ToString's loop works for a module with no pairs.
            PairInfo = new List<DbPairInfo>();
        }

        public int SerialNumber { get; set; }
        public int ModuleType { get; set; }
        public string Address { get; set; }
        public string FirmwareVersion { get; set; }
        public DbUtil.OnlineStatusEnum OnlineStatus { get; set; }
        public int DisconnectTimeout { get; set; }

        public DbObvaRoDeviceInfo Host { get; set; }
        public List<DbPairInfo> PairInfo { get; set; }

        public override string ToString()
        {
            ModuleType moduleType = (ModuleType)ModuleType;
            var retval = new StringBuilder();
            retval.Append("\tModule:\n" +
                          string.Format("\t\tSerialNumber={0}\n", SerialNumber) +
                          string.Format("\t\tModuleType={0}\n", moduleType) +
                          "\t\tFirmware=" + FirmwareVersion + "\n" +
                          string.Format("\t\tOnline={0}\n", OnlineStatus));

            foreach (DbPairInfo dbPairInfo in PairInfo)
            {
                retval.Append(dbPairInfo);
            }
            return retval.ToString();
        }

    }
    
  
}
