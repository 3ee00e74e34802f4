/*
 * Abstract base for RP2040 location records that passes its values to UsbLocationInfo and reports
 * the inherited name field, unchanged, as the initial name.
 */
namespace ObvaRo.Usb.Rp2040 {
    public abstract class ObvaRoRp2040UsbLocationInfo : UsbLocationInfo {
        protected ObvaRoRp2040UsbLocationInfo(int serialNumber, int deviceNumber, string globalName) : 
                base(serialNumber, deviceNumber, globalName) {
        }

        protected ObvaRoRp2040UsbLocationInfo() {
        }

        public override string GetInitName() {
            return name;
        }
    }
}
