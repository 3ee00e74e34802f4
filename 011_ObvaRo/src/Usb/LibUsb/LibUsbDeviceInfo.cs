/*
 * Describes a device opened through libusb: the descriptor fields go to the UsbDeviceInfo base,
 * while this class keeps the open device handle and assigns GlobalName.
 */
namespace ObvaRo.Usb.LibUsb {
    public class LibUsbDeviceInfo : UsbDeviceInfo, System.IDisposable {

        public LibUsbDeviceInfo(LibUsbDeviceHandle usbDeviceHandle, string company, string productName, int serialNumber,
                                  ushort vendorId, ProductDescriptor.ProductId productId, string instanceId, System.Version productVersion, string globalName):
                   base(company, productName, serialNumber, vendorId, productId, instanceId, productVersion) {
            this.UsbDeviceHandle = usbDeviceHandle;
            this.GlobalName      = globalName;
        }

        public LibUsbDeviceHandle UsbDeviceHandle {
            get;
        }

        public void Dispose() {
            // Disposing the info closes the device handle it holds; a null handle is skipped.
            UsbDeviceHandle?.Dispose();
        }
}
}
