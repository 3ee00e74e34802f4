/*
 * USB location info for a module adaptor. The constructor sets its type to ModAdaptorUSB and calls
 * LoadState. The device object comes from ModuleAdaptor.GetInstance under a lock on the
 * UsbLocationInfo type. A static table maps serial numbers to device names and is rebuilt from
 * ModuleAdaptor.FindDevices.
 */
namespace ObvaRo.Module
{
    using System.Collections.Generic;
    using System.Linq;
    using Usb;

    public class ModuleAdaptorLocationInfo : UsbLocationInfo
    {
        public ModuleAdaptorLocationInfo(int serialNumber, int deviceNumber, string globalName) : base(serialNumber, deviceNumber, globalName)
        {
            RRType = ObvaRoType.ModAdaptorUSB;
            LoadState();
        }

        /// <summary>
        /// For example, deviceNumber 2 gives "ModAdaptor-2".
        /// </summary>
        public override string DeviceName => $"ModAdaptor-{deviceNumber}";

        public override IObvaRo GetObvaRo()
        {
            // Locking the shared type object serialises GetInstance calls across all instances.
            lock (typeof(UsbLocationInfo))
            {
                return ModuleAdaptor.GetInstance(this);
            }
        }

        protected static IDictionary<int, string> modAdaptorsNameLookup = new Dictionary<int, string>();

        protected static void CreateModAdaptorList()
        {
            // The table is cleared first; if two devices share a serial number, Add throws and the
            // table stays partly filled.
            modAdaptorsNameLookup.Clear();
            foreach (var li in ModuleAdaptor.FindDevices().Cast<ModuleAdaptorLocationInfo>())
            {
                modAdaptorsNameLookup.Add(li.SerialNumber, li.DeviceName);
            }
        }
    }
}
