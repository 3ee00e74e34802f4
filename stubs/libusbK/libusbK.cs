// Stand-in for the libusbK .NET wrapper (the libusbK SDK's C# layer over libusbK.dll), which is not served here.
// Only the members 011 calls; it reaches no driver and finds no USB device, and no hot-plug event ever comes.
// Its flags are those of 011_ObvaRo/src/libusbK/AllKEnums.cs, built into this project.
using System;
using System.Runtime.InteropServices;

namespace libusbK
{
    /// <summary>
    /// The flags and the pattern match are ignored here, whereas the libusbK LstK uses them to
    /// choose which devices it lists.
    /// </summary>
    public enum USB_DESCRIPTOR_TYPE : byte { DEVICE = 1, STRING = 3 }

    public struct KLST_PATTERN_MATCH
    {
        public string DeviceID;
    }

    public struct KLST_DEVINFO_HANDLE
    {
        public string DeviceID { get; set; }
        public string SerialNumber { get; set; }
    }

    public struct KHOT_HANDLE
    {
    }

    public delegate void KHOT_PLUG_CB(KHOT_HANDLE hotHandle, KLST_DEVINFO_HANDLE deviceInfo, KLST_SYNC_FLAG plugType);

    public struct KHOT_PARAMS
    {
        public KHOT_FLAG Flags;
        public KHOT_PLUG_CB OnHotPlug;
        public KLST_PATTERN_MATCH PatternMatch;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DEVICE_DESCRIPTOR
    {
        public byte bLength, bDescriptorType;
        public ushort bcdUSB;
        public byte bDeviceClass, bDeviceSubClass, bDeviceProtocol, bMaxPacketSize0;
        public ushort idVendor, idProduct, bcdDevice;
        public byte iManufacturer, iProduct, iSerialNumber, bNumConfigurations;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct USB_STRING_DESCRIPTOR
    {
        public byte bLength, bDescriptorType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string bString;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WINUSB_SETUP_PACKET
    {
        public byte RequestType, Request;
        public ushort Value, Index, Length;
    }

    /// <summary>
    /// The device list: always empty.
    /// </summary>
    public class LstK
    {
        public LstK(KLST_FLAG flags, ref KLST_PATTERN_MATCH patternMatch)
        {
        }

        public bool MoveNext(out KLST_DEVINFO_HANDLE deviceInfo)
        {
            deviceInfo = default;
            return false;
        }

        public void Free()
        {
        }
    }

    public class HotK
    {
        /// <summary>
        /// The parameters are dropped, so OnHotPlug is never stored or called, whereas the libusbK
        /// HotK registers it for the arrival and removal of matching devices.
        /// </summary>
        public HotK(ref KHOT_PARAMS initParams)
        {
        }

        public void Free()
        {
        }
    }

    /// <summary>
    /// A device handle. As no device is ever listed, none is opened; every transfer fails.
    /// </summary>
    public class UsbK : IDisposable
    {
        public UsbK(KLST_DEVINFO_HANDLE deviceInfo)
        {
            throw new InvalidOperationException("No USB device (libusbK stand-in).");
        }

        public bool GetDescriptor(byte descriptorType, byte index, int languageId, IntPtr buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            return false;
        }

        public bool GetDescriptor(byte descriptorType, byte index, int languageId, byte[] buffer, int bufferLength, out int lengthTransferred)
        {
            lengthTransferred = 0;
            return false;
        }

        public bool ClaimInterface(byte numberOrIndex, bool isIndex) => false;
        public bool ReleaseInterface(byte numberOrIndex, bool isIndex) => false;

        public bool ControlTransfer(WINUSB_SETUP_PACKET setupPacket, IntPtr buffer, int bufferLength, out int lengthTransferred, IntPtr overlapped)
        {
            lengthTransferred = 0;
            return false;
        }

        public bool WritePipe(byte pipeId, IntPtr buffer, int bufferLength, out int lengthTransferred, IntPtr overlapped)
        {
            lengthTransferred = 0;
            return false;
        }

        public bool ReadPipe(byte pipeId, IntPtr buffer, int bufferLength, out int lengthTransferred, IntPtr overlapped)
        {
            lengthTransferred = 0;
            return false;
        }

        public bool ResetPipe(byte pipeId) => false;
        public bool AbortPipe(byte pipeId) => false;
        public bool ResetDevice() => false;

        public bool Free() => true;

        public void Dispose()
        {
        }
    }
}
