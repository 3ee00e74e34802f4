/*
 * Describes one target found during discovery. The class carries the values Discover collects and
 * Pair uses. The nested struct gives a 49-byte packed layout of the same fields, with fixed-size
 * inline buffers for the address, strings and lists.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Structs
{
    public class NlmeDiscoveredEvent
    {
        public int Status { get; set; }
        public int LogicalChannel { get; set; }
        public int PanId { get; set; }
        /// <summary>
        /// Takes eight bytes in the packed layout; IeeeAddressStr and Pair format it through
        /// Eui64AddressAsString.
        /// </summary>
        public byte[] IeeeAddress { get; set; }
        public byte NodeCapabilities { get; set; }
        public int VendorId { get; set; }
        public string VendorString { get; set; }
        public byte AppCapabilities { get; set; }
        public string UserString { get; set; }
        public byte[] DeviceTypeList { get; set; }
        public byte[] ProfileIdList { get; set; }
        public int DiscoveryRequestLqi { get; set; }

        public string IeeeAddressStr
        {
            get { return TIRF4CE.Eui64AddressAsString(IeeeAddress); }
        }

        /// <summary>
        /// Multi-line summary written by the discovery trace in RF4CEProfile; it prints only some
        /// of the fields.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                       "Discovery Event Descriptor:\n\tDestAddress: {0}\n\tVendor: {1} - {2}\n\tUser string: {3}\n\tLogical channel: {4}\n\tPanId: {5}\n\tLink Quality: {6}",
                       IeeeAddressStr, VendorId, VendorString, UserString, LogicalChannel, PanId, DiscoveryRequestLqi);
        }

        #region Nested type: NlmeDiscoveredEventStruct

        /// <summary>
        /// Pack = 1 removes padding, so offsets follow field sizes directly: panId at 2,
        /// ieeeAddress 4 to 11, vendorId at 13, userString 23 to 37 and discReqLqi at 48, for 49
        /// bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeDiscoveredEventStruct
        {
            public Byte status;
            public Byte logicalChannel;
            public UInt16 panId;

            #region IeeeAddressBuffer

            /// <summary>
            /// Size = 8 reserves eight bytes inline, although only the first byte has a field name.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 8)]
            public struct IeeeAddressBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public IeeeAddressBuffer ieeeAddress;
            public Byte nodeCapabilities;
            public UInt16 vendorId;

            #region VendorStringBuffer

            /// <summary>
            /// Seven bytes reserved inline for the vendor string.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 7)]
            public struct VendorStringBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public VendorStringBuffer vendorString;
            public Byte appCapabilities;

            #region UserStringBuffer

            /// <summary>
            /// Fifteen bytes reserved inline for the user string.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 15)]
            public struct UserStringBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public UserStringBuffer userString;

            #region DeviceTypeListBuffer

            /// <summary>
            /// Three bytes reserved inline for the device type list.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 3)]
            public struct DeviceTypeListBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public DeviceTypeListBuffer deviceTypeList;

            #region ProfileIdListBuffer

            /// <summary>
            /// Seven bytes reserved inline for the profile ID list.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 7)]
            public struct ProfileIdListBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public ProfileIdListBuffer profileIdList;
            public Byte discReqLqi;
        }

        #endregion
    }
}
