/*
 * Drives a USB infrared device over two channels. Control transfers on endpoint 0 handle LED
 * colour, IR output power, capture parameters, temperature, ADC voltage and mode switches, and
 * each one is bracketed by endPoint0Mutex. Bulk transfers through bulkTransferHandler carry signal
 * upload, transmission and XBee3 messages. GetInstance hands out one instance per unique location
 * key, and Dispose drops it from that registry. A capture starts with a control request; the
 * device streams packets back, SignalInputEventHandler collects them in the marshaller, decodes
 * them on the completion message and raises LearningSignalIn on a thread-pool thread.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.ObvaRo4.Usb.Rp2040.XBee3;
using ObvaRo.Util;
using ObvaRo.Usb;
using ObvaRo.Usb.Rp2040;
using ObvaRo.IR;
using ObvaRo.IROutput;
using System.Diagnostics;
using System.Drawing;
using System.Threading.Tasks;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO;

namespace ObvaRo.ObvaRo4.Usb.Rp2040
{
    public partial class ObvaRoPico : Rp2040UsbDevice, IObvaRo4_III, XBee3.IXbee3Comms
    {
        #region ObvaRoPico specific items
        /// <summary>
        /// Each value is the parameter index sent as the request value of VR_GET_IR_PARAM or
        /// VR_SET_IR_PARAM; ReadIntParam and WriteIntParam carry it.
        /// </summary>
        private enum IrParametersEnum
        {
            IR_IO_MAX_LENGTHS = 1,
            IR_IO_PERIODS_MF = 2,
            IR_IO_SIG_MEM_SIZE = 3,
            IR_IO_LENGTH_FUZZ = 4,
            IR_IO_SIG_TIMEOUT = 5,
            IR_IO_MIN_PAUSE = 6,
        }

        /// <summary>
        /// Remembered in modSignalCaptureMode when a capture starts, so that the completion message
        /// is decoded by the matching marshaller method.
        /// </summary>
        public enum ModSigCaptureMode
        {
            MODULATED_SIGNAL,
            KEYBOARD_MODULATED_SIGNAL,
            GEWA_MODULATED_SIGNAL
        }

        /// <summary>
        /// The byte sent as payload with a transmit bulk command. OutputModulatedSignal sends the
        /// literal 2, which is the IR_TX_STANDARD value, and StartContinuousIrOutput sends
        /// IR_TX_CONTINUOUS.
        /// </summary>
        private enum ModSigTransmissionTypeEnum : byte
        {
            IR_TX_TEST = 0x01,
            IR_TX_STANDARD = 0x02,
            IR_TX_CONTINUOUS = 0x03
        }

        /// <summary>
        /// With 24,000,000 clocks per second and 12 clocks per count, CLK_CONV_FACTOR is 2,000,000
        /// counts per second; MilliSecToLength uses it.
        /// </summary>
        private const int EZ_CLK = 24_000_000;
        private const int CLK_PER_COUNT = 12;
        private const int CLK_CONV_FACTOR = (EZ_CLK / CLK_PER_COUNT);
        #endregion

        #region Internal firmware api commands
        /// <summary>
        /// The codes count up implicitly from 0x40: VR_GET_LED_COLOR is 0x41, VR_SET_IR_PARAM is
        /// 0x42, and so on up to VR_GET_IR_ADC_VOLTAGE at 0x4B. Inserting or reordering a member
        /// before 0x61 shifts every later code the firmware expects.
        /// </summary>
        protected enum RrPicoVendorCommandsEnum : byte
        {
            VR_SET_LED_COLOR = 0x40,
            VR_GET_LED_COLOR,
            
            VR_SET_IR_PARAM,
            VR_GET_IR_PARAM,
            VR_GET_NUM_IR_OUTPUTS,
            VR_NARROW_BAND_CAPTURE,
            VR_WIDE_BAND_CAPTURE,
            VR_MOG_SIG_LEARN_CANCEL,
            VR_SET_IR_OUTPUT_POWER,
            VR_GET_IR_OUTPUT_POWER,
            VR_GET_DEVICE_TEMP,
            VR_GET_IR_ADC_VOLTAGE,
            VR_GET_ZIGBEE_AVAILABLE = 0x61,
        }

        public enum RrPicoBulkCommandsEnum : ushort
        {
            /// <summary>
            /// Codes from 0x0040 are sent by the host, 0x0100 and above arrive from the device
            /// during capture, 0x0180 reports a capture error, and the 0x03xx group belongs to the
            /// XBee3 exchange.
            /// </summary>
            BC_MOD_SIGNAL_OUT = 0x0040,
            BC_TRANSMIT_MOD_SIG = 0x0041,
            BC_STOP_TRANSMISSION = 0x0042,
            BC_TRANSMIT_GEWA_SIG = 0x0043,
            BC_MOD_SIGNAL_PACKET = 0x0100,
            BC_MOD_SIGNAL_COMPLETE = 0x0101,      
            BC_SIGNAL_CAPTURE_ERR = 0x0180,

            BC_XBEE3_ENTER_CMD_MODE = 0x0300,   /* In */
            BC_XBEE3_EXIT_CMD_MODE = 0x0301,    /* In */
            BC_XBEE3_CMD_MODE_ENTERED = 0x0302, /* Out */
            BC_XBEE3_CMD_MODE_EXITED = 0x0303,  /* Out */

            BC_XBEE3_SEND_CMD = 0x304,          /* In */
            BC_XBEE3_CMD_DATA_RTN = 0x305,      /* Out */
            BC_XBEE3_RESET = 0x0306,            /* In */
            BC_XBEE3_API_AT_SEND = 0x0307,      /* In, API AT command */
            BC_XBEE3_API_AT_RTN = 0x0308,       /* Out, API AT command response */
        }
        #endregion

        #region Static and housekeeping
        /// <summary>
        /// Registry keyed by GetUniqueKey, so repeated lookups of the same device share one object
        /// and its mutexes and caches. It is guarded by instancesLockObject in GetInstance and
        /// RemoveInstance.
        /// </summary>
        private static readonly Dictionary<string, ObvaRoPico> instances = new Dictionary<string, ObvaRoPico>();
        private static readonly object instancesLockObject = new object();

        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices<ObvaRo.ObvaRo4.Usb.ObvaRoPico.ObvaRoPicoLocationInfo>(ProductDescriptor.ProductId.ObvaRoPico);
        }

        /// <summary>
        /// A null location gives null. Otherwise the instance is created only on the first request
        /// for its key, and every later call returns that same object.
        /// </summary>
        public static ObvaRoPico GetInstance(UsbLocationInfo locInfo)
        {
            lock (instancesLockObject)
            {
                if (locInfo == null)
                {
                    return null;
                }

                //Add this instance to the dictionary if it does not already exist
                if (!instances.ContainsKey(locInfo.GetUniqueKey()))
                {
                    var pico = new ObvaRoPico(locInfo);
                    instances.Add(locInfo.GetUniqueKey(), pico);
                }
                //Return the instance
                return instances[locInfo.GetUniqueKey()];
            }
        }

        /// <summary>
        /// Called from Dispose; a key that is already gone is skipped, so disposing twice doesn't
        /// throw here.
        /// </summary>
        protected override void RemoveInstance()
        {
            lock (instancesLockObject)
            {
                if (instances.ContainsKey(LocationInformation.GetUniqueKey()))
                {
                    instances.Remove(LocationInformation.GetUniqueKey());
                    Trace.WriteLineIf(RRTrace.picoTraceSwitch.TraceInfo, "ObvaRoPico instance removed.", "RR-PICO");
                }
            }
        }

        /// <summary>
        /// Turning off the RC detector needs a live connection and may throw; that exception is
        /// swallowed so disposal always continues. The finally clears the backing field, so the
        /// flag reads false even when the device was never told.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                RCDetectorEnabled = false;
            }
            catch (Exception)
            {
                /* Do nothing */
            }
            finally
            {
                rcDetectorEnabled = false;
            }
            RemoveInstance();
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Works on a ToArray snapshot because each Dispose calls RemoveInstance, which removes
        /// entries from the dictionary; enumerating Values directly while it changes would throw.
        /// </summary>
        public static void DisposeOfAll()
        {
            var instancesToDispose = instances.Values.ToArray();
            foreach (var pico in instancesToDispose)
            {
                pico.Dispose();
            }
            instances.Clear();
        }

        public event EventHandler<IROutputChangedEventArgs> IROutputsChanged;

        public event EventHandler<StreamIO.ConnStateChangedEventArgs> ConnStateChanged;

        public ISignalDataMarshaller SignalDataMarshaller => signalDataMarshaller;
        public IObvaRo4SignalDataCache SignalDataCache { get; set; }

        /// <summary>
        /// Guards the lazy creation in LockRR4, so two threads can't each create their own handle.
        /// </summary>
        private readonly object rrPicoWaitHandleCreationLock = new object();
        private EventWaitHandle rrPicoWaitHandle;

        /// <summary>
        /// A named, machine-wide auto-reset event per device key, created signalled. The first
        /// WaitOne passes and resets it; later waiters block until ReleaseRR4 sets it again, in
        /// this or another process.
        /// </summary>
        private EventWaitHandle CreateRrPicoGlobalWaitHandle()
        {
            string picoId = LocationInformation.GetUniqueKey();
            return new EventWaitHandle(true, EventResetMode.AutoReset, @"Global\ObvaRo.ObvaRoPico_" + picoId);
        }

        /// <summary>
        /// The RC detector setter calls CheckConnected, so it is only touched while connected;
        /// otherwise the base disconnect runs directly.
        /// </summary>
        public override void Disconnect()
        {
            if (IsConnected)
            {
                RCDetectorEnabled = false;
            }

            base.Disconnect();
        }

        /// <summary>
        /// Blocks until the device's global handle is free. Each successful call must be matched by
        /// one ReleaseRR4, or the next caller waits forever.
        /// </summary>
        public void LockRR4()
        {
            lock (rrPicoWaitHandleCreationLock)
            {
                if (rrPicoWaitHandle == null)
                {
                    rrPicoWaitHandle = CreateRrPicoGlobalWaitHandle();
                }
            }
            rrPicoWaitHandle.WaitOne();
        }

        public void ReleaseRR4()
        {
            // Does nothing if LockRR4 was never called, because the handle is created there.
            rrPicoWaitHandle?.Set();
        }

        /// <summary>
        /// Private, so instances only come from GetInstance. The bulk-in handlers are attached
        /// here, once per instance.
        /// </summary>
        private ObvaRoPico(UsbLocationInfo locationInfo) : base(locationInfo, ProductDescriptor.ProductId.ObvaRoPico)
        {
            signalDataMarshaller = new PicoSignalDataMarshaller(this);
            SignalDataCache = new ObvaRo4SignalDataCache(this);

            bulkTransferHandler.SignalInputEventHandler += SignalInputEventHandler;

            Xbee3Controller = new Xbee3Controller(this);
            bulkTransferHandler.XBee3EventHandler += Xbee3Controller.XBee3EventHandler;

            //Read the parameters only once (as they never change), and they can only be read after the device has been connected
            maxNumLengths = new Lazy<int>(() => ReadIntParam((int)IrParametersEnum.IR_IO_MAX_LENGTHS));
            // Lazy defers the control transfer to the first property read, because the parameters
            // can only be read once the device is connected.
            signalMemorySize = new Lazy<int>(() => ReadIntParam((int)IrParametersEnum.IR_IO_SIG_MEM_SIZE));
        }
        
        public void BulkOut()
        {
        }

        #region IR Outputs
        public void EnableIROutput(int output, int power)
        {
            SetIROutput(output, power);
        }

        public void DisableIROutput(int output)
        {
            SetIROutput(output, 0);
        }

        /// <summary>
        /// Ports are numbered from 1. Each SetIROutput call raises IROutputsChanged, so a device
        /// with four outputs fires four events.
        /// </summary>
        public void SetAllIROutputsEnabled(bool onOff)
        {
            var power = onOff ? 100 : 0;
            for (int i = 0; i < NumIROutputs; i++)
            {
                SetIROutput(i + 1, power);
            }
        }

        /// <summary>
        /// The getter reads every port's power in one control transfer: byte i of the reply is port
        /// i+1. The setter sends one transfer per listed port, and ports not in the list keep their
        /// current power.
        /// </summary>
        public OutputList EnabledIROutputs
        {
            get
            {
                MutexWaitOneHandleError(endPoint0Mutex);
                try
                {
                    byte[] ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_IR_OUTPUT_POWER, 0, 0);

                    OutputList eo = new OutputList();
                    for (int i = 0; i < NumIROutputs; i++)
                    {
                        eo.Add(new OutputPort { PortNumber = (i + 1), PowerLevel = ans[i] });
                    }
                    return eo;
                }
                finally
                {
                    endPoint0Mutex.ReleaseMutex();
                }
            }
            set
            {
                foreach (OutputPort outputPort in value)
                {
                    SetIROutput(outputPort.PortNumber, outputPort.PowerLevel);
                }
            }
        }

        /// <summary>
        /// Validation runs before the mutex is taken. Port and power share one request value: port
        /// 2 at power 75 gives (2 &lt;&lt; 8) | 75 = 587.
        /// </summary>
        private void SetIROutput(int output, int power)
        {

            if (output <= 0 || output > NumIROutputs)
            {
                throw new ObvaRoException($"Port number must be between 1 and {NumIROutputs}.");
            }
            if (power < 0 || power > 100)
            {
                throw new ObvaRoException("IR output power must be between 0 (off) and 100 (max).");
            }
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                int outSet = (output << 8) | power;
                usb.ControlTransferOut((int)RrPicoVendorCommandsEnum.VR_SET_IR_OUTPUT_POWER, outSet);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
            // Raised only after the mutex is released; the event arguments come from a fresh
            // EnabledIROutputs read, which is one more control transfer.
            OnOutputStateChanged();
        }

        /// <summary>
        /// Holds the count once read; the device is asked only on the first access.
        /// </summary>
        private int? numberIrOutputs;

        public int NumIROutputs
        {
            get
            {
                if (!numberIrOutputs.HasValue)
                {
                    MutexWaitOneHandleError(endPoint0Mutex);
                    try
                    {
                        byte[] ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_NUM_IR_OUTPUTS, 0, 0);
                        // Only the first reply byte is used, so the count ranges from 0 to 255.
                        numberIrOutputs = ans[0];
                    }
                    finally
                    {
                        endPoint0Mutex.ReleaseMutex();
                    }
                }
                return numberIrOutputs.Value;
            }
        }

        private void OnOutputStateChanged()
        {
            IROutputsChanged?.Invoke(this, new IROutputChangedEventArgs(EnabledIROutputs));
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Sends the parameter index as the request value and reads the first four reply bytes as
        /// an Int32 in the machine's byte order.
        /// </summary>
        private int ReadIntParam(int param)
        {
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                byte[] ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_IR_PARAM, param, 0);
                return BitConverter.ToInt32(ans, 0);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        private void WriteIntParam(int param, int value)
        {
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                // The value travels as the four bytes from BitConverter.GetBytes, in the same byte
                // order ReadIntParam expects.
                usb.ControlTransferOut((int)RrPicoVendorCommandsEnum.VR_SET_IR_PARAM, param, BitConverter.GetBytes(value));
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        private readonly Lazy<int> maxNumLengths; // read only once
        public int MaxNumLengths { get => maxNumLengths.Value; set { } }

        private readonly Lazy<int> signalMemorySize; // read only once
        public int SignalMemorySize { get => signalMemorySize.Value; set { } }

        /// <summary>
        /// Cached on first read and updated by the setter, so later reads don't go to the device.
        /// </summary>
        private int? lengthMeasurementDelta;
        public int LengthMeasurementDelta
        {
            get
            {
                if (!lengthMeasurementDelta.HasValue)
                {
                    lengthMeasurementDelta = ReadIntParam((int)IrParametersEnum.IR_IO_LENGTH_FUZZ);
                }
                return lengthMeasurementDelta.Value;
            }

            // Accepts 0 to 100 µs inclusive. The cache is assigned before the write is sent to the
            // device.
            set
            {
                if (value < MIN_LENGTH_FUZZ || value > MAX_LENGTH_FUZZ)
                {
                    throw new ObvaRoPicoException($"Length measurement delta must be between {MIN_LENGTH_FUZZ}us and {MAX_LENGTH_FUZZ}µs.");
                }
                lengthMeasurementDelta = value;
                WriteIntParam((int) IrParametersEnum.IR_IO_LENGTH_FUZZ, value);
            }
        }

        public const int MIN_LENGTH_FUZZ = 0, MAX_LENGTH_FUZZ = 100; /* us */
        public const double MIN_MIN_PAUSE = 1.0, MAX_MIN_PAUSE = 25.0; /* ms */
        public const int MIN_SIG_TIMEOUT_SIZE = 10, MAX_SIG_TIMEOUT_SIZE = 2000; /* 10ms to 2000ms */
        /// <summary>
        /// The device value is a thousandth of a millisecond: setting 2.5 ms writes 2500, and
        /// reading 2500 returns 2.5. The setter accepts 1.0 to 25.0 ms inclusive.
        /// </summary>
        public double MinPauseSize
        {
            get
            {
                return ReadIntParam((int)IrParametersEnum.IR_IO_MIN_PAUSE) / 1000.0;
            }
            set
            {
                if (value < MIN_MIN_PAUSE || value > MAX_MIN_PAUSE)
                {
                    throw new ObvaRoPicoException($"Minimum pause size must be between {MIN_MIN_PAUSE}ms and {MAX_MIN_PAUSE}ms.");
                }
                WriteIntParam((int)IrParametersEnum.IR_IO_MIN_PAUSE, (int)(value * 1000));
            }
        }

        /// <summary>
        /// The value is stored as whole milliseconds; the setter truncates, so 150.9 becomes 150.
        /// The accepted range is 10 to 2000 inclusive.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                return ReadIntParam((int)IrParametersEnum.IR_IO_SIG_TIMEOUT);
            }

            set
            {
                if (value < MIN_SIG_TIMEOUT_SIZE || value > MAX_SIG_TIMEOUT_SIZE)
                {
                    throw new ObvaRoPicoException(
                        $"End of signal timeout must be between {MIN_SIG_TIMEOUT_SIZE}ms and {MAX_SIG_TIMEOUT_SIZE}ms.");
                }
                
                WriteIntParam((int)IrParametersEnum.IR_IO_SIG_TIMEOUT, (int)value);
            }
        }

        public int ModFreqPeriodsToMeasure
        {
            get { return 0; }
            set { /* Not implemented on PICO */}
        }
        #endregion

        #region IRPacket Handling

        //
        // Helper Functions
        //
        // All
        public double LengthToMilliSec(uint length)
        {
            // Divides by 125,000,000 counts per second: a length of 125,000 gives 1 ms.
            return ((length / 125e6) * 1000);
        }

        // All
        public uint MilliSecToLength(double millis)
        {
            // Uses 2,000,000 counts per second from CLK_CONV_FACTOR and truncates: 1.5 ms gives
            // 3000.
            return (uint)((millis/1000)*CLK_CONV_FACTOR);
        }

        // unused on Pico
        public ushort ModFreqToVal(double modFreq)
        {
            return 0;
        } 

        public void OutputModulatedSignal(IRPacket outSig)
        {
            OutputModulatedSignal(outSig, true);
        }
        
        /// <summary>
        /// A null packet returns without any transfer. The bulk timeout is raised to the signal
        /// length plus 1000; a length of 1500 gives 2500. It is only ever raised, never lowered,
        /// and the finally restores the original value even on failure.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool doCaching)
        {
            if (outSig == null)
            {
                return;
            }

            CheckConnected();
            int bulkOutTimeOut = (int)outSig.SignalLength() + 1000;
            var origBulkTimeout = new { Modified = (bulkOutTimeOut > bulkTransferHandler.BulkCommTimeout), Orig = bulkTransferHandler.BulkCommTimeout };
            try
            {
                if (origBulkTimeout.Modified)
                {
                    bulkTransferHandler.BulkCommTimeout = bulkOutTimeOut;
                }
                // doCaching decides whether the encoded bytes may be stored in SignalDataCache for
                // later sends.
                byte[] data = SignalDataCache.GetSignalData(outSig, doCaching);
                RrPicoBulkCommandsEnum bcType = RrPicoBulkCommandsEnum.BC_TRANSMIT_MOD_SIG;
                if (outSig is GewaModulatedSignal)
                {
                    bcType = RrPicoBulkCommandsEnum.BC_TRANSMIT_GEWA_SIG;
                }
                
                // The signal data must be sent before the transmit command. Any failure in either
                // step is rethrown as ObvaRoException with the cause attached.
                bulkTransferHandler.BulkOut((ushort)RrPicoBulkCommandsEnum.BC_MOD_SIGNAL_OUT, data);
                bulkTransferHandler.BulkOut((ushort)bcType, new byte[] { 2 });
            }
            catch (Exception e)
            {
                throw new ObvaRoException("Error outputting modulated IR signal: " + e.Message, e);
            }
            finally
            {
                if (origBulkTimeout.Modified)
                {
                    bulkTransferHandler.BulkCommTimeout = origBulkTimeout.Orig;
                }
            }
        }

        /// <summary>
        /// Only a ModulatedSignal with a non-empty RepeatSignal can be sent continuously. A null
        /// packet returns without doing anything.
        /// </summary>
        public void StartContinuousIrOutput(IRPacket outSig, OutputList outputs)
        {
            if (outSig == null)
            {
                return;
            }

            CheckConnected();
            if (!(outSig is ModulatedSignal modSignal))
            {
                throw new ObvaRoException("IR packet of wrong type for continuous transmission.");
            }
            if (modSignal.RepeatSignal.Length == 0)
            {
                throw new ObvaRoException(
                    "Signal does not have a repeat section, which is needed for continuous output.");
            }
            byte[] data = SignalDataCache.GetSignalData(outSig, true);
            // When outputs are given, every port is switched off first and then the listed ones
            // are applied, so only those ports carry the signal. Errors here and in GetSignalData
            // are not wrapped, because they happen before the try.
            if (outputs != null)
            {
                SetAllIROutputsEnabled(false);
                EnabledIROutputs = outputs;
            }
            try
            {
                bulkTransferHandler.BulkOut((ushort)RrPicoBulkCommandsEnum.BC_MOD_SIGNAL_OUT, data);
                bulkTransferHandler.BulkOut((ushort)RrPicoBulkCommandsEnum.BC_TRANSMIT_MOD_SIG, new byte[] {
                    (byte)ModSigTransmissionTypeEnum.IR_TX_CONTINUOUS
                });
            }
            catch (Exception e)
            {
                throw new ObvaRoException("Error starting continuous IR transmission: " + e.Message, e);
            }
        }

        /// <summary>
        /// The stop command carries no port selection and has an empty payload, so the argument
        /// doesn't change what is sent.
        /// </summary>
        public void StopContinuousIrOutput(int[] outputs)
        {
            StopContinuousIrOutput(0);
        }

        public void StopContinuousIrOutput(int output)
        {
            CheckConnected();
            try
            {
                bulkTransferHandler.BulkOut((ushort)RrPicoBulkCommandsEnum.BC_STOP_TRANSMISSION, new byte[0]);
            }
            catch (Exception e)
            {
                throw new ObvaRoException("Error stopping continuous IR transmission: " + e.Message, e);
            }
        }
        #endregion

        #region IR capture mode
        public void GetModulatedSignal(int timeout)
        {
            StartModulatedSignalCapture(timeout, ModSigCaptureMode.MODULATED_SIGNAL);
        }

        public void GetKeyboardModulatedSignal(int timeout)
        {
            StartModulatedSignalCapture(timeout, ModSigCaptureMode.KEYBOARD_MODULATED_SIGNAL);
        }

        public void GetGewaModulatedSignal(int timeout)
        {
            StartModulatedSignalCapture(timeout, ModSigCaptureMode.GEWA_MODULATED_SIGNAL);
        }

        /// <summary>
        /// The capture mode is stored before the request so the completion message is decoded the
        /// matching way. waitingForLearningInput is set only after the request succeeds. A timeout
        /// of zero or less starts no timer, so the capture waits until data arrives or it is
        /// cancelled.
        /// </summary>
        private void StartModulatedSignalCapture(int timeout, ModSigCaptureMode captureMode)
        {
            CheckConnected();
            var devInfo = DeviceInformation;
            MutexWaitOneHandleError(endPoint0Mutex);
            modSignalCaptureMode = captureMode;
            try
            {
                usb.ControlTransferOut((int) RrPicoVendorCommandsEnum.VR_WIDE_BAND_CAPTURE);
                waitingForLearningInput = true;
                if (timeout > 0)
                {
                    // The timer fires once after timeout ms on a pool thread (period 0). If no
                    // bulk data has arrived by then, it cancels on the device, raises
                    // INPUT_CANCELLED and disposes itself.
                    learningTimoutTimer = new Timer(o =>
                     {
                         if (waitingForLearningInput)
                         {
                             CancelSignalInput();
                             LearningSignalIn?.Invoke(this, new SignalEventArgs(null, null, SignalEventAction.INPUT_CANCELLED));
                             ClearLearningTimeoutTimer();
                         }
                    },
                    null, timeout, 0);
                }
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Change(-1, -1) stops any pending callback before disposal, and nulling the field makes
        /// later calls do nothing.
        /// </summary>
        private void ClearLearningTimeoutTimer()
        {
            if (learningTimoutTimer != null)
            {
                learningTimoutTimer.Change(-1, -1);
                learningTimoutTimer.Dispose();
                learningTimoutTimer = null;
            }
        }

        public void CancelSignalInput()
        {
            CheckConnected();
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                // The flag is cleared first, so a timeout callback that runs at the same moment
                // sees no pending capture and does not raise a second cancellation.
                waitingForLearningInput = false;
                usb.ControlTransferOut((int) RrPicoVendorCommandsEnum.VR_MOG_SIG_LEARN_CANCEL);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        public event EventHandler<SignalEventArgs> LearningSignalIn;
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        /// <summary>
        /// Every bulk-in message clears waitingForLearningInput, so the timeout won't cancel once
        /// data has started to arrive. Packets only collect in the marshaller; a completion is
        /// decoded by capture mode; a capture error or an unknown type becomes an EXCEPTION event.
        /// Decoding failures are caught and reported the same way rather than thrown on the bulk-in
        /// path.
        /// </summary>
        private void SignalInputEventHandler(object sender, BulkDataIn bulkDataIn)
        {
            SignalEventArgs siea = null;
            waitingForLearningInput = false;
            Trace.WriteLineIf(RRTrace.picoTraceSwitch.TraceInfo, $"Bulk In: {bulkDataIn.TransferType}", "RR-PICO");
            try
            {
                var bcEnumResult = (RrPicoBulkCommandsEnum) bulkDataIn.TransferType;
                switch (bcEnumResult)
                {
                    case RrPicoBulkCommandsEnum.BC_MOD_SIGNAL_PACKET:
                        signalDataMarshaller.AddPacket(bulkDataIn.Data);
                        break;

                    case RrPicoBulkCommandsEnum.BC_MOD_SIGNAL_COMPLETE:
                        IRPacket capturedSignal = null;
                        switch (modSignalCaptureMode)
                        {
                            case ModSigCaptureMode.KEYBOARD_MODULATED_SIGNAL:
                                capturedSignal = signalDataMarshaller.GetKeyboardModulatedSignalFromData();
                                break;
                            case ModSigCaptureMode.GEWA_MODULATED_SIGNAL:
                                capturedSignal = signalDataMarshaller.GetGewaModulatedSignalFromData();
                                break;
                            default:
                                capturedSignal = signalDataMarshaller.GetModulatedSignalFromData();
                                break;
                        }
                        
                        siea = new SignalEventArgs(capturedSignal, null, SignalEventAction.MODULATED_SIGNAL);
                        break;

                    case RrPicoBulkCommandsEnum.BC_SIGNAL_CAPTURE_ERR:
                        // bulkDataIn.Status goes to the firmware-status constructor, which maps
                        // the code to a readable message.
                        var ex = new ObvaRoPicoException(bulkDataIn.Status);
                        siea = new SignalEventArgs(null, ex, SignalEventAction.EXCEPTION);
                        break;
                    
                    default:
                        var ex2 = new ObvaRoPicoException("Unknown bulk transfer type returned from device.");
                        siea = new SignalEventArgs(null, ex2, SignalEventAction.EXCEPTION);
                        break;
                }
            }
            catch (Exception ex)
            {
                siea = new SignalEventArgs(null, ex, SignalEventAction.EXCEPTION);
            }
            
            // The event is raised on a thread-pool thread so handlers never block the bulk-in
            // path. It does not fire for partial packets, when siea is null.
            if (siea != null)
            {
                Task.Run(() => { LearningSignalIn?.Invoke(this, siea); });
            }

            //if expecting more signals return, otherwise reset
            if ((RrPicoBulkCommandsEnum) bulkDataIn.TransferType != RrPicoBulkCommandsEnum.BC_MOD_SIGNAL_PACKET)
            {
                // Any message other than a data packet ends the capture: the timeout timer stops
                // and the marshaller is emptied, so the next capture starts from no data.
                ClearLearningTimeoutTimer();
                signalDataMarshaller.Reset();
                return;
            }
        }
        #endregion

        #region RC signal input
        // RC signal input
        public bool RCDetectorEnabled
        {
            get
            {
                return rcDetectorEnabled;
            }
            // true sends the narrow-band capture request; false sends the same cancel request that
            // CancelSignalInput uses. The field changes only after the transfer succeeds, so a
            // failed request leaves the old value.
            set
            {
                CheckConnected();
                MutexWaitOneHandleError(endPoint0Mutex);
                try
                {
                    RrPicoVendorCommandsEnum control_sig;
                    if (value)
                        control_sig = RrPicoVendorCommandsEnum.VR_NARROW_BAND_CAPTURE;
                    else
                        control_sig = RrPicoVendorCommandsEnum.VR_MOG_SIG_LEARN_CANCEL;

                    usb.ControlTransferOut((int)control_sig);
                    rcDetectorEnabled = value;
                }
                finally
                {
                    endPoint0Mutex.ReleaseMutex();
                }
            }
        }

        public bool RCInputOneShot { get; set; }

        public bool HiSpeedMode { get; set; }

        private bool rcDetectorEnabled;
        private bool waitingForLearningInput;
        private Timer learningTimoutTimer;
        private ModSigCaptureMode modSignalCaptureMode;
        private readonly PicoSignalDataMarshaller signalDataMarshaller;
        #endregion

        #region Async
        public AsyncOutputManager AsyncOutputManager { get; }
        #endregion

        #region ZigBee3 stuff
        public NetworkInfo NetworkInfo { get; set; }

        public Xbee3Controller Xbee3Controller { get; }

        /// <summary>
        /// Unlike most members it does not call CheckConnected. Any non-zero first reply byte means
        /// available.
        /// </summary>
        public bool IsXbee3Available
        {
            get
            {
                MutexWaitOneHandleError(endPoint0Mutex);
                try
                {
                    var ans = usb.ControlTransferIn((int) RrPicoVendorCommandsEnum.VR_GET_ZIGBEE_AVAILABLE, 0, 0);
                    return ans[0] != 0;
                }
                finally
                {
                    endPoint0Mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// messageType is used directly as the bulk command code. Bulk transfers don't use
        /// endPoint0Mutex.
        /// </summary>
        public void SendToXbee3(ushort messageType, byte[] data)
        {
            CheckConnected();
            bulkTransferHandler.BulkOut(messageType, data);
        }
        #endregion

        public Color LedColor
        {
            get
            {
                CheckConnected();
                
                MutexWaitOneHandleError(endPoint0Mutex);
                try
                {
                    var ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_LED_COLOR, 0, 0);
                    // The reply holds red, green and blue in its first three bytes; FromArgb with
                    // three values makes the colour fully opaque.
                    return Color.FromArgb(ans[0], ans[1], ans[2]);
                }
                finally
                {
                    endPoint0Mutex.ReleaseMutex();
                }
            }
            
            set 
            {
                CheckConnected();
                MutexWaitOneHandleError(endPoint0Mutex);
                try
                {
                    // Only R, G and B are sent; the alpha channel is dropped.
                    usb.ControlTransferOut((int)RrPicoVendorCommandsEnum.VR_SET_LED_COLOR, new[] {value.R, value.G, value.B});
                }
                finally
                {
                    endPoint0Mutex.ReleaseMutex();
                }
            }
        }

        public double GetDeviceTemperature()
        {
            CheckConnected();
            
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                var ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_DEVICE_TEMP, 0, 0);
                // The device returns a four-byte float, which is widened to double.
                return BitConverter.ToSingle(ans, 0);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        public double ReadIrAdcVoltage(int powerLevel)
        {
            CheckConnected();
            
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                // powerLevel is passed as the request value; the reply is a four-byte float
                // widened to double.
                var ans = usb.ControlTransferIn((int)RrPicoVendorCommandsEnum.VR_GET_IR_ADC_VOLTAGE, powerLevel, 0);
                return BitConverter.ToSingle(ans, 0);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        public void Test()
        {
            CheckConnected();
            
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                // Sends a fixed raw request code and value that are not in the vendor command
                // enum, under the endpoint-0 mutex.
                usb.ControlTransferOut(48, 34);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }

        public void OldUsbReset()
        {
            CheckConnected();
            
            MutexWaitOneHandleError(endPoint0Mutex);
            try
            {
                // Sends raw request code 128 with no value or data, outside the vendor command
                // enum.
                usb.ControlTransferOut(128);
            }
            finally
            {
                endPoint0Mutex.ReleaseMutex();
            }
        }
    }

    public class ObvaRoPicoException : ObvaRoException
    {
        public ObvaRoPicoException()
        {
        }

        public ObvaRoPicoException(string initMessage) : base(initMessage)
        {
        }

        public ObvaRoPicoException(string initMessage, Exception origEx) : base(initMessage, origEx)
        {
        }

        public ObvaRoPicoException(Rp2040UsbDevice.FirmwareStatusCodes firmwareStatusCodes) : base(CreateMessage(firmwareStatusCodes))
        {
        }

        /// <summary>
        /// The message is built as "ObvaRoPicoException: Error Code: ERR_XBEE3_COMMS_BUSY. Comms
        /// with XBee3 are busy." Any code without a case gets "Unknown error code." after its name
        /// or number.
        /// </summary>
        private static string CreateMessage(Rp2040UsbDevice.FirmwareStatusCodes firmwareStatusCode)
        {
            string GetMessage(Rp2040UsbDevice.FirmwareStatusCodes fsc)
            {
                switch (fsc)
                {
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_IR_SIG_DATA_TOO_LARGE:
                        return "Downloaded signal data is too large for allocated memory.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_IR_RX_BUFF_TOO_SMALL:
                        return "The IR capture buffer (DMA) is not large enough.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_IR_RX_INSUFF_LENGTHS:
                        return "Input signal length array is not large enough.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_IR_RX_INSUFF_SIGDATA:
                        return "Input signal data array is not large enough.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_BULK_TX_BUFF_TOO_SMALL:
                        return "Buffer for bulk transfers is not large enough.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_BULK_TX_NOT_COMPLETE:
                        return "Queuing data for bulk transfer IN failed as transfer in progress.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_UNKNOWN_BULK_COMMAND:
                        return "Unknown bulk command.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_IR_TX_NOT_IMPLEMENTED:
                        return "IR transmission type not implemented.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_XBEE3_NOT_AVAILABLE:
                        return "XBee3 module not available.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_XBEE3_COMMS_BUSY:
                        return "Comms with XBee3 are busy.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_XBEE3_CMD_TOO_LONG:
                        return "The AT command is too long.";
                    case Rp2040UsbDevice.FirmwareStatusCodes.ERR_XBEE_NOT_CMD_MODE:
                        return "The XBee3 is not in command mode.";
                    default:
                        return "Unknown error code.";
                }
            } 
            return $"ObvaRoPicoException: Error Code: {firmwareStatusCode}. {GetMessage(firmwareStatusCode)}";
        }
    }
}
