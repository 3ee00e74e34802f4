/*
 * Runs request-reply exchanges with one Bluetooth module through the host protocol handler.
 * SendCommand and SendNativeMessage each frame an outgoing message, send it under commsLock and
 * block on readWait. HandleIncomingMessage, registered in the constructor, parses each reply,
 * stores it in commandReturn or nativeReturn and releases the wait. Replies flagged async go to
 * AsyncMessageEvent instead. Because the lock and the wait handle are shared, only one request is
 * in flight at a time, and each reply goes to whichever request is waiting.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Util;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth
{
    public class TIDualBTProtocolHandler
    {
        public event EventHandler<CommandReturn> AsyncMessageEvent;
        public event EventHandler ModuleStalledEvent;

        /// <summary>
        /// Held across send, wait and copy, so a second caller cannot reset readWait or read
        /// another caller's reply.
        /// </summary>
        private readonly object commsLock = new object();
        
        private readonly ModuleHostProtocolHandler moduleHostProtocolHandler;
        private readonly byte modulePositionId;
        /// <summary>
        /// Reset before each send and set by HandleIncomingMessage for every reply that is not
        /// async; WaitOne has no timeout.
        /// </summary>
        protected ManualResetEvent readWait = new ManualResetEvent(false);

        /// <summary>
        /// Written only by HandleIncomingMessage. Each non-async reply overwrites both this field
        /// and nativeReturn, and the one that does not match the reply gets default values.
        /// </summary>
        private CommandReturn commandReturn;

        private NativeReturn nativeReturn;

        public struct CommandReturn 
        {
            public SubSystem subSystem;
            public byte opCode;
            public byte[] data;
            public Exception exception;
        }

        public struct CommandStatusReturn
        {
            public SubSystem subSystem;
            public byte opCode;
            public ReturnStatus status;
            public byte[] data;
        }

        /// <summary>
        /// A status of 1 is the only value SendNativeMessage accepts.
        /// </summary>
        public struct NativeReturn
        {
            public int status;
            public byte[] data;
        }


        /// <summary>
        /// Setup the TIDualBTProtocolHandler by adding the appropriate handler for the incoming messages.
        /// </summary>
        /// <param name="moduleHostProtocolHandler">The ModuleHostProtocolHandler for the device.</param>
        public TIDualBTProtocolHandler(ModuleHostProtocolHandler moduleHostProtocolHandler, byte modulePositionId)
        {
            this.moduleHostProtocolHandler = moduleHostProtocolHandler;
            this.modulePositionId = modulePositionId;
            // Routes responses for this module position to HandleIncomingMessage.
            moduleHostProtocolHandler.AddModuleMessageHandler(modulePositionId, HandleIncomingMessage);
        }

        /// <summary>
        /// Send a command.
        /// </summary>
        /// <param name="subsytem">The subsystem for the command.</param>
        /// <param name="opcode">The operation code for the command within the subsystem.</param>
        /// <param name="data">Any data for the command.</param>
        public object SendCommand(SubSystem subsytem, byte opcode, byte[] data = null)
        {
            // The frame is the subsystem byte, the opcode byte, then the data; for example, opcode
            // 0x10 with data {0xAA} sends {subsystem, 0x10, 0xAA}.
            var bytes = new byte[(data == null ? 0 : data.Length) + 2];
            bytes[0] = (byte) subsytem;
            bytes[1] = opcode;
            if (data != null)
                Array.Copy(data, 0, bytes, 2, data.Length);

            if (RRTrace.btTraceSwitch.TraceVerbose)
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("OUT", bytes), "BLUETOOTH");            

            CommandReturn commandReturn;
            lock (commsLock)
            {
                // Resetting before the send keeps a signal left over from an earlier reply from
                // releasing this wait early.
                readWait.Reset();
                moduleHostProtocolHandler.SendModuleMessage(modulePositionId, bytes);
                readWait.WaitOne();
                commandReturn = this.commandReturn;
            }
            
            // The reply is copied while the lock is held, so a later send cannot replace it here.
            if (commandReturn.exception != null)
            {
                // A stall is reported to ModuleStalledEvent listeners and rethrown unchanged; any
                // other error is wrapped.
                if (commandReturn.exception is ModuleStalledException)
                {
                    if (ModuleStalledEvent != null)
                        ModuleStalledEvent(this, null);
                    throw commandReturn.exception;
                }
                throw new BluetoothProtocolException("Error while handling incoming data from module: " + commandReturn.exception.Message, commandReturn.exception);
            }

            // Only GapGatt replies with opcode 0x00, a command status, are decoded, and anything
            // else throws. A successful return is therefore always a CommandStatusReturn boxed as
            // object.
            switch (commandReturn.subSystem)
            {
                case SubSystem.GapGatt:
                    switch (commandReturn.opCode)
                    {
                        case 0x00:
                            // In the status payload, data[0] is the subsystem and data[1] the
                            // opcode being answered, data[2] is the status, and the rest is extra
                            // data. Fewer than three bytes throws IndexOutOfRangeException.
                            var statusReturn = new CommandStatusReturn
                                                   {
                                                       subSystem = (SubSystem) commandReturn.data[0],
                                                       opCode = commandReturn.data[1],
                                                       status = (ReturnStatus) commandReturn.data[2],
                                                       data = commandReturn.data.Skip(3).ToArray()
                                                   };
                            // A non-success status is thrown carrying the whole decoded reply.
                            if (statusReturn.status != ReturnStatus.Success)
                                throw new BluetoothProtocolException(statusReturn);
                            return statusReturn;

                        default:
                            throw new BluetoothProtocolException($"Can't yet handle this op code: {commandReturn.opCode}, 0x{commandReturn.opCode:X}");
                    }

                default:
                    throw new BluetoothProtocolException($"Can't yet handle this subsystem: {commandReturn.subSystem}, 0x{commandReturn.subSystem:X}");
            }
        }

        public byte[] SendNativeMessage(NativeMessageType nativeCommand, byte[] data)
        {
            if (RRTrace.btTraceSwitch.TraceVerbose)
                Trace.WriteLine($"NATIVE CMD: {nativeCommand} {FormatConversion.ByteArrayToHexCharacterString("OUT", data)}", "BLUETOOTH");

            NativeReturn nativeReturn;
            lock (commsLock)
            {
                readWait.Reset();
                moduleHostProtocolHandler.SendNativeModuleMessage(modulePositionId, nativeCommand, data);
                readWait.WaitOne();
                nativeReturn = this.nativeReturn;
            }
            
            // A reply that carried an error instead of a native frame leaves status at 0, so it
            // also fails here.
            if (nativeReturn.status != 1)
            {
                string error = $"Native command did not return the correct status - {nativeReturn.status}";
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, error, "BLUETOOTH");                
                throw new Exception(error);
            }
            return nativeReturn.data;
        }

        /// <summary>
        /// Classifies each response as an error, a native frame marked by two leading 0xFF bytes,
        /// or a command reply.
        /// </summary>
        private void HandleIncomingMessage(ModuleResponse response)
        {
            if (RRTrace.btTraceSwitch.TraceVerbose)
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("IN", response.Data), "BLUETOOTH");

            CommandReturn tempCommandReturn = new CommandReturn();

            NativeReturn tempNativeReturn = new NativeReturn();

            if (response.Error != null)
            {                
                tempCommandReturn.exception = response.Error;
                if (response.Status == ModuleResponse.StatusEnum.Stalled)
                    Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceError, "BT module stalled.", "BLUETOOTH");
            }
            else if (response.Data.Length > 2 && response.Data[0] == 0xff && response.Data[1] == 0xff)
            {
                // For example, native Data {0xFF, 0xFF, 0x01, 0x0A} gives status 1 and data
                // {0x0A}.
                tempNativeReturn.status = response.Data.Skip(2).First();
                tempNativeReturn.data = response.Data.Skip(3).ToArray();
            }
            else
            {
                // A command reply has the subsystem first and the opcode second; a response
                // shorter than two bytes throws here.
                tempCommandReturn.subSystem = (SubSystem)response.Data[0];
                tempCommandReturn.opCode = response.Data[1];
                tempCommandReturn.data = response.Data.Skip(2).ToArray();
            }

            // Async responses leave the stored replies and readWait untouched. Listeners get only
            // the command form, so an async native frame reaches them with default fields.
            if (response.IsAsync)
            {
                Trace.WriteLineIf(RRTrace.btTraceSwitch.TraceVerbose, "ASYNC message to go to handlers...", "BLUETOOTH");
                if (AsyncMessageEvent != null)
                    AsyncMessageEvent(this, tempCommandReturn);
            }
            else
            {
                // Both stores are written before Set, so the woken sender reads a complete reply.
                commandReturn = tempCommandReturn;
                nativeReturn = tempNativeReturn;
                readWait.Set();
            }
        }
    }
}
