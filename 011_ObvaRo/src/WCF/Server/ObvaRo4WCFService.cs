/*
 * Exposes an ObvaRo4 device to WCF clients on top of the ObvaRo3 service. Most members written out
 * here trace at verbose level, pass the call to the device object and rethrow any exception as a
 * fault; the rest go through the inherited Forward helper. Sessions are tracked in two places:
 * connectedClients, by session id for Connect and Disconnect, and the inherited callbacks
 * collection for events. The physical device is connected on the first Connect if it is not
 * already connected, and disconnected once no tracked session is left. Each async IR send carries
 * the caller's sequence number and session id through the device, so the result can be sent back
 * to that session's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.WCF.Server
{
	[ServiceBehavior(IncludeExceptionDetailInFaults = true)]
	public class ObvaRo4WCFService : ObvaRo3WCFService, IWCFObvaRo4
	{
		private readonly IObvaRo4_III obvaRo4;
		/// <summary>
		/// Holds the session ids of clients that called Connect. List.Add accepts duplicates, so a
		/// session that connects twice is listed twice. List.Remove removes one entry per
		/// Disconnect.
		/// </summary>
		protected List<String> connectedClients = new List<string>();
		private readonly ObvaRo4PortReservationManager portReservationManager;

		public ObvaRo4WCFService(IObvaRo4_III obvaRo4) : base(obvaRo4)
		{
			this.obvaRo4 = obvaRo4;
			// The output count is read once here, so the reservation manager's ports
			// 1..NumIROutputs stay fixed for the life of this service object.
			portReservationManager = new ObvaRo4PortReservationManager(obvaRo4.NumIROutputs);
		}

		protected void ConnectedClientTrace() {
			System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceInfo, String.Format("Number of connected clients = {0}", connectedClients.Count), "RR_MUX");
		}

		/// <summary>
		/// Registers the calling session's callback channel under its session id, so output-change
		/// events and async send results can reach that client. The device event handlers are
		/// attached only once, however many sessions call this.
		/// </summary>
		public void AddEventCallbacks()
		{
			// Removing a handler that is not attached has no effect on a .NET event, so this
			// remove-then-add pair is harmless on the first call.
			obvaRo4.LearningSignalIn -= PhysicalRR3LearningSignalIn;
			obvaRo4.IROutputsChanged -= PhysicalRR4IROutputsChanged;
			obvaRo4.LearningSignalIn += PhysicalRR3LearningSignalIn;
			obvaRo4.IROutputsChanged += PhysicalRR4IROutputsChanged;
			if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
			{
				MethodTrace();
			}
			// OperationContext.Current is only set while a WCF operation is running, so this
			// method works only when called as a service operation.
			callbacks.Add(OperationContext.Current.SessionId, OperationContext.Current.GetCallbackChannel<IObvaRo4Events>());
		}

		/// <summary>
		/// Forgets the calling session's callback; the device handlers, shared by all sessions, are
		/// detached when no session is left. A session that never registered only produces an error trace.
		/// </summary>
		public void RemoveEventCallbacks()
		{
			if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
			{
				MethodTrace();
			}
			if (callbacks.ContainsKey(OperationContext.Current.SessionId))
			{
				callbacks.Remove(OperationContext.Current.SessionId);
			}
			else
			{
				System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceError, "Unable to find callback reference to remove it for session id: " + OperationContext.Current.SessionId, "RR_MUX");
			}
			if (callbacks.Count == 0)
			{
				obvaRo4.LearningSignalIn -= PhysicalRR3LearningSignalIn;
				obvaRo4.IROutputsChanged -= PhysicalRR4IROutputsChanged;
			}
		}

		/// <summary>
		/// Forwards only IROutputChangedEventArgs, and only to callbacks that implement the
		/// ObvaRo4 event contract. Any other event args are dropped.
		/// </summary>
		private void PhysicalRR4IROutputsChanged(object sender, System.EventArgs e)
		{
			// The Where predicate tests e, not the callback. Either every ObvaRo4 callback
			// receives the event or none does.
			IEnumerable<IObvaRo4Events> rr4Callbacks = callbacks.Values.OfType<IObvaRo4Events>().Where(rr4Callback => e is IROutputChangedEventArgs);
			foreach (IObvaRo4Events rr4Callback in rr4Callbacks)
			{
				rr4Callback.OnIROutputsChanged((IROutputChangedEventArgs) e);
			}
		}

		public event EventHandler<IROutputChangedEventArgs> IROutputsChanged;
		public event EventHandler<ObvaRo4.StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

		public void LockRR4()
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				obvaRo4.LockRR4();
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				// The exception is traced and rethrown as FaultException<ExceptionDetail>, so the
				// client receives the exception detail as a typed fault. The members below repeat
				// this pattern.
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public void ReleaseRR4()
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				obvaRo4.ReleaseRR4();
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		/// <summary>
		/// The new modifier hides the base Connect. A call made through an ObvaRo3WCFService
		/// reference runs the base version, not this one.
		/// </summary>
		public new void Connect()
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				// The session id is recorded before the device is connected. It stays recorded
				// even if obvaRo4.Connect throws.
				connectedClients.Add(OperationContext.Current.SessionId);
				ConnectedClientTrace();
				// Only a call that finds the device disconnected reaches the hardware. If sessions
				// A and B connect in turn, the device is connected once.
				if (!obvaRo4.IsConnected)
				{
					obvaRo4.Connect();
					System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceVerbose, "Connected to physical RR4.", "RR_MUX");
				}
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public new void Disconnect()
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				if (connectedClients.Contains(OperationContext.Current.SessionId))
				{
					connectedClients.Remove(OperationContext.Current.SessionId);
				}
				ConnectedClientTrace();
				// With A and B connected, A's Disconnect leaves a count of 1 and the device stays
				// connected; B's Disconnect drops the count to 0 and disconnects the device.
				if (connectedClients.Count <= 0)
				{
					System.Diagnostics.Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceVerbose, "Disconnected from physical RR4.", "RR_MUX");
					obvaRo4.Disconnect();
				}
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public new bool IsConnected
		{
			get
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					return obvaRo4.IsConnected;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
		}

		public void EnableIROutput(int output, int power)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace(output.ToString());
				}
				obvaRo4.EnableIROutput(output, power);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public void DisableIROutput(int output)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace(output.ToString());
				}
				obvaRo4.DisableIROutput(output);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public bool HighPowerOutput
		{
			get
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					// No device interface has a high-power switch any more (outputs take a power level).
					throw new NotImplementedException();
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
			set
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					throw new NotImplementedException();
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
		}

		public void SetAllIROutputsEnabled(bool onOff)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace(onOff.ToString());
				}
				obvaRo4.SetAllIROutputsEnabled(onOff);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public OutputList EnabledIROutputs
		{
			get
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					return obvaRo4.EnabledIROutputs;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
			set
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					obvaRo4.EnabledIROutputs = value;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
		}

		public int NumIROutputs
		{
			get
			{
				try
				{
					// The value is read before tracing, so the trace shows the count being
					// returned.
					int noIROutputs = obvaRo4.NumIROutputs;
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace(noIROutputs.ToString());
					}
					return noIROutputs;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
		}

		/// <summary>
		/// The cast chooses IObvaRo4_II's SetIROutput. If the device object does not implement that
		/// interface, the InvalidCastException becomes a fault.
		/// </summary>
		public void SetIROutput(int output, OutputPower pwr)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace(String.Format("{0}->{1}", output, pwr));
				}
				((IObvaRo4_II)obvaRo4).SetIROutput(output, pwr);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public OutputPower[] IROutputState
		{
			get
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					return ((IObvaRo4_II)obvaRo4).IROutputState;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
			set
			{
				try
				{
					if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
					{
						MethodTrace();
					}
					((IObvaRo4_II)obvaRo4).IROutputState = value;
				}
				catch (Exception e)
				{
					ExceptionTrace(e);
					throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
				}
			}
		}

		/// <summary>
		/// The send result reaches the client through IROutputCallback and this session's
		/// registered callback channel.
		/// </summary>
		public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, object state, IROutputAsyncCallback asyncCallback)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				// state must be a boxed int. Null or any other type throws on unboxing, and the
				// client gets a fault. The session id is captured here, while the operation
				// context is available.
				var asyOpState = new AsyncOPState
								 	{
								 		Sequence = (int) state, 
										SessionId = OperationContext.Current.SessionId
								 	};
				obvaRo4.OutputIRPacketAsync(irPacket, outputs, asyOpState, IROutputCallback);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		/// <summary>
		/// Same as the overload above, with postSignalDelay passed on to the device.
		/// </summary>
		public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, IROutputAsyncCallback asyncCallback)
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				var asyOpState = new AsyncOPState
				                 	{
				                 		Sequence = (int) state, 
										SessionId = OperationContext.Current.SessionId
				                 	};
				obvaRo4.OutputIRPacketAsync(irPacket, outputs, postSignalDelay, asyOpState, IROutputCallback);
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		public void ResetIRMicro()
		{
			try
			{
				if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
				{
					MethodTrace();
				}
				// No device interface resets the IR micro on its own; ResetDevice resets the device.
				throw new NotImplementedException();
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
				throw new FaultException<ExceptionDetail>(new ExceptionDetail(e), e.Message);
			}
		}

		/// <summary>
		/// Runs when the device completes an async send. Any exception here, including a missing
		/// state, is only traced, because there is no client call left to fault.
		/// </summary>
		private void IROutputCallback(IROutputAsyncResult asyncResult)
		{
			try
			{
				AsyncOPState state = asyncResult.State as AsyncOPState;
				if (state == null)
				{
					throw new Exception("AsyncOPState object on async output callback is null.");
				}
				string sessionId = state.SessionId;
				// The as cast gives null for a callback that does not implement the ObvaRo4
				// events, and the result is then dropped.
				var rr4Callback = callbacks[sessionId] as IObvaRo4Events;
				if (rr4Callback != null)
				{
					// State returns the client's own sequence number. A send made with state 7
					// comes back with State 7, so the client can match the reply to its request.
					var asyncRes = new WCFIROutputAsyncResult
					               	{
					               		OutputList = asyncResult.OutputList,
					               		State = state.Sequence
					               	};
					if (asyncResult.Error != null)
					{
						asyncRes.ExceptionDetail = new ExceptionDetail(asyncResult.Error);
						// The SIO error is copied into its own field, so the client can read it
						// without the original exception object.
						if (asyncResult.Error is ObvaRo4.StreamIO.ObvaRo4SIOException)
						{
							asyncRes.ObvaRo4SIOError = ((ObvaRo4.StreamIO.ObvaRo4SIOException)asyncResult.Error).ObvaRo4SIOError;
						}
						ExceptionTrace(asyncResult.Error);
					}
					rr4Callback.OnIROutputAsyncCallback(asyncRes);
				}
			}
			catch (Exception e)
			{
				ExceptionTrace(e);
			}
		}

		public AsyncOutputManager AsyncOutputManager
		{
			get { return Forward(() => obvaRo4.AsyncOutputManager); }
		}

		public ObvaRo4.StreamIO.IP.NetworkInfo NetworkInfo
		{
			get { return Forward(() => obvaRo4.NetworkInfo); }
			set { Forward(() => obvaRo4.NetworkInfo = value); }
		}

		public void ResetDevice(bool factory)
		{
			Forward(() => obvaRo4.ResetDevice(factory), factory.ToString());
		}

		public void StartContinuousIrOutput(IRPacket irPacket, OutputList outputs)
		{
			Forward(() => obvaRo4.StartContinuousIrOutput(irPacket, outputs));
		}

		public void StopContinuousIrOutput(int[] outputs)
		{
			Forward(() => obvaRo4.StopContinuousIrOutput(outputs));
		}

		public void StopContinuousIrOutput(int output)
		{
			Forward(() => obvaRo4.StopContinuousIrOutput(output), output.ToString());
		}

		/// <summary>
		/// Only the Success flag of the reservation result is returned to the client.
		/// </summary>
		public bool ReservePorts(int[] ports)
		{
			return Forward(() => portReservationManager.ReservePorts(ports).Success);
		}

		public void ReleasePorts(int[] ports)
		{
			Forward(() => portReservationManager.ReleasePorts(ports));
		}

		public int[] AvailablePorts()
		{
			// Ports are numbered from 1, while AvailablePorts is indexed from 0. With 4 ports and
			// flags [true, false, true, true], the result is {1, 3, 4}.
			return Forward(() => Enumerable.Range(1, portReservationManager.NumberOfPorts).Where(p => portReservationManager.AvailablePorts[p - 1]).ToArray());
		}

		#region Nested type: AsyncOPState

		/// <summary>
		/// The state object handed to the device for async sends. It carries the client's sequence
		/// number and session id through to IROutputCallback.
		/// </summary>
		private class AsyncOPState
		{
			public int Sequence { get; set; }

			public string SessionId { get; set; }
		}

		#endregion Nested type: AsyncOPState
	}
}
