/*
 * Drives one dual-mode Bluetooth module board at a given position through a protocol handler. It
 * turns typed GAP, GATT, HID and stack-controller requests into synchronous command/response
 * exchanges, and turns asynchronous messages from the module into .NET events. Those four kinds of
 * command go through the Send*Command methods, which hold moduleLock, so a compound operation such
 * as SendHidReport or FirmwareVersion can hold the same lock around several steps. SendHidReport
 * is where the two paths meet: it blocks on a reset event that HandleAsyncHidMessage sets when the
 * module acknowledges the write. Init must run before CurrentActiveConfig is used, and it resets
 * the GATT stack only when the module is not set to auto-load a stored configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObvaRo.Module.Bluetooth.TIDualBluetooth.Structs;
using ObvaRo.MiroMex;
using System.Diagnostics;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth
{
    /// <summary>
    /// One instance serves the board at one position. Its protocolHandler is bound to that position
    /// at construction, so each command it sends goes to that board.
    /// </summary>
    public class TIDualBluetooth : IModuleBoard
    {
        /// <summary>
        /// Raised after a HID report is acknowledged and after a GATT notification command returns
        /// without throwing. ModuleId is set to PositionId, so a listener attached to several
        /// boards can tell which one sent.
        /// </summary>
        public event EventHandler<CommandEventArgs>                                CommandSentEvent;
        public event EventHandler<GapInquiryEntryResult>                           GapInquiryEntryResultEvent;
        public event EventHandler                                                  GapInquiryResultEvent;
        public event EventHandler<GapRemoteNameEventData>                          GapRemoteNameResultEvent;
        public event EventHandler<GapLeConnectionCompleteEventData>                GapLeConnectionCompleteEvent;
        public event EventHandler<GapLeDisconnectionCompleteEventData>             GapLeDisconnectionCompleteEvent;
        public event EventHandler<GattConnectionDeviceConnectionEventData>         GattConnectionDeviceConnectionEvent;
        /// <summary>
        /// Relayed from the protocol handler's own stall event, with this board substituted as the
        /// sender.
        /// </summary>
        public event EventHandler                                                  ModuleStalledEvent;
        /// <summary>
        /// The HidInfo passed to the open and close events has only the fields its event decodes
        /// filled in; the other fields keep their defaults.
        /// </summary>
        public event EventHandler<HidInfo>                                         OpenIndicationEvent;
        public event EventHandler<HidInfo>                                         OpenConfimationEvent;
        public event EventHandler<HidInfo>                                         CloseIndicationEvent;

        /// <summary>
        /// Serializes command traffic to the board. Monitor locks are reentrant, so a method that
        /// already holds this lock can call a Send*Command method, which takes it again, without
        /// deadlocking.
        /// </summary>
        private readonly object                       moduleLock = new object();
        /// <summary>
        /// Created unsignaled and in manual-reset mode, so once set it stays set until
        /// SendHidReport resets it before the next write.
        /// </summary>
        private readonly ManualResetEvent             hidDataWriteManualResetEvent = new ManualResetEvent(false);
        private readonly int                          positionId;
        private readonly IModuleHost                  host;
        private readonly TIDualBTProtocolHandler      protocolHandler;
        private readonly TIDualBluetoothDeviceInfo    deviceInfo;
        /// <summary>
        /// Written by HandleAsyncHidMessage just before it sets the reset event, and read by
        /// SendHidReport only after WaitOne returns true. The event is what orders the write before
        /// the read across the two threads.
        /// </summary>
        private          TIDualBTProtocolHandler.CommandReturn hidDataWriteResponse;
        /// <summary>
        /// Stays null until Init runs; CurrentActiveConfig checks for that and throws
        /// ModuleNotInitialisedException.
        /// </summary>
        private          DeviceConfigDictionary       deviceConfigDictionary;

        internal TIDualBluetooth(IModuleHost host, int positionId, ModuleHostProtocolHandler moduleHostProtocolHandler )
        {
            this.host = host;
            this.positionId = positionId;
            deviceInfo = new TIDualBluetoothDeviceInfo(new Version(2, 0), "Dual BT based on TI CC2564");
            // The position is narrowed to a byte, so only its low 8 bits reach the handler; for
            // example a positionId of 257 becomes 1.
            protocolHandler = new TIDualBTProtocolHandler(moduleHostProtocolHandler, (byte)positionId );
            // From here on every asynchronous message from the module is routed through
            // AsyncMessageHandler.
            protocolHandler.AsyncMessageEvent   += AsyncMessageHandler;
            protocolHandler.ModuleStalledEvent += delegate( object sender, EventArgs args ) { if (ModuleStalledEvent != null) ModuleStalledEvent(this, args); };
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"BT module board at position '{positionId}' constructed.", "BLUETOOTH");
        }

        /// <summary>
        /// The lock statement and Monitor.Enter both acquire moduleLock, and leaving the lock block
        /// releases only the first. The calling thread therefore keeps one hold on moduleLock after
        /// returning, which blocks other threads' commands until ReleaseModule is called on this
        /// same thread.
        /// </summary>
        public void LockModule()
        {
            lock (moduleLock)
            {
                System.Threading.Monitor.Enter(moduleLock);
            }
        }

        /// <summary>
        /// Enter via the lock statement (+1), Monitor.Exit (-1), then leaving the block (-1) gives
        /// a net release of one hold. That undoes the hold left by LockModule, so the two calls
        /// must be paired and made on the same thread.
        /// </summary>
        public void ReleaseModule()
        {
            lock (moduleLock)
            {
                System.Threading.Monitor.Exit(moduleLock);
            }
        }

        /// <summary>
        /// Prepares the GATT stack and the configuration dictionary. When the module reports that
        /// it auto-loads a stored configuration, the GATT reset is skipped, so that configuration
        /// is not wiped.
        /// </summary>
        public void Init()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "Init()", "BLUETOOTH");

            // Reading the flag is itself a stack-controller command, so Init fails here if the
            // module does not answer.
            if (!ConfigAutoLoadFlag)
            {
                // Any exception from Cleanup is swallowed and only traced, because Cleanup can
                // fail on a stack that was never initialised.
                try
                {
                    SendGattCommand(GattCommand.Cleanup, null);
                }
                catch (Exception)
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "GattCommand.Cleanup returned an error. That's OK if the stack has not yet been init'd.", "BLUETOOTH");
                }

                // Initialize is not guarded, so a failure here propagates out of Init, and the
                // dictionary below is not created.
                SendGattCommand(GattCommand.Initialize, null);

                //  Ensure we have all the services unregistered.  eg in case the device has not
                //  been power-cycled but the host pc has been rebooted.
                SendGattCommand(GattCommand.Un_Register_Service, BitConverter.GetBytes(0));
                // BitConverter.GetBytes on an int yields four bytes in machine order; on a
                // little-endian host 1 becomes 01 00 00 00.
                SendGattCommand(GattCommand.Un_Register_Service, BitConverter.GetBytes(1));
            }

            // The dictionary is created on both paths, after any GATT reset has finished.
            deviceConfigDictionary = new DeviceConfigDictionary(this);
        }


        /// <summary>
        /// Reads and writes the active configuration name through the dictionary; both accessors
        /// throw ModuleNotInitialisedException before Init.
        /// </summary>
        public string CurrentActiveConfig
        {
            get
            {
                if (deviceConfigDictionary == null)
                {
                    throw new ModuleNotInitialisedException();
                }
                return deviceConfigDictionary.GetValue(DeviceConfigDictionary.DeviceConfigKey.ActiveConfig);
            }
            set
            {
                if (deviceConfigDictionary == null)
                {
                    throw new ModuleNotInitialisedException();
                }
                // Names of 24 characters or more are cut to their first 23; a 30-character name
                // keeps 23 characters, and a 23-character name is stored as it is. A null value
                // throws NullReferenceException at value.Length.
                string configName = value.Length < 24 
                    ? value 
                    : value.Substring(0, 23);
                deviceConfigDictionary.SetValue(DeviceConfigDictionary.DeviceConfigKey.ActiveConfig, configName);
            }
        }

        /// <summary>
        /// Asks the module to store its current configuration under a name, then turns on auto-load
        /// so later Init calls skip the GATT reset.
        /// </summary>
        public void StoreConfiguration(string configName)
        {
            if (string.IsNullOrEmpty(configName))
            {
                throw new Exception("Configuration name cannot be NULL or empty.");
            }

            // Same cut as CurrentActiveConfig: 24 or more characters become the first 23. The
            // limit counts characters, and the bytes sent are their UTF-8 encoding.
            if (configName.Length >= 24)
            {
                configName = configName.Substring(0, 23);
            }

            SendStackControllerCommand(StackControllerCommand.StoreConfiguration, System.Text.Encoding.UTF8.GetBytes(configName));
            // Set only after the store command returns without throwing; if the store fails, the
            // flag is left as it was.
            ConfigAutoLoadFlag = true;
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"Configuration {configName} stored and set to load on startup.", "BLUETOOTH");
        }

        /// <summary>
        /// Each read and each write is a round trip to the module; the value is not cached here.
        /// </summary>
        public bool ConfigAutoLoadFlag
        {
            get
            {
                byte[] data = SendStackControllerCommand(StackControllerCommand.GetConfigAutoLoadFlag, null);
                // Only the first response byte is used, and any nonzero value means true. An empty
                // response throws IndexOutOfRangeException.
                return data[0] != 0;
            }

            set
            {
                SendStackControllerCommand(StackControllerCommand.SetConfigAutoLoadFlag, new[] { value ? (byte)1 : (byte)0 });
            }
        }

        public ModuleFactory.ModuleType ModuleType
        {
            get { return ModuleFactory.ModuleType.DUAL_BT_TI; }
        }

        /// <summary>
        /// The first read queries the module for the serial number and marks the info as populated;
        /// later reads return the same object without talking to the module.
        /// </summary>
        public DeviceInfo DeviceInformation
        {
            get
            {
                if (!deviceInfo.IsPopulated)
                {
                    deviceInfo.SerialNumber = GetSerialNumber();
                    deviceInfo.IsPopulated  = true;
                }
                return deviceInfo;
            }
        }

        /// <summary>
        /// The outer lock keeps this read atomic with respect to other commands; the reentrant
        /// inner lock in SendStackControllerCommand does not block. The whole response payload is
        /// decoded as a UTF-8 string.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                lock (moduleLock)
                {
                    byte[] result = SendStackControllerCommand(StackControllerCommand.FirmwareVersion, null);
                    return System.Text.Encoding.UTF8.GetString(result);
                }
            }
        }

        public IModuleHost Host
        {
            get { return host; }
        }

        public int PositionId
        {
            get { return positionId; }
        }

        /// <summary>
        /// Sends a five-byte Set_Discoverability_Mode payload: the limited-discoverable mode value,
        /// the time, then three zero bytes.
        /// </summary>
        public void MakeDiscoverable(int time)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "MakeDiscoverable()", "BLUETOOTH");
            byte[] data = new byte[5];
            data[0]     = (byte)GapDiscoverabilityMode.LimitedDiscoverableMode;
            // Only the low 8 bits of time are kept; for example 300 becomes 44, and negative
            // values wrap as well.
            data[1]     = (byte)time;
            //  POWER_ON_IN_NON_DISCOVERABLE_MODE.
            data[2] = 0;
            //  POWER_ON_IN_NON_CONNECTABLE_MODE.
            data[3] = 0;
            //  POWER_ON_IN_NON_PAIRABLE_MODE.
            data[4] = 0;
            SendGapCommand(GapCommand.Set_Discoverability_Mode, data);
        }

        /// <summary>
        /// Asks the HID subsystem for its state and maps the first response byte onto
        /// HidServerState.
        /// </summary>
        public HidServerState GetServerState()
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "GetServerState()", "BLUETOOTH");
            byte[] data = SendHidCommand(HidCommand.Get_Server_State, null);
            if (data.Length < 1)
            {
                throw new BluetoothProtocolException("No data returned.");
            }
            // The byte is cast without a range check, so an unlisted value yields an unnamed enum
            // value instead of an exception.
            return (HidServerState) data[0];
        }

        /// <summary>
        /// Sends one HID report and blocks until the module's asynchronous write acknowledgement
        /// arrives, then checks its result code. The 7-byte header holds the HID id in bytes 0-3,
        /// the value 1 in byte 4, and the report length big-endian in bytes 5-6; the report bytes
        /// follow.
        /// </summary>
        public void SendHidReport(byte[] reportData, byte[] hidId)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "SendHidReport()", "BLUETOOTH");
            lock (moduleLock)
            {
                //  Order or parameters swapped w.r.t technical reference since this was what was needed for it to work...
                byte[] data = new byte[] { 0x00, 0x00, 0x00, 0x00, (byte) (int) 1, (byte) (reportData.Length >> 8), (byte) (reportData.Length) };
                // hidId overwrites the header from byte 0, so it is expected to be four bytes; a
                // longer id would overwrite the fixed byte and the length, and one longer than
                // seven bytes makes CopyTo throw.
                hidId.CopyTo(data, 0);
                // Example: a 300-byte report has length 0x012C, so bytes 5 and 6 are 0x01 and
                // 0x2C, and the buffer sent is 307 bytes long.
                byte[] totalData = new byte[data.Length + reportData.Length];
                data.CopyTo(totalData, 0);
                reportData.CopyTo(totalData, data.Length);

                // The event is reset before the command is sent, so an acknowledgement left over
                // from an earlier write cannot satisfy this wait, while an acknowledgement that
                // arrives before WaitOne is still caught because the event stays set.
                hidDataWriteManualResetEvent.Reset();
                SendHidCommand(HidCommand.Data_Write, totalData);
                CommandSentEvent?.Invoke(this, new CommandEventArgs() { ModuleId = PositionId });

                // Waits up to 5000 ms while still holding moduleLock, so other threads' commands
                // queue behind this report until it is acknowledged or times out.
                if (!hidDataWriteManualResetEvent.WaitOne(5000))
                {
                    string reason = "Timeout when waiting for async ACK from HidCommand.Data_Write.";
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, reason, "BLUETOOTH");
                    throw new Exception(reason);
                }

                if (hidDataWriteResponse.data.Length < 4)
                {
                    string reason = $"Should have at least 4 bytes returned. Have {hidDataWriteResponse.data.Length}.";
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, reason, "BLUETOOTH");
                    throw new Exception(reason);
                }

                // The first four bytes of the acknowledgement are decoded with the same conversion
                // used for HID ids, and are read as a result code where 0 means success.
                int result = BtTargetInfo.HidIdBytesToInt(hidDataWriteResponse.data);
                if (result != 0)
                {
                    BluetoothProtocolException bluetoothProtocolException = new BluetoothProtocolException("Error sending HID report", result);
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, bluetoothProtocolException.Message, "BLUETOOTH");
                    throw bluetoothProtocolException;
                }

            }

            // The delay runs after the lock is released, so other threads can send commands while
            // this caller sleeps.
            if (PostHidCommandDelay > 0)
            {
                Thread.Sleep(PostHidCommandDelay);
            }
        }

        /// <summary>
        /// Static, so one value applies to every board instance. It is a time in milliseconds, 100
        /// by default, and zero or a negative value skips the sleep.
        /// </summary>
        public static int PostHidCommandDelay { get; set; } = 100;

        /// <summary>
        /// The payload is the connection id (4 bytes in machine order), the attribute handle (2
        /// bytes) and then the notification bytes; for example connId 1 and handle 0x0010 give 01
        /// 00 00 00 10 00 on a little-endian host.
        /// </summary>
        public void SendGattNotification(int connId, UInt16 attributeHandle, byte[] payload)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "SendGattNotification()", "BLUETOOTH");
            List<byte> data = new List<byte>(BitConverter.GetBytes(connId));
            data.AddRange(BitConverter.GetBytes(attributeHandle));
            data.AddRange(payload);
            SendGattCommand(GattCommand.Handle_Value_Notification, data.ToArray());
            // Raised only after SendGattCommand returns, so a failed command raises no event.
            CommandSentEvent?.Invoke(this, new CommandEventArgs() { ModuleId = PositionId });
        }

        /// <summary>
        /// Dispatches each asynchronous message by the subsystem it came from. Messages from any
        /// other subsystem are traced as errors and dropped.
        /// </summary>
        protected void AsyncMessageHandler( object sender, TIDualBTProtocolHandler.CommandReturn commandReturn )
        {
            switch (commandReturn.subSystem)
            {
                case SubSystem.GAP:
                    HandleAsyncGapMessage(commandReturn);
                    break;

                case SubSystem.HID:
                    HandleAsyncHidMessage(commandReturn);
                    break;

                case SubSystem.GATT:
                    HandleAsyncGattMessage(commandReturn);
                    break;

                default:
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, 
                        $"Unable to handle async command from '{commandReturn.subSystem}' subsystem.", "BLUETOOTH");
                    break;
            }
        }

        /// <summary>
        /// Converts HID events into .NET events, and for a write acknowledgement hands the message
        /// to the thread waiting in SendHidReport. Unlisted event codes are traced and dropped.
        /// </summary>
        protected void HandleAsyncHidMessage(TIDualBTProtocolHandler.CommandReturn commandReturn)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, 
                $"HandleAsyncHidMessage() - HidEvent.{(HidEvent) commandReturn.opCode}", "BLUETOOTH");

            switch ((HidEvent)commandReturn.opCode)
            {
                case HidEvent.Open_Indication:
                {
                    // Bytes 0-3 give the HID id, and every byte from index 4 onward is taken as
                    // the device address.
                    OpenIndicationEvent?.Invoke(this, new HidInfo() 
                        { 
                            hidId     = BtTargetInfo.HidIdBytesToInt(commandReturn.data),
                            bdAddress = commandReturn.data.Skip(4).ToArray()
                        } );
                    break;
                }

                case HidEvent.Open_Confirmation:
                {
                    // The open status is the single byte at index 4, so a payload shorter than
                    // five bytes throws IndexOutOfRangeException here.
                    OpenConfimationEvent?.Invoke(this, new HidInfo()
                        {
                            hidId      = BtTargetInfo.HidIdBytesToInt(commandReturn.data),
                            openStatus = (HidOpenStatus)commandReturn.data[4]
                        });
                    break;
                }

                case HidEvent.Close_Indication:
                {
                    CloseIndicationEvent?.Invoke(this, new HidInfo()
                        {
                            hidId      = BtTargetInfo.HidIdBytesToInt(commandReturn.data),
                        });
                    break;
                }

                case HidEvent.DataWrite_Indication:
                {
                    // Stores the whole message before setting the event so that SendHidReport sees
                    // this response once its wait returns.
                    hidDataWriteResponse = commandReturn;
                    hidDataWriteManualResetEvent.Set();
                    break;
                }

                default:
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle HID event '{ (HidEvent) commandReturn.opCode }'.", "BLUETOOTH");
                    break;
                }
            }
        }
        
        /// <summary>
        /// Raises the GATT connection event and traces other GATT events it knows; the rest are
        /// traced as errors. None of these cases sends a reply to the module.
        /// </summary>
        protected void HandleAsyncGattMessage(TIDualBTProtocolHandler.CommandReturn commandReturn)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, 
                $"HandleAsyncGattMessage() - GATT Event.{(GattEvent) commandReturn.opCode}", "BLUETOOTH");

            switch ((GattEvent) commandReturn.opCode)
            {
                case GattEvent.Connection_Device_Connection:
                {
                    // The payload is parsed only when someone is subscribed, so a malformed
                    // payload causes no exception while nobody is listening.
                    if (GattConnectionDeviceConnectionEvent != null)
                    {
                        GattConnectionDeviceConnectionEventData conEvData = GattConnectionDeviceConnectionEventData.FromData(commandReturn.data);
                        Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"GATT connection event: {conEvData}.", "BLUETOOTH");
                        GattConnectionDeviceConnectionEvent(this, conEvData);
                    }
                    break;
                }

                // These events are recognised and traced but cause no action.
                case GattEvent.Connection_Device_Disconnection:
                case GattEvent.Server_Read_Request:
                case GattEvent.Server_Write_Request:
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"No action on GATT event '{ (GattEvent) commandReturn.opCode }'.", "BLUETOOTH");
                    break;
                }

                case GattEvent.Connection_Device_Connection_MTU_Update:
                {
                    // The MTU update is parsed only so that it can be traced; the value is not
                    // stored or forwarded.
                    GattConnectionDeviceConnectionMtuUpdate conMtuData = GattConnectionDeviceConnectionMtuUpdate.FromData(commandReturn.data);
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"GATT event - device conn MTU update: {conMtuData}.", "BLUETOOTH");
                    break;
                }

                default:
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, $"Unable to handle GATT event '{ (GattEvent) commandReturn.opCode }'.", "BLUETOOTH");
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the serial number with a native message instead of a subsystem command, checks its
        /// two leading bytes, and converts the rest into an int.
        /// </summary>
        private int GetSerialNumber()
        {
            lock (moduleLock)
            {
                byte[] moduleData = protocolHandler.SendNativeMessage(FlashLib.NativeMessageType.READ_SERIAL_NUMBER, null);
                // Byte 0 must be 0x12 and byte 1 must be 0x03; any other value throws before any
                // decoding.
                if (moduleData[0] != 0x12)
                {
                    throw new Exception("Byte 0 doesn't give the correct length. Should be 0x12.");
                }
                if (moduleData[1] != 0x03)
                {
                    throw new Exception("Byte 1 doesn't give the correct type. Should be 0x03.");
                }
                // Every byte from index 2 onward is decoded as UTF-16 little-endian text before
                // being checked and converted.
                return DeviceInfo.CheckAndConvertSerialNumber(System.Text.Encoding.Unicode.GetString(moduleData.Skip(2).ToArray()), false);
            }
        }

        /// <summary>
        /// Sends one GAP command and returns the status payload. The reply must be a
        /// CommandStatusReturn whose subsystem and opcode echo the request, or a
        /// BluetoothProtocolException is thrown. The GATT, HID and stack-controller senders below
        /// follow the same steps.
        /// </summary>
        public byte[] SendGapCommand( GapCommand gapCommand, byte[] data )
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendGapCommand() - {gapCommand}", "BLUETOOTH");
            lock (moduleLock)
            {
                object btResponse = protocolHandler.SendCommand(SubSystem.GAP, (byte)gapCommand, data);
                // Any other return type, including null, fails this test.
                if (!(btResponse is TIDualBTProtocolHandler.CommandStatusReturn))
                {
                    throw new BluetoothProtocolException("Wrong type of return from GAP command.");
                }

                TIDualBTProtocolHandler.CommandStatusReturn csResult = (TIDualBTProtocolHandler.CommandStatusReturn) btResponse;
                if (csResult.subSystem != SubSystem.GAP)
                {
                    throw new BluetoothProtocolException($"Wrong subsystem returned from GAP command: 0x{csResult.subSystem:X}");
                }

                // The opcode check ties this reply to the command just sent, so a status for a
                // different command is reported as an error instead of being returned.
                if (csResult.opCode != (byte) gapCommand)
                {
                    throw new BluetoothProtocolException($"Unexpected op code returned. Expecting 0x{(byte)gapCommand:X} but got 0x{csResult.opCode:X}");
                }
                return csResult.data;
            }
        }

        /// <summary>
        /// Same exchange as SendGapCommand, for the GATT subsystem.
        /// </summary>
        public byte[] SendGattCommand( GattCommand gattCommand, byte[] data )
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendGattCommand() - {gattCommand}", "BLUETOOTH");
            lock (moduleLock)
            {
                object btResponse = protocolHandler.SendCommand(SubSystem.GATT, (byte)gattCommand, data);
                if (!(btResponse is TIDualBTProtocolHandler.CommandStatusReturn))
                {
                    throw new BluetoothProtocolException("Wrong type of return from GATT command.");
                }

                TIDualBTProtocolHandler.CommandStatusReturn csResult = (TIDualBTProtocolHandler.CommandStatusReturn)btResponse;
                if (csResult.subSystem != SubSystem.GATT)
                {
                    throw new BluetoothProtocolException($"Wrong subsystem returned from GATT command: 0x{csResult.subSystem:X}");
                }

                if (csResult.opCode != (byte)gattCommand)
                {
                    throw new BluetoothProtocolException($"Unexpected op code returned. Expecting 0x{(byte)gattCommand:X} but got 0x{csResult.opCode:X}");
                }
                return csResult.data;
            }
        }


        /// <summary>
        /// Same exchange as SendGapCommand, for the HID subsystem.
        /// </summary>
        public byte[] SendHidCommand( HidCommand hidCommand, byte[] data )
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendHidCommand() - {hidCommand}", "BLUETOOTH");
            lock (moduleLock)
            {
                object btResponse = protocolHandler.SendCommand(SubSystem.HID, (byte)hidCommand, data);
                if (!(btResponse is TIDualBTProtocolHandler.CommandStatusReturn))
                {
                    throw new BluetoothProtocolException("Wrong type of return from HID command.");
                }

                TIDualBTProtocolHandler.CommandStatusReturn csResult = (TIDualBTProtocolHandler.CommandStatusReturn) btResponse;
                if (csResult.subSystem != SubSystem.HID)
                {
                    throw new BluetoothProtocolException($"Wrong subsystem returned from HID command: 0x{csResult.subSystem:X}");
                }

                if (csResult.opCode != (byte) hidCommand)
                {
                    throw new BluetoothProtocolException($"Unexpected op code returned. Expecting 0x{(byte)hidCommand:X} but got 0x{csResult.opCode:X}");
                }
                return csResult.data;
            }
        }

        /// <summary>
        /// Same exchange as SendGapCommand, for the stack controller.
        /// </summary>
        public byte[] SendStackControllerCommand( StackControllerCommand scCommand, byte[] data )
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"SendStackControllerCommand() - {scCommand}", "BLUETOOTH");
            lock (moduleLock)
            {
                object btResponse = protocolHandler.SendCommand(SubSystem.StackController, (byte)scCommand, data);
                if (!(btResponse is TIDualBTProtocolHandler.CommandStatusReturn))
                {
                    throw new BluetoothProtocolException("Wrong type of return from StackController command.");
                }

                TIDualBTProtocolHandler.CommandStatusReturn csResult = (TIDualBTProtocolHandler.CommandStatusReturn)btResponse;
                // Comparing the byte with the enum's int value gives the same result as the direct
                // enum comparisons in the other senders.
                if ((byte)csResult.subSystem != (int)SubSystem.StackController)
                {
                    throw new BluetoothProtocolException($"Wrong subsystem returned from StackController command: 0x{csResult.subSystem:X}");
                }

                if (csResult.opCode != (byte)scCommand)
                {
                    throw new BluetoothProtocolException($"Unexpected op code returned. Expecting 0x{(byte)scCommand:X} but got 0x{csResult.opCode:X}");
                }
                return csResult.data;
            }
        }

        /// <summary>
        /// Sends the service's start and end handles, in that order, as the AddService payload,
        /// using the machine byte order of BitConverter.
        /// </summary>
        public void UploadService(ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service service)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, 
                $"UploadService() -  Service 0x{service.StartHandle:X}:0x{service.EndHandle:X}", "BLUETOOTH");
            List<byte> args = new List<byte>(BitConverter.GetBytes(service.StartHandle));
            args.AddRange(BitConverter.GetBytes(service.EndHandle));
            SendGattCommand(GattCommand.AddService, args.ToArray());
        }

        public void UploadGattAttributes(ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable.GattAttribute[] gattAttributes)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, "UploadGattAttributes()", "BLUETOOTH");
            // Null entries are skipped. Each remaining attribute is sent as its own command, so an
            // exception partway through leaves the earlier attributes already added.
            foreach (var att in gattAttributes.Where(att => att != null))
            {
                SendGattCommand(GattCommand.AddAtt, att.GetRaw());
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"    Gatt attribute 0x{att.Handle:X} added.", "BLUETOOTH");
            }
        }

        /// <summary>
        /// Sends Register_Service with no payload. The first four response bytes become the
        /// service's Id and the next two are returned, so a response shorter than six bytes makes
        /// BitConverter throw.
        /// </summary>
        public int RegisterService(ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable.Service service)
        {
            Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceInfo, $"RegisterService()", "BLUETOOTH");
            byte[] data = SendGattCommand(TIDualBluetooth.GattCommand.Register_Service, null);
            service.Id = BitConverter.ToUInt32(data, 0);
            return BitConverter.ToUInt16(data, 4);
        }

        public static string BtAddressAsString(byte[] address)
        {
            // Null and empty input both give an empty string, which also keeps Aggregate from
            // throwing on an empty sequence; a one-byte address gives that byte with no dash.
            if (address == null || address.Length == 0) return "";
            // Bytes are reversed, so the last byte prints first. For example, {0x01,0x02} gives
            // "02-01".
            return address.Reverse().Select(b => ObvaRo.Util.FormatConversion.UintToHexString(b)).Aggregate((current, next) => current + "-" + next);
        }

        /// <summary>
        /// Error codes with two naming sets. The newer names repeat values of older ones (for
        /// example SUCCESS and NO_ERROR are both 0), and ToString on a repeated value may return
        /// either name.
        /// </summary>
        public enum HciErrorCodes
        {
            HCI_ERROR_CODE_NO_ERROR                       = 0x00, 
            HCI_ERROR_CODE_UNKNOWN_HCI_COMMAND            = 0x01, 
            HCI_ERROR_CODE_NO_CONNECTION                  = 0x02, 
            HCI_ERROR_CODE_HARDWARE_FAILURE               = 0x03, 
            HCI_ERROR_CODE_PAGE_TIMEOUT                   = 0x04, 
            HCI_ERROR_CODE_AUTHENTICATION_FAILURE         = 0x05, 
            HCI_ERROR_CODE_KEY_MISSING                    = 0x06, 
            HCI_ERROR_CODE_MEMORY_FULL                    = 0x07, 
            HCI_ERROR_CODE_CONNECTION_TIMEOUT             = 0x08, 
            HCI_ERROR_CODE_MAX_NUMBER_OF_CONNECTIONS      = 0x09, 
            HCI_ERROR_CODE_MAX_NUMBER_OF_SCO_CONNECTIONS_TO_A_DEVICE = 0x0A, 
            HCI_ERROR_CODE_ACL_CONNECTION_ALREADY_EXISTS  = 0x0B, 
            HCI_ERROR_CODE_COMMAND_DISALLOWED             = 0x0C, 
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_LIMITED_RESOURCES = 0x0D, 
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_SECURITY_REASONS  = 0x0E, 
            HCI_ERROR_CODE_HOST_REJECTED_DUE_TO_REMOTE_DEVICE_IS_PERSONAL = 0x0F, 
            HCI_ERROR_CODE_HOST_TIMEOUT                   = 0x10, 
            HCI_ERROR_CODE_UNSUPPORTED_FEATURE_OR_PARAMETER_VALUE = 0x11, 
            HCI_ERROR_CODE_INVALID_HCI_COMMAND_PARAMETERS = 0x12, 
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_USER_ENDED = 0x13, 
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_LOW_RESOURCES = 0x14, 
            HCI_ERROR_CODE_OTHER_END_TERMINATED_CONNECTION_ABOUT_TO_PWR_OFF = 0x15, 
            HCI_ERROR_CODE_CONNECTION_TERMINATED_BY_LOCAL_HOST = 0x16, 
            HCI_ERROR_CODE_REPEATED_ATTEMPTS              = 0x17, 
            HCI_ERROR_CODE_PAIRING_NOT_ALLOWED            = 0x18, 
            HCI_ERROR_CODE_UNKNOWN_LMP_PDU                = 0x19, 
            HCI_ERROR_CODE_UNSUPPORTED_REMOTE_FEATURE     = 0x1A, 
            HCI_ERROR_CODE_SCO_OFFSET_REJECTED            = 0x1B, 
            HCI_ERROR_CODE_SCO_INTERVAL_REJECTED          = 0x1C, 
            HCI_ERROR_CODE_SCO_AIR_MODE_REJECTED          = 0x1D, 
            HCI_ERROR_CODE_INVALID_LMP_PARAMETERS         = 0x1E, 
            HCI_ERROR_CODE_UNSPECIFIED_ERROR              = 0x1F, 
            HCI_ERROR_CODE_UNSUPPORTED_LMP_PARAMETER_VALUE = 0x20, 
            HCI_ERROR_CODE_ROLE_CHANGE_NOT_ALLOWED        = 0x21, 
            HCI_ERROR_CODE_LMP_RESPONSE_TIMEOUT           = 0x22, 
            HCI_ERROR_CODE_LMP_ERROR_TRANSACTION_COLLISION= 0x23, 
            HCI_ERROR_CODE_LMP_PDU_NOT_ALLOWED            = 0x24, 
            HCI_ERROR_CODE_ENCRYPTION_MODE_NOT_ACCEPTABLE = 0x25, 
            HCI_ERROR_CODE_UNIT_KEY_USED                  = 0x26, 
            HCI_ERROR_CODE_QOS_NOT_SUPPORTED              = 0x27, 
            HCI_ERROR_CODE_INSTANT_PASSED                 = 0x28, 
            HCI_ERROR_CODE_PAIRING_WITH_UNIT_KEY_NOT_SUPPORTED = 0x29, 

            /* New format */
            HCI_ERROR_CODE_SUCCESS                        = 0x00, 
            HCI_ERROR_CODE_UNKNOWN_CONNECTION_IDENTIFIER  = 0x02, 
            HCI_ERROR_CODE_PIN_MISSING                    = 0x06, 
            HCI_ERROR_CODE_MEMORY_CAPACITY_EXCEEDED       = 0x07, 
            HCI_ERROR_CODE_CONNECTION_LIMIT_EXCEEDED      = 0x09, 
            HCI_ERROR_CODE_SYNCHRONOUS_CONNECTION_LIMIT_TO_A_DEVICE_EXCEEDED = 0x0A, 
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_LIMITED_RESOURCES = 0x0D, 
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_SECURITY_REASONS = 0x0E, 
            HCI_ERROR_CODE_CONNECTION_REJECTED_DUE_TO_UNACCEPTABLE_BD_ADDR = 0x0F, 
            HCI_ERROR_CODE_CONNECTION_ACCEPT_TIMEOUT_EXCEEDED =     0x10, 
            HCI_ERROR_CODE_REMOTE_USER_TERMINATED_CONNECTION=       0x13, 
            HCI_ERROR_CODE_REMOTE_DEVICE_TERMINATED_CONNECTION_LOW_RESOURCES =  0x14, 
            HCI_ERROR_CODE_REMOTE_DEVICE_TERMINATED_CONNECTION_DUE_TO_PWR_OFF =  0x15, 
            HCI_ERROR_CODE_LINK_KEY_CANNOT_BE_CHANGED =             0x26, 
            HCI_ERROR_CODE_REQUESTED_QOS_NOT_SUPPORTED =            0x27, 
            HCI_ERROR_CODE_DIFFERENT_TRANSACTION_COLLISION=         0x2A, 

            HCI_ERROR_CODE_QOS_UNACCEPTABLE_PARAMETER =             0x2C, 
            HCI_ERROR_CODE_QOS_REJECTED =                           0x2D, 
            HCI_ERROR_CODE_CHANNEL_CLASSIFICATION_NOT_SUPPORTED =   0x2E, 
            HCI_ERROR_CODE_INSUFFICIENT_SECURITY =                  0x2F, 
            HCI_ERROR_CODE_PARAMETER_OUT_OF_MANDATORY_RANGE =       0x30, 
            HCI_ERROR_CODE_ROLE_SWITCH_PENDING =                    0x32, 
            HCI_ERROR_CODE_RESERVED_SLOT_VIOLATION =                0x34, 
            HCI_ERROR_CODE_ROLE_SWITCH_FAILED =                     0x35, 
            HCI_ERROR_CODE_EXTENDED_INQUIRY_RESPONSE_TOO_LARGE =    0x36, 
            HCI_ERROR_CODE_SECURE_SIMPLE_PAIRING_NOT_SUPPORTED_BY_HOST = 0x37, 
            HCI_ERROR_CODE_HOST_BUSY_PAIRING =                      0x38, 
            HCI_ERROR_CODE_CONNECTION_REJECTED_NO_SUITABLE_CHANNEL_FOUND = 0x39, 
            HCI_ERROR_CODE_CONTROLLER_BUSY =                        0x3A, 
            HCI_ERROR_CODE_UNACCEPTABLE_CONNECTION_INTERVAL =       0x3B, 
            HCI_ERROR_CODE_DIRECTED_ADVERTISING_TIMEOUT =           0x3C, 
            HCI_ERROR_CODE_CONNECTION_FAILED_DUE_TO_MIC_FAILURE =   0x3D, 
            HCI_ERROR_CODE_CONNECTION_FAILED_TO_BE_ESTABLISHED =    0x3E, 
            HCI_ERROR_CODE_MAC_CONNECTION_FAILED =                  0x3F, 
        };

        /// <summary>
        /// Opcodes for GATT commands; SendGattCommand sends the value as the command byte and
        /// expects the reply to echo it.
        /// </summary>
        public enum GattCommand : byte
        {
            Initialize                            = 0x00,
            Cleanup                               = 0x01,
            Register_Connection_Events            = 0x02,
            Un_Register_Connection_Events         = 0x03,
            Connection_Request_Response           = 0x04,
            Connect                               = 0x05,
            Disconnect                            = 0x06,
            Get_Incoming_Connection_Mode          = 0x07,
            Set_Incoming_Connection_Mode          = 0x08,
            Register_SDP_Record                   = 0x09,
            Register_Service                      = 0x0a,
            Un_Register_Service                   = 0x0b,
            Register_Service_SDP_Record           = 0x0c,
            Read_Response                         = 0x0d,
            Write_Response                        = 0x0e,
            Execute_Write_Response                = 0x0f,
            Error_Response                        = 0x10,
            Handle_Value_Indication               = 0x11,
            Handle_Value_Notification             = 0x12,
            Verify_Signature                      = 0x13,
            Service_Changed_Read_Response         = 0x14,
            Service_Changed_CCCD_Read_Response    = 0x15,
            Service_Changed_Indication            = 0x16,
            Exchange_MTU_Request                  = 0x17,
            Discover_Services                     = 0x18,
            Discover_Services_By_UUID             = 0x19,
            Discover_Included_Services            = 0x1a,
            Discover_Characteristics              = 0x1b,
            Discover_Characteristic_Descriptors   = 0x1c,
            Read_Value_Request                    = 0x1d,
            Read_Long_Value_Request               = 0x1e,
            Read_Value_By_UUID_Request            = 0x1f,
            Read_Multiple_Values_Request          = 0x20,
            Write_Request                         = 0x21,
            Write_Without_Response_Request        = 0x22,
            Signed_Write_Without_Response         = 0x23,
            Prepare_Write_Request                 = 0x24,
            Execute_Write_Request                 = 0x25,
            Handle_Value_Confirmation             = 0x26,
            Start_Service_Discovery               = 0x27,
            Start_Service_Discovery_Handle_Range  = 0x28,
            Stop_Service_Discovery                = 0x29,
            Cancel_Transaction                    = 0x2a,
            Query_Maximum_Supported_MTU           = 0x2b,
            Change_Maximum_Supported_MTU          = 0x2c,
            Query_Connection_MTU                  = 0x2d,
            Query_Connection_ID                   = 0x2e,
            Query_Transaction_Opcode              = 0x2f,
            Set_Queuing_Parameters                = 0x30,
            Get_Queuing_Parameters                = 0x31,
            Query_Service_Range_Availability      = 0x32,
            AddService                            = 0x33,
            AddAtt                                = 0x34,
            GetDeviceIds                          = 0x35,
        }

        /// <summary>
        /// Not declared as byte, so HandleAsyncGattMessage casts the byte opcode into this
        /// int-based enum.
        /// </summary>
        public enum GattEvent
        {
            Connection_Device_Connection_Request           = 0x00,
            Connection_Device_Connection                   = 0x01,
            Connection_Device_Connection_Confirmation      = 0x02,
            Connection_Device_Disconnection                = 0x03,
            Connection_Device_Connection_MTU_Update        = 0x04,
            Connection_Server_Indication                   = 0x05,
            Connection_Server_Notification                 = 0x06,
            Connection_Service_Database_Update             = 0x07,
            Connection_Service_Changed_Read_Request        = 0x08,
            Connection_Service_Changed_Confirmation        = 0x09,
            Connection_Device_Buffer_Empty                 = 0x0A,
            Connection_Service_Changed_CCCD_Read_Request   = 0x0B,
            Connection_Service_Changed_CCCD_Update         = 0x0C,
            Server_Device_Connection                       = 0x0D,
            Server_Device_Disconnection                    = 0x0E,
            Server_Read_Request                            = 0x0F,
            Server_Write_Request                           = 0x10,
            Server_Signed_Write_Request                    = 0x11,
            Server_Execute_Write_Request                   = 0x12,
            Server_Execute_Write_Confirmation              = 0x13,
            Server_Confirmation_Response                   = 0x14,
            Server_Device_Connection_MTU_Update            = 0x15,
            Server_Device_Buffer_Empty                     = 0x16,
            Client_Error_Response                          = 0x17,
            Client_Service_Discovery_Response              = 0x18,
            Client_Service_Discovery_By_UUID_Response      = 0x19,
            Client_Included_Services_Discovery_Response    = 0x1A,
            Client_Characteristic_Discovery_Response       = 0x1B,
            Client_Characteristic_Descriptor_Discovery_Response= 0x1C,
            Client_Read_Response                           = 0x1D,
            Client_Read_Long_Response                      = 0x1E,
            Client_Read_By_UUID_Response                   = 0x1F,
            Client_Read_Multiple_Response                  = 0x20,
            Client_Write_Response                          = 0x21,
            Client_Prepare_Write_Response                  = 0x22,
            Client_Execute_Write_Response                  = 0x23,
            Client_Exchange_MTU_Response                   = 0x24,
            Service_Discovery_Indication                   = 0x25,
            Service_Discovery_Complete                     = 0x26,
        }

        /// <summary>
        /// Opcodes for HID commands, sent and echoed the same way as the GATT opcodes.
        /// </summary>
        public enum HidCommand : byte
        {
            Register_Host_Server                   = 0x01,
            Register_Device_Server                 = 0x02,
            Open_Request_Response                  = 0x03,
            Un_Register_Server                     = 0x04,
            Register_Device_SDP_Record             = 0x05,
            Register_Device_SDP_Record_Version     = 0x06,
            Connect_Remote_Device                  = 0x07,
            Connect_Remote_Host                    = 0x08,
            Close_Connection                       = 0x09,
            Control_Request                        = 0x0A,
            Get_Report_Request                     = 0x0B,
            Get_Report_Response                    = 0x0C,
            Set_Report_Request                     = 0x0D,
            Set_Report_Response                    = 0x0E,
            Get_Protocol_Request                   = 0x0F,
            Get_Protocol_Response                  = 0x10,
            Set_Protocol_Request                   = 0x11,
            Set_Protocol_Response                  = 0x12,
            Get_Idle_Request                       = 0x13,
            Get_Idle_Response                      = 0x14,
            Set_Idle_Request                       = 0x15,
            Set_Idle_Response                      = 0x16,
            Data_Write                             = 0x17,
            Get_Server_Connection_Mode             = 0x18,
            Set_Server_Connection_Mode             = 0x19,
            Get_Data_Queueing_Parameters           = 0x1A,
            Set_Data_Queueing_Parameters           = 0x1B,
            Set_Service_Name                       = 0x20,
            Set_Descriptors                        = 0x21,
            Get_Server_State                       = 0x22,
            Get_Hid_Devices                        = 0x23,
        }

        /// <summary>
        /// Opcodes of asynchronous HID messages, matched in HandleAsyncHidMessage.
        /// </summary>
        public enum HidEvent : byte
        {
            Open_Indication                        = 0x00,
            Open_Confirmation                      = 0x01,
            Close_Indication                       = 0x02,
            Control_Indication                     = 0x03,
            Get_Report_Indication                  = 0x04,
            Get_Report_Confirmation                = 0x05,
            Set_Report_Indication                  = 0x06,
            Set_Report_Confirmation                = 0x07,
            Get_Protocol_Indication                = 0x08,
            Get_Protocol_Confirmation              = 0x09,
            Set_Protocol_Indication                = 0x0A,
            Set_Protocol_Confirmation              = 0x0B,
            Get_Idle_Indication                    = 0x0C,
            Get_Idle_Confirmation                  = 0x0D,
            Set_Idle_Indication                    = 0x0E,
            Set_Idle_Confirmation                  = 0x0F,
            Data_Indication                        = 0x10,
            Open_Request_Indication                = 0x11,
            Data_Buffer_Empty_Indication           = 0x12,
            /// <summary>
            /// SendHidReport waits for this event; its value stands apart from the contiguous run
            /// above.
            /// </summary>
            DataWrite_Indication                   = 0x37,
        }

        /// <summary>
        /// Decoded from byte 4 of an Open_Confirmation payload.
        /// </summary>
        public enum HidOpenStatus : byte
        {
            HID_OPEN_PORT_STATUS_SUCCESS           = 0x00,
            HID_OPEN_PORT_STATUS_CONNECTION_TIMEOUT= 0x01,
            HID_OPEN_PORT_STATUS_CONNECTION_REFUSED= 0x02,
            HID_OPEN_PORT_STATUS_UNKNOWN_ERROR     = 0x03,
        }

        /// <summary>
        /// Filled differently per event: Open_Indication sets hidId and bdAddress,
        /// Open_Confirmation sets hidId and openStatus, and Close_Indication sets only hidId.
        /// </summary>
        public struct HidInfo
        {
            public int            hidId;
            public byte[]         bdAddress;
            public HidOpenStatus  openStatus;
        }

        public enum GAP_LE_Authenication_Event_Type : int
        {
            LongTermKeyRequest            = 0,
            SecurityRequest               = 1,
            PairingRequest                = 2,
            ConfirmationRequest           = 3,
            PairingStatus                 = 4,
            EncryptionInformationRequest  = 5,
            IdentityInformationRequest    = 6,
            SigningInformationRequest     = 7,
            EncryptionInformation         = 8,
            IdentityInformation           = 9,
            SigningInformation            = 10,
            SecurityEstablishmentComplete = 11,
        }

        /// <summary>
        /// Mapped from the first byte returned by GetServerState.
        /// </summary>
        public enum HidServerState : byte
        {
            Unregistered         = 0,
            RegisteredAsDevice   = 1,
            RegisteredAsHost     = 2
        }

        /// <summary>
        /// Status values with Unknown placed at 0xff, apart from the contiguous codes.
        /// </summary>
        public enum ReturnStatus : byte
        {
            Success                = 0x00,
            UnknownSubsystem       = 0x01,
            UnknownOpcode          = 0x02,
            UnimplementedCommand   = 0x03,
            InvalidParameters      = 0x04,
            FunctionSpecificError  = 0x05,
			Unknown				   = 0xff,
		}

        public enum RrOpCode : byte
        {
            CommandStatus          = 0x00,
        }

        /// <summary>
        /// Opcodes for stack-controller commands; the configuration and firmware members are the
        /// ones this class sends.
        /// </summary>
        public enum StackControllerCommand : byte
        {
            FirmwareVersion         = 0x04,
            StackCmdSetKey          = 0x20,
            StackCmdAddtKey         = 0x21,
            StackCmdGetKey          = 0x22,
            StackCmdSetValue        = 0x23,
            StackCmdGetValue        = 0x24,
            StoreConfiguration      = 0x2A,
            LoadConfiguration       = 0x2B,
            SetConfigAutoLoadFlag   = 0x2C,
            GetConfigAutoLoadFlag   = 0x2D,
            AsyncTest               = 0x45,
            FailTest                = 0x46,
        }

        /// <summary>
        /// Subsystem identifiers; the value is sent with every command, and a reply's subsystem
        /// must match it before its data is returned.
        /// </summary>
        public enum SubSystem : byte
        {
            StackController        = 0x00,
            HCI                    = 0x01,
            L2CAP                  = 0x02,
            SDP                    = 0x03,
            RFCOMM                 = 0x04,
            GAP                    = 0x05,
            GATT                   = 0x06,
            HID                    = 0x07,
        }
    }
}
