/*
 * Hosts one WCF endpoint for one physical device on a given TCP port. A static list of all such
 * hosts is kept and handed to the UDP lookup listener. The constructor opens the host from the
 * device's location info, starts the listener with the shared list and then adds itself. Dispose
 * closes the host and removes it from the list. DisposeOfAll disposes every instance, clears the
 * list and stops the listener.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

namespace ObvaRo.WCF.Server
{
	public class ObvaRoWCFMultiplexer : IDisposable, IWCFMuxDescriptor
	{
		public const int BUSY_TIMEOUT = 1000;
		internal const string CLIENT_MACHINE = "ClientMachine";
		internal const string CLIENT_USER = "ClientUser";
		internal const string CLIENT_PID = "ClientPID";
		internal const string CLIENT_THREAD = "ClientThread";

		public event EventHandler MuxBusy;

		protected Timer busyTimer;
		protected ObvaRo3.IObvaRo3 rr;
		protected ServiceHost serviceHost;
		protected static List<IWCFMuxDescriptor> muxInstances = new List<IWCFMuxDescriptor>();
	   
		protected AutoResetEvent rr4Lock = new AutoResetEvent(true);
		protected static bool callbackChannelRegd;

		public ObvaRoWCFMultiplexer(LocationInfo initRRLocInfo, int localPort)
		{
			LocalPort = localPort;
			PhysicalDeviceLocationInfo = initRRLocInfo;
			StartListening();
			UDPWCFMuxLookupListener.Startup(muxInstances);
			muxInstances.Add(this);
			System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceInfo, "ObvaRo_Multiplexer instance created. Listening on port: " + localPort, "RR_MUX");
			System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceInfo, "Using ObvaRo device: " + PhysicalDeviceLocationInfo, "RR_MUX");
		}

		public static void DisposeOfAll()
		{
			// The list is copied first because Dispose removes the instance from muxInstances, and
			// changing a List while enumerating it throws.
			foreach (var mux in muxInstances.ToArray())
			{
				if (mux is IDisposable)
				{
					((IDisposable)mux).Dispose();
				}
			}
			muxInstances.Clear();
			UDPWCFMuxLookupListener.Stop();
		}

		#region IDisposable Members

		public void Dispose()
		{
			StopListening();
		}

		#endregion

		#region IWCFMuxDescriptor Members
		public string MachineName
		{
			get { return System.Environment.MachineName; }
		}

		public int LocalPort { get; set; }

		public LocationInfo PhysicalDeviceLocationInfo { get; set; }

		#endregion

		protected void StartListening()
		{
			// The as cast gives null for a device object that is not IObvaRo3, and
			// ObvaRoServiceHost then throws ArgumentException.
			rr = PhysicalDeviceLocationInfo.GetObvaRo() as ObvaRo3.IObvaRo3;

			var tcpContextBinding = new NetTcpContextBinding();
			tcpContextBinding.Name = "ObvaRoMux";
			tcpContextBinding.HostNameComparisonMode = HostNameComparisonMode.StrongWildcard;
			tcpContextBinding.TransactionFlow = false;
			tcpContextBinding.ReliableSession.Enabled = false;
	
			var baseAddress = new Uri(CreateURI(MachineName, LocalPort));
			// The contract exposed is chosen from the device type. An ObvaRo4 device gets the
			// ObvaRo4 contract on the same binding and address.
			if (rr is ObvaRo4.IObvaRo4)
			{
				serviceHost = new ObvaRoServiceHost(rr, typeof(ObvaRo4WCFService), baseAddress);
				serviceHost.AddServiceEndpoint(typeof(IWCFObvaRo4), tcpContextBinding, baseAddress);	
			}
			else
			{
				serviceHost = new ObvaRoServiceHost(rr, typeof(ObvaRo3WCFService), baseAddress);
				serviceHost.AddServiceEndpoint(typeof(IWCFObvaRo3), tcpContextBinding, baseAddress);	
			}

			serviceHost.Open();
			System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceInfo, "Started listening on port: " + LocalPort, "RR_MUX");
		}

		protected void StopListening()
		{
			if (serviceHost != null)
			{
				serviceHost.Close();
				muxInstances.Remove(this);
			}
		}

		internal static String CreateURI(string machine, int port)
		{
			return String.Format("net.tcp://{0}:{1}/ObvaRoMuxService", machine, port);
		}
	}
}
