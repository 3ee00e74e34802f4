/*
 * Puts one IObvaRo3 device object behind a WCF service contract and passes most operations and
 * properties straight through to it. Calls can be traced under the "RR_MUX" category, and device
 * exceptions come back to the client as FaultException<ExceptionDetail>. Trace lines start with
 * CallContext, which names the calling session and, when the incoming message carries a context
 * property, the client's user, machine, process and thread. Device events reach a client over a
 * duplex callback. AddEventCallbacks attaches handlers to the device and stores the caller's
 * callback channel; the handlers pass signal events on to that channel; RemoveEventCallbacks
 * detaches the handlers and clears the channel.
 */
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace ObvaRo.WCF.Server
{
    /// <summary>
    /// IncludeExceptionDetailInFaults makes WCF return exception details for exceptions that are
    /// not caught in this class, such as those raised after a member has returned. The members here
    /// already build their own FaultException&lt;ExceptionDetail&gt;, so this setting does not
    /// change the faults they throw.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class ObvaRo3WCFService : IWCFObvaRo3
    {
        /// <summary>
        /// The single device that every forwarding member calls. Apart from the callback channel,
        /// this class keeps no device state of its own, so each read goes to the device.
        /// </summary>
        private readonly IObvaRo3 obvaRo3;

        /// <summary>
        /// The duplex channel of the client that last called AddEventCallbacks on this instance. It
        /// is null before that call and after RemoveEventCallbacks, and the event handlers treat
        /// null as "no listener".
        /// </summary>
        protected IObvaRo3Events callback;
        protected IDictionary<string, IObvaRo3Events> callbacks = new Dictionary<string, IObvaRo3Events>();


        /// <summary>
        /// The device is supplied from outside and kept for the life of the service object; nothing
        /// here connects to it, so a client must call Connect before using it.
        /// </summary>
        public ObvaRo3WCFService(IObvaRo3 obvaRo3)
        {
            this.obvaRo3 = obvaRo3;
        }
        /// <summary>
        /// Builds the prefix for trace lines. With a context property the result has the form
        /// user@machine:pid-thread followed by the session id, for example "u@m:1234-5
        /// &lt;session&gt;". Without the property it is just the session id, and outside a WCF
        /// operation it is the word "Callback".
        /// </summary>
        protected string CallContext
        {
            get
            {
                // OperationContext.Current is only set on a thread that is serving a WCF request.
                // The device event handlers run on the device's own thread, so trace lines written
                // there show "Callback".
                if (OperationContext.Current != null)
                {
                    string eventChannelID = OperationContext.Current.SessionId;
                    // The as cast yields null when the message has no ContextMessageProperty of
                    // this type. The code then falls back to the bare session id rather than
                    // reading the client fields.
                    ContextMessageProperty ctx = OperationContext.Current.IncomingMessageProperties[ContextMessageProperty.Name] as ContextMessageProperty;
                    if (ctx != null)
                    {
                        // These four keys are read from the context that the client attached to
                        // its message; the values are put into the trace text unchanged.
                        string clientMachine = ctx.Context["ClientMachine"];
                        string clientUser = ctx.Context["ClientUser"];
                        string clientPID = ctx.Context["ClientPID"];
                        string clientThread = ctx.Context["ClientThread"];
                        return $"{clientUser}@{clientMachine}:{clientPID}-{clientThread} {eventChannelID}";
                    }
                    else return eventChannelID;
                }
                else return "Callback";
            }
        }

        /// <summary>
        /// Gets the operation name from the call stack. Frame 0 is MethodTrace itself and frame 1
        /// is its caller. When it is called from a property, the name is the accessor name, so the
        /// DeviceInformation getter logs "get_DeviceInformation".
        /// </summary>
        protected void MethodTrace()
        {
            Trace.WriteLine($"{CallContext}: {new StackTrace().GetFrame(1).GetMethod().Name}", "RR_MUX");
        }

        /// <summary>
        /// Same as the overload above but appends the value in parentheses. Getters pass the value
        /// they just read; setters and methods pass their argument.
        /// </summary>
        protected void MethodTrace(string value)
        {
            Trace.WriteLine($"{CallContext}: {new StackTrace().GetFrame(1).GetMethod().Name} ({value})", "RR_MUX");
        }

        /// <summary>
        /// Writes the message and then the stack trace as two separate lines, and only when the
        /// switch allows errors. Callers still rethrow afterwards, so this only records the
        /// exception and never handles it.
        /// </summary>
        protected void ExceptionTrace(Exception ex)
        {
            if (RRTrace.rrMuxTraceSwitch.TraceError)
            {
                Trace.WriteLine($"{CallContext}: Server exception: '{ex.Message}'", "RR_MUX");
                Trace.WriteLine(ex.StackTrace, "RR_MUX");
            }
        }

        /// <summary>
        /// Calls the device the way every member here does: traced, with device errors sent back as
        /// FaultException&lt;ExceptionDetail&gt;.
        /// </summary>
        protected T Forward<T>(Func<T> call, string value = null, [CallerMemberName] string member = null)
        {
            // Connect, Disconnect, IsConnected and SignalDataMarshaller use this helper; the other
            // members repeat the same try/trace/fault steps inline.
            try
            {
                // Traces before the call, so it shows the request and not the result.
                // CallerMemberName gives the property name itself ("IsConnected"), not
                // "get_IsConnected" as MethodTrace would. With value left null the line ends in
                // "()", because interpolating null gives an empty string.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    Trace.WriteLine($"{CallContext}: {member} ({value})", "RR_MUX");
                // The call runs inside the try, so an exception from the device, or from the
                // lambda reading a property, goes through the catch below.
                return call();
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                // The fault reason is the original message, and ExceptionDetail carries the
                // exception's type, message and stack trace to the client. The original exception
                // object does not cross the service boundary.
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Lets void operations reuse the generic path. The caller's member name is passed through
        /// explicitly, so the trace names the operation and not this overload.
        /// </summary>
        protected void Forward(Action call, string value = null, [CallerMemberName] string member = null)
        {
            // The true returned here is a throwaway value that lets an Action fit Func<T>, and it
            // is discarded. Exceptions still go through the single catch in Forward<T>, so they
            // are traced and wrapped once.
            Forward(() => { call(); return true; }, value, member);
        }

        /// <summary>
        /// Runs when the device raises LearningSignalIn and passes the arguments on to the client's
        /// OnLearningSignalIn. With no client registered the event is dropped.
        /// </summary>
        protected void PhysicalRR3LearningSignalIn(object sender, EventArgs e)
        {
            if (callback == null)
                return;
            // Only SignalEventArgs can be sent to the callback contract; an event raised with any
            // other EventArgs is ignored silently.
            if (e is SignalEventArgs)
                callback.OnLearningSignalIn((SignalEventArgs)e);
        }

        /// <summary>
        /// The same forwarding as the learning-signal handler, for RC detector events, which are
        /// sent to OnRCDetectorSignalIn.
        /// </summary>
        protected void PhysicalRR3RCDetectorSignalIn(object sender, EventArgs e)
        {
            if (callback == null)
                return;
            if (e is SignalEventArgs)
                callback.OnRCDetectorSignalIn((SignalEventArgs)e);
        }

        public void Dispose()
        {
        }

        #region IObvaRo3 Members

        /// <summary>
        /// Must be called as a service operation over a duplex binding, because it reads the
        /// callback channel from the current OperationContext. If that fails after the handlers are
        /// attached, the handlers stay attached, and with callback still null they drop events.
        /// </summary>
        public void AddEventCallbacks()
        {
            try
            {
                // The handlers are attached before the callback channel is read. An event that
                // fires in between finds callback null and is dropped by the null check in the
                // handlers. Each handler is detached first, so calling this twice still leaves a
                // single copy attached.
                obvaRo3.LearningSignalIn -= PhysicalRR3LearningSignalIn;
                obvaRo3.LearningSignalIn += PhysicalRR3LearningSignalIn;
                obvaRo3.RCDetectorSignalIn -= PhysicalRR3RCDetectorSignalIn;
                obvaRo3.RCDetectorSignalIn += PhysicalRR3RCDetectorSignalIn;
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                // Stores the channel of the client making this call. This is a single field, so a
                // later AddEventCallbacks on the same instance replaces it and events then go to
                // that client.
                callback = OperationContext.Current.GetCallbackChannel<IObvaRo3Events>();
            }
            catch (Exception ex)
            {
                // Any failure here, including a missing OperationContext, is traced and sent back
                // as a fault like the device errors elsewhere.
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        /// <summary>
        /// Stops forwarding device events for this instance. It only detaches handlers and clears
        /// the field; it does not close the client's callback channel.
        /// </summary>
        public void RemoveEventCallbacks()
        {
            try
            {
                // Detaching a handler that was never attached does nothing in .NET, so this is
                // harmless before AddEventCallbacks. After a repeated add, one call here detaches
                // the single attached copy of each handler.
                obvaRo3.LearningSignalIn -= PhysicalRR3LearningSignalIn;
                obvaRo3.RCDetectorSignalIn -= PhysicalRR3RCDetectorSignalIn;
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                // Cleared after the handlers are detached. An event already running may still see
                // the old value, but events raised later will not call the handlers.
                callback = null;
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public event EventHandler<SignalEventArgs> LearningSignalIn;
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        public void Connect()
        {
            // Passes the method group, so the trace line reads "Connect ()" and any connection
            // error reaches the client as a fault.
            Forward(obvaRo3.Connect);
        }

        public void Disconnect()
        {
            Forward(obvaRo3.Disconnect);
        }

        public bool IsConnected
        {
            // The trace is written before the read and carries no value, so the log does not show
            // whether the device was connected.
            get { return Forward(() => obvaRo3.IsConnected); }
        }

        /// <summary>
        /// The device's marshaller; it works on the service side only.
        /// </summary>
        public ISignalDataMarshaller SignalDataMarshaller
        {
            // Returns whatever object the device holds; this layer neither traces the result nor
            // wraps or copies it.
            get { return Forward(() => obvaRo3.SignalDataMarshaller); }
        }

        /// <summary>
        /// Retrieves device information.
        /// </summary>
        public DeviceInfo DeviceInformation
        {
            get
            {
                try
                {
                    // The value is read first and traced afterwards, so a successful read logs its
                    // ToString text. If the device throws, no verbose line is written and only the
                    // exception trace appears.
                    DeviceInfo retval = obvaRo3.DeviceInformation;
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval.ToString());
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        /// <summary>
        /// Location information - also see <see cref="LocationInfo"/>
        /// </summary>
        public LocationInfo LocationInformation
        {
            get
            {
                try
                {
                    // Traced after reading, as with DeviceInformation; the ToString of the
                    // location shows up in the verbose log.
                    LocationInfo retval = obvaRo3.LocationInformation;  
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval.ToString());
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
            set
            {
                try
                {
                    // Setters trace the new value before passing it to the device. A rejected
                    // value therefore still appears in the verbose log, followed by the exception
                    // trace.
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(value.ToString());
                    obvaRo3.LocationInformation = value;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        public string FirmwareVersion
        {
            get
            {
                try
                {
                    // The string is traced as is; a null version string gives an empty pair of
                    // parentheses in the log line.
                    string retval = obvaRo3.FirmwareVersion; 
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval);
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        public void Blink()
        {
            try
            {
                // Traces only the operation name; Blink takes no arguments and returns nothing to
                // the client.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                obvaRo3.Blink();
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public void GetModulatedSignal(int timeout)
        {
            try
            {
                // The timeout is traced and passed to the device without any range check or unit
                // conversion in this layer, so the device decides what values are valid.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace (timeout.ToString());
                obvaRo3.GetModulatedSignal(timeout);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public void CancelSignalInput()
        {
            try
            {
                // Cancelling is forwarded like any other call; this layer keeps no record of
                // pending input that it would need to reset.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                obvaRo3.CancelSignalInput();
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public void OutputModulatedSignal(IRPacket outSig)
        {
            try
            {
                // The packet is not written to the trace, only the operation name, so packet
                // contents have to be logged on the device side if needed.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                obvaRo3.OutputModulatedSignal(outSig);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            try
            {
                // Same as the overload above, with the caching flag forwarded unchanged; the flag
                // itself does not appear in the trace.
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace();
                obvaRo3.OutputModulatedSignal(outSig, cacheSignalData);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public double EndOfSignalTimeout
        {
            get
            {
                try
                {
                    // Read from the device on every access; the getter traces the returned double
                    // and the setter traces the new value before sending it.
                    double retval = obvaRo3.EndOfSignalTimeout;
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval.ToString());
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
            set
            {
                try
                {
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(value.ToString());
                    obvaRo3.EndOfSignalTimeout = value;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        public int LengthMeasurementDelta
        {
            get
            {
                try
                {
                    // An integer setting held by the device; no bounds are checked here, so a
                    // value the device rejects comes back as a fault.
                    int retval = obvaRo3.LengthMeasurementDelta;
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval.ToString());
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
            set
            {
                try
                {
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(value.ToString());
                    obvaRo3.LengthMeasurementDelta = value;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get
            {
                try
                {
                    // Handled like LengthMeasurementDelta: traced, forwarded, and with device
                    // errors sent back as faults.
                    int retval = obvaRo3.ModFreqPeriodsToMeasure;
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(retval.ToString());
                    return retval;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
            set
            {
                try
                {
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(value.ToString());
                    obvaRo3.ModFreqPeriodsToMeasure = value;
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        }

        public double LengthToMilliSec(uint length)
        {
            try
            {
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace(length.ToString());
                // The conversion is done by the device object; only the input length is traced,
                // not the resulting milliseconds.
                return obvaRo3.LengthToMilliSec(length);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public uint MilliSecToLength(double millis)
        {
            try
            {
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace(millis.ToString());
                // The reverse conversion, also done by the device object. Any rounding or overflow
                // behaviour belongs to the device's implementation.
                return obvaRo3.MilliSecToLength(millis);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

        public ushort ModFreqToVal(double modFreq)
        {
            try
            {
                if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                    MethodTrace(modFreq.ToString());
                // The input frequency is traced and the device computes the ushort value; the
                // result does not appear in the log.
                return obvaRo3.ModFreqToVal(modFreq);
            }
            catch (Exception ex)
            {
                ExceptionTrace(ex);
                throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
            }
        }

            public int MaxNumLengths
            {
                get
                {
                    try
                    {
                        // A setting read from and written to the device, traced the same way as
                        // the other integer properties.
                        int retval = obvaRo3.MaxNumLengths;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.MaxNumLengths = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public int SignalMemorySize
            {
                get
                {
                    try
                    {
                        // A setting read from and written to the device; the size is neither
                        // validated nor cached here.
                        int retval = obvaRo3.SignalMemorySize;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.SignalMemorySize = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public double MinPauseSize
            {
                get
                {
                    try
                    {
                        // A double setting stored by the device; the getter traces after reading
                        // and the setter before writing.
                        double retval = obvaRo3.MinPauseSize;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.MinPauseSize = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public void GetIrDaPacket(int timeout)
            {
                try
                {
                    throw new NotImplementedException();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }

            public void OutputIrDaPacket(IrDaPacket outSig)
            {
                try
                {
                    throw new NotImplementedException();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }

            public void OutputFlashCodeSignal(FlashCodeSignal outSig)
            {
                try
                {
                    // As with IrDa: no device interface outputs flash-code signals.
                    throw new NotImplementedException();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }

            public void GetKeyboardModulatedSignal(int timeout)
            {
                try
                {
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace(timeout.ToString());
                    // The timeout is traced and forwarded unchanged, just as in
                    // GetModulatedSignal.
                    obvaRo3.GetKeyboardModulatedSignal(timeout);
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
            
            public bool RCDetectorEnabled
            {
                get
                {
                    try
                    {
                        // Reads the flag from the device each time. Turning it on here does not
                        // register for events; RC detector events reach the client only after
                        // AddEventCallbacks.
                        bool retval = obvaRo3.RCDetectorEnabled;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.RCDetectorEnabled = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public bool RCInputOneShot
            {
                get
                {
                    try
                    {
                        // A boolean device setting, forwarded and traced in the same way as
                        // RCDetectorEnabled.
                        bool retval = obvaRo3.RCInputOneShot;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.RCInputOneShot = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public bool HiSpeedMode
            {
                get
                {
                    try
                    {
                        // A boolean device setting; the getter traces the value read and the
                        // setter traces the value about to be written.
                        bool retval = obvaRo3.HiSpeedMode;
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(retval.ToString());
                        return retval;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
                set
                {
                    try
                    {
                        if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                            MethodTrace(value.ToString());
                        obvaRo3.HiSpeedMode = value;
                    }
                    catch (Exception ex)
                    {
                        ExceptionTrace(ex);
                        throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                    }
                }
            }

            public void ClearRCSignalInQueue()
            {
                try
                {
                    // Forwarded to the device; the trace line carries only the operation name.
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace();
                    obvaRo3.ClearRCSignalInQueue();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }

            public void StartTestSignal(double carrierFreq, double dutyCycle)
            {
                try
                {
                    // MethodTrace is called without arguments here, so carrierFreq and dutyCycle
                    // do not appear in the trace; both are passed to the device unchanged.
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace();
                    obvaRo3.StartTestSignal(carrierFreq, dutyCycle);
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }

            public void StopTestSignal()
            {
                try
                {
                    // Forwarded to the device; this layer does not track whether a test signal was
                    // started.
                    if (RRTrace.rrMuxTraceSwitch.TraceVerbose)
                        MethodTrace();
                    obvaRo3.StopTestSignal();
                }
                catch (Exception ex)
                {
                    ExceptionTrace(ex);
                    throw new FaultException<ExceptionDetail>(new ExceptionDetail(ex), ex.Message);
                }
            }
        #endregion
    }
}
