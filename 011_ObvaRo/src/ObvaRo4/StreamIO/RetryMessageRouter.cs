/*
 * Wraps another message router and keeps its connection alive by retrying sends and reconnecting
 * when the link drops. Events from the inner router are forwarded with this wrapper as sender,
 * except its connection-state changes, which are filtered into this object's own state. A
 * ConnectionPollTimer calls MonitorConnection: PollConnection sends a serial-number request, and
 * if that fails the state becomes ATTEMPTING_RECONNECT and TryReconnect reopens the inner router.
 * SendMessage waits out such periods and sends only while the state is CONNECTED. It refuses
 * outright while DISCONNECTED, a state that Connect leaves and that Disconnect or an exhausted
 * retry enters.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace ObvaRo.ObvaRo4.StreamIO
{
    public class RetryMessageRouter : IMessageRouter
    {
        private const string traceCategory = "RetryMessageRouter";
        private readonly IMessageRouter messageRouter;
        private readonly ConnectionPollTimer connectionPollTimer;

        public static bool DISABLE_RETRY = false;
        /// <summary>
        /// Milliseconds SendMessage sleeps between passes while not connected; the same value is
        /// passed to the poll timer.
        /// </summary>
        public const int POLL_PERIOD = 10000;
        public const int CONN_RETRY_PERIOD = 1000;
        /// <summary>
        /// Seconds for which SendMessage keeps retrying before it gives up, so the default of 300
        /// is five minutes.
        /// </summary>
        public static int MessageCommRetryTimeout = 300;

        /// <summary>
        /// Changed only through SetConnectionStateFlag, so ConnectionStateChanged fires only on a
        /// real change of this value.
        /// </summary>
        private ConnectionStatus connectionStatus;
        public event ConnectionStateChangedEventHandler ConnectionStateChanged;
        public event EventHandler<ObvaRo.Module.ModuleMessageEventArgs> IncomingModuleMessageEvent;
        public event EventHandler<ObvaRo4ProtocolHandler.ReturnMsg> WideBandIrDataEvent;
        public event EventHandler<ObvaRo4ProtocolHandler.ReturnMsg> NarrowBandIrDataEvent;
        public event AsyncMessageAckHandler HandleAsyncMessageAck;
        public event AsyncMessageCompleteHandler HandleAsyncIROutputComplete;

        public RetryMessageRouter(IMessageRouter messageRouter)
        {
            if (messageRouter == null)
                throw new ArgumentNullException("messageRouter");
            this.messageRouter = messageRouter;
            // The starting state copies the inner router's state, so a router that is already open
            // can send without calling Connect here.
            connectionStatus = messageRouter.ConnectionState;

            messageRouter.HandleAsyncMessageAck += (byte[] d, bool scb, bool pe) => { HandleAsyncMessageAck?.Invoke(d, scb, pe); };
            messageRouter.HandleAsyncIROutputComplete += (byte[] d) => { HandleAsyncIROutputComplete?.Invoke(d); };
            // These forwarders substitute this wrapper as sender, so subscribers never see the
            // inner router.
            messageRouter.IncomingModuleMessageEvent += (s, e) => { IncomingModuleMessageEvent?.Invoke(this, e); };
            messageRouter.WideBandIrDataEvent += (s, e) => { WideBandIrDataEvent?.Invoke(this, e); };
            messageRouter.NarrowBandIrDataEvent += (s, e) => { NarrowBandIrDataEvent?.Invoke(this, e); };

            // Inner state changes go through a filter instead of being forwarded directly, so a
            // drop becomes ATTEMPTING_RECONNECT rather than DISCONNECTED.
            messageRouter.ConnectionStateChanged += MessageRouterConnectionStateChanged;
            // The timer is created here but not started; Connect starts it and Disconnect stops
            // it.
            connectionPollTimer = new ConnectionPollTimer(MonitorConnection,
                                                          POLL_PERIOD, CONN_RETRY_PERIOD);
        }

        public void Connect()
        {
            try
            {
                messageRouter.Connect();
                // CONNECTED is set only after the inner Connect returns without throwing, and
                // polling starts only after that.
                SetConnectionStateFlag(ConnectionStatus.CONNECTED);
                connectionPollTimer.Start();
            }
            catch (Exception e)
            {
                TraceMsg(RRTrace.protocolTraceSwitch.TraceError, "(RetryMessageRouter) Error while opening connection: " + e.Message);
                SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
                // After a failed explicit connect the timer is stopped so no background reconnects
                // follow, and the exception still reaches the caller.
                connectionPollTimer.Stop();
                throw;
            }
        }

        public void Disconnect()
        {
            // Order matters: the timer stops first so a poll cannot reopen the link, and the state
            // becomes DISCONNECTED before the inner router closes, so its own DISCONNECTED event
            // matches the current state and is ignored instead of starting a reconnect.
            connectionPollTimer.Stop();
            SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
            messageRouter.Disconnect();
        }

        public ConnectionStatus ConnectionState { get { return connectionStatus; } }

        private void MessageRouterConnectionStateChanged(object sender, ConnStateChangedEventArgs connStateChangedEventArgs)
        {
            if (connectionStatus == connStateChangedEventArgs.ConnectionState)
            {
                return;
            }
            // A drop reported by the inner router is treated as temporary; only explicit
            // Disconnect or an exhausted SendMessage put this wrapper into DISCONNECTED.
            if (connStateChangedEventArgs.ConnectionState == ConnectionStatus.DISCONNECTED)
            {
                StartAttemptingReconnect();
                return;
            }
            SetConnectionStateFlag(connStateChangedEventArgs.ConnectionState);
        }

        private void StartAttemptingReconnect()
        {
            SetConnectionStateFlag(ConnectionStatus.ATTEMPTING_RECONNECT);
            // Retry mode is handed to the poll timer, which also received CONN_RETRY_PERIOD;
            // PollConnection and TryReconnect clear it again on success.
            connectionPollTimer.RetryMode = true;
        }

        protected void SetConnectionStateFlag(ConnectionStatus newConnectionState)
        {
            if (connectionStatus == newConnectionState)
            {
                return;
            }
            connectionStatus = newConnectionState;
            TraceMsg(RRTrace.connStateTraceSwitch.TraceInfo, String.Format("Connection state set to {0}", newConnectionState));
            if (ConnectionStateChanged != null)
            {
                // Raised synchronously on whichever thread changed the state, including
                // MonitorConnection's calls.
                ConnectionStateChanged(this, new ConnStateChangedEventArgs(connectionStatus));
            }
        }

        public string ConnectionDescription { get { return messageRouter.ConnectionDescription; } }

        public int CommTimeout
        {
            get { return messageRouter.CommTimeout; }
            set { messageRouter.CommTimeout = value; }
        }

        public ObvaRo4ProtocolHandler.ReturnMsg SendMessage(ObvaRo4StreamIOImpl.MsgType msgType, byte[] data, bool response, bool monitor = true)
        {
            // Only an explicit DISCONNECTED fails at once; ATTEMPTING_RECONNECT is waited out by
            // the loop below.
            if (connectionStatus == ConnectionStatus.DISCONNECTED)
            {
                throw new ObvaRo4NotConnectedException("Not connected to device, please connect first.");
            }
            // If connection is not up start timer and try again
            int retries = 0;
            // The deadline is fixed on entry, so with 300 seconds and 10000 ms pauses a call that
            // never sees CONNECTED makes about 30 passes before failing.
            DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(MessageCommRetryTimeout);
            while (DateTime.Now < endTime)
            {
                int pauseTime = POLL_PERIOD;
                try
                {
                    if (connectionStatus == ConnectionStatus.CONNECTED)
                    {
                        ObvaRo4ProtocolHandler.ReturnMsg retMsg = messageRouter.SendMessage(msgType, data, response, monitor);
                        connectionPollTimer.Reset();
                        return retMsg;
                    }
                    retries++;
                }
                catch (ObvaRo4CommTimeoutException rrte)
                {
                    TraceMsg(RRTrace.connStateTraceSwitch.TraceWarning, String.Format("Timeout while sending message '{0}'. Will attempt to retry for {1} secs.", msgType, MessageCommRetryTimeout));
                    TraceMsg(RRTrace.connStateTraceSwitch.TraceVerbose, "Exception is: " + rrte.Message);
                    // A timeout does not fail the call: later passes wait, and the next
                    // MonitorConnection poll decides whether the link is up or a reconnect is
                    // needed.
                    SetConnectionStateFlag(ConnectionStatus.ATTEMPTING_RECONNECT);
                }
                catch (ObvaRo4CommException e)
                {
                    TraceMsg(RRTrace.connStateTraceSwitch.TraceWarning, String.Format("Error while sending message '{0}'. Will attempt to retry for {1} secs.", msgType, MessageCommRetryTimeout));
                    TraceMsg(RRTrace.connStateTraceSwitch.TraceVerbose, "Exception is: " + e.Message);
                    throw;
                }
                catch (ObvaRo4SIORemoteException sioRemoteException)
                {
                    // Remote error code 1 is retried by resending the same message after 100 ms
                    // instead of a full poll period; any other remote error is rethrown.
                    if (sioRemoteException.ObvaRo4SIOError.ErrorCode == 1)
                    {
                        TraceMsg(RRTrace.connStateTraceSwitch.TraceWarning, String.Format("{0} Will attempt to resend. (Message type='{1}')", sioRemoteException.Message, msgType));
                        pauseTime = 100;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (Exception e)
                {
                    TraceMsg(RRTrace.connStateTraceSwitch.TraceVerbose, "Exception: " + e.Message);
                    throw;
                }
                Thread.Sleep(pauseTime);
                TraceMsg(RRTrace.connStateTraceSwitch.TraceVerbose, String.Format("Waiting for re-connection. Retry count = {0}", retries));
            }
            string msg = String.Format("Unable to send message despite re-trying for {0} seconds.", MessageCommRetryTimeout);
            TraceMsg(RRTrace.connStateTraceSwitch.TraceError, msg);
            // Forcing DISCONNECTED here also makes later polls return at once and skips
            // reconnects, until Connect is called again.
            SetConnectionStateFlag(ConnectionStatus.DISCONNECTED);
            throw new ObvaRo4CommTimeoutException(msg);
        }

        public ObvaRo4ProtocolHandler.ReturnMsg SendNativeMessage(ObvaRo.MiroMex.FlashLib.NativeMessageType msgType, byte[] data, bool expectResponse)
        {
            return messageRouter.SendNativeMessage(msgType, data, expectResponse);
        }

        public bool IsConnectionPollingDisabled { get; set; }

        public DateTime LastCommOperation
        {
            get { return messageRouter.LastCommOperation; }
        }

        protected void MonitorConnection()
        {
            // While polling is disabled the timer still fires, but nothing is polled or
            // reconnected.
            if (IsConnectionPollingDisabled)
            {
                return;
            }
            PollConnection();
            // A reconnect follows in the same tick when this poll failed or the state was already
            // ATTEMPTING_RECONNECT and stayed so.
            if (connectionStatus == ConnectionStatus.ATTEMPTING_RECONNECT)
            {
                TryReconnect();
            }
        }

        // Poll irNetBox: send dummy message to maintain connection and check it is still up
        protected void PollConnection()
        {
            TraceMsg(RRTrace.connStateTraceSwitch.TraceInfo, "Polling connection - connection state = " + connectionStatus.ToString());
            if (connectionStatus == ConnectionStatus.DISCONNECTED)
            {
                return;
            }
            try
            {
                // Any exception from this request, not just a timeout, switches to reconnect mode.
                messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.SERIAL_NO, null, true, false);
                connectionPollTimer.RetryMode = false;
                // This is what moves ATTEMPTING_RECONNECT back to CONNECTED after TryReconnect has
                // reopened the link.
                SetConnectionStateFlag(ConnectionStatus.CONNECTED);
            }
            catch (Exception)
            {
                StartAttemptingReconnect();
            }
        }

        // Attempt to create a new connection.  This is periodically called until connection is re-established
        protected void TryReconnect()
        {
            TraceMsg(RRTrace.connStateTraceSwitch.TraceInfo, "Trying to reconnect to irNetBox");
            // Locking on this object serialises reconnect attempts.
            lock (this)
            {
                try
                {
                    // If status = connected then need to disconnect from messageRouter first
                    if (connectionStatus == ConnectionStatus.CONNECTED)
                    {
                        messageRouter.Disconnect();
                    }
                }
                catch (Exception)
                {
                    // Don't worry about it
                }
                try
                {
                    messageRouter.Connect();
                    // A successful Connect only clears retry mode; the state stays
                    // ATTEMPTING_RECONNECT until a later poll succeeds or the inner router reports
                    // a change, so SendMessage keeps waiting meanwhile.
                    connectionPollTimer.RetryMode = false;
                }
                catch (Exception e)
                {
                    if (e is ObvaRo4WrongMessageTypeCommException)
                    {
                        TraceMsg(RRTrace.connStateTraceSwitch.TraceInfo, e.Message);
                        // This exception returns without closing the inner router, and retry mode
                        // stays set, so the next tick polls whatever was opened.
                        return;
                    }
                    try
                    {
                        // Any other failure closes the half-open inner router before the next
                        // attempt, and an error from that close is only traced.
                        messageRouter.Disconnect();
                    }
                    catch (Exception ex)
                    {
                        TraceMsg(RRTrace.connStateTraceSwitch.TraceWarning, "Disconnection while in error state: " + ex.Message);
                    }
                    // Do nothing - will retry again later
                }
            }
        }

        private void TraceMsg(bool traceCondition, string message)
        {
            // The category carries the inner connection description, so messages from several
            // routers can be told apart.
            Trace.WriteLineIf(traceCondition, message, traceCategory + " " + messageRouter.ConnectionDescription);
        }
    }
}
