/*
 * Holds what was read from one USB device: company, product name, serial number, vendor id,
 * instance id and a product descriptor built from product id and version. The product id picks the
 * microcontroller type passed to the base class and, for three products, replaces the reported
 * product name with a fixed one chosen by the major version. The parameterless constructor gives
 * placeholder values with the EZUSB type.
 */
using System;
using System.ComponentModel;
using ObvaRo.Util;
using ProductId = ObvaRo.ProductDescriptor.ProductId;

namespace ObvaRo.USB
{
    public class UsbDeviceInfo : DeviceInfo {
        public UsbDeviceInfo() : base(MicroTypeEnum.EZUSB) {
            Company = "-";
            ProductName = "-";
            SerialNumber = 0;
            
            VendorId = 0;
            ProductDescriptor = new ProductDescriptor();
        }

        /// <summary>
        /// Calls GetMicroType before any field is set, so an unlisted product id throws here and no
        /// object is created.
        /// </summary>
        public UsbDeviceInfo(string company, string productName, int serialNumber, ushort vendorId, ProductId productId, string instanceId, Version productVersion) : base(GetMicroType(productId)) {
            Company = company;
            ProductName = productName;
            SerialNumber = serialNumber;

            VendorId = vendorId;
            InstanceId = instanceId;
            ProductDescriptor = new ProductDescriptor(productId, productVersion);
            switch (productId) {
                case ProductId.ObvaRo4:
                    // A major version of 2 selects the "-USB" name, and any other major version
                    // selects the plain name.
                    ProductName = productVersion.Major == 2 ? "irNetBox-USB" : "irNetBox";
                    break;
                case ProductId.ObvaRo4_II:
                    ProductName = productVersion.Major == 2 ? "irNetBox-II-USB" : "irNetBox-II";
                    break;
                case ProductId.ObvaRo4_III:
                    ProductName = "irNetBox-III";
                    break;
            }
        }

        /// <summary>
        /// Maps product ids to microcontroller types and throws InvalidEnumArgumentException for
        /// any id not listed.
        /// </summary>
        public static MicroTypeEnum GetMicroType(ProductId pid) {
            switch (pid) {
                case ProductId.ObvaRo3:
                case ProductId.ObvaRo4:
                case ProductId.UControl_III:
                    return MicroTypeEnum.EZUSB;
                case ProductId.ObvaRo3_II:
                case ProductId.ObvaRo4_II:
                case ProductId.ObvaRo4_III:
                case ProductId.Raw_FX1:
                    return MicroTypeEnum.EZUSB_FX1;
                case ProductId.ModAdaptor:
                    return MicroTypeEnum.XS1U8;
                case ProductId.ObvaRo_X:
                    return MicroTypeEnum.XS1U12_L6;
                default:
                    throw new InvalidEnumArgumentException("Unknown USB device type.");
            }
        }

        public ushort VendorId { get; }
        public string InstanceId { get; }
        public string GlobalName { get; set; }

        public const string GENERIC_EZUSB_NAME = "Generic EZ-USB device.";
        public const string GENERIC_FX1_NAME = "Generic EZ-USB FX1 device.";

        /// <summary>
        /// Used as the vendor id in the Windows device search pattern, where it is formatted as
        /// four hex digits.
        /// </summary>
        public static int OBVARO_VID = 0x112A; // Vendor ID

        public override string ToString()
        {
            // An empty product name falls back to a generic name, and every type other than EZUSB
            // gets the FX1 text.
            return ProductName.Length == 0 ?
                (MicroType == MicroTypeEnum.EZUSB ? GENERIC_EZUSB_NAME : GENERIC_FX1_NAME) :
                $"{ProductName} ({ProductDescriptor.Version}) from {Company}";
        }
    }
}
