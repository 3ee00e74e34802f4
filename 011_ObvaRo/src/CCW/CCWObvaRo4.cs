using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using ObvaRo.ObvaRo4;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.IR;

using AVDeviceManagementDLL = ObvaRo.AVDeviceMngmt;

namespace ObvaRo.CCW
{

    /// <summary>
    /// Provides an interface for ObvaRo use in COM applications (such as Excel VBA).
    /// See CCWObvaRo3.cs for explanations of the CCW/IDL/COM interface used and discrepancies between that and 
    /// the ObvaRo3 class.
    /// </summary>
	[ClassInterface(ClassInterfaceType.None), ComSourceInterfaces(typeof(IRR4Events))]
    public class CCWObvaRo4 : ICCWObvaRo4
    {
        /// <summary>
        /// Raised for every RC-detector event passed on from the device: modulated signals,
        /// exceptions and detector enable or disable changes.
        /// </summary>
        public delegate void RCSignalInEventHandler(ICCWObvaRo4 sender, ISignalInEventArgs e);
        public event RCSignalInEventHandler RCSignalIn;
        public delegate void LearningSignalInEventHandler(ICCWObvaRo4 sender, ISignalInEventArgs e);
        public event LearningSignalInEventHandler LearningSignalIn;
        public delegate void IROuputsChangedEventHandler(ICCWObvaRo4 sender, IIROutputChangedEventArgs e);
        public event IROuputsChangedEventHandler IROuputsChanged;

        /// <summary>
        /// Null only if the constructor was given null; every member but LocationInformation's
        /// setter and SetSignalDB checks it first through TestForRR4.
        /// </summary>
        protected IObvaRo4 rr4;
        /// <summary>
        /// Stays null until SetSignalDB receives a CCWSignalDB, so OutputSignal throws before that.
        /// </summary>
        protected AVDeviceDB avDeviceDB;
        protected SignalEventArgs sigEventArgs;
        protected bool waitingForSignal;

        /// <summary>
        /// Constructor for CCWObvaRo4 objects.
        /// </summary>
        public CCWObvaRo4(IObvaRo4 initRR4)
        {
            // No device events are hooked here; they are hooked in Connect, unlike CCWObvaRo3,
            // which hooks them in its constructor.
            this.rr4 = initRR4;
        }

        /// <summary>
        /// Destructor for CCWObvaRo4 objects
        /// </summary>
        ~CCWObvaRo4()
        {
        }

        /// <summary>
        /// Detaches from the device and also drops every COM client handler, so after this call no
        /// event reaches the client even if Connect is called again and the device keeps raising
        /// them.
        /// </summary>
        public void UnHookEvents()
        {
            if (this.rr4 != null)
            {
                // Removing a handler that is not attached does nothing, so this can run after
                // Disconnect.
                rr4.RCDetectorSignalIn -= new EventHandler(LocalRCSignalEventHandler); 
                rr4.LearningSignalIn -= new EventHandler(LocalLearningSignalEventHandler);
                rr4.IROuputsChanged -= new EventHandler(LocalIROuputsChangedEventHandler);
            }
            this.RCSignalIn = null;
            this.LearningSignalIn = null;
            this.IROuputsChanged = null;
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public void Connect()
        {
            // Handlers are attached before rr4.Connect so that events raised while connecting are
            // not lost. Each Connect adds one more copy of each handler, so calling Connect twice
            // without Disconnect makes every client event fire twice.
            this.TestForRR4();
            rr4.RCDetectorSignalIn += new EventHandler(LocalRCSignalEventHandler);
            rr4.LearningSignalIn += new EventHandler(LocalLearningSignalEventHandler);
            rr4.IROuputsChanged += new EventHandler(LocalIROuputsChangedEventHandler);
            rr4.Connect();
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public void Disconnect()
        {
            this.TestForRR4();
            // The device is disconnected before the handlers come off, so events raised during the
            // disconnect still reach the client.
            rr4.Disconnect();
            // TestForRR4 has already thrown if rr4 is null, so this check always passes here.
            if (this.rr4 != null)
            {
                rr4.RCDetectorSignalIn -= new EventHandler(LocalRCSignalEventHandler);
                rr4.LearningSignalIn -= new EventHandler(LocalLearningSignalEventHandler);
                rr4.IROuputsChanged -= new EventHandler(LocalIROuputsChangedEventHandler);
            }
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public bool IsConnected()
        {
            this.TestForRR4();
            return rr4.IsConnected();
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public void EnableIROutput(int output)
        {
            this.TestForRR4();
            rr4.EnableIROutput(output);
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public void DisableIROutput(int output)
        {
            this.TestForRR4();
            rr4.DisableIROutput(output);
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public void SetAllIROutputsEnabled(bool onOff)
        {
            this.TestForRR4();
            rr4.SetAllIROutputsEnabled(onOff);
        }

        /// <summary>
        /// See ObvaRo4 API docs.s
        /// </summary>
        public bool[] EnabledIROutputs
        {
            get
            {
                this.TestForRR4();
                return rr4.EnabledIROutputs;
            }
            set
            {
                this.TestForRR4();
                rr4.EnabledIROutputs = value;
            }
        }

        public int NoIROutputs
        {
            get
            {
                this.TestForRR4();
                return rr4.NoIROutputs;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public int MaxNumLengths
        {
            get
            {
                this.TestForRR4();
                return rr4.MaxNumLengths;
            }
            set
            {
                this.TestForRR4();
                rr4.MaxNumLengths = value;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public int SignalMemorySize
        {
            get
            {
                this.TestForRR4();
                return rr4.SignalMemorySize;
            }
            set
            {
                this.TestForRR4();
                rr4.SignalMemorySize = value;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public bool RCDetectorEnabled
        {
            get
            {
                this.TestForRR4();
                return rr4.RCDetectorEnabled;
            }
            set
            {
                this.TestForRR4();
                rr4.RCDetectorEnabled = value;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public CCWRR4DeviceInfo DeviceInformation
        {
            get
            {
                this.TestForRR4();
                // A new wrapper is built on every read, so changes to the returned object do not
                // reach the device.
                return new CCWRR4DeviceInfo(rr4.DeviceInformation);
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public CCWRR4LocationInfo LocationInformation
        {
            get
            {
                this.TestForRR4();
                // Stays null when the device reports a location of another type, and the wrapper
                // is then built from null.
                ObvaRo4LocationInfo rr4Loc = null;
                if (rr4.LocationInformation is ObvaRo4LocationInfo)
                    rr4Loc = (ObvaRo4LocationInfo)rr4.LocationInformation;
                
                return new CCWRR4LocationInfo(rr4Loc);
            }
            set
            {
                // Writes field by field into the device's existing location object instead of
                // replacing it. There is no TestForRR4 call, so a missing device or location shows
                // up as a NullReferenceException, and a null value does too.
                CCWRR4LocationInfo ccwloc = value;
                rr4.LocationInformation.Name = ccwloc.GetName();
                rr4.LocationInformation.Description = ccwloc.GetDescription();
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public string FirmwareVersion
        {
            get
            {
                this.TestForRR4();
                return rr4.FirmwareVersion;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void Blink()
        {
            this.TestForRR4();
            rr4.Blink();
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void GetModulatedSignal(int timeOut)
        {
            this.TestForRR4();
            rr4.GetModulatedSignal(timeOut);
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void CancelSignalInput()
        {
            this.TestForRR4();
            rr4.CancelSignalInput();
        }
		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void ClearRCSignalInQueue()
        {
            this.TestForRR4();
            rr4.ClearRCSignalInQueue();
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void OutputModulatedSignal(ref CCWModulatedSignal outSig)
        {
            this.TestForRR4();
            // The ref parameter exists for the COM signature; the converted signal is passed on
            // and outSig is never reassigned. The false is passed through as given to the device's
            // two-argument overload.
            rr4.OutputModulatedSignal(CCWModulatedSignal.CCWModulatedSignalToModulatedSignal(outSig), false);
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void OutputIrDaSignal(ref CCWIrDaSignal outSig)
        {
            this.TestForRR4();
            rr4.OutputIrDaPacket(CCWIrDaSignal.CCWIrDaSignalToIrDaSignal(outSig));
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void OutputProntoSignal(string prontoSignal)
        {
            this.TestForRR4();
            // The Pronto string is parsed here, so a malformed code fails while the
            // ProntoModulatedSignal is being built, before anything is sent.
            ModulatedSignal modSig = new ProntoModulatedSignal(prontoSignal);
            rr4.OutputModulatedSignal(modSig);
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void OutputSignal(string deviceName, string signalName)
        {
            this.TestForRR4();
            // Checked in this order: missing DB, then null names, then the lookup. An empty name
            // is not rejected here and is passed on to the lookup.
            if (this.avDeviceDB == null)
                throw new Exception("No signal DB has been set. Use SetSignalDB() method.");
            if (deviceName == null)
                throw new Exception("Device name may not be null");
            if (signalName == null)
                throw new Exception("Signal name may not be null");
            IRPacket irPacket = this.avDeviceDB.GetIRPacket(deviceName, signalName);
            if (irPacket == null)
                throw new Exception("No signal of given name found in DB: device->" + deviceName + " name->" + signalName);
            else if ((irPacket is ObvaRo.IR.ModulatedSignal) || (irPacket is ObvaRo.IR.DoubleSignal))
                rr4.OutputModulatedSignal((ObvaRo.IR.ModulatedSignal)irPacket);
            else if (irPacket is IrDaPacket)
                rr4.OutputIrDaPacket((IrDaPacket)irPacket);
            
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public void SetSignalDB(ISignalDB signalDB)
        {
			// Anything other than a CCWSignalDB, including null, is ignored, and the previously
			// set DB stays in use.
			if (signalDB is CCWSignalDB)
				this.avDeviceDB = ((CCWSignalDB)signalDB).GetAVDeviceDB();
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                this.TestForRR4();
                return rr4.EndOfSignalTimeout;
            }
            set
            {
                this.TestForRR4();
                rr4.EndOfSignalTimeout = value;
            }
        }

		/// <summary>
		/// See ObvaRo4 API docs.s
		/// </summary>
        public int LengthMeasurementDelta
        {
            get
            {
                this.TestForRR4();
                return rr4.LengthMeasurementDelta;
            }
            set
            {
                this.TestForRR4();
                rr4.LengthMeasurementDelta = value;
            }
        }
        
        /// <summary>
		/// See ObvaRo4 API docs.s
        /// </summary>
        public int ModFreqPeriodsToMeasure
        {
			get
			{
				this.TestForRR4();
				return rr4.ModFreqPeriodsToMeasure;
			}
			set
			{
				this.TestForRR4();
				rr4.ModFreqPeriodsToMeasure = value;
			}
		}

		/// <summary>
		/// Throws if no device instance is held.
		/// </summary>
        protected void TestForRR4()
        {
            // The text names ObvaRo3 even though this wrapper holds an ObvaRo4 device.
            if (this.rr4 == null)
                throw new Exception("Do not have a valid ObvaRo3 instance.");
        }

        /// <summary>
        /// Event handler to handle signals on RC queue when looking for RC signals. Gets called
        /// by the ObvaRo4 class and so converts all data into CCW versions of classes to pass
        /// on to clients.
        /// </summary>
        protected void LocalRCSignalEventHandler(object sender, EventArgs e)
        {
            // Events carrying other argument types are dropped without notice.
            if (e is SignalEventArgs)
            {
                SignalEventArgs sigEvent = (SignalEventArgs)e;
                switch (sigEvent.Action)
                {
                    case SignalEventAction.MODULATED_SIGNAL:
                        {
                            // With no COM client subscribed, the signal is neither converted nor
                            // delivered, and it is lost.
                            if (this.RCSignalIn != null)
                            {
                                CCWModulatedSignal sig = new CCWModulatedSignal(sigEvent.ModulatedSignal, false);
                                CCWSignalInEventArgs e2 = new CCWSignalInEventArgs(sigEvent.Action, sig, sigEvent.TimeStamp);
                                // Only RC signal events carry the device queue size; learning
                                // events leave it unset.
                                e2.queueSize = sigEvent.QueueSize;
                                this.RCSignalIn(this, e2);
                            }
                        }
                        break;
                    case SignalEventAction.EXCEPTION:
                        if (this.RCSignalIn != null)
                        {
                            this.RCSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action, sigEvent.Exception, sigEvent.TimeStamp));
                        }
                        break;

                    // These state changes carry only the action, with no signal, exception or time
                    // stamp.
                    case SignalEventAction.RC_DETECTOR_ENABLED:
                    case SignalEventAction.RC_DETECTOR_DISABLED:
                        if (this.RCSignalIn != null)
                        {
                            this.RCSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action));
                        }
                        break;
                    
                    // All other actions, including INPUT_CANCELLED, are not passed on to RC
                    // clients.
                    default:
						break;
				}
            }
        }

        /// <summary>
        /// Event handler to handle learning signals on queue. Does not wait for signals, just calls the
        /// clients event handler routine. Gets called by the ObvaRo4 class and so converts all data into
        /// CCW versions of classes to pass on to clients.
        /// </summary>
        protected void LocalLearningSignalEventHandler(object sender, EventArgs e)
        {
            if (e is SignalEventArgs)
            {
                SignalEventArgs sigEvent = (SignalEventArgs)e;
                switch (sigEvent.Action)
                {
                    case SignalEventAction.MODULATED_SIGNAL:
                        {
                            if (this.LearningSignalIn != null)
                            {
                                CCWModulatedSignal sig = new CCWModulatedSignal(sigEvent.ModulatedSignal, false);
                                this.LearningSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action, sig, sigEvent.TimeStamp));
                            }
                        }
                        break;
                    case SignalEventAction.EXCEPTION:
                        if (this.LearningSignalIn != null)
                        {
                            this.LearningSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action, sigEvent.Exception, sigEvent.TimeStamp));
                        }
                        break;
                    // A cancel is reported through the exception-shaped arguments with a null
                    // exception, so clients have to check Action before using Exception.
                    case SignalEventAction.INPUT_CANCELLED:
                        if (this.LearningSignalIn != null)
                        {
                            this.LearningSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action, (Exception)null, sigEvent.TimeStamp));
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the device's output change arguments into a CCW copy and raises
        /// IROuputsChanged. The copy is built even when nobody is subscribed.
        /// </summary>
        protected void LocalIROuputsChangedEventHandler(object sender, EventArgs e)
        {
            if (e is IROutputChangedEventArgs)
            {
                CCWIROutputChangedEventArgs ia = new CCWIROutputChangedEventArgs((IROutputChangedEventArgs) e);
                if (this.IROuputsChanged != null)
                {
                    this.IROuputsChanged(this, ia);
                }
            }
        }

    }
}
