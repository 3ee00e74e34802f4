using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using ObvaRo.StreamIO;
using ObvaRo.IR;
using ObvaRo.ObvaRo2;

namespace ObvaRo.ObvaRo2.StreamIO
{
	/// <summary>
	///  ObvaRo2StreamIO supports the full programmable interface
	///  of the ObvaRo2. This is achieved through a simple ASCII interface.
	///  Its use is documented in the ObvaRo2/ObvaRo2 UART Protocol 
	///  document. 
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public class ObvaRo2StreamIOImpl : IObvaRo2, IObvaRo, IDisposable
	{
	
		#region Event Delegates

		/// <summary>
		/// Event raised when a 'LEARNING_MODULATED_SIGNAL' is received.
		/// </summary>
		public event System.EventHandler LearningSignalIn;

		/// <summary>
		/// Event raised when a 'RCDETECTOR_MODULATED_SIGNAL' is received.
		/// </summary>
		public event System.EventHandler RCDetectorSignalIn;

		#endregion

		#region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ObvaRo2StreamIOImpl()
        {
        }

		/// <summary>
		/// Create a ObvaRo2StreamIO object. If this
		/// object is created, the device is immediately connected 
        /// to, but the VersionInformation isn't read.
		/// </summary>
		/// <param name="initIO">The initIO.</param>
		public ObvaRo2StreamIOImpl(IStreamIo initIO)
		{
			io = initIO;
			nextOpTime = DateTime.Now.AddMilliseconds(INTER_OP_PAUSE);
            if (io != null)
            {
                // The mutex is named after the port, so every process using the same port shares
                // this one lock. This serialises learn sequences and commands across processes.
                learnSignalLock = new Mutex(false, "RR2_LEARN_SIG_" + io.IoPortName);
                System.Threading.TimerCallback timerDelegate = new TimerCallback(CommResponseTimeout);
                // The timer is created disarmed; SendMessage arms it for each command and disarms
                // it after the reply.
                timer = new Timer(timerDelegate, this, -1, -1);
                // The handler is attached before Open, so no bytes arriving right after opening
                // are missed.
                io.DataRead += io_DataRead;
                io.Open();
            }
        }

		/// <summary>
		/// Close the control.
		/// </summary>
		public void Dispose()
		{
			if (io != null)
			{
				io.Close();
			}
		}

        public void Connect()
        {
            if (!IsConnected)
            {
                io.Open();
            }
        }

        public void Disconnect()
        {
            io.Close();
        }

        public bool IsConnected
        {
            get { return io != null && io.ConnState == StreamIoConnState.OPEN; }
        }

        #endregion

        #region IObvaRo2 Members

        /// <summary>
        /// Cause the ObvaRo2's blue 'busy' led to blink briefly.
        /// </summary>
        public void Blink()
        {
           try
            {
                // Taking the learn lock first means a blink waits while a learn is in progress,
                // instead of interleaving with it.
                learnSignalLock.WaitOne();
                SendMessage("B");
            }
            finally
            {
                learnSignalLock.ReleaseMutex();
            }
        }

        /// <summary>
         /// Gets and sets the DeviceInformation for the object. Not used for ObvaRo2.
        /// </summary>
        public DeviceInfo DeviceInformation
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// Gets the LocationInformation for the object. Not used for ObvaRo2.
        /// </summary>
        public LocationInfo LocationInformation
        {
            get { return null; }
            set { }
        }
        
        /// <summary>
        /// The modulating frequency is measured by counting a number of periods of the 
        /// modulating frequency. This attribute sets or returns the number of periods measured.
        /// If an incorrect value of the modulating frequency is read from a particular IR signal 
        /// increasing this value may improve the situation.
        /// </summary>
        public int ModFreqPeriodsToMeasure
        {
            get 
            {
              return ReadEEPROM(MODF_PERIOD_COUNT_POS);
            }
            set 
            {
                WriteEEPROM(MODF_PERIOD_COUNT_POS, value);
            }
        }

        /// <summary>
        /// It is desirable that pulses of the same length as measured by a receiver have 
        /// the same measured length(usually in +- 50us), even despite slight change in 
        /// carrier frequency or small timing errors.
        /// This fuzz value is used to correct for slightly different pulse lengths being 
        /// recorded incorrectly. If the value is longer than the length pulses in a received 
        /// signal then effectively a carrier-less received will be output. As a ready reckoner 
        /// a value of about 3us(3x120ns = 360ns) for a 38 kHz  signal signal is about right. 
        /// Values that are too large may result in distortion of the signal. 
        /// </summary>
        public int LengthMeasurementDelta
        {
            get
            {
                return ReadEEPROM(LENGTH_FUZZ_VALUE_POS);
            }
            set
            {
                WriteEEPROM(LENGTH_FUZZ_VALUE_POS, value);
            }
        }

        /// <summary>
        /// The time in ms an IR signal is deemed to be over after activity stops.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                return 0;
            }
            set
            {
                int pVal = 0;
                // The given value is ignored and 0 is always written.
                WriteEEPROM(SIGNAL_END_TIMEOUT_POS, pVal);
            }
        }

        /// <summary>
        /// Whether the ObvaRo2 causes its blue busy LED to blink briefly when a modulated signal is 
        /// successfully received.
        /// </summary>
        public bool BlinkOnSignalRx
        {
            get
            {
                if ((ReadEEPROM(BLINK_CONTROL_POS) & (1 << BLINK_CONTROL_RX_BIT)) != 0)
                {
                    return true;
                }
                return false;
            }
            set
            {
                // The read and the write are done under one lock so that concurrent setters on
                // this object cannot lose each other's change to the other bits.
                try
                {
                    learnSignalLock.WaitOne();
                    // Only bit 0 is cleared here, and then set again if needed; bits 1..7 of the
                    // stored byte are kept.
                    int curVal = ReadEEPROM(BLINK_CONTROL_POS) & 0xfe;
                    if (value)
                    {
                        curVal++;
                    }
                    WriteEEPROM(BLINK_CONTROL_POS, curVal);
                }
                finally
                {
                    learnSignalLock.ReleaseMutex();
                }
            }
        }

        #endregion

        #region IObvaRo2 Methods

		/// <summary>
		/// Read firmware version information from the ObvaRo2.
        /// Note this blocks until the response is 
        /// returned (in an exception-safe manner).
		/// </summary>
		/// <returns>The firmware version information.</returns>
        public String FirmwareVersion
        {
		    get
		    {
		        string res;
                try
                {
                    learnSignalLock.WaitOne();
                    res = SendMessage("I");
                }
                finally
                {
                    learnSignalLock.ReleaseMutex();
                }
                // Replies to "I" begin with 'I'; the rest of the reply is returned as the version
                // string.
                if (res[0] != 'I')
		        {
		            throw new ObvaRo2Exception("Unrecognised response from RR2 while reading firmware ID: " + res);
		        }
		        return res.Substring(1, res.Length - 1);
            }
		}

		/// <summary>
		/// Get an IR signal being received by the ObvaRo2 as a modulated signal.
		/// This returns immediately and the signal is read in a separate thread.
		/// This thread will raise the LearningSignalIn event when data is returned.
        /// A nominal AGC level will always be returned (as ObvaRo2 doesn't support it).
        /// It is recommended that the caller cache the result.
		/// </summary>
		/// <param name="timeout">Timeout in ms for detecting a signal.</param>
		public void GetModulatedSignal(int timeout)
		{
			// Sanity check
			if (this.readThread)
			{
				// Only one learn thread runs at a time; a second call while one is active returns
				// without starting anything or raising an event.
				return;
			}

            Thread readThr = new Thread(new System.Threading.ThreadStart(ReadModulatedSignal));
            readThr.Name = "RR2 Modulated Signal Read Thread";
            readThr.IsBackground = true;
            readThr.Start();

			if (timeout > 0)
			{
				// The timeout runs on its own thread and cancels the learn through
				// CancelSignalInput if no LearningSignalIn event arrives in time.
				SignalInputTimeout tOut = new SignalInputTimeout(timeout, this);
                Thread tOutThread = new Thread(new System.Threading.ThreadStart(tOut.DoTimeout));
                tOutThread.Name = "RR2 Modulated Signal Read Timeout Thread";
                tOutThread.IsBackground = true;
                tOutThread.Start();
			}
		}

		/// <summary>
		/// Reads a modulated signal (of IR information) from a ObvaRo2. 
		/// This method blocks indefinitely until a signal is detected.
		/// </summary>
		/// <returns>The modulated signal.</returns>
		/// <exception cref="ObvaRoException">If any problems were encountered reading
		/// the signal.</exception>		
		protected void ReadModulatedSignal()
		{
			this.readThread = true;
			this.signalInputCancelled = false;
			SignalEventArgs sigArgs = null;
		    ModulatedSignal readSignal = null;
		
			try
			{
                // The learn lock is held for the whole wait, so Blink, FirmwareVersion and EEPROM
                // access block until a signal arrives or the input is cancelled. CancelSignalInput
                // does not take this lock, so it can still get through.
                learnSignalLock.WaitOne();
                SendMessage("S");

                // The "S" reply has already set readWait, so both readData and readWait are reset
                // here. The wait below then covers only the signal message that follows.
                readData.Reset();
                readWait.Reset();
                readWait.WaitOne();

                // An exception is checked before cancellation, so a timeout or read error is
                // reported even if the input was also cancelled.
                if (this.readData.exception != null)
                {
                    sigArgs = new SignalEventArgs(null, readData.exception, SignalEventAction.EXCEPTION);
                }
                else if (this.signalInputCancelled)
                {
                    sigArgs = new SignalEventArgs(readSignal, null, SignalEventAction.INPUT_CANCELLED);
                }
                else if (this.readData.data != null)
                {
                    readSignal = new ObvaRo2ModulatedSignal(readData.data, Guid.NewGuid().ToByteArray());
                    sigArgs = new SignalEventArgs(readSignal, null, SignalEventAction.MODULATED_SIGNAL);
                }
			}
			catch (Exception e)
			{
				sigArgs = new SignalEventArgs(null, e, SignalEventAction.EXCEPTION);
			}
            finally
            {
                // The lock is released and the flag cleared before the event is raised, so a
                // handler may start a new learn. The event is raised even when sigArgs is null.
                this.learnSignalLock.ReleaseMutex();
                this.readThread = false;
                if (LearningSignalIn != null)
                {
                    LearningSignalIn(this, sigArgs);
                }
            }
        }

        /// <summary>
        /// Send an IR signal to be output by ObvaRo2.
        /// </summary>
        /// <param name="outSig">The IR signal to be output.</param>
        /// <param name="doCaching">Whether to cache the send data for later use.</param>
        public void OutputModulatedSignal(IRPacket outSig, bool doCaching)
        {
            OutputModulatedSignal(outSig);
        }
	

        /// <summary>
        /// Send an IR signal to be output by ObvaRo2. Note this does not cache the transmit data..
        /// </summary>
        /// <param name="outSig">The IR signal to be output.</param>
		public void OutputModulatedSignal(IRPacket outSig)
		{
            if (!(outSig is ModulatedSignal))
            {
                throw new ObvaRo2Exception("Can only output signals of type ModulatedSignal.");
            }
            string sendStr = ObvaRo2ModulatedSignal.ModSignalToObvaRo2Data((ModulatedSignal)outSig);
            // The 'P' command carries a signal in the form built by ModSignalToObvaRo2Data.
            try
            {
                learnSignalLock.WaitOne();
                SendMessage("P" + sendStr);
            }
            finally
            {
                learnSignalLock.ReleaseMutex();
            }
        }
        
        /// <summary>
        /// Cancel the receipt of an IR signal (if in progress).
        /// </summary>
        public void CancelSignalInput()
        {
            // The flag is set before sending "T", so ReadModulatedSignal sees it once its wait
            // ends.
            this.signalInputCancelled = true;
            SendMessage("T");
        }

		/// <summary>
		/// Read a byte of device's EEPROM at location given.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <returns>The value of the byte at location.</returns>
		public int ReadEEPROM(int location)
		{
            if (location < 0 || location > 255)
            {
                throw new ObvaRo2Exception("Invalid EEPROM location given: " + location);
            }
            // The location is sent as two hex digits, e.g. 3 gives "ER03".
            string cmd = "ER" + NumToHex(location);
            string result;

            try
            {
                learnSignalLock.WaitOne();
                result = SendMessage(cmd);
            }
            finally
            {
                learnSignalLock.ReleaseMutex();
            }

            // A valid reply is exactly "E" plus two hex digits, e.g. "E1F" = 31.
            if (result[0] != 'E' || result.Length != 3)
            {
                throw new ObvaRo2Exception("Unrecognized return from ObvaRo2 while reading EEPROM: " + result);
            }
			return HexToNum(result[1], result[2]);
		}

		/// <summary>
		/// Write a byte at a location in the device's EEPROM.
		/// </summary>
		/// <param name="location">The location.</param>
		/// <param name="value">The new value.</param>
		public void WriteEEPROM(int location, int value)
		{
            if (location < 0 || location > 255)
            {
                throw new ObvaRo2Exception("Invalid EEPROM location given: " + location);
            }
            if (value < 0 || value > 255)
            {
                throw new ObvaRo2Exception("Invalid EEPROM value given: " + value);
            }
            // Both location and value are sent as two hex digits each, e.g. "EW0301" writes 1 to
            // location 3.
            string cmd = "EW" + NumToHex(location) + NumToHex(value);
            try
            {
                learnSignalLock.WaitOne();
                SendMessage(cmd);
            }
            finally
            {
                learnSignalLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Empty method. Not applicable to ObvaRo2 as lengths are point-specific.
        /// </summary>
        /// <param name="length">If this were implemented the length of the signal.</param>
        /// <returns>0</returns>
        public double LengthToMilliSec(uint length)
        {
            return 0;
        }

        /// <summary>
        /// Empty method. Not applicable to ObvaRo2. Returned lengths are point-specific.
        /// </summary>
        /// <param name="millis">If this were implemented the length of the signal.</param>
        /// <returns>0</returns>
        public uint MilliSecToLength(double millis)
        {
            return 0;
        }

        /// <summary>
        /// Empty method. Not applicable to ObvaRo2. Specific to antenna jack output.
        /// </summary>
        /// <param name="modFreq">If this were implemented the mod. frequency of the antenna jack output.</param>
        /// <returns>0</returns>
        public ushort ModFreqToVal(double modFreq)
        {
            return 0;
        }

        #endregion

		#region Protected Methods

		/// <summary>
		/// Send a message and wait for a response, via write-wait-read mechanism.
		/// Thread-sale using internal mutex mechanism.
		/// Can throw received errors from the ObvaRo as ObvaRo2Exceptions.
		/// </summary>
		/// <param name="msg">The message to send.</param>
		/// <returns>The response.</returns>
		/// <exception cref="ObvaRo2Exception">Any errors will be raised as ObvaRo2Exceptions.</exception>
		protected string SendMessage(String msg)
		{
			// This waits until at least INTER_OP_PAUSE ms have passed since the previous operation
			// finished. It throws if no connection exists.
			PreObvaRoOp();
			try
			{
				String formattedMsg = FormatData(msg);
				char[] formattedChars = formattedMsg.ToCharArray();
				byte[] data = new byte[formattedChars.Length];
				for (int i = 0; i < data.Length; i++)
				{
					// Each char is cut to its low byte, so the message text must be single-byte
					// ASCII to be sent intact.
					data[i] = (byte)formattedChars[i];
				}
				if (this.io != null)
				{
                    // Use a lock to ensure thread safety while waiting for reply to be asynch. read
                    lock (this)
                    {
                        // Reset happens before sending, so a stale reply or exception from an
                        // earlier exchange is not taken as this command's answer.
                        this.readData.Reset();
                        this.readWait.Reset();
                        this.io.SendMsg(data);
                        // The timer is armed only after the bytes are sent. If no ']' arrives
                        // within commTimeOut ms, CommResponseTimeout sets an exception and
                        // releases the wait.
                        this.timer.Change(this.commTimeOut, Timeout.Infinite);
                        this.readWait.WaitOne();
                        if (this.timer != null)
                        {
                            this.timer.Change(Timeout.Infinite, Timeout.Infinite);
                        }
                    }
                }
                if (this.readData.exception != null)
                { 
                    if (this.readData.exception is StreamIOTimeoutException)
                    {
                        // Timeouts are rethrown unchanged so that callers can tell them apart from
                        // other read failures, which are wrapped.
                        throw this.readData.exception;
                    }
					throw new ObvaRo2Exception("Error reading data from device.", readData.exception);
				}
				if (this.readData.data != null)
				{
					String retVal = this.readData.data;
					// A reply starting with '!' is a device error and becomes an exception
					// carrying the decoded error.
					if (retVal[0] == '!')
					{
					    Debug.WriteLine("RR2 error: " + retVal);
                        ObvaRo2Error error = new ObvaRo2Error(retVal);
                        Debug.WriteLine("Error is " + error);
						throw new ObvaRo2Exception(error);
					}

					// Resp might be steered
					Match mat = this.chkRegex.Match(retVal);
					if (mat.Success)
					{
						String contents = mat.Result("${dataString}");
						Debug.WriteLine("Returned data from ObvaRo2: " + contents);
						return contents;
					}
					throw new ObvaRo2Exception("Data returned from ObvaRo2 unrecognized: " + retVal);
				}
				throw new ObvaRo2Exception("No data returned from ObvaRo2.");
			}
			finally
			{
				// The next-operation time is recorded even when the exchange throws, so spacing is
				// kept after failures too.
				PostObvaRoOp();
			}
		}

		/// <summary>
		/// Delays to space out operations to the "ObvaRo2" device.
		/// </summary>
		protected void PreObvaRoOp()
		{
            if (this.io == null)
            {
                throw new ObvaRo2Exception("Not yet connected to a ObvaRo2.");
            }
            // Polls in 10 ms steps, so the actual gap can exceed INTER_OP_PAUSE by up to about 10
            // ms.
            while (DateTime.Compare(DateTime.Now, this.nextOpTime) != 1)
			{
				Thread.Sleep(10);
			}
		}

        /// <summary>
        /// Delays to space out operations to the "ObvaRo2" device.
        /// </summary>
		protected void PostObvaRoOp()
		{
			this.nextOpTime = DateTime.Now.AddMilliseconds(INTER_OP_PAUSE);
		}

        /// <summary>
        /// Convert data into ObvaRo2 form, with surrounding '[' and ']' characters
        /// and a checksum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>the formatted data.</returns>
        public static string FormatData(String data)
        {
            // For example, "B" has char sum 66, so the frame is "[B#42]".
            String checkStr = NumToHex(ObvaRo2StreamIOImpl.CalcCheckSum(data.ToCharArray()));
            return "[" + data + "#" + checkStr + "]";
        }

        /// <summary>
        /// Strip ObvaRo2 formated data into straight ASCII.
        /// </summary>
        /// <param name="inData">The data to convert.</param>
        /// <returns>The converted data.</returns>
        public static string FormatReturn(String inData)
        {
            int stPos = -1;
            int termPos = -1;
            int csPos = -1;
            char[] chars = inData.ToCharArray();
            // The last '[' in the input is used, so any earlier partial frame is ignored.
            for (int i = 0; i < chars.Length; i++)
            {
                if (chars[i] == '[')
                {
                    stPos = i;
                }
            }
            if (stPos == -1)
            {
                throw new ObvaRo2Exception("RR2 read error: No '[' starting message from RR2");
            }
            for (int i = stPos; i < chars.Length; i++)
            {
                if (chars[i] == ']')
                {
                    termPos = i;
                }
            }
            if (termPos == -1)
            {
                throw new ObvaRo2Exception("RR2 read error: No ']' terminating message from RR2");
            }

            for (int i = stPos; i < chars.Length; i++)
            {
                if (chars[i] == '#')
                {
                    csPos = i;
                }
            }
            // The checksum must be exactly two characters, placing '#' three positions before ']'.
            if (csPos > 0 && (termPos - csPos) != 3)
            {
                throw new ObvaRo2Exception("RR2 read error: Not enough checksum characters.");
            }
            // Allow for non-existant checksum witout error
            int lastPos;
            char[] cs = new Char[2];
            if (csPos > 0)
            {
                lastPos = csPos - (stPos + 1);
                cs[0] = chars[csPos + 1];
                cs[1] = chars[csPos + 2];
            }
            else
            {
                lastPos = termPos - (stPos + 1);
            }
		
            char[] result = new Char[lastPos];
            int pos = 0;
            int stPt = stPos + 1;
            while (pos < lastPos)
            {
                result[pos] = chars[stPt];
                pos++;
                stPt++;
            }
            // The checksum covers only the characters between '[' and '#'.
            if (HexToNum(cs) != ObvaRo2StreamIOImpl.CalcCheckSum(result))
            {
                throw new ObvaRo2Exception("Checksum failure on message from ObvaRo2");
            }

            // A valid frame that holds a device error still throws, after the checksum has passed.
            ErrorCheck(result);
            return new String(result);
        }

		/// <summary>
		/// Check character data for a ObvaRo2 error.
		/// </summary>
		/// <param name="data">The data.</param>
		protected static void ErrorCheck(char[] data)
		{
			// Error replies are '!' followed by two hex digits; anything shorter is treated as
			// ordinary data.
			if (data.Length < 3)
			{
				return;
			}
			if (data[0] != '!')
			{
				return;
			}

            int errCode = ObvaRo2StreamIOImpl.HexToNum(new char[] { data[1], data[2] });
            Debug.WriteLine("Raised RR2 error: " + new ObvaRo2Error(errCode));
            throw new ObvaRo2Exception("Error code from ObvaRo: " + errCode);
        }
        
		/// <summary>
		/// Convert a two digit number in hex to its integer value with
		/// the hi and lo nibbles as specified.
		/// </summary>
		/// <param name="hi">The high nibble.</param>
		/// <param name="lo">The low nibble.</param>
		/// <returns>The value of the hex numbers as an int.</returns>
		private static int HexToNum(char hi, char lo)
		{
			return ObvaRo2StreamIOImpl.HexToNum(lo) + ObvaRo2StreamIOImpl.HexToNum(hi) * 16;
		}

		/// <summary>
		/// Convert the first two chars of a char array to a decimal number. 
		/// </summary>
		/// <param name="inHex">The input array of chars representing two digit hex number.</param>
		/// <returns>The decimal value.</returns>
		/// <remarks>Only uses first two characters.</remarks>
		/// <exception cref="ObvaRo2Exception">Thrown if input contains non hex characters.</exception>
        public static int HexToNum(char[] inHex)
        {
            // Fewer than two characters yields 0 rather than an exception.
            if (inHex.Length < 2)
            {
                return 0;
            }
            return ObvaRo2StreamIOImpl.HexToNum(inHex[1]) + ObvaRo2StreamIOImpl.HexToNum(inHex[0]) * 16;
        }

		/// <summary>
		/// Convert a char representing a hex digit into its numerical value.
		/// Exception is thrown unless: '0' <= inHex <= '9'; 'a' <= inHex <= 'f'; or 'A' <= inHex <= 'F' 
		/// </summary>
		/// <param name="inHex"></param>
		/// <returns></returns>
		private static int HexToNum(Char inHex)
		{
			if (inHex >= '0' && inHex <= '9')
			{
				return (byte)(inHex - '0');
			}
			if (inHex >= 'a' && inHex <= 'f')
			{
				return (byte)(inHex - 'a' + 10);
			}
			if (inHex >= 'A' && inHex <= 'F')
			{
                return (byte)(inHex - 'A' + 10);
			}
			throw new ObvaRo2Exception("Invlaid character for HEX to Decimal conversion: " + inHex);
		}
	
		/// <summary>
		/// Convert an integer in the range 0-255 into a two charater hex representation,
		/// with the hi nibble is position 0.
		/// </summary>
		/// <param name="num">The number to convert.</param>
		/// <returns>The two character string representation.</returns>
		public static String NumToHex(int num)
		{
			char[] res = new char[2];
			// Out-of-range input returns two NUL characters instead of throwing, so callers must
			// range-check first. ReadEEPROM and WriteEEPROM do.
			if (num < 0 || num > 255)
			{
				res[0] = (char) 0x0;
				res[1] = (char) 0x0;
				return new String(res);
			}
			// For example, 171 splits into hi 0xA and lo 0xB, giving "AB".
			int hi = (num & 0xf0) >> 4;
			if (hi >= 0 && hi <= 9)
			{
				res[0] = (char)(hi + '0');
			}
			else
			{
				res[0] = (char)(hi + 'A' - 0xa);
			}
			int lo = num & 0x0f;
			if (lo >= 0 && lo <= 9)
			{
				res[1] = (char)(lo + '0');
			}
			else
			{
				res[1] = (char)(lo + 'A' - 0xa);
			}
			return new string(res);
		}

        /// <summary>
        /// See ObvaRo2 UART document for how to calculate checksum.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The checksum as an integer.</returns>
        public static int CalcCheckSum(Char[] data)
        {
            int checkSum = 0;
            for (int i = 0; i < data.Length; i++)
            {
                checkSum += data[i];
            }
            // The checksum is the sum of the character codes modulo 256, e.g. "ER03" = 69+82+48+51
            // = 250 = "FA".
            return checkSum % 256;
        }
        #endregion

		#region IO Events

		/// <summary>
		/// Handle receipt of data asynchronously.
		/// </summary>
		/// <param name="sender">Object invoking the event.</param>
		/// <param name="e">Event contents.</param>
		void io_DataRead(object sender, System.EventArgs e)
		{
			// Sanity check
			if (e is DataReadEventArgs)
			{
				DataReadEventArgs args = (DataReadEventArgs) e;
                if (args.ReadException != null)
                {
                    // A read error releases the waiting sender at once, with the exception in
                    // place of data.
                    this.readData.exception = args.ReadException;
                    this.readWait.Set();
                    return;
                }
				byte[] data = args.ReadData;
				foreach (byte by in data)
				{
					char ch = (char) by;
					switch (readState)
					{
						case ReadState.WAIT_START:
							// Bytes outside a "[...]" frame are discarded.
							if (ch == '[')
							{
								this.readState = ReadState.IN_MSG;
								this.inBuffer = new StringBuilder();
							}
							break;
						case ReadState.IN_MSG:
							// Reached end of message
							if (ch == ']')
							{
								// The frame content is stored without its brackets but still with
								// "#XX"; SendMessage strips that part. The same readWait serves
								// both command replies and learned signals.
								this.readData.data = inBuffer.ToString();
								this.readWait.Set();
								this.readState = ReadState.WAIT_START;
							}
							else
							{
								this.inBuffer.Append(ch);
							}
							break;
					}
				}
            }
        }

        /// <summary>
        /// Callback for when a device response timeout has expired.
        /// </summary>
        /// <param name="state"></param>
        protected void CommResponseTimeout(Object state)
        {
            // This runs on a timer thread and sets the same fields as a read error, so the waiting
            // sender sees a StreamIOTimeoutException.
            this.readData.exception = new StreamIOTimeoutException("No response from ObvaRo2.");
            this.readWait.Set();
        }

		#endregion

		#region Protected Classes

		/// <summary>
		/// Control internal state when doing character by character 
		/// processing of read messages.
		/// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
		protected enum ReadState
		{
			WAIT_START,
			IN_MSG,
			END_MSG
		}

		/// <summary>
		/// Data read by async. event handler, read by
		/// writing method.
		/// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
		protected class ReadData
		{
			/// <summary>
			/// Any exception raised during read.
			/// </summary>
			public Exception exception = null;

			/// <summary>
			/// The data read.
			/// </summary> 
			public string data = null;

			/// <summary>
			/// Setup reading variable before use of write-wait-read mechanism.
			/// </summary>
			public void Reset()
			{
				this.exception = null;
				this.data = null;
			}
		}

        /// <summary>
        /// Waits, sleeping periodically, for modulated IR signal input and
        /// cancels the input if it has not arrived within timeout milliseconds.
        /// </summary>
		private class SignalInputTimeout
		{
		    private ObvaRo2StreamIOImpl rr;
		    private int timeout;
		    private bool waiting;

            public SignalInputTimeout(int initTimeout, ObvaRo2StreamIOImpl initRR)
			{
				timeout = initTimeout;
				rr = initRR;
				waiting  = true;
				// Subscribe for notification of signal detection
				rr.LearningSignalIn += new EventHandler(SignalDataIn);
			}

			/// <summary>
			/// Block until timeout expires or the signal is in.
			/// </summary>
			public void DoTimeout()
			{
				int totalWait = 0;
				int sleepTime = 100;
				// The wait is checked every 100 ms, so the effective timeout is rounded up to a
				// multiple of 100, e.g. 250 ms becomes 300 ms.
				while (waiting && totalWait < timeout)
				{
                    Thread.Sleep(sleepTime);
					totalWait += sleepTime;
				}

				// If waiting hasn't been cleared, then we timed out
				if (waiting)
				{
                    Debug.WriteLine("Timeout out RR2 signal input, cancelling...");
                    rr.CancelSignalInput();
                }
                // Unsubscribe for notification of signal input
				rr.LearningSignalIn -= new EventHandler(SignalDataIn);
			}

			/// <summary>
			/// Clear waiting so we don't cancel.
			/// </summary>
			/// <param name="sender">Object responding to event.</param>
			/// <param name="e">The event.</param>
			public void SignalDataIn(object sender, System.EventArgs e)
			{
				// Any LearningSignalIn event clears this, including cancelled and exception
				// results, not only received signals.
				waiting = false;
			}
		}
        #endregion

		#region Instance Variables

        /// <summary>
        /// EEPROM location of the number of modulation periods to measure.
        /// </summary>
        protected const int MODF_PERIOD_COUNT_POS = 0;

        /// <summary>
        /// EEPROM location of the length measurement fuzz value.
        /// </summary>
        protected const int LENGTH_FUZZ_VALUE_POS = 1;

        /// <summary>
        /// EEPROM location of the end of signal timeout.
        /// </summary>
        protected const int SIGNAL_END_TIMEOUT_POS = 2;

        /// <summary>
        /// EEPROM location of the blink control flags.
        /// </summary>
        protected const int BLINK_CONTROL_POS = 3;

        /// <summary>
        /// Bit in the blink control flags for blinking on signal receipt.
        /// </summary>
        protected const int BLINK_CONTROL_RX_BIT = 0;
		
		/// <summary>
        /// Constant defining the inter operation pause in milliseconds. 
		/// </summary>
        public const int INTER_OP_PAUSE = 60;	
		
		/// <summary>
        /// StreamIO extension to use to communicate with the ObvaRo2.
		/// </summary>
		internal ObvaRo.StreamIO.IStreamIo io;

		/// <summary>
		/// When next ObvaRo operation can be sent (used to space out operations).
		/// </summary>
		protected System.DateTime nextOpTime;

        /// <summary>
        /// Manage lock to ensure only one thread sending learn command sequence.
        /// </summary>
        protected Mutex learnSignalLock;
		
		/// <summary>
		/// True if receiving IR signal input has been cancelled.
		/// </summary>
		protected bool signalInputCancelled;
		
		/// <summary>
		/// Reading IR signal from device.
		/// </summary>
		protected ObvaRo2StreamIOImpl.ReadState readState;
		
		/// <summary>
		/// Data read from device. Interplay with io_DataRead() event handler.
		/// </summary>
		protected ObvaRo2StreamIOImpl.ReadData readData = new ObvaRo2StreamIOImpl.ReadData();
		
		/// <summary>
		/// Handle 'write-wait-read' mechanism to communicate with ObvaRo.
		/// </summary>
		protected ManualResetEvent readWait = new ManualResetEvent(false);

		/// <summary>
		/// String buffer used to build up messages from device.
		/// </summary>
		protected StringBuilder inBuffer;

        /// <summary>
        /// Timeout for cmmunication response be RR2.
        /// </summary>
        protected int commTimeOut = 3000;

        /// <summary>
        /// Timer used to timeout communications to/from RR2.
		/// </summary>
		protected System.Threading.Timer timer = null;
    
        /// <summary>
        /// True while reading an IR signal from ObvaRo2.
        /// </summary>
        protected bool readThread;

		/// <summary>
		/// Used to parse checksum characters provided in output from RedRats.
		/// </summary>
		protected Regex chkRegex = new Regex(@"(?<dataString>.*)#[0-9A-F]{2}");

    #endregion
}
}
