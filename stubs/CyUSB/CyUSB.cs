// Stand-in for CyUSB.dll, the Cypress USB .NET library over the CyUSB.sys driver, which is not served here.
// Only the members 011 calls; the device list is always empty, so no device is found and none is opened.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CyUSB
{
    public delegate void App_PnP_Callback(IntPtr pnpEvent, IntPtr hRemovedDevice);

    public static class CyConst
    {
        public const byte DEVICES_CYUSB = 0x01;
        public static readonly IntPtr DBT_DEVICEARRIVAL = (IntPtr)0x8000;
        public static readonly IntPtr DBT_DEVICEREMOVECOMPLETE = (IntPtr)0x8004;
    }

    public struct USB_DEVICE_DESCRIPTOR
    {
    }

    public struct USB_CONFIGURATION_DESCRIPTOR
    {
    }

    public struct USB_INTERFACE_DESCRIPTOR
    {
    }

    public class USBDeviceList : IEnumerable<USBDevice>, IDisposable
    {
        private readonly List<USBDevice> devices = new List<USBDevice>();

        /// <summary>
        /// The device mask and the PnP callback are ignored. In CyUSB this constructor fills the
        /// list with the attached devices that match the mask.
        /// </summary>
        public USBDeviceList(byte deviceMask, App_PnP_Callback pnpCallback)
        {
        }

        /// <summary>
        /// Does nothing here; in CyUSB, Add puts a newly arrived device into the list.
        /// </summary>
        public void Add()
        {
        }

        /// <summary>
        /// Does nothing here; in CyUSB, Remove drops the device with this handle from the list.
        /// </summary>
        public void Remove(IntPtr hDevice)
        {
        }

        public IEnumerator<USBDevice> GetEnumerator() => devices.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public abstract class USBDevice
    {
        public ushort VendorID { get; protected set; }
        public ushort ProductID { get; protected set; }
    }

    public abstract class CyUSBDevice : USBDevice
    {
        public IntPtr DeviceHandle { get; protected set; }
        public string SerialNumber { get; protected set; }
        public string Manufacturer { get; protected set; }
        public string Product { get; protected set; }
        public byte USBAddress { get; protected set; }
        public CyControlEndPoint ControlEndPt { get; protected set; }
        public CyBulkEndPoint BulkOutEndPt { get; protected set; }
        public CyUSBEndPoint[] EndPoints { get; protected set; }
        public byte EndPointCount { get; protected set; }
        public abstract void GetDeviceDescriptor(ref USB_DEVICE_DESCRIPTOR descriptor);
        public abstract void GetConfigDescriptor(ref USB_CONFIGURATION_DESCRIPTOR descriptor);
        public abstract void GetIntfcDescriptor(ref USB_INTERFACE_DESCRIPTOR descriptor);
        public abstract bool ReConnect();
    }

    public abstract class CyFX2Device : CyUSBDevice
    {
        public abstract bool Reset(int hold);
    }

    public abstract class CyUSBEndPoint
    {
        public byte Address { get; protected set; }
        public byte Attributes { get; protected set; }
        public byte DscType { get; protected set; }
        public int MaxPktSize { get; protected set; }
        public byte Interval { get; protected set; }
        public uint TimeOut { get; set; }
        public abstract bool XferData(ref byte[] buffer, ref int length);
        public abstract bool Abort();
        public abstract bool Reset();
    }

    public abstract class CyBulkEndPoint : CyUSBEndPoint
    {
    }

    public abstract class CyControlEndPoint : CyUSBEndPoint
    {
        public byte Target { get; set; }
        public byte ReqType { get; set; }
        public byte ReqCode { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }
        public abstract bool Read(ref byte[] buffer, ref int length);
        public abstract bool Write(ref byte[] buffer, ref int length);
    }
}
