/*
 * Exception for a USB device that has been unplugged; it carries no message.
 */
using System;

namespace ObvaRo.Usb
{
    public class UsbDeviceUnpluggedException : Exception
    {
        public UsbDeviceUnpluggedException()
        {
        }
    }
}
