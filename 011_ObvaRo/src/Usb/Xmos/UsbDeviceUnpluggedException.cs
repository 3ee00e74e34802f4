/*
 * Exception type that carries no message or data of its own.
 */
using System;

namespace ObvaRo.USB.Xmos
{
    public class UsbDeviceUnpluggedException : Exception
    {
        public UsbDeviceUnpluggedException()
        {
        }
    }
}
