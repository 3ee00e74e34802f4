/*
 * Base for location objects that point at a USB device by serial number and per-product device
 * number; the serial number also serves as the unique key.
 */
namespace ObvaRo.Usb
{
    public abstract class UsbLocationInfo : LocationInfo
    {
        private int serialNumber;
        protected readonly int deviceNumber;

        public abstract string DeviceName { get; }
        public abstract override IObvaRo GetObvaRo();

        protected UsbLocationInfo(int serialNumber, int deviceNumber, string globalName)
        {
            this.serialNumber = serialNumber;
            this.deviceNumber = deviceNumber;
            Name = globalName;
        }

        protected UsbLocationInfo()
        {
        }


        public override string GetUniqueKey()
        {
            return serialNumber.ToString();
        }

        public int SerialNumber
        {
            get => serialNumber;
	        // Setting a serial number calls LoadState, which the constructor does not do.
	        set
	        {
	            serialNumber = value;
	            LoadState();
	        }
        }

        public int DeviceNumber => deviceNumber;
    }
}
