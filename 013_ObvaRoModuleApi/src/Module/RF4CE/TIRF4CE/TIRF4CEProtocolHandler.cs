/*
 * Runs request/reply exchanges with a TI RF4CE module over a module host link shared with other
 * modules. Each send takes commsLock, resets readWait, transmits, and blocks for up to 2000 ms. It
 * waits until HandleIncomingMessage, registered under this module position, stores the decoded
 * reply in the commandReturn and nativeReturn fields and sets the event. Messages flagged async
 * skip that path and go to AsyncMessageHandler subscribers instead. Since one pair of reply fields
 * and one wait event are shared, only one exchange can be outstanding at a time.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.Module;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE {

    public class TIRF4CEProtocolHandler {

        /// <summary>
        /// Decoded reply: an ack, a framed command reply, or an exception raised while receiving.
        /// </summary>
        public struct CommandReturn {
            public bool isAck;
            public byte commandByte1;
            public byte commandByte2;
            public byte[] data;
            public System.Exception exception;
        }

        /// <summary>
        /// Reply to a native command. SendNativeMessage treats status 1 as success.
        /// </summary>
        public struct NativeReturn {
            public int status;
            public byte[] data;
        }

        public const int tirf4ceComTimeout = 2000;

        private readonly ModuleHostProtocolHandler moduleHostProtocolHandler;
        private readonly byte modulePositionId;
        public event EventHandler<CommandReturn> AsyncMessageHandler;
        public event EventHandler ModuleStalledEvent;

        private CommandReturn commandReturn;
        private NativeReturn nativeReturn;

        protected ManualResetEvent readWait = new ManualResetEvent(false);
        private readonly object commsLock = new object();

        public TIRF4CEProtocolHandler(ModuleHostProtocolHandler moduleHostProtocolHandler, byte modulePositionId) {
            this.moduleHostProtocolHandler = moduleHostProtocolHandler;
            this.modulePositionId = modulePositionId;
            moduleHostProtocolHandler.AddModuleMessageHandler(modulePositionId, HandleIncomingMessage);
        }

        /// <summary>
        /// The frame is length, type|subsystem, command id, then data; for example, 2 data bytes
        /// give a 5-byte buffer starting with 0x02. Throws on timeout, on a receive error, on a
        /// subsystem mismatch, or when the reply's second byte differs from expectedResponse. An
        /// ack returns at once, without those checks.
        /// </summary>
        public CommandReturn SendCommand(TIRF4CE.RpcCommandFieldType commandType, TIRF4CE.RpcCommandSubsystem subsystem, byte command, byte[] data, byte expectedResponse) {
            byte[] buff = new byte[data.Length + 3];
            // The cast keeps only the low 8 bits, so the data must fit in 255 bytes for the length
            // byte to be right.
            buff[0] = (byte)data.Length;
            buff[1] = (byte)((byte)commandType | (byte)subsystem);
            buff[2] = command;
            Array.Copy(data, 0, buff, 3, data.Length);
            if (RRTrace.rf4ceTraceSwitch.TraceVerbose)
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("OUT", buff), "TIRF4CE");
            CommandReturn commandReturn;
            lock (commsLock) {
                // Resetting before the send discards a Set left by a reply that arrived after an
                // earlier timeout, so that stale signal cannot end this wait.
                readWait.Reset();
                moduleHostProtocolHandler.SendModuleMessage(modulePositionId, buff);
                if (!readWait.WaitOne(tirf4ceComTimeout)) {
                    throw new Exception($"Comm timeout while sending RcnNlmCommand command '{command}'");
                }
                commandReturn = this.commandReturn;
            }

            // Reply fields are copied while the lock is held, so they belong to this exchange.
            if (commandReturn.exception != null) {
                // A stalled module raises ModuleStalledEvent and rethrows the original exception.
                // Any other receive error is wrapped with its message.
                if (commandReturn.exception is ModuleStalledException) {
                    ModuleStalledEvent?.Invoke(this, null);
                    throw commandReturn.exception;
                }
                throw new Exception("Error while handling incoming data from module: " + commandReturn.exception.Message, commandReturn.exception);
            }

            if (commandReturn.isAck) {
                return commandReturn;
            }

            // The low five bits carry the subsystem. The upper bits hold the command type, which
            // is not compared.
            int retCommandByte1 = commandReturn.commandByte1 & 0x1F;
            CheckSubSystemReturn(subsystem, (TIRF4CE.RpcCommandSubsystem)retCommandByte1);
            if (commandReturn.commandByte2 != expectedResponse) {
                string msg = $"Returned command byte 2 is not correct. Should be {expectedResponse} but is {commandReturn.commandByte2}.";
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
                throw new Exception(msg);
            }

            return commandReturn;
        }

        private void CheckSubSystemReturn(TIRF4CE.RpcCommandSubsystem subSystem, TIRF4CE.RpcCommandSubsystem retSubSystem) {
            // An RCN request answered from the RCN client subsystem is still accepted.
            if (subSystem == TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN && retSubSystem == TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN_CLIENT) {
                return;
            }
            if (subSystem != retSubSystem) {
                string msg = $"Returned command byte 1 (subsystem) is not correct: 0x{(byte)retSubSystem:X}";
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// The reply status must be 1. Every non-async reply overwrites both reply fields, so an
        /// ack or framed reply arriving here leaves status 0 and throws.
        /// </summary>
        public byte[] SendNativeMessage(NativeMessageType nativeCommand, byte[] data) {
            if (RRTrace.rf4ceTraceSwitch.TraceVerbose)
                Trace.WriteLine($"NATIVE CMD: {nativeCommand} {FormatConversion.ByteArrayToHexCharacterString("OUT", data)}", "TIRF4CE");
            NativeReturn nativeReturn;
            lock (commsLock) {
                readWait.Reset();
                moduleHostProtocolHandler.SendNativeModuleMessage(modulePositionId, nativeCommand, data);
                if (!readWait.WaitOne(tirf4ceComTimeout)) {
                    throw new Exception($"Comm timeout while sending native command '{nativeCommand}'");
                }
                nativeReturn = this.nativeReturn;
            }
            if (nativeReturn.status != 1) {
                string msg = $"Native command did not return the correct status - {nativeReturn.status}";
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
                throw new Exception(msg);
            }

            return nativeReturn.data;
        }


        /// <summary>
        /// Classifies a reply in this order: receive error, empty ack, native reply (at least three
        /// bytes starting FF FF), then framed reply, whose first byte must equal the length minus
        /// three. Example: 02 41 02 AA BB passes the length check and yields commandByte1 0x41,
        /// commandByte2 0x02 and data {0xAA, 0xBB}.
        /// </summary>
        private void HandleIncomingMessage(ModuleResponse response) {
            if (RRTrace.rf4ceTraceSwitch.TraceVerbose)
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("IN", response.Data), "TIRF4CE");
            CommandReturn cmdRet = new CommandReturn();
            NativeReturn nativeRet = new NativeReturn();

            if (response.Error != null) {
                cmdRet.exception = response.Error;
            }
            else if (response.Data.Length == 0) {
                //ACK from module?
                cmdRet.isAck = true;
            }
            else if (response.Data.Length > 2 && response.Data[0] == 0xFF && response.Data[1] == 0xFF) {
                nativeRet.status = response.Data.Skip(2).First();
                nativeRet.data = response.Data.Skip(3).ToArray();
            }
            else if (response.Data[0] != response.Data.Length - 3) {
                string msg = $"Invalid payload length in returned data from TI RF4CE module. Stated={response.Data[0]}, actual={response.Data.Length-2}";
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
                cmdRet.exception = new Exception(msg);
            }
            else {
                cmdRet.commandByte1 = response.Data[1];
                cmdRet.commandByte2 = response.Data[2];
                cmdRet.data = response.Data.Skip(3).ToArray();
            }

            if (response.IsAsync) {
                Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "ASYNC message to go to handlers...", "TIRF4CE");
                AsyncMessageHandler?.Invoke(this, cmdRet);
            }
            else {
                // Both fields are written before Set, so the waiting sender, once released, reads
                // the values stored for this reply.
                commandReturn = cmdRet;
                nativeReturn = nativeRet;
                readWait.Set();
            }
        }

    }
}
