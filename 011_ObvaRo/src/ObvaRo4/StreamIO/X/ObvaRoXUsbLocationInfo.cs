/*
 * Describes an X device on USB by serial number, device number and global name. The public
 * constructor sets the device type and loads saved state. GetObvaRo hands back the shared device
 * object for this location through the device's cache. CreateObvaRoXList rebuilds a static table
 * from serial number to device name using the devices found now.
 */
using System.Collections.Generic;
using System.Linq;
using ObvaRo.Usb;

namespace ObvaRo.ObvaRo4.StreamIO.X
{
    public class ObvaRoXUsbLocationInfo : UsbLocationInfo
    {
        static IDictionary<int, string> obvaRoXNameLookup = new Dictionary<int, string>();

        public ObvaRoXUsbLocationInfo(int serialNumber, int deviceNumber, string globalName)
        : base(serialNumber, deviceNumber, globalName)
        {
            RRType = ObvaRoType.ObvaRoX_USB;
            LoadState();
        }

        private ObvaRoXUsbLocationInfo()
        {
        }

        /// <summary>
        /// For example, device number 3 gives "ObvaRoX-3".
        /// </summary>
        public override string DeviceName => $"ObvaRoX-{deviceNumber}";

        public override IObvaRo GetObvaRo()
        {
            lock (typeof(UsbLocationInfo))
            {
                return ObvaRoXUsbDevice.GetInstance(this);
            }
        }

        protected static void CreateObvaRoXList()
        {
            // Cleared first so that serial numbers left from an earlier scan do not make Add throw
            // on a duplicate key.
            obvaRoXNameLookup.Clear();

            foreach (ObvaRoXUsbLocationInfo devInfo in ObvaRoXUsbDevice.FindDevices().Cast<ObvaRoXUsbLocationInfo>())
            {
                obvaRoXNameLookup.Add(devInfo.SerialNumber, devInfo.DeviceName);
            }
        }
        public override string GetInitName()
        {
            return name;
        }
    }
}
