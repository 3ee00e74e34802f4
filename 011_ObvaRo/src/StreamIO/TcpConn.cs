/*
 * Wraps a TCP client socket behind IStreamIo. Open starts an asynchronous connect and blocks on a
 * reset event until the connect callback signals or ConnectTimeout elapses, then rethrows any
 * error that callback stored. After a connect succeeds, the callback marks the connection OPEN and
 * starts a receive loop: each completed read copies its bytes, raises DataRead and starts the next
 * receive while the state stays OPEN. SendMsg writes synchronously on the same socket, and Close
 * shuts the socket down, clears it and returns the state to CLOSED. connLock serialises Open and
 * Close, while the callbacks run on other threads and share socket, socketOpenEx and ConnState
 * with them.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;

using ObvaRo.Util;

namespace ObvaRo.StreamIO
{
    public class TcpConn : IStreamIo
    {
        /// <summary>
        /// Milliseconds, since ConnectTimeout is the wait passed to WaitOne in Open.
        /// </summary>
        public const int DEFAULT_CONNECT_TIMEOUT = 25000;
        private readonly Object connLock = new Object();
        /// <summary>
        /// ConnectCallback signals this after both success and failure; Open resets it before each
        /// attempt so that a signal left from an earlier attempt does not end the wait at once.
        /// </summary>
        private readonly ManualResetEvent connectDone = new ManualResetEvent(false);

        /// <summary>
        /// Created once per successful connect and reused by every later receive, so the buffer is
        /// overwritten on each read.
        /// </summary>
        private class AsyncReadState
        {
            public const int BufferSize = 1024;
            public readonly byte[] buffer = new byte[BufferSize];
            /// <summary>
            /// Records which socket the receive loop was started on, so ReadCallback can tell
            /// whether a failed receive belongs to the current socket.
            /// </summary>
            public Socket readSocket = null;
        }

        public event EventHandler<DataReadEventArgs> DataRead;
        public event EventHandler ConnectionClosed;

        protected int port;
        protected IPAddress ipAddress;
        protected Socket socket = null;
        /// <summary>
        /// Written by ConnectCallback on its own thread and read by Open after the wait; null there
        /// means the connect succeeded.
        /// </summary>
        private Exception socketOpenEx;

        public TcpConn(int port, IPAddress ipAddress)
        {
            this.port = port;
            this.ipAddress = ipAddress;
            ConnectTimeout = DEFAULT_CONNECT_TIMEOUT;
            ConnState = StreamIoConnState.CLOSED;
        }


        public void Open()
        {
            // Only a CLOSED connection can be opened; an OPEN or CLOSING one throws.
            if (ConnState != StreamIoConnState.CLOSED)
                throw new StreamIOException("Connection cannot be opened as it is not closed.");
            IPEndPoint remoteEP;
            lock (connLock)
            {
                try
                {
                    remoteEP = new IPEndPoint(ipAddress, port);
                    // The socket is always created for IPv4.
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    socketOpenEx = null;
                    connectDone.Reset();
                    socket.BeginConnect(remoteEP, ConnectCallback, socket);
                    // If the callback does not signal within ConnectTimeout milliseconds, Open
                    // throws a timeout exception.
                    if (!connectDone.WaitOne(ConnectTimeout))
                    {
                        throw CreatException("Timeout when attempting to connect to remote host.", null);
                    }
                    if (socketOpenEx != null)
                    {
                        throw socketOpenEx;
                    }
                }
                finally{}
            }
        }

        private void ConnectCallback(IAsyncResult asyncResult)
        {
            try
            {
                // This is the socket that BeginConnect was called on.
                Socket connectedSocketObj = (Socket)asyncResult.AsyncState;
                connectedSocketObj.EndConnect(asyncResult);
                AsyncReadState state = new AsyncReadState { readSocket = socket };
                // The state becomes OPEN before the first receive, so a reply that comes at once
                // re-arms the next receive.
                ConnState = StreamIoConnState.OPEN;
                socket.BeginReceive(state.buffer, 0, AsyncReadState.BufferSize, SocketFlags.None,
                    ReadCallback, state);
            }
            catch (Exception ex)
            {
                // The error is stored rather than thrown, because no caller can catch a throw on
                // this thread; Open rethrows it after the wait.
                socketOpenEx = CreatException("Problem opening socket to client", ex);
            }
            finally
            {
                // Set in finally so that Open is released on both success and failure.
                connectDone.Set();
            }
        }

        protected void ReadCallback(IAsyncResult ar)
        {
            try
            {
                AsyncReadState state = (AsyncReadState)ar.AsyncState;
                Socket asynReadSocket = state.readSocket;
                // A result of zero bytes means the remote side closed its end.
                int bytesRead = asynReadSocket.EndReceive(ar);
                if (bytesRead > 0)
                {
                    // Only the received bytes are copied, e.g. 300 of the 1024. Listeners get
                    // their own array, while the buffer is reused by the next receive.
                    byte[] data = new byte[bytesRead];
                    Array.Copy(state.buffer, 0, data, 0, bytesRead);
#pragma warning disable 162
                    if (RRTrace.networkTraceSwitch.TraceVerbose)
                    {
                        Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("IN", data),
                            string.Format("{0} {1}", "NETWORK", ConnectionDescription));
                    }
#pragma warning restore 162
                    OnDataRead(new DataReadEventArgs(data));
                    // Close sets CLOSING before shutting down, so no new receive is started during
                    // or after a close.
                    if (ConnState == StreamIoConnState.OPEN)
                    {
                        asynReadSocket.BeginReceive(state.buffer, 0, AsyncReadState.BufferSize, SocketFlags.None,
                            ReadCallback, state);
                    }
                }
                else if (ConnState == StreamIoConnState.OPEN)
                {
                    // Raised only while OPEN, so a zero-byte read caused by a local Close is not
                    // reported as the connection closing.
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (ObjectDisposedException)
            {
                //happens when connection is closed. Ignore. Lots of stuff happens we don't have
                //control over...
            }
            catch (Exception ex)
            {
                // Errors go to DataRead listeners, since nothing on this callback thread can catch
                // a throw.
                // Under Mono a receive that Close ended fails with a socket error, not as disposed;
                // its socket is no longer the connection's, and it is ignored as well.
                if (((AsyncReadState)ar.AsyncState).readSocket == socket)
                    OnDataRead(new DataReadEventArgs(ex));
            }
        }

        /// <summary>
        /// Returns at once if the connection was never opened or is already closed. Otherwise
        /// errors from Shutdown or Close are traced, not thrown, and finally always clears the
        /// socket and sets CLOSED, so Open can run again.
        /// </summary>
        public void Close()
        {
            if (socket == null)
                return;
            lock (connLock)
            {
                try
                {
                    ConnState = StreamIoConnState.CLOSING;
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    ConnState = StreamIoConnState.CLOSED;
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, ex.Message, "NETWORK");
                }
                finally
                {
                    socket = null;
                    ConnState = StreamIoConnState.CLOSED;
                }
            }
        }

        /// <summary>
        /// Sends synchronously on the caller's thread and throws unless the state is OPEN.
        /// </summary>
        public void SendMsg(byte[] msg)
        {
            if (ConnState != StreamIoConnState.OPEN)
                throw new StreamIOException("Socket is not open.");
#pragma warning disable 162
            if (RRTrace.networkTraceSwitch.TraceVerbose)
            {
                Trace.WriteLine(FormatConversion.ByteArrayToHexCharacterString("OUT", msg),
                    string.Format("{0} {1}", "NETWORK", ConnectionDescription));
            }
#pragma warning restore 162
            socket.Send(msg);
        }

        public string IoPortName
        {
            get { return string.Format("[TCP-{0}:{1}]", ipAddress, port);  }
        }

        public StreamIoConnState ConnState { get; private set; }

        public void OnDataRead(DataReadEventArgs drea)
        {
            if (DataRead != null)
                DataRead(this, drea);
        }

        public String ConnectionDescription
        {
            get { return IoPortName; }
        }

        public int ConnectTimeout { get; set; }

        /// <summary>
        /// Appends IoPortName in brackets to the message, so the error names the host and port.
        /// </summary>
        private StreamIOException CreatException(String message, Exception innerEx)
        {
            return new StreamIOException(string.Format("{0} [{1}]", message, ConnectionDescription), innerEx);
        }
    }
}
