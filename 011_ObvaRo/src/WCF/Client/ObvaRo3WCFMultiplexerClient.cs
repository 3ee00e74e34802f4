/*
 * Client-side proxy that forwards each IObvaRo3 property and method over a WCF duplex channel to a
 * remote multiplexer service. GetRRMuxClientInstance builds the proxy on a NetTcpContextBinding,
 * puts an ObvaRo3EventCallback into the InstanceContext, hands the channel's context manager to
 * ObvaRoWCFClientHelper, and then registers for service events. Signals that the service pushes
 * back arrive on that callback object and are raised again through this class's own
 * LearningSignalIn and RCDetectorSignalIn events, so consumers subscribe to the proxy and never to
 * the callback. LocationInformation is held locally, while RemoteRRLocationInformation asks the
 * service each time.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.WCF.Client
{
    /// <summary>
    /// WCF duplex proxy for an IWCFObvaRo3 service; every call goes to the remote channel and a
    /// FaultException carrying ExceptionDetail is rethrown as the exception returned by
    /// RemoteException().
    /// </summary>
    public class ObvaRo3WCFMultiplexerClient : DuplexClientBase<IWCFObvaRo3>, IWCFObvaRo3
    {
        /// <summary>
        /// The order is required: Callback has to be assigned before AddEventCallbacks, because
        /// that method subscribes to Callback's events. The context manager is taken from
        /// InnerChannel and passed to the helper before AddEventCallbacks sends the first operation
        /// over the channel.
        /// </summary>
        public static ObvaRo3WCFMultiplexerClient GetRRMuxClientInstance(ObvaRoWCFMuxLocationInfo locInfo){
            EndpointAddress theEndPoint = new EndpointAddress(locInfo.URI);
            // The same callback object goes into the InstanceContext and into the Callback
            // property, so events delivered by the service and the local relay handlers meet on
            // one instance.
            ObvaRo3EventCallback callback = new ObvaRo3EventCallback();
            InstanceContext context = new InstanceContext(callback);
            NetTcpContextBinding bind = new NetTcpContextBinding();
            ObvaRo3WCFMultiplexerClient theClient = new ObvaRo3WCFMultiplexerClient(context, bind, theEndPoint);
            // The explicit cast requires locInfo's runtime type to also be a LocationInfo; any
            // other ObvaRoWCFMuxLocationInfo implementation throws InvalidCastException here,
            // before events are registered.
            theClient.LocationInformation = (LocationInfo)locInfo;
            theClient.Callback = callback;
            IContextManager ctxtMgr = theClient.InnerChannel.GetProperty<IContextManager>();
            ObvaRoWCFClientHelper.SetClientContextInformation(ctxtMgr);
            theClient.AddEventCallbacks();
            return theClient;
        }
		
		/// <summary>
		/// These constructors only create the proxy and leave Callback and LocationInformation
		/// unset; GetRRMuxClientInstance is the one path that fills both and registers for events.
		/// </summary>
		public ObvaRo3WCFMultiplexerClient(InstanceContext callbackContext)
            : base(callbackContext)
        {
        }

        public ObvaRo3WCFMultiplexerClient(InstanceContext callbackContext,
            string endpointName)
            : base(callbackContext, endpointName)
        {
        }

        public ObvaRo3WCFMultiplexerClient(InstanceContext callbackContext,
            Binding binding, EndpointAddress endpointAddress)
            : base(callbackContext, binding, endpointAddress)
        {
        }

        /// <summary>
        /// Unregisters the service-side callbacks, then closes the channel (aborting it if it
        /// cannot close cleanly); local handlers stay attached.
        /// </summary>
        public void Dispose()
        {
            // This is itself a call over the channel, so it must come before Close. It sits
            // outside the try, so an exception from it skips both Close and Abort and leaves the
            // channel open.
            Channel.RemoveEventCallbacks();
            try
            {
                this.Close();
            }
            catch (CommunicationException)
            {
                // Abort tears the channel down without the closing handshake, so the proxy still
                // ends up closed after a failed Close.
                this.Abort();
            }
            catch (TimeoutException)
            {
                this.Abort();
            }
        }

        /// <summary>
        /// Asked from the service on every read, unlike LocationInformation, which is only the
        /// value stored on this proxy.
        /// </summary>
        public LocationInfo RemoteRRLocationInformation
        {
            get
            {
                return Channel.LocationInformation;
            }
        }

        /// <summary>
        /// Assigned only by GetRRMuxClientInstance; its events are the single route by which
        /// service notifications reach this proxy.
        /// </summary>
        private ObvaRo3EventCallback Callback
        {
            get;
            set;
        }

        /// <summary>
        /// Relays a callback event to this proxy's subscribers; with no subscribers the signal is
        /// dropped. The cast throws InvalidCastException if the callback passes EventArgs that are
        /// not SignalEventArgs.
        /// </summary>
        private void CallbackLearningSignalIn(object sender, EventArgs e)
        {
            if (LearningSignalIn != null)
            {
                LearningSignalIn(sender, (SignalEventArgs)e);
            }
        }

        /// <summary>
        /// Same relay as CallbackLearningSignalIn, for signals from the remote-control detector.
        /// </summary>
        private void CallbackRCDetectorSignalIn(object sender, EventArgs e)
        {
            if (RCDetectorSignalIn != null)
            {
                RCDetectorSignalIn(sender, (SignalEventArgs)e);
            }
        }

        /// <summary>
        /// Local relays are subscribed first, and only then does the service start sending events.
        /// If the service call faults, the local subscriptions stay in place. Calling this twice
        /// subscribes each relay twice, so every incoming signal would then be raised twice on this
        /// proxy.
        /// </summary>
        public void AddEventCallbacks()
        {
            try
            {
                Callback.LearningSignalIn += new EventHandler(CallbackLearningSignalIn);
                Callback.RCDetectorSignalIn += new EventHandler(CallbackRCDetectorSignalIn);
                Channel.AddEventCallbacks();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// A new delegate for the same method and target removes one matching subscription, because
        /// delegates compare by method and target. Removing when nothing is subscribed does nothing
        /// locally, but the service call is still made.
        /// </summary>
        public void RemoveEventCallbacks()
        {
            try
            {
                Callback.LearningSignalIn -= new EventHandler(CallbackLearningSignalIn);
                Callback.RCDetectorSignalIn -= new EventHandler(CallbackRCDetectorSignalIn);
                Channel.RemoveEventCallbacks();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        #region IObvaRo3 Members

        /// <summary>
        /// Properties in this region read or write the value held by the remote service; each get
        /// or set is a separate round trip, so reading a value twice can give different results if
        /// another client changed it in between.
        /// </summary>
        public int MaxNumLengths
        {
            get
            {
                try
                {
                    return Channel.MaxNumLengths;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.MaxNumLengths = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public int SignalMemorySize
        {
            get
            {
                try
                {
                    return Channel.SignalMemorySize;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.SignalMemorySize = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public double MinPauseSize
        {
            get
            {
                try
                {
                    return Channel.MinPauseSize;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.MinPauseSize = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public void GetIrDaPacket(int timeout)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public void OutputIrDaPacket(IrDaPacket outSig)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public void OutputFlashCodeSignal(FlashCodeSignal outSig)
        {
            try
            {
                // As on the service: no device interface outputs flash-code signals.
                throw new NotImplementedException();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// The void return means no captured signal comes back from this call; on this proxy,
        /// LearningSignalIn and RCDetectorSignalIn are the only incoming signal paths.
        /// </summary>
        public void GetKeyboardModulatedSignal(int timeout)
        {
            try
            {
                Channel.GetKeyboardModulatedSignal(timeout);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        #endregion

        #region IObvaRo2 Members

        /// <summary>
        /// Like the other settings, this is read and written on the service; the client keeps no
        /// cached copy.
        /// </summary>
        public bool RCDetectorEnabled
        {
            get
            {
                try
                {
                    return Channel.RCDetectorEnabled;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.RCDetectorEnabled = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public bool RCInputOneShot
        {
            get
            {
                try
                {
                    return Channel.RCInputOneShot;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.RCInputOneShot = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public bool HiSpeedMode
        {
            get
            {
                try
                {
                    return Channel.HiSpeedMode;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.HiSpeedMode = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        /// <summary>
        /// Forwarded as is; the queue lives on the service side, so clearing it affects what the
        /// service delivers, not any buffer on this proxy.
        /// </summary>
        public void ClearRCSignalInQueue()
        {
            try
            {
                Channel.ClearRCSignalInQueue();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// carrierFreq and dutyCycle reach the service unchecked; any range rule on them is applied
        /// remotely and surfaces here as the rethrown remote exception.
        /// </summary>
        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            try
            {
                Channel.StartTestSignal(carrierFreq, dutyCycle);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public void StopTestSignal()
        {
            try
            {
                Channel.StopTestSignal();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// Raised only through the relay handlers subscribed by AddEventCallbacks, never directly
        /// by service calls made on this proxy.
        /// </summary>
        public event EventHandler<SignalEventArgs> LearningSignalIn;

        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        /// <summary>
        /// Connect, Disconnect, IsConnected and SignalDataMarshaller go through
        /// ObvaRoWCFClientHelper.Call rather than the inline try and catch used by the other
        /// members.
        /// </summary>
        public void Connect()
        {
            ObvaRoWCFClientHelper.Call(Channel.Connect);
        }

        public void Disconnect()
        {
            ObvaRoWCFClientHelper.Call(Channel.Disconnect);
        }

        public bool IsConnected
        {
            get { return ObvaRoWCFClientHelper.Call(() => Channel.IsConnected); }
        }

        public ISignalDataMarshaller SignalDataMarshaller
        {
            get { return ObvaRoWCFClientHelper.Call(() => Channel.SignalDataMarshaller); }
        }

        /// <summary>
        /// A fresh round trip on every read; callers that need the value repeatedly should keep it.
        /// </summary>
        public DeviceInfo DeviceInformation
        {
            get
            {
                try
                {
                    return Channel.DeviceInformation;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        /// <summary>
        /// Stored only on the client and never sent to the service; GetRRMuxClientInstance fills it
        /// from the location the proxy was opened with.
        /// </summary>
        public LocationInfo LocationInformation { get; set; }

        #endregion

        #region IObvaRo Members

        public string FirmwareVersion
        {
            get
            {
                try
                {
                    return Channel.FirmwareVersion;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public void Blink()
        {
            try
            {
                Channel.Blink();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// Returns nothing; any signal captured after this request reaches the client only as a
        /// callback event relayed through this proxy.
        /// </summary>
        public void GetModulatedSignal(int timeout)
        {
            try
            {
                Channel.GetModulatedSignal(timeout);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public void CancelSignalInput()
        {
            try
            {
                Channel.CancelSignalInput();
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        /// <summary>
        /// The cast selects the IObvaRo overload explicitly on the channel.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig)
        {
            try
            {
                ((IObvaRo3)Channel).OutputModulatedSignal(outSig);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            try
            {
                ((IObvaRo3)Channel).OutputModulatedSignal(outSig, cacheSignalData);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        #endregion

        #region IRawSignalReaderWriter Members

        /// <summary>
        /// The timing values in this region pass unchanged to the service, and the client performs
        /// no range check on them.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                try
                {
                    return Channel.EndOfSignalTimeout;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.EndOfSignalTimeout = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public int LengthMeasurementDelta
        {
            get
            {
                try
                {
                    return Channel.LengthMeasurementDelta;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.LengthMeasurementDelta = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get
            {
                try
                {
                    return Channel.ModFreqPeriodsToMeasure;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
            set
            {
                try
                {
                    Channel.ModFreqPeriodsToMeasure = value;
                }
                catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
                {
                    throw exc.RemoteException();
                }
            }
        }

        /// <summary>
        /// Each conversion is a round trip to the service, because this class holds none of the
        /// device's timing values and computes nothing locally.
        /// </summary>
        public double LengthToMilliSec(uint length)
        {
            try
            {
                return Channel.LengthToMilliSec(length);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public uint MilliSecToLength(double millis)
        {
            try
            {
                return Channel.MilliSecToLength(millis);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        public ushort ModFreqToVal(double modFreq)
        {
            try
            {
                return Channel.ModFreqToVal(modFreq);
            }
            catch (System.ServiceModel.FaultException<ExceptionDetail> exc)
            {
                throw exc.RemoteException();
            }
        }

        #endregion
    }
}
