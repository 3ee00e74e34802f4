/*
 * Holds an RF4CE pair confirmation. It pairs a packed native layout with managed properties that
 * widen numbers to int and hold the fixed arrays as byte arrays and strings.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
    public class NlmePairConfirm
    {
        /// <summary>
        /// Pack = 1 gives a 38-byte layout with no padding. The 7-, 15-, 3- and 7-byte fixed
        /// buffers follow the order of the properties below and make the struct unsafe.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal unsafe struct NlmePairConfirmStruct
        {
            public byte status;
            public byte pairingRef;
            public byte nodeCapabilities;
            public ushort vendorId;
            public fixed byte vendorString[7];
            public byte appCapabilities;
            public fixed byte userString[15];
            public fixed byte deviceTypeList[3];
            public fixed byte profileIdList[7];
        };

        
        public int Status
        {
            get; set;
        }
        public int PairingRef
        {
            get; set;
        }
        public byte NodeCapabilities
        {
            get; set;
        }
        public int VendorId
        {
            get; set;
        }
        public string VendorString
        {
            get; set;
        }
        public byte AppCapabilities
        {
            get; set;
        }
        public string UserString
        {
            get; set;
        }
        public byte[] DeviceTypeList
        {
            get; set;
        }
        public byte[] ProfileIdList
        {
            get; set;
        }

        /// <summary>
        /// Only the pairing reference, vendor and user string appear; status, capabilities and the
        /// two lists are not printed.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Pair Confirmation:\n" +
                                        "\tPairing ref: {0}\n" +
                                        "\tVendor: {1} - {2}\n" +
                                        "\tUser string: {3}", PairingRef, VendorId, VendorString, UserString);
        }
    }
}
