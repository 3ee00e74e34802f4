/*
 * Common fields of GAP LE event data. Assigning AddressBytes rebuilds Address from those bytes, so
 * Address is set only through that setter.
 */
namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GapLeEvents
{
    public abstract class GapLeEventData
    {
        private byte[] addressBytes;

        public byte Status { get; set; }

        public byte[] AddressBytes
        {
            get => addressBytes;
            set
            {
                addressBytes = value;
                Address = new Address(addressBytes);
            }
        }

        public Address Address { get; private set; }

        public byte GapLeAddressType { get; set; }
    }
}
