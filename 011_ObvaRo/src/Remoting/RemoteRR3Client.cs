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
		protected IObvaRo3 cc = null;
		protected LocationInfo locInfo = null;
		protected RemoteEventHandlerList learningSigInEVH = null;
        protected RemoteEventHandlerList rcDetectorSigInEVH = null;

		public RemoteRR3Client(IObvaRo3 remoteRR3, LocationInfo initLocInfo)
		{
			cc = remoteRR3;
			locInfo = initLocInfo;
            if (cc == null) throw new Exception("The ObvaRo delegate may not be null.");
		}

		public LocationInfo RemoteRRLocationInformation
		{
			get
			{
				return cc.LocationInformation;
			}
			set
			{
				cc.LocationInformation = value;
			}
		}

        public int MaxNumLengths
        {
            get
            {
                return cc.MaxNumLengths;
            }
            set
            {
                cc.MaxNumLengths = value;
            }
        }

        public int SignalMemorySize
        {
            get
            {
                return cc.SignalMemorySize;
            }
            set
            {
                cc.SignalMemorySize = value;
            }
        }

        public double MinPauseSize
        {
            get
            {
                return cc.MinPauseSize;
            }
            set
            {
                cc.MinPauseSize = value;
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
			cc.GetKeyboardModulatedSignal(timeout);
		}
        
        public bool RCDetectorEnabled
        {
            get
            {
                return cc.RCDetectorEnabled;
            }
            set
            {
                cc.RCDetectorEnabled = value;
            }
        }
        
        public bool RCInputOneShot
        {
            get
            {
                return cc.RCInputOneShot;
            }
            set
            {
                cc.RCInputOneShot = value;
            }
        }

        public bool HiSpeedMode
        {
            get
            {
                return cc.HiSpeedMode;
            }
            set
            {
                cc.HiSpeedMode = value;
            }
        }

        public void ClearRCSignalInQueue()
        {
            cc.ClearRCSignalInQueue();
        }

        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            cc.StartTestSignal(carrierFreq, dutyCycle);
        }

        public void StopTestSignal()
        {
            cc.StopTestSignal();
        }

		public event System.EventHandler<SignalEventArgs> LearningSignalIn
		{
			add
			{
				if (learningSigInEVH == null)
					learningSigInEVH = new RemoteEventHandlerList();
				ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (SignalEventArgs)e), this));
				learningSigInEVH.AddHandler(value, seh);
				cc.LearningSignalIn += seh.EventHandler;
			}
			remove
			{
				if (learningSigInEVH != null)
				{
					ServerEventHandler seh = learningSigInEVH[value];
					if (seh != null)
						cc.LearningSignalIn -= seh.EventHandler;
					learningSigInEVH.RemoveHandler(value);
				}
			}
		}

        public event System.EventHandler<SignalEventArgs> RCDetectorSignalIn
        {
            add
            {
                if (rcDetectorSigInEVH == null)
                    rcDetectorSigInEVH = new RemoteEventHandlerList();
                ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (SignalEventArgs)e), this));
                rcDetectorSigInEVH.AddHandler(value, seh);
                cc.RCDetectorSignalIn += seh.EventHandler;
            }
            remove
            {
                if (rcDetectorSigInEVH != null)
                {
                    ServerEventHandler seh = rcDetectorSigInEVH[value];
                    if (seh != null)
                        cc.RCDetectorSignalIn -= seh.EventHandler;
                    rcDetectorSigInEVH.RemoveHandler(value);
                }
            }
        }

        public DeviceInfo DeviceInformation
        {
            get
            {
                return cc.DeviceInformation;
            }
        }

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
                return cc.FirmwareVersion;
            }
        }

		public void Blink()
		{
			cc.Blink();
		}

        public void GetModulatedSignal(int timeout)
        {
            cc.GetModulatedSignal(timeout);
        }

        public void CancelSignalInput()
        {
            cc.CancelSignalInput();
        }

        public void OutputModulatedSignal(IRPacket outSig)
        {
            ((IObvaRo3)cc).OutputModulatedSignal(outSig);
        }

        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            ((IObvaRo3)cc).OutputModulatedSignal(outSig, cacheSignalData);
        }

        public double EndOfSignalTimeout
        {
            get
            {
                return cc.EndOfSignalTimeout;
            }
            set
            {
                cc.EndOfSignalTimeout = value;
            }
        }

        public int LengthMeasurementDelta
        {
            get
            {
                return cc.LengthMeasurementDelta;
            }
            set
            {
                cc.LengthMeasurementDelta = value;
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get
            {
                return cc.ModFreqPeriodsToMeasure;
            }
            set
            {
                cc.ModFreqPeriodsToMeasure = value;
            }
        }

        public double LengthToMilliSec(uint length)
        {
            return cc.LengthToMilliSec(length);
        }
        
        public uint MilliSecToLength(double millis)
        {
            return cc.MilliSecToLength(millis);
        }
        
        public ushort ModFreqToVal(double modFreq)
        {
            return cc.ModFreqToVal(modFreq);
        }

        public void Connect()
        {
            cc.Connect();
        }

        public void Disconnect()
        {
            cc.Disconnect();
        }

        public bool IsConnected
        {
            get
            {
                return cc.IsConnected;
            }
        }

        public ISignalDataMarshaller SignalDataMarshaller
        {
            get
            {
                return cc.SignalDataMarshaller;
            }
        }

        public void Dispose()
        {
            return;
        }
    }

    [ComVisible(false)]
    public class RemoteRR4Client : RemoteRR3Client, IObvaRo4
    {
        protected IObvaRo4 cd = null;
        protected RemoteEventHandlerList irOutputsChangedEVH = null;
        protected int noIROutputs = -1;

        public RemoteRR4Client(IObvaRo4 remoteRR4, LocationInfo initLocInfo)
            : base(remoteRR4, initLocInfo)
        {
            cd = remoteRR4;
        }

        public event System.EventHandler<IROutputChangedEventArgs> IROutputsChanged
        {
            add
            {
                if (irOutputsChangedEVH == null)
                    irOutputsChangedEVH = new RemoteEventHandlerList();
                ServerEventHandler seh = new ServerEventHandler(new ClientEventHandler((s, e) => value(s, (IROutputChangedEventArgs)e), this));
                irOutputsChangedEVH.AddHandler(value, seh);
                cd.IROutputsChanged += seh.EventHandler;
            }
            remove
            {
                if (irOutputsChangedEVH != null)
                {
                    ServerEventHandler seh = irOutputsChangedEVH[value];
                    if (seh != null)
                        cd.IROutputsChanged -= seh.EventHandler;
                    irOutputsChangedEVH.RemoveHandler(value);
                }
            }
        }

        public event EventHandler<ObvaRo4.StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

        public void LockRR4()
        {
            cd.LockRR4();
        }

        public void ReleaseRR4()
        {
            cd.ReleaseRR4();
        }

        public void Connect()
        {
            cd.Connect();
        }

        public void Disconnect()
        {
            cd.Disconnect();
        }

        public new bool IsConnected
        {
            get
            {
                return cd.IsConnected;
            }
        }
        
        public void EnableIROutput(int output, int power)
        {
            cd.EnableIROutput(output, power);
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
            cd.DisableIROutput(output);
        }

        public void SetAllIROutputsEnabled(bool onOff)
        {
            cd.SetAllIROutputsEnabled(onOff);
        }

        public OutputList EnabledIROutputs
        {
            get
            {
                return cd.EnabledIROutputs;
            }
            set
            {
                cd.EnabledIROutputs = value;
            }
        }

        public int NumIROutputs
        {
            get
            {
                if (noIROutputs == -1)
                    noIROutputs = cd.NumIROutputs;
                return noIROutputs;
            }
        }
    }

    [ComVisible(false)]
    public class RemoteRR4IIClient : RemoteRR4Client, IObvaRo4_II
    {
        protected IObvaRo4_II del = null;

        public RemoteRR4IIClient(IObvaRo4_II remoteRR4, LocationInfo initLocInfo)
            : base(remoteRR4, initLocInfo)
        {
            del = remoteRR4;
        }

        public void SetIROutput(int output, OutputPower pwr)
        {
            del.SetIROutput(output, pwr);
        }

        public OutputPower[] IROutputState
        {
            get 
            {
                return del.IROutputState;
            }
            set
            {
                del.IROutputState = value;
            }
        }
    }
}
