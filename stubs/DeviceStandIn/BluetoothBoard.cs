// Stand-in for the Bluetooth board (TIDualBluetooth, a dual-mode TI stack) in a module slot of the device stand-in's
// network box (IV). It answers the stack controller, GAP and GATT commands of 013's TIDualBluetooth,
// DeviceConfigDictionary, GapProfile, GattProfile and the BLE RCU controllers with the layouts they read, keeps what it
// is set (its key/value store, the stored configuration and its auto-load flag, the link) and
// plays the radio around it: one set-top box in range, which an inquiry and an LE scan find, which answers a name
// request and which connects when the board advertises to all or to its address. It prints one line for each command:
// the keys it is asked to send (pressed or released), connections, disconnections, scans, names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ObvaRo.Module;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.GapProfile;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.TIDualBluetooth;

namespace ObvaRo.DeviceStandIn
{
    internal class BluetoothBoard : ModuleBoard
    {
        // The set-top box in range, 22-33-44-55-66-77 (the messages carry the bytes the other way round).
        private static readonly Address Target = Address.Parse("22-33-44-55-66-77");
        private const string TargetName = "Set-top box";
        private const int TargetClassOfDevice = 0x000438; // audio/video, set-top box
        private const byte TargetRssi = unchecked((byte)-60); // dBm, signed
        private const ushort DefaultMtu = 23;
        private const byte LeLink = 0; // GATT connection type of an LE link
        private static readonly string ActiveConfig = DeviceConfigDictionary.DeviceConfigKey.ActiveConfig.ToString();

        private readonly object stateLock = new object();
        private readonly byte[] ownAddress;
        private readonly string[] keys = new string[DeviceConfigDictionary.maximumNumberOfSlots];
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private string storedConfiguration;
        private bool autoLoad;
        private Timer inquiry;
        private uint connectionId, lastConnectionId;

        public BluetoothBoard(int slot, int boxSerial) : base(slot, boxSerial)
        {
            ownAddress = BitConverter.GetBytes((long)boxSerial << 8 | (uint)slot).Take(6).ToArray();
        }

        protected override ModuleType Type => ModuleType.BluetoothTiStack;

        /// <summary>
        /// A restart drops the link and any inquiry; the configuration in use is then the stored one when it loads on
        /// start-up, else none.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            lock (stateLock)
            {
                inquiry?.Dispose();
                inquiry = null;
                connectionId = 0;
                values.Remove(ActiveConfig);
                if (autoLoad && storedConfiguration != null) values[ActiveConfig] = storedConfiguration;
            }
        }

        /// <summary>
        /// [subsystem][op code][parameters].
        /// </summary>
        protected override void Frame(byte[] message, Action<byte[]> send)
        {
            var subsystem = (SubSystem)message[0];
            byte[] data = message.Skip(2).ToArray();
            lock (stateLock)
            {
                switch (subsystem)
                {
                    case SubSystem.StackController:
                        StackController((StackControllerCommand)message[1], data, send);
                        break;
                    case SubSystem.GAP:
                        Gap((GapCommand)message[1], data, send);
                        break;
                    case SubSystem.GATT:
                        Gatt((GattProfile.GattCommand)message[1], data, send);
                        break;
                    default:
                        Print($"{subsystem} command {message[1]}: not supported");
                        Respond(send, subsystem, message[1], ReturnStatus.UnknownSubsystem);
                        break;
                }
            }
        }

        /// <summary>
        /// [subsystem][op code][return status][data].
        /// </summary>
        private void Respond(Action<byte[]> send, SubSystem subsystem, byte opCode, ReturnStatus status = ReturnStatus.Success, params byte[] data)
        {
            Reply(send, false, new[] { (byte)subsystem, opCode, (byte)status }.Concat(data).ToArray());
        }

        /// <summary>
        /// [subsystem][event][data], sent of the board's own accord.
        /// </summary>
        private void Event(Action<byte[]> send, SubSystem subsystem, byte eventCode, byte[] data)
        {
            Reply(send, true, new[] { (byte)subsystem, eventCode }.Concat(data).ToArray());
        }

        private static string Hex(byte[] data) => data.Length == 0 ? "none" : BitConverter.ToString(data);

        private void StackController(StackControllerCommand command, byte[] data, Action<byte[]> send)
        {
            const SubSystem stackController = SubSystem.StackController;
            var status = ReturnStatus.Success;
            byte[] reply = new byte[0];
            string key, value;
            switch (command)
            {
                case StackControllerCommand.StackCmdGetKey:
                    key = data[0] < keys.Length ? keys[data[0]] : null;
                    Print($"key slot {data[0]}: {key ?? "empty"}");
                    reply = Encoding.ASCII.GetBytes(key ?? "");
                    break;
                case StackControllerCommand.StackCmdAddtKey:
                    key = Encoding.ASCII.GetString(data);
                    int slot = Array.IndexOf(keys, null);
                    Print(slot < 0 ? $"key {key}: no free slot" : $"key {key} added in slot {slot}");
                    if (slot < 0) status = ReturnStatus.FunctionSpecificError;
                    else keys[slot] = key;
                    reply = new[] { (byte)slot };
                    break;
                case StackControllerCommand.StackCmdSetValue:
                    // The key, a zero byte, the value.
                    int zero = Array.IndexOf(data, (byte)0);
                    key = Encoding.ASCII.GetString(data, 0, zero);
                    value = Encoding.ASCII.GetString(data, zero + 1, data.Length - zero - 1);
                    Print(keys.Contains(key) ? $"{key} set to {value}" : $"{key}: no such key");
                    if (keys.Contains(key)) values[key] = value;
                    else status = ReturnStatus.FunctionSpecificError;
                    break;
                case StackControllerCommand.StackCmdGetValue:
                    key = Encoding.ASCII.GetString(data);
                    values.TryGetValue(key, out value);
                    Print(keys.Contains(key) ? $"{key} read: {value}" : $"{key}: no such key");
                    if (!keys.Contains(key)) status = ReturnStatus.FunctionSpecificError;
                    reply = Encoding.ASCII.GetBytes(value ?? "");
                    break;
                case StackControllerCommand.StoreConfiguration:
                    // What is stored is the configuration in use, which the key/value store names.
                    values.TryGetValue(ActiveConfig, out value);
                    string name = Encoding.UTF8.GetString(data);
                    Print(string.IsNullOrEmpty(value) ? $"store configuration {name}: none in use" : $"configuration {name} stored");
                    if (string.IsNullOrEmpty(value)) status = ReturnStatus.FunctionSpecificError;
                    else storedConfiguration = name;
                    break;
                case StackControllerCommand.SetConfigAutoLoadFlag:
                    autoLoad = data[0] != 0;
                    Print($"configuration auto-load {(autoLoad ? "on" : "off")}");
                    break;
                case StackControllerCommand.GetAutoDisconnectTimeout:
                    Print("auto-disconnect time read: 0 s");
                    reply = BitConverter.GetBytes(0);
                    break;
                default:
                    Print($"stack controller {command}: not supported");
                    status = ReturnStatus.UnimplementedCommand;
                    break;
            }
            Respond(send, stackController, (byte)command, status, reply);
        }

        private void Gap(GapCommand command, byte[] data, Action<byte[]> send)
        {
            const SubSystem gap = SubSystem.GAP;
            switch (command)
            {
                case GapCommand.Query_Local_BD_ADDR:
                    Print("own address read: " + new Address(ownAddress));
                    Respond(send, gap, (byte)command, ReturnStatus.Success, ownAddress);
                    break;
                case GapCommand.Set_Inquiry_Mode:
                    Print($"inquiry mode {(GapInquiryMode)data[0]}");
                    Respond(send, gap, (byte)command);
                    break;
                case GapCommand.Perform_Inquiry:
                    Inquiry(data, send);
                    break;
                case GapCommand.Cancel_Inquiry:
                    Print(inquiry == null ? "cancel inquiry: none running" : "inquiry cancelled");
                    inquiry?.Dispose();
                    inquiry = null;
                    Respond(send, gap, (byte)command);
                    break;
                case GapCommand.Query_Remote_Device_Name:
                    // The result: the address, the status (0, or page timeout where no device answers) and the name.
                    var address = new Address(data);
                    bool inRange = address.Equals(Target);
                    Print($"name request for {address}: {(inRange ? TargetName : "page timeout")}");
                    Respond(send, gap, (byte)command);
                    Event(send, gap, (byte)GapEvent.Remote_Name_Result, data.Take(6)
                        .Concat(new[] { (byte)(inRange ? HciErrorCodes.HCI_ERROR_CODE_SUCCESS : HciErrorCodes.HCI_ERROR_CODE_PAGE_TIMEOUT) })
                        .Concat(Encoding.UTF8.GetBytes(inRange ? TargetName : "")).ToArray());
                    break;
                case GapCommand.LE_Perform_Scan:
                    Print($"LE scan: 1 advertiser ({Target})");
                    Respond(send, gap, (byte)command);
                    // Report type, address type, address, RSSI, the length of the advertising data and the data: flags (LE
                    // general discoverable, no BR/EDR), the complete local name.
                    byte[] advertData = new byte[] { 2, (byte)ADType.Flags, 0x06, (byte)(TargetName.Length + 1), (byte)ADType.CompleteLocalName }
                        .Concat(Encoding.ASCII.GetBytes(TargetName)).ToArray();
                    Event(send, gap, (byte)GapEvent.LE_Advertising_Report, new[] { (byte)Advt_Report_Type.rtConnectableUndirected, (byte)GapLeAddressType.Public }
                        .Concat(Target.AddressBytes).Concat(new[] { TargetRssi, (byte)advertData.Length }).Concat(advertData).ToArray());
                    break;
                case GapCommand.LE_Cancel_Scan:
                    Print("LE scan cancelled");
                    Respond(send, gap, (byte)command);
                    break;
                case GapCommand.LE_Set_Advertising_Data:
                    Print("advertising data set: " + Hex(data));
                    Respond(send, gap, (byte)command);
                    break;
                case GapCommand.LE_Set_Scan_Response_Data:
                    Print("scan response data set: " + Hex(data));
                    Respond(send, gap, (byte)command);
                    break;
                case GapCommand.LE_Advertising_Enable:
                    Advertise(data, send);
                    break;
                default:
                    Print($"GAP {command}: not supported");
                    Respond(send, gap, (byte)command, ReturnStatus.UnimplementedCommand);
                    break;
            }
        }

        /// <summary>
        /// LAP and reserved (5), the inquiry length in units of 1.28 s (2), the most responses. The set-top box answers at
        /// once with an extended inquiry result; the inquiry ends when its time is up unless it is cancelled first.
        /// </summary>
        private void Inquiry(byte[] request, Action<byte[]> send)
        {
            int length = BitConverter.ToUInt16(request, 5);
            Print($"inquiry for {length} x 1.28 s, up to {request[7]} responses: 1 device ({Target})");
            Respond(send, SubSystem.GAP, (byte)GapCommand.Perform_Inquiry);
            // Address, page scan repetition mode (1), class of device (3), clock offset (2), RSSI and the extended inquiry
            // response entries (their number (2), none: the name takes a name request).
            Event(send, SubSystem.GAP, (byte)GapEvent.Extended_Inquiry_Entry_Result, Target.AddressBytes.Concat(new byte[] { 1 })
                .Concat(BitConverter.GetBytes(TargetClassOfDevice).Take(3)).Concat(new byte[2]).Concat(new[] { TargetRssi }).Concat(new byte[2]).ToArray());
            inquiry?.Dispose();
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (stateLock)
                {
                    if (inquiry != timer) return;
                    inquiry = null;
                }
                timer.Dispose();
                Print("inquiry complete");
                try
                {
                    Event(send, SubSystem.GAP, (byte)GapEvent.Inquiry_Result, new byte[] { 1 });
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    // The host has gone.
                }
            });
            inquiry = timer;
            timer.Change(length * 1280, Timeout.Infinite);
        }

        /// <summary>
        /// Enable, the advertising parameters (interval min and max (2 + 2), channel map, scan and connect filters), the
        /// connectability parameters (mode, own and direct address types, direct address (6)). The set-top box connects
        /// to connectable advertising and to advertising directed to its address, as the master of the link, while it
        /// has no link; advertising directed to another address times out.
        /// </summary>
        private void Advertise(byte[] request, Action<byte[]> send)
        {
            var mode = (GapLeConnectabilityMode)request[8];
            var direct = new Address(request.Skip(11).Take(6));
            bool reached = connectionId == 0 && (mode == GapLeConnectabilityMode.Connectable || mode == GapLeConnectabilityMode.DirectConnectable && direct.Equals(Target));
            if (reached) connectionId = ++lastConnectionId;
            Print($"LE advertising ({mode}{(mode == GapLeConnectabilityMode.DirectConnectable ? " to " + direct : "")}): "
                + (reached ? $"{Target} connected as {connectionId}" : "no connection"));
            Respond(send, SubSystem.GAP, (byte)GapCommand.LE_Advertising_Enable);
            // LE connection complete: address type, address, status, role (the board is the slave).
            if (reached)
            {
                Event(send, SubSystem.GAP, (byte)GapEvent.LE_Connection_Complete, new[] { (byte)GapLeAddressType.Public }.Concat(Target.AddressBytes).Concat(new byte[] { 0, 0 }).ToArray());
                // GATT connection: connection id (4), connection type, MTU (2), address.
                Event(send, SubSystem.GATT, (byte)GattProfile.GattEventType.Connection_Device_Connection, BitConverter.GetBytes(connectionId)
                    .Concat(new[] { LeLink }).Concat(BitConverter.GetBytes(DefaultMtu)).Concat(Target.AddressBytes).ToArray());
            }
            else if (mode == GapLeConnectabilityMode.DirectConnectable)
                Event(send, SubSystem.GAP, (byte)GapEvent.LE_Connection_Complete, new[] { request[10] }.Concat(direct.AddressBytes)
                    .Concat(new byte[] { (byte)HciErrorCodes.HCI_ERROR_CODE_DIRECTED_ADVERTISING_TIMEOUT, 0 }).ToArray());
        }

        private void Gatt(GattProfile.GattCommand command, byte[] data, Action<byte[]> send)
        {
            const SubSystem gatt = SubSystem.GATT;
            switch (command)
            {
                case GattProfile.GattCommand.Initialize:
                    Print("GATT initialised");
                    Respond(send, gatt, (byte)command);
                    break;
                case GattProfile.GattCommand.Handle_Value_Notification:
                {
                    // Connection id (4), attribute handle (2), the value: a key report, the usage of the key held (2,
                    // little-endian) or none when it is released.
                    uint id = BitConverter.ToUInt32(data, 0);
                    byte[] value = data.Skip(6).ToArray();
                    bool linked = id != 0 && id == connectionId;
                    string key = value.Any(b => b != 0) ? $"key 0x{value[0] | value.ElementAtOrDefault(1) << 8:X4} pressed" : "key released";
                    Print(linked ? $"notification to {Target} (connection {id}) on handle {BitConverter.ToUInt16(data, 4)}: {Hex(value)}, {key}"
                        : $"notification on connection {id}: no such connection");
                    Respond(send, gatt, (byte)command, linked ? ReturnStatus.Success : ReturnStatus.InvalidParameters);
                    break;
                }
                case GattProfile.GattCommand.Disconnect:
                {
                    // Connection id (4); the link ends with a disconnection event: connection id, connection type, address.
                    uint id = BitConverter.ToUInt32(data, 0);
                    bool linked = id != 0 && id == connectionId;
                    Print(linked ? $"{Target} (connection {id}) disconnected" : $"disconnect connection {id}: no such connection");
                    Respond(send, gatt, (byte)command, linked ? ReturnStatus.Success : ReturnStatus.InvalidParameters);
                    if (!linked) break;
                    connectionId = 0;
                    Event(send, gatt, (byte)GattProfile.GattEventType.Connection_Device_Disconnection,
                        BitConverter.GetBytes(id).Concat(new[] { LeLink }).Concat(Target.AddressBytes).ToArray());
                    break;
                }
                default:
                    Print($"GATT {command}: not supported");
                    Respond(send, gatt, (byte)command, ReturnStatus.UnimplementedCommand);
                    break;
            }
        }
    }
}
