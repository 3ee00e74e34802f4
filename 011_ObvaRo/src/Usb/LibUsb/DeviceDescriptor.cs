namespace ObvaRo.Usb.LibUsb;

/// <summary>
/// The field widths follow the standard USB device descriptor and sum to 18 bytes:
/// 1+1+2+1+1+1+1+2+2+2+1+1+1+1.
/// </summary>
public struct DeviceDescriptor
{
    public byte length;  //length of this descriptor
    public byte descriptorType;  //should be USB_DESCRIPTOR_TYPE_DEVICE(0x01)
    /// <summary>
    /// bcdUsb and bcdDevice are binary-coded decimal, e.g. 0x0200 for USB 2.0.
    /// </summary>
    public ushort bcdUsb;  //USB version
    public byte deviceClass;  //as assigned by usb.org
    public byte deviceSubClass;  //as assigned by usb.org
    public byte deviceProtocol;  //as assigned by usb.org
    public byte maxPacketSize0;  //endpoint 0 max packet size
    public ushort vendorId;  //vendorID
    public ushort productId;  //productId
    public ushort bcdDevice;  //revisionNumber
    /// <summary>
    /// A string index of 0 means there is no such string.
    /// </summary>
    public byte iManufacturer;  //index of manufacturer string
    public byte iProduct;  //index of product string
    public byte iSerialNumber;  //index of serial number string
    public byte numConfigurations;  //number of configurations
}
