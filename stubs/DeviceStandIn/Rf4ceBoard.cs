// Stand-in for the RF4CE board (TIRF4CE) in a module slot of the device stand-in's network box (IV). It answers the
// RTI and RCN frames of 013's TIRF4CE, RcnApi and profiles with the layouts they read, keeps the items and network
// information base they set and the pairing table, and plays the radio around it: one set-top box in range, which a
// discovery finds when the request asks for its device type and one of its profiles and which a pair request reaches
// on its channel. It prints each key and keyboard report it is asked to send.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.RF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn;
using static ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Rcn.RcnApi;
using static ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.TIRF4CE;

namespace ObvaRo.DeviceStandIn
{
    /// <summary>
    /// Keeps the items, the network information base and the pairing table in memory, and nothing
    /// goes over the air. The only node it ever finds or pairs with is the fixed set-top box
    /// declared below, unlike an RF4CE radio, which reports whatever answers in range.
    /// </summary>
    internal class Rf4ceBoard : ModuleBoard
    {
        private static readonly byte[] TargetAddress = { 0x66, 0x55, 0x44, 0x33, 0x22, 0x11, 0x00, 0x00 };
        private const byte TargetChannel = 20;
        private const ushort TargetPanId = 0x1A2B, TargetShortAddress = 0x0001;
        private const byte TargetNodeCapabilities = 0x0F, TargetAppCapabilities = 0x23;
        private static readonly byte[] TargetProfiles = { (byte)RtiProfileId.RTI_PROFILE_ZRC, (byte)RtiProfileId.RTI_PROFILE_ZID };
        private const string TargetUserString = "Set-top box";

        private readonly Dictionary<byte, byte[]> items = new Dictionary<byte, byte[]>();
        private readonly byte[][] pairingTable = new byte[MAX_PAIR_NUMBER][];
        private readonly byte[] ieeeAddress;

        public Rf4ceBoard(int slot, int boxSerial) : base(slot, boxSerial)
        {
            ieeeAddress = BitConverter.GetBytes((long)boxSerial << 8 | (uint)slot);
            SetDefaults();
        }

        protected override ModuleType Type => ModuleType.TIRf4ce;

        /// <summary>
        /// RTI items and network information base attributes share one store by their ids (the standby items are the
        /// attributes of the same number).
        /// </summary>
        private void SetDefaults()
        {
            items.Clear();
            items[(byte)RtiConfigParameter.RTI_CONST_ITEM_RR_FW_VERSION] = new byte[] { 0x25 };
            items[(byte)RtiConfigParameter.RTI_CONST_ITEM_RR_FW_TYPE] = new[] { (byte)RrFirmwareType.RTI_FW_TYPE_STD };
            items[(byte)RtiConfigParameter.RTI_CP_ITEM_CONFIG_NAME] = Encoding.ASCII.GetBytes("NULL\0");
            items[(byte)RcnNetworkInformationBase.RCN_NIB_IEEE_ADDRESS] = ieeeAddress;
            items[(byte)RcnNetworkInformationBase.RCN_NIB_STARTED] = new byte[] { 0 };
            items[(byte)RcnNetworkInformationBase.RCN_NIB_NWK_FRAME_COUNTER] = new byte[4];
        }

        public override void Reset()
        {
            base.Reset();
            items[(byte)RcnNetworkInformationBase.RCN_NIB_STARTED] = new byte[] { 0 };
        }

        /// <summary>
        /// [payload length][command type | subsystem][command][payload].
        /// </summary>
        protected override void Frame(byte[] message, Action<byte[]> send)
        {
            var subsystem = (RpcCommandSubsystem)(message[1] & 0x1F);
            byte command = message[2];
            byte[] payload = message.Skip(3).ToArray();
            if (subsystem == RpcCommandSubsystem.RPC_SYS_RCAF)
                Rti((RtiCommandId)command, payload, send);
            else if (subsystem == RpcCommandSubsystem.RPC_SYS_RCN)
                Rcn((RcnNlmCommandIds)command, payload, send);
            else
            {
                Print($"{subsystem} command {command}: not supported");
                Reply(send, false, new byte[0], ModuleResponse.StatusEnum.PayLoadError);
            }
        }

        private void Respond(Action<byte[]> send, bool isAsync, RpcCommandSubsystem subsystem, byte command, params byte[] data)
        {
            var type = isAsync ? RpcCommandFieldType.RPC_CMD_AREQ : RpcCommandFieldType.RPC_CMD_SRSP;
            Reply(send, isAsync, new[] { (byte)data.Length, (byte)((byte)type | (byte)subsystem), command }.Concat(data).ToArray());
        }

        private void Rti(RtiCommandId command, byte[] payload, Action<byte[]> send)
        {
            const RpcCommandSubsystem rcaf = RpcCommandSubsystem.RPC_SYS_RCAF;
            switch (command)
            {
                case RtiCommandId.RTIS_CMD_ID_RTI_READ_ITEM_EX:
                    Print("read " + ItemName(payload[1]));
                    items.TryGetValue(payload[1], out byte[] value);
                    byte[] read = new byte[payload[2]];
                    Array.Copy(value ?? read, read, Math.Min(read.Length, (value ?? read).Length));
                    Respond(send, false, rcaf, (byte)command, new byte[] { 0 }.Concat(read).ToArray());
                    break;
                case RtiCommandId.RTIS_CMD_ID_RTI_WRITE_ITEM_EX:
                    items[payload[1]] = payload.Skip(3).Take(payload[2]).ToArray();
                    Print($"write {ItemName(payload[1])}: {BitConverter.ToString(items[payload[1]])}");
                    Respond(send, false, rcaf, (byte)command, 0);
                    break;
                case RtiCommandId.RTIS_CMD_ID_RTI_INIT_REQ:
                    Print("init");
                    Respond(send, false, rcaf, (byte)RtiConfirmIds.RTIS_CMD_ID_RTI_INIT_CNF, 0);
                    break;
                default:
                    Print($"RTI {command}: not supported");
                    Reply(send, false, new byte[0], ModuleResponse.StatusEnum.PayLoadError);
                    break;
            }
        }

        private static string ItemName(byte item) =>
            Enum.IsDefined(typeof(RtiConfigParameter), item) ? ((RtiConfigParameter)item).ToString() : ((RcnNetworkInformationBase)item).ToString();

        private void Rcn(RcnNlmCommandIds command, byte[] payload, Action<byte[]> send)
        {
            const RpcCommandSubsystem rcn = RpcCommandSubsystem.RPC_SYS_RCN;
            const byte success = (byte)RcnStatusReturn.RcnStatusCode.RCN_SUCCESS;
            switch (command)
            {
                case RcnNlmCommandIds.RCN_NLME_RESET_REQ:
                    // Resetting the network information base to its defaults also empties the pairing table.
                    Print(payload[0] == 1 ? "network reset to defaults" : "network reset");
                    if (payload[0] == 1)
                    {
                        SetDefaults();
                        Array.Clear(pairingTable, 0, pairingTable.Length);
                    }
                    items[(byte)RcnNetworkInformationBase.RCN_NIB_STARTED] = new byte[] { 0 };
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_RESET_CNF, success);
                    break;
                case RcnNlmCommandIds.RCN_NLME_START_REQ:
                    Print("network started");
                    items[(byte)RcnNetworkInformationBase.RCN_NIB_STARTED] = new byte[] { 1 };
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_START_CNF, success);
                    break;
                case RcnNlmCommandIds.RCN_NLME_SET_REQ:
                    items[payload[0]] = payload.Skip(3).Take(payload[2]).ToArray();
                    Print($"set {(RcnNetworkInformationBase)payload[0]}: {BitConverter.ToString(items[payload[0]])}");
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_SET_CNF, success, payload[0], payload[1]);
                    break;
                case RcnNlmCommandIds.RCN_NLME_GET_REQ:
                    Print($"get {(RcnNetworkInformationBase)payload[0]} [{payload[1]}]");
                    byte[] value = payload[0] == (byte)RcnNetworkInformationBase.RCN_NIB_NWK_PAIRING_TABLE
                        ? pairingTable[payload[1]] ?? EmptyPairingEntry()
                        : items.TryGetValue(payload[0], out byte[] stored) ? stored : new byte[2];
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_GET_CNF,
                        new[] { success, payload[0], payload[1], (byte)value.Length }.Concat(value).ToArray());
                    break;
                case RcnNlmCommandIds.RCN_NLME_DISCOVERY_REQ:
                    Discovery(payload, send);
                    break;
                case RcnNlmCommandIds.RCN_NLME_DISCOVERY_ABORT_REQ:
                    Print("discovery aborted");
                    Reply(send, false, new byte[0]);
                    break;
                case RcnNlmCommandIds.RCN_NLME_PAIR_REQ:
                    Pair(payload, send);
                    break;
                case RcnNlmCommandIds.RCN_NLME_UNPAIR_REQ:
                    bool paired = payload[0] < pairingTable.Length && pairingTable[payload[0]] != null;
                    Print(paired ? $"unpaired {payload[0]}" : $"unpair {payload[0]}: no such pairing");
                    if (paired) pairingTable[payload[0]] = null;
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_UNPAIR_CNF,
                        paired ? success : (byte)RcnStatusReturn.RcnStatusCode.RCN_ERROR_NO_PAIRING, payload[0]);
                    break;
                case RcnNlmCommandIds.RCN_NLDE_DATA_REQ:
                    Respond(send, false, rcn, (byte)RcnNlmConfirmIds.RCN_NLDE_DATA_CNF, SendData(payload));
                    break;
                default:
                    Print($"RCN {command}: not supported");
                    Reply(send, false, new byte[0], ModuleResponse.StatusEnum.PayLoadError);
                    break;
            }
        }

        /// <summary>
        /// NlmeDiscoveryRequestStruct: PAN id and address (2 + 2), capabilities, 3 device types, 7 profiles, the device
        /// type searched for, the size of the profile list to match and that list (7), the duration. The nodes found are
        /// reported one by one, then the end of the discovery.
        /// </summary>
        private void Discovery(byte[] request, Action<byte[]> send)
        {
            byte searchType = request[15];
            byte[] profiles = request.Skip(17).Take(request[16]).ToArray();
            bool found = (searchType == (byte)ConfigTable.RtiDeviceType.RTI_DEVICE_TYPE_WILDCARD || searchType == (byte)ConfigTable.RtiDeviceType.RTI_DEVICE_SET_TOP_BOX)
                && profiles.Intersect(TargetProfiles).Any();
            Print($"discovery for device type {(ConfigTable.RtiDeviceType)searchType}, profiles {BitConverter.ToString(profiles)}: {(found ? 1 : 0)} node(s)");
            Reply(send, false, new byte[0]);
            const RpcCommandSubsystem rcn = RpcCommandSubsystem.RPC_SYS_RCN;
            if (found)
            {
                byte[] node = new[] { (byte)RcnStatusReturn.RcnStatusCode.RCN_SUCCESS, TargetChannel }
                    .Concat(BitConverter.GetBytes(TargetPanId)).Concat(TargetAddress).Concat(new[] { TargetNodeCapabilities })
                    .Concat(TargetDescription()).Concat(new byte[] { 200 }).ToArray();
                Respond(send, true, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_DISCOVERED_EVENT, node);
            }
            Respond(send, true, rcn, (byte)RcnNlmConfirmIds.RCN_NLME_DISCOVERY_CNF, (byte)RcnStatusReturn.RcnStatusCode.RCN_SUCCESS, (byte)(found ? 1 : 0));
        }

        /// <summary>
        /// Vendor id and string (2 + 7), application capabilities, user string (15), device types (3), profiles (7).
        /// </summary>
        private static byte[] TargetDescription() =>
            BitConverter.GetBytes((ushort)RtiVendorId.RTI_VENDOR_TEXAS_INSTRUMENTS).Concat(Fixed("TI", 7)).Concat(new[] { TargetAppCapabilities })
                .Concat(Fixed(TargetUserString, 15)).Concat(new[] { (byte)ConfigTable.RtiDeviceType.RTI_DEVICE_SET_TOP_BOX, (byte)0, (byte)0 })
                .Concat(TargetProfiles).Concat(new byte[7 - TargetProfiles.Length]).ToArray();

        private static byte[] Fixed(string text, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(text).CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// NlmePairRequestStruct: channel, destination address (8), PAN id (2), capabilities, device types (3), profiles
        /// (7), key exchange count. Only the set-top box answers, on its own channel; the result is a pair confirm.
        /// </summary>
        private void Pair(byte[] request, Action<byte[]> send)
        {
            var address = new Address(request.Skip(1).Take(8));
            bool reached = request[0] == TargetChannel && address.Equals(new Address(TargetAddress));
            int index = Array.FindIndex(pairingTable, e => e != null && new Address(e.Skip(4).Take(8)).Equals(address));
            var status = !reached ? RcnStatusReturn.RcnStatusCode.RCN_ERROR_NO_RESPONSE
                : index >= 0 ? RcnStatusReturn.RcnStatusCode.RCN_ERROR_DUPLICATE_PAIRING
                : (index = Array.IndexOf(pairingTable, null)) < 0 ? RcnStatusReturn.RcnStatusCode.RCN_ERROR_NO_ORG_CAPACITY
                : RcnStatusReturn.RcnStatusCode.RCN_SUCCESS;
            Print($"pair request to {address} on channel {request[0]}: " + (status == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS ? $"paired as {index}" : status.ToString()));
            // Unlike a real pairing, no key exchange takes place on the air. The reply and the
            // confirm follow at once, with the target's description taken from the constants above
            // rather than from an answer of the target.
            Reply(send, false, new byte[0]);
            if (status == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS) pairingTable[index] = PairingEntry((byte)index);
            Respond(send, true, RpcCommandSubsystem.RPC_SYS_RCN, (byte)RcnNlmConfirmIds.RCN_NLME_PAIR_CNF,
                new[] { (byte)status, (byte)(status == RcnStatusReturn.RcnStatusCode.RCN_SUCCESS ? index : 0xFF), TargetNodeCapabilities }.Concat(TargetDescription()).ToArray());
        }

        /// <summary>
        /// PairTableEntryStruct: reference, own short address (2), channel, IEEE address (8), PAN id (2), short address
        /// (2), capabilities, key valid, key (16), vendor (2), device types (3), frame counter (4), profile discs.
        /// </summary>
        private byte[] PairingEntry(byte reference)
        {
            byte[] key = new byte[16];
            // The link key is random bytes drawn here and not agreed with any target. It matches
            // no key held on the other side, and a new pairing gets a different key each time.
            new Random().NextBytes(key);
            return new[] { reference }.Concat(BitConverter.GetBytes((ushort)0x0002)).Concat(new[] { TargetChannel }).Concat(TargetAddress)
                .Concat(BitConverter.GetBytes(TargetPanId)).Concat(BitConverter.GetBytes(TargetShortAddress))
                .Concat(new byte[] { TargetNodeCapabilities, 1 }).Concat(key).Concat(BitConverter.GetBytes((ushort)RtiVendorId.RTI_VENDOR_TEXAS_INSTRUMENTS))
                .Concat(new byte[] { (byte)ConfigTable.RtiDeviceType.RTI_DEVICE_SET_TOP_BOX, 0, 0 }).Concat(new byte[4]).Concat(new byte[] { 0x03 }).ToArray();
        }

        private static byte[] EmptyPairingEntry()
        {
            byte[] entry = new byte[44];
            entry[0] = 0xFF;
            return entry;
        }

        /// <summary>
        /// [pairing reference, profile, vendor (2), length, transmit options, data]: a ZRC user control (command code,
        /// key) or a ZID keyboard report (the key at 6).
        /// </summary>
        private byte SendData(byte[] request)
        {
            byte reference = request[0];
            byte[] data = request.Skip(6).Take(request[4]).ToArray();
            // A data request to a paired entry always reports success, though nothing is
            // transmitted and no target acknowledges it. A radio, by contrast, can fail to reach
            // its target.
            if (reference >= pairingTable.Length || pairingTable[reference] == null)
            {
                Print($"data to {reference}: no such pairing");
                return (byte)RcnStatusReturn.RcnStatusCode.RCN_ERROR_NO_PAIRING;
            }
            string sent = request[1] == (byte)RtiProfileId.RTI_PROFILE_ZRC
                ? $"ZRC {(ZRCProfile.ZrcCommand)data[1]} {(ZRCProfile.ZrcCommandCodeEnum)data[0]}"
                : request[1] == (byte)RtiProfileId.RTI_PROFILE_ZID
                    ? $"ZID keyboard report {(ZidUtil.ZidHidCode)data[6]}"
                    : $"{(RtiProfileId)request[1]} data {BitConverter.ToString(data)}";
            Print($"{sent} to {new Address(TargetAddress)} (pairing {reference}, vendor {request[2] | request[3] << 8})");
            return (byte)RcnStatusReturn.RcnStatusCode.RCN_SUCCESS;
        }
    }
}
