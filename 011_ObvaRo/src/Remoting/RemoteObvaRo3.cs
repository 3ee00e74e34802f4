/*
 * Exposes a device to remote callers by forwarding every interface member to whichever device the
 * multiplexer currently reports as ActualRR. Most members follow one pattern: fetch the current
 * device, mark the multiplexer busy with SetBusy, optionally write a verbose trace line tagged
 * "RR_MUX" with the call context, then delegate the call. Event add and remove skip the busy step
 * and wrap each caller's handler in a LocalEventHandlerWrapper, kept in a per-event dictionary
 * keyed by the handler target's Key so the same wrapper can later be unsubscribed from the device.
 * The multiplexer must be supplied through the constructor before any forwarding member is used.
 */
using System;
using System.Collections.Generic;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using System.Runtime.InteropServices;

namespace ObvaRo.Remoting {
    /// <summary>
    /// Keeps this remoting proxy class hidden from COM clients even though it is public.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class RemoteObvaRo3 : MarshalByRefObject, IObvaRo3, IObvaRo, IDisposable {

        /// <summary>
        /// Source of the current device for every call; stays null when the parameterless
        /// constructor is used, and then every forwarding member fails with a
        /// NullReferenceException on its first line.
        /// </summary>
        protected ObvaRoMultiplexer rrMux;


        /// <summary>
        /// Maps a ServerEventHandler Key to the wrapper subscribed on the device, so remove can
        /// detach the exact delegate instance that add attached; a duplicate key makes Add throw
        /// ArgumentException.
        /// </summary>
        protected Dictionary<object, LocalEventHandlerWrapper> learningSignalInEvents = new Dictionary<object, LocalEventHandlerWrapper>();
        /// <summary>
        /// Same bookkeeping as learningSignalInEvents, but for RCDetectorSignalIn, in a separate
        /// dictionary so the two events never share keys.
        /// </summary>
        protected Dictionary<object, LocalEventHandlerWrapper> rcDetectorSignalInEvents = new Dictionary<object, LocalEventHandlerWrapper>();

        /// <summary>
        /// Leaves rrMux null; only Dispose, InitializeLifetimeService and the LocationInformation
        /// setter work on such an instance.
        /// </summary>
        public RemoteObvaRo3() {
        }

        public RemoteObvaRo3(ObvaRoMultiplexer initRRMux) {
            this.rrMux = initRRMux;            
        }

        /// <summary>
        /// A null lease means the lease manager never collects this object; it lives until it is
        /// disconnected or its domain unloads.
        /// </summary>
        public override Object InitializeLifetimeService() { //To prevent the lease from expiring:
            return null;
        }     


        public int MaxNumLengths {
            get {
                // The device is read again on every call rather than cached, so a device change
                // made by the multiplexer between two calls applies to the next call; it is read
                // before SetBusy so the busy mark goes to the multiplexer that supplied it.
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                // Only at Verbose level is a line written, e.g. the call context followed by ":
                // MaxNumLengths_get", under the "RR_MUX" category.
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": MaxNumLengths_get", "RR_MUX"); }
                return actRR.MaxNumLengths;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": MaxNumLengths_set", "RR_MUX"); }
                actRR.MaxNumLengths = value;
            }
        }

        public int SignalMemorySize {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": SignalMemorySize_get", "RR_MUX"); }
                return actRR.SignalMemorySize;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": SignalMemorySize_set", "RR_MUX"); }
                actRR.SignalMemorySize = value;
            }
        }

        /// <summary>
        /// Value passes through unchanged in both directions; any range rules are left to the
        /// device.
        /// </summary>
        public double MinPauseSize {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": MinPauseSize_get", "RR_MUX"); }
                return actRR.MinPauseSize;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": MinPauseSize_set", "RR_MUX"); }
                actRR.MinPauseSize = value;
            }
        }

        /// <summary>
        /// The device is fetched, the multiplexer marked busy and the call traced before the throw,
        /// so each call counts as activity even though it always ends in NotImplementedException.
        /// </summary>
        public void GetIrDaPacket(int timeout) { //Use Event LearningSignalIn to obtain signal            
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": GetIrDaPacket()", "RR_MUX"); }
            // No device interface reads IrDa packets any more.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same sequence as GetIrDaPacket: busy mark and trace first, then always
        /// NotImplementedException.
        /// </summary>
        public void OutputIrDaPacket(IrDaPacket outSig) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": OutputIrDaPacket()", "RR_MUX"); }
            // No device interface outputs IrDa packets any more.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always throws NotImplementedException after the busy mark and trace.
        /// </summary>
        public void OutputFlashCodeSignal(FlashCodeSignal outSig) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": OutputFlashCodeSignal()", "RR_MUX"); }
            // No device interface outputs flash-code signals.
            throw new NotImplementedException();
        }

        public void GetKeyboardModulatedSignal(int timeout) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            // The trace text reads "GetModulatedKeyboardSignal()", not the method name, so log
            // searches must use that wording.
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": GetModulatedKeyboardSignal()", "RR_MUX"); }
            actRR.GetKeyboardModulatedSignal(timeout);
        }

        public bool RCDetectorEnabled {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCDetectorEnabled_get", "RR_MUX"); }
                return actRR.RCDetectorEnabled;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCDetectorEnabled_set", "RR_MUX"); }
                actRR.RCDetectorEnabled = value;
            }
        }

        public bool RCInputOneShot {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCInputOneShot_get", "RR_MUX"); }
                return actRR.RCInputOneShot;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCInputOneShot_set", "RR_MUX"); }
                actRR.RCInputOneShot = value;
            }
        }

        public bool HiSpeedMode {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": HiSpeedMode_get", "RR_MUX"); }
                return actRR.HiSpeedMode;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": HiSpeedMode_set", "RR_MUX"); }
                actRR.HiSpeedMode = value;
            }
        }

        /// <summary>
        /// Clears the queue on the current device only.
        /// </summary>
        public void ClearRCSignalInQueue() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": ClearRCSignalInQueue()", "RR_MUX"); }
            actRR.ClearRCSignalInQueue();
        }

        /// <summary>
        /// Frequency and duty cycle go to the device as given, with no checking here.
        /// </summary>
        public void StartTestSignal(double carrierFreq, double dutyCycle) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": StartTestSignal()", "RR_MUX"); }
            actRR.StartTestSignal(carrierFreq, dutyCycle);
        }

        public void StopTestSignal() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": StopTestSignal()", "RR_MUX"); }
            actRR.StopTestSignal();
        }

        /// <summary>
        /// Unlike the other members, neither add nor remove calls SetBusy, so subscribing is not
        /// reported to the multiplexer as activity.
        /// </summary>
        public event EventHandler<SignalEventArgs> LearningSignalIn {
            add {
                IObvaRo3 actRR = rrMux.ActualRR;
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LearningSignalIn_add", "RR_MUX"); }
                // The lambda casts each event argument to SignalEventArgs before invoking the
                // caller's delegate; an argument of another type would throw InvalidCastException
                // inside the device's raise.
                LocalEventHandlerWrapper localWrapper = new LocalEventHandlerWrapper((s, e) => value(s, (SignalEventArgs)e));
                // The caller's delegate must target a ServerEventHandler; any other target, or a
                // static method with a null target, leaves target null and the next line throws
                // NullReferenceException.
                ServerEventHandler target = value.Target as ServerEventHandler;
                // Recording the wrapper before subscribing means a duplicate key throws here and
                // the device gets no second subscription.
                learningSignalInEvents.Add(target.Key, localWrapper);
                actRR.LearningSignalIn += localWrapper.EventHandler;
            }
            remove {
                IObvaRo3 actRR = rrMux.ActualRR;
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LearningSignalIn_remove", "RR_MUX"); }
                ServerEventHandler target = value.Target as ServerEventHandler;
                // An unknown key throws KeyNotFoundException here, before the device or the
                // dictionary is changed.
                LocalEventHandlerWrapper localWrapper = learningSignalInEvents[target.Key];
                // The stored wrapper's delegate must be used; a freshly built lambda would not
                // equal the subscribed one, and the removal would silently do nothing.
                actRR.LearningSignalIn -= localWrapper.EventHandler;
                // Removing the entry afterwards lets the same key subscribe again later.
                learningSignalInEvents.Remove(target.Key);
            }
        }

        /// <summary>
        /// Mirrors LearningSignalIn, with the same key, cast and ordering rules, but it uses
        /// rcDetectorSignalInEvents.
        /// </summary>
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn {
            add {
                IObvaRo3 actRR = rrMux.ActualRR;
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCDetectorSignalIn_add", "RR_MUX"); }
                LocalEventHandlerWrapper localWrapper = new LocalEventHandlerWrapper((s, e) => value(s, (SignalEventArgs)e));
                ServerEventHandler target = value.Target as ServerEventHandler;
                rcDetectorSignalInEvents.Add(target.Key, localWrapper);
                actRR.RCDetectorSignalIn += localWrapper.EventHandler;
            }
            remove {
                IObvaRo3 actRR = rrMux.ActualRR;
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": RCDetectorSignalIn_remove", "RR_MUX"); }
                ServerEventHandler target = value.Target as ServerEventHandler;
                LocalEventHandlerWrapper localWrapper = rcDetectorSignalInEvents[target.Key];
                actRR.RCDetectorSignalIn -= localWrapper.EventHandler;
                rcDetectorSignalInEvents.Remove(target.Key);
            }
        }

        /// <summary>
        /// Read from the current device on each access, so the value can change when the
        /// multiplexer switches devices.
        /// </summary>
        public DeviceInfo DeviceInformation {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": DeviceInformation_get", "RR_MUX"); }
                return actRR.DeviceInformation;
            }
        }

        public LocationInfo LocationInformation {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LocationInformation_get", "RR_MUX"); }
                return actRR.LocationInformation;
            }
            // Always throws a plain Exception without touching the multiplexer, the busy mark or
            // tracing.
            set {
                throw (new Exception("Not able to remotely set the LocationInformation for this ObvaRo device."));
            }
        }

        public string FirmwareVersion {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": FirmwareVersion_get", "RR_MUX"); }
                return actRR.FirmwareVersion;
            }
        }

        public void Blink() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": Blink()", "RR_MUX"); }
            actRR.Blink();
        }

        /// <summary>
        /// The timeout is passed unchanged; this returns when the device call returns and gives
        /// back no signal itself.
        /// </summary>
        public void GetModulatedSignal(int timeout) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": GetModulatedSignal()", "RR_MUX"); }
            actRR.GetModulatedSignal(timeout);
        }

        public void CancelSignalInput() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": CancelSignalInput()", "RR_MUX"); }
            actRR.CancelSignalInput();            
        }

        public void OutputModulatedSignal(IRPacket outSig) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": OutputModulatedSignal()", "RR_MUX"); }
            actRR.OutputModulatedSignal(outSig);
        }

        /// <summary>
        /// The trace text matches the one-argument overload, so log lines do not show which
        /// overload or caching flag was used.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": OutputModulatedSignal()", "RR_MUX"); }
            actRR.OutputModulatedSignal(outSig, cacheSignalData);
        }

        /// <summary>
        /// Passed straight through; units and limits are whatever the current device uses.
        /// </summary>
        public double EndOfSignalTimeout {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": EndOfSignalTimeout_get", "RR_MUX"); }
                return actRR.EndOfSignalTimeout;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": EndOfSignalTimeout_set", "RR_MUX"); }
                actRR.EndOfSignalTimeout = value;
            }
        }

        public int LengthMeasurementDelta {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LengthMeasurementDelta_get", "RR_MUX"); }
                return actRR.LengthMeasurementDelta;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LengthMeasurementDelta_set", "RR_MUX"); }
                actRR.LengthMeasurementDelta = value;
            }
        }
        public int ModFreqPeriodsToMeasure {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": ModFreqPeriodsToMeasure_get", "RR_MUX"); }
                return actRR.ModFreqPeriodsToMeasure;
            }
            set {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": ModFreqPeriodsToMeasure_set", "RR_MUX"); }
                actRR.ModFreqPeriodsToMeasure = value;
            }
        }

        /// <summary>
        /// Each conversion is computed by the current device, so two conversions made on either
        /// side of a device switch need not agree.
        /// </summary>
        public double LengthToMilliSec(uint length) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": LengthToMilliSec()", "RR_MUX"); }
            return actRR.LengthToMilliSec(length);
        }

        /// <summary>
        /// Inverse direction of LengthToMilliSec, also computed by the current device; any rounding
        /// to uint happens there.
        /// </summary>
        public uint MilliSecToLength(double millis) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": MilliSecToLength()", "RR_MUX"); }
            return actRR.MilliSecToLength(millis);
        }

        /// <summary>
        /// Result comes from the current device as a ushort; this proxy adds no range checking.
        /// </summary>
        public ushort ModFreqToVal(double modFreq) {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": ModFreqToVal()", "RR_MUX"); }
            return actRR.ModFreqToVal(modFreq);
        }

        /// <summary>
        /// Connects only the device the multiplexer currently reports, not any other device it may
        /// hold.
        /// </summary>
        public void Connect() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": Connect()", "RR_MUX"); }
            actRR.Connect();
        }

        /// <summary>
        /// Disconnects only the current device; a later call may reach a different device if the
        /// multiplexer switches.
        /// </summary>
        public void Disconnect() {
            IObvaRo3 actRR = rrMux.ActualRR;
            rrMux.SetBusy();
            if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": Disconnect()", "RR_MUX"); }
            actRR.Disconnect();
        }

        /// <summary>
        /// Reports the state of the current device only, so true here says nothing about devices
        /// the multiplexer is not reporting.
        /// </summary>
        public bool IsConnected {
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": IsConnected_get", "RR_MUX"); }
                return actRR.IsConnected;
            }
        }

        /// <summary>
        /// The device's marshaller; it works on the multiplexer's side only.
        /// </summary>
        public ISignalDataMarshaller SignalDataMarshaller {
            // Goes through the same fetch, busy and trace steps as the other getters, so reading
            // it also marks the multiplexer busy.
            get {
                IObvaRo3 actRR = rrMux.ActualRR;
                rrMux.SetBusy();
                if (ObvaRoMultiplexer.rrMuxTraceSwitch.TraceVerbose) { System.Diagnostics.Trace.WriteLine(rrMux.GetCallCxt() + ": SignalDataMarshaller_get", "RR_MUX"); }
                return actRR.SignalDataMarshaller;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Empty: wrappers stay subscribed on the device, both dictionaries keep their entries, and
        /// the multiplexer is left as it is.
        /// </summary>
        public void Dispose() {
        }

        #endregion
    }



}
