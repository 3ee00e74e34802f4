/*
 * Identifies a USB ObvaRo3 by serial number, with an optional device name. GetObvaRo looks the
 * device up by that name when one is set, otherwise by serial number. Equality uses only the
 * serial number and the exact runtime type, so infos that differ only in device name are equal.
 */
using System;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.Usb;

namespace ObvaRo.ObvaRo3
{
    /// <summary>
    /// A USB ObvaRo3, known by its serial number and, once found, by its USB device name.
    /// </summary>
    [Serializable]
    public class ObvaRo3LocationInfo : UsbLocationInfo
    {
        private string deviceName;

        public ObvaRo3LocationInfo()
        {
        }

        public ObvaRo3LocationInfo(int serialNumber) : this(serialNumber, null)
        {
        }

        public ObvaRo3LocationInfo(int serialNumber, string devName) : base(serialNumber, 0, null)
        {
            deviceName = devName;
            RRType = ObvaRoType.ObvaRo3_USB;
            LoadState();
        }

        public int SerialNo => SerialNumber;

        public override string DeviceName => deviceName;

        public override IObvaRo GetObvaRo()
        {
            return deviceName != null ? ObvaRo3USBImpl.GetInstance(deviceName) : ObvaRo3USBImpl.GetInstance(SerialNumber);
        }

        public override bool Equals(object obj)
        {
            return obj != null && GetType() == obj.GetType() && ((ObvaRo3LocationInfo)obj).SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            // Equal infos share a serial number, so the serial number itself is a consistent hash.
            return SerialNumber;
        }
    }
}
