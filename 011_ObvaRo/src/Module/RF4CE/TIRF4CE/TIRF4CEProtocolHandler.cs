/*
 * Runs blocking request/reply exchanges with a TI RF4CE module through the module host handler. A
 * sender frames an RPC command or native message, sends it, and waits on readWait until
 * HandleIncomingMessage, registered in the constructor, stores the parsed reply in shared fields
 * and signals. Replies marked async skip that hand-off and go to AsyncMessageHandler subscribers.
 * commsLock lets only one exchange wait at a time, so each reply pairs with the request that is
 * pending.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ObvaRo.MiroMex.FlashLib;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class TIRF4CEProtocolHandler {
    /// <summary>
    /// Parsed RPC reply: HandleIncomingMessage sets exactly one of the ack flag, the exception, or
    /// the command bytes plus payload. A native reply leaves every field at its default.
    /// </summary>
    public struct CommandReturn {
      public bool isAck;
      public byte commandByte1;
      public byte commandByte2;
      public byte[] data;
      public Exception exception;
    }

    /// <summary>
    /// status is the byte after the 0xFF 0xFF marker, and SendNativeMessage accepts only 0x01.
    /// </summary>
    public struct NativeReturn {
      public int status;
      public byte[] data;
    }

    /// <summary>
    /// Milliseconds each exchange waits for its reply before throwing.
    /// </summary>
    public const int tirf4ceComTimeout = 2000;

    readonly ModuleHostProtocolHandler moduleHostProtocolHandler;
    readonly byte modulePositionId;

    /// <summary>
    /// These are overwritten on every non-async reply, before readWait is set. Senders copy them
    /// into locals while still holding commsLock.
    /// </summary>
    CommandReturn commandReturn;
    NativeReturn nativeReturn;
    readonly object commsLock = new object();
    public event EventHandler<CommandReturn> AsyncMessageHandler;
    protected ManualResetEvent readWait = new ManualResetEvent(false);

    public TIRF4CEProtocolHandler(ModuleHostProtocolHandler moduleHostProtocolHandler, byte modulePositionId) {
      this.moduleHostProtocolHandler = moduleHostProtocolHandler;
      this.modulePositionId = modulePositionId;
      // Every reply addressed to this module position is routed to HandleIncomingMessage from now
      // on.
      moduleHostProtocolHandler.AddModuleMessageHandler(modulePositionId, HandleIncomingMessage);
    }

    public CommandReturn SendCommand(TIRF4CE.RpcCommandFieldType commandType, TIRF4CE.RpcCommandSubsystem subsystem, byte command, byte[] data, byte expectedResponse) {
      // The frame is the length byte, type OR subsystem, the command, then the payload. For
      // example, command 0x05 with data {0xAA, 0xBB} becomes {0x02, type|subsystem, 0x05, 0xAA,
      // 0xBB}. data must be non-null; pass an empty array to send no payload.
      byte[] mdata = new byte[data.Length + 3];
      mdata[0] = (byte) data.Length;
      mdata[1] = (byte) ((byte) commandType | (byte) subsystem);
      mdata[2] = command;
      Array.Copy(data, 0, mdata, 3, data.Length);
      if (RRTrace.rf4ceTraceSwitch.TraceVerbose) {
        Trace.WriteLine(ObvaRo.Util.FormatConversion.ByteArrayToHexCharacterString("OUT", mdata), "TIRF4CE");
      }
      CommandReturn commandReturn;
      lock (commsLock) {
        // Reset clears a signal left by an earlier reply, so WaitOne waits for this command's
        // answer.
        readWait.Reset();
        moduleHostProtocolHandler.SendModuleMessage(modulePositionId, mdata);
        if (!readWait.WaitOne(tirf4ceComTimeout)) {
          throw new Exception(string.Format("Comm timeout while sending TIRF4CE command {0}", command));
        }
        commandReturn = this.commandReturn;
      }
      if (commandReturn.exception != null) {
        throw new Exception("Error while handling incoming data from module: " + commandReturn.exception.Message, commandReturn.exception);
      }
      // An empty reply is an ack and skips the subsystem and response byte checks.
      if (commandReturn.isAck) {
        return commandReturn;
      }
      // The low five bits hold the subsystem, so 0x6A & 0x1F gives 0x0A.
      int subSystemVal = commandReturn.commandByte1 & 0x1F;
      CheckSubSystemReturn(subsystem, (TIRF4CE.RpcCommandSubsystem) (byte) subSystemVal);
      if (commandReturn.commandByte2 != expectedResponse) {
        string msg = string.Format("Returned command byte 2 is not correct. Should be {0} but is {1}.", expectedResponse, commandReturn.commandByte2);
        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
        throw new Exception(msg);
      }
      return commandReturn;
    }

    void CheckSubSystemReturn(TIRF4CE.RpcCommandSubsystem subSystem, TIRF4CE.RpcCommandSubsystem retSubSystem) {
      // A request sent to RCN may be answered from RCN_CLIENT; any other mismatch throws.
      if (subSystem == TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN && retSubSystem == TIRF4CE.RpcCommandSubsystem.RPC_SYS_RCN_CLIENT)
        return;
      if (subSystem == retSubSystem) return;
      string msg = string.Format("Returned command byte 1 (subsystem) is not correct: 0x{0:X}", (byte) retSubSystem);
      Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
      throw new Exception(msg);
    }

    public byte[] SendNativeMessage(NativeMessageType nativeCommand, byte[] data) {
      if (RRTrace.rf4ceTraceSwitch.TraceVerbose) {
        Trace.WriteLine(string.Format("NATIVE CMD: {0} {1}", nativeCommand, ObvaRo.Util.FormatConversion.ByteArrayToHexCharacterString("OUT", data)), "TIRF4CE");
      }
      NativeReturn nativeReturn;
      lock (commsLock) {
        readWait.Reset();
        moduleHostProtocolHandler.SendNativeModuleMessage(modulePositionId, nativeCommand, data);
        if (!readWait.WaitOne(tirf4ceComTimeout)) {
          throw new Exception(string.Format("Comm timeout while sending native command {0}", nativeCommand));
        }
        nativeReturn = this.nativeReturn;
      }
      // If the reply was not in native format, nativeReturn keeps its default status of 0 and this
      // check throws.
      if (nativeReturn.status != 0x01) {
        string msg = string.Format("Native command did not return the correct status - {0}", nativeReturn.status);
        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, msg, "TIRF4CE");
        throw new Exception(msg);
      }

      return nativeReturn.data;
    }

    /// <summary>
    /// Checks run in order: transport error, empty ack, native marker, length mismatch, then a
    /// normal RPC reply.
    /// </summary>
    void HandleIncomingMessage(ModuleResponse response) {
      if (RRTrace.rf4ceTraceSwitch.TraceVerbose) {
        Trace.WriteLine(ObvaRo.Util.FormatConversion.ByteArrayToHexCharacterString("IN", response.Data), "TIRF4CE");
      }
      CommandReturn cr = new CommandReturn();
      NativeReturn ntr = new NativeReturn();
      if (response.Error != null) {
        cr.exception = response.Error;
      }
      else if (response.Data.Length == 0) {
        cr.isAck = true;
      }
      else if (response.Data.Length > 2 && response.Data[0] == 0xFF && response.Data[1] == 0xFF) {
        ntr.status = response.Data.Skip(2).First();
        ntr.data = response.Data.Skip(3).ToArray();
      }
      else if (response.Data[0] != response.Data.Length - 3) {
        string error = string.Format("Invalid payload length in returned data from TI RF4CE module. Stated={0}, actual={1}", response.Data[0], response.Data.Length - 3);
        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceError, error, "TIRF4CE");
        cr.exception = new Exception(error);
      }
      else {
        cr.commandByte1 = response.Data[1];
        cr.commandByte2 = response.Data[2];
        cr.data = response.Data.Skip(3).ToArray();
      }
      // Async replies never wake a waiting sender, and any native parse result they contain is
      // dropped.
      if (response.IsAsync) {
        Trace.WriteLineIf(RRTrace.rf4ceTraceSwitch.TraceVerbose, "ASYNC message to go to handlers...", "TIRF4CE");
        if (AsyncMessageHandler != null) {
          AsyncMessageHandler(this, cr);
        }
        return;
      }
      // Both fields are written before Set, so the woken sender reads this reply's values.
      commandReturn = cr;
      nativeReturn = ntr;
      readWait.Set();
    }

  }
}
