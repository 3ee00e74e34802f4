/*
 * Turns the per-attribute results of network-information-base get requests into one readable
 * snapshot of an RF4CE node's settings. Each NlmeGetConfirm carries an attribute id and raw bytes.
 * AddData decodes most attributes into typed properties. The pairing-table attribute must go
 * through AddPairTableEntry instead, which parses one entry per call into a list it creates on
 * first use. NodeCapabilities unpacks a single capability byte into four flag enums and can pack
 * them back. Callers fill the object attribute by attribute, then ToString prints every property
 * and, when entries exist, the pair table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using static ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn.RcnApi;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Structs;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE
{
    /// <summary>
    /// Properties keep their default values (0, false, null) until the matching attribute is passed
    /// to AddData; nothing here records which attributes have actually been received.
    /// </summary>
    public class NetworkInformationBase
    {
        //Attribute Values
        public int ActivePeriod { get; set; }
        public int BaseChannel { get; set; }
        public int DiscoveryLQIThreshold { get; set; }
        public int DiscoveryRepetitionInterval { get; set; }
        public int DutyCycle { get; set; }
        public int FrameCounter { get; set; }
        public bool IndicateDiscoveryRequests { get; set; }
        public bool InPowerSave { get; set; }
        /// <summary>
        /// Filled only by AddPairTableEntry; stays null until its first call.
        /// </summary>
        public IList<PairTableEntry> PairTable { get; set; }
        public int MaxDiscoveryRepititions { get; set; }
        public int MaxFirstAttemptCSMABackoffs { get; set; }
        public int MaxFirstAttemptFrameRetries { get; set; }
        public int MaxReportedNodeDescriptors { get; set; }
        public int ResponseWaitTime { get; set; }
        public int ScanDuration { get; set; }
        public string UserString { get; set; }
        public NodeCapabilities NodeCapabilities { get; set; }
        public int VendorId { get; set; }
        public string VendorString { get; set; }
        public bool NodeStarted { get; set; }  //Provides status on wether the RF4CE node is started (i.e. in a valid network), or not
        /// <summary>
        /// Holds the raw byte array from the confirm as is, with no length check.
        /// </summary>
        public byte[] NodeIeeeAddress { get; set; }
        public int TargetPanId { get; set; }
        public int TargetShortAddress { get; set; }
        public bool AgilityEnabled { get; set; }
        /// <summary>
        /// Stored as a negated byte value; see the transmit-power case in AddData.
        /// </summary>
        public int TransmitPower { get; set; }

        /// <summary>
        /// Decodes one attribute by its id and overwrites the matching property; an id with no case
        /// is ignored without error. Single-byte attributes read Value[0] and multi-byte ones use
        /// BitConverter from offset 0, so Value must hold at least 1, 2 or 4 bytes respectively or
        /// the read throws.
        /// </summary>
        public void AddData(NlmeGetConfirm nibProp)
        {
            switch (nibProp.Attribute)
            {
                case RcnNetworkInformationBase.RCN_NIB_NWK_START:
                    // ToUInt16 follows the host byte order; on a little-endian host the bytes 0xE8
                    // 0x03 give 1000, which ToString prints as 1000ms.
                    ActivePeriod = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_BASE_CHANNEL:
                    BaseChannel = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD:
                    DiscoveryLQIThreshold = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL:
                    DiscoveryRepetitionInterval = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE:
                    DutyCycle = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_FRAME_COUNTER:
                    // Read as a signed 32-bit value from the first four bytes.
                    FrameCounter = BitConverter.ToInt32(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS:
                    // Only the exact byte 0x01 counts as true; 0x02 or any other nonzero byte
                    // reads as false, and the same rule applies to the other flag attributes.
                    IndicateDiscoveryRequests = nibProp.Value[0] == 0x01;
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE:
                    InPowerSave = nibProp.Value[0] == 0x01;
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_PAIRING_TABLE:
                    // The pairing table arrives one entry per request, so this attribute is never
                    // stored here and always throws.
                    throw new Exception("Use the AddPairTableEntry() method instead.");
                case RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS:
                    MaxDiscoveryRepititions = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS:
                    MaxFirstAttemptCSMABackoffs = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES:
                    MaxFirstAttemptFrameRetries = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS:
                    MaxReportedNodeDescriptors = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME:
                    ResponseWaitTime = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION:
                    ScanDuration = nibProp.Value[0];
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_USER_STRING:
                    // Bytes up to the first zero are decoded as ASCII, so 0x41 0x42 0x00 0x43
                    // gives "AB"; a leading zero gives an empty string, and with no zero every
                    // byte is kept.
                    UserString = Encoding.ASCII.GetString(nibProp.Value.TakeWhile(b => b != 0).ToArray());
                    break;
                case RcnNetworkInformationBase.RCN_NIB_CUSTOM_START:
                    // A new NodeCapabilities object is built from the first byte each time,
                    // replacing any earlier one.
                    NodeCapabilities = new NodeCapabilities {ByteValue = nibProp.Value[0]};
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER:
                    VendorId = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_STRING:
                    VendorString = Encoding.ASCII.GetString(nibProp.Value.TakeWhile(b => b != 0).ToArray());
                    break;
                case RcnNetworkInformationBase.RCN_NIB_STARTED:
                    NodeStarted = nibProp.Value[0] == 0x01;
                    break;
                case RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS:
                    // Keeps a reference to the confirm's own array rather than a copy.
                    NodeIeeeAddress = nibProp.Value;
                    break;
                case RcnNetworkInformationBase.RCN_NIB_PAN_ID:
                    TargetPanId = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_SHORT_ADDRESS:
                    TargetShortAddress = BitConverter.ToUInt16(nibProp.Value, 0);
                    break;
                case RcnNetworkInformationBase.RCN_NIB_AGILITY_ENABLE:
                    AgilityEnabled = nibProp.Value[0] == 0x01;
                    break;
                case RcnNetworkInformationBase.RCN_NIB_TRANSMIT_POWER:
                    // The byte is treated as a magnitude and negated, so 0x05 becomes -5, shown as
                    // -5dBm; a zero byte gives 0.
                    TransmitPower = -1 * nibProp.Value[0];
                    break;
            }
        }

        /// <summary>
        /// Parses one pairing-table entry from a confirm and appends it, returning true when it was
        /// added. The unsafe context is needed for sizeof on the entry struct. Data shorter than
        /// that struct throws; longer data is accepted and passed whole to FromData.
        /// </summary>
        public unsafe bool AddPairTableEntry(NlmeGetConfirm nibProp)
        {
            // The list is created before any check, so PairTable is non-null after every call,
            // including one that throws on short data or returns false.
            if (PairTable == null)
            {
                PairTable = new List<PairTableEntry>();
            }

            var bytes = nibProp.Value;
            if (bytes.Length < sizeof(PairTableEntry.PairTableEntryStruct))
            {
                throw new Exception("Insufficient data for pair table entry...");
            }

            var entry = PairTableEntry.FromData(bytes);
            // An entry whose PairingRef is 255 is not added; the false result lets the caller tell
            // it apart from an added entry.
            if (entry.PairingRef == 255)
            {
                return false;
            }

            PairTable.Add(entry);

            return true;
        }

        public override string ToString()
        {
            // The IEEE address is wrapped in Address so that it prints through that type's
            // ToString.
            var target = new Address(NodeIeeeAddress);

            var sb = new StringBuilder("NETWORK INFORMATION BASE:\n");
            sb.Append($"\tActive period: {ActivePeriod}ms\n");
            sb.Append($"\tBase channel: {BaseChannel}\n");
            sb.Append($"\tDiscovery LQI threshold: {DiscoveryLQIThreshold}\n");
            sb.Append($"\tDiscovery repetition interval: {DiscoveryRepetitionInterval}ms\n");
            sb.Append($"\tDuty cycle: {DutyCycle}ms\n");
            sb.Append($"\tFrame counter: {FrameCounter}\n");
            sb.Append($"\tIndicate discovery requests: {IndicateDiscoveryRequests}\n");
            sb.Append($"\tIn power save: {InPowerSave}\n");
            sb.Append($"\tMax discovery repititions: {MaxDiscoveryRepititions}\n");
            sb.Append($"\tMax first attempt CSMA backoffs: {MaxFirstAttemptCSMABackoffs}\n");
            sb.Append($"\tMax first attempt frame retries: {MaxFirstAttemptFrameRetries}\n");
            sb.Append($"\tMax reported node descriptors: {MaxReportedNodeDescriptors}\n");
            sb.Append($"\tResponse wait time: {ResponseWaitTime}ms\n");
            sb.Append($"\tScan duration: {ScanDuration}\n");
            sb.Append($"\tUser string: {UserString}\n");
            // NodeCapabilities prints its own label; if it was never set, this interpolates as an
            // empty string.
            sb.Append($"\t{NodeCapabilities}\n");
            sb.Append($"\tVendor id: {VendorId}\n");
            sb.Append($"\tVendor string: {VendorString}\n");
            sb.Append($"\tNode started: {NodeStarted}\n");
            sb.Append($"\tNode IEEE address: {target}\n");
            // Printed in uppercase hex without padding, so 4660 prints as 0x1234 and 10 as 0xA;
            // the short address below uses the same format.
            sb.Append($"\tTarget PAN id:  0x{TargetPanId:X}\n");
            sb.Append($"\tTarget short address:  0x{TargetShortAddress:X}\n");
            sb.Append($"\tAgility enabled: {AgilityEnabled}\n");
            sb.Append($"\tTransmit power: {TransmitPower}dBm\n");

            // The pair-table section appears only when the list exists and has entries; each entry
            // is appended through its own ToString, with no separator added here.
            if (PairTable != null && PairTable.Count > 0)
            {
                sb.Append("\nPAIR TABLE:\n");
                foreach (var p in PairTable)
                {
                    sb.Append(p);
                }
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Packs the node capability byte as four independent flag bits, one per enum, where each
    /// enum's nonzero member equals its bit.
    /// </summary>
    public class NodeCapabilities
    {
        /// <summary>
        /// XmlIgnore keeps the packed byte out of XML serialization, so only the four enum
        /// properties are written and read back.
        /// </summary>
        [XmlIgnore]
        public byte ByteValue
        {
            // Adding the four enum bytes equals OR-ing them because each uses a different single
            // bit: Target, Mains, SecurityIncapable and ChanNormCapable give 1+2+0+8 = 0x0B.
            get => (byte) ((byte) NodeType + (byte) Power + (byte) Security + (byte) ChanNormalization);
            set
            {
                // Each mask keeps exactly one bit, so setting 0x0B reads back as 0x0B, while
                // higher bits are dropped: 0xF5 reads back as 0x05.
                NodeType = (NodeTypeEnum) (value & 0x01);
                Power = (PowerEnum) (value & 0x02);
                Security = (SecurityEnum) (value & 0x04);
                ChanNormalization = (ChanNormalizationEnum) (value & 0x08);
            }
        }

        public NodeTypeEnum NodeType { get; set; }
        public PowerEnum Power { get; set; }
        public SecurityEnum Security { get; set; }
        public ChanNormalizationEnum ChanNormalization { get; set; }

        public enum NodeTypeEnum : byte
        {
            Controller = 0x00,
            Target = 0x01
        }

        public enum PowerEnum : byte
        {
            Battery = 0x00,
            Mains = 0x02
        }

        public enum SecurityEnum : byte
        {
            SecurityIncapable = 0x00,
            SecurityCapable = 0x04
        }

        public enum ChanNormalizationEnum : byte
        {
            ChanNormIncapable = 0x00,
            ChanNormCapable = 0x08
        }

        public override string ToString()
        {
            // Prints the enum member names, for example "Node Capabilities: Target, Mains,
            // SecurityIncapable, ChanNormCapable".
            return $"Node Capabilities: {NodeType}, {Power}, {Security}, {ChanNormalization}";
        }
    }
}
