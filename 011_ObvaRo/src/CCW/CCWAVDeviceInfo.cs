using System.Runtime.InteropServices;

namespace ObvaRo.CCW {
    /// <summary>
    /// This struct has been created so that the info does not use any specific .Net types.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CCWAVDeviceInfo {
        /// <summary>
        /// Every string field is marshalled as a BStr for COM clients.
        /// </summary>
        [MarshalAs(UnmanagedType.BStr)]
        public string name;
        [MarshalAs(UnmanagedType.BStr)]
        public string manufacturer;
        [MarshalAs(UnmanagedType.BStr)]
        public string deviceModelNumber;
        [MarshalAs(UnmanagedType.BStr)]
        public string remoteModelNumber;
        public AvDeviceDb.AVDevice.AVDeviceType AVDeviceType;
    }
}
