/*
 * Holds one entry of the RF4CE pairing table, decodes it from a byte buffer and renders it as
 * readable text. FromData reads fixed offsets that match the 44-byte PairTableEntryStruct layout,
 * so the two must be kept in step.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs {

    public class PairTableEntry {
        public int PairingRef { get; set; }
        public int SourceNetworkAddress { get; set; }
        public int LogicalChannel { get; set; }
        public Address IeeeAddress { get; set; }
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
        /// Offsets: source address 1–2, IEEE address 4–11, PAN id 12–13, network address 14–15, key
        /// 18–33, vendor 34–35, device types 36–38, frame counter 39–42 and profile discs 43. Data
        /// needs at least 44 bytes, or a read throws.
        /// </summary>
        public static PairTableEntry FromData(byte[] data) {
            return new PairTableEntry {
                PairingRef = data[0],
                SourceNetworkAddress = BitConverter.ToUInt16(data, 1),
                LogicalChannel = data[3],
                IeeeAddress = new Address(data.Skip(4).Take(8)),
                PanId = BitConverter.ToUInt16(data, 12),
                NetworkAddress = BitConverter.ToUInt16(data, 14),
                RecCapabilities = data[16],
                SecurityKeyValid = data[17],
                SecurityKey = data.Skip(18).Take(16).ToArray(),
                VendorIdentifier = BitConverter.ToUInt16(data, 34),
                DeviceTypeList = data.Skip(36).Take(3).ToArray(),
                RecFrameCounter = (int)BitConverter.ToUInt32(data, 39),
                ProfileDiscs = data.Skip(43).Take(1).ToArray()
            };
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct PairTableEntryStruct {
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
            public uint recFrameCounter;
            public fixed byte profileDiscs[1];
        }

        /// <summary>
        /// The addresses and PAN id print in hex. The list fields are joined with a comma and
        /// space, so the device types {1, 2, 3} print as 1, 2, 3, and each profile disc byte prints
        /// in hex.
        /// </summary>
        public override string ToString() {
            return $"Pair Table Entry: \n" +
                   $"\tPairing Ref: {PairingRef}\n" +
                   $"\tSourceNetworkAddress: 0x{SourceNetworkAddress:X}\n" +
                   $"\tLogicalChannel: {LogicalChannel}\n" +
                   $"\tIEEE Address: {IeeeAddress}\n" +
                   $"\tPan ID: 0x{PanId:X}\n" +
                   $"\tNetwork Address: 0x{NetworkAddress:X}\n" +
                   $"\tRec Capabilities: {RecCapabilities}\n" +
                   $"\tSecurity Key Valid: {SecurityKeyValid}\n" +
                   $"\tSecurity Key: {TIRF4CE.ByteArrayToString(SecurityKey)}\n" +
                   $"\tVendor Identifier: {VendorIdentifier}\n" +
                   $"\tDevice Type List: {DeviceTypeList.Select(b => b.ToString()).Aggregate((current, next) => current + ", " + next)}\n" + 
                   $"\tReceived Frame Counter: {RecFrameCounter}\n" +
                   $"\tProfile Discs: {ProfileDiscs.Select(b => b.ToString("X")).Aggregate((current, next) => current + ", " + next)}\n";
        }
    }
}
