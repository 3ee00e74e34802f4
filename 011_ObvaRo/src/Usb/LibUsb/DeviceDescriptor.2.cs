/*
 * Holds a standard USB device descriptor, one public field per entry in the specification's order,
 * with no conversion or validation.
 */
using System;

namespace ObvaRo.USB.LibUsb
{
    public struct DeviceDescriptor
    {
        public byte length;
        public byte descriptorType;
        /// <summary>
        /// Binary-coded decimal: USB 2.0 is stored as 0x0200.
        /// </summary>
        public UInt16 bcdUsb;
        public byte deviceClass;
        public byte deviceSubClass;
        public byte deviceProtocol;
        public byte maxPacketSize0;
        public UInt16 vendorId;
        public UInt16 productId;
        public UInt16 bcdDevice;
        /// <summary>
        /// String descriptor indices; zero means the device provides no such string.
        /// </summary>
        public byte iManufacturer;
        public byte iProduct;
        public byte iSerialNumber;
        public byte numConfigurations;
    }
}
