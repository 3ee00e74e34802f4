/*
 * Represents one entry of the module's pairing table. The class holds decoded values and formats
 * them for tracing. The public nested struct fixes the 44-byte packed layout of the same entry,
 * with inline buffers for the IEEE address, the 16-byte security key, the device type list and the
 * profileDiscs byte.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Structs
{
    public class PairTableEntry
    {
        public int PairingRef { get; set; }
        public int SourceNetworkAddress { get; set; }
        public int LogicalChannel { get; set; }
        public byte[] IeeeAddress { get; set; }
        public int PanId { get; set; }
        public int NetworkAddress { get; set; }
        public int RecCapabilities { get; set; }
        public byte SecurityKeyValid { get; set; }
        public byte[] SecurityKey { get; set; }
        public int VendorIdentifier { get; set; }
        public byte[] DeviceTypeList { get; set; }
        public int RecFrameCounter { get; set; }
        public byte[] ProfileDiscs { get; set; }

        /// <summary>
        /// IeeeAddress and SecurityKey are formatted with Eui64AddressAsString. DeviceTypeList is
        /// joined in decimal and ProfileDiscs in hexadecimal; for example, {1, 2} gives "1, 2".
        /// Both arrays must be non-null and non-empty, because Aggregate without a seed throws on
        /// an empty sequence.
        /// </summary>
        public override string ToString()
        {
            return
                string.Format(
                    "Pair Table Entry: \n\tPairing Ref: {0}\n\tSourceNetworkAddress: 0x{1:X}\n\tLogicalChannel: {2}\n\tIEEE Address: {3}\n\tPan ID: 0x{4:X}\n\tNetwork Address: 0x{5:X}\n\tRec Capabilities: {6}\n\tSecurity Key Valid: {7}\n\tSecurity Key: {8}\n\tVendor Identifier: {9}\n\tDevice Type List: {10}\n\tReceived Frame Counter: {11}\n\tProfile Discs: {12}\n",
                    PairingRef, SourceNetworkAddress, LogicalChannel, TIRF4CE.Eui64AddressAsString(IeeeAddress), PanId,
                    NetworkAddress, RecCapabilities, SecurityKeyValid, TIRF4CE.Eui64AddressAsString(SecurityKey),
                    VendorIdentifier, DeviceTypeList.Select(b => b.ToString()).Aggregate((current, next) => current + ", " + next),
                    RecFrameCounter, ProfileDiscs.Select(b => b.ToString("X")).Aggregate((current, next) => current + ", " + next));
        }

        #region Nested type: PairTableEntryStruct

        /// <summary>
        /// Pack = 1 places the two-byte sourceNetworkAddress at offset 1 with no alignment.
        /// ieeeAddress fills 4 to 11, securityKey 18 to 33, vendorIdentifier 34 to 35, devTypeList
        /// 36 to 38, recFrameCounter 39 to 42 and profileDiscs 43.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PairTableEntryStruct
        {
            public Byte pairingRef;
            public UInt16 sourceNetworkAddress;
            public Byte logicalChannel;

            #region IeeeAddressBuffer

            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 8)]
            public struct IeeeAddressBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public IeeeAddressBuffer ieeeAddress;
            public UInt16 panId;
            public UInt16 networkAddress;
            public Byte recCapabilities;
            public Byte securityKeyValid;

            #region SecurityKeyBuffer

            /// <summary>
            /// Sixteen bytes reserved inline for the key; only the first byte has a field name.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 16)]
            public struct SecurityKeyBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public SecurityKeyBuffer securityKey;
            public UInt16 vendorIdentifier;

            #region DeviceTypeListBuffer

            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 3)]
            public struct DeviceTypeListBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public DeviceTypeListBuffer devTypeList;
            /// <summary>
            /// Four unsigned bytes, while the class property that holds this value is an int.
            /// </summary>
            public UInt32 recFrameCounter;

            #region ProfileDiscsBuffer

            /// <summary>
            /// A single byte, so this buffer is no wider than a plain Byte field.
            /// </summary>
            [UnsafeValueType]
            [StructLayout(LayoutKind.Sequential, Size = 1)]
            public struct ProfileDiscsBuffer
            {
                public byte FixedElementField;
            }

            #endregion

            public ProfileDiscsBuffer profileDiscs;
        }

        #endregion
    }
}
