/*
 * Frames outgoing messages with a 4-byte header and writes them to an IStreamIo connection. It
 * also rebuilds incoming messages byte by byte from the connection's DataRead event, using a state
 * machine that keeps its progress in readData. Unsolicited messages (async acks, IR uploads,
 * module messages) go to events. Every other finished message, and any read exception, is put on a
 * queue, and readWait is set. A SendMessage call that expects a reply waits on readWait for up to
 * CommTimeout milliseconds, then takes the oldest queued entry and checks it. Connect must be
 * called first, because SendMessage throws unless the connection is open.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.Module;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.StreamIO;
using ObvaRo.Util;
using static ObvaRo.ObvaRo4.StreamIO.ObvaRo4StreamIOImpl;

namespace ObvaRo.ObvaRo4.StreamIO
{
    public class ObvaRo4ProtocolHandler : IMessageRouter
    {
        /// <summary>
        /// Combined with the connection description to form the trace category of every trace line.
        /// </summary>
        private const string traceCategory = "RR4ProtocolHandler";
        private readonly IStreamIo conn;
        /// <summary>
        /// Updated only by sends made with monitor set to true.
        /// </summary>
        protected DateTime lastCommOperation;

        /// <summary>
        /// Set on every framed send. It appears in timeout traces and decides whether an incoming
        /// SIO_ERROR goes to HandleAsyncMessageAck or to the reply queue.
        /// </summary>
        private MsgType lastMessageSent;

        public event ConnectionStateChangedEventHandler ConnectionStateChanged;

        public event EventHandler<ModuleMessageEventArgs> IncomingModuleMessageEvent;

        public event EventHandler<ReturnMsg> WideBandIrDataEvent;

        public event EventHandler<ReturnMsg> NarrowBandIrDataEvent;

        public event AsyncMessageAckHandler HandleAsyncMessageAck;

        public event AsyncMessageCompleteHandler HandleAsyncIROutputComplete;

        protected ConnectionStatus connectionStatus = ConnectionStatus.DISCONNECTED;

        /// <summary>
        /// Reset just before an awaited send and set by QueueIncomingMessage, so the sender wakes
        /// only when something has been queued.
        /// </summary>
        private readonly ManualResetEvent readWait = new ManualResetEvent(false);

        /// <summary>
        /// Milliseconds passed to readWait.WaitOne; the default of 5000 is a five-second wait.
        /// </summary>
        private int commTimeOut = 5000;

        /// <summary>
        /// Parser state kept across DataRead calls, so a message split over several reads is
        /// rebuilt whole. Connect replaces it.
        /// </summary>
        protected ReadDataBlock readData = new ReadDataBlock();

        public ObvaRo4ProtocolHandler(IStreamIo conn)
        {
            // The handlers are attached once, here. ConnDataRead and ConnOnConnectionClosed can
            // fire from the moment the connection opens.
            this.conn = conn ?? throw new ArgumentNullException(nameof(conn));
            conn.DataRead += ConnDataRead;
            conn.ConnectionClosed += ConnOnConnectionClosed;
        }

        private readonly ConcurrentQueue<IncomingMessage> incomingMessageQueue = new ConcurrentQueue<IncomingMessage>();
        private readonly object writelock = new object();
        /// <summary>
        /// Guards the enqueue-and-signal step in QueueIncomingMessage and the dequeue in
        /// DequeueIncomingMessage.
        /// </summary>
        private readonly object incomingMsgQueueLock = new object();

        public void Connect()
        {
            try
            {
                // Drops replies and read errors left from an earlier session so they cannot be
                // taken as replies to new requests.
                EmptyMessageQueue();
                // An open connection is closed first so that Open always starts from a closed
                // stream.
                if (conn.ConnState == StreamIoConnState.OPEN)
                {
                    conn.Close();
                }
                conn.Open();
                SetConnectionStateFlag(ConnectionStatus.CONNECTED);
                // Clears any part-read message from the previous session so parsing restarts at
                // the first length byte.
                readData = new ReadDataBlock();
            }
            catch (Exception e)
            {
                TraceMsg(RRTrace.protocolTraceSwitch.TraceError, $"(ObvaRo4ProtocolHandler) Error while opening connection: {e.Message}");
                SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
                // The state is already DISCONNECTED when the exception reaches the caller.
                throw;
            }
        }

        public void Disconnect()
        {
            try
            {
                conn.Close();
                SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
            }
            catch (Exception e)
            {
                // Close errors are only traced; if Close throws, the connection state is left
                // unchanged.
                TraceMsg(RRTrace.protocolTraceSwitch.TraceError, $"Error while closing connection: {e.Message}");
            }
        }

        private void ConnOnConnectionClosed(object sender, EventArgs eventArgs)
        {
            // Raised by the connection itself. SetConnectionStateFlag ignores it if the state is
            // already DISCONNECTED.
            SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
        }

        public ConnectionStatus ConnectionState => connectionStatus;

        public string ConnectionDescription => conn.ConnectionDescription;

        public int CommTimeout
        {
            get => commTimeOut;
            set => commTimeOut = value;
        }

        /// <summary>
        /// Legacy framing ('#' start byte).
        /// </summary>
        public ReturnMsg SendMessage(MsgType msgType, byte[] data, bool response, bool monitor = true)
        {
            return SendMessage(true, (byte)msgType, data, response, monitor);
        }

        /// <summary>
        /// Native framing ('%' start byte); monitor keeps its default of true.
        /// </summary>
        public ReturnMsg SendNativeMessage(NativeMessageType msgType, byte[] data, bool expectResponse)
        {
            return SendMessage(false, (byte)msgType, data, expectResponse);
        }

        public DateTime LastCommOperation => lastCommOperation;

        /// <summary>
        /// Builds header plus payload in one buffer. Legacy: SOM '#', msgLen is the payload length
        /// byte-swapped. Native: SOM '%', msgLen is payload length + 1 in host order. For a 3-byte
        /// payload the buffer is 7 bytes: SOM at 0, length at 1–2, type at 3, data at 4–6. The
        /// legacy field holds SwapBytes(3); the native field holds 4.
        /// </summary>
        private unsafe ReturnMsg SendMessage(bool isLegacy, byte msgType, byte[] data, bool response, bool monitor = true)
        {
            if (conn.ConnState != StreamIoConnState.OPEN)
            {
                TraceMsg(RRTrace.protocolTraceSwitch.TraceError, "Not connected to ObvaRo device. Please connect first.");
                throw new ObvaRo4NotConnectedException("Not connected to ObvaRo device. Please connect first.");
            }
            // Null data is sent as an empty payload. The buffer is then still 4 bytes long, so
            // &outMessage[0] stays valid.
            data ??= Array.Empty<byte>();
            var outMessage = new byte[data.Length + sizeof(OutMsgHeader)];

            fixed (byte* pOutMsg = &outMessage[0])
            {
                var header = (OutMsgHeader*)pOutMsg;
                header->SOM = isLegacy ? (byte)'#' : (byte)'%';
                header->msgLen = isLegacy ? EndianConversion.SwapBytes((ushort)data.Length) : (ushort)(data.Length + 1);
                header->msgType = msgType;
                if (RRTrace.protocolTraceSwitch.TraceVerbose)
                {
                    TraceMsg($"Sending message: {DumpOutMessage(isLegacy, header, data)}");
                }
            }

            if (data.Length != 0)
                Array.Copy(data, 0, outMessage, sizeof(OutMsgHeader), data.Length);

            // Sends with monitor set to false leave LastCommOperation unchanged.
            if (monitor)
                lastCommOperation = DateTime.Now;

            lastMessageSent = (MsgType)msgType;

            // Fire-and-forget sends do not take writelock, do not reset or wait on readWait, and
            // return a default ReturnMsg whose data is null.
            if (!response)
            {
                conn.SendMsg(outMessage);
                return new ReturnMsg();
            }

            // Only one awaited request/response exchange can run at a time, so each waiter takes
            // the entry queued in answer to its own request.
            lock (writelock)
            {
                readWait.Reset();
                conn.SendMsg(outMessage);

                // The timeout is thrown to the caller; the connection state is not changed here.
                if (!readWait.WaitOne(commTimeOut))
                {
                    string errMsg =
                        $"No response on comm channel '{conn.ConnectionDescription}'. Last message = {lastMessageSent}";
                    TraceMsg(RRTrace.protocolTraceSwitch.TraceError, errMsg);
                    throw new ObvaRo4CommTimeoutException(errMsg);
                }

                // Takes the oldest queued entry. This may be a read exception rather than a reply.
                var inMsg = DequeueIncomingMessage();

                // Read exceptions are checked before device errors. An SIO_ERROR reply then
                // becomes an ObvaRo4SIORemoteException instead of being returned.
                CheckForCommException(inMsg);
                CheckForDeviceError(inMsg);

                // Any native (escape-typed) reply is accepted, whatever type was sent. On a
                // mismatch the queue is emptied so that leftover replies cannot be paired with the
                // next request.
                if (inMsg.rtnMsg.msgType != msgType && inMsg.rtnMsg.msgType != (byte)MsgType.NATIVE_MSG_ESCAPE)
                {
                    string errMsg =
                        $"Returned message of wrong type. Should be {msgType} but received {inMsg.rtnMsg.msgType}.";
                    TraceMsg(RRTrace.protocolTraceSwitch.TraceError, errMsg);
                    EmptyMessageQueue();
                    throw new ObvaRo4WrongMessageTypeCommException(errMsg);
                }

                return inMsg.rtnMsg;
            }
        }

        /// <summary>
        /// Each call may hold part of a message, or several messages. Bytes are fed one at a time
        /// through readData.readState, and a message is handled as soon as its last byte arrives.
        /// </summary>
        private void ConnDataRead(object sender, DataReadEventArgs drea)
        {
            if (drea == null)
            {
                return;
            }

            // A read failure is queued like a reply, so a waiting sender wakes and
            // CheckForCommException turns it into a disconnect.
            if (drea.ReadException != null)
            {
                var inMessage = new IncomingMessage { exception = drea.ReadException };
                QueueIncomingMessage(inMessage);
                return;
            }

            foreach (byte b in drea.ReadData)
            {
                switch (readData.readState)
                {
                    case ReadState.LENGTH_BYTE1:
                        readData.lengthByte1 = b;
                        readData.readState = ReadState.LENGTH_BYTE2;
                        break;

                    case ReadState.LENGTH_BYTE2:
                        readData.lengthByte2 = b;
                        readData.readState = ReadState.MSG_TYPE;
                        break;

                    case ReadState.MSG_TYPE:
                        readData.rtnMsg = new ReturnMsg();
                        if (b == (byte)MsgType.NATIVE_MSG_ESCAPE)
                        {
                            // Native length is little-endian (lengthByte1 is the low byte) and
                            // counts the native type byte, hence the -1. Math.Max stops a zero
                            // length going negative. Example: length bytes 0x05, 0x00 give 4 data
                            // bytes after the native type byte.
                            readData.transLen = Math.Max(0, readData.lengthByte1 + (readData.lengthByte2 << 8) - 1);
                            readData.readState = ReadState.NATIVE_MSG_TYPE;
                        }
                        else
                        {
                            // Legacy length is big-endian (lengthByte1 is the high byte). Example:
                            // 0x00, 0x03 gives 3 data bytes. A length of 0 finishes the message at
                            // once with an empty data array.
                            readData.transLen = readData.lengthByte2 + (readData.lengthByte1 << 8);
                            readData.readState = readData.transLen > 0 ? ReadState.DATA : ReadState.FINISHED;
                        }
                        readData.rtnMsg.data = new byte[readData.transLen];
                        readData.rtnMsg.msgType = b;
                        break;

                    case ReadState.NATIVE_MSG_TYPE:
                        readData.rtnMsg.nativeMsgType = b;
                        // A native message with no payload is finished by its native type byte.
                        readData.readState = readData.transLen > 0 ? ReadState.DATA : ReadState.FINISHED;
                        break;

                    case ReadState.DATA:
                        // offset counts payload bytes received. When it reaches transLen, the
                        // message is complete.
                        readData.rtnMsg.data[readData.offset++] = b;
                        if (readData.offset == readData.transLen)
                        {
                            //At the end of reading a message.
                            readData.readState = ReadState.FINISHED;
                        }
                        break;
                }

                // Checked after every byte so a finished message is handled before the next byte
                // is parsed.
                if (readData.readState == ReadState.FINISHED)
                {
                    // Handled messages go only to their event. All others are queued as replies
                    // for a waiting SendMessage.
                    var messageHandled = false;
                    switch (readData.rtnMsg.msgType)
                    {
                        case (byte)MsgType.ASYNC_IR_OUTPUT_ACK:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                $"Received {(MsgType)readData.rtnMsg.msgType} ACK message");
                            // The async ack handler gets the payload plus two flags. Here both are
                            // false; the pulses ack passes true for the first and the SIO_ERROR
                            // route passes true for the second.
                            HandleAsyncMessageAck?.Invoke(readData.rtnMsg.data, false, false);
                            messageHandled = true;
                            break;

                        case (byte)MsgType.ASYNC_IR_COMPLETE:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                "Received ASYNC_IR_COMPLETE message");
                            HandleAsyncIROutputComplete?.Invoke(readData.rtnMsg.data);
                            messageHandled = true;
                            break;

                        case (byte)MsgType.IR_ASYNC_PULSES_ACK:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                $"Received {(MsgType)readData.rtnMsg.msgType} ACK message");
                            HandleAsyncMessageAck?.Invoke(readData.rtnMsg.data, true, false);
                            messageHandled = true;
                            break;
                        
                        // Like the other upload cases this sets messageHandled, so the message
                        // goes only to the event and is not queued as a reply.
                        case (byte)MsgType.NARROW_BAND_UPLOAD:
                        case (byte)NativeMessageType.NARROW_BAND_UPLOAD:
                            // The copy gives the handler, which runs later on a thread-pool task,
                            // its own data array while the parser goes on reusing readData.
                            // Task.Run keeps the handler from blocking byte parsing.
                            var narrowRtnMsgCopy = readData.rtnMsg.Clone();
                            Task.Run(() => NarrowBandIrDataEvent?.Invoke(this, narrowRtnMsgCopy));
                            messageHandled = true;
                            break;

                        case (byte)MsgType.WIDE_BAND_UPLOAD:
                        case (byte)NativeMessageType.WIDE_BAND_UPLOAD:
                        case (byte)MsgType.STORE_WIDE_BAND_UPLOAD:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                $"Received {(MsgType)readData.rtnMsg.msgType} message");
                            var wideRtnMsgCopy = readData.rtnMsg.Clone();
                            Task.Run(() => WideBandIrDataEvent?.Invoke(this, wideRtnMsgCopy));
                            messageHandled = true;
                            break;

                        case (byte)NativeMessageType.STORE_NARROW_BAND_UPLOAD:
                        case (byte)MsgType.STORE_NARROW_BAND_UPLOAD:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                "Received NARROW_BAND_UPLOAD message");
                            var storedNarrowRtnMsgCopy = readData.rtnMsg.Clone();
                            Task.Run(() => NarrowBandIrDataEvent?.Invoke(this, storedNarrowRtnMsgCopy));
                            messageHandled = true;
                            break;

                        case (byte)MsgType.RED_BUS_IN:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                                "Received incoming module message");
                            // Unlike uploads, module messages are raised at once on the thread
                            // that delivered the bytes.
                            HandleIncomingModuleMessage(readData.rtnMsg);
                            messageHandled = true;
                            break;

                        // An SIO_ERROR is routed to the async ack handler only when the last
                        // message sent was ASYNC_IR_OUTPUT. Otherwise it is queued, and
                        // CheckForDeviceError throws it for the waiting sender.
                        case (byte)MsgType.SIO_ERROR:
                            TraceMsg(RRTrace.protocolTraceSwitch.TraceError,
                                $"ERROR from ObvaRo device: {(readData.rtnMsg.data.Length > 0 ? readData.rtnMsg.data[0].ToString() : "Empty")}. Last message sent = {lastMessageSent}");
                            if (lastMessageSent == MsgType.ASYNC_IR_OUTPUT)
                            {
                                HandleAsyncMessageAck?.Invoke(readData.rtnMsg.data, false, true);
                                messageHandled = true;
                            }
                            break;
                    }

                    if (!messageHandled)
                    {
                        var inMessage = new IncomingMessage { rtnMsg = readData.rtnMsg };
                        // The queued struct copy keeps the data array. The next MSG_TYPE byte
                        // allocates a new array for the next message.
                        readData.rtnMsg = new ReturnMsg();
                        if (RRTrace.protocolTraceSwitch.TraceVerbose)
                        {
                            TraceMsg($"Received message: {DumpInMessage(inMessage)}");
                        }
                        // A one-byte MESSAGE_NOT_SUPPORTED payload is queued with a
                        // MessageNotSupportedException. CheckForCommException rethrows it without
                        // disconnecting.
                        if (inMessage.rtnMsg.data.Length == 1 && inMessage.rtnMsg.data[0] == (byte)ModuleMessageType.MESSAGE_NOT_SUPPORTED)
                        {
                            inMessage.exception = new MessageNotSupportedException(inMessage.rtnMsg.msgType);
                        }
                        QueueIncomingMessage(inMessage);
                    }

                    // Sends parsing back to the first length byte. rtnMsg is replaced when the
                    // next message's type byte arrives.
                    readData.Reset();
                }
            }
        }

        protected void HandleIncomingModuleMessage(ReturnMsg incomingMessage)
        {
            IncomingModuleMessageEvent?.Invoke(this, new ModuleMessageEventArgs
            {
                MessageType = incomingMessage.msgType,
                Data = incomingMessage.data
            });
        }

        protected void QueueIncomingMessage(IncomingMessage inMessage)
        {
            lock (incomingMsgQueueLock)
            {
                incomingMessageQueue.Enqueue(inMessage);
                TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                    "Incoming msg queue: Message added, q-length=" + incomingMessageQueue.Count);
                // Signalled inside the lock, after the enqueue, so a woken sender always finds the
                // entry.
                readWait.Set();
            }
        }

        /// <summary>
        /// Throws ObvaRo4CommException when the queue is empty.
        /// </summary>
        protected IncomingMessage DequeueIncomingMessage()
        {
            lock (incomingMsgQueueLock)
            {
                if (incomingMessageQueue.TryDequeue(out var inMsg))
                {
                    TraceMsg(RRTrace.protocolTraceSwitch.TraceVerbose,
                        "Incoming msg queue: Message removed, q-length=" + incomingMessageQueue.Count);
                    return inMsg;
                }

                TraceMsg(RRTrace.protocolTraceSwitch.TraceError, "Error in message handling - no incoming message found in queue.");
                throw new ObvaRo4CommException("Error in message handling - no incoming message found in queue.");
            }
        }

        protected void EmptyMessageQueue()
        {
            lock (incomingMessageQueue)
            {
                while (!incomingMessageQueue.IsEmpty)
                {
                    incomingMessageQueue.TryDequeue(out _);
                }
            }
        }

        /// <summary>
        /// MessageNotSupportedException is rethrown with the connection left as it is. Every other
        /// exception first marks the connection DISCONNECTED. A timeout is then rethrown unchanged,
        /// and anything else is wrapped as ObvaRo4CommException.
        /// </summary>
        protected void CheckForCommException(IncomingMessage inMsg)
        {
            if (inMsg.exception == null)
            {
                return;
            }

            if (inMsg.exception is MessageNotSupportedException)
            {
                throw inMsg.exception; //Don't disconnect device, just re-throw
            }

            SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);

            if (inMsg.exception is ObvaRo4CommTimeoutException)
            {
                throw inMsg.exception;
            }

            TraceMsg(RRTrace.protocolTraceSwitch.TraceError, "Error reading data from device.");
            throw new ObvaRo4CommException("Error reading data from device.", inMsg.exception);
        }

        protected void CheckForDeviceError(IncomingMessage inMsg)
        {
            if (inMsg.rtnMsg.msgType != (byte)MsgType.SIO_ERROR)
            {
                return;
            }

            // The SIO_ERROR payload is decoded into an ObvaRo4SIOError, which the thrown exception
            // carries.
            var sioError = new ObvaRo4SIOError(inMsg.rtnMsg.data);
            TraceMsg(RRTrace.protocolTraceSwitch.TraceError, sioError.ErrorMessage);
            throw new ObvaRo4SIORemoteException(sioError);
        }

        protected void SetConnectionStateFlag(ConnectionStatus newConnectionState)
        {
            // A repeat of the current state is ignored, so ConnectionStateChanged fires only on
            // real transitions.
            if (connectionStatus == newConnectionState)
            {
                return;
            }

            connectionStatus = newConnectionState;
            TraceMsg(RRTrace.connStateTraceSwitch.TraceVerbose,
                $"Connection state set to {newConnectionState}");
            ConnectionStateChanged?.Invoke(this, new ConnStateChangedEventArgs(connectionStatus));
        }

        /// <summary>
        /// Its signature fits a timer callback. It queues a timeout exception, which wakes a
        /// waiting sender; CheckForCommException then marks the connection DISCONNECTED and
        /// rethrows the timeout.
        /// </summary>
        protected void CommResponseTimeout(object state)
        {
            var inMessage = new IncomingMessage
            {
                exception =
                    new ObvaRo4CommTimeoutException("No response on comm channel: " + conn.ConnectionDescription)
            };
            QueueIncomingMessage(inMessage);
        }

        /// <summary>
        /// Writes the bytes as given: no header, no writelock, and no update of lastMessageSent or
        /// LastCommOperation.
        /// </summary>
        internal void SendRawData(byte[] data)
        {
            conn.SendMsg(data);
        }

        /// <summary>
        /// A message received (or returned) by the handler. nativeMsgType is set only for
        /// escape-typed messages.
        /// </summary>
        public struct ReturnMsg
        {
            public byte msgType;
            public byte nativeMsgType;
            public byte[] data;

            /// <summary>
            /// Deep-copies data so the copy is independent of the parser's buffer; null data stays
            /// null.
            /// </summary>
            public ReturnMsg Clone()
            {
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = new byte[data.Length];
                    Array.Copy(data, dataCopy, data.Length);
                }
                return new ReturnMsg { msgType = msgType, nativeMsgType = nativeMsgType, data = dataCopy};
            }
        }

        protected class ReadDataBlock
        {
            public byte lengthByte1;
            public byte lengthByte2;
            /// <summary>
            /// Payload byte count, not including the type byte or the native type byte.
            /// </summary>
            public int transLen;
            public ReturnMsg rtnMsg;
            public int offset;
            public ReadState readState = ReadState.LENGTH_BYTE1;

            public void Reset()
            {
                transLen = 0;
                offset = 0;
                readState = ReadState.LENGTH_BYTE1;
            }
        }

        protected struct IncomingMessage
        {
            /// <summary>
            /// Holds a reply, an exception, or, for unsupported messages, both.
            /// </summary>
            public ReturnMsg rtnMsg;
            public Exception exception;
        }

        protected enum ReadState
        {
            NO_MSG,
            LENGTH_BYTE1,
            LENGTH_BYTE2,
            MSG_TYPE,
            NATIVE_MSG_TYPE,
            DATA,
            FINISHED
        }

        /// <summary>
        /// Pack=1 with Size=4 leaves no padding, so msgLen occupies bytes 1–2 and
        /// sizeof(OutMsgHeader) is 4.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1, Size = 4)]
        protected struct OutMsgHeader
        {
            public byte SOM;
            public ushort msgLen;
            public byte msgType;
        }

        private void TraceMsg(bool traceCondition, string message)
        {
            if (traceCondition)
            {
                Trace.WriteLine(message, $"{traceCategory} {conn.ConnectionDescription}");
            }
        }
        private void TraceMsg(string message)
        {
            Trace.WriteLine(message, $"{traceCategory} {conn.ConnectionDescription}");
        }

        /// <summary>
        /// The legacy length is swapped back so the trace shows the real payload length.
        /// </summary>
        private unsafe string DumpOutMessage(bool isLegacy, OutMsgHeader* msgHeader, byte[] data)
        {
            if (!isLegacy)
            {
                return $"OUT NATIVE - '%', Data+MsgType Length={(*msgHeader).msgLen}, {(NativeMessageType)(*msgHeader).msgType} (0x{(*msgHeader).msgType:X}), Data={DataArrayToString(data)}";
            }
            return $"OUT LEGACY - '#', Data Length={EndianConversion.SwapBytes((*msgHeader).msgLen)}, {(MsgType)(*msgHeader).msgType} (0x{(*msgHeader).msgType:X}), Data={DataArrayToString(data)}";
        }

        private string DumpInMessage(IncomingMessage inMessage)
        {
            if (inMessage.rtnMsg.msgType != (byte) MsgType.NATIVE_MSG_ESCAPE)
            {
                return $"IN LEGACY - Data Length={inMessage.rtnMsg.data.Length}, {(MsgType)inMessage.rtnMsg.msgType} (0x{inMessage.rtnMsg.msgType:X}), Data={DataArrayToString(inMessage.rtnMsg.data)}";
            }
            // Adds 1 so the shown length matches the on-wire count, which includes the native type
            // byte.
            return $"IN NATIVE - Data+MsgType Length={inMessage.rtnMsg.data.Length + 1}, 0xFF, {(NativeMessageType)inMessage.rtnMsg.nativeMsgType} (0x{inMessage.rtnMsg.nativeMsgType:X}), Data={DataArrayToString(inMessage.rtnMsg.data)}";
        }

        private string DataArrayToString(byte[] data)
        {
            if (data == null)
            {
                return "Null";
            }

            if (data.Length == 0)
            {
                return  "Empty";
            }

            // Payloads of up to 6 bytes are shown in full. Longer ones show 6 bytes, with "..."
            // inserted before each closing brace of the helper's output.
            if (data.Length <= 6)
            {
                return FormatConversion.ByteArrayToHexCharacterString("", data);
            }
            return FormatConversion.ByteArrayToHexCharacterString("", data, 6).Replace("}", "...}");
        }
    }
}
