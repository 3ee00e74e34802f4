/*
 * Holds the details of an RF4CE discovery event. It pairs a packed native layout with managed
 * properties that widen numbers to int and carry the fixed arrays as byte arrays and strings.
 * IeeeAddressStr and ToString format the event for display.
 */
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
    
    public class NlmeDiscoveredEvent
    {
        /// <summary>
        /// Pack = 1 gives a 49-byte layout with no padding. The fields run: status, channel, a
        /// 2-byte PAN id, an 8-byte IEEE address, capabilities, a 2-byte vendor id, a 7-byte vendor
        /// string, app capabilities, then 15-, 3- and 7-byte arrays and a final LQI byte. The fixed
        /// buffers make the struct unsafe, so the project must allow unsafe code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal unsafe struct NlmeDiscoveredEventStruct
        {
            public byte status;
            public byte logicalChannel;
            public ushort panId;
            public fixed byte ieeeAddress[8];
            public byte nodeCapabilities;
            public ushort vendorId;
            public fixed byte vendorString[7];
            public byte appCapabilities;
            public fixed byte userString[15];
            public fixed byte deviceTypeList[3];
            public fixed byte profileIdList[7];
            public byte discReqLqi;
        }

        public int Status
        {
            get; set;
        }
        public int LogicalChannel
        {
            get; set;
        }
        public int PanId
        {
            get; set;
        }
        public byte[] IeeeAddress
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
        public int DiscoveryRequestLqi
        {
            get; set;
        }

        /// <summary>
        /// Formats IeeeAddress with the shared TIRF4CE.Eui64AddressAsString helper that the other
        /// RF4CE types also use.
        /// </summary>
        public string IeeeAddressStr
        {
            get
            {
                return TIRF4CE.Eui64AddressAsString(IeeeAddress);
            }
        }

        /// <summary>
        /// The multi-line text leaves out Status, the node and app capabilities, and the device
        /// type and profile lists.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Discovery Event Descriptor:\n" +
                                        "\tDestAddress: {0}\n" +
                                        "\tVendor: {1} - {2}\n" +
                                        "\tUser string: {3}\n" +
                                        "\tLogical channel: {4}\n" +
                                        "\tPanId: {5}\n" +
                                        "\tLink Quality: {6}", IeeeAddressStr, VendorId, VendorString, UserString, LogicalChannel, PanId, DiscoveryRequestLqi);
        }
    }
}
