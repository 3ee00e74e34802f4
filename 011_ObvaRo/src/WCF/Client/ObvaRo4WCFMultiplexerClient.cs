/*
 * Client-side proxy to a remote multiplexer service over a duplex TCP channel, implementing the
 * same device interfaces as the service contract. Most members forward to Channel and, when the
 * call fails with a FaultException<ExceptionDetail>, throw the exception RemoteException returns
 * for it. Events come back through an ObvaRo4EventCallback hosted in the InstanceContext, and this
 * class re-raises them. Asynchronous outputs send a sequence number in place of the caller's state
 * and keep that state and callback in callbackDetails until a completion with the same number
 * arrives. GetRRMuxClientInstance builds a fully wired instance, and Dispose ends it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Diagnostics;
using System.Threading;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;

namespace ObvaRo.WCF.Client
{
    /// <summary>
    /// DuplexClientBase supplies Channel, InnerChannel, Close and Abort; implementing IWCFObvaRo4
    /// as well lets this proxy stand wherever that contract is expected.
    /// </summary>
    public class ObvaRo4WCFMultiplexerClient :  DuplexClientBase<IWCFObvaRo4>, IWCFObvaRo4
    {
        #region Public Interface

        /// <summary>
        /// Builds a ready client for the service at locInfo.URI. The order matters: Callback must
        /// be set before AddEventCallbacks, which subscribes to its events, and the context manager
        /// is configured before AddEventCallbacks makes the first service call through Channel.
        /// </summary>
        public static ObvaRo4WCFMultiplexerClient GetRRMuxClientInstance(ObvaRoWCFMuxLocationInfo locInfo)
        {
            EndpointAddress epa = new EndpointAddress(locInfo.URI);
            ObvaRo4EventCallback callback = new ObvaRo4EventCallback();
            // The InstanceContext hosts the callback object, so the service's calls on its
            // callback contract land in the ObvaRo4EventCallback methods.
            InstanceContext context = new InstanceContext(callback);

            // NetTcpContextBinding is a TCP binding that exchanges a context with the service,
            // which the IContextManager fetched below gives access to.
            ObvaRo4WCFMultiplexerClient rrMuxClient = new ObvaRo4WCFMultiplexerClient(context, new NetTcpContextBinding(), epa);
            rrMuxClient.Callback = callback;

            System.ServiceModel.Channels.IContextManager cm = rrMuxClient.InnerChannel.GetProperty<System.ServiceModel.Channels.IContextManager>();

            // The context manager comes from the inner channel and is handed over here before any
            // service operation runs.
            ObvaRoWCFClientHelper.SetClientContextInformation(cm);

            rrMuxClient.AddEventCallbacks();

            // Kept locally; reading LocationInformation makes no service call, unlike
            // RemoteRRLocationInformation.
            rrMuxClient.LocationInformation = (LocationInfo)locInfo;

            return rrMuxClient;
        }


        /// <summary>
        /// IDisposable interface member to dispose correctly of the local ObvaRoClient
        /// </summary>
        public void Dispose()
        {
            // Close down remote RR
            if (this.IsConnected)
                this.Disconnect();

            // Remove our callbacks

            this.Channel.RemoveEventCallbacks();

            // Close the duplex channel, or abort it if it cannot be closed cleanly
            try
            {
                // Close can throw CommunicationException on a faulted channel or TimeoutException
                // when shutdown takes too long; any other exception type propagates out of
                // Dispose.
                this.Close();
            }
            catch (CommunicationException)
            {
                this.Abort();
            }
            catch (TimeoutException)
            {
                this.Abort();
            }
        }

        /// <summary>
        /// Asks the service for its location on every read, whereas LocationInformation returns the
        /// value stored at creation.
        /// </summary>
        public LocationInfo RemoteRRLocationInformation
        {
            get
            {
                return this.Channel.LocationInformation;
            }
        }
        #endregion

        /// <summary>
        /// These constructors neither set Callback nor subscribe to it; only GetRRMuxClientInstance
        /// does both.
        /// </summary>
        public ObvaRo4WCFMultiplexerClient(InstanceContext callbackContext) : base(callbackContext)
        {
        }

        public ObvaRo4WCFMultiplexerClient(InstanceContext callbackContext, string endpointName) : 
            base(callbackContext, endpointName)
        {
        }

        public ObvaRo4WCFMultiplexerClient(InstanceContext callbackContext,  System.ServiceModel.Channels.Binding binding, EndpointAddress endpointAddress) :
            base(callbackContext, binding, endpointAddress)
        {
        }

        /// <summary>
        /// Last sequence number issued. Each async output increments it atomically, so the first
        /// call gets 1 and the next gets 2; Interlocked.Increment wraps from int.MaxValue to
        /// int.MinValue.
        /// </summary>
        protected int seqNumber;

        /// <summary>
        /// The callback object hosted in the InstanceContext; AddEventCallbacks and
        /// RemoveEventCallbacks attach to and detach from its events.
        /// </summary>
        private ObvaRo4EventCallback Callback { get; set; }


        /// <summary>
        /// Pairs the caller's own state with its completion delegate; CallbackAsyncOutputComplete
        /// restores both.
        /// </summary>
        protected struct CallbackDetails
        {
            public object State { get; set; }
            public ObvaRo.ObvaRo4.IROutputAsyncCallback AsyncCallback { get; set; }
        }

        /// <summary>
        /// Maps each sequence number to the caller's state and callback until the completion
        /// arrives. Every access locks the dictionary, as completions come on a WCF thread.
        /// </summary>
        protected Dictionary<int, CallbackDetails> callbackDetails = new Dictionary<int, CallbackDetails>();

        /// <summary>
        /// Re-raises the callback's untyped event as the typed LearningSignalIn. The cast holds
        /// because OnLearningSignalIn passes its SignalEventArgs through unchanged. The sender is
        /// the ObvaRo4EventCallback instance, not this client.
        /// </summary>
        private void CallbackLearningSignalIn(object sender, EventArgs e)
        {
            if (LearningSignalIn != null)
                LearningSignalIn(sender, (SignalEventArgs)e);
        }

        /// <summary>
        /// Same re-raise for output changes; the cast relies on OnIROutputsChanged passing its
        /// IROutputChangedEventArgs through unchanged.
        /// </summary>
        private void CallbackIROutputsChanged(object sender, EventArgs e)
        {
            if (IROutputsChanged != null)
                IROutputsChanged(sender, (IROutputChangedEventArgs)e);
        }

        /// <summary>
        /// Completes an async output. State holds the sequence number sent by OutputIRPacketAsync,
        /// and the matching entry is taken out under the lock, so each entry is delivered at most
        /// once. Example: a call with state "A" got sequence 7; the completion arrives with State
        /// 7, entry 7 is removed, and the callback sees State "A".
        /// </summary>
        private void CallbackAsyncOutputComplete(IROutputAsyncResult asyncResult)
        {
            int sequenceNumber = (int)asyncResult.State;
            CallbackDetails cbd;
            lock (callbackDetails)
            {
                if (!callbackDetails.ContainsKey(sequenceNumber))
                {
                    // An unknown number, for instance a second completion for the same sequence,
                    // is traced at error level and dropped.
                    Trace.WriteLineIf(RRTrace.rrMuxTraceSwitch.TraceError, "Error (CallbackAsyncOutputComplete) - no call back details for sequence number " + sequenceNumber);
                    return;
                }
                cbd = callbackDetails[sequenceNumber];
                callbackDetails.Remove(sequenceNumber);
            }
            // The caller's callback runs outside the lock, so a slow callback does not hold up
            // threads adding or completing other outputs. With a null callback the entry is still
            // removed and nothing else happens.
            if (cbd.AsyncCallback != null)
            {
                asyncResult.State = cbd.State;
                cbd.AsyncCallback(asyncResult);
            }
        }

        /// <summary>
        /// Subscribes to the local callback events first, then registers with the service through
        /// Channel.AddEventCallbacks.
        /// </summary>
        public void AddEventCallbacks()
        {
            try
            {
                this.Callback.LearningSignalIn += new EventHandler(CallbackLearningSignalIn);
                this.Callback.IROutputsChanged += new EventHandler(CallbackIROutputsChanged);
                this.Callback.IROutputAsyncCallback += new ObvaRo4EventCallback.RemoteAsyncCallback(CallbackAsyncOutputComplete);

                this.Channel.AddEventCallbacks();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                // The caller gets the exception RemoteException returns for the fault instead of a
                // WCF FaultException; most members below repeat this pattern.
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Mirrors AddEventCallbacks. Removing a newly created delegate works because delegate
        /// removal matches on target and method, not on the delegate reference.
        /// </summary>
        public void RemoveEventCallbacks()
        {
            try
            {
                this.Callback.LearningSignalIn -= new EventHandler(CallbackLearningSignalIn);
                this.Callback.IROutputsChanged -= new EventHandler(CallbackIROutputsChanged);
                this.Callback.IROutputAsyncCallback -= new ObvaRo4EventCallback.RemoteAsyncCallback(CallbackAsyncOutputComplete);

                this.Channel.RemoveEventCallbacks();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }
        

        public bool ReservePorts(int[] ports)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void ReleasePorts(int[] ports)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public int[] AvailablePorts()
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// The service gets sn in place of the caller's state, together with a null callback; the
        /// caller's pair waits in callbackDetails until OnIROutputAsyncCallback brings sn back. The
        /// entry is added before the remote call, so a completion that arrives quickly still finds
        /// it.
        /// </summary>
        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, object state, IROutputAsyncCallback asyncCallback)
        {
            try
            {
                int sn = Interlocked.Increment(ref seqNumber);
                lock (callbackDetails)
                {
                    // Dictionary.Add throws on a repeated key; numbers from Interlocked.Increment
                    // do not repeat until the counter has wrapped all the way round.
                    callbackDetails.Add(sn, new CallbackDetails() { State = state, AsyncCallback = asyncCallback });
                }
                ((IObvaRo4_III)this.Channel).OutputIRPacketAsync(irPacket, outputs, sn, null);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Same flow as the overload above, with postSignalDelay passed to the service unchanged.
        /// </summary>
        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, IROutputAsyncCallback asyncCallback)
        {
            try
            {
                int sn = Interlocked.Increment(ref seqNumber);
                lock (callbackDetails)
                {
                    callbackDetails.Add(sn, new CallbackDetails() { State = state, AsyncCallback = asyncCallback });
                }
                ((IObvaRo4_III)this.Channel).OutputIRPacketAsync(irPacket, outputs, postSignalDelay, sn, null);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public AsyncOutputManager AsyncOutputManager
        {
            // Each read evaluates Channel.AsyncOutputManager inside ObvaRoWCFClientHelper.Call
            // instead of in an explicit FaultException handler.
            get { return ObvaRoWCFClientHelper.Call(() => Channel.AsyncOutputManager); }
        }

        public ObvaRo4.StreamIO.IP.NetworkInfo NetworkInfo
        {
            get { return ObvaRoWCFClientHelper.Call(() => Channel.NetworkInfo); }
            // The setter also goes through the helper; the lambda assigns value to the
            // service-side property.
            set { ObvaRoWCFClientHelper.Call(() => Channel.NetworkInfo = value); }
        }

        public void ResetDevice(bool factory)
        {
            // factory is forwarded as given; the client keeps no state about the reset.
            ObvaRoWCFClientHelper.Call(() => Channel.ResetDevice(factory));
        }

        public void StartContinuousIrOutput(IRPacket irPacket, OutputList outputs)
        {
            ObvaRoWCFClientHelper.Call(() => Channel.StartContinuousIrOutput(irPacket, outputs));
        }

        /// <summary>
        /// Two overloads stop either a set of outputs or a single output; both forward their
        /// argument unchanged.
        /// </summary>
        public void StopContinuousIrOutput(int[] outputs)
        {
            ObvaRoWCFClientHelper.Call(() => Channel.StopContinuousIrOutput(outputs));
        }

        public void StopContinuousIrOutput(int output)
        {
            ObvaRoWCFClientHelper.Call(() => Channel.StopContinuousIrOutput(output));
        }

        #region IObvaRo4_II Members

        public void ResetIRMicro()
        {
            try
            {
                // As on the service: no device interface resets the IR micro on its own.
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Sets the power of a single output; IROutputState below exchanges the whole OutputPower
        /// array instead.
        /// </summary>
        public void SetIROutput(int output, ObvaRo.ObvaRo4.OutputPower pwr)
        {
            try
            {
                this.Channel.SetIROutput(output, pwr);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// The getter returns the array the service sends, and the setter sends the whole array in
        /// one call.
        /// </summary>
        public ObvaRo.ObvaRo4.OutputPower[] IROutputState
        {
            get
            {
                try
                {
                    return this.Channel.IROutputState;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.IROutputState = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public event EventHandler<IROutputChangedEventArgs> IROutputsChanged;
        public event EventHandler<ObvaRo4.StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

        /// <summary>
        /// LockRR4 and ReleaseRR4 forward to the service with no local bookkeeping, so matching
        /// each lock with a release is up to the caller.
        /// </summary>
        public void LockRR4()
        {
            try
            {
                this.Channel.LockRR4();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void ReleaseRR4()
        {
            try
            {
                this.Channel.ReleaseRR4();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        #endregion

        #region IObvaRo4_I Members

        /// <summary>
        /// Connect and Disconnect are service operations; the WCF channel's own lifetime ends
        /// separately, in Close or Abort within Dispose.
        /// </summary>
        public void Connect()
        {
            try
            {
                this.Channel.Connect();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void Disconnect()
        {
            try
            {
                this.Channel.Disconnect();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Dispose reads this, so disposing makes a service call here before it calls Disconnect.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                try
                {
                    return this.Channel.IsConnected;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// power is passed as an int here, whereas SetIROutput takes an OutputPower value.
        /// </summary>
        public void EnableIROutput(int output, int power)
        {
            try
            {
                this.Channel.EnableIROutput(output, power);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void DisableIROutput(int output)
        {
            try
            {
                this.Channel.DisableIROutput(output);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public bool HighPowerOutput
        {
            get
            {
                try
                {
                    // As on the service: no device interface has a high-power switch any more.
                    throw new NotImplementedException();
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    throw new NotImplementedException();
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// Switches every output with one call; EnabledIROutputs below reads or replaces the
        /// enabled set as an OutputList.
        /// </summary>
        public void SetAllIROutputsEnabled(bool onOff)
        {
            try
            {
                this.Channel.SetAllIROutputsEnabled(onOff);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// The OutputList is exchanged whole on each get and set; the client keeps no copy.
        /// </summary>
        public OutputList EnabledIROutputs
        {
            get
            {
                try
                {
                    return this.Channel.EnabledIROutputs;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.EnabledIROutputs = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// Read-only on this interface; the count comes from the service on every read.
        /// </summary>
        public int NumIROutputs
        {
            get
            {
                try
                {
                    return this.Channel.NumIROutputs;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// MaxNumLengths, SignalMemorySize and MinPauseSize live on the service. Each get and set
        /// is a separate call, and a fault surfaces at that call.
        /// </summary>
        public int MaxNumLengths
        {
            get
            {
                try
                {
                    return this.Channel.MaxNumLengths;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.MaxNumLengths = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public int SignalMemorySize
        {
            get
            {
                try
                {
                    return this.Channel.SignalMemorySize;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.SignalMemorySize = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// A double setting, forwarded like the int settings above.
        /// </summary>
        public double MinPauseSize
        {
            get
            {
                try
                {
                    return this.Channel.MinPauseSize;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.MinPauseSize = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        #region IObvaRo3NS.IObvaRo Members

        /// <summary>
        /// Request IrDa packet from IR device
        /// </summary>
        /// <param name="timeout">Time measured in milliseconds. -1 means wait forever</param>
        public void GetIrDaPacket(int timeout)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Asynchronously transmit an IrDa packet
        /// </summary>
        /// <param name="outSig">IrDa packet to transmit</param>
        public void OutputIrDaPacket(IrDaPacket outSig)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Synchronously transmit a Flash-code signal
        /// </summary>
        /// <param name="outSig">Flash-code signal to transmit</param>
        public void OutputFlashCodeSignal(FlashCodeSignal outSig)
        {
            try
            {
                // As on the service: no device interface outputs flash-code signals.
                throw new NotImplementedException();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }


        public void GetKeyboardModulatedSignal(int timeout)
        {
            try
            {
                // timeout is forwarded unchanged and the method returns nothing to the caller.
                this.Channel.GetKeyboardModulatedSignal(timeout);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// RCDetectorEnabled, RCInputOneShot and HiSpeedMode are service-side flags; each read and
        /// each write is one forwarded call.
        /// </summary>
        public bool RCDetectorEnabled
        {
            get
            {
                try
                {
                    return this.Channel.RCDetectorEnabled;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.RCDetectorEnabled = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public bool RCInputOneShot
        {
            get
            {
                try
                {
                    return this.Channel.RCInputOneShot;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.RCInputOneShot = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public bool HiSpeedMode
        {
            get
            {
                try
                {
                    return this.Channel.HiSpeedMode;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.HiSpeedMode = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public void ClearRCSignalInQueue()
        {
            try
            {
                // Only the service-side queue is cleared; this client holds no queue of its own.
                this.Channel.ClearRCSignalInQueue();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// Start outputting a carrier signal without any data
        /// </summary>
        /// <param name="carrierFreq">Size of carrier frequency to use, in Hertz</param>
        /// <param name="dutyCycle">Duty Cycle to use, as a proportion. E.g. 0.5 = 50%</param>
        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            try
            {
                // carrierFreq and dutyCycle reach the service as given, with no range check here;
                // StopTestSignal below is the separate call that stops it.
                this.Channel.StartTestSignal(carrierFreq, dutyCycle);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }


        /// <summary>
        /// Stop outputting a test signal
        /// </summary>
        public void StopTestSignal()
        {
            try
            {
                this.Channel.StopTestSignal();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }


        /// <summary>
        /// Event triggered when the RR detects a signal using its normal mode RC detector
        /// </summary>
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        #endregion

        public event EventHandler<SignalEventArgs> LearningSignalIn;

        public ISignalDataMarshaller SignalDataMarshaller
        {
            // Fetched through the helper on each read, like AsyncOutputManager.
            get { return ObvaRoWCFClientHelper.Call(() => Channel.SignalDataMarshaller); }
        }

        public DeviceInfo DeviceInformation
        {
            get
            {
                try
                {
                    // Comes from the service on every read; nothing is cached here.
                    return this.Channel.DeviceInformation;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// Set by GetRRMuxClientInstance from the location used to connect; reading it makes no
        /// service call.
        /// </summary>
        public LocationInfo LocationInformation
        {
            get;
            set;
        }

        public string FirmwareVersion
        {
            get
            {
                try
                {
                    // The firmware version string is fetched from the service on each read.
                    return this.Channel.FirmwareVersion;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public void Blink()
        {
            try
            {
                this.Channel.Blink();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }
        #endregion
        #region IObvaRo3NS.IObvaRo Members


        public void GetModulatedSignal(int timeout)
        {
            try
            {
                // timeout is forwarded unchanged; CancelSignalInput below is a separate forwarded
                // call.
                this.Channel.GetModulatedSignal(timeout);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void CancelSignalInput()
        {
            try
            {
                this.Channel.CancelSignalInput();
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// The cast to IObvaRo3 selects that interface's OutputModulatedSignal on the channel
        /// proxy; the overload below does the same with cacheSignalData.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig)
        {
            try
            {
                ((IObvaRo3)this.Channel).OutputModulatedSignal(outSig);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            try
            {
                ((IObvaRo3)this.Channel).OutputModulatedSignal(outSig, cacheSignalData);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        /// <summary>
        /// EndOfSignalTimeout, LengthMeasurementDelta and ModFreqPeriodsToMeasure are measurement
        /// settings held by the service; each get and set forwards one call.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                try
                {
                    return this.Channel.EndOfSignalTimeout;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.EndOfSignalTimeout = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public int LengthMeasurementDelta
        {
            get
            {
                try
                {
                    return this.Channel.LengthMeasurementDelta;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.LengthMeasurementDelta = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get
            {
                try
                {
                    return this.Channel.ModFreqPeriodsToMeasure;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
            set
            {
                try
                {
                    this.Channel.ModFreqPeriodsToMeasure = value;
                }
                catch (FaultException<ExceptionDetail> e)
                {
                    throw e.RemoteException();
                }
            }
        }

        /// <summary>
        /// LengthToMilliSec, MilliSecToLength and ModFreqToVal are computed by the service, so even
        /// these conversions cost a call each and can throw the exception RemoteException returns.
        /// </summary>
        public double LengthToMilliSec(uint length)
        {
            try
            {
                return this.Channel.LengthToMilliSec(length);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public uint MilliSecToLength(double millis)
        {
            try
            {
                return this.Channel.MilliSecToLength(millis);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        public ushort ModFreqToVal(double modFreq)
        {
            try
            {
                return this.Channel.ModFreqToVal(modFreq);
            }
            catch (FaultException<ExceptionDetail> e)
            {
                throw e.RemoteException();
            }
        }

        #endregion
    }
}
