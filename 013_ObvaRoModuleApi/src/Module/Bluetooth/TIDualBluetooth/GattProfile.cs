/*
 * Turns calls on this object into GATT commands for the dual-mode module and turns the module's
 * asynchronous GATT messages back into .NET events. Each outgoing method builds a flat byte
 * payload and hands it to module.SendGattCommand with a GattCommand code. Most payloads start with
 * a 4-byte connection id followed by 2-byte handles, each written with BitConverter in host byte
 * order. A few methods return the module's reply bytes as they are. Incoming messages go the other
 * way: HandleAsyncGattMessage maps the message opCode to a GattEventType, parses the data into a
 * GattEventData subclass and raises GattEvent on a thread-pool task.
 */
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs.GattEvents;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Attribute = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Attribute;
using Service = ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth {
    /// <summary>
    /// Holds no state of its own apart from the module reference and the GattEvent subscriber list,
    /// so every outgoing call goes straight to module.SendGattCommand without caching or queuing.
    /// </summary>
    public class GattProfile
    {
        /// <summary>
        /// Raised from inside Task.Run, so handlers run on a thread-pool thread rather than on the
        /// thread that delivered the module message. A handler sets Handled on the event data to
        /// stop the warning that is traced after all handlers return.
        /// </summary>
        public event EventHandler<GattEventData> GattEvent;
        private const string traceCat = "GattProfile";
        /// <summary>
        /// Assigned once in the constructor and used as the only transport for every command in
        /// this class.
        /// </summary>
        private readonly TIDualBluetooth module;

        /// <summary>
        /// The numeric value of each member identifies the command passed to SendGattCommand, so
        /// renumbering or reordering members changes which command a method sends. Members 51 to 57
        /// cover the local attribute table used by UploadService, UploadGattAttributes,
        /// GetAttribute, GetServices and LoadTableFromFlash.
        /// </summary>
        public enum GattCommand : byte
        {
            Initialize = 0,
            Cleanup = 1,
            Register_Connection_Events = 2,
            Un_Register_Connection_Events = 3,
            Connection_Request_Response = 4,
            Connect = 5,
            Disconnect = 6,
            Get_Incoming_Connection_Mode = 7,
            Set_Incoming_Connection_Mode = 8,
            Register_SDP_Record = 9,
            Register_Service = 10,
            Un_Register_Service = 11,
            Register_Service_SDP_Record = 12,
            Read_Response = 13,
            Write_Response = 14,
            Execute_Write_Response = 15,
            Error_Response = 16,
            Handle_Value_Indication = 17,
            Handle_Value_Notification = 18,
            Verify_Signature = 19,
            Service_Changed_Read_Response = 20,
            Service_Changed_CCCD_Read_Response = 21,
            Service_Changed_Indication = 22,
            Exchange_MTU_Request = 23,
            Discover_Services = 24,
            Discover_Services_By_UUID = 25,
            Discover_Included_Services = 26,
            Discover_Characteristics = 27,
            Discover_Characteristic_Descriptors = 28,
            Read_Value_Request = 29,
            Read_Long_Value_Request = 30,
            Read_Value_By_UUID_Request = 31,
            Read_Multiple_Values_Request = 32,
            Write_Request = 33,
            Write_Without_Response_Request = 34,
            Signed_Write_Without_Response = 35,
            Prepare_Write_Request = 36,
            Execute_Write_Request = 37,
            Handle_Value_Confirmation = 38,
            Start_Service_Discovery = 39,
            Start_Service_Discovery_Handle_Range = 40,
            Stop_Service_Discovery = 41,
            Cancel_Transaction = 42,
            Query_Maximum_Supported_MTU = 43,
            Change_Maximum_Supported_MTU = 44,
            Query_Connection_MTU = 45,
            Query_Connection_ID = 46,
            Query_Transaction_Opcode = 47,
            Set_Queuing_Parameters = 48,
            Get_Queuing_Parameters = 49,
            Query_Service_Range_Availability = 50,
            AddService = 51,
            AddAtt = 52,
            GetDeviceIds = 53,
            StoreTableToFlash = 54,
            RetrieveTableFromFlash = 55,
            GetServices = 56,
            GetAtt = 57
        }

        /// <summary>
        /// HandleAsyncGattMessage casts the raw message opCode to this type. A code missing from
        /// the list is not rejected; it falls through to the default branch and is traced as a
        /// plain number.
        /// </summary>
        public enum GattEventType : int
        {
            Connection_Device_Connection_Request = 0x0,
            Connection_Device_Connection = 0x1,
            Connection_Device_Connection_Confirmation = 0x2,
            Connection_Device_Disconnection = 0x3,
            Connection_Device_Connection_MTU_Update = 0x4,
            Connection_Server_Indication = 0x5,
            Connection_Server_Notification = 0x6,
            Connection_Service_Database_Updatev = 0x7,
            Connection_Service_Changed_Read_Requestv = 0x8,
            Connection_Service_Changed_Confirmation = 0x9,
            Connection_Device_Buffer_Empty = 0xA,
            Connection_Service_Changed_CCCD_Read_Request = 0xB,
            Connection_Service_Changed_CCCD_Update = 0xC,
            Server_Device_Connection = 0xD,
            Server_Device_Disconnection = 0xE,
            Server_Read_Request = 0xF,
            Server_Write_Request = 0x10,
            Server_Signed_Write_Request = 0x11,
            Server_Execute_Write_Request = 0x12,
            Server_Execute_Write_Confirmation = 0x13,
            Server_Confirmation_Response = 0x14,
            Server_Device_Connection_MTU_Update = 0x15,
            Server_Device_Buffer_Empty = 0x16,
            Client_Error_Response = 0x17,
            Client_Service_Discovery_Response = 0x18,
            Client_Service_Discovery_By_UUID_Response = 0x19,
            Client_Included_Services_Discovery_Response = 0x1A,
            Client_Characteristic_Discovery_Response = 0x1B,
            Client_Characteristic_Descriptor_Discovery_Response = 0x1C,
            Client_Read_Response = 0x1D,
            Client_Read_Long_Response = 0x1E,
            Client_Read_By_UUID_Response = 0x1F,
            Client_Read_Multiple_Response = 0x20,
            Client_Write_Response = 0x21,
            Client_Prepare_Write_Response = 0x22,
            Client_Execute_Write_Response = 0x23,
            Client_Exchange_MTU_Response = 0x24,
            Service_Discovery_Indication = 0x25,
            Service_Discovery_Complete = 0x26
        };

        /// <summary>
        /// Attribute Protocol opcodes as defined by the Bluetooth Core specification. Write_Command
        /// (0x52) is Write_Request (0x12) with the command flag 0x40 set. Signed_Write_Command
        /// (0xD2) also sets the authentication-signature flag 0x80.
        /// </summary>
        public enum AttOpCode : int
        {
            Error_Response = 0x01,
            Exchange_MTU_Request = 0x02,
            Exchange_MTU_Response = 0x03,
            Find_Information_Request = 0x04,
            Find_Information_Response = 0x05,
            Find_By_Type_Value_Request = 0x06,
            Find_By_Type_Value_Response = 0x07,
            Read_By_Type_Request = 0x08,
            Read_By_Type_Response = 0x09,
            Read_Request = 0x0A,
            Read_Response = 0x0B,
            Read_Blob_Request = 0x0C,
            Read_Blob_Response = 0x0D,
            Read_Multiple_Request = 0x0E,
            Read_Multiple_Response = 0x0F,
            Read_by_Group_Type_Request = 0x10,
            Read_by_Group_Type_Response = 0x11,
            Write_Request = 0x12,
            Write_Response = 0x13,
            Write_Command = 0x52,
            Prepare_Write_Request = 0x16,
            Prepare_Write_Response = 0x17,
            Execute_Write_Request = 0x18,
            Execute_Write_Response = 0x19,
            Handle_Value_Notification = 0x1B,
            Handle_Value_Indication = 0x1D,
            Handle_Value_Confirmation = 0x1E,
            Signed_Write_Command = 0xD2
        };
        /// <summary>
        /// Attribute Protocol error codes from the Bluetooth Core specification, running from 0x01
        /// to 0x11.
        /// </summary>
        public enum AttError : int
        {
            INVALID_HANDLE = 0x01,
            READ_NOT_PERMITTED = 0x02,
            WRITE_NOT_PERMITTED = 0x03,
            INVALID_PDU = 0x04,
            INSUFFICIENT_AUTHENTICATION = 0x05,
            REQUEST_NOT_SUPPORTED = 0x06,
            INVALID_OFFSET = 0x07,
            INSUFFICIENT_AUTHORIZATION = 0x08,
            PREPARE_QUEUE_FULL = 0x09,
            ATTRIBUTE_NOT_FOUND = 0x0A,
            ATTRIBUTE_NOT_LONG = 0x0B,
            INSUFFICIENT_ENCRYPTION_KEY_SIZE = 0x0C,
            INVALID_ATTRIBUTE_VALUE_LENGTH = 0x0D,
            UNLIKELY_ERROR = 0x0E,
            INSUFFICIENT_ENCRYPTION = 0x0F,
            UNSUPPORTED_GROUP_TYPE = 0x10,
            INSUFFICIENT_RESOURCES = 0x11
        };

        public enum GattReqErrorType : int
        {
            ErrorResponse = 0x0,
            ProtocolTimeout = 0x1,
            PrepareWriteDataMismatch = 0x2
        }

        /// <summary>
        /// The module is stored without a null check, so a null module only shows up as a
        /// NullReferenceException on the first command sent.
        /// </summary>
        public GattProfile(TIDualBluetooth module)
        {
            this.module = module;
        }

        public void Cleanup()
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            module.SendGattCommand(GattCommand.Cleanup, null);
        }

        public void Initialize()
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            module.SendGattCommand(GattCommand.Initialize, null);
        }

        /// <summary>
        /// Registers the handle range of a local service in the module's table. The payload is the
        /// start handle bytes followed by the end handle bytes, each produced by BitConverter at
        /// the property's own width. The service's attributes are sent separately through
        /// UploadGattAttributes.
        /// </summary>
        public void UploadService(Service service)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: Service 0x{service.StartHandle:X4}->0x{service.EndHandle:X4}", traceCat);

            var startHandle = BitConverter.GetBytes(service.StartHandle);
            var endHandle = BitConverter.GetBytes(service.EndHandle);
            var payload = new List<byte>(startHandle);
            payload.AddRange(endHandle);
            module.SendGattCommand(GattCommand.AddService, payload.ToArray());
        }

        /// <summary>
        /// Sends one AddAtt command per attribute, in array order, skipping null slots. A null
        /// array throws ArgumentNullException from the LINQ Where call before anything is sent. A
        /// failure part-way through leaves the earlier attributes already added on the module.
        /// </summary>
        public void UploadGattAttributes(Attribute[] gattAttributes)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);

            foreach (var attribute in gattAttributes.Where(att => att != null))
            {
                // GetRaw supplies the serialised attribute, and ToArray copies it into the array
                // SendGattCommand takes.
                module.SendGattCommand(GattCommand.AddAtt, attribute.GetRaw().ToArray());
                System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"-> Gatt attribute 0x{attribute.Handle:X4} added.", traceCat);
            }
        }

        /// <summary>
        /// Sends Register_Service with no payload, so the service argument only feeds the trace
        /// line and receives the id. The reply is read as a 4-byte id at offset 0, stored in
        /// service.Id, and a 2-byte value at offset 4, which is returned. A reply shorter than 6
        /// bytes makes BitConverter throw after nothing has been stored, or after only the id has
        /// been stored.
        /// </summary>
        public int RegisterService(Service service)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: Start handle=0x{service.StartHandle:X4}", traceCat);
            var data = module.SendGattCommand(GattCommand.Register_Service, null);
            service.Id = BitConverter.ToUInt32(data, 0);
            // The 2-byte value is widened to int for the caller. For example, reply bytes 07 00 00
            // 00 03 00 on a little-endian host give Id 7 and a return value of 3.
            return BitConverter.ToUInt16(data, 4);
        }

        public void UnRegisterService(int serviceNum)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: {serviceNum}", traceCat);
            // Only the low byte of serviceNum is sent. For example, 257 goes out as 1 and 256 goes
            // out as 0.
            module.SendGattCommand(GattCommand.Un_Register_Service, new[] { (byte)serviceNum });
        }

        /// <summary>
        /// Sends a handle-value notification as connection id, then handle, then the value bytes
        /// copied as given. For example, connId 1, handle 0x0025 and payload AA BB on a
        /// little-endian host become 01 00 00 00 25 00 AA BB. An empty payload is allowed and
        /// leaves a 6-byte command.
        /// </summary>
        public void Notify(uint connId, ushort attHandle, IEnumerable<byte> payload)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: ConnId={connId}, Handle=0x{attHandle:X4}", traceCat);

            var tmp = new List<byte>(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(attHandle));
            tmp.AddRange(payload);

            module.SendGattCommand(GattCommand.Handle_Value_Notification, tmp.ToArray());
        }

        /// <summary>
        /// Sends the handle as 2 bytes and returns the module's reply unparsed. Interpreting the
        /// attribute bytes is left to the caller.
        /// </summary>
        public byte[] GetAttribute(ushort handle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            return module.SendGattCommand(GattCommand.GetAtt, BitConverter.GetBytes(handle));
        }

        /// <summary>
        /// Builds a 6-byte payload: a 4-byte connection id and a 2-byte handle. The method returns
        /// nothing. Read data reaches callers only through GattEvent, where Client_Read_Response is
        /// parsed by GattClientReadResponseEventData.
        /// </summary>
        public void ReadValueRequest(uint connId, ushort attHandle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, attHandle=0x{attHandle:X4}", traceCat);
            var payload = new List<byte>();
            payload.AddRange(BitConverter.GetBytes(connId));
            payload.AddRange(BitConverter.GetBytes(attHandle));

            module.SendGattCommand(GattCommand.Read_Value_Request, payload.ToArray());
        }

        /// <summary>
        /// Same layout as ReadValueRequest with the 2-byte offset appended, giving 8 bytes. For
        /// example, offset 0x16 adds 16 00 on a little-endian host. The reply arrives as
        /// Client_Read_Long_Response, which HandleAsyncGattMessage parses with the same type used
        /// for plain reads.
        /// </summary>
        public void ReadLongValueRequest(uint connId, ushort attHandle, ushort attOffset)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, attHandle=0x{attHandle:X4}, attOffset=0x{attOffset:X}", traceCat);
            var payload = new List<byte>();
            payload.AddRange(BitConverter.GetBytes(connId));
            payload.AddRange(BitConverter.GetBytes(attHandle));
            payload.AddRange(BitConverter.GetBytes(attOffset));
            module.SendGattCommand(GattCommand.Read_Long_Value_Request, payload.ToArray());
        }

        /// <summary>
        /// Payload is connection id, then handle, then the value bytes unchanged. The outcome
        /// arrives later through GattEvent as either Client_Write_Response or
        /// Client_Error_Response.
        /// </summary>
        public void WriteRequest(uint connId, ushort attHandle, ICollection<byte> payload)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, attHandle=0x{attHandle:X4}", traceCat);
            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(attHandle));
            tmp.AddRange(payload);

            module.SendGattCommand(GattCommand.Write_Request, tmp.ToArray());
        }

        /// <summary>
        /// Uses the same byte layout as WriteRequest but sends Write_Without_Response_Request, so
        /// no write-response event is tied to this call.
        /// </summary>
        public void WriteRequestNoResponse(uint connId, ushort attHandle, ICollection<byte> payload, bool waitSync = false)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, attHandle=0x{attHandle:X4}", traceCat);

            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(attHandle));
            tmp.AddRange(payload);

            module.SendGattCommand(GattCommand.Write_Without_Response_Request, tmp.ToArray());
        }

        /// <summary>
        /// Sends no payload and returns the module's raw reply for the caller to decode.
        /// </summary>
        public byte[] GetServices()
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, MethodBase.GetCurrentMethod().Name, traceCat);
            return module.SendGattCommand(GattCommand.GetServices, null);
        }

        /// <summary>
        /// The default range 0x0001 to 0xFFFF covers the whole ATT handle space; handle 0x0000 is
        /// not a valid attribute handle.
        /// </summary>
        public void DiscoverServices(uint connId, ushort startHandle = 0x0001)
        {
            DiscoverServices(connId, startHandle, 0xffff);
        }

        /// <summary>
        /// Builds an 8-byte payload: 4-byte connection id, 2-byte start handle, 2-byte end handle.
        /// Discovered services come back as Client_Service_Discovery_Response events rather than as
        /// a return value.
        /// </summary>
        public void DiscoverServices(uint connId, ushort startHandle, ushort endHandle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, startHandle=0x{startHandle:X4}, endHandle=0x{endHandle:X4}", traceCat);
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(connId));
            data.AddRange(BitConverter.GetBytes(startHandle));
            data.AddRange(BitConverter.GetBytes(endHandle));
            module.SendGattCommand(GattCommand.Discover_Services, data.ToArray());
        }

        /// <summary>
        /// Uses the same 8-byte layout as DiscoverServices; only the command code differs. Results
        /// arrive as Client_Characteristic_Discovery_Response events.
        /// </summary>
        public void DiscoverCharacteristics(uint connId, ushort startHandle, ushort endHandle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, startHandle=0x{startHandle:X4}, endHandle=0x{endHandle:X4}", traceCat);

            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(startHandle));
            tmp.AddRange(BitConverter.GetBytes(endHandle));
            module.SendGattCommand(GattCommand.Discover_Characteristics, tmp.ToArray());
        }

        /// <summary>
        /// Uses the same connection, start and end layout. Results arrive as
        /// Client_Characteristic_Descriptor_Discovery_Response events.
        /// </summary>
        public void DiscoverCharacteristicDescriptors(uint connId, ushort startHandle, ushort endHandle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, startHandle=0x{startHandle:X4}, endHandle=0x{endHandle:X4}", traceCat);

            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(startHandle));
            tmp.AddRange(BitConverter.GetBytes(endHandle));
            module.SendGattCommand(GattCommand.Discover_Characteristic_Descriptors, tmp.ToArray());
        }

        /// <summary>
        /// Uses the same connection, start and end layout, sent as Discover_Included_Services.
        /// Results arrive as Client_Included_Services_Discovery_Response events.
        /// </summary>
        public void DiscoverIncludes(uint connId, ushort startHandle, ushort endHandle)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}, startHandle={startHandle:X4}, endHandle={endHandle:X4}", traceCat);

            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            tmp.AddRange(BitConverter.GetBytes(startHandle));
            tmp.AddRange(BitConverter.GetBytes(endHandle));
            module.SendGattCommand(GattCommand.Discover_Included_Services, tmp.ToArray());
        }

        public void StartServiceDiscovery(uint connId)
        {
            System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"{MethodBase.GetCurrentMethod().Name}: connId={connId}", traceCat);
            var tmp = new List<byte>();
            tmp.AddRange(BitConverter.GetBytes(connId));
            // The literal 0 is an int, so GetBytes appends four zero bytes and the full payload is
            // 8 bytes. Changing the literal's type, for example to (ushort)0, would change the
            // payload length.
            tmp.AddRange(BitConverter.GetBytes(0));
            module.SendGattCommand(GattCommand.Start_Service_Discovery, tmp.ToArray());
        }

        /// <summary>
        /// Sends no payload and ignores the module's reply. Unlike the other methods, it writes no
        /// trace line.
        /// </summary>
        public void LoadTableFromFlash()
        {
            module.SendGattCommand(GattCommand.RetrieveTableFromFlash, null);
        }

        #region Event Handling
        /// <summary>
        /// Converts one asynchronous module message into at most one GattEvent. Each handled opCode
        /// selects a parser for commandReturn.data. Server_Read_Request and the connection MTU
        /// update are only traced and raise no event. Unknown codes are traced at error level.
        /// Parser exceptions propagate to the caller, because nothing here catches them.
        /// </summary>
        internal void HandleAsyncGattMessage(TIDualBTProtocolHandler.CommandReturn commandReturn)
        {
            GattEventData ged = null;
            // The cast performs no range check, so any opCode value reaches the switch, and
            // unlisted values land in the default branch.
            switch ((GattEventType)commandReturn.opCode)
            {
                case GattEventType.Connection_Device_Connection:
                    // A connection uses a dedicated factory method, while a disconnection uses the
                    // general Create of the same event type.
                    ged = GattConnectionDeviceEventData.CreateConnectionDeviceConnectionEvent(commandReturn.data);
                    break;

                case GattEventType.Connection_Device_Disconnection:
                    ged = GattConnectionDeviceEventData.Create(commandReturn.data);
                    break;

                case GattEventType.Service_Discovery_Indication:
                    ged = GattServiceDiscoveryEventData.Create(commandReturn.data);
                    break;

                case GattEventType.Client_Service_Discovery_Response:
                    ged = GattClientServiceDiscoveryResponseEventData.Create(commandReturn.data);
                    break;

                case GattEventType.Client_Included_Services_Discovery_Response:
                    ged = GattClientIncludedServiceDiscoveryResponseEventData.Create(commandReturn.data);
                    break;
                case GattEventType.Client_Characteristic_Discovery_Response:
                    ged = GattClientCharacteristicDiscoveryResponseEventData.Create(commandReturn.data);
                    break;
                case GattEventType.Client_Characteristic_Descriptor_Discovery_Response:
                    ged = GattClientCharacteristicDescriptorDiscoveryResponseEventData.Create(commandReturn.data);
                    break;
                case GattEventType.Client_Write_Response:
                    ged = GattClientWriteResponseEventData.Create(commandReturn.data);
                    break;
                // Plain and long read responses share one parser, so subscribers receive both as
                // the same event data type.
                case GattEventType.Client_Read_Response:
                case GattEventType.Client_Read_Long_Response:
                    ged = GattClientReadResponseEventData.Create(commandReturn.data);
                    break;

                case GattEventType.Client_Error_Response:
                    ged = GattClientErrorResponseEventData.Create(commandReturn.data);
                    break;
                // No event data is created here, so ged stays null and subscribers are never told
                // about server read requests.
                case GattEventType.Server_Read_Request:
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"No action on GATT event '{(GattEventType)commandReturn.opCode}'.", traceCat);
                    break;
                case GattEventType.Server_Write_Request:
                    ged = GattServerWriteRequestEventData.Create(commandReturn.data);
                    break;

                case GattEventType.Connection_Server_Notification:
                    ged = GattConnectionServerNotification.Create(commandReturn.data);
                    break;
                case GattEventType.Connection_Device_Connection_MTU_Update:
                    // The parsed MTU update is used only for its text in the trace line and is not
                    // passed on to subscribers.
                    var gcdcMtuUpdate = GattConnectionDeviceConnectionMtuUpdate.Create(commandReturn.data);
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"GATT event - device conn MTU update: {gcdcMtuUpdate}.", traceCat);
                    break;
                default:
                    System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle GATT event '{(GattEventType)commandReturn.opCode}'.", traceCat);
                    break;
            }
            // ged is null for the trace-only branches and for the default branch, so only parsed
            // events are traced and published.
            if (ged != null)
            {
                System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"GATT event: {ged}", traceCat);
                // Checking for subscribers first avoids scheduling a task when nobody is
                // listening.
                if (GattEvent != null)
                {
                    Task.Run(() =>
                       {
                           // The null-conditional invoke repeats the subscriber check, because
                           // handlers may detach between scheduling the task and running it.
                           GattEvent?.Invoke(this, ged);
                           // Invoke runs the subscribed handlers one after another, so Handled is
                           // read only after every handler has returned. An exception from a
                           // handler ends the task before this check, and the task returned by
                           // Task.Run is not awaited here.
                           if (!ged.Handled)
                           {
                               System.Diagnostics.Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceWarning, $"Unhandled Gatt Event: {ged.EventType}");
                           }
                       });
                }
            }
        }
        #endregion
    }
}
