/*
 * Answers UDP lookup requests on a fixed port with one reply per hosted multiplexer. A single
 * shared instance, created by Startup and torn down by Stop, owns a background thread that blocks
 * in Receive. Each datagram whose first four bytes equal MUX_INFO_CMD_BLOCK gets one datagram per
 * entry in MuxInstances, built by CreateUDPDataBlock and sent to the sender's address and port.
 * Stopping clears the running flag and closes the UdpClient; a SocketException out of the blocked
 * Receive after that is treated as a normal exit.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Runtime.InteropServices;
using System.Linq;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;

namespace ObvaRo.WCF.Server
{
    public partial class UDPWCFMuxLookupListener : IDisposable
    {
        internal const int UDP_LISTENER_PORT = 30720;
        protected static UDPWCFMuxLookupListener instance;

        protected bool udpListenerRunning;
        protected UdpClient udpClient;
        protected Thread udpListenThread;

        /// <summary>
        /// The 50 ms sleep only gives the thread time to bind the port; nothing here waits for
        /// udpListenerRunning to become true.
        /// </summary>
        protected UDPWCFMuxLookupListener(){
            udpListenThread = new Thread(DoUDPListen) { IsBackground = true, Name = "RR Mux UDP listening thread" };
            udpListenThread.Start();
            Thread.Sleep(50);
        }

        public void Dispose()
        {
            StopUDPListener();
            if (instance == this)
            {
                instance = null;
            }
        }

        #region static Start/Stop
        public List<IWCFMuxDescriptor> MuxInstances
        {
            get;
            set;
        }

        /// <summary>
        /// When an instance already exists it is returned as is, so the muxInstances passed to a
        /// later call are ignored. The list is kept by reference and walked on every request, so
        /// later changes to it show up in replies.
        /// </summary>
        internal static UDPWCFMuxLookupListener Startup(List<IWCFMuxDescriptor> muxInstances)
        {
            if (instance != null)
            {
                return instance;
            }
            instance = new UDPWCFMuxLookupListener { MuxInstances = muxInstances };
            return instance;
        }
        
        internal static void Stop()
        {
            if (instance == null)
            {
                return;
            }
            instance.Dispose();
            instance = null;
        }
        #endregion
       
		/// <summary>
		/// With Pack = 1 and three ints, the layout is a fixed 12 bytes with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1), ComVisible(false)]
		internal struct RRMuxUDPDataBlock
		{
			public int port;
			public int machNameLen;
			public int RRType;
        }

		/// <summary>
		/// A datagram matches when its first four bytes equal these; any bytes after them do not
		/// matter.
		/// </summary>
		internal static byte[] MUX_INFO_CMD_BLOCK = {0, 0, 0, 1};

		protected void DoUDPListen()
        {
            try{
                udpClient = new UdpClient(UDP_LISTENER_PORT);
                IPEndPoint groupEP = new IPEndPoint(IPAddress.Any, UDP_LISTENER_PORT);
                udpListenerRunning = true;
                Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceInfo, "RR Mux UDP listener thread started.", "RR_MUX");
                while (udpListenerRunning){
                    byte[] bytes = udpClient.Receive(ref groupEP);
                    // Datagrams shorter than four bytes are rejected before indexing. Otherwise
                    // each prefix byte is compared, so {0,0,0,1,9} matches and {0,0,1,1} does not.
                    bool match = bytes.Length < MUX_INFO_CMD_BLOCK.Length ? false : !MUX_INFO_CMD_BLOCK.Where((t, i) => bytes[i] != t).Any();
                    if (!match)
                    {
                        continue;
                    }

                    Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceVerbose, "Have UDP request from: " + groupEP, "RR_MUX");
                    // Replies go back to the requester's own address and port, not to
                    // UDP_LISTENER_PORT.
                    IPEndPoint ep = new IPEndPoint(groupEP.Address, groupEP.Port);
                    using (Socket sendingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
                        foreach (IWCFMuxDescriptor mi in MuxInstances) {
                            sendingSocket.SendTo(CreateUDPDataBlock(mi), ep);
                        }
                    }
                }
            }
            catch (Exception e){
                // A SocketException after the flag was cleared is the expected way out of Receive.
                // Any other exception is traced and also ends the thread, which leaves no listener
                // running.
                if (e is SocketException && !udpListenerRunning){
                    return;
                }
                Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceError, "Error from UDP Listener Thread: " + e.Message, "RR_MUX");
				Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceError, e.StackTrace, "RR_MUX");
            }
        }

        protected void StopUDPListener(){
            // The lock and the null check make repeated calls harmless, since both Stop and
            // Dispose can reach here.
            lock (this){
                if (udpListenThread == null){
                    return;
                }
                udpListenerRunning = false;
                if (udpClient != null){
                    udpClient.Close();
                }
                // The thread is not joined; it ends on its own once Receive fails.
                udpListenThread = null;
            }
        }
    }
}
