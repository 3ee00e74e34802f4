using System;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;

namespace ObvaRo.StreamIO
{
    /// <summary>
    /// Broadcast thread spawned by the UDPBroadcast class.
    /// </summary>
    public class BroadcastThread
    {
        /// <summary>Returns status of UDP reading.</summary>
        protected bool readComplete;
        /// <summary>The IP address of the network interface controller (NIC) to use for the broadcast.</summary>
        protected System.Net.IPAddress nicAddress;
        /// <summary>The data to send as a UDP broadcast datagram.</summary>
        protected byte[] data;
        /// <summary>The destination port for the UDP broadcast datagram.</summary>
        protected int destPort;
        /// <summary>How long to wait for incoming replies, in ms.</summary>
        protected int waitTime;
        /// <summary>The parent instance of UDPBroadcast.</summary>
        protected UDPBroadcast parent;

        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="initNicAddress">The IP addr of the NIC to use for the broadcast.</param>
        /// <param name="initData">The data to send as a UDP broadcast.</param>
        /// <param name="initDestPort">The destination port for the UDP broadcast datagram.</param>
        /// <param name="initWaitTime">Time in ms to wait for UDP return messages.</param>
        /// <param name="initParent">The parent instance of UDPBroadcast.</param>
        public BroadcastThread(System.Net.IPAddress initNicAddress, byte[] initData, int initDestPort, int initWaitTime, UDPBroadcast initParent)
        {
            this.nicAddress = initNicAddress;
            this.data = initData;
            this.destPort = initDestPort;
            this.waitTime = initWaitTime;
            this.parent = initParent;
        }

        /// <summary>
        /// Main thread function which does the broadcast and then waits 
        /// to allow other threads to process any returned datagram.
        /// </summary>
        public void DoBroadcast()
        {
            // This flag is reset on each broadcast and set in the finally block, so callbacks that
            // run after the socket closes stop instead of issuing another read.
            this.readComplete = false;
            IPEndPoint ep = new IPEndPoint(IPAddress.Broadcast, this.destPort);
            
            Socket socket = null; 
            
            try
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // The broadcast option must be set, or SendTo the broadcast address fails.
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                // Binding to the NIC address with port 0 sends the broadcast out of that interface
                // from a system-chosen port. Replies come back to that same port.
                socket.Bind(new IPEndPoint(nicAddress, 0));

                EndPoint ipep2 = new IPEndPoint(IPAddress.Any, 0);

                UDPReadState state = new UDPReadState();
                state.udpSocket = socket;

                // The receive is started before the send so that a reply that arrives straight
                // away is not missed.
                socket.BeginReceiveFrom(state.buffer, 0, UDPReadState.ReadBuffSize, SocketFlags.None, ref ipep2, new AsyncCallback(this.UDPRxCallback), state);
                
                // send the broadcast request
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceInfo, ObvaRo.Util.RRUtil.DumpByteArray("OUT", data), string.Format("{0} {1}", "NETWORK", GetConnectionDescription()));

                // After the send, replies are gathered in UDPRxCallback on pool threads while this
                // thread sleeps for waitTime ms.
                socket.SendTo(this.data, ep);

                // wait for a while to allow other threads to process anything received
                Thread.Sleep(this.waitTime);
            }
            catch (System.Exception exception)
            {
                // Any failure, including failure to bind to the NIC, is traced with the NIC
                // address: this runs on its own thread, where a throw would end the process.
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, string.Format("Error while doing a irNetBox search UDP broadcast for NIC '{0}': {1}", nicAddress, exception), GetConnectionDescription());
            }
            finally
            {
                // if the receiving thread is returning from BeginReceiveFrom via this route, then we need to tell it not to try and do another read
                if (socket != null) {
                    // The flag is set before Close. The pending receive then completes, and its
                    // callback sees the flag and returns without calling EndReceiveFrom again.
                    readComplete = true;
                    socket.Close();
                }
            }
        }

        /// <summary>
        /// The callback invoked when data is available
        /// </summary>
        /// <param name="ar">The status of the async operation</param>
        public void UDPRxCallback(IAsyncResult ar)
        {
            try
            {                
                // If the socket is closed between this check and EndReceiveFrom, the resulting
                // exception is caught below and only traced.
                if (readComplete)
                    return;

                // Read the data from the client
                UDPReadState state = (UDPReadState)ar.AsyncState;
                Socket s = state.udpSocket;

                EndPoint ipep = new IPEndPoint(IPAddress.Any, 0);

                int lenReceived = s.EndReceiveFrom(ar, ref ipep);

                // A zero-length datagram ends the receive chain, so later replies in the same
                // window are not read.
                if (lenReceived <= 0)
                    return;
                
                // Put the received data in a new byte array (as we reuse the global state one)
                byte[] readData = new byte[lenReceived];
                // The read buffer is reused for the next receive, so each reply is copied into its
                // own array before it is handed to the parent.
                Array.Copy(state.buffer, 0, readData, 0, lenReceived);

                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceInfo, ObvaRo.Util.RRUtil.DumpByteArray("IN", readData), string.Format("{0} {1}", "NETWORK", GetConnectionDescription()));

                // Create datagram object
                UDPBroadcast.ReturnedDatagram retDatagram = new UDPBroadcast.ReturnedDatagram();
                retDatagram.data = readData;
                // The sender's address is rebuilt from its string form, so the datagram holds its
                // own IPAddress instance.
                retDatagram.ipAddress = System.Net.IPAddress.Parse(((IPEndPoint)ipep).Address.ToString());

                // Add it to our list of returned datagrams
                parent.AddReturnedDatagram(retDatagram);

                // Ready for more
                s.BeginReceiveFrom(state.buffer, 0, UDPReadState.ReadBuffSize, SocketFlags.None, ref ipep, new AsyncCallback(this.UDPRxCallback), state);
            }
            catch (System.Exception ex)
            {
                // All callback errors are only traced. After any error, no further receive is
                // posted for this broadcast.
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, "Error when listening to the response from the UDP broadcast: " + ex, GetConnectionDescription());
            }
        }

        /// <summary>
        /// Helper method to return a string describing this connection for tracing.
        /// </summary>
        public string GetConnectionDescription()
        {
            return string.Format("[UDP-Broadcast]");
        }

        /// <summary>
        /// Internal class to hold UDP read state.
        /// </summary>
        private class UDPReadState
        {
            /// <summary>Size of buffer</summary>
            public const int ReadBuffSize = 256;
            /// <summary>The UDP socket.</summary>
            public Socket udpSocket;
            /// <summary>Buffer.</summary>
            public readonly byte[] buffer = new byte[ReadBuffSize];
        }// end private class

    }// end of class

    /// <summary>
    /// Class for sending UDP packets to a network peer, known beforehand.
    /// Opens a UDP socket, send the packet and wait for a response from the 
    /// peer. If no response is received after a predefined timeout, an 
    /// exception is thrown.
    /// Used to send commands and receive back status to/from irNetBoxes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UDPSend
    {
        /// <summary>The UDP timout.</summary>
        public const int UDP_TIMEOUT = 1000;
        
        /// <summary>
        /// Send a UDP packet.
        /// </summary>
        /// <param name="destIP">The IP address to send to.</param>
        /// <param name="data">The data to send.</param>
        /// <param name="destPort">The port on which to send the data.</param>
        /// <param name="retSize">The expected number of bytes to receive back.</param>
        /// <returns>The bytes received from the destination.</returns>
        public static byte[] SendUDPPacket(System.Net.IPAddress destIP, byte[] data, int destPort, int retSize) 
        {
            System.Net.IPEndPoint remoteEP = new IPEndPoint(destIP, destPort);
            // The socket is closed when this method returns, on both the success and the
            // timeout path.
            using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, ObvaRo.Util.RRUtil.DumpByteArray("OUT", data), string.Format("{0} {1}", "NETWORK", GetConnectionDescription(destIP, destPort)));
                socket.SendTo(data, remoteEP);

                System.Net.IPEndPoint conn = new IPEndPoint(IPAddress.Any, 0);
                EndPoint endpoint = (EndPoint)conn;
                byte[] ret = new byte[retSize];
                int noTimeouts = 0;
                // Polling stops after more than 100 checks 10 ms apart, about 1 s, which matches
                // UDP_TIMEOUT. The sleeps can overrun, so the real wait may be longer.
                while(socket.Available == 0)
                {                
                    Thread.Sleep(10);
                    noTimeouts++;
                    if (noTimeouts > 100)
                        throw new StreamIOTimeoutException("Timeout waiting for UDP data from IP address " + destIP);
                }
                
                // ret is always retSize bytes long. A shorter reply leaves trailing zeros, and a
                // longer one throws a SocketException because the datagram does not fit.
                socket.ReceiveFrom(ret, ref endpoint);

                // The full buffer is traced, including any unfilled tail.
                Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceVerbose, ObvaRo.Util.RRUtil.DumpByteArray("IN", ret), string.Format("{0} {1}", "NETWORK", GetConnectionDescription(destIP, destPort)));
                return ret;
            }
        }

        /// <summary>
        /// Helper method to return a string describing this connection for tracing.
        /// </summary>
        /// <param name="destAddress">The IP to send to.</param>
        /// <param name="port">The port to send to.</param>
        protected static string GetConnectionDescription(System.Net.IPAddress destAddress, int port)
        {
            return string.Format("[UDP-{0}:{1}]", destAddress, port);
        }
    }
}
