/*
 * Runs request/response exchanges with the Bluetooth module at one position through a
 * ModuleHostProtocolHandler. SendCommand and SendNativeMessage each send one frame and block until
 * HandleIncomingMessage, registered as the position's callback, stores the decoded reply in the
 * shared commandReturn or nativeReturn field and signals readWait. commsLock keeps a single
 * request in flight, so the stored reply belongs to the current caller. Replies marked async never
 * wake a caller and go to AsyncMessageEvent subscribers instead.
 */
using System;
using System.Diagnostics;
using System.Linq;

using ObvaRo.Module;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Util;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    public class TIDualBTProtocolHandler
    {
        /// <summary>
        /// Decoded command reply: subsystem and op code identify the request, status is the result
        /// byte (absent in async replies), data holds the remaining bytes, and exception holds any
        /// transport error.
        /// </summary>
        public struct CommandReturn
        {
            public SubSystem subSystem;
            public byte opCode;
            public ReturnStatus status;
            public byte[] data;
            public Exception exception;
        }

        /// <summary>
        /// Decoded native reply; SendNativeMessage treats status 1 as success.
        /// </summary>
        public struct NativeReturn
        {
            public int status;
            public byte[] data;
        }

        public event EventHandler<CommandReturn> AsyncMessageEvent;

        public event EventHandler ModuleStalledEvent;

        private readonly object commsLock = new object();
        /// <summary>
        /// Reset before each send and set by HandleIncomingMessage once a non-async reply has been
        /// stored.
        /// </summary>
        protected System.Threading.ManualResetEvent readWait = new System.Threading.ManualResetEvent(false);

        private readonly ModuleHostProtocolHandler moduleHostProtocolHandler;
        private readonly byte modulePositionId;
        /// <summary>
        /// Written by the incoming handler before readWait is set, and copied by the waiting sender
        /// while it still holds commsLock.
        /// </summary>
        private CommandReturn commandReturn;
        private NativeReturn nativeReturn;

        public TIDualBTProtocolHandler(ModuleHostProtocolHandler moduleHostProtocolHandler, byte modulePositionId)
        {
            this.moduleHostProtocolHandler = moduleHostProtocolHandler;
            this.modulePositionId = modulePositionId;
            // From here on, every reply for this position is decoded by HandleIncomingMessage.
            moduleHostProtocolHandler.AddModuleMessageHandler(modulePositionId, HandleIncomingMessage);
        }

        /// <summary>
        /// Frames the request as subsystem, op code, then data; for example, subsystem 3, op code
        /// 0x12 and data AA give 03 12 AA. Throws BluetoothProtocolException on a transport error,
        /// a reply from another subsystem or op code, or a nonzero status. A stall is rethrown as
        /// is after ModuleStalledEvent fires.
        /// </summary>
        public CommandReturn SendCommand(SubSystem subsytem, byte opcode, byte[] data = null)
        {
            var bytes = new byte[2 + (data == null ? 0 : data.Length)];
            bytes[0] = (byte)subsytem;
            bytes[1] = opcode;
            if (data != null)
            {
                Array.Copy(data, 0, bytes, 2, data.Length);
            }

            if (RRTrace.btTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("OUT", bytes), "BLUETOOTH");
            }

            CommandReturn commandReturn;
            lock (commsLock)
            {
                // Clearing the event first stops a signal left by an earlier reply from releasing
                // this wait before the module answers; the wait has no timeout.
                readWait.Reset();
                moduleHostProtocolHandler.SendModuleMessage(modulePositionId, bytes);
                readWait.WaitOne();
                commandReturn = this.commandReturn;
            }

            // A reply that arrived as an error carries only the exception, so it is checked before
            // any field is compared.
            if (commandReturn.exception != null)
            {
                if (commandReturn.exception is ModuleStalledException)
                {
                    ModuleStalledEvent?.Invoke(this, null);
                    throw commandReturn.exception;
                }
                throw new BluetoothProtocolException("Error while handling incoming data from module: " + commandReturn.exception.Message, commandReturn.exception);
            }

            if (commandReturn.subSystem != subsytem)
            {
                var msg = string.Format("Error in returned data. Should be a response from subsystem {0}, but received from {1} instead.", subsytem, commandReturn.subSystem);
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, msg, "BLUETOOTH");
                throw new BluetoothProtocolException(msg);
            }

            if (commandReturn.opCode != opcode)
            {
                var msg = string.Format("Error in returned data. Should be a response to op code {0}, but got {1} instead.", opcode, commandReturn.opCode);
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, msg, "BLUETOOTH");
                throw new BluetoothProtocolException(msg);
            }

            if ((byte)commandReturn.status != 0)
            {
                var ex = new BluetoothProtocolException(commandReturn);
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, ex.Message, "BLUETOOTH");
                throw ex;
            }

            return commandReturn;
        }

        /// <summary>
        /// Sends a native message and returns the reply data after the status byte. Any status
        /// other than 1 throws. A command reply or error reply leaves nativeReturn at its default,
        /// so its status of 0 fails too.
        /// </summary>
        public byte[] SendNativeMessage(NativeMessageType nativeCommand, byte[] data)
        {
            if (RRTrace.btTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(string.Format("NATIVE CMD: {0} {1}", nativeCommand, FormatConversion.ByteArrayToHexCharacterString("OUT", data)), "BLUETOOTH");
            }

            NativeReturn nativeReturn;
            lock (commsLock)
            {
                readWait.Reset();
                moduleHostProtocolHandler.SendNativeModuleMessage(modulePositionId, nativeCommand, data);
                readWait.WaitOne();
                nativeReturn = this.nativeReturn;
            }

            if (nativeReturn.status != 1)
            {
                string msg = string.Format("Native command did not return the correct status - {0}", nativeReturn.status);
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, msg, "BLUETOOTH");
                throw new Exception(msg);
            }

            return nativeReturn.data;
        }

        private void HandleIncomingMessage(ModuleResponse response)
        {
            if (RRTrace.btTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("IN", response.Data), "BLUETOOTH");
            }
            var cmdReturn = new CommandReturn();
            var natReturn = new NativeReturn();

            // An error response fills only the exception, and a stall is also traced, so the data
            // bytes are not read.
            if (response.Error != null)
            {
                cmdReturn.exception = response.Error;
                if (response.Status == ModuleResponse.StatusEnum.Stalled)
                {
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, "BT module stalled.", "BLUETOOTH");
                }
            }
            else if (response.Data.Length > 2 && response.Data[0] == 0xFF && response.Data[1] == 0xFF)
            { //native message response 
                // Native replies start with FF FF; byte 2 is the status and the rest is data.
                natReturn.status = response.Data.Skip(2).First();
                natReturn.data = response.Data.Skip(3).ToArray();
            }
            else
            { //command response
                // A leading 00 00 is dropped, so 00 00 03 12 00 AA decodes like 03 12 00 AA:
                // subsystem 3, op code 0x12, status 0, data AA.
                if (response.Data[0] == 0 && response.Data[1] == 0)
                {
                    response.Data = response.Data.Skip(2).ToArray();
                }
                cmdReturn.subSystem = (SubSystem)response.Data[0];
                cmdReturn.opCode = response.Data[1];
                // Async replies carry no status byte, so their data starts right after the op
                // code.
                if (response.IsAsync)
                {
                    cmdReturn.data = response.Data.Skip(2).ToArray();
                }
                else
                {
                    cmdReturn.status = (ReturnStatus)response.Data[2];
                    cmdReturn.data = response.Data.Skip(3).ToArray();
                }
            }

            // Both reply fields are overwritten for every non-async reply, so whichever one does
            // not match the reply kind holds defaults when the sender reads it.
            if (response.IsAsync)
            {
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceVerbose, "ASYNC message to go to handlers...", "BLUETOOTH");
                AsyncMessageEvent?.Invoke(this, cmdReturn);
            }
            else
            {
                commandReturn = cmdReturn;
                nativeReturn = natReturn;
                readWait.Set();
            }
        }
    }
}
