/*
 * Turns raw byte payloads from the TI RF4CE network layer into typed objects, and defines packed
 * layouts for requests sent to it. Each FromData takes a received byte array and reads its fields
 * in one of two ways: it lays a Pack=1 struct over the start of the array through an unsafe
 * pointer, or it reads fixed offsets directly. It then copies any trailing variable-length bytes
 * into an array. The EventArgs classes wrap a decoded object so that handlers receive it together
 * with a status or completion flag. Both ways read multi-byte integers in host byte order.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn {

    public class NlmeDataInd {
        /// <summary>
        /// Packs to 7 bytes: five single bytes plus one ushort. The payload that FromData copies
        /// therefore starts at offset 7, and changing any field here shifts that offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeDataIndStruct {
            public byte pairingRef;
            public byte profileId;
            public ushort vendorId;
            public byte nsduLength;
            public byte rxLinkQuality;
            public byte rxFlags;
        }

        public int PairingRef { get; set; }
        public int ProfileId { get; set; }
        public int VendorId { get; set; }
        public int NsduLength { get; set; }
        public int RxLinkQuality { get; set; }
        public int RxFlags { get; set; }
        public byte[] Nsdu { get; set; }

        /// <summary>
        /// Requires at least the 7 header bytes, and shorter input throws before the pointer is
        /// taken. Example: a 10-byte array whose byte 4 is 3 gives NsduLength 3 and an Nsdu made of
        /// bytes 7, 8 and 9.
        /// </summary>
        public static unsafe NlmeDataInd FromData(byte[] data) {
            if (data.Length < sizeof(NlmeDataIndStruct)) {
                throw new ArgumentException($"Data indication too short: {data.Length} bytes", nameof(data));
            }
            NlmeDataInd ndi = new NlmeDataInd();
            fixed (byte* ptr = &data[0]) {
                NlmeDataIndStruct* eventPtr = (NlmeDataIndStruct*)ptr;
                ndi.PairingRef = eventPtr->pairingRef;
                ndi.ProfileId = eventPtr->profileId;
                ndi.VendorId = eventPtr->vendorId;
                ndi.NsduLength = eventPtr->nsduLength;
                ndi.RxLinkQuality = eventPtr->rxLinkQuality;
                ndi.RxFlags = eventPtr->rxFlags;
            }
            // Take stops at the end of the array. If nsduLength claims more bytes than arrived,
            // Nsdu is simply shorter than NsduLength.
            ndi.Nsdu = data.Skip(sizeof (NlmeDataIndStruct)).Take(ndi.NsduLength).ToArray();
            return ndi;
        }
    }

    public class NlmeDataEventArgs : EventArgs {
        public NlmeDataInd NlmeData { get; set; }
    }

    public class NlmeDiscoveredEvent {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeDiscoveredEventStruct {
            public byte status;
            public byte logicalChannel;
            public ushort panId;
            public unsafe fixed byte ieeeAddress[8];
            public byte nodeCapabilities;
            public ushort vendorId;
            public unsafe fixed byte vendorString[7];
            public byte appCapabilities;
            public unsafe fixed byte userString[15];
            public unsafe fixed byte deviceTypeList[3];
            public unsafe fixed byte profileIdList[7];
            public byte discReqLqi;
        }

        public int Status { get; set; }
        public int LogicalChannel { get; set; }
        public int PanId { get; set; }
        public Address IeeeAddress { get; set; }
        public byte NodeCapabilities { get; set; }

        public int VendorId { get; set; }
        public string VendorString { get; set; }
        public byte AppCapabilities { get; set; }
        public string UserString { get; set; }
        public byte[] DeviceTypeList { get; set; }
        public byte[] ProfileIdList { get; set; }
        public int DiscoveryRequestLqi { get; set; }

        /// <summary>
        /// Reads fixed offsets, so data needs at least 49 bytes, and a shorter array makes an
        /// indexer, BitConverter or GetString throw. Text fields are fixed-width ASCII padded with
        /// NULs, and TrimEnd drops that padding. For example, a 7-byte vendor field holding ABC
        /// followed by four zero bytes becomes the string ABC.
        /// </summary>
        public static NlmeDiscoveredEvent FromData(byte[] data) {
            return new NlmeDiscoveredEvent {
                Status = data[0],
                LogicalChannel = data[1],
                PanId = BitConverter.ToUInt16(data, 2),
                IeeeAddress = new Address(data.Skip(4).Take(8)),
                NodeCapabilities = data[12],
                VendorId = BitConverter.ToUInt16(data, 13),
                VendorString = Encoding.ASCII.GetString(data, 15, 7).TrimEnd('\0'),
                AppCapabilities = data[22],
                UserString = Encoding.ASCII.GetString(data, 23, 15).TrimEnd('\0'),
                DeviceTypeList = data.Skip(38).Take(3).ToArray(),
                ProfileIdList = data.Skip(41).Take(7).ToArray(),
                DiscoveryRequestLqi = data[48]
            };
        }

        public override string ToString() {
            return "Discovery Event Descriptor:\n" +
                $"\tDestAddress: {IeeeAddress}\n" +
                $"\tVendor: {VendorId} - {VendorString}\n" +
                $"\tUser string: {UserString}\n" +
                $"\tLogical channel: {LogicalChannel}\n" +
                $"\tPanId: {PanId}\n" + 
                $"\tLink Quality: {DiscoveryRequestLqi}";
        }
    }

    public class NlmeDiscoveryEventArgs : EventArgs {
        public NlmeDiscoveredEvent DiscoveryEvent { get; set; }
        public bool DiscoveryComplete { get; set; }
        public RcnStatusReturn.RcnStatusCode Status { get; set; }
    }

    public class NlmeDiscoveryRequest {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct NlmeDiscoveryRequestStruct {
            public ushort destPanId; /* UInt16 */
            public ushort destNetworkAddress; /* UInt16 */
            public byte appCapabilities; /* UInt8 */
            public fixed byte deviceTypeList[3]; /* UInt8 */
            public fixed byte profileIdList[7]; /* UInt8 */
            public byte searchDeviceType; /* UInt8 */
            public byte discProfileIdListSize; /* UInt8 */
            public fixed byte discProfileIdList[7]; /* UInt8 */
            public ushort discDuration;
        };
    }

    public class NlmeGetConfirm {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeGetConfirmStruct {
            public byte status;
            public byte attribute;
            public byte attributeIndex;
            public byte length;
        }

        public int Status { get; set; }
        public RcnApi.RcnNetworkInformationBase Attribute { get; set; }
        public int AttributeIndex { get; set; }
        public byte[] Value { get; set; }

        /// <summary>
        /// Rejects input shorter than the 4-byte header, then copies up to length bytes starting at
        /// offset 4. Example: bytes 00 0A 00 02 11 22 33 give Status 0, AttributeIndex 0 and Value
        /// {0x11, 0x22}, and the trailing 0x33 is ignored.
        /// </summary>
        public static unsafe NlmeGetConfirm FromData(byte[] data) {
            if (data.Length < sizeof(NlmeGetConfirmStruct)) {
                throw new ArgumentException($"Get confirm too short: {data.Length} bytes", nameof(data));
            }
            NlmeGetConfirm confirm = new NlmeGetConfirm();
            int valueLength = 0;
            fixed (byte* ptr = &data[0]) {
                NlmeGetConfirmStruct* confirmPtr = (NlmeGetConfirmStruct*) ptr;
                confirm.Status = confirmPtr->status;
                // The enum cast keeps any byte value, including values with no named member.
                confirm.Attribute = (RcnApi.RcnNetworkInformationBase)confirmPtr->attribute;
                confirm.AttributeIndex = confirmPtr->attributeIndex;
                valueLength = confirmPtr->length;
            }
            confirm.Value = data.Skip(sizeof(NlmeGetConfirmStruct)).Take(valueLength).ToArray();
            return confirm;
        }
    }
    
    public class NlmePairConfirm {

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmePairConfirmStruct {
            public byte status;
            public byte pairingRef;
            public byte nodeCapabilities;
            public ushort vendorId;
            public unsafe fixed byte vendorString[7];
            public byte appCapabilities;
            public unsafe fixed byte userString[15];
            public unsafe fixed byte deviceTypeList[3];
            public unsafe fixed byte profileIdList[7];
        }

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
        /// Needs at least 38 bytes, since a shorter array throws from an indexer or the decoder.
        /// The text fields lose their trailing NUL padding in the same way as in
        /// NlmeDiscoveredEvent.
        /// </summary>
        public static NlmePairConfirm FromData(byte[] data, bool msoProfile) {
            return new NlmePairConfirm {
                Status = data[0],
                PairingRef = data[1],
                NodeCapabilities = data[2],
                VendorId = BitConverter.ToUInt16(data, 3),
                VendorString = Encoding.ASCII.GetString(data, 5, 7).TrimEnd('\0'),
                AppCapabilities = data[12],
                UserString = Encoding.ASCII.GetString(data, 13, 15).TrimEnd('\0'),
                DeviceTypeList = data.Skip(28).Take(3).ToArray(),
                ProfileIdList = data.Skip(31).Take(7).ToArray()
            };
        }

        public override string ToString() {
            return "Pair Confirmation:\n" +
                   $"\tPairing ref: {PairingRef}\n" +
                   $"\tVendor: {VendorId} - {VendorString}\n" +
                   $"\tUser string: {UserString}";
        }
    }

    public class NlmePairConfirmEventArgs : EventArgs {
        public NlmePairConfirm PairConfirm { get; set; }
        public RcnStatusReturn.RcnStatusCode Status { get; set; }
    }

    class NlmePairRequest {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct NlmePairRequestStruct {
            public byte logicalChannel; /* UInt8 */
            public fixed byte destNetworkAddress[8]; /* RcnNwkAddr_t */
            public ushort destPanId; /* UInt16 */
            public byte appCapabilities; /* UInt8 */
            public fixed byte deviceTypeList[3]; /* UInt8 */
            public fixed byte profileIdList[7]; /* UInt8 */
            public byte keyExTransferCount; /* UInt8 */
        };
    }
}
