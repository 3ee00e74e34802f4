/*
 * Holds one RF4CE pairing table entry. It pairs a packed native layout, declared public, with
 * managed properties that hold widened numbers and byte arrays. ToString prints every field, with
 * addresses in hex and the lists joined with commas.
 */
using System.Linq;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
 
    public class PairTableEntry
    {
        /// <summary>
        /// Pack = 1 gives a 41-byte layout with no padding. An 8-byte IEEE address, a 16-byte
        /// security key, a 3-byte device type list and a 1-byte profile discs buffer sit among
        /// single bytes and the 2-byte addresses, PAN id and vendor id.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct PairTableEntryStruct
        {
            public byte pairingRef;
            public ushort sourceNetworkAddress;
            public byte logicalChannel;
            public fixed byte ieeeAddress[8];
            public ushort panId;
            public ushort networkAddress;
            public byte recCapabilities;
            public byte securityKeyValid;
            public fixed byte securityKey[16];
            public ushort vendorIdentifier;
            public fixed byte devTypeList[3];
            public byte recFrameCounter;
            public fixed byte profileDiscs[1];
        }

        public int PairingRef
        {
            get; set;
        }
        public int SourceNetworkAddress
        {
            get; set;
        }
        public int LogicalChannel
        {
            get; set;
        }
        public byte[] IeeeAddress
        {
            get; set;
        }
        public int PanId
        {
            get; set;
        }
        public int NetworkAddress
        {
            get; set;
        }
        public int RecCapabilities
        {
            get; set;
        }
        public byte SecurityKeyValid
        {
            get; set;
        }
        public byte[] SecurityKey
        {
            get; set;
        }
        public int VendorIdentifier
        {
            get; set;
        }
        public byte[] DeviceTypeList
        {
            get; set;
        }
        public int RecFrameCounter
        {
            get; set;
        }
        public byte[] ProfileDiscs
        {
            get; set;
        }

        /// <summary>
        /// The {n:X} items print uppercase hex without padding, so a PAN id of 0x0ABC shows as
        /// 0xABC. The IEEE address and the security key both go through Eui64AddressAsString.
        /// DeviceTypeList and ProfileDiscs must be non-null and non-empty, because Aggregate
        /// without a seed throws on an empty sequence. {1, 9, 254} prints as "1, 9, 254" in
        /// decimal, while ProfileDiscs {0x0A} prints as "A" in hex.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Pair Table Entry: \n" +
                "\tPairing Ref: {0}\n" +
                "\tSourceNetworkAddress: 0x{1:X}\n" +
                "\tLogicalChannel: {2}\n" +
                "\tIEEE Address: {3}\n" +
                "\tPan ID: 0x{4:X}\n" +
                "\tNetwork Address: 0x{5:X}\n" +
                "\tRec Capabilities: {6}\n" +
                "\tSecurity Key Valid: {7}\n" +
                "\tSecurity Key: {8}\n" +
                "\tVendor Identifier: {9}\n" +
                "\tDevice Type List: {10}\n" +
                "\tReceived Frame Counter: {11}\n" +
                "\tProfile Discs: {12}\n", PairingRef, SourceNetworkAddress, LogicalChannel, TIRF4CE.Eui64AddressAsString(IeeeAddress),
                PanId, NetworkAddress, RecCapabilities, SecurityKeyValid, TIRF4CE.Eui64AddressAsString(SecurityKey), VendorIdentifier,
                DeviceTypeList.Select(b => b.ToString()).Aggregate((current, next) => current + ", " + next),
                RecFrameCounter, ProfileDiscs.Select(b => b.ToString("X")).Aggregate((current, next) => current + ", " + next));
        }
    }
}
