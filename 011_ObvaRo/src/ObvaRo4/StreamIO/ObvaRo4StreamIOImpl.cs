using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.StreamIO;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo4.StreamIO
{
    /// <summary>
    /// Base of the devices driven through a message stream (ObvaRo4 network box over XPort or XS, ObvaRo-X over IP or USB).
    /// Every device operation is a message sent through an IMessageRouter with the ObvaRo4ProtocolHandler framing;
    /// IR output goes as ASYNC_IR_OUTPUT, answered by ASYNC_IR_OUTPUT_ACK and ASYNC_IR_COMPLETE.
    /// </summary>
    public abstract class ObvaRo4StreamIOImpl : IObvaRo4_III, IDisposable
    {
        /// <summary>
        /// The legacy message types, the byte after the length in every frame. These numbers are the
        /// protocol: a device (and the device stand-in) uses these names, never the numbers. The protocol handler
        /// tests the type byte against the NativeMessageType upload codes too, so none of these may equal them.
        /// </summary>
        public enum MsgType : byte
        {
            SIO_ERROR = 0x01,               // device -> host: [error code] or an ErrMessage record
            DEVICE_VERSION = 0x02,          // reply >= 14 bytes, version = data[12].data[13]
            SERIAL_NO = 0x03,               // reply: 2 bytes, then the serial number as UTF-16LE hex text
            FIRMWARE_ID = 0x04,             // reply: ASCII text
            RESET = 0x05,                   // identify the device (its LED blinks)
            GET_IR_OUTPUTS = 0x06,          // reply: one power level (0-100) per output
            SET_IR_OUTPUTS = 0x07,          // one power level (0-100) per output
            ASYNC_IR_OUTPUT = 0x08,         // u16 sequence, u16 post delay (little-endian), output levels, signal data
            ASYNC_IR_OUTPUT_ACK = 0x09,     // device -> host: u16 sequence big-endian, error code, 0 = NACK
            ASYNC_IR_COMPLETE = 0x0A,       // device -> host: u16 sequence little-endian
            IR_ASYNC_PULSES_ACK = 0x0B,
            GET_CAPTURE_PARAMS = 0x0C,      // reply: the CaptureParams block
            SET_CAPTURE_PARAMS = 0x0D,      // the CaptureParams block
            IR_CAPTURE = 0x0E,              // [0 = signal, 1 = keyboard signal], u32 timeout ms big-endian
            CANCEL_IR_CAPTURE = 0x0F,
            RC_DETECTOR = 0x10,             // [1 = on, 0 = off]
            TEST_SIGNAL = 0x11,             // u32 carrier Hz big-endian, duty cycle %; carrier 0 stops
            CONTINUOUS_IR_OUTPUT = 0x12,    // output levels, signal data
            STOP_CONTINUOUS_IR_OUTPUT = 0x13, // output numbers
            GET_LED_COLOUR = 0x14,          // reply: red, green, blue
            SET_LED_COLOUR = 0x15,          // red, green, blue, pause pulse
            LED_PATTERN = 0x16,             // [0 = rainbow, 1 = SOS]
            GET_PORT_DRIVE_MODES = 0x17,    // reply: one PortDriveMode per output
            SET_PORT_DRIVE_MODES = 0x18,
            SET_GLOBAL_NAME = 0x19,
            SET_IP_ASSIGNMENT = 0x1A,
            GET_NETWORK_INFO = 0x1B,        // reply: MAC address (6 bytes), IP address (4 bytes)
            SEND_MODULE_MSG = 0x30,         // [slot][board message]; no reply frame, the board answers in RED_BUS_IN
            RESET_MODULE = 0x31,            // [slot, 1 = factory reset]; reply: 1 if the board was reset
            INDICATE_MODULE_OUTPUT = 0x32,  // [slot]: the box shows that the board sent
            GET_MODULE_REGISTRATION = 0x33, // reply: one ModuleFactory registration byte per board (USB module adaptor)
            DISPLAY_TEXT = 0x34,            // [character set, text]; no text clears the display
            GET_DISPLAY_TYPE = 0x35,        // reply: [display type]
            GET_IR_DISPLAY_MODE = 0x36,     // reply: [mode]
            SET_IR_DISPLAY_MODE = 0x37,
            GET_CLOCK = 0x38,               // reply: the clock bytes
            SET_CLOCK = 0x39,
            GET_BOARD_POWER_LEVELS = 0x3A,  // reply: one u16 per supply, millivolts, big-endian
            NARROW_BAND_UPLOAD = 0x40,      // device -> host: a signal block from the RC detector
            WIDE_BAND_UPLOAD = 0x41,        // device -> host: a learned signal block
            STORE_NARROW_BAND_UPLOAD = 0x42,
            STORE_WIDE_BAND_UPLOAD = 0x43,
            RED_BUS_IN = 81,                // device -> host: module message
            NATIVE_MSG_ESCAPE = 0xFF        // device -> host: native reply, native type follows the escape
        }

        /// <summary>
        /// Milliseconds an XS1 based device needs to boot after a reset.
        /// </summary>
        public const int XS1_REBOOT_TIME = 5000;

        /// <summary>
        /// Signal lengths count at 2 MHz; the carrier count is 65535 - 6 MHz / carrier.
        /// </summary>
        private const double LengthCountsPerMs = 2000;
        private const double ModFreqClock = 6000000;

        protected IMessageRouter messageRouter;
        protected readonly IMessageRouter protocolHandler;
        protected LocationInfo locationInfo;
        protected OutputListUtil outputListUtil;
        protected string firmwareVersion;
        private readonly AsyncProtocolHandler asyncProtocolHandler;
        private AsyncOutputManager asyncOutputManager;
        private ObvaRo4SignalDataCache signalDataCache;
        private ISignalDataMarshaller signalDataMarshaller;
        private EventWaitHandle rr4Lock;
        private Mutex outputMutex;
        private bool rcDetectorEnabled;
        /// <summary>
        /// The kind of the last capture started: 0 a modulated signal, 1 a keyboard signal.
        /// </summary>
        private byte captureKind;

        public event EventHandler<SignalEventArgs> LearningSignalIn;
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;
        public event EventHandler<IROutputChangedEventArgs> IROutputsChanged;
        public event EventHandler<ConnStateChangedEventArgs> ConnStateChanged;

        /// <summary>
        /// Requests go through retryMessageRouter; the IR data uploads are taken from protocolHandler, the
        /// router that reads the stream.
        /// </summary>
        protected ObvaRo4StreamIOImpl(IMessageRouter retryMessageRouter, IMessageRouter protocolHandler, LocationInfo.ObvaRoType rrType)
        {
            messageRouter = retryMessageRouter ?? protocolHandler;
            this.protocolHandler = protocolHandler ?? retryMessageRouter;
            if (messageRouter == null) return;
            asyncProtocolHandler = new AsyncProtocolHandler(messageRouter, rrType);
            messageRouter.ConnectionStateChanged += (s, e) =>
            {
                // The device keeps its enabled outputs: they are read on connect, so output goes to them.
                if (e.ConnectionState == ConnectionStatus.CONNECTED) _ = EnabledIROutputs;
                ConnStateChanged?.Invoke(this, e);
            };
            this.protocolHandler.WideBandIrDataEvent += (s, msg) => OnSignalIn(msg, LearningSignalIn);
            this.protocolHandler.NarrowBandIrDataEvent += (s, msg) =>
            {
                OnSignalIn(msg, RCDetectorSignalIn);
                if (RCInputOneShot) RCDetectorEnabled = false;
            };
        }

        /// <summary>
        /// The message stream of a network unit: TCP to the XPort serial port.
        /// </summary>
        protected static ObvaRo4ProtocolHandler CreateTcpProtocolHandler(IPAddress ipAddress)
        {
            return new ObvaRo4ProtocolHandler(new TcpConn(XPort.ObvaRo4XPort.XPORT_SERIAL_COMM_PORT, ipAddress));
        }

        /// <summary>
        /// Reads the serial number and version into info, once, while connected.
        /// </summary>
        protected void ReadDeviceVersion(DeviceInfo info)
        {
            if (!IsConnected || info.ProductDescriptor.Version != new Version(0, 0)) return;
            var ret = messageRouter.SendMessage(MsgType.SERIAL_NO, null, true);
            info.SerialNumber = DeviceInfo.CheckAndConvertSerialNumber(Encoding.Unicode.GetString(ret.data, 2, ret.data.Length - 2).TrimEnd('\0'), true);
            ret = messageRouter.SendMessage(MsgType.DEVICE_VERSION, null, true);
            if (ret.data.Length >= 14) info.ProductDescriptor.Version = new Version(ret.data[12], ret.data[13]);
        }

        public virtual LocationInfo LocationInformation
        {
            get => locationInfo;
            set => locationInfo = value;
        }

        public abstract DeviceInfo DeviceInformation { get; }

        public bool IsConnected => messageRouter != null && messageRouter.ConnectionState == ConnectionStatus.CONNECTED;

        public virtual void Connect()
        {
            messageRouter.Connect();
        }

        public virtual void Disconnect()
        {
            messageRouter.Disconnect();
        }

        public string FirmwareVersion
        {
            get
            {
                if (firmwareVersion == null)
                {
                    var ret = messageRouter.SendMessage(MsgType.FIRMWARE_ID, null, true);
                    firmwareVersion = Encoding.ASCII.GetString(ret.data).TrimEnd('\0');
                }
                return firmwareVersion;
            }
        }

        public virtual void Blink()
        {
            messageRouter.SendMessage(MsgType.RESET, null, true);
        }

        /// <summary>
        /// Stops (or starts again) the keep-alive poll of the retry router.
        /// </summary>
        public void DisableRetryPolling(bool disable)
        {
            if (messageRouter is RetryMessageRouter retryRouter)
                retryRouter.IsConnectionPollingDisabled = disable;
        }

        public virtual NetworkInfo NetworkInfo
        {
            get
            {
                var ipLoc = (ObvaRo4IpLocationInfo)locationInfo;
                return new NetworkInfo
                {
                    MacAddress = IpUtils.MacAddrBytesToStr(ipLoc.MACAddress), IpAddress = ipLoc.IPAddress,
                    IpAssignment = NetworkInfo.AddressAssignEnum.Unknown
                };
            }
            set
            {
                messageRouter.SendMessage(MsgType.SET_IP_ASSIGNMENT,
                    new[] { (byte)value.IpAssignment }.Concat(value.IpAddress?.GetAddressBytes() ?? new byte[4]).ToArray(), true);
            }
        }

        /// <summary>
        /// A network unit is reset through the XS UDP reset command, and takes XS1_REBOOT_TIME to come back.
        /// </summary>
        public virtual void ResetDevice(bool factory)
        {
            var ipLoc = (ObvaRo4IpLocationInfo)locationInfo;
            XSUdpUtil.UdpReset(ipLoc.MACAddress, ipLoc.IPAddress);
            firmwareVersion = null;
            Thread.Sleep(XS1_REBOOT_TIME);
        }

        #region Locking

        protected virtual EventWaitHandle CreateRr4GlobalWaitHandle()
        {
            return FeatureSet.CreateGlobalWaitHandle(true, EventResetMode.AutoReset, "ObvaRo.ObvaRo4.RR4_" + LocationInformation.GetUniqueKey());
        }

        protected virtual Mutex CreateRr4OutputMutex()
        {
            return FeatureSet.CreateGlobalMutex(false, "ObvaRo.ObvaRo4.RR_SIG_OUT_" + LocationInformation.GetUniqueKey());
        }

        public void LockRR4()
        {
            (rr4Lock ??= CreateRr4GlobalWaitHandle()).WaitOne();
        }

        public void ReleaseRR4()
        {
            (rr4Lock ??= CreateRr4GlobalWaitHandle()).Set();
        }

        #endregion

        #region IR outputs

        public abstract int NumIROutputs { get; }

        public void EnableIROutput(int output, int power)
        {
            outputListUtil.SetIROutput(output, power);
            WriteIROutputs();
        }

        public void DisableIROutput(int output)
        {
            outputListUtil.RemoveIROutput(output);
            WriteIROutputs();
        }

        public void SetAllIROutputsEnabled(bool onOff)
        {
            for (int port = 1; port <= NumIROutputs; port++)
            {
                if (onOff) outputListUtil.SetIROutput(port, 100);
                else outputListUtil.RemoveIROutput(port);
            }
            WriteIROutputs();
        }

        /// <summary>
        /// Read from the device while connected, otherwise the last state known here.
        /// </summary>
        public OutputList EnabledIROutputs
        {
            get
            {
                if (IsConnected)
                {
                    byte[] levels = messageRouter.SendMessage(MsgType.GET_IR_OUTPUTS, null, true).data;
                    for (int port = 1; port <= levels.Length && port <= NumIROutputs; port++)
                    {
                        if (levels[port - 1] == 0) outputListUtil.RemoveIROutput(port);
                        else outputListUtil.SetIROutput(port, levels[port - 1]);
                    }
                }
                return outputListUtil.GetIROutputs();
            }
            set
            {
                outputListUtil.ClearAllOutputs();
                foreach (OutputPort op in value)
                    outputListUtil.SetIROutput(op.PortNumber, op.PowerLevel);
                WriteIROutputs();
            }
        }

        private void WriteIROutputs()
        {
            messageRouter.SendMessage(MsgType.SET_IR_OUTPUTS, OutputLevels(outputListUtil.GetIROutputs()), true);
            OnOutputStateChanged();
        }

        /// <summary>
        /// One power level byte per output, 0 for an output not in the list.
        /// </summary>
        protected byte[] OutputLevels(OutputList outputs)
        {
            byte[] levels = new byte[NumIROutputs];
            foreach (OutputPort op in outputs)
                levels[op.PortNumber - 1] = (byte)op.PowerLevel;
            return levels;
        }

        protected void OnOutputStateChanged()
        {
            var args = !LocationInfo.IsObvaRoX(locationInfo.RRType) && (LocationInfo.IsMKI(locationInfo.RRType) || LocationInfo.IsMKII(locationInfo.RRType))
                ? new IROutputChangedEventArgs(OutputListUtil.OutputListToOutputPowerArray(outputListUtil.GetIROutputs(), NumIROutputs))
                : new IROutputChangedEventArgs(outputListUtil.GetIROutputs());
            IROutputsChanged?.Invoke(this, args);
        }

        public PortDriveMode[] PortDriveModes
        {
            get => messageRouter.SendMessage(MsgType.GET_PORT_DRIVE_MODES, null, true).data.Select(b => (PortDriveMode)b).ToArray();
            set => messageRouter.SendMessage(MsgType.SET_PORT_DRIVE_MODES, value.Select(m => (byte)m).ToArray(), true);
        }

        public void SetGlobalName(byte[] nameValue)
        {
            messageRouter.SendMessage(MsgType.SET_GLOBAL_NAME, nameValue, true);
        }

        #endregion

        #region IR output

        public ObvaRo4SignalDataCache SignalDataCache => signalDataCache ??= new ObvaRo4SignalDataCache(this);

        public AsyncOutputManager AsyncOutputManager => asyncOutputManager ??= new AsyncOutputManager(this);

        public void OutputModulatedSignal(IRPacket outSig)
        {
            OutputModulatedSignal(outSig, true);
        }

        /// <summary>
        /// Sends the signal on the enabled outputs and waits for the device to report it complete.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData)
        {
            outputMutex ??= CreateRr4OutputMutex();
            outputMutex.WaitOne();
            try
            {
                var done = new ManualResetEvent(false);
                Exception error = null;
                OutputList outputs = outputListUtil.GetIROutputs();
                SendAsync(outSig, outputs, 0, null, r => { error = r.Error; done.Set(); }, cacheSignalData);
                if (!done.WaitOne(messageRouter.CommTimeout + (int)outSig.SignalLength()))
                    throw new ObvaRo4CommTimeoutException("No IR output complete message from " + messageRouter.ConnectionDescription);
                if (error != null) throw error;
            }
            finally
            {
                outputMutex.ReleaseMutex();
            }
        }

        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, object state, IROutputAsyncCallback asyncCallback)
        {
            OutputIRPacketAsync(irPacket, outputs, 0, state, asyncCallback);
        }

        public void OutputIRPacketAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, IROutputAsyncCallback asyncCallback)
        {
            SendAsync(irPacket, outputs, postSignalDelay, state,
                r => asyncCallback?.Invoke(new IROutputAsyncResult { Error = r.Error, State = r.State, OutputList = outputs }), true);
        }

        private void SendAsync(IRPacket irPacket, OutputList outputs, int postSignalDelay, object state, AsyncMessageCallback callback, bool cacheSignalData)
        {
            byte[] data = OutputLevels(outputs).Concat(SignalDataCache.GetSignalData(irPacket, outputs, cacheSignalData)).ToArray();
            asyncProtocolHandler.FreeToSendMessages();
            asyncProtocolHandler.OutputAsyncMessage(MsgType.ASYNC_IR_OUTPUT, data, postSignalDelay, state, callback,
                TimeSpan.FromMilliseconds(irPacket.SignalLength() + postSignalDelay));
        }

        public void StartContinuousIrOutput(IRPacket irPacket, OutputList outputs)
        {
            byte[] data = OutputLevels(outputs).Concat(SignalDataCache.GetSignalData(irPacket, outputs, true)).ToArray();
            messageRouter.SendMessage(MsgType.CONTINUOUS_IR_OUTPUT, data, true);
        }

        public void StopContinuousIrOutput(int[] outputs)
        {
            messageRouter.SendMessage(MsgType.STOP_CONTINUOUS_IR_OUTPUT, outputs.Select(o => (byte)o).ToArray(), true);
        }

        public void StopContinuousIrOutput(int output)
        {
            StopContinuousIrOutput(new[] { output });
        }

        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            byte[] data = BitConverter.GetBytes(EndianConversion.SwapBytes((uint)carrierFreq)).Concat(new[] { (byte)dutyCycle }).ToArray();
            messageRouter.SendMessage(MsgType.TEST_SIGNAL, data, true);
        }

        public void StopTestSignal()
        {
            StartTestSignal(0, 0);
        }

        #endregion

        #region Signal units

        public static double ConvertLengthToMilliSec(uint length)
        {
            return length / LengthCountsPerMs;
        }

        public static double ConvertLengthToMilliSec(ushort length)
        {
            return ConvertLengthToMilliSec((uint)length);
        }

        public double LengthToMilliSec(uint length)
        {
            return ConvertLengthToMilliSec(length);
        }

        public uint MilliSecToLength(double millis)
        {
            return (uint)Math.Round(millis * LengthCountsPerMs);
        }

        public ushort ModFreqToVal(double modFreq)
        {
            return modFreq <= 0 ? (ushort)0 : (ushort)Math.Round(65535 - ModFreqClock / modFreq);
        }

        #endregion

        #region Signal input

        public ISignalDataMarshaller SignalDataMarshaller => signalDataMarshaller ??= new ObvaRo3SignalDataMarshaller(this);

        /// <summary>
        /// Local sizes of the signal data block sent to the device.
        /// </summary>
        public int MaxNumLengths { get; set; } = 16;
        public int SignalMemorySize { get; set; } = 256;

        public double MinPauseSize
        {
            get => ConvertLengthToMilliSec(ReadCaptureParam(0));
            set => WriteCaptureParam(0, MilliSecToLength(value));
        }

        public double EndOfSignalTimeout
        {
            get => ConvertLengthToMilliSec(ReadCaptureParam(1));
            set => WriteCaptureParam(1, MilliSecToLength(value));
        }

        public int LengthMeasurementDelta
        {
            get => (int)ReadCaptureParam(2);
            set => WriteCaptureParam(2, (uint)value);
        }

        public int ModFreqPeriodsToMeasure
        {
            get => (int)ReadCaptureParam(3);
            set => WriteCaptureParam(3, (uint)value);
        }

        /// <summary>
        /// The capture parameters block: min pause, end of signal timeout (length counts), length measurement
        /// delta, carrier periods to measure; each a u32, big-endian.
        /// </summary>
        private uint ReadCaptureParam(int index)
        {
            byte[] block = messageRouter.SendMessage(MsgType.GET_CAPTURE_PARAMS, null, true).data;
            return EndianConversion.SwapBytes(BitConverter.ToUInt32(block, index * 4));
        }

        private void WriteCaptureParam(int index, uint value)
        {
            byte[] block = messageRouter.SendMessage(MsgType.GET_CAPTURE_PARAMS, null, true).data;
            Array.Copy(BitConverter.GetBytes(EndianConversion.SwapBytes(value)), 0, block, index * 4, 4);
            messageRouter.SendMessage(MsgType.SET_CAPTURE_PARAMS, block, true);
        }

        public bool HiSpeedMode { get; set; }

        public bool RCInputOneShot { get; set; }

        public bool RCDetectorEnabled
        {
            get => rcDetectorEnabled;
            set
            {
                messageRouter.SendMessage(MsgType.RC_DETECTOR, new[] { (byte)(value ? 1 : 0) }, true);
                rcDetectorEnabled = value;
            }
        }

        /// <summary>
        /// RC detector signals are passed on as they come, so there is no queue to clear.
        /// </summary>
        public void ClearRCSignalInQueue()
        {
        }

        public void GetModulatedSignal(int timeout)
        {
            StartCapture(0, timeout);
        }

        public void GetKeyboardModulatedSignal(int timeout)
        {
            StartCapture(1, timeout);
        }

        private void StartCapture(byte kind, int timeout)
        {
            captureKind = kind;
            byte[] data = new[] { kind }.Concat(BitConverter.GetBytes(EndianConversion.SwapBytes((uint)timeout))).ToArray();
            messageRouter.SendMessage(MsgType.IR_CAPTURE, data, true);
        }

        public void CancelSignalInput()
        {
            messageRouter.SendMessage(MsgType.CANCEL_IR_CAPTURE, null, true);
        }

        /// <summary>
        /// An uploaded signal block becomes a ModulatedSignal (a KeyboardModulatedSignal after a keyboard capture); an empty block means the capture timed out or was
        /// cancelled.
        /// </summary>
        private void OnSignalIn(ObvaRo4ProtocolHandler.ReturnMsg msg, EventHandler<SignalEventArgs> handler)
        {
            SignalEventArgs args;
            try
            {
                if (msg.data.Length == 0)
                {
                    args = new SignalEventArgs(null, null, SignalEventAction.INPUT_CANCELLED);
                }
                else
                {
                    var marshaller = (ObvaRo3SignalDataMarshaller)SignalDataMarshaller;
                    marshaller.AddData(msg.data);
                    IRPacket signal = captureKind == 1 ? marshaller.GetKeyboardModulatedSignalFromData() : marshaller.GetModulatedSignalFromData();
                    args = new SignalEventArgs(signal, null, SignalEventAction.MODULATED_SIGNAL);
                }
            }
            catch (Exception e)
            {
                args = new SignalEventArgs(null, e, SignalEventAction.EXCEPTION);
            }
            handler?.Invoke(this, args);
        }

        #endregion

        public virtual void Dispose()
        {
            asyncOutputManager?.Dispose();
            asyncProtocolHandler?.Dispose();
            if (IsConnected) Disconnect();
        }
    }
}
