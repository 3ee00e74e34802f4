/*
 * Carries a pair confirmation as decoded values plus a nested struct giving the 38-byte packed
 * layout of the same fields. That struct holds inline buffers for the vendor string, user string,
 * device type list and profile ID list.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Structs
{
    public class NlmePairConfirm
    {
        public int Status { get; set; }
        public int PairingRef { get; set; }
        public byte NodeCapabilities { get; set; }
        public int VendorId { get; set; }
        public string VendorString { get; set; }
        public byte AppCapabilities { get; set; }
        public string UserString { get; set; }
        public byte[] DeviceTypeList { get; set; }
        public byte[] ProfileIdList { get; set; }

        /// <summary>
        /// Prints only the pairing reference, the vendor ID and string, and the user string.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Pair Confirmation:\n\tPairing ref: {0}\n\tVendor: {1} - {2}\n\tUser string: {3}",
                                 PairingRef, VendorId, VendorString, UserString);
        }

        #region Nested type: NlmePairConfirmStruct

        /// <summary>
        /// Pack = 1 removes padding: vendorId at offsets 3 and 4, vendorString 5 to 11,
        /// appCapabilities at 12, userString 13 to 27, deviceTypeList 28 to 30 and profileIdList 31
        /// to 37, for 38 bytes in all.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmePairConfirmStruct
        {
            public Byte status;
            public Byte pairingRef;
            public Byte nodeCapabilities;
            public UInt16 vendorId;

            #region VendorStringBuffer

            /// <summary>
            /// Seven bytes reserved inline; only the first byte has a field name.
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
        }

        #endregion
    }
}
