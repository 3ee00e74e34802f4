/*
 * Location of a USB device that also gives a device name.
 */
namespace ObvaRo.USB
{
    public abstract class UsbLocationInfo : LocationInfo
    {
        public abstract string DeviceName { get; }
    }
}
