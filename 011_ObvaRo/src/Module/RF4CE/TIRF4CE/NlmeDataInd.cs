/*
 * Holds the fields of an RF4CE data indication as ints, with the payload kept separately in Nsdu.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
    public class NlmeDataInd
    {
        /// <summary>
        /// Pack = 1 lays the fields out in declaration order with no padding, seven bytes in all,
        /// so the struct matches a packed byte buffer field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeDiscoveredEventStruct
        {
            public byte pairingRef;
            public byte profileId;
            public ushort vendorId;
            public byte nsduLength;
            public byte rxLinkQuality;
            public byte rxFlags;
        }

        public int PairingRef
        {
            get; set;
        }
        public int ProfileId
        {
            get; set;
        }
        public int VendorId
        {
            get; set;
        }
        public int NsduLength
        {
            get; set;
        }
        public int RxLinkQuality
        {
            get; set;
        }
        public int RxFlags
        {
            get; set;
        }
        public byte[] Nsdu
        {
            get; set;
        }
    }
}
