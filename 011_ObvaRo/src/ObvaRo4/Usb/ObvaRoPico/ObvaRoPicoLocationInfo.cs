/*
 * A USB location entry for a Pico-type device: the public constructor tags it as ObvaRoPico and
 * calls LoadState, and GetObvaRo passes this location to the Rp2040 ObvaRoPico.GetInstance lookup.
 */
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Usb;

namespace ObvaRo.ObvaRo4.Usb.ObvaRoPico
{
    public class ObvaRoPicoLocationInfo : ObvaRo.Usb.Rp2040.ObvaRoRp2040UsbLocationInfo
    {
        public ObvaRoPicoLocationInfo(int serialNumber, int deviceNumber, string globalName) : base(serialNumber,
            deviceNumber, globalName)
        {
            RRType = ObvaRoType.ObvaRoPico;
            LoadState();
        }

        private ObvaRoPicoLocationInfo()
        {
        }

        public override string DeviceName => $"ObvaRoPico-{deviceNumber}";

        public override IObvaRo GetObvaRo()
        {
            // Locking on the shared UsbLocationInfo type object serialises this lookup with any
            // other code that locks on the same type object.
            lock (typeof(UsbLocationInfo))
            {
                return Rp2040.ObvaRoPico.GetInstance(this);
            }
        }
    }
}
