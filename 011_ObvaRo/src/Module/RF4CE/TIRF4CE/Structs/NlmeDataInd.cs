/*
 * Holds a received data indication. The properties carry the decoded values including the payload
 * bytes, and the nested struct fixes a packed header of pairing reference, profile ID, vendor ID,
 * length, link quality and flags.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Structs
{
    public class NlmeDataInd
    {
        public int PairingRef { get; set; }
        public int ProfileId { get; set; }
        public int VendorId { get; set; }
        public int NsduLength { get; set; }
        public int RxLinkQuality { get; set; }
        public int RxFlags { get; set; }
        public byte[] Nsdu { get; set; }

        #region Nested type: NlmeDiscoveredEventStruct

        /// <summary>
        /// Pack = 1 leaves no padding: vendorId sits at offset 2 and the struct is 7 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeDiscoveredEventStruct
        {
            public Byte pairingRef;
            public Byte profileId;
            public UInt16 vendorId;
            public Byte nsduLength;
            public Byte rxLinkQuality;
            public Byte rxFlags;
        }

        #endregion
    }
}
