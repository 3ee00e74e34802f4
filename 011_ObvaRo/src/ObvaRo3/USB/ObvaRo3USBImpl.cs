/*
 * Controls a USB infrared transceiver. Settings, status and short commands travel as vendor
 * requests on endpoint 0, while captured and outgoing signal data travel as bulk transfers tagged
 * with a transfer-type code. GetInstance keeps one instance per device name in the shared
 * CypressUsbDevice registry. Each instance opens named mutexes so that output, learning and RC
 * detection on one device run one at a time, and sigOutLock is taken before learnSignalLock or
 * endPoint0. A learning capture runs on a short-lived thread that raises LearningSignalIn once.
 * The RC detector runs a reader thread that feeds rcSignalInQueue, and a consumer thread started
 * in Init drains that queue into RCDetectorSignalIn.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Threading;

using ObvaRo.Util;
using ObvaRo.IR;
using ObvaRo.Usb;
using ObvaRo.Usb.Windows.Cypress;
using ObvaRo.Usb.Windows.Cypress.Driver;

namespace ObvaRo.ObvaRo3.USB
{
    public class ObvaRo3USBImpl : ObvaRo.Usb.Windows.Cypress.RrCypressFirmwareDevice, IObvaRo3, II2CMaster
    {
        /// <summary>
        /// Vendor request codes, passed as the request argument of VendorRequestIn and
        /// VendorRequestOut. Each property and command below sends one of them.
        /// </summary>
        internal const int VR_RR3_FW_VERSION = 0xB1;
        internal const int VR_RR3_MODSIG_CAPTURE = 0xB2;
        internal const int VR_RR3_MODSIG_OUTPUT = 0xB3;
        internal const int VR_RR3_IRDAPKT_CAPTURE = 0xB4;
        internal const int VR_RR3_IRDAPKT_OUTPUT = 0xB5;
        internal const int VR_RR3_STOP_CAPTURE = 0xB6;
        internal const int VR_RR3_SET_IR_PARAM = 0xB7;
        internal const int VR_RR3_GET_IR_PARAM = 0xB8;
        internal const int VR_RR3_RED_LED_BLINK = 0xB9;
        internal const int VR_RR3_READ_SER_NO = 0xBA;
        internal const int VR_RR3_RC_DET_ENABLE = 0xBB;
        internal const int VR_RR3_RC_DET_DISABLE = 0xBC;
        internal const int VR_RR3_RC_DET_STATUS = 0xBD;
        internal const int VR_RR3_FLASH_CAPTURE = 0xBE;
        internal const int VR_RR3_KEYMODSIG_CAPTURE = 0xBF;
        internal const int VR_RR3_FLASHSIG_OUTPUT = 0xc0;
        internal const int VR_RR3_MODSIG_CAP_HI_SPEED = 0xc1;
        internal const int VR_RR3_KEYMODSIG_CAP_HI_SPEED = 0xc2;
        internal const int VR_RR3_TEST_SIG_START = 0xc3;
        internal const int VR_RR3_TEST_SIG_STOP = 0xc4;
        internal const int VR_RR3_SET_DUTY_CYCLE = 0xc5;
        internal const int VR_RR3_I2C_WRITE = 0xc6;
        internal const int VR_RR3_I2C_READ = 0xc7;
        internal const int VR_RR3_SET_IO_PIN_LEVEL = 0xc8;
        /// <summary>
        /// Transfer-type codes for bulk transfers. Incoming data is compared against them through
        /// GetTransferType, and outgoing data is tagged with them in BulkOut. The readers handle a
        /// type of 1 separately, as an error report.
        /// </summary>
        internal const int MOD_SIGNAL_IN = 0x20;
        internal const int MOD_SIGNAL_OUT = 0x21;
        internal const int IRDA_PKT_IN = 0x22;
        internal const int IRDA_PKT_OUT = 0x23;
        internal const int FLASH_CODE_IN = 0x24;
        internal const int KEY_MOD_SIGNAL_IN = 0x25;
        internal const int MOD_SIG_CONST_START_OUT = 0x26;
        const int VR_IN = 0x01;
        /// <summary>
        /// Parameter selectors, passed as the value argument of VR_RR3_GET_IR_PARAM and
        /// VR_RR3_SET_IR_PARAM. There is one per receive option property.
        /// </summary>
        internal const int IR_IO_MAX_LENGTHS = 0x01;
        internal const int IR_IO_PERIODS_MF = 0x02;
        internal const int IR_IO_SIG_MEM_SIZE = 0x03;
        internal const int IR_IO_LENGTH_FUZZ = 0x04;
        internal const int IR_IO_SIG_TIMEOUT = 0x05;
        internal const int IR_IO_MIN_PAUSE = 0x06;
        
        /// <summary>
        /// Inclusive bounds that the static Check methods enforce before a receive option is
        /// written, so the setters throw rather than clamp. MIN_SIG_DATA_SIZE and MAX_SIG_DATA_SIZE
        /// are 256 and 2048, and the timeout and pause limits are in milliseconds.
        /// </summary>
        public const int MIN_MAX_LEN_NUM = 8;
        public const int MAX_MAX_LEN_NUM = 255;
        public const int MIN_MF_PERIOD_CNT = 1;
        public const int MAX_MF_PERIOD_CNT = 255;
        public const int MIN_SIG_DATA_SIZE = 0x0100;
        public const int MAX_SIG_DATA_SIZE = 0x0800;
        public const int MIN_LENGTH_FUZZ = 0;
        public const int MAX_LENGTH_FUZZ = 255;
        public const int MIN_TIMEOUT_SIZE = 5;
        public const int MAX_TIMEOUT_SIZE = 2000;
        public const double MIN_MIN_PAUSE = 2.0;
        public const double MAX_MIN_PAUSE = 30.0;

        /// <summary>
        /// Named mutexes shared by every instance built for the same device name. sigOutLock guards
        /// the signal path and learnSignalLock guards a learning capture. rcSignalLock is held by
        /// the RC reader thread for its whole run, so two readers on one device cannot hold it at
        /// once.
        /// </summary>
        readonly Mutex sigOutLock, learnSignalLock, rcSignalLock;
        /// <summary>
        /// readThread is set while a learning read runs, and a new learning request returns early
        /// while it is set. rcDetectorOwnership marks that this instance's reader thread holds
        /// rcSignalLock. rcDetectorEnabled records what this instance last switched on or off, and
        /// it is the flag the finalizer checks. oneShotRCInput makes the reader switch the detector
        /// off after each signal.
        /// </summary>
        bool readThread, rcDetectorOwnership, rcDetectorEnabled, oneShotRCInput;
        /// <summary>
        /// Hand-off between the RC reader thread, which enqueues SignalEventArgs and pulses, and
        /// the consumer thread, which dequeues them and raises RCDetectorSignalIn. Every access
        /// happens under a lock on the queue object itself.
        /// </summary>
        readonly Queue rcSignalInQueue = new Queue();
        ObvaRo3LocationInfo locationInfo;
        /// <summary>
        /// enableRcOnResume remembers across a suspend that the detector was on, so
        /// PowerModeChangedEventHandler can switch it back on at resume. disposed makes any later
        /// Dispose(true) do nothing.
        /// </summary>
        bool enableRcOnResume, disposed;
        SignalDataCache sigDataCache;
        readonly ObvaRo3SignalDataMarshaller signalDataMarshaller;
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn, LearningSignalIn;

        /// <summary>
        /// Private, so instances come only from GetInstance. The mutexes are created before Init
        /// runs, and IsConnected is set to true here and never changes afterwards.
        /// </summary>
        ObvaRo3USBImpl(string devName)
            : base(devName)
        {
            // Each mutex name is a fixed prefix plus devName. Two instances for the same device
            // therefore share locks, while different devices do not. Each mutex is created with
            // false as the initial-ownership argument.
            const string RR_SIG_OUT_MUTEX_PREFIX = "ObvaRo.ObvaRo3.RR_SIG_OUT_";
            const string RR_LEARN_SIG_MUTEX_PREFIX = "ObvaRo.ObvaRo3.RR_LEARN_SIG_";
            const string RR_RC_SIG_MUTEX_PREFIX = "ObvaRo.ObvaRo3.RR_RC_SIG_";
            sigOutLock = FeatureSet.CreateGlobalMutex(false, RR_SIG_OUT_MUTEX_PREFIX + devName);
            learnSignalLock = FeatureSet.CreateGlobalMutex(false, RR_LEARN_SIG_MUTEX_PREFIX + devName);
            rcSignalLock = FeatureSet.CreateGlobalMutex(false, RR_RC_SIG_MUTEX_PREFIX + devName);
            signalDataMarshaller = new ObvaRo3SignalDataMarshaller(this);
            Init();
            IsConnected = true;
        }

        /// <summary>
        /// Runs only the non-disposing branch of Dispose. That branch avoids the mutexes and events
        /// and just sends a raw disable request if rcDetectorEnabled is set.
        /// </summary>
        ~ObvaRo3USBImpl()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        public void Connect()
        { }

        public void Disconnect()
        { }

        public bool IsConnected { get; }

        /// <summary>
        /// Prepares the instance once. It resets the RC pipe, hooks power and session events
        /// outside the server process, starts the queue consumer thread and builds the signal data
        /// cache.
        /// </summary>
        void Init()
        {
            bool success = false;
            try
            {
                // Waits at most 50 ms for the EP2_IN lock. If another holder has it, the pipe
                // reset is skipped instead of blocking construction. The 30 ms sleep follows
                // ResetPipe while the lock is still held.
                success = endPoint2In.WaitOne(50, false);
                if (success)
                {
                    driver.ResetPipe((int)Pipes.EP2_IN);
                    Thread.Sleep(30);
                }
            }
            catch (Exception) { }
            finally
            {
                // success is true only when the wait returned true, so the mutex is released only
                // if it was taken. Any exception from the wait or the reset is ignored.
                if (success)
                    endPoint2In.ReleaseMutex();
            }

            // We want to switch off the RC detector when the PC goes to sleep, and 
            // resume afterwards (if it was on), but only do this outside the server process.
            if (!IS_SERVER_PROCESS)
            {
                Microsoft.Win32.SystemEvents.PowerModeChanged += PowerModeChangedEventHandler;
                Microsoft.Win32.SystemEvents.SessionEnding += SessionEndingEventHandler;
            }
            // The consumer is a background thread that loops for the life of the process. It
            // starts even if the RC detector is never used, and it sleeps on the queue monitor
            // while there is nothing to deliver.
            Thread t = new Thread(ProcessRCSignalInQueue)
            {
                Name = "RC signal in queue processing thread.",
                IsBackground = true
            };
            t.Start();

            // Created last and given this instance. OutputModulatedSignal gets its signal bytes
            // through this cache.
            sigDataCache = SignalDataCache.CreateInstance(this);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// With disposing true, it unhooks the system events, switches the RC detector off if this
        /// instance owns the reader thread and the device reports the detector on, closes the
        /// driver and marks the instance disposed. With disposing false, it only sends the disable
        /// request when rcDetectorEnabled is set, without taking endPoint0. Exceptions from either
        /// path are swallowed, so disposal does not throw.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (!disposed)
                    {
                        if (!IS_SERVER_PROCESS)
                        {
                            Microsoft.Win32.SystemEvents.PowerModeChanged -= PowerModeChangedEventHandler;
                            Microsoft.Win32.SystemEvents.SessionEnding -= SessionEndingEventHandler;
                        }
                        // Ownership is checked first, so an instance that never started a reader
                        // does not switch off a detector used elsewhere. Reading RCDetectorEnabled
                        // queries the device.
                        if (rcDetectorOwnership && RCDetectorEnabled)
                        {
                            RCDetectorEnabled = false;
                        }
                        driver.CloseDriver();
                        disposed = true;
                    }
                }
                else
                {
                    //Ensure RC detector is disable before forgetting about this ObvaRo3.
                    if (rcDetectorEnabled)
                    {
                        driver.VendorRequestIn(VR_RR3_RC_DET_DISABLE, 0, 0, 1);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Disposes every registered ObvaRo3USBImpl with disposing true. Entries of other types
        /// make the as cast yield null and are skipped.
        /// </summary>
        public static void DisposeOfAll()
        {
            IEnumerator<CypressUsbDevice> listEnum = CypressUsbDevice.instances.Values.GetEnumerator();
            while (listEnum.MoveNext())
            {
                ObvaRo3USBImpl rr = listEnum.Current as ObvaRo3USBImpl;
                rr?.Dispose(true);
            }
            // This clears every entry in the shared registry, including devices that are not
            // ObvaRo3USBImpl and were not disposed.
            CypressUsbDevice.instances.Clear();
        }

        // We want to switch off the RC detector when the PC goes to sleep, and 
        // resume afterwards (if it was on).
        public void PowerModeChangedEventHandler(object sender, Microsoft.Win32.PowerModeChangedEventArgs e)
        {
            // Only Suspend and Resume are handled. Other mode changes leave the detector as it is.
            switch (e.Mode)
            {
                case Microsoft.Win32.PowerModes.Resume:
                    if (enableRcOnResume)
                    {
                        // The flag is cleared only after re-enabling returns. If the setter
                        // throws, enableRcOnResume stays true and the next Resume tries again.
                        RCDetectorEnabled = true;
                        enableRcOnResume = false;
                    }
                    break;
                case Microsoft.Win32.PowerModes.Suspend:
                    // Queries the device and remembers to re-enable only when the detector was
                    // actually on. A detector that was off before sleep therefore stays off after
                    // resume.
                    if (RCDetectorEnabled)
                    {
                        RCDetectorEnabled = false;
                        enableRcOnResume = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Switches the detector off when the session ends. enableRcOnResume is not set here, so
        /// nothing turns the detector back on afterwards.
        /// </summary>
        public void SessionEndingEventHandler(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            if (RCDetectorEnabled)
            {
                RCDetectorEnabled = false;
            }
        }

        /// <summary>
        /// Delegates with DeviceType.ObvaRo, so only ObvaRo3 and ObvaRo3_II locations are returned.
        /// </summary>
        public static IList<LocationInfo> FindDevices()
        {
            List<LocationInfo> devList = new List<LocationInfo>();
            devList.AddRange(FindDevices(CyUSBWrapper.DeviceType.ObvaRo));
            return devList;
        }

        public static IList<LocationInfo> FindDevices(CyUSBWrapper.DeviceType deviceType)
        {
            // Locked on the type object, so enumerations in this process run one at a time. Any
            // deviceType other than ObvaRo has no matching case, and the list comes back empty.
            lock (typeof(ObvaRo3USBImpl))
            {
                List<LocationInfo> locList = new List<LocationInfo>();
                string[] devArray = USBUtil.FindUSBDevices(deviceType);
                foreach (string devStr in devArray)
                {
                    CypressUsbDevice cud = new CypressUsbDevice(devStr);
                    UsbDeviceInfo di = cud.DeviceInformation;
                    switch (deviceType)
                    {
                        case CyUSBWrapper.DeviceType.ObvaRo:
                            // Only the ObvaRo3 and ObvaRo3_II product IDs are listed. A
                            // CypressUsbDevice is created for each path just to read its
                            // descriptor.
                            if (di.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo3
                                || di.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo3_II)
                            {
                                // The location keeps both the serial number and the device path
                                // string.
                                locList.Add(new ObvaRo3LocationInfo(di.SerialNumber, devStr));
                            }
                            break;
                    }
                }
                return locList;
            }
        }

        /// <summary>
        /// Keeps a single instance per device name in the shared registry. A null name returns
        /// null, and an existing ObvaRo3USBImpl is returned as it is. An entry of another
        /// CypressUsbDevice type under the same name is removed and replaced. Construction,
        /// including Init, happens while the registry lock is held, so two callers asking for the
        /// same new name get the same object.
        /// </summary>
        public static ObvaRo3USBImpl GetInstance(string devName)
        {
            lock (CypressUsbDevice.instances)
            {
                if (devName == null)
                    return null;

                if (CypressUsbDevice.instances.ContainsKey(devName))
                {
                    CypressUsbDevice rrdevice = CypressUsbDevice.instances[devName];
                    if (rrdevice is ObvaRo3USBImpl)
                        return (ObvaRo3USBImpl)rrdevice;
                    CypressUsbDevice.instances.Remove(devName);
                }
                ObvaRo3USBImpl rr = new ObvaRo3USBImpl(devName);
                CypressUsbDevice.instances.Add(devName, rr);
                return rr;
            }
        }

        /// <summary>
        /// Re-enumerates the bus on every call and picks the first location whose serial number
        /// matches. It returns null when no location matches or when GetObvaRo does not yield an
        /// ObvaRo3USBImpl.
        /// </summary>
        public static ObvaRo3USBImpl GetInstance(int serialNumber)
        {
            IList<LocationInfo> devList = FindDevices();
            return devList.Cast<ObvaRo3LocationInfo>().FirstOrDefault(li => li.SerialNumber == serialNumber)?.GetObvaRo() as ObvaRo3USBImpl;
        }
        
        #region DeviceProperties

        public DeviceInfo DeviceInformation => base.DeviceInformation;

        /// <summary>
        /// Built lazily on first read. A value set explicitly replaces it.
        /// </summary>
        public LocationInfo LocationInformation
        {
            get
            {
                if (locationInfo == null)
                {
                    LookupLocationInfo();
                }
                return locationInfo;
            }   
            set
            {
                // Only ObvaRo3LocationInfo is accepted. Any other type, including null, throws.
                if (value is ObvaRo3LocationInfo)
                    locationInfo = (ObvaRo3LocationInfo)value;
                else
                    throw new Exception("LocationInfo must be of type \"ObvaRo3LocationInfo\"");
            }
        }

        /// <summary>
        /// The location built here holds only the serial number, not the device path that
        /// FindDevices records.
        /// </summary>
        void LookupLocationInfo()
        {
            UsbDeviceInfo usbDevInfo = (UsbDeviceInfo)DeviceInformation;
            locationInfo = new ObvaRo3LocationInfo(usbDevInfo.SerialNumber);
        }

        public ISignalDataMarshaller SignalDataMarshaller => signalDataMarshaller;

        /// <summary>
        /// Requests up to 64 bytes and cuts the string at the first zero byte. If no byte is zero,
        /// the whole reply is converted. endPoint0 is released before the string is built, and a
        /// request failure is rethrown as VendorRequestFailedException.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                byte[] returnArray;
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    returnArray = driver.VendorRequestIn(VR_RR3_FW_VERSION, 0x0000, 0, 64);
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_FW_VERSION): " +
                                                           e.Message, e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }

                for (int i = 0; i < returnArray.Length; i++)
                {
                    if (returnArray[i] == 0)
                    {
                        return new string(AE.GetChars(returnArray)).Substring(0, i);
                    }
                }
                return new string(AE.GetChars(returnArray));
            }
        }

        /// <summary>
        /// Sends the LED blink request and discards the one-byte reply.
        /// </summary>
        public void Blink()
        {
            try
            {
                MutexWaitOneHandleError(endPoint0);
                driver.VendorRequestIn(VR_RR3_RED_LED_BLINK, 0, 0, 1);
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_RED_LED_BLINK): " + e.Message, e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Returns the 4-byte reply without conversion. The 5 ms sleep happens while endPoint0 is
        /// still held, so the next request on that endpoint starts no sooner.
        /// </summary>
        protected byte[] GetSerialNoData()
        {
            byte[] snData;
            try
            {
                MutexWaitOneHandleError(endPoint0);
                uint datalen = 4;
                snData = driver.VendorRequestIn(VR_RR3_READ_SER_NO, 0, 0, datalen);
                Thread.Sleep(5);
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_READ_SER_NO): " + e.Message, e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
            return snData;
        }

        /// <summary>
        /// High speed is the inverse of An21CompatibilityMode. Turning it on requires an EZUSB_FX1
        /// microcontroller and throws otherwise, while turning it off is allowed on any hardware.
        /// The learning readers use the same flag to choose between the normal and the high-speed
        /// capture request.
        /// </summary>
        public bool HiSpeedMode
        {
            get => !(DeviceInformation).An21CompatibilityMode;
            set
            {
                if ((value) && ((DeviceInformation).MicroType != DeviceInfo.MicroTypeEnum.EZUSB_FX1))
                    throw new ObvaRo3Exception("High speed mode is not supported on this hardware.");

                (DeviceInformation).An21CompatibilityMode = !value;
            }
        }

        #endregion

        #region Signal Input

        /// <summary>
        /// Starts one background read and returns at once; the result arrives later through
        /// LearningSignalIn. While a read is running, the call returns without effect. A positive
        /// timeout also starts a thread running SignalInputTimeout.DoTimeout for this instance, and
        /// zero or a negative timeout starts none.
        /// </summary>
        public void GetModulatedSignal(int timeout)
        {
            if (readThread)
                return;

            Thread t = new Thread(ReadModulatedSignal)
            {
                IsBackground = true,
                Name = "Modulated Signal Read Thread"
            };
            t.Start();
            if (timeout > 0)
            {
                SignalInputTimeout sit = new SignalInputTimeout(timeout, this);
                Thread toutT = new Thread(sit.DoTimeout)
                {
                    IsBackground = true,
                    Name = "Modulated Signal Read Timeout Thread"
                };
                toutT.Start();
            }
        }

        /// <summary>
        /// Runs on its own thread. sigOutLock and learnSignalLock are held for the whole capture,
        /// so signal output and another capture on the same device wait. endPoint0 is held only for
        /// the capture request. LearningSignalIn is raised once, from the finally block, carrying
        /// either the signal or the exception.
        /// </summary>
        void ReadModulatedSignal()
        {
            readThread = true;
            Exception ex = null;
            ModulatedSignal sig = null;

            try
            {
                MutexWaitOneHandleError(sigOutLock);
                MutexWaitOneHandleError(learnSignalLock);
                byte[] retVal;
                try
                {
                    endPoint0.WaitOne();
                    // When An21CompatibilityMode is on, the normal capture request is sent, and
                    // otherwise the high-speed one. Either reply is a single status byte.
                    if ((DeviceInformation).An21CompatibilityMode)
                    {
                        retVal = driver.VendorRequestIn(VR_RR3_MODSIG_CAPTURE, 0, 0, 1);
                    }
                    else
                    {
                        retVal = driver.VendorRequestIn(VR_RR3_MODSIG_CAP_HI_SPEED, 0, 0, 1);
                    }
                }
                catch (Exception e)
                {
                    string msg = null;
                    if (deviceInfo.An21CompatibilityMode)
                        msg = "Error sending vendor request (VR_RR3_MODSIG_CAPTURE): ";
                    else
                        msg = "Error sending vendor request (VR_RR3_MODSIG_CAP_HI_SPEED): ";
                    throw new VendorRequestFailedException(msg + e.Message, e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }

                // The first byte is a status: zero means the capture started, and anything else is
                // an ObvaRo3 error code.
                if (retVal[0] != 0)
                {
                    throw new ObvaRo3Exception(new ObvaRo3Error(retVal[0]));
                }


                // Blocks until the device sends a bulk transfer on EP1_IN. Only MOD_SIGNAL_IN is
                // decoded. Type 1 carries an ObvaRo3 error, and any other type becomes a
                // wrong-message exception naming both codes.
                BulkInData bid = BulkIn(Pipes.EP1_IN);
                if (bid.GetTransferType() == MOD_SIGNAL_IN)
                {
                    // The marshaller is fed the bytes first and then asked to build the signal
                    // from what it holds.
                    signalDataMarshaller.AddData(bid.GetData());
                    sig = signalDataMarshaller.GetModulatedSignalFromData();
                }
                else
                {
                    if (bid.GetTransferType() == 1)
                    {
                        ex = new ObvaRo3Exception(new ObvaRo3Error(bid.GetData()));
                    }
                    else
                    {
                        ex = NewWrongMsgEx(MOD_SIGNAL_IN, bid.GetTransferType());
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure ends here, including the status and vendor-request exceptions
                // thrown above. Each is wrapped once more, so handlers receive it as the event's
                // exception rather than as a thrown one.
                ex = new ObvaRo3Exception("Error reading modulated signal: " + e.Message, e);
            }
            finally
            {
                // The locks are released in reverse order of acquisition. readThread is cleared
                // before the event is raised, so a waiting CancelSignalInput can return.
                learnSignalLock.ReleaseMutex();
                sigOutLock.ReleaseMutex();
                readThread = false;
                LearningSignalIn?.Invoke(this, new SignalEventArgs(sig, ex, SignalEventAction.SELF_DETERMINE));
            }
        }

        /// <summary>
        /// Same flow as GetModulatedSignal, but capturing a keyboard-type signal. It shares the
        /// readThread guard, so only one learning read of either kind runs at a time.
        /// </summary>
        public void GetKeyboardModulatedSignal(int timeout)
        {
            if (readThread)
                return;

            Thread t = new Thread(ReadModulatedKeyboardSignal)
            {
                IsBackground = true,
                Name = "Modulated Keyboard Signal Read Thread"
            };
            t.Start();
            if (timeout > 0)
            {
                SignalInputTimeout sit = new SignalInputTimeout(timeout, this);
                Thread toutT = new Thread(sit.DoTimeout)
                {
                    IsBackground = true,
                    Name = "IR Packet Read Timeout Thread"
                };
                toutT.Start();
            }
        }

        /// <summary>
        /// Mirrors ReadModulatedSignal, with the keyboard capture requests and KEY_MOD_SIGNAL_IN as
        /// the expected transfer type. A MOD_SIGNAL_IN transfer arriving here is reported as the
        /// wrong type.
        /// </summary>
        void ReadModulatedKeyboardSignal()
        {
            readThread = true;
            Exception ex = null;
            KeyboardModulatedSignal sig = null;

            try
            {
                MutexWaitOneHandleError(sigOutLock);
                MutexWaitOneHandleError(learnSignalLock);
                byte[] retVal;
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    // Chooses between the normal and high-speed keyboard capture requests from
                    // An21CompatibilityMode.
                    if (deviceInfo.An21CompatibilityMode)
                    {
                        retVal = driver.VendorRequestIn(VR_RR3_KEYMODSIG_CAPTURE, 0, 0, 1);
                    }
                    else
                    {
                        retVal = driver.VendorRequestIn(VR_RR3_KEYMODSIG_CAP_HI_SPEED, 0, 0, 1);
                    }
                }
                catch (Exception e)
                {
                    string msg = null;
                    if (deviceInfo.An21CompatibilityMode)
                        msg = "Error sending vendor request (VR_RR3_KEYMODSIG_CAPTURE): ";
                    else
                        msg = "Error sending vendor request (VR_RR3_KEYMODSIG_CAP_HI_SPEED): ";
                    throw new VendorRequestFailedException(msg + e.Message, e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }

                // A non-zero first byte is an ObvaRo3 error code and ends the read before EP1_IN
                // is read.
                if (retVal[0] != 0)
                {
                    throw new ObvaRo3Exception(new ObvaRo3Error(retVal[0]));
                }

                BulkInData bid = BulkIn(Pipes.EP1_IN);
                if (bid.GetTransferType() == KEY_MOD_SIGNAL_IN)
                {
                    signalDataMarshaller.AddData(bid.GetData());
                    sig = signalDataMarshaller.GetKeyboardModulatedSignalFromData();
                }
                else
                {
                    if (bid.GetTransferType() == 1)
                    {
                        ex = new ObvaRo3Exception(new ObvaRo3Error(bid.GetData()));
                    }
                    else
                    {
                        ex = NewWrongMsgEx(KEY_MOD_SIGNAL_IN, bid.GetTransferType());
                    }
                }
            }
            catch (Exception e)
            {
                ex = new ObvaRo3Exception("Error reading keyboard type signal: " + e.Message, e);
            }
            finally
            {
                learnSignalLock.ReleaseMutex();
                sigOutLock.ReleaseMutex();
                readThread = false;
                LearningSignalIn?.Invoke(this, new SignalEventArgs(sig, ex, SignalEventAction.SELF_DETERMINE));
            }
        }
        #endregion

        #region SignalOutput
        /// <summary>
        /// Outputs the packet with caching turned on.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig)
        {
            OutputModulatedSignal(outSig, true);
        }

        /// <summary>
        /// A null packet is ignored. The method locks sigOutLock and then endPoint0, so output
        /// waits for a learning capture or an RC enable in progress. It then sends the signal bytes
        /// by bulk transfer and triggers output with a vendor request whose first reply byte is a
        /// status. Every failure, including the hardware check and a non-zero status, is rethrown
        /// as VendorRequestFailedException.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool doCaching)
        {
            if (outSig == null) return;
            // Scales the USB timeout with the signal length: one unit per 1000 of SignalLength,
            // plus one. A length of 4500 gives 5, so a current CyUSBWrapper.USBTimeout of 2 is
            // raised to 5 for this call, while a current value of 8 is left alone.
            int numPackets = (int)(outSig.SignalLength() / 1000.0) + 1;
            var usbTimeout = new
            {
                SetValue = numPackets,
                TimeoutChanged = numPackets > CyUSBWrapper.USBTimeout,
                OrigValue = CyUSBWrapper.USBTimeout
            };

            bool endPointLocked = false;
            try
            {
                MutexWaitOneHandleError(sigOutLock);
                if (usbTimeout.TimeoutChanged)
                {
                    // USBTimeout is static, so the raised value applies to every transfer in the
                    // process until it is restored below.
                    CyUSBWrapper.USBTimeout = usbTimeout.SetValue;
                }
                MutexWaitOneHandleError(endPoint0);
                endPointLocked = true;
                
                // The cache supplies the bytes for this packet, and doCaching is passed through.
                byte[] sigData = sigDataCache.GetSignalData(outSig, doCaching);

                // A constant-start repeat mode needs MKII hardware and its own transfer type.
                // Every other repeat mode, including the ConstantGap default from GetRepeatMode,
                // goes out as MOD_SIGNAL_OUT.
                if (GetRepeatMode(outSig) == ModulatedSignal.PauseRepeatType.ConstantStart)
                {
                    if (!LocationInfo.IsMKII(LocationInformation.RRType))
                        throw new ObvaRo3Exception("This operation is not supported on hardware of this type: " +
                                                    LocationInformation.RRType);
                    try
                    {
                        BulkOut(sigData, MOD_SIG_CONST_START_OUT);
                    }
                    catch (Exception e)
                    {
                        throw new VendorRequestFailedException("Error outputting modulated IR signal (MOD_SIG_CONST_START_OUT) - it may not be supported by this firmware: " + e.Message, e);
                    }
                }
                else
                {
                    BulkOut(sigData, MOD_SIGNAL_OUT);
                }

                // Sent after the bulk data while endPoint0 is still held. The first reply byte is
                // the status checked below.
                byte[] tmpRet = driver.VendorRequestIn(VR_RR3_MODSIG_OUTPUT, 0, 0, 1);
                byte retVal = (byte)tmpRet.GetValue(0);

                if (retVal != 0)
                {
                    throw new ObvaRo3Exception(new ObvaRo3Error(retVal));
                }
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error outputting modulated IR signal: " + e.Message, e);
            }
            finally
            {
                //Restore timeout:
                if (usbTimeout.TimeoutChanged)
                {
                    // The original value is restored only if the timeout still equals the value
                    // set here. A value changed meanwhile by another caller is kept.
                    if (CyUSBWrapper.USBTimeout == usbTimeout.SetValue)
                    {
                        CyUSBWrapper.USBTimeout = usbTimeout.OrigValue;
                    }
                }
                // endPointLocked prevents releasing endPoint0 when the failure happened before it
                // was taken.
                if (endPointLocked)
                    endPoint0.ReleaseMutex();
                sigOutLock.ReleaseMutex();
            }
        }

        /// <summary>
        /// Sets the duty cycle register and then outputs the packet. The carrier frequency comes
        /// from the packet, or from the first signal of a DoubleSignal, which is cast to
        /// ModulatedSignal. Other packet types throw. A register value of 0 is raised to 1, and
        /// values above 255 throw.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool cacheSignalData, double dutyCycle)
        {
            if (outSig == null)
                return;
            double modFreq;
            switch (outSig)
            {
                case ModulatedSignal ms:
                    modFreq = ms.ModulationFreq;
                    break;
                case DoubleSignal ds:
                    modFreq = ((ModulatedSignal)ds.Signal1).ModulationFreq;
                    break;
                default:
                    throw new Exception("Cannot output the IRPacket type via this method.");
            }
            // Worked example with a ClkFreq of 48,000,000: a 0.5 duty cycle at 38,000 Hz gives a
            // count of 0.5 / 38000 × 48,000,000 / 4 ≈ 157.9. Then (157.9 − 9) / 9 ≈ 16.5, which
            // rounds to 17.
            int val = CalculateDutyCycleRegisterValue(modFreq, dutyCycle, false);
            if (val == 0)
                val = 1;
            if (val > 255)
                throw new Exception(string.Format("Unable to set this duty cycle value ({0:F2}) at this low frequency - register overflow.", dutyCycle));
            // Runs after the register range checks, so an overflow is reported before a too-short
            // off time.
            CheckDutyCycleOk(modFreq, dutyCycle, false);

            try
            {
                MutexWaitOneHandleError(endPoint0);
                byte[] data = { (byte)val };
                // The register is written and endPoint0 released before the output call, which
                // takes its own locks. The two steps therefore happen under separate lock holds.
                driver.VendorRequestOut(VR_RR3_SET_DUTY_CYCLE, 0, data, (uint)data.Length);
            }
            catch (Exception e)
            {
                throw new ObvaRo3Exception("Error sending vendor request to start test signal.", e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
            OutputModulatedSignal(outSig, cacheSignalData);
        }

        /// <summary>
        /// Sends the stop-capture request and then, whether or not it succeeded, waits for any
        /// learning read to finish. A non-zero status is rethrown as VendorRequestFailedException.
        /// </summary>
        public void CancelSignalInput()
        {
            try
            {
                MutexWaitOneHandleError(endPoint0);
                byte[] ret = driver.VendorRequestIn(VR_RR3_STOP_CAPTURE, 0, 0, 1);
                byte retVal = (byte)ret.GetValue(0);
                if (retVal != 0)
                    throw new ObvaRo3Exception(new ObvaRo3Error((int)retVal));
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_IR_STOP_CAPTURE): " + e.Message, e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
                // Polling in 30 ms steps starts only after endPoint0 is released. Because
                // readThread is cleared just before LearningSignalIn is raised, this can return
                // while a handler is still running. With no read running, it falls straight
                // through.
                while (readThread)//Wait for any read to halt.
                {
                    Thread.Sleep(30);
                }
            }
        }

        #endregion

        #region ReceiveOptions

        /// <summary>
        /// Expressed in milliseconds, but the device stores a 4-byte count in the opposite byte
        /// order to the host. The getter swaps the reply bytes before converting, and the setter
        /// swaps before sending. The setter checks the 5 to 2000 ms range first and truncates to
        /// whole counts through MilliSecToLength.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tret = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_SIG_TIMEOUT, 0, 4);
                    unsafe
                    {
                        fixed (void* pin = &tret[0])
                        {
                            // Reads the four reply bytes as one uint, in place, through the pinned
                            // pointer.
                            uint* v = (uint*)pin;
                            uint val = EndianConversion.SwapBytes(*v);
                            return LengthToMilliSec(val);
                        }
                    }

                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading EndOfSignalTimeout.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                // Validation runs before endPoint0 is taken, so an out-of-range value throws
                // without touching the device.
                CheckSignalTimeout(value);
                uint val = MilliSecToLength(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    uint nval = EndianConversion.SwapBytes(val);
                    byte[] data = new byte[4];
                    unsafe
                    {
                        fixed (byte* bptr = data)
                        {
                            *((int*)bptr) = (int)nval;
                        }
                    }
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_SIG_TIMEOUT, data, 4);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting SignalDataMemorySize.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// A single byte on the device, so values from 0 to 255 are accepted and sent without
        /// conversion.
        /// </summary>
        public int LengthMeasurementDelta
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tret = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_LENGTH_FUZZ, 0, 1);
                    return (int)tret[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading LengthMeasurementDelta.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                CheckLengthFuzz(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    byte[] data = new byte[1] { (byte)value };
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_LENGTH_FUZZ, data, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting LengthMeasurementDelta.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// One byte on the device. The setter accepts 8 to 255.
        /// </summary>
        public int MaxNumLengths
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tret = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_MAX_LENGTHS, 0, 1);
                    return (int)tret[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading MaxNumLengths.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                CheckMaxNumLengthsValue(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    byte[] data = new byte[1] { (byte)value };
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_MAX_LENGTHS, data, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting MaxNumLengths.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// One byte on the device. The setter accepts 1 to 255 periods.
        /// </summary>
        public int ModFreqPeriodsToMeasure
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tret = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_PERIODS_MF, 0, 1);
                    return (int)tret[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading ModFreqPeriodsToMeasure.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                CheckModFreqCount(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    byte[] data = new byte[1] { (byte)value };
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_PERIODS_MF, data, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting ModFreqPeriodsToMeasure.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Two bytes on the device, byte-swapped in both directions. The setter accepts 256 to
        /// 2048.
        /// </summary>
        public int SignalMemorySize
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tbyte = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_SIG_MEM_SIZE, 0, 2);
                    unsafe
                    {
                        fixed (void* pin = &tbyte[0])
                        {
                            ushort* v = (ushort*)pin;
                            return (int)EndianConversion.SwapBytes(*v);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading SignalDataMemorySize.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                CheckSignalMemSize(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    ushort nval = EndianConversion.SwapBytes((ushort)value);
                    byte[] data = new byte[2];
                    unsafe
                    {
                        fixed (byte* bptr = data)
                        {
                            *((ushort*)bptr) = nval;
                        }
                    }
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_SIG_MEM_SIZE, data, 2);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting SignalDataMemorySize.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// The device keeps only the high byte of a 16-bit count measured down from 0xFFFF. Reading
        /// byte 0xF0 gives 0xFFFF − 0xF000 = 4095 counts, which LengthToMilliSec turns into
        /// milliseconds. Writing reverses this: 4095 counts gives (0xFFFF − 4095) &gt;&gt; 8 =
        /// 0xF0. The low 8 bits of the count are dropped, so a written value reads back only to the
        /// nearest 256-count step.
        /// </summary>
        public double MinPauseSize
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);
                try
                {
                    byte[] tbyte = driver.VendorRequestIn(VR_RR3_GET_IR_PARAM, IR_IO_MIN_PAUSE, 0, 1);
                    unsafe
                    {
                        fixed (void* pin = &tbyte[0])
                        {
                            byte* v = (byte*)pin;
                            uint val = (uint)(0xffff - ((uint)(*v) << 8));
                            return LengthToMilliSec(val);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading MinPauseSize.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                // The range is checked in milliseconds before conversion. The count is then
                // computed while endPoint0 is held.
                CheckMinPauseVal(value);
                try
                {
                    MutexWaitOneHandleError(endPoint0);
                    uint val = MilliSecToLength(value);
                    byte[] data = new byte[1];
                    data[0] = (byte)((0xffff - val) >> 8);
                    driver.VendorRequestOut(VR_RR3_SET_IR_PARAM, IR_IO_MIN_PAUSE, data, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo3Exception("Error setting MinPauseSize.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Each Check method throws ObvaRo3Exception with the bound in the message, and both limits
        /// are inclusive. Because they are static, values can be validated before any device is
        /// opened.
        /// </summary>
        public static void CheckMaxNumLengthsValue(int value)
        {
            if (value < MIN_MAX_LEN_NUM)
                throw new ObvaRo3Exception("MaxNumLengths must be greater or equal to: " + MIN_MAX_LEN_NUM);
            else if (value > MAX_MAX_LEN_NUM)
                throw new ObvaRo3Exception("MaxNumLengths must be less than or equal to: " + MAX_MAX_LEN_NUM);
        }

        public static void CheckSignalMemSize(int value)
        {
            if (value < MIN_SIG_DATA_SIZE)
                throw new ObvaRo3Exception("The signal data size must be greater or equal to: " + MIN_SIG_DATA_SIZE);
            else if (value > MAX_SIG_DATA_SIZE)
                throw new ObvaRo3Exception("The signal data size must be less than or equal to: " + MAX_SIG_DATA_SIZE);
        }

        public static void CheckModFreqCount(int value)
        {
            if (value < MIN_MF_PERIOD_CNT)
                throw new ObvaRo3Exception("The number of periods over which the carrier freq. is measured must be greater or equal to: " + MIN_MF_PERIOD_CNT);
            else if (value > MAX_MF_PERIOD_CNT)
                throw new ObvaRo3Exception("The number of periods over which the carrier freq. is measured must be less than or equal to: " + MAX_MF_PERIOD_CNT);
        }

        public static void CheckLengthFuzz(int value)
        {
            if (value < MIN_LENGTH_FUZZ)
                throw new ObvaRo3Exception("LengthMeasurementDelta must be greater or equal to: " + MIN_LENGTH_FUZZ);
            else if (value > MAX_LENGTH_FUZZ)
                throw new ObvaRo3Exception("LengthMeasurementDelta must be less than or equal to: " + MAX_LENGTH_FUZZ);
        }

        public static void CheckSignalTimeout(double value)
        {
            if (value < MIN_TIMEOUT_SIZE)
                throw new ObvaRo3Exception("The signal timeout must be greater or equal to " + MIN_TIMEOUT_SIZE + " ms.");
            else if (value > MAX_TIMEOUT_SIZE)
                throw new ObvaRo3Exception("The signal data size must be less than or equal to " + MAX_TIMEOUT_SIZE + " ms.");
        }

        /// <summary>
        /// Accepts 2.0 to 30.0 ms inclusive.
        /// </summary>
        public static void CheckMinPauseVal(double value)
        {
            if (value < MIN_MIN_PAUSE)
                throw new ObvaRo3Exception("The minimum intra-signal pause value must be greater than: " + MIN_MIN_PAUSE + "ms");
            else if (value > MAX_MIN_PAUSE)
                throw new ObvaRo3Exception("The minimum intra-signal pause value must be less than: " + MAX_MIN_PAUSE + "ms");
        }

        /// <summary>
        /// The getter asks the device, so it reports a detector enabled by any holder. The setter
        /// starts or stops this instance's reader thread.
        /// </summary>
        public bool RCDetectorEnabled
        {
            get
            {
                MutexWaitOneHandleError(endPoint0);

                try
                {
                    byte[] retByte = driver.VendorRequestIn(VR_RR3_RC_DET_STATUS, 0, 0, 1);
                    unsafe
                    {
                        fixed (void* vptr = &retByte[0])
                        {
                            ushort* val = (ushort*)vptr;
                            ushort retVal = EndianConversion.SwapBytes(*val);
                            // Any non-zero status counts as enabled.
                            return retVal != 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading RCDetectorEnabled.", e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                }
            }
            set
            {
                // If the device already has the detector on and this instance owns the reader,
                // switching on again does nothing. If it is on without this instance's ownership,
                // the call throws.
                if (value)//Switching on.
                {
                    if (RCDetectorEnabled)
                    {
                        if (!rcDetectorOwnership)
                        {
                            throw new Exception("Not able to use RC detector, another program has ownership of it.");
                        }
                    }
                    else // still need to check rather than just always switching on, because checkmode "locates" the ObvaRo, resetting us.
                    {
                        // DeviceInformation is read before the reader starts, and its value is
                        // discarded.
                        _ = DeviceInformation;
                        // The field is set before the thread starts, so the finalizer sends a
                        // disable request even if enabling is still pending. The 30 ms sleep
                        // delays the return after the reader thread has been started.
                        rcDetectorEnabled = true;
                        Thread t = new Thread(ReadRCDetectorSignal)
                        {
                            IsBackground = true,
                            Name = "RC Detector Signal Read Thread",
                            Priority = ThreadPriority.Highest
                        };
                        t.Start();
                        Thread.Sleep(30);
                    }
                }
                else // Switching off
                {
                    // Only sends the disable request. The reader thread keeps running until the
                    // device reports error code 64 on EP2_IN. rcDetectorEnabled is cleared only
                    // when the status byte is zero.
                    try
                    {
                        MutexWaitOneHandleError(endPoint0);
                        byte[] ret = driver.VendorRequestIn(VR_RR3_RC_DET_DISABLE, 0, 0, 1);
                        Thread.Sleep(30);
                        byte retVal = (byte)ret.GetValue(0);
                        if (retVal != 0)
                            throw new ObvaRo3Exception(new ObvaRo3Error(retVal));
                        rcDetectorEnabled = false;
                    }
                    catch (Exception e)
                    {
                        throw new ObvaRo3Exception("Error Disabling remote control input: " + e.Message, e);
                    }
                    finally
                    {
                        endPoint0.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// When true, the reader switches the detector off after queuing each signal, so one signal
        /// is normally followed by the disabled event.
        /// </summary>
        public bool RCInputOneShot
        {
            get => oneShotRCInput;
            set => oneShotRCInput = value;
        }

        /// <summary>
        /// Drops events not yet handed to the consumer. An event already dequeued is still raised.
        /// </summary>
        public void ClearRCSignalInQueue()
        {
            lock (rcSignalInQueue)
            {
                rcSignalInQueue.Clear();
            }
        }

        /// <summary>
        /// Runs on the RC thread started by the RCDetectorEnabled setter. It holds rcSignalLock
        /// from start to exit, enables the detector with sigOutLock and endPoint0 held only for
        /// that request, then loops on EP2_IN until a switch-off report arrives. Enable failures
        /// are raised directly on this thread as an EXCEPTION event followed by
        /// RC_DETECTOR_DISABLED. Everything after enabling goes through the queue.
        /// </summary>
        protected void ReadRCDetectorSignal()
        {
            ModulatedSignal sig = null;

            // Get the lock to this ObvaRo.
            MutexWaitOneHandleError(rcSignalLock);

            // We "own" the rc mutex.
            rcDetectorOwnership = true;
            bool loop = true;
            byte[] retVal;
            try
            {
                try
                {
                    // sigOutLock is taken before endPoint0, the same order used by output and
                    // learning, so an output in progress finishes before the detector is switched
                    // on.
                    MutexWaitOneHandleError(sigOutLock);
                    MutexWaitOneHandleError(endPoint0);
                    retVal = driver.VendorRequestIn(VR_RR3_RC_DET_ENABLE, 0, 0, 1);
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_RC_DET_ENABLE): " +
                                                            e.Message, e);
                }
                finally
                {
                    endPoint0.ReleaseMutex();
                    sigOutLock.ReleaseMutex();
                }
                // A non-zero status means the device refused to enable. The catch below handles it
                // like a request failure, releasing rcSignalLock and returning.
                if (retVal[0] != 0)
                {
                    throw new ObvaRo3Exception(new ObvaRo3Error(retVal[0]));
                }
            }
            catch (Exception e)
            {
                if (RCDetectorSignalIn != null)
                {
                    RCDetectorSignalIn(this, new SignalEventArgs(null, e, SignalEventAction.EXCEPTION));
                    RCDetectorSignalIn(this, new SignalEventArgs(null, null, SignalEventAction.RC_DETECTOR_DISABLED));
                }
                rcSignalLock.ReleaseMutex();
                return;
            }

            // The enabled notice is raised synchronously on this thread, before this reader queues
            // anything.
            if (RCDetectorSignalIn != null)
                RCDetectorSignalIn(this, new SignalEventArgs(null, null, SignalEventAction.RC_DETECTOR_ENABLED));

            while (loop)
            {
                Exception ex = null;
                try
                {
                    // Blocks until the device sends a transfer on EP2_IN. Each pass queues one
                    // event: a decoded signal, an error, or the disabled notice.
                    BulkInData bid = BulkIn(Pipes.EP2_IN);
                    if (bid.GetTransferType() == MOD_SIGNAL_IN)
                    {
                        signalDataMarshaller.AddData(bid.GetData());
                        sig = signalDataMarshaller.GetModulatedSignalFromData();
                    }
                    else
                    {
                        if (bid.GetTransferType() == 1)
                        {
                            ObvaRo3Error errMsg = new ObvaRo3Error(bid.GetData());
                            // Instead of being reported, code 64 clears loop, and the finally
                            // block then queues RC_DETECTOR_DISABLED in place of a signal event.
                            if (errMsg.ErrorCode == 64) // RC detector was turned off
                            {   // We recognise this as a special error code to indicate the RC det was turned off.
                                loop = false;
                            }
                            else // Actual error
                            {
                                ex = new ObvaRo3Exception(errMsg);
                            }
                        }
                        else
                        {
                            ex = NewWrongMsgEx(MOD_SIGNAL_IN, bid.GetTransferType());
                        }
                    }
                }
                catch (Exception e)
                {
                    // The exception becomes the queued event's exception and the loop carries on.
                    // The pause limits how often a persistently failing BulkIn retries.
                    ex = e;
                    Thread.Sleep(250); //Stop silly crazy looping if a device has been disconnected.
                }
                finally
                {
                    SignalEventArgs sigArgs;
                    // We recognise this as a special error code to indicate the RC det was turned off.
                    if (!loop)
                        sigArgs = new SignalEventArgs(null, null, SignalEventAction.RC_DETECTOR_DISABLED);
                    else
                        sigArgs = new SignalEventArgs(sig, ex, SignalEventAction.SELF_DETERMINE);

                    // Enqueue and Pulse happen under the same lock the consumer waits on, so a
                    // waiting consumer wakes for the new event.
                    lock (rcSignalInQueue)
                    {
                        rcSignalInQueue.Enqueue(sigArgs);
                        Monitor.Pulse(rcSignalInQueue);
                    }
                }
                // In one-shot mode the disable request is sent after the first event, and the loop
                // still runs until the device reports the switch-off. An error from the disable is
                // ignored, which leaves the detector on.
                if (oneShotRCInput)
                {
                    try
                    {
                        RCDetectorEnabled = false;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            // rcSignalLock is released only after the loop ends, so another reader for this device
            // can hold it only once this one has stopped.
            rcSignalLock.ReleaseMutex();
            rcDetectorOwnership = false;
        }

        /// <summary>
        /// Consumer loop that never returns, running on the background thread from Init. The event
        /// is raised outside the lock, so slow handlers do not block the reader from enqueuing.
        /// QueueSize is the number of events still waiting: 2 when three were queued and the first
        /// is being delivered.
        /// </summary>
        protected void ProcessRCSignalInQueue()
        {
            while (true)
            {
                SignalEventArgs sigArgs = null;
                lock (rcSignalInQueue)
                {
                    if (rcSignalInQueue.Count > 0)
                    {
                        sigArgs = (SignalEventArgs)rcSignalInQueue.Dequeue();
                        sigArgs.QueueSize = rcSignalInQueue.Count;
                    }
                    else
                        sigArgs = null;
                };
                if (sigArgs != null)
                    RCDetectorSignalIn?.Invoke(this, sigArgs);
                else
                    lock (rcSignalInQueue)
                    {
                        // The count is checked again under the lock because an event may have been
                        // enqueued and pulsed between the two lock blocks. Without the check, the
                        // wait could sleep past that event until the next pulse.
                        if (rcSignalInQueue.Count == 0)
                            Monitor.Wait(rcSignalInQueue);
                    }
            }
        }
        #endregion

        #region Test Signal
        /// <summary>
        /// Starts a continuous carrier. The timer value and the duty count are each doubled, and
        /// the duty count uses the signal-generator formula; 0 then becomes 1 and anything over 255
        /// throws. Continuing the earlier example, 0.5 at 38,000 Hz gives (157.9 − 5) / 9 ≈ 17,
        /// doubled to 34.
        /// </summary>
        public void StartTestSignal(double carrierFreq, double dutyCycle)
        {
            ushort val = (ushort)(ModFreqToVal(carrierFreq) << 1); // Convert to signal generator timer value which is half the fMOD time!
            int val_d = CalculateDutyCycleRegisterValue(carrierFreq, dutyCycle, true) * 2; // Convert to signal generator timer value which is half the fMOD time!
            if (val_d == 0)
                val_d = 1;
            if (val_d > 255)
                throw new Exception(string.Format("Unable to set this duty cycle value ({0:F2}) at this low frequency - register overflow.", dutyCycle));
            CheckDutyCycleOk(carrierFreq, dutyCycle, true);

            try
            {
                MutexWaitOneHandleError(endPoint0);
                unsafe
                {
                    // Bytes 0 and 1 hold the timer value written through a pointer in host byte
                    // order, without the swap used by the receive option setters. Byte 2 holds the
                    // duty count.
                    byte[] data = new byte[3];
                    fixed (byte* ptr = data)
                    {
                        *((ushort*)ptr) = val;
                    }

                    data[2] = (byte)val_d;
                    driver.VendorRequestOut(VR_RR3_TEST_SIG_START, 0, data, (uint)data.Length);
                }
            }
            catch (Exception e)
            {
                throw new ObvaRo3Exception("Error sending vendor request to start test signal.", e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Sends the stop request and ignores its one-byte reply. Failures are rethrown as
        /// ObvaRo3Exception.
        /// </summary>
        public void StopTestSignal()
        {
            try
            {
                MutexWaitOneHandleError(endPoint0);
                driver.VendorRequestIn(VR_RR3_TEST_SIG_STOP, 0, 0, 1);

            }
            catch (Exception e)
            {
                throw new ObvaRo3Exception("Error sending vendor request to stop test signal.", e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }
        #endregion Test Signal

        #region Misc
        /// <summary>
        /// Follows a DoubleSignal through its first signal, recursively, until it reaches a
        /// ModulatedSignal. Any other packet type counts as ConstantGap.
        /// </summary>
        protected ModulatedSignal.PauseRepeatType GetRepeatMode(IRPacket signal)
        {
            if (signal is ModulatedSignal s)
                return s.PauseRepeatMode;
            else if (signal is DoubleSignal ds)
                return GetRepeatMode(ds.Signal1);
            return ModulatedSignal.PauseRepeatType.ConstantGap;
        }

        /// <summary>
        /// timeOn is the duty-cycle fraction and must lie between 0.1 and 0.9. The on time in
        /// seconds, timeOn / carrierFreq, is multiplied by ClkFreq / 4 to give a count. The
        /// register value subtracts 9, or 5 for the signal generator, divides by 9 and rounds to
        /// the nearest integer. Device information is loaded first if it is missing.
        /// </summary>
        protected int CalculateDutyCycleRegisterValue(double carrierFreq, double timeOn, bool sigGen = false)
        {
            if ((timeOn < 0.1) || (timeOn > 0.9))
                throw new Exception("The duty cycle must be between 0.1 and 0.9.");
            if (deviceInfo == null)
                GetDeviceInformation();
            double pwmCount = (timeOn / carrierFreq) * deviceInfo.ClkFreq / 4.0;
            return (int)Math.Round(sigGen ? ((pwmCount - 5.0) / 9.0) : ((pwmCount - 9.0) / 9.0));
        }

        /// <summary>
        /// Throws when the off time per carrier period is shorter than 2.2 µs for output or 6.5 µs
        /// for the signal generator. A 0.9 duty cycle at 38,000 Hz leaves 0.1 / 38000 × 1,000,000 ≈
        /// 2.63 µs, which is accepted for output but rejected for the test signal.
        /// </summary>
        protected void CheckDutyCycleOk(double carrierFreq, double timeOn, bool sigGen = false)
        {
            if (deviceInfo == null)
                GetDeviceInformation();
            double timeOff = (1.0 - timeOn) / carrierFreq * 1000000.0;
            double minTimeOff = sigGen ? 6.5 : 2.2;//(us)
            if (timeOff < minTimeOff)
                throw new Exception(string.Format("The duty cycle ({0:F2}) is too large to generate the signal at this frequency ({1:F0} Hz).", timeOn, carrierFreq));
        }

        /// <summary>
        /// Converts counts to milliseconds, with ClkFreq / ClkPerCount counts per second. If that
        /// ratio were 1,000,000, 5000 counts would give 5 ms. MilliSecToLength is the inverse but
        /// truncates to a whole count.
        /// </summary>
        public double LengthToMilliSec(uint length)
        {
            if (deviceInfo == null)
                GetDeviceInformation();
            return (((double)length) / ((double)(deviceInfo.ClkFreq / deviceInfo.ClkPerCount))) * 1000;
        }

        public uint MilliSecToLength(double millis)
        {
            if (deviceInfo == null)
                GetDeviceInformation();
            return (uint)(((millis / 1000) * ((double)(deviceInfo.ClkFreq / deviceInfo.ClkPerCount))));
        }

        /// <summary>
        /// Returns 65536 minus the number of ClkFreq / 4 ticks per carrier period, truncated to 16
        /// bits. With a ClkFreq of 48,000,000 and a 38,000 Hz carrier, 12,000,000 / 38,000 ≈ 315.8,
        /// which gives 65220.
        /// </summary>
        public ushort ModFreqToVal(double modFreq)
        {
            if (deviceInfo == null)
                GetDeviceInformation();
            int clkdiv = deviceInfo.ClkFreq / 4;
            return (System.UInt16)(65536.0 - (clkdiv / modFreq));
        }

        /// <summary>
        /// Produces two uppercase hex digits, high nibble first, so 0xA7 gives A7.
        /// </summary>
        protected static string ByteToHexString(byte bin) => new string(new[] { NibbleToHexChar((byte)((bin & 0xF0) >> 4)), NibbleToHexChar((byte)(bin & 0x0F)) });

        /// <summary>
        /// 0 to 9 become '0' to '9' by adding 48, and 10 to 15 become 'A' to 'F' by adding 55 in
        /// total, so 11 gives 'B'. Larger values throw.
        /// </summary>
        protected static char NibbleToHexChar(byte nin)
        {
            if (nin > 15)
                throw new Exception("Nibble must be less that 0x0F for hex char conversion.");
            else if (nin < 10)
                return (char)(nin + 48);
            else
                return (char)((nin - 10) + 65);
        }

        /// <summary>
        /// Switches the RC detector off first if the device reports it on, then performs the base
        /// reset.
        /// </summary>
        public void Reset()
        {
            if (RCDetectorEnabled)
                RCDetectorEnabled = false;
            base.Reset();
        }

        /// <summary>
        /// Both codes appear as decimal numbers in the message; MOD_SIGNAL_IN shows as 32.
        /// </summary>
        protected ObvaRo3Exception NewWrongMsgEx(int expectedMsg, int actualMsg)
            => new ObvaRo3Exception("Wrong type of message type returned from ObvaRo3: Expecting '" +
                                    expectedMsg + "' but have '" + actualMsg + "'.");

        #endregion Misc

        #region I2C
        /// <summary>
        /// The I2C address is sent as the request value, and the length argument is capped at 255,
        /// so a longer array is sent with 255 as its length. A null array fails on data.Length, and
        /// the exception is rethrown as ObvaRo3Exception.
        /// </summary>
        public void WriteI2C(byte address, byte[] data)
        {
            try
            {
                byte maxdatalen = (byte)Math.Min(data.Length, 255);
                MutexWaitOneHandleError(endPoint0);
                driver.VendorRequestOut(VR_RR3_I2C_WRITE, address, data, maxdatalen);
            }
            catch (Exception e)
            {
                throw new ObvaRo3Exception("Error writing to device I2C.", e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// length is a byte, so at most 255 bytes are requested from the device at address. The
        /// reply array from the driver is returned as it is.
        /// </summary>
        public byte[] ReadI2C(byte address, byte length)
        {
            try
            {
                MutexWaitOneHandleError(endPoint0);
                return driver.VendorRequestIn(VR_RR3_I2C_READ, address, 0, length);
            }
            catch (Exception e)
            {
                throw new ObvaRo3Exception("Error reading from device I2C.", e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }
        #endregion I2C
    }
}
