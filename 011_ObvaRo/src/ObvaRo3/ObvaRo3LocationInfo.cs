using System;
using ObvaRo.ObvaRo3.USB;

namespace ObvaRo.ObvaRo3
{
    /// <summary>
    /// A USB ObvaRo3, known by its serial number and, once found, by its USB device name.
    /// </summary>
    [Serializable]
    public class ObvaRo3LocationInfo : LocationInfo
    {
        private int serialNumber;
        private string deviceName;

        public ObvaRo3LocationInfo()
        {
        }

        public ObvaRo3LocationInfo(int serialNumber) : this(serialNumber, null)
        {
        }

        public ObvaRo3LocationInfo(int serialNumber, string devName)
        {
            this.serialNumber = serialNumber;
            deviceName = devName;
            RRType = ObvaRoType.ObvaRo3_USB;
            LoadState();
        }

        public int SerialNumber
        {
            get => serialNumber;
            set
            {
                serialNumber = value;
                LoadState();
            }
        }

        public int SerialNo => serialNumber;

        public string DeviceName
        {
            get => deviceName;
            set => deviceName = value;
        }

        public override IObvaRo GetObvaRo()
        {
            return deviceName != null ? ObvaRo3USBImpl.GetInstance(deviceName) : ObvaRo3USBImpl.GetInstance(serialNumber);
        }

        public override string GetUniqueKey()
        {
            return serialNumber.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj != null && GetType() == obj.GetType() && ((ObvaRo3LocationInfo)obj).serialNumber == serialNumber;
        }

        public override int GetHashCode()
        {
            return serialNumber;
        }
    }
}
