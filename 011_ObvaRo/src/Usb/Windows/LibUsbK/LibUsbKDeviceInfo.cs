/*
 * Device info that also holds the open libusbK handle for the device it describes.
 */
using System;

namespace ObvaRo.Usb.Windows.LibUsbK
{
    public class LibUsbKDeviceInfo : UsbDeviceInfo, IDisposable
    {
        public LibUsbKDeviceInfo(libusbK.UsbK usbDevice, string company, string productName, int serialNumber,
            ushort vendorId, ProductDescriptor.ProductId productId, string instanceId, Version productVersion, string globalName) : base(company, productName,
            serialNumber, vendorId, productId, instanceId, productVersion)
        {
            UsbDevice = usbDevice;
            GlobalName = globalName;
        }

        public libusbK.UsbK UsbDevice { get; }

        /// <summary>
        /// Frees and then disposes the held handle; a null handle is skipped.
        /// </summary>
        public void Dispose()
        {
            UsbDevice?.Free();
            UsbDevice?.Dispose();
        }
    }
}
