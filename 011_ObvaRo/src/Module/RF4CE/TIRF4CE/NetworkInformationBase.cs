namespace ObvaRo.Module.RF4CE.TIRF4CE
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using ObvaRo.Module.RF4CE.TIRF4CE.Structs;

	/// <summary>
	/// Holds NIB values read back from the node one attribute at a time. A field stays at its
	/// default until its attribute has been added.
	/// </summary>
	public class NetworkInformationBase
	{
		/// <summary>
		/// Gets or sets the amount of time the node is active.
		/// </summary>
		/// <value>Active period in seconds.</value>
		public int ActivePeriod { get; set; }

		/// <summary>
		/// Gets or sets the base channel for discovery and scan.
		/// </summary>
		/// <value>The base channel.</value>
		public int BaseChannel { get; set; }

		/// <summary>
		/// Gets or sets the LQI threshold for discovery.
		/// </summary>
		/// <value>The discovery LQI threshold.</value>
		public int DiscoveryLQIThreshold { get; set; }

		/// <summary>
		/// Gets or sets the interval between discovery requests, in milliseconds.
		/// </summary>
		/// <value>DiscoveryRepetitionInterval</value>
		public int DiscoveryRepetitionInterval { get; set; }

		/// <summary>
		/// Gets or sets the duty cycle in milliseconds during which the device will
		/// actively transmit and receive frames.
		/// </summary>
		/// <value>The duty cycle.</value>
		public int DutyCycle { get; set; }

		/// <summary>
		/// Gets or sets the frame counter used in the nwkFrameCounter field on
		/// non-beacon frames.
		/// </summary>
		/// <value>The frame counter.</value>
		public int FrameCounter { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [indicate discovery requests].
		/// </summary>
		/// <value><c>true</c> if [indicate discovery requests]; otherwise, <c>false</c>.</value>
		public bool IndicateDiscoveryRequests { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the device is in power save.
		/// </summary>
		/// <value><c>true</c> if [in power save]; otherwise, <c>false</c>.</value>
		public bool InPowerSave { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the [initial learning used].
		/// </summary>
		/// <value><c>true</c> if [initial learning used]; otherwise, <c>false</c>.</value>
		public bool InitialLearningUsed { get; set; }

		/// <summary>
		/// Gets or sets the list of pair table entries.
		/// </summary>
		/// <value>The pair table.</value>
		public IList<PairTableEntry> PairTable { get; set; }

		/// <summary>
		/// Gets or sets the mximum discovery repititions
		/// </summary>
		/// <value>The max discovery repititions.</value>
		public int MaxDiscoveryRepititions { get; set; }

		/// <summary>
		/// Gets or sets the mximum first attempt csma backoffs
		/// </summary>
		/// <value>The max first attempt CSMA backoffs.</value>
		public int MaxFirstAttemptCSMABackoffs { get; set; }

		/// <summary>
		/// Gets or sets the mximum first attempt frame retries
		/// </summary>
		/// <value>The max first attempt frame retries.</value>
		public int MaxFirstAttemptFrameRetries { get; set; }

		/// <summary>
		/// Gets or sets the mximum reported node descriptors
		/// </summary>
		/// <value>The max reported node descriptors.</value>
		public int MaxReportedNodeDescriptors { get; set; }

		/// <summary>
		/// Gets or sets the mximum response wait time
		/// </summary>
		/// <value>The max response wait time.</value>
		public int ResponseWaitTime { get; set; }

		/// <summary>
		/// Gets or sets the scan duration.
		/// </summary>
		/// <value>The scan duration.</value>
		public int ScanDuration { get; set; }

		/// <summary>
		/// Gets or sets the user string.
		/// </summary>
		/// <value>The user string.</value>
		public string UserString { get; set; }

		/// <summary>
		/// Gets or sets the RF4CE node capabilities.
		/// </summary>
		/// <value>The node capabilities.</value>
		public NodeCapabilities NodeCapabilities { get; set; }

		/// <summary>
		/// Gets or sets the node vendor identifier.
		/// </summary>
		/// <value>The vendor id.</value>
		public int VendorId { get; set; }

		/// <summary>
		/// Gets or sets the node vendor string.
		/// </summary>
		/// <value>The vendor string.</value>
		public string VendorString { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [node started].
		/// </summary>
		/// <value><c>true</c> if [node started]; otherwise, <c>false</c>.</value>
		public bool NodeStarted { get; set; }

		/// <summary>
		/// Gets or sets the node IEEE address.
		/// </summary>
		/// <value>The node IEEE address.</value>
		public byte[] NodeIeeeAddress { get; set; }

		/// <summary>
		/// Gets or sets the target pan id/
		/// </summary>
		/// <value>The target pan id.</value>
		public int TargetPanId { get; set; }

		/// <summary>
		/// Gets or sets the target short address.
		/// </summary>
		/// <value>The target short address.</value>
		public int TargetShortAddress { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [agility enabled].
		/// </summary>
		/// <value><c>true</c> if [agility enabled]; otherwise, <c>false</c>.</value>
		public bool AgilityEnabled { get; set; }

		/// <summary>
		/// Gets or sets the transmit power.
		/// </summary>
		/// <value>The transmit power.</value>
		public int TransmitPower { get; set; }

		/// <summary>
		/// Multi-byte values are read with BitConverter, so they assume a little-endian host.
		/// Attributes not listed here are ignored.
		/// </summary>
		public void AddData(NlmeGetConfirm nibProp)
		{
			switch (nibProp.Attribute)
			{
				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_START:
					// This reads the RCN_NIB_NWK_START attribute into ActivePeriod as two bytes.
					this.ActivePeriod = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_BASE_CHANNEL:
					this.BaseChannel = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_LQI_THRESHOLD:
					this.DiscoveryLQIThreshold = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_DISCOVERY_REPETITION_INTERVAL:
					this.DiscoveryRepetitionInterval = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_DUTY_CYCLE:
					this.DutyCycle = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_FRAME_COUNTER:
					this.FrameCounter = (int)BitConverter.ToUInt32(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_INDICATE_DISCOVERY_REQUESTS:
					this.IndicateDiscoveryRequests = nibProp.Value[0] == 1;
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_IN_POWER_SAVE:
					this.InPowerSave = nibProp.Value[0] == 1;
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_PAIRING_TABLE:
					// Pair table entries have their own parser and their own list, so they must
					// not come through this method.
					throw new Exception("Use the AddPairTableEntry() method instead.");

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_MAX_DISCOVERY_REPETITIONS:
					this.MaxDiscoveryRepititions = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_CSMA_BACKOFFS:
					this.MaxFirstAttemptCSMABackoffs = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_MAX_FIRST_ATTEMPT_FRAME_RETRIES:
					this.MaxFirstAttemptFrameRetries = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_MAX_REPORTED_NODE_DESCRIPTORS:
					this.MaxReportedNodeDescriptors = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_RESPONSE_WAIT_TIME:
					this.ResponseWaitTime = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_SCAN_DURATION:
					this.ScanDuration = nibProp.Value[0];
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_USER_STRING:
					// The string stops at the first zero byte. With no zero byte, the whole buffer
					// is used.
					this.UserString = Encoding.ASCII.GetString(nibProp.Value.TakeWhile(b => b != 0x00).ToArray()); // this gets the string up to, but not including, the first null termination
					break;
				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_CUSTOM_START:
					// The RCN_NIB_CUSTOM_START attribute is read as the node capabilities byte.
					this.NodeCapabilities = new NodeCapabilities { ByteValue = nibProp.Value[0] };
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_IDENTIFIER:
					this.VendorId = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_NWK_VENDOR_STRING:
					this.VendorString = Encoding.ASCII.GetString(nibProp.Value.TakeWhile(b => b != 0x00).ToArray()); // this gets the string up to, but not including, the first null termination
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_STARTED:
					this.NodeStarted = nibProp.Value[0] == 1;
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS:
					// Keeps the same array instance, so later changes to nibProp.Value show up
					// here.
					this.NodeIeeeAddress = nibProp.Value;
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_PAN_ID:
					this.TargetPanId = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_SHORT_ADDRESS:
					this.TargetShortAddress = BitConverter.ToUInt16(nibProp.Value, 0);
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_AGILITY_ENABLE:
					this.AgilityEnabled = nibProp.Value[0] == 1;
					break;

				case TIRF4CE.RcnNetworkInformationBase.RCN_NIB_TRANSMIT_POWER:
					// The byte is read as a positive magnitude and stored negated. For example, 5
					// becomes -5 dBm.
					this.TransmitPower = -1 * nibProp.Value[0];
					break;
			}
		}

		/// <summary>
		/// Returns false, and adds nothing, for an unused slot. Returns true when an entry is
		/// appended. Entries are never removed or de-duplicated here, so reading the table twice
		/// gives duplicates.
		/// </summary>
		public unsafe bool AddPairTableEntry(NlmeGetConfirm nibProp)
		{
			if (this.PairTable == null)
			{
				this.PairTable = new List<PairTableEntry>();
			}

			var pairTableBytes = nibProp.Value;

			// The data must be at least as large as the native entry struct. Extra trailing bytes
			// are accepted.
			if (pairTableBytes.Length < sizeof(PairTableEntry.PairTableEntryStruct))
			{
				throw new Exception("Insufficient data for pair table entry...");
			}

			var pairTable = PairTableEntry.FromData(pairTableBytes);

			// if the table is unused all values will be 0xFF
			if (pairTable.PairingRef == 0xFF)
			{
				return false;
			}

			this.PairTable.Add(pairTable);
			return true;
		}

		public override string ToString()
		{
			var ret = new StringBuilder("NETWORK INFORMATION BASE:\n");

		
			// Labels use units that are not enforced by the parser. For example, ActivePeriod
			// comes straight from the raw attribute value.
			ret.Append($"\tActive period: {this.ActivePeriod}ms\n");
			ret.Append($"\tBase channel: {this.BaseChannel}\n");
			ret.Append($"\tDiscovery LQI threshold: {this.DiscoveryLQIThreshold}\n");
			ret.Append($"\tDiscovery repetition interval: {this.DiscoveryRepetitionInterval}ms\n");
			ret.Append($"\tDuty cycle: {this.DutyCycle}ms\n");
			ret.Append($"\tFrame counter: {this.FrameCounter}\n");
			ret.Append($"\tIndicate discovery requests: {this.IndicateDiscoveryRequests}\n");
			ret.Append($"\tIn power save: {this.InPowerSave}\n");
			ret.Append($"\tMax discovery repititions: {this.MaxDiscoveryRepititions}\n");
			ret.Append($"\tMax first attempt CSMA backoffs: {this.MaxFirstAttemptCSMABackoffs}\n");
			ret.Append($"\tMax first attempt frame retries: {this.MaxFirstAttemptFrameRetries}\n");
			ret.Append($"\tMax reported node descriptors: {this.MaxReportedNodeDescriptors}\n");
			ret.Append($"\tResponse wait time: {this.ResponseWaitTime}ms\n");
			ret.Append($"\tScan duration: {this.ScanDuration}\n");
			ret.Append($"\tUser string: {this.UserString}\n");

			ret.Append($"\t{this.NodeCapabilities}\n");

			ret.Append($"\tVendor id: {this.VendorId}\n");
			ret.Append($"\tVendor string: {this.VendorString}\n");
			ret.Append($"\tNode started: {this.NodeStarted}\n");
			// Throws or prints nothing useful if NodeIeeeAddress has not been read, depending on
			// Eui64AddressAsString.
			ret.Append($"\tNode IEEE address: {TIRF4CE.Eui64AddressAsString(this.NodeIeeeAddress)}\n");
			ret.Append($"\tTarget PAN id:  0x{this.TargetPanId:X}\n");
			ret.Append($"\tTarget short address:  0x{this.TargetShortAddress:X}\n");
			ret.Append($"\tAgility enabled: {this.AgilityEnabled}\n");
			ret.Append($"\tTransmit power: {this.TransmitPower}dBm\n");

			if (this.PairTable != null && this.PairTable.Count > 0)
			{
				ret.Append("\nPAIR TABLE:\n");

				foreach (var entry in this.PairTable)
				{
					// Appended without a separator, so each entry's ToString is expected to supply
					// its own line breaks.
					ret.Append(entry);
				}
			}

			return ret.ToString();
		}
	}
}
