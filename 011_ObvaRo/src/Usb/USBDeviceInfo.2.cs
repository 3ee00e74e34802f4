namespace ObvaRo.USB {
    /// <summary>
    /// A class to hold information about USB devices.
    /// </summary>
    public class USBDeviceInfo : DeviceInfo {
        public const string GENERIC_EZUSB_NAME = "Generic EZ-USB device.";
        public const string GENERIC_FX1_NAME = "Generic EZ-USB FX1 device.";

        public ushort VendorId { get; protected set; }

        /// <summary>
        /// Default constuctor for the USB device.
        /// </summary>
        public USBDeviceInfo() : base(MicroTypeEnum.EZUSB) {
            Company = "-";
            ProductName = "-";
            // Zero serial and vendor id stand for an unidentified unit; "-" fills the names.
            SerialNumber = 0;
            VendorId = 0;
            ProductDescriptor = new ProductDescriptor();
        }

        /// <summary>
        /// Construct a strongly typed USB device.
        /// </summary>
        /// <param name="company">The name of the company making the device.</param>
        /// <param name="productName">The name of the device product.</param>
        /// <param name="serialNumber">The device serial number.</param>
        /// <param name="vendorId">The device vendor id.</param>
        /// <param name="productId">The device product type (ObvaRo4 or ObvaRo4-II).</param>
        /// <param name="productVersion">The device produt version.</param>
        /// <param name="microType">The type of microprocessor used by the device.</param>
        public USBDeviceInfo(string company, string productName, int serialNumber, ushort vendorId, ProductDescriptor.ProductId productId, System.Version productVersion, DeviceInfo.MicroTypeEnum microType) : base(microType){
            Company = company;
            ProductName = productName;
            SerialNumber = serialNumber;
            VendorId = vendorId;
            ProductDescriptor = new ProductDescriptor(productId, productVersion);
            // Any value other than these three keeps the productName passed in. A major version of
            // 2 marks the USB variant of the first two products.
            switch (productId){
                case ProductDescriptor.ProductId.ObvaRo4:
                    ProductName = productVersion.Major == 2 ? "irNetBox-USB" : "irNetBox";
                    break;
                case ProductDescriptor.ProductId.ObvaRo4_II:
                    ProductName = productVersion.Major == 2 ? "irNetBox-II-USB" : "irNetBox-II";
                    break;
                case ProductDescriptor.ProductId.ObvaRo4_III:
                    ProductName = "irNetBox-III";
                    break;
            }
        }

        /// <summary>
        /// Overides the default ToString. If this is not done, a String
        /// containing the namespace and class is returned.
        /// </summary>
        /// <returns>A string containing product, version and vendor.</returns>
        public override string ToString() {
            // Only an empty name reaches these generic names; the default constructor sets "-",
            // which is not empty, so it never does.
            if (ProductName.Length == 0){
                if (MicroType != MicroTypeEnum.EZUSB){
                    return GENERIC_FX1_NAME;
                }
                return GENERIC_EZUSB_NAME;
            }
            return string.Format("{0} ({1}) from {2}", ProductName, ProductDescriptor.Version, Company);
        }
    }
}
