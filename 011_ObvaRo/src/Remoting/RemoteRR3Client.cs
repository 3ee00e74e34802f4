/*
 * RemoteRR3Client exposes a remote ObvaRo device as a local IObvaRo3 by forwarding properties and
 * methods to the proxy passed to its constructor; only LocationInformation is kept locally. Event
 * subscriptions work differently: the caller's typed handler is wrapped in a ClientEventHandler,
 * which is a MarshalByRefObject that replaces the sender with this client. That wrapper is placed
 * inside a ServerEventHandler and recorded in a RemoteEventHandlerList keyed by the caller's
 * delegate, and the ServerEventHandler is then subscribed on the remote object. RemoteRR4Client
 * and RemoteRR4IIClient extend the same forwarding to the IObvaRo4 and IObvaRo4_II members,
 * keeping extra typed references to the same remote object.
 */
using System;
using ObvaRo.ObvaRo3;
using ObvaRo.IR;
using ObvaRo.ObvaRo4;
using System.Runtime.InteropServices;

namespace ObvaRo.Remoting
{
	/// <summary>
	/// Allows ObvaRo3 to be controlled remotely.
	/// </summary>
	[ComVisible(false)]
	public class RemoteRR3Client : IObvaRo3
	{
		/// <summary>
		/// Remote proxy that every forwarded call goes through; RemoteRR4Client and
		/// RemoteRR4IIClient store the same reference under narrower interface types.
		/// </summary>
		protected IObvaRo3 rr3 = null;
		/// <summary>
		/// Held on the client side and returned by LocationInformation, unlike
		/// RemoteRRLocationInformation, which asks the remote object.
		/// </summary>
		protected LocationInfo locInfo = null;
		/// <summary>
		/// Per-event subscription records, created lazily on the first add so that a client with no
		/// subscribers allocates none.
		/// </summary>
		protected RemoteEventHandlerList learningSigInEVH = null;
        protected RemoteEventHandlerList rcDetectorSigInEVH = null;

		/// <summary>
		/// The multiplexer builds clients with Activator.CreateInstance(type, new object[] { remote
		/// object, location info }), so every subclass constructor must keep this two-argument
		/// order. A null proxy throws, although the fields are assigned before the check.
		/// </summary>
		public RemoteRR3Client(IObvaRo3 remoteRR3, LocationInfo initLocInfo)
		{
			rr3 = remoteRR3;
			locInfo = initLocInfo;
            if (rr3 == null) throw new Exception("The ObvaRo delegate may not be null.");
		}

		/// <summary>
		/// Reads or replaces the location held by the remote device itself, not the client-side
		/// locInfo.
		/// </summary>
		public LocationInfo RemoteRRLocationInformation
		{
			get
			{
				return rr3.LocationInformation;
			}
			set
			{
				rr3.LocationInformation = value;
			}
		}

        public int MaxNumLengths
        {
            get
            {
                return rr3.MaxNumLengths;
            }
            set
            {
                rr3.MaxNumLengths = value;
            }
        }

        public int SignalMemorySize
        {
            get
            {
                return rr3.SignalMemorySize;
            }
            set
            {
                rr3.SignalMemorySize = value;
            }
        }

        public double MinPauseSize
        {
            get
            {
                return rr3.MinPauseSize;
            }
            set
            {
                rr3.MinPauseSize = value;
            }
        }

        public void GetIrDaPacket(int timeout)
        {
             // No device interface reads IrDa packets any more.
             throw new NotImplementedException();
        }
        
        public void OutputIrDaPacket(IR.IrDaPacket outSig)
        {
            // No device interface outputs IrDa packets any more.
            throw new NotImplementedException();
        }

		public void OutputFlashCodeSignal(FlashCodeSignal outSig)
		{
			// No device interface outputs flash-code signals.
			throw new NotImplementedException();
		}

		public void GetKeyboardModulatedSignal(int timeout)
		{
			rr3.GetKeyboardModulatedSignal(timeout);
		}
        
        public bool RCDetectorEnabled
        {
            get
            {
                return rr3.RCDetectorEnabled;
            }
            set
            {
                rr3.RCDetectorEnabled = value;
            }
        }
        
        public bool RCInputOneShot
        {
            get
            {
                return rr3.RCInputOneShot;
            }
            set
            {
                rr3.RCInputOneShot = value;
            }
        }

        public bool HiSpeedMode
        {
            get
            {
                return rr3.HiSpeedMode;
            }
            set
            {
                rr3.HiSpeedMode = value;
            }
        }

        public void ClearRCSignalInQueue()
        {
            rr3.ClearRCSignalInQueue();
        }

        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            rr3.StartTestSignal(carrierFreq, dutyCycle);
        }

        public void StopTestSignal()
        {
            rr3.StopTestSignal();
        }

		/// <summary>
		/// Each add creates a new wrapper pair even when the same delegate is added again. Because
		/// ClientEventHandler raises with its stored IObvaRo3, the subscriber sees this client as
		/// the sender rather than the remote device.
		/// </summary>
		public event System.EventHandler<SignalEventArgs> LearningSignalIn
		{
			add
			{
				if (learningSigInEVH == null)
					learningSigInEVH = new RemoteEventHandlerList();
				// The lambda adapts the typed EventHandler<SignalEventArgs> to the untyped
				// EventHandler that ClientEventHandler stores, casting the arguments back.
				ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (SignalEventArgs)e), this));
				learningSigInEVH.AddHandler(value, seh);
				rr3.LearningSignalIn += seh.EventHandler;
			}
			remove
			{
				if (learningSigInEVH != null)
				{
					// The indexer peeks at the oldest wrapper queued for this delegate, and
					// RemoveHandler then dequeues that same wrapper. For example, adding h twice
					// gives the queue [s1, s2]; one remove unsubscribes s1 and leaves [s2].
					ServerEventHandler seh = learningSigInEVH[value];
					if (seh != null)
						rr3.LearningSignalIn -= seh.EventHandler;
					// This runs even when no wrapper was found; RemoveHandler does nothing for an
					// unknown delegate or an empty queue.
					learningSigInEVH.RemoveHandler(value);
				}
			}
		}

        /// <summary>
        /// Uses the same wrapper and queue scheme as LearningSignalIn, but with its own list, so
        /// the two events' subscriptions never share records.
        /// </summary>
        public event System.EventHandler<SignalEventArgs> RCDetectorSignalIn
        {
            add
            {
                if (rcDetectorSigInEVH == null)
                    rcDetectorSigInEVH = new RemoteEventHandlerList();
                ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (SignalEventArgs)e), this));
                rcDetectorSigInEVH.AddHandler(value, seh);
                rr3.RCDetectorSignalIn += seh.EventHandler;
            }
            remove
            {
                if (rcDetectorSigInEVH != null)
                {
                    ServerEventHandler seh = rcDetectorSigInEVH[value];
                    if (seh != null)
                        rr3.RCDetectorSignalIn -= seh.EventHandler;
                    rcDetectorSigInEVH.RemoveHandler(value);
                }
            }
        }

        public DeviceInfo DeviceInformation
        {
            get
            {
                return rr3.DeviceInformation;
            }
        }

        /// <summary>
        /// Returns the location the client was created with, which the multiplexer keys its client
        /// channel and URI on; setting it does not contact the remote device.
        /// </summary>
        public LocationInfo LocationInformation
        {
            get
            {
                return locInfo;
            }
            set
            {
                locInfo = value;
            }
        }
        
        public string FirmwareVersion
        {
            get 
            {
                return rr3.FirmwareVersion;
            }
        }

		public void Blink()
		{
			rr3.Blink();
		}

        public void GetModulatedSignal(int timeout)
        {
            rr3.GetModulatedSignal(timeout);
        }

        public void CancelSignalInput()
        {
            rr3.CancelSignalInput();
        }

        public void OutputModulatedSignal(IRPacket outSig)
        {
            rr3.OutputModulatedSignal(outSig);
        }

        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            rr3.OutputModulatedSignal(outSig, cacheSignalData);
        }

        public double EndOfSignalTimeout
        {
            get
            {
                return rr3.EndOfSignalTimeout;
            }
            set
            {
                rr3.EndOfSignalTimeout = value;
            }
        }

        public int LengthMeasurementDelta
        {
            get
            {
                return rr3.LengthMeasurementDelta;
            }
            set
            {
                rr3.LengthMeasurementDelta = value;
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get
            {
                return rr3.ModFreqPeriodsToMeasure;
            }
            set
            {
                rr3.ModFreqPeriodsToMeasure = value;
            }
        }

        public double LengthToMilliSec(uint length)
        {
            return rr3.LengthToMilliSec(length);
        }
        
        public uint MilliSecToLength(double millis)
        {
            return rr3.MilliSecToLength(millis);
        }
        
        public ushort ModFreqToVal(double modFreq)
        {
            return rr3.ModFreqToVal(modFreq);
        }

        public void Connect()
        {
            rr3.Connect();
        }

        public void Disconnect()
        {
            rr3.Disconnect();
        }

        public bool IsConnected
        {
            get
            {
                return rr3.IsConnected;
            }
        }

        public ISignalDataMarshaller SignalDataMarshaller
        {
            get
            {
                return rr3.SignalDataMarshaller;
            }
        }

        /// <summary>
        /// Returns immediately, leaving the remote proxy, its remote event subscriptions and the
        /// handler lists untouched.
        /// </summary>
        public void Dispose()
        {
            return;
        }
    }

    [ComVisible(false)]
    public class RemoteRR4Client : RemoteRR3Client, IObvaRo4
    {
        /// <summary>
        /// The same object as the base rr3, typed as IObvaRo4 so the ObvaRo4 members can be
        /// forwarded without casting.
        /// </summary>
        protected IObvaRo4 rr4 = null;
        protected RemoteEventHandlerList irOutputsChangedEVH = null;
        /// <summary>
        /// -1 marks the output count as not yet fetched; see NumIROutputs.
        /// </summary>
        protected int noIROutputs = -1;

        public RemoteRR4Client(IObvaRo4 remoteRR4, LocationInfo initLocInfo)
            : base(remoteRR4, initLocInfo)
        {
            rr4 = remoteRR4;
        }

        public event System.EventHandler<IROutputChangedEventArgs> IROutputsChanged
        {
            add
            {
                if (irOutputsChangedEVH == null)
                    irOutputsChangedEVH = new RemoteEventHandlerList();
                // Follows the same wrapping pattern as the base class events, with the cast
                // adapted to IROutputChangedEventArgs and a list of its own.
                ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (IROutputChangedEventArgs)e), this));
                irOutputsChangedEVH.AddHandler(value, seh);
                rr4.IROutputsChanged += seh.EventHandler;
            }
            remove
            {
                if (irOutputsChangedEVH != null)
                {
                    ServerEventHandler seh = irOutputsChangedEVH[value];
                    if (seh != null)
                        rr4.IROutputsChanged -= seh.EventHandler;
                    irOutputsChangedEVH.RemoveHandler(value);
                }
            }
        }

        public event EventHandler<ObvaRo4.StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

        /// <summary>
        /// Forwards the lock to the remote device; callers are expected to pair each LockRR4 with a
        /// ReleaseRR4.
        /// </summary>
        public void LockRR4()
        {
            rr4.LockRR4();
        }

        public void ReleaseRR4()
        {
            rr4.ReleaseRR4();
        }

        /// <summary>
        /// Hides the base Connect, but both reach the same remote object, because rr3 and rr4 hold
        /// one reference; a call through a RemoteRR3Client-typed variable takes the base path.
        /// </summary>
        public void Connect()
        {
            rr4.Connect();
        }

        public void Disconnect()
        {
            rr4.Disconnect();
        }

        /// <summary>
        /// Declared with new, so which property runs depends on the variable's static type; both
        /// read the same remote IsConnected.
        /// </summary>
        public new bool IsConnected
        {
            get
            {
                return rr4.IsConnected;
            }
        }
        
        /// <summary>
        /// power is passed through unchecked; the remote device decides which output numbers and
        /// power values are valid.
        /// </summary>
        public void EnableIROutput(int output, int power)
        {
            rr4.EnableIROutput(output, power);
        }

        public bool HighPowerOutput
        {
            get
            {
                // No device interface has a high-power switch any more (outputs take a power level).
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public void DisableIROutput(int output)
        {
            rr4.DisableIROutput(output);
        }

        public void SetAllIROutputsEnabled(bool onOff)
        {
            rr4.SetAllIROutputsEnabled(onOff);
        }

        public OutputList EnabledIROutputs
        {
            get
            {
                return rr4.EnabledIROutputs;
            }
            set
            {
                rr4.EnabledIROutputs = value;
            }
        }

        /// <summary>
        /// The first read makes a remote call and caches the result; later reads return the cached
        /// value. For example, if the device reports 4, every later read returns 4 without a round
        /// trip, so a change on the device is not seen.
        /// </summary>
        public int NumIROutputs
        {
            get
            {
                if (noIROutputs == -1)
                    noIROutputs = rr4.NumIROutputs;
                return noIROutputs;
            }
        }
    }

    [ComVisible(false)]
    public class RemoteRR4IIClient : RemoteRR4Client, IObvaRo4_II
    {
        /// <summary>
        /// The same remote reference again, typed as IObvaRo4_II for the MKII-only members.
        /// </summary>
        protected IObvaRo4_II rr4II = null;

        public RemoteRR4IIClient(IObvaRo4_II remoteRR4, LocationInfo initLocInfo)
            : base(remoteRR4, initLocInfo)
        {
            rr4II = remoteRR4;
        }

        public void SetIROutput(int output, OutputPower pwr)
        {
            rr4II.SetIROutput(output, pwr);
        }

        /// <summary>
        /// Passes the whole OutputPower array to the remote device and back; the remote side
        /// determines how its length maps to outputs.
        /// </summary>
        public OutputPower[] IROutputState
        {
            get 
            {
                return rr4II.IROutputState;
            }
            set
            {
                rr4II.IROutputState = value;
            }
        }
    }
}
