using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Remoting;
using ObvaRo.ObvaRo3;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using ObvaRo.IR;
using ObvaRo.ObvaRo4;
using Microsoft.Win32;
using System.Net;
using System.Net.Sockets;
using System.Xml;

namespace ObvaRo.Remoting
{
    /// <summary>
    /// Multiplexer to allow remote ObvaRo devices to be accessed through .NET Remoting and for the ObvaRo device to be accessed by several clients simultaneously.
    /// </summary>
    [ComVisible(false)]
    public partial class ObvaRoMultiplexer : IDisposable
    {
		/// <summary>
		/// Traceswitch for debugging information
		/// </summary>
        public static TraceSwitch rrMuxTraceSwitch = RRTrace.rrMuxTraceSwitch;
		/// <summary>
		/// Timeout for the busy timer. Can be overwritten to increase debugging time (for example). 
		/// </summary>
		public const int BUSY_TIMEOUT = 1000;	// = 1 second
		/// <summary>
		/// Flag to control running state of the UDP listener
		/// </summary>
		protected static bool udpListenerRunning = false;

		/// <summary>
		/// Const used in LogicalCallContexData
		/// </summary>
		public const string CLIENT_MACHINE = "ClientMachine";
		/// <summary>
		/// Const used in LogicalCallContexData
		/// </summary>
		public const string CLIENT_USER = "ClientUser";
		/// <summary>
		/// Const used in LogicalCallContexData
		/// </summary>
		public const string CLIENT_PID = "ClientPID";
		/// <summary>
		/// Const used in LogicalCallContexData
		/// </summary>
		public const string CLIENT_THREAD = "ClientThread";

		/// <summary>
		/// Name of the trace category used by (nearly) all trace messages.
		/// </summary>
		public const string rrMuxTraceCategory = "RR_MUX";

		/// <summary>
		/// Value of the command block used to request a response containing mux information from this mux
		/// </summary>
		protected static byte[] MUX_INFO_CMD_BLOCK = new byte[] { 0x00, 0x00, 0x00, 0x01 };

		/// <summary>
		/// Time to wait between sending broadcast UDP requests and returning results.
		/// </summary>
		public static int udpBroadcastWaitTime = 2000;
		/// <summary>
		/// Listener port for remote object requests
		/// </summary>
		public const int UDP_LISTENER_PORT = 30720;

		/// <summary>
		/// Event raised when the mux is busy, which happens when if the ObvaRo has been assigned for use by a client and has not been released.
		/// </summary>
        public event EventHandler MuxBusy;

		/// <summary>
		/// The name of the .NET Remoting server channel
		/// </summary>
		public const string SERVER_CHAN_NAME = "RR_Mux_ServerChannel";
		/// <summary>
		/// The name of the .NET Remoting client channel
		/// </summary>
        public const string CLIENT_CHAN_NAME = "RR_Mux_ClientChannel";
        /// <summary>
        /// The name of the remote object.
        /// </summary>
        protected const string REMOTE_SERVICE_NAME = "RR-Multiplexer";
		
		/// <summary>
		/// Used to store details about the clients. Is interrogated when an error occurs
		/// </summary>
		[Serializable,ComVisible(false)]
		public class LogicalCallContextData : ILogicalThreadAffinative 
		{
			/// <summary>
			/// Creates a new instance of the LCCD class that stores a string.
			/// </summary>
			/// <param name="initVal"></param>
			public LogicalCallContextData(string initVal)
			{
				value = initVal;
			}

			/// <summary>
			/// Stores the object.
			/// </summary>
			protected string value;

			/// <summary>
			/// Access to the stored object.
			/// </summary>
			public string Value
			{
				get
				{
					return value;
				}
			}
		}

		/// <summary>
		/// Server channel used for remoting
		/// </summary>
        protected HttpServerChannel serverChannel = null;
        /// <summary>
        /// Multiplexer's local port
        /// </summary>
        protected int localPort = -1;
        /// <summary>
        /// Remoting object for ObvaRo3
        /// </summary>
        protected RemoteObvaRo3 remoteRR = null;

		/// <summary>
		/// Busy timer
		/// </summary>
		protected System.Threading.Timer busyTimer = null;
		/// <summary>
		/// Busy switch
		/// </summary>
		protected bool busy = false;

        /// <summary>
        /// Location information for the ObvaRo which the Mux is controlling
        /// </summary>
        protected LocationInfo actualRRLocInfo = null;
        /// <summary>
        /// The Mux's copy of the ObvaRo
        /// </summary>
        protected IObvaRo3 rr = null;

		/// <summary>
		/// AutoResetEvent to allow a thread to lock out access to ObvaRo4
		/// </summary>
		protected AutoResetEvent rr4Lock = new AutoResetEvent(true);

		/// <summary>
		/// UDP Listener Thread to listen for broadcast calls
		/// </summary>
		protected static Thread udpListenThread = null;
		/// <summary>
		/// UDP Listener
		/// </summary>
		protected static UdpClient udpListener = null;

        /// <summary>
        /// Constructor for a new Mux instance
        /// </summary>
        /// <param name="initRRLocInfo"></param>
        /// <param name="initLocalPort"></param>
        protected ObvaRoMultiplexer(LocationInfo initRRLocInfo, int initLocalPort)
		{
			localPort = initLocalPort;
			actualRRLocInfo = initRRLocInfo;

			// The busy timer is created disabled (due time and period both Infinite); SetBusy arms
			// it.
			TimerCallback tc = new TimerCallback(SetNotBusy);
			busyTimer = new Timer(tc, null, Timeout.Infinite, Timeout.Infinite);

			// The UDP listener is shared by all mux instances. Only the first constructor starts
			// the thread, and StopUDPListener resets the field so a later constructor starts a new
			// one.
			if (udpListenThread == null)
			{
				udpListenThread = new Thread(DoUDPListen);
				// The thread is a background thread so a Receive blocked forever does not keep the
				// process alive at exit.
				udpListenThread.IsBackground = true;
				udpListenThread.Name = "RR Mux UDP listening thread";
                udpListenThread.Start();
			}

            // This registers the HTTP server channel on localPort and publishes the remote object.
            // A port already in use or an unsupported ObvaRo type makes the constructor throw
            // here.
            StartListening();
			if (rrMuxTraceSwitch.TraceInfo)
			{
				Trace.WriteLine("ObvaRo_Multiplexer instance created. Listening on port: " + localPort, rrMuxTraceCategory);
				Trace.WriteLine("Using ObvaRo device: " + actualRRLocInfo.ToString());
			}
        }

		/// <summary>
		/// Disposes of the UDP listener and all Multiplexers
		/// </summary>
		public static void DisposeOfAll()
		{
			// The values are copied out before disposing because Dispose removes each mux from
			// instances, and changing the dictionary while enumerating it would throw
			// InvalidOperationException.
			List<ObvaRoMultiplexer> rrMuxs = new List<ObvaRoMultiplexer>();
			foreach (ObvaRoMultiplexer rrMux in instances.Values)
				rrMuxs.Add(rrMux);
			// The dictionary is cleared first, so the Remove inside each Dispose finds nothing
			// left to remove.
			instances.Clear();
			foreach (ObvaRoMultiplexer rrMux in rrMuxs)
				rrMux.Dispose();

			StopUDPListener();
		}

		/// <summary>
		/// Disposes of this Multiplexer and stops its remoting listener.
		/// </summary>
        public void Dispose()
        {
            // Only the remoting side is torn down. The shared UDP listener keeps running until
            // DisposeOfAll.
            StopListening();
        }

		/// <summary>
		/// Converts a ObvaRoType to the remote equivalent.
		/// The determination between RR3 and RR4 is made by the local version so the value is masked off.
		/// </summary>
		/// <param name="rrType"></param>
		/// <returns>LocationInfo.ObvaRoType.</returns>
		protected static LocationInfo.ObvaRoType ToRemoteType(LocationInfo.ObvaRoType rrType)
		{
			// This clears the bits in 0x0F00 and adds Remote. For example, 0x0312 becomes 0x0012 |
			// Remote.
			return ((rrType & (LocationInfo.ObvaRoType)(0xF0FF)) | LocationInfo.ObvaRoType.Remote);
		}

		/// <summary>
        /// Static method called by the client to get an instance of the Mux.
        /// If the instance doesn't exist, will create it, otherwise will simply return the already existing instance.
        /// Internally is using the ObvaRoMuxLocationInfo class; calling this method will create the relevant class instance with
        /// which to call GetRRMuxClientInstance.
        /// </summary>
		/// <param name="ipAddress">IP address of the machine on which the obvaro mux resides</param>
		/// <param name="port">Port of the multiplexer on the machine whose address is specified in ipAddress</param>
		/// <param name="remoteRRType">ObvaRo type that is to be connected to. Note that it is not checked whether the type is actually available
		/// on the remote machine, but the correct remote of the returned client will be returned.</param>
		/// <returns></returns>
		public static RemoteRR3Client GetRRMuxClientInstance(IPAddress ipAddress, int port, LocationInfo.ObvaRoType remoteRRType)
		{
			// The location info constructors assert IsRemote, so the Remote flag is forced on
			// whatever type the caller passed.
			remoteRRType = remoteRRType | LocationInfo.ObvaRoType.Remote;
			if (LocationInfo.IsObvaRo3(remoteRRType))
			{
				// The address text doubles as the remote name, so the URI built later contains the
				// literal address rather than a host name.
				ObvaRo3MuxLocationInfo rr3Loc = new ObvaRo3MuxLocationInfo(ipAddress.ToString(), ipAddress, port, remoteRRType);
				return GetRRMuxClientInstance((ObvaRoMuxLocationInfo)rr3Loc);
			}
			else if (LocationInfo.IsObvaRo4(remoteRRType))
			{
				ObvaRo4MuxLocationInfo rr4Loc = new ObvaRo4MuxLocationInfo(ipAddress.ToString(), ipAddress, port, remoteRRType);
				return GetRRMuxClientInstance((ObvaRoMuxLocationInfo)rr4Loc);
			}
			throw new Exception("Invalid ObvaRo type object passed into method.");
		}

        /// <summary>
        /// Static method called by the client to get an instance of the Mux.
        /// If the instance doesn't exist, will create it, otherwise will simply return the already existing instance.
        /// </summary>
        /// <param name="locInfo"></param>
        /// <returns></returns>
        public static RemoteRR3Client GetRRMuxClientInstance(ObvaRoMuxLocationInfo locInfo)
        {
            // The type-wide lock serialises channel registration and the callbackChannelRegd check
            // for threads that connect at the same time, and the finally releases it even when
            // setup throws. CustomErrorsMode is switched Off so exceptions thrown on the mux reach
            // this side with their full details.
            System.Threading.Monitor.Enter(typeof(ObvaRoMultiplexer));
            try
            {

                // Set the context so the client can be identified
                CallContext.SetData(CLIENT_MACHINE, new LogicalCallContextData(Environment.MachineName));
                // The client details are set again on every call. LogicalCallContextData is
                // ILogicalThreadAffinative, so these values travel with later remoting calls from
                // this thread, and the mux reads them back in GetCallCxt.
                CallContext.SetData(CLIENT_USER, new LogicalCallContextData(Environment.UserName));
                CallContext.SetData(CLIENT_PID, new LogicalCallContextData(Process.GetCurrentProcess().Id.ToString()));
                CallContext.SetData(CLIENT_THREAD, new LogicalCallContextData(Thread.CurrentThread.ManagedThreadId.ToString()));

                // Check whether we're returning full details of remote errors.
                if (RemotingConfiguration.CustomErrorsMode != CustomErrorsModes.Off)
                    RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

                // Prepare the remoting client channel used to connect to the remote server.
                string clChanName = CLIENT_CHAN_NAME + "-" + locInfo.Port;
                BinaryClientFormatterSinkProvider binClientSinkProvider = new BinaryClientFormatterSinkProvider();
                
                HttpClientChannel clientChannel = new HttpClientChannel(clChanName, binClientSinkProvider);
                // The client channel name carries the port. It is registered only when no channel
                // of that name exists yet, because registering a second channel with the same name
                // throws.
                bool channelRegistered = false;
                foreach (IChannel channel in ChannelServices.RegisteredChannels)
                {
                    if (channel.ChannelName.Equals(clChanName))
                    {
                        channelRegistered = true;
                        break;
                    }
                }
                if (!channelRegistered)
                    ChannelServices.RegisterChannel(clientChannel, false);

                // Setup the service name, IP address and port of the listening RRLib server

                string serviceName = REMOTE_SERVICE_NAME + "-" + locInfo.Port;
                // This must match the name StartListening publishes under, REMOTE_SERVICE_NAME +
                // "-" + port. For example, port 9000 gives a path ending in RR-Multiplexer-9000.
                string uri = "http://" + locInfo.RemoteName + ":" + locInfo.Port + "/" + serviceName;

                // Try to connect to the remote RRLib if it is listening.
                Type remoteObjType = null;
                Type localRRType = null;
                if (LocationInfo.IsObvaRo3(((LocationInfo)locInfo).RRType))
                {
                    remoteObjType = typeof(RemoteObvaRo3);
                    localRRType = typeof(RemoteRR3Client);
                }
                else if (LocationInfo.IsObvaRo4(((LocationInfo)locInfo).RRType))
                {
                    // MKII is tested first inside the ObvaRo4 branch, so a MKII device gets the
                    // MKII proxy type and the MKII wrapper type.
                    if (LocationInfo.IsMKII(((LocationInfo)locInfo).RRType))
                    {
                        remoteObjType = typeof(RemoteObvaRo4II);
                        localRRType = typeof(RemoteRR4IIClient);
                    }
                    else
                    {
                        remoteObjType = typeof(RemoteObvaRo4);
                        localRRType = typeof(RemoteRR4Client);
                    }
                }
                if (remoteObjType == null || localRRType == null)
                    throw new Exception("Unable to create a remote object for ObvaRo of type: " + ((LocationInfo)locInfo).RRType);

                // GetObject only builds a proxy for the URI. The mux is first contacted on the
                // first member call, so an unreachable or wrong address fails there rather than
                // here.
                RemoteObvaRo3 remoteRRMuxObj = ((RemoteObvaRo3)Activator.GetObject(remoteObjType, uri));
                Trace.WriteLineIf(rrMuxTraceSwitch.TraceInfo, "Have connected to remote object: " + uri, rrMuxTraceCategory);

                // Register the custom .NET Remoting Channel used by the server to communicate events to the client
                if (!callbackChannelRegd)
                {
                    // Port 0 lets the system pick a free port. This channel lets the mux call back
                    // into ClientEventHandler objects in this process, and it is registered once
                    // per process.
                    ChannelServices.RegisterChannel(new HttpChannel(0), false);
                    callbackChannelRegd = true;
                }

                // Each wrapper type has a constructor taking the proxy and the location info. A
                // new wrapper is returned on every call, while the channels are reused.
                return Activator.CreateInstance(localRRType, new object[] { remoteRRMuxObj, locInfo }) as RemoteRR3Client;
            }
            finally
            {
                System.Threading.Monitor.Exit(typeof(ObvaRoMultiplexer));
            }
        }

        /// <summary>
        /// Remote client will call the GetRRInstance method on the Mux's remote object.
        /// The remote object will then call this method to return the actual ObvaRo.
        /// </summary>
        internal IObvaRo3 ActualRR
        {
            get
            {
                // The physical device object is created on first access and cached for every later
                // client call. An ObvaRo4 is connected on any access that finds it disconnected.
                if (actualRRLocInfo == null)
                    throw new Exception("The location information for the physical ObvaRo device has not been set.");
                if (rr == null)
                    rr = actualRRLocInfo.GetObvaRo() as IObvaRo3;
                if (rr == null)
                    throw new Exception("Unable to create the actual ObvaRo object.");

				IObvaRo4 rr4 = rr as IObvaRo4;
				if (rr4 != null && !rr4.IsConnected)
					rr4.Connect();
				
				return rr;
            }
        }

		/// <summary>
		/// Return string of context.
		/// <remarks>User@Machine:PID-ThreadID</remarks>
		/// </summary>
		/// <returns>string</returns>
		internal string GetCallCxt()
		{
			LogicalCallContextData srcMName = CallContext.GetData(CLIENT_MACHINE) as LogicalCallContextData;
			LogicalCallContextData srcUName = CallContext.GetData(CLIENT_USER) as LogicalCallContextData;
			LogicalCallContextData srcPID = CallContext.GetData(CLIENT_PID) as LogicalCallContextData;
			LogicalCallContextData srcThread = CallContext.GetData(CLIENT_THREAD) as LogicalCallContextData;

			// This expects all four values set by GetRRMuxClientInstance to be present in the
			// incoming call context. For example, user, machine, 1234 and 7 give
			// "user@machine:1234-7".
			return srcUName.Value + "@" + srcMName.Value + ":" + srcPID.Value + "-" + srcThread.Value;
		}

        /// <summary>
        /// Access the location information for the actual ObvaRo device
        /// </summary>
        public LocationInfo ActualRRLocInfo
        {
            set
            {
                // A new location only affects the device while rr is still null, since ActualRR
                // creates the device once and caches it.
                actualRRLocInfo = value;
            }
            get
            {
                return actualRRLocInfo;
            }
        }

        /// <summary>
        /// Method used by the server to get an instance of the Mux object with which to create the remote object.
        /// Unlike GetRRMuxClientInstance, which uses a remote location information, this method uses the location
        /// info of the physical ObvaRo device.
        /// </summary>
        /// <returns></returns>
        public static ObvaRoMultiplexer GetRRMuxServerInstance(LocationInfo locInfo, int port)
        {
            if (locInfo == null)
                throw new Exception("Location information for actual ObvaRo may not be null.");

			ObvaRoMultiplexer rrMux = null;
			// There is one mux per physical device location. The port is used only when creating,
			// so a later call with another port returns the existing mux on its original port.
			if (!instances.TryGetValue(locInfo, out rrMux))
			{
				// The constructor starts listening before the instance is stored, so nothing is
				// added if it throws.
				rrMux = new ObvaRoMultiplexer(locInfo, port);
				instances.Add(locInfo, rrMux);
			}
			return rrMux;
        }

        /// <summary>
        /// Create the Channel and setup the remote object. This will allow the client to connect.
        /// The Channel is created on the local port.
        /// </summary>
        protected void StartListening()
        {
			// Uniqueify the service and channel names with the port number in case more than one Mux instance is active on a machine.
			string chName = SERVER_CHAN_NAME + "-" + localPort;
			// This is the same name pattern the client uses to build its URI.
			string serviceName = REMOTE_SERVICE_NAME + "-" + localPort;

			// Create provider to allow deserialisation of objects on server and setup channel
            BinaryServerFormatterSinkProvider serverSinkProvider = new BinaryServerFormatterSinkProvider();
            // The Full filter level lets the server deserialise object references sent by clients,
            // such as the ClientEventHandler objects used for event callbacks.
            serverSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;

            // Creating the channel opens localPort, so a port already in use throws here.
            serverChannel = new HttpServerChannel(chName, localPort, serverSinkProvider);
			
			// Register the server channel, allowing client computers to connect
			ChannelServices.RegisterChannel(serverChannel, false);

			// Decide which RR type is the physical one and create the right remote object
			if (LocationInfo.IsObvaRo3(actualRRLocInfo.RRType))
				remoteRR = new RemoteObvaRo3(this);
			else if (LocationInfo.IsObvaRo4(actualRRLocInfo.RRType))
			{
				if (LocationInfo.IsMKII(actualRRLocInfo.RRType))
					remoteRR = new RemoteObvaRo4II(this);
				else
					remoteRR = new RemoteObvaRo4(this);
			}
			else
				throw new Exception("Unable to create remote interface for this type of ObvaRo: " + actualRRLocInfo.RRType);
			
			// Marshal the object so that it is accessible to the client
			RemotingServices.Marshal(remoteRR, serviceName);

            // The flag is set only after the object is published, so StopListening always undoes a
            // complete start.
            listening = true;
			Trace.WriteLineIf(rrMuxTraceSwitch.TraceInfo, "Started listening on port: " + localPort, rrMuxTraceCategory);
        }

        /// <summary>
        /// Shuts down the remote object and channel.
        /// </summary>
        protected void StopListening()
        {
            // This guards a second Dispose, since listening is false after the first one.
            if (listening)
            {
                if (serverChannel != null)
                {
                    // The channel stops accepting requests before it is unregistered.
                    serverChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(serverChannel);
                }
                serverChannel = null;
                listening = false;

                // After the published object is disconnected, calls through existing client
                // proxies fail.
                if (remoteRR != null)
                    RemotingServices.Disconnect(remoteRR);

				// Removing the entry lets GetRRMuxServerInstance build a fresh mux for the same
				// location later.
				instances.Remove(actualRRLocInfo);
			}
        }

        /// <summary>
        /// Flag to show whether the Mux instance is listening for clients.
        /// </summary>
        protected bool listening = false;

		/// <summary>
		/// Method for the UDP listener to listen for requests and send the data block if one is received
		/// </summary>
		protected static void DoUDPListen()
		{
			try
			{
				// This binds the fixed discovery port. If the port cannot be bound, the error is
				// only traced and this process sends no discovery replies.
				udpListener = new UdpClient(UDP_LISTENER_PORT);

				IPEndPoint rcvdMsgEP = new IPEndPoint(IPAddress.Any, UDP_LISTENER_PORT);

				// The flag is set after binding. StopUDPListener clears it before closing the
				// socket, so the resulting SocketException counts as a normal exit.
				udpListenerRunning = true;
				Trace.WriteLineIf(rrMuxTraceSwitch.TraceInfo, "RR Mux UDP listener thread started.", rrMuxTraceCategory);

				while (udpListenerRunning)
				{
					// Receive blocks until a datagram arrives and overwrites rcvdMsgEP with the
					// sender's endpoint.
					byte[] rcvd = udpListener.Receive(ref rcvdMsgEP);

					bool infoReq = false;
					// Only a prefix match is needed: any datagram of at least four bytes that
					// starts with MUX_INFO_CMD_BLOCK counts, and extra bytes are ignored. Shorter
					// datagrams are dropped without a reply.
					if (rcvd.Length >= MUX_INFO_CMD_BLOCK.Length)
					{
						infoReq = true;
						for (int i = 0; i < MUX_INFO_CMD_BLOCK.Length; i++)
							if (rcvd[i] != MUX_INFO_CMD_BLOCK[i])
							{
								infoReq = false;
								break;
							}
					}
					if (infoReq)
					{
						Trace.WriteLineIf(rrMuxTraceSwitch.TraceVerbose, "Have UDP req from: " + rcvdMsgEP.ToString(), rrMuxTraceCategory);
						// The reply goes to the sender's address and port from a new socket with a
						// system-chosen port, not from UDP_LISTENER_PORT.
						IPEndPoint sendEP = new IPEndPoint(rcvdMsgEP.Address, rcvdMsgEP.Port);

						// One datagram is sent per mux in this process; with no muxes, nothing is
						// sent.
						using (Socket sendingSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
							foreach (ObvaRoMultiplexer rrMux in instances.Values)
								sendingSocket.SendTo(rrMux.UDPDataBlock, sendEP);
					}
				}
			}
			catch (Exception exc)
			{
				// Any other exception, or a SocketException while the flag is still true, ends the
				// thread after tracing, and no further requests are answered.
				if (exc is SocketException && !udpListenerRunning)
				{
					// Do nothing - as the socket was closed at exit
				}
				else
				{
					Trace.WriteLineIf(rrMuxTraceSwitch.TraceError, "Error from UDP Listener Thread: " + exc.Message, rrMuxTraceCategory);
					Trace.WriteLineIf(rrMuxTraceSwitch.TraceError, exc.StackTrace, rrMuxTraceCategory);
				}
			}
		}

		/// <summary>
		/// Stops the UDP listener thread
		/// </summary>
		protected static void StopUDPListener()
		{
			if (udpListenThread != null)
			{
				// The flag is cleared before Close so the Receive that Close interrupts is seen as
				// a requested stop.
				udpListenerRunning = false;
				if (udpListener != null)
				{
					udpListener.Close();
				}
				udpListenThread = null;
			}
		}

		/// <summary>
        /// Called by the remote object, busy is set to true to show the Mux is busy.
        /// </summary>
        public void SetBusy()
        {
            // MuxBusy is raised only on the change to busy, not on every call.
            if (!busy)
            {
                busy = true;
                OnMuxBusy();
            }
            // Each call restarts the one-shot timer, so busy ends BUSY_TIMEOUT (1000 ms) after the
            // last SetBusy. For example, calls at 0 ms and 800 ms clear it at 1800 ms.
            busyTimer.Change(BUSY_TIMEOUT, Timeout.Infinite);
        }

        /// <summary>
        /// Called by the busy timer, busy is set to false to show the Mux is not busy.
        /// </summary>
        protected void SetNotBusy(object stateInfo)
        {
            // This runs on a thread-pool thread when the timer fires, so MuxBusy handlers may run
            // there.
            if (busy)
            {
                busy = false;
                OnMuxBusy();
            }
        }

        /// <summary>
        /// Signals that the Mux is busy to other clients interested.
        /// </summary>
        protected void OnMuxBusy()
        {
            // Handlers receive the state after the change: true from SetBusy and false from
            // SetNotBusy.
            if (MuxBusy != null)
                MuxBusy(this, new BusyEventArgs(busy));
        }

		/// <summary>
		/// Class used to signal that the Mux is busy to other objects.
		/// </summary>
		public class BusyEventArgs : EventArgs
		{
			/// <summary>
			/// Create a class signalling if the Mux is busy or not
			/// </summary>
			/// <param name="initBusy">Is the Mux busy</param>
			public BusyEventArgs(bool initBusy)
			{
				busy = initBusy;
			}

			/// <summary>
			/// Internal storage of busy state
			/// </summary>
			protected bool busy;

			/// <summary>
			/// Read only access to busy state
			/// </summary>
			public bool Busy
			{
				get
				{
					return busy;
				}
			}
		}

		/// <summary>
		/// A dictionary to keep and access multiple instances of the Mux, linking location information to the relevant mux.
		/// </summary>
		protected static Dictionary<LocationInfo, ObvaRoMultiplexer> instances = new Dictionary<LocationInfo, ObvaRoMultiplexer>();

		/// <summary>
		/// Track whether the remoting channel for callbacks is open
		/// </summary>
		protected static bool callbackChannelRegd = false;

		/// <summary>
		/// Structure containing a data block. This block is broadcast from the multiplexer in response to an identifier request
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1), ComVisible(false)]
		public struct RRMuxUDPDataBlock
		{
			/// <summary>
			/// Port of the mux listening for identifier requests
			/// </summary>
			public int port;
			/// <summary>
			/// Length of the remote machine's name in bytes
			/// </summary>
			public int machNameLen;
			/// <summary>
			/// ObvaRo type of the physical ObvaRo device being accessed by this mux
			/// </summary>
			public int RRType;
		}
    }

	/// <summary>
	/// Location class for ObvaRo4 over a multiplexer
	/// </summary>
	[Serializable, ComVisible(false)]
	public class ObvaRo4MuxLocationInfo : ObvaRo4LocationInfo, ObvaRoMuxLocationInfo
	{
		///<summary>
		///Parameterless constructor to allow serialisation of location info to file.
		///</summary>
		public ObvaRo4MuxLocationInfo()
		{
		}
		/// <summary>
		/// Create a remote location info given the remote name, the additional parameters for the multiplexer location and the ObvaRo type.
		/// </summary>
		/// <param name="initRemoteName"></param>
		/// <param name="initIPAddress"></param>
		/// <param name="initPort"></param>
		/// <param name="initRRType"></param>
		public ObvaRo4MuxLocationInfo(string initRemoteName, IPAddress initIPAddress, int initPort, LocationInfo.ObvaRoType initRRType)
		{
			// Trace.Assert only reports a failure; construction still goes ahead with a non-remote
			// type.
			Trace.Assert(LocationInfo.IsRemote(initRRType), "Incorrect ObvaRoType passed to constructor.");

			remoteName = initRemoteName;
			port = initPort;
			ipAddress = initIPAddress;
			RRType = initRRType;

			LoadState();
		}

		/// <summary>
		/// Storage of remote machine name
		/// </summary>
		protected string remoteName;
		/// <summary>
		/// Access to remote machine name
		/// </summary>
		public string RemoteName
		{
			get
			{
				return remoteName;
			}
		}

		/// <summary>
		/// Storage of the port over which the mux instance is listening
		/// </summary>
		protected int port;

		/// <summary>
		/// Access to the port over which the mux instance is listening
		/// </summary>
		public int Port
		{
			get
			{
				return port;
			}
		}

		/// <summary>
		/// Storage of URI - not used, uses ipAddress and port
		/// </summary>
		/// <remarks>Used during serialisation</remarks>
		public string URI
		{
			get
			{
				// This is the same text as GetUniqueKey, for example "host:9000", and it is the
				// form written when the location is serialised.
				return GetUniqueKey();
			}

			set
			{
				// The text is split at the first colon. Text without a colon, or starting with
				// one, is ignored and leaves the fields unchanged, and a non-numeric port throws
				// FormatException.
				int colInd = value.IndexOf(':');
				if (colInd > 0)
				{
					remoteName = value.Substring(0, colInd);
					port = int.Parse(value.Substring(colInd + 1));
					// ipAddress is XmlIgnore and is not restored here, so a location read back
					// this way connects by remoteName alone.
					LoadState();
				}
			}
		}

		/// <summary>
		/// Storage of the IP address of the mux instance
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		protected IPAddress ipAddress;

		/// <summary>
		/// Access to the IP address
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public IPAddress IPAddress
		{
			get
			{
				return ipAddress;
			}
		}

		/// <summary>
		/// Create a new ObvaRo4 instance from the data stored
		/// </summary>
		/// <returns>IObvaRo</returns>
		public override IObvaRo GetObvaRo()
		{
			// Each call connects through the mux and returns a new client wrapper.
			return ObvaRoMultiplexer.GetRRMuxClientInstance((ObvaRoMuxLocationInfo)this);
		}

		/// <summary>
		/// Return a unique key for this instance
		/// </summary>
		/// <returns></returns>
		public override string GetUniqueKey()
		{
			return remoteName + ":" + port;
		}

		/// <summary>
		/// Override for Equals
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// The exact runtime type must match, so an ObvaRo3 and an ObvaRo4 mux location with
			// the same name and port are not equal.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			ObvaRoMuxLocationInfo other = obj as ObvaRoMuxLocationInfo;
			// The comparison uses the same name and port that GetUniqueKey joins, so equal
			// instances hash equally, as Dictionary keys require.
			if (other.RemoteName.Equals(this.remoteName) && other.Port == this.port)
				return true;

			return false;
		}

		/// <summary>
		/// Get the hashcode for the instance.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return GetUniqueKey().GetHashCode();
		}
	}

	/// <summary>
	/// Class of event storage to allow the RemoteRR3Client to call back ObvaRo events on other machines.
	/// </summary>
	[Serializable,ComVisible(false)]
	public class ClientEventHandler : MarshalByRefObject
	{
		/// <summary>
		/// Create an instance of the ClientEventHandler.
		/// </summary>
		/// <param name="initEvt">EventHandler to be passed on from the OwnerRR's device</param>
		/// <param name="initRR3">The OwnerRR, passed on as the sender when the event is raised.</param>
		public ClientEventHandler(EventHandler initEvt, IObvaRo3 initRR3)
		{
			evt = initEvt;
			rr3 = initRR3;
		}

		/// <summary>
		/// Overrides default lifetime service to live for ever.
		/// </summary>
		/// <returns>null</returns>
		public override object InitializeLifetimeService()
		{
			// A null lease means the remoting lease manager never releases this object, so the mux
			// can keep calling back after the default lease time.
			return null;
		}

		/// <summary>
		/// EventHandler method - generic handler called by the ServerEventHandler class.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void EventHandler(object sender, EventArgs e)
		{
			// The sender is replaced with rr3, so subscribers see the local client object instead
			// of the remote sender.
			if (evt != null)
				evt(rr3, e);
		}

		/// <summary>
		/// Storage for the EventHandler.
		/// </summary>
		protected EventHandler evt;
		/// <summary>
		/// Storage of the OwnerRR
		/// </summary>
		protected IObvaRo3 rr3;
	}

	/// <summary>
	/// Dictionary to store events and their handlers. Also used to track which client (local or remote) owns these handlers.
	/// </summary>
	[ComVisible(false)]
	public class RemoteEventHandlerList : IDisposable
	{
		/// <summary>
		/// Storage of all the event handlers.
		/// </summary>
		protected Dictionary<Delegate, Queue<ServerEventHandler>> handlerList;

		/// <summary>
		/// Index into the handler list
		/// </summary>
		/// <param name="key">EventHandler that a listener wishes to subscribe to.</param>
		/// <returns>The ServerEventHandler for the event.</returns>
		public ServerEventHandler this[Delegate key]
		{
			get
			{
				// This returns the oldest handler registered for the delegate, which is the one
				// RemoveHandler dequeues next, or null when there is none.
				if (handlerList != null && handlerList.ContainsKey(key))
				{
					Queue<ServerEventHandler> evh = handlerList[key];
					if (evh.Count > 0)
						return handlerList[key].Peek();
				}
				return null;
			}
			set
			{
				// Assigning appends another handler rather than replacing the existing ones.
				AddHandler(key, value);
			}
		}

		/// <summary>
		/// Add an event ready to be dispatched to the external client
		/// </summary>
		/// <param name="eh">Internal handler</param>
		/// <param name="seh">Event handler to be chained to the external client's event</param>
		public void AddHandler(Delegate eh, ServerEventHandler seh)
		{
			if (handlerList == null)
				handlerList = new Dictionary<Delegate, Queue<ServerEventHandler>>();

			Queue<ServerEventHandler> handlers = null;
			// Delegates compare by target and method, so subscribing the same method twice queues
			// two handlers under one key.
			if (!handlerList.TryGetValue(eh, out handlers))
			{
				handlers = new Queue<ServerEventHandler>();
				handlerList.Add(eh, handlers);
			}
			handlers.Enqueue(seh);
		}

		/// <summary>
		/// Stop listening to the event
		/// </summary>
		/// <param name="eh">Internal handler</param>
		public void RemoveHandler(Delegate eh)
		{
			if (handlerList == null)
				return;

			Queue<ServerEventHandler> handlers = null;
			// This removes the oldest handler for the delegate, and removing one that was never
			// added does nothing. Empty queues stay in the dictionary.
			if (handlerList.TryGetValue(eh, out handlers) && handlers.Count > 0)
				handlers.Dequeue();
		}

		/// <summary>
		/// Clean up when complete
		/// </summary>
		public void Dispose()
		{
			// This only drops the list. Handlers already subscribed on the remote device stay
			// subscribed, and the next AddHandler starts a new list.
			handlerList = null;
		}
	}
}
