/*
 * Holds a pair confirmation in two forms: a packed struct with a fixed byte layout, and a class of
 * managed properties with a readable summary.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Rcn
{
    public class NlmePairConfirm
    {
        /// <summary>
        /// Pack = 1 removes padding, so vendorId starts at byte offset 3 and the struct totals 38
        /// bytes (1+1+1+2+7+1+15+3+7).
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
        /// Shows only the pairing ref, vendor id and string, and user string, omitting status,
        /// capabilities and both lists; null strings print as empty.
        /// </summary>
        public override string ToString()
        {
            return "Pair Confirmation:\n" + string.Format("\tPairing ref: {0}\n", PairingRef) + string.Format("\tVendor: {0} - {1}\n", VendorId, VendorString) + "\tUser string: " + UserString;
        }
    }
}
