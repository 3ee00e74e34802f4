using ObvaRo.Usb;

namespace ObvaRo.ObvaRo4.Usb.Rp2040
{
    public class ObvaRoRp2040UsbLocationInfo : UsbLocationInfo
    {
        public ObvaRoRp2040UsbLocationInfo(int serialNumber, int deviceNumber, string globalName) : base(serialNumber,
            deviceNumber, globalName)
        {
            // The type is set before LoadState so that saved state is read for the correct device
            // type.
            RRType = ObvaRoType.ObvaRoPico;
            LoadState();
        }

        private ObvaRoRp2040UsbLocationInfo()
        {
        }

        public override string DeviceName => $"ObvaRoPico-{deviceNumber}";

        public override IObvaRo GetObvaRo()
        {
            // Locks on the shared base type so that two locations cannot create Pico instances at
            // the same time.
            lock (typeof(UsbLocationInfo))
            {
                return ObvaRoPico.GetInstance(this);
            }
        }

        public override string GetInitName()
        {
            return name;
        }
    }
}
