/*
 * Location of one USB device given by its serial number and the device number assigned when
 * devices were listed. The serial number is the unique key, and setting it calls LoadState.
 */
namespace ObvaRo.USB.Xmos
{
    // Base class of USB device location.
    public abstract class XmosUsbLocationInfo : UsbLocationInfo
    {
        protected int serialNumber;

        protected int deviceNumber;

        protected string globalName;

        protected XmosUsbLocationInfo(int serialNumber, int deviceNumber)
        {
            this.serialNumber = serialNumber;
            this.deviceNumber = deviceNumber;
        }

        protected XmosUsbLocationInfo() { }

        /// <summary>
        /// The key is the serial number as decimal text; 1234 gives "1234".
        /// </summary>
        public override string GetUniqueKey() => serialNumber.ToString();

        public int SerialNumber {
            get => serialNumber;
            set {
                serialNumber = value;
                // LoadState runs after every assignment, even when the value has not changed.
                LoadState();
            }
        }

        /// <summary>
        /// Assigned per product when devices are listed: the first serial seen gets 1.
        /// </summary>
        public int DeviceNumber => deviceNumber;
    }
}
