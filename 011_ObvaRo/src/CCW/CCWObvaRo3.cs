using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

using ObvaRo.ObvaRo3;
using ObvaRo.USB;
using ObvaRo.AVDeviceMngmt;
using ObvaRo.IR;

using AVDeviceManagementDLL = ObvaRo.AVDeviceMngmt;

namespace ObvaRo.CCW
{
    /// <summary>
    /// Provides an interface for ObvaRo use in COM applications (such as Excel VBA).
    /// The IDL headers are coded from the CCW tool. This means the get and set functions appear
    /// as properties in the IDL and so client code. The get and set functions in this class cannot use property
    /// syntax (this is because it would require all of ObvaRo3 DLL to be CCW enabled which is not possible
    /// because of the way it refernces all complex types, eg: USBDeviceInfo).
    /// To get around this the CCW interface appears differently to the ObvaRo3 DLL. The get and set
    /// functions in this class are converted into ones which return a CCW complient sub class which can be
    /// accessed as properties as in IDL/CCW.
    /// For example, in the RR3 class:
	/// <code>
	/// public CCWRR3LocationInfo LocationInformation {get; set;}
	/// </code>
    /// in client code becomes:
	/// <code>
	/// LocationInformation Blah = CCWRR3.LocationInformation
	/// </code>
	/// </summary>
	[ClassInterface ( ClassInterfaceType.None ), ComSourceInterfaces( typeof(IRR3Events))]
	public class CCWObvaRo3 : ICCWObvaRo3
	{
        public delegate void RCSignalInEventHandler(ICCWObvaRo3 sender, ISignalInEventArgs e);
        public event RCSignalInEventHandler RCSignalIn;
        
        public delegate void LearningSignalInEventHandler(ICCWObvaRo3 sender, ISignalInEventArgs e);
        public event LearningSignalInEventHandler LearningSignalIn;

        /// <summary>
        /// Hooked in the constructor, so a null device makes the constructor throw a
        /// NullReferenceException instead of the TestForRR3 message.
        /// </summary>
        protected IObvaRo3 rr3;
        protected AVDeviceDB avDeviceDB;
        protected SignalEventArgs sigEventArgs;
        /// <summary>
        /// Never read in this class.
        /// </summary>
        protected bool waitingForSignal;

        /// <summary>
        /// Constructor for CCWObvaRo3 objects, hooks up the device events.
        /// </summary>
        public CCWObvaRo3(IObvaRo3 initRR3)
        {
            this.rr3 = initRR3;
            // Events are hooked for the object's whole lifetime. There are no Connect or
            // Disconnect members here, unlike CCWObvaRo4.
            this.rr3.RCDetectorSignalIn += new EventHandler(LocalRCSignalEventHandler);
            this.rr3.LearningSignalIn += new EventHandler(LocalLearningSignalEventHandler);
        }

		/// <summary>
		/// Destructor for CCWObvaRo3 objects, disconnects events.
		/// </summary>
        ~CCWObvaRo3()
        {
            // This runs on the finalizer thread. While the device holds these handlers, it also
            // keeps this object reachable, so the finalizer does not run before UnHookEvents or
            // before the device itself becomes unreachable.
            if (this.rr3 != null)
            {
                rr3.RCDetectorSignalIn -= new EventHandler(LocalRCSignalEventHandler);
                rr3.LearningSignalIn -= new EventHandler(LocalLearningSignalEventHandler);
            }
        }

        /// <summary>
        /// Detaches from the device and clears the client subscriptions. Nothing re-hooks the
        /// device events afterwards, so the object then raises no events for good.
        /// </summary>
        public void UnHookEvents()
        {
            if (this.rr3 != null)
            {
                rr3.RCDetectorSignalIn -= new EventHandler(LocalRCSignalEventHandler);
                rr3.LearningSignalIn -= new EventHandler(LocalLearningSignalEventHandler);
            }
            this.RCSignalIn = null;
            this.LearningSignalIn = null;
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public int MaxNumLengths
        {
            get
            {
                this.TestForRR3();
                return rr3.MaxNumLengths;
            }
            set
            {
                this.TestForRR3();
                rr3.MaxNumLengths = value;
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public int SignalMemorySize
        {
            get
            {
                this.TestForRR3();
                return rr3.SignalMemorySize;
            }
            set
            {
                this.TestForRR3();
                rr3.SignalMemorySize = value;
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public bool RCDetectorEnabled
        {
            get
            {
                this.TestForRR3();
                return rr3.RCDetectorEnabled;
            }
            set
            {
                this.TestForRR3();
                rr3.RCDetectorEnabled = value;
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public CCWRR3DeviceInfo DeviceInformation
        {
            get
            {
                this.TestForRR3();
                // A device that reports no USB information gets an empty USBDeviceInfo instead of
                // null, so the wrapper always has an object to read from.
                USBDeviceInfo usbInfo = null;
                if (rr3.DeviceInformation is USBDeviceInfo)
                {
                    usbInfo = (USBDeviceInfo)rr3.DeviceInformation;
                }
                else
                {
                    usbInfo = new USBDeviceInfo();
                }
                return new CCWRR3DeviceInfo(usbInfo);
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public CCWRR3LocationInfo LocationInformation
        {
            get
            {
                this.TestForRR3();
                // Unlike DeviceInformation, a location of another type is passed on as null, not
                // replaced with a default.
                ObvaRo3LocationInfo rr3Loc = null;
                if (rr3.LocationInformation is ObvaRo3LocationInfo)
                    rr3Loc = (ObvaRo3LocationInfo)rr3.LocationInformation;
                
                return new CCWRR3LocationInfo(rr3Loc);
            }
            set
            {
                // No TestForRR3 call, so a missing device, a missing location or a null value
                // shows up as a NullReferenceException.
                CCWRR3LocationInfo ccwloc = value;
                rr3.LocationInformation.Name = ccwloc.GetName();
                rr3.LocationInformation.Description = ccwloc.GetDescription();
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public string FirmwareVersion
        {
            get
            {
                this.TestForRR3();
                return rr3.FirmwareVersion;
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void Blink()
        {
            this.TestForRR3();
            rr3.Blink();
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void GetModulatedSignal(int timeOut)
        {
            this.TestForRR3();
            rr3.GetModulatedSignal(timeOut);
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void CancelSignalInput()
        {
            this.TestForRR3();
            rr3.CancelSignalInput();
        }
		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void ClearRCSignalInQueue()
        {
            this.TestForRR3();
            rr3.ClearRCSignalInQueue();
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void OutputModulatedSignal(ref CCWModulatedSignal outSig)
        {
            this.TestForRR3();
            // outSig is only read; the ref is there for the COM signature.
            rr3.OutputModulatedSignal(CCWModulatedSignal.CCWModulatedSignalToModulatedSignal(outSig), false);
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void OutputIrDaSignal(ref CCWIrDaSignal outSig)
        {
            this.TestForRR3();
            rr3.OutputIrDaPacket(CCWIrDaSignal.CCWIrDaSignalToIrDaSignal(outSig));
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void OutputProntoSignal(string prontoSignal)
        {
            this.TestForRR3();
            ModulatedSignal modSig = new ProntoModulatedSignal(prontoSignal);
            rr3.OutputModulatedSignal(modSig);
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void OutputSignal(string deviceName, string signalName)
        {
            this.TestForRR3();
            // The DB must be set with SetSignalDB before any named signal can be sent.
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
                rr3.OutputModulatedSignal(irPacket);
            else if (irPacket is IrDaPacket)
                rr3.OutputIrDaPacket((IrDaPacket)irPacket);
            
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public void SetSignalDB(ISignalDB signalDB)
        {
			// Only the CCW DB wrapper can supply the underlying AVDeviceDB; other ISignalDB
			// implementations leave the current DB unchanged.
			if (signalDB is CCWSignalDB)
				this.avDeviceDB = ((CCWSignalDB)signalDB).GetAVDeviceDB();
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                this.TestForRR3();
                return rr3.EndOfSignalTimeout;
            }
            set
            {
                this.TestForRR3();
                rr3.EndOfSignalTimeout = value;
            }
        }

		/// <summary>
		/// See ObvaRo3 API docs.s
		/// </summary>
        public int LengthMeasurementDelta
        {
            get
            {
                this.TestForRR3();
                return rr3.LengthMeasurementDelta;
            }
            set
            {
                this.TestForRR3();
                rr3.LengthMeasurementDelta = value;
            }
        }
        
        /// <summary>
		/// See ObvaRo3 API docs.s
        /// </summary>
        public int ModFreqPeriodsToMeasure
        {
			get
			{
				this.TestForRR3();
				return rr3.ModFreqPeriodsToMeasure;
			}
			set
			{
				this.TestForRR3();
				rr3.ModFreqPeriodsToMeasure = value;
			}
		}

		/// <summary>
		/// Throws if no device instance is held.
		/// </summary>
        protected void TestForRR3()
        {
            // Guards every device call except the LocationInformation setter.
            if (this.rr3 == null)
                throw new Exception("Do not have a valid ObvaRo3 instance.");
        }

        /// <summary>
        /// Event handler to handle signals on RC queue when looking for RC signals. Gets called
        /// by the ObvaRo3 class and so converts all data into CCW versions of classes to pass
        /// on to clients.
        /// </summary>
        protected void LocalRCSignalEventHandler(object sender, EventArgs e)
        {
            // Arguments that are not SignalEventArgs are ignored.
            if (e is SignalEventArgs)
            {
                SignalEventArgs sigEvent = (SignalEventArgs)e;
                switch (sigEvent.Action)
                {
                    case SignalEventAction.MODULATED_SIGNAL:
                        {
                            if (this.RCSignalIn != null)
                            {
                                CCWModulatedSignal sig = new CCWModulatedSignal(sigEvent.ModulatedSignal, false);
                                CCWSignalInEventArgs e2 = new CCWSignalInEventArgs(sigEvent.Action, sig, sigEvent.TimeStamp);
                                // Client code can use queueSize to tell whether more RC signals
                                // are waiting in the device queue.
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

                    // Detector state changes are sent with only the action set.
                    case SignalEventAction.RC_DETECTOR_ENABLED:
                    case SignalEventAction.RC_DETECTOR_DISABLED:
                        if (this.RCSignalIn != null)
                        {
                            this.RCSignalIn(this, new CCWSignalInEventArgs(sigEvent.Action));
                        }
                        break;
                    
                    // Actions not listed here, such as INPUT_CANCELLED, never reach RC
                    // subscribers.
                    default:
						break;
				}
			}
		}

        /// <summary>
        /// Event handler to handle learning signals on queue. Does not wait for signals, just calls the
        /// clients event handler routine. Gets called by the ObvaRo3 class and so converts all data into
        /// CCW versions of classes to pass on to clients.
        /// </summary>
        protected void LocalLearningSignalEventHandler(object sender, EventArgs e)
        {
            if (e is SignalEventArgs)
            {
                SignalEventArgs sigEvent = (SignalEventArgs)e;
                switch (sigEvent.Action)
                {
                    // Learning events do not set queueSize, unlike the RC handler.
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
                    // A cancellation is delivered with a null exception; clients should branch on
                    // Action.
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
    }
}
