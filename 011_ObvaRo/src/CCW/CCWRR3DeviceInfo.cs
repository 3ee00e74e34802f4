/*
 * Packs USB device details into a flat, sequentially laid out struct of BStr strings and ints so
 * they can cross to COM clients without .NET-specific types. The fields are private, so they are
 * set only through the constructor and read through the Get methods.
 */
using System.Runtime.InteropServices;
using ObvaRo.USB;

namespace ObvaRo.CCW {
    [StructLayout(LayoutKind.Sequential)]
    public struct CCWRR3DeviceInfo {
        [MarshalAs(UnmanagedType.BStr)]
        string company;

        [MarshalAs(UnmanagedType.BStr)]
        string productName;

        /// <summary>
        /// Sequential layout keeps declaration order in the marshalled struct, so reordering these
        /// fields changes what the native side reads.
        /// </summary>
        int vendorID;
        int productID;

        int verMajor;
        int verMinor;

        [MarshalAs(UnmanagedType.BStr)]
        string serialNo;

        public CCWRR3DeviceInfo(USBDeviceInfo usbDevInfo) {
            if (usbDevInfo != null) {
                this.company = usbDevInfo.Company;
                this.productName = usbDevInfo.ProductName;
                this.vendorID = usbDevInfo.VendorID;
                this.productID = usbDevInfo.ProductID;
                this.verMajor = (int)usbDevInfo.ProductVersion.Major;
                this.verMinor = (int)usbDevInfo.ProductVersion.Minor;
                this.serialNo = usbDevInfo.SerialNo;
            } else {
                // A null USB info gives empty strings rather than nulls; a default-constructed
                // struct, which skips this constructor, still has null strings.
                this.company = "";
                this.productName = "";
                this.vendorID = 0;
                this.productID = 0;
                this.verMajor = 0;
                this.verMinor = 0;
                this.serialNo = "";
            }
        }
        public string GetCompany() {
            return this.company;
        }
        public string GetProductName() {
            return this.productName;
        }
        public int GetVendorID() {
            return this.vendorID;
        }
        public int GetProductID() {
            return this.productID;
        }
        public int GetVersionMajor() {
            return this.verMajor;
        }
        public int GetVersionMinor() {
            return this.verMinor;
        }
        public string GetSerialNo() {
            return this.serialNo;
        }
    }
}
