/*
 * Drives a USB IR output box through a Cypress firmware driver: it finds matching USB devices,
 * keeps one cached instance per device name, and after Connect sends IR signals, learns incoming
 * signals and reads or writes device settings through vendor requests on the control endpoint.
 * Connect claims a system-wide named mutex so only one application can use the box, powers the
 * CPLD on and switches all outputs off, and Disconnect undoes these steps. Each control request is
 * serialised on endPoint0, and whole send and learn operations are also serialised across
 * processes by named mutexes keyed on the device name. Learning runs on a pool thread and hands
 * back its signal or its error only through the LearningSignalIn event.
 */
using Microsoft.Win32;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.USB.ModuleInfo;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.Util;
using ObvaRo.USB;
using ObvaRo.USB.Windows.Cypress;
using ObvaRo.USB.Windows.Cypress.Catc;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace ObvaRo.ObvaRo4.USB
{
    public partial class ObvaRo4USBImpl : RrCypressFirmwareDevice, IObvaRo4
    {
        #region Constants - Vendor Request numbers (read / write)
        /// <summary>
        /// Vendor request codes passed to driver.VendorRequestIn/Out; the settings properties below
        /// use literal codes instead (0xB8 to read, 0xB7 to write, with the setting picked by the
        /// second argument).
        /// </summary>
        private const Int32 VR_RR4_TEST = 0xD0;
        private const Int32 VR_RR4_CPLD_INST = 0xD1;
        private const Int32 VR_CPLD_POWER_ON = 0xD2;
        private const Int32 VR_CPLD_POWER_OFF = 0xD3;
        private const Int32 VR_SET_ALL_OPS = 0xD4;
        private const Int32 VR_XPORT_RESCUE = 0xE0;
        #endregion

        #region Constructor/destructor
        /// <summary>
        /// Named in the Global namespace with the device name appended, so every process on the
        /// machine shares these locks for the same device; sigOutLock is taken before endPoint0 by
        /// every method that takes both, which keeps the lock order consistent.
        /// </summary>
        protected Mutex sigOutLock, learnSignalLock;
        protected SignalDataCache sigDataCache;
        /// <summary>
        /// Filled lazily by LocationInformation from the USB serial number, or set directly through
        /// its setter.
        /// </summary>
        protected ObvaRo4USBLocationInfo locationInfo;       
        protected OutputListUtil outputListUtil;
        /// <summary>
        /// True from the moment a capture starts on the pool thread until its finally block runs;
        /// GetModulatedSignal uses it to refuse a second capture and CancelSignalInput polls it to
        /// wait for the capture to finish.
        /// </summary>
        protected bool readThread;
        
        protected Mutex rr4LocalMutex;                      // this is local to this machine and is used
                                                            //to ensure we only send a single transmission at a time
        protected Mutex rr4GlobalMutex;                     // this is system wide, it's taken when connected
                                                            // to ensure no one else can talk to the rr4

        protected bool connected;
        /// <summary>
        /// Set only by Dispose(true), so a second Dispose(true) skips the disconnect, unsubscribe
        /// and driver close.
        /// </summary>
        protected bool disposed;

        public event EventHandler<ConnStateChangedEventArgs> ConnStateChanged;
        /// <summary>
        /// Raised by OnOutputStateChanged with the current enabled outputs.
        /// </summary>
        public event EventHandler<IROutputChangedEventArgs> IROutputsChanged;
        /// <summary>
        /// Raised once at the end of every capture attempt, carrying either the learned signal or
        /// the exception, since ReadModulatedSignal runs on a pool thread and cannot throw back to
        /// the caller.
        /// </summary>
        public event EventHandler<SignalEventArgs> LearningSignalIn;
        public event EventHandler<SignalEventArgs> RCDetectorSignalIn;

        /// <summary>
        /// Protected so instances come from GetInstance, which caches one object per device name;
        /// both named mutexes exist before Init runs.
        /// </summary>
        protected ObvaRo4USBImpl(string devName) : base(devName)
        {
            sigOutLock = new Mutex(false, "Global\\ObvaRo.ObvaRo4.RR_SIG_OUT_" + devName);
            learnSignalLock = new Mutex(false, "Global\\ObvaRo.ObvaRo4.RR_LEARN_SIG_" + devName);
            Init();
        }
        /// <summary>
        /// The finalizer path only closes the global mutex handle, which frees the system-wide
        /// claim so another application can connect.
        /// </summary>
        ~ObvaRo4USBImpl()
        {
            Dispose(false);
        }
        /// <summary>
        /// Tries for 50 ms to get the endPoint2In lock and, if it gets it, resets the EP1_IN pipe
        /// and waits 30 ms; any failure here is swallowed so construction goes on. Then all outputs
        /// are switched off and the signal data cache is created with this device.
        /// </summary>
        protected void Init()
        {
            bool gotMutex = false;
            try
            {
                gotMutex = endPoint2In.WaitOne(50, false);
                if (gotMutex)
                {
                    driver.ResetPipe((byte)RrCypressFirmwareDevice.Pipes.EP1_IN);
                    Thread.Sleep(30);
                } 
            }
            catch (Exception)
            { }
            finally
            {
                if (gotMutex) endPoint2In.ReleaseMutex();
            }


            SetAllIROutputsEnabled(false);
            // System event handlers are attached only outside the server process, and Dispose
            // detaches them under the same condition.
            if(!IS_SERVER_PROCESS)
            {
                SystemEvents.PowerModeChanged += PowerModeChangedEventHandler;
                SystemEvents.SessionEnding += SessionEndingEventHandler;
            }
            sigDataCache = SignalDataCache.CreateInstance(this);
        }
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// The disposing path disconnects first, so outputs are switched off and the CPLD powered
        /// down while the driver is still open, and only then closes the driver.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)            // unmanaged resources need to be cleaned up
            {
                if(!disposed)         // prevent double disposal
                {
                    if(IsConnected())
                        Disconnect();
                    if(!IS_SERVER_PROCESS)
                    {
                        SystemEvents.PowerModeChanged -= PowerModeChangedEventHandler;
                        SystemEvents.SessionEnding -= SessionEndingEventHandler;
                    }
                    driver.CloseDriver();
                    disposed = true;
                }
            }
            else       // managed resource will have been GC'd
            {
                if(rr4GlobalMutex != null)
                    rr4GlobalMutex.Close();
            }
        }
        #endregion

        #region Static methods - locating & constructing ObvaRo4 object
        /// <summary>
        /// Calls Dispose(true) on every cached instance of this type; entries stay in the instances
        /// table.
        /// </summary>
        public static void DisposeOfAll()
        {
            IEnumerator enumerator = instances.Values.GetEnumerator();
            while (enumerator.MoveNext())
            {
                var rr4Impl = enumerator.Current as ObvaRo4USBImpl;
                rr4Impl?.Dispose(true);
            }
        }
        public static IList<LocationInfo> FindDevices()
        {
            return FindUSBObvaRo4s(true, false);
        }
        /// <summary>
        /// Holds a lock on the type while it enumerates. Devices with either of the two product IDs
        /// get a temporary location info to learn their RRType, and a fresh one is added to the
        /// result only if that type is USB and usb is true, or IP and ip is true. For example,
        /// usb=true and ip=false returns only the USB-type boxes.
        /// </summary>
        public static IList<LocationInfo> FindUSBObvaRo4s(bool usb, bool ip)
        {
            lock (typeof(ObvaRo4USBImpl))
            {
                List<LocationInfo> locInfos = new List<LocationInfo>();
                string[] foundDevices = USBUtil.FindUSBDevices(Driver.CyUSBWrapper.DeviceType.ObvaRo);
                foreach (string devName in foundDevices)
                {
                    USBDevice usbDev = new USBDevice(devName);
                    UsbDeviceInfo usbDevInfo = usbDev.DeviceInformation;
                    if (usbDevInfo.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4 ||
                        usbDevInfo.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4_II)
                    {
                        ObvaRo4USBLocationInfo rr4USBLocInfo = new ObvaRo4USBLocationInfo(devName); // create temp info to get the RRType
                        if ((LocationInfo.IsUSB(rr4USBLocInfo.RRType) && usb) ||
                            (LocationInfo.IsIP(rr4USBLocInfo.RRType) && ip))
                            locInfos.Add(new ObvaRo4USBLocationInfo(devName));
                    }
                }
                return locInfos;
            }
        }
        /// <summary>
        /// Upper-cases the product name and matches it against two fixed USB-variant names; any
        /// other name gives false.
        /// </summary>
        public static bool IsUSBObvaRo4(USBDevice usbDev)
        {
            if (usbDev.DeviceInformation.ProductName.ToUpper().Equals("IRNETBOX-USB") ||
                usbDev.DeviceInformation.ProductName.ToUpper().Equals("IRNETBOX-II-USB"))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Same test as IsUSBObvaRo4, but against the two network-variant product names.
        /// </summary>
        public static bool IsIPObvaRo4(USBDevice usbDev)
        {
            if (usbDev.DeviceInformation.ProductName.ToUpper().Equals("IRNETBOX") ||
                usbDev.DeviceInformation.ProductName.ToUpper().Equals("IRNETBOX-II"))
                return true;
            else
                return false;
        }
        
        /// <summary>
        /// Under a lock on the shared instances table: a null name gives null, a cached instance of
        /// this type is returned as is, and a cached entry of another device type is removed and
        /// replaced with a new ObvaRo4USBImpl, so each device name maps to at most one object.
        /// </summary>
        public static ObvaRo4USBImpl GetInstance(string devName)
        {
            lock(instances)
            {
                if (devName == null) return null;
                if(instances.ContainsKey(devName))
                {
                    USBDevice rr3 = instances[devName];
                    if (rr3 is ObvaRo4USBImpl)
                        return (ObvaRo4USBImpl)rr3;
                    else
                        instances.Remove(devName);
                }
                ObvaRo4USBImpl rr4 = new ObvaRo4USBImpl(devName);
                instances.Add(devName, rr4);
                return rr4;
            }
        }
        /// <summary>
        /// Scans the USB devices found by FindDevices for the first with a matching serial number;
        /// gives null when none matches or when GetObvaRo returns something other than this type.
        /// </summary>
        public static ObvaRo4USBImpl GetInstance(int serialNumber)
        {
            var devs = FindDevices();
            var loc = devs.Cast<ObvaRo4USBLocationInfo>().FirstOrDefault(li => li.SerialNumber == serialNumber);
            return loc?.GetObvaRo() as ObvaRo4USBImpl;
        }
        #endregion


        #region Implementation of IDevice
        public void PowerModeChangedEventHandler(object sender, PowerModeChangedEventArgs e)
        {
        }
        public void SessionEndingEventHandler(object sender, SessionEndingEventArgs e)
        {
        }
        /// <summary>
        /// Creates the local mutex on first use from the location key and then blocks until it is
        /// owned; each LockRR4 must be matched by a ReleaseRR4 on the same thread.
        /// </summary>
        public void LockRR4()
        {
            if (rr4LocalMutex == null) CreateMutex();
            rr4LocalMutex.WaitOne();
        }
        public void ReleaseRR4()
        {
            if (rr4LocalMutex != null) rr4LocalMutex.ReleaseMutex();
        }
        protected void CreateMutex()
        {
            string mutexId = ((ObvaRo4USBLocationInfo)LocationInformation).GetUniqueKey();
            // The name has no Global prefix, so it lives in the caller's session namespace, unlike
            // the other named mutexes here.
            rr4LocalMutex = new Mutex(false, "RR4_LOCAL" + mutexId);
        }
        /// <summary>
        /// OpenExisting succeeding means some holder already has the global mutex, so Connect
        /// throws; only WaitHandleCannotBeOpenedException leads to creating it. Because this
        /// instance also holds the mutex while connected, calling Connect twice without Disconnect
        /// throws as well.
        /// </summary>
        public void Connect()
        {
            string mutexId = ((ObvaRo4USBLocationInfo)LocationInformation).GetUniqueKey();
            string mutexName = "Global\\ObvaRo.ObvaRo4.RR4_GLOBAL_" + mutexId;
            try
            {
                Mutex.OpenExisting(mutexName).Close();
                throw new ObvaRo4USBException("Cannot connect to the USB irNetBox as it's in use by another application.");
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                rr4GlobalMutex = new Mutex(false, mutexName);
            }
            // Marked connected before the power-on, output-off and LED instruction sequence, which
            // needs the CPLD powered before the instruction is sent.
            connected = true;

            this.CPLDPowerOn();

            SetAllIROutputsEnabled(false);

            SendCPLDInstruction(ObvaRo4HWDefs.CPLDInstruction.VIS_LED_EQ_IR);
        }
        /// <summary>
        /// Releases the global claim first, then only if connected turns outputs off and powers the
        /// CPLD down; a second call finds both conditions false and does nothing further.
        /// </summary>
        public void Disconnect()
        {
            if (rr4GlobalMutex != null)
            {
                rr4GlobalMutex.Close();
                rr4GlobalMutex = null;
            }
            if(connected)
            {
                SetAllIROutputsEnabled(false);
                CPLDPowerOff();
                connected = false;
            }
        }
        public bool IsConnected()
        {
            return connected;
        }
        protected void CheckConnected()
        {
            if(!IsConnected())
                throw new ObvaRo4NotConnectedException("Connect() needs to be called before the irNetBox can be used.");
        }
        /// <summary>
        /// Sends the power-on request under endPoint0 and reads back one byte; any driver failure
        /// is rethrown as VendorRequestFailedException.
        /// </summary>
        protected void CPLDPowerOn()
        {
            endPoint0.WaitOne();
            try
            {
                driver.VendorRequestIn(VR_CPLD_POWER_ON, 0, 0, 1);
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR4_CPLD_INST): " + e.Message, e);
            }
            finally { endPoint0.ReleaseMutex(); }
        }
        protected void CPLDPowerOff()
        {
            endPoint0.WaitOne();
            try
            {
                driver.VendorRequestIn(VR_CPLD_POWER_OFF, 0, 0, 1);
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR4_CPLD_INST): " + e.Message, e);
            }
            finally { endPoint0.ReleaseMutex(); }
        }
        #endregion

        #region Implementation of IObvaRo4IROutputModule
        /// <summary>
        /// Fixed at 16, which SendOutputState relies on to pack four outputs per byte into a 4-byte
        /// request.
        /// </summary>
        public int NumIROutputs { get { return 16; } }
        #endregion

        #region Implementation of IObvaRo3

        /// <summary>
        /// Reads one byte (request 0xB8, index 1); the setter rejects values outside 8 to 255
        /// before writing, so the cast to Byte never drops bits.
        /// </summary>
        public int MaxNumLengths
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x01, 0x00, 1);
                    return inData[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading MaxNumLengths.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            set
            {
                CheckConnected();
                if(value < 8)
                    throw new ObvaRo4USBException("MaxNumLengths must be greater or equal to: " + 8);
                if(value > 255)
                    throw new ObvaRo4USBException("MaxNumLengths must be less than or equal to: " + 255);
                endPoint0.WaitOne();
                try
                {
                    Byte[] outData = new Byte[1];
                    outData[0] = (Byte)value;
                    driver.VendorRequestOut(0xB7, 0x01, outData, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting MaxNumLengths.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }
        /// <summary>
        /// The two returned bytes are read as a UInt16 through a pinned pointer and passed through
        /// EndianConversion.SwapBytes; the setter packs the value the same way in reverse, so read
        /// and write use one byte order. Accepted values are 256 to 2048.
        /// </summary>
        public int SignalMemorySize
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x03, 0x00, 2);
                    unsafe
                    {
                        fixed(void* inDataPtr = &inData[0])
                        {
                            UInt16* sigSize = (UInt16*)inDataPtr;
                            return EndianConversion.SwapBytes(*sigSize);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading SignalDataMemorySize.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            set
            {
                CheckConnected();
                if(value < 256)
                    throw new ObvaRo4USBException("The signal data size must be greater or equal to: " + 256);
                if(value > 2048)
                    throw new ObvaRo4USBException("The signal data size must be less than or equal to: " + 2048);
                endPoint0.WaitOne();
                try
                {
                    UInt16 sigDataSize = EndianConversion.SwapBytes(((UInt16)value));
                    Byte[] outData = new Byte[2];
                    unsafe
                    {
                        fixed(void* outDataPtr = outData)
                        {
                            UInt16* p = (UInt16*)outDataPtr;
                            *p = sigDataSize;
                        }
                    }
                    driver.VendorRequestOut(0xB7, 0x03, outData, 2);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting SignalDataMemorySize.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }
        /// <summary>
        /// The device stores only a high byte b; the getter turns it into a length of 0xffff minus
        /// (b shifted left 8). For example b = 0xF0 gives 0xFFFF - 0xF000 = 4095 counts, which
        /// LengthToMilliSec converts to milliseconds.
        /// </summary>
        public double MinPauseSize
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x06, 0x00, 1);
                    unsafe
                    {
                        fixed(void* inDataPtr = &inData[0])
                        {
                            Byte* autoPauseTime = (Byte*)inDataPtr;
                            uint vadToLength = (uint)(0xffff - ((((uint)*autoPauseTime) << 8) & 0xffff));
                            return LengthToMilliSec(vadToLength);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading MinPauseSize.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            // Mirror of the getter: the millisecond value (2 to 30) becomes a length, and the byte
            // sent is (0xffff - len) >> 8, so len = 4095 gives 0xF000 >> 8 = 0xF0; the low 8 bits
            // of the length are lost.
            set
            {
                CheckConnected();
                if(value < 2)
                    throw new ObvaRo4USBException("The minimum intra-signal pause value must be greater than: " + 2 + "ms");
                if(value > 30)
                    throw new ObvaRo4USBException("The minimum intra-signal pause value must be less than: " + 30 + "ms");
                endPoint0.WaitOne();
                try
                {
                    uint len = MilliSecToLength(value);
                    Byte[] outData = new Byte[1];
                    outData[0] = (Byte)((0xffff - len) >> 8);
                    driver.VendorRequestOut(0xB7, 0x06, outData, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting MinPauseSize.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }
        public void GetIrDaPacket(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }
        
        /* Output method for different signal types */
        public void OutputFlashCodeSignal(FlashCodeSignal outSig)
        {
            CheckConnected();
            // we can get called with a null,if the cache didn't find a 
            // corresponding signal
            if(outSig == null)
                return;
            // The bulk data goes out on EP1_OUT first, and only then is endPoint0 taken to read
            // the one-byte result; gotMutex stops the finally block from releasing endPoint0 when
            // the failure came before it was taken.
            bool gotMutex = false;
            sigOutLock.WaitOne();
            try
            {
                Byte[] outData = ObvaRo3.ObvaRo3FlashCodeSignal.ToData(outSig, this); 
                BulkOut(outData, (byte)Pipes.EP1_OUT); 
                endPoint0.WaitOne(); 
                gotMutex = true;
                Byte[] errCode = driver.VendorRequestIn(0xC0, 0x00, 0x00, 1);
                byte err = (byte)errCode.GetValue(0);
                // A nonzero result byte is wrapped as an ObvaRo3Error, and the catch below then
                // wraps that again, so callers always see VendorRequestFailedException with the
                // device error as inner exception.
                if(err != 0)
                    throw new ObvaRo4USBException(new ObvaRo3.ObvaRo3Error(err));
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error outputting flash code signal: " + e.Message, e);
            }
            finally
            {
                if(gotMutex)
                    endPoint0.ReleaseMutex();
                sigOutLock.ReleaseMutex();
            }
        }
        public void GetModulatedKeyboardSignal(int timeout)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public bool RCDetectorEnabled
        {
            get { return false; }
            set { }
        }

        /* Simple property to die after 1 reading */
        public bool RCInputOneShot
        {
            get { return false; }
            set { }
        }
        #endregion

        #region IObvaRo4USBImpl specific methods
        public DeviceInfo DeviceInformation
        {
            get { return base.DeviceInformation; }
        }
        /// <summary>
        /// Builds the location info on first read from the device's serial number; the setter
        /// accepts only ObvaRo4USBLocationInfo and throws for any other type.
        /// </summary>
        public LocationInfo LocationInformation
        {
            get
            {
                if(locationInfo == null)
                    LookupLocationInfo();
                return locationInfo;
            }
            set
            {
                if(value is ObvaRo4USBLocationInfo) 
                    locationInfo = (ObvaRo4USBLocationInfo)value;
                else 
                    throw new Exception("LocationInfo must be of type \"ObvaRo4USBLocationInfo\"");
            }
        }
        /// <summary>
        /// Works without Connect. Reads up to 64 bytes and cuts the ASCII text at the first zero
        /// byte; for example bytes '1','.','2',0 give "1.2", and with no zero byte the whole buffer
        /// is returned.
        /// </summary>
        public string FirmwareVersion
        {
            get
            {
                Array allData;
                uint maxLen = 64;
                try
                {
                    endPoint0.WaitOne();
                    allData = driver.VendorRequestIn(0xB1, 0, 0, maxLen); 
                }
                catch(Exception e)
                {
                    throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_FW_VERSION): " + e.Message, e);
                }
                finally { endPoint0.ReleaseMutex(); }
            
                byte[] arrVers = new byte[allData.Length];
                allData.CopyTo(arrVers, 0);
                int i = 0;
                for (i = 0; i < allData.Length; i++)
                {
                    if (arrVers[i] == 0) break;
                }

                return (new string(Encoding.ASCII.GetChars(arrVers))).Substring(0, i);
            }
        }
        /// <summary>
        /// Holds sigOutLock so no signal can go out during the pulse: it routes the visible LED to
        /// follow the IR outputs, switches all outputs on for 50 ms, then off again.
        /// </summary>
        public void Blink()
        {
            CheckConnected();
            sigOutLock.WaitOne();
            try
            {
                SendCPLDInstruction(ObvaRo4HWDefs.CPLDInstruction.VIS_LED_EQ_IR);
                SetAllIROutputsEnabled(true);
                Thread.Sleep(50);
                SetAllIROutputsEnabled(false);
            }
            finally { sigOutLock.ReleaseMutex(); }
        }
        /// <summary>
        /// Returns at once if a capture is already running. Otherwise outputs are switched off, the
        /// capture is queued on the thread pool and, for a positive timeout, a background thread
        /// runs SignalInputTimeout.DoTimeout; zero or negative means no timer thread.
        /// </summary>
        public void GetModulatedSignal(int timeout)
        {
            CheckConnected();
            if(readThread)
                return;
            SetAllIROutputsEnabled(false);
            ThreadPool.QueueUserWorkItem(ReadModulatedSignal);
            if(timeout > 0)
            {
                Thread t = new Thread(new ThreadStart(new ObvaRo3.USB.SignalInputTimeout(timeout, this).DoTimeout));
                t.Name = "Modulated Signal Read Timeout Thread";
                t.IsBackground = true; // Don't want this thread to stop the program exiting
                t.Start();
            }
        }
        /// <summary>
        /// Takes only endPoint0, not sigOutLock, because the running capture holds sigOutLock until
        /// it ends. After the stop request it waits in 30 ms steps until the capture thread clears
        /// readThread, even if the request failed.
        /// </summary>
        public void CancelSignalInput()
        {
            CheckConnected();
            endPoint0.WaitOne();
            try
            {
                Byte[] errCode = driver.VendorRequestIn(0xB6, 0, 0, 1);
                byte err = (byte)errCode.GetValue(0);
                if(err != 0)
                    throw new ObvaRo4USBException(new ObvaRo3.ObvaRo3Error(err));
            }
            catch(Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_IR_STOP_CAPTURE): " + e.Message, e);
            }
            finally
            {
                endPoint0.ReleaseMutex();
                while(readThread)
                    Thread.Sleep(30);
            }
        }
        public void OutputModulatedSignal(IRPacket outSig)
        {
            OutputModulatedSignal(outSig, true);
        }
        /// <summary>
        /// Same pattern as the flash code output, except that endPoint0 is taken before the bulk
        /// write and held until the 0xB3 result byte is read; the signal bytes come from the cache,
        /// with doCaching passed through.
        /// </summary>
        public void OutputModulatedSignal(IRPacket outSig, bool doCaching)
        {
            CheckConnected();
            if (outSig == null)
                return;
            bool gotMutex = false;
            sigOutLock.WaitOne();
            endPoint0.WaitOne(); gotMutex = true;
            try
            {
                Byte[] outData = sigDataCache.GetSignalData(outSig, doCaching);
                BulkOut(outData, (byte) Pipes.EP1_OUT);
                Byte[] errCode = driver.VendorRequestIn(0xB3, 0x00, 0x00, 1);
                byte err = (byte)errCode.GetValue(0);
                if(err != 0)
                    throw new ObvaRo4USBException(new ObvaRo3.ObvaRo3Error(err));
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error outputting modulated IR signal: " + e.Message, e);
            }
            finally
            {
                if(gotMutex)
                    endPoint0.ReleaseMutex();
                sigOutLock.ReleaseMutex();
            }
        }
        /// <summary>
        /// Four bytes are read through a pinned pointer, passed through EndianConversion.SwapBytes
        /// and converted from counts to milliseconds; the setter accepts 5 to 2000 ms, turns the
        /// value into counts and writes it back in the same byte order.
        /// </summary>
        public double EndOfSignalTimeout
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x05, 0x00, 4);
                    unsafe
                    {
                        fixed(void* inDataPtr = &inData[0])
                        {
                            UInt32* autoPauseTime = (UInt32*)inDataPtr;
                            uint len = EndianConversion.SwapBytes(*autoPauseTime);
                            return LengthToMilliSec(len);
                        }
                    }
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading EndOfSignalTimeout.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            set
            {
                CheckConnected();
                if(value < 5)
                    throw new ObvaRo4USBException("The signal timeout must be greater or equal to " + 5 + " ms.");
                if(value > 2000)
                    throw new ObvaRo4USBException("The signal data size must be less than or equal to " + 2000 + " ms.");
                uint val = MilliSecToLength(value);
                endPoint0.WaitOne();
                try
                {
                    uint len = EndianConversion.SwapBytes(val);
                    Byte[] outData = new Byte[4];
                    unsafe
                    {
                        fixed(void* outDataPtr = outData)
                        {
                            UInt32* p = (UInt32*)outDataPtr;
                            *p = (UInt32)len;
                        }
                    }
                    driver.VendorRequestOut(0xB7, 0x05, outData, 4);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting SignalDataMemorySize.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }
        /// <summary>
        /// Single byte, request index 4; the setter allows the full byte range 0 to 255.
        /// </summary>
        public int LengthMeasurementDelta
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x04, 0x00, 1);
                    return inData[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading LengthMeasurementDelta.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            set
            {
                CheckConnected();
                if(value < 0)
                    throw new ObvaRo4USBException("LengthMeasurementDelta must be greater or equal to: " + 0);
                if(value > 255)
                    throw new ObvaRo4USBException("LengthMeasurementDelta must be less than or equal to: " + 255);
                endPoint0.WaitOne();
                try
                {
                    Byte[] outData = new Byte[1];
                    outData[0] = (Byte)value;
                    driver.VendorRequestOut(0xB7, 0x04, outData, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting LengthMeasurementDelta.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }
        /// <summary>
        /// Single byte, request index 2; the setter allows 1 to 255.
        /// </summary>
        public int ModFreqPeriodsToMeasure
        {
            get
            {
                CheckConnected();
                endPoint0.WaitOne();
                try
                {
                    Byte[] inData = driver.VendorRequestIn(0xB8, 0x02, 0x00, 1);
                    return inData[0];
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error reading ModFreqPeriodsToMeasure.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
            set
            {
                CheckConnected();
                if(value < 1)
                    throw new ObvaRo4USBException("The number of periods over which the carrier freq. is measured must be greater or equal to: " + 1);
                if(value > 255)
                    throw new ObvaRo4USBException("The number of periods over which the carrier freq. is measured must be less than or equal to: " + 255);
                endPoint0.WaitOne();
                try
                {
                    Byte[] outData = new Byte[1];
                    outData[0] = (Byte)value;
                    driver.VendorRequestOut(0xB7, 0x02, outData, 1);
                }
                catch (Exception e)
                {
                    throw new ObvaRo4USBException("Error setting ModFreqPeriodsToMeasure.", e);
                }
                finally { endPoint0.ReleaseMutex(); }
            }
        }

        /* Utility methods */
        public double LengthToMilliSec(uint length)
        {
            // Divides counts by counts per second (ClkFreq / ClkPerCount) and scales to
            // milliseconds; for example, at 1,000,000 counts per second, 4095 counts give 4.095
            // ms.
            return (length / (double)(deviceInfo.ClkFreq / deviceInfo.ClkPerCount)) * 1000;
        }
        public UInt32 MilliSecToLength(double millis)
        {
            // Inverse of LengthToMilliSec; the cast to UInt32 truncates, so 4.0959 ms at 1,000,000
            // counts per second gives 4095.
            return (UInt32)((millis / 1000) * (double)(deviceInfo.ClkFreq / deviceInfo.ClkPerCount));
        }
        /// <summary>
        /// Turns a carrier frequency into a 16-bit value counting up to 65536; for example, with
        /// ClkFreq / 4 = 12,000,000 and 38,000 Hz, 12,000,000 / 38,000 = 315.8, so 65536 - 315.8
        /// truncates to 65220.
        /// </summary>
        public UInt16 ModFreqToVal(double modFreq)
        {
            int vADClockDiv4 = deviceInfo.ClkFreq / 4;
            return (UInt16)(65536 - (vADClockDiv4/modFreq));
        }
        #endregion


        #region Protected Methods
        protected void LookupLocationInfo()
        {
            UsbDeviceInfo usbDevInfo = (UsbDeviceInfo)this.DeviceInformation;
            locationInfo = new ObvaRo4USBLocationInfo(usbDevInfo.SerialNumber);
        }
        /// <summary>
        /// Sends the instruction as the value of a vendor request under endPoint0; the one byte
        /// read back is discarded.
        /// </summary>
        protected void SendCPLDInstruction(ObvaRo4HWDefs.CPLDInstruction instruction)
        {
            endPoint0.WaitOne();
            try
            {
                driver.VendorRequestIn(ObvaRo4USBImpl.VR_RR4_CPLD_INST, (byte)instruction, 0, 1);
            }
            catch(Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_RR4_CPLD_INST): " + e.Message, e);
            }
            finally { endPoint0.ReleaseMutex(); }
        }
        protected void SendOutputState()
        {
            if (!LocationInfo.IsObvaRo4(locationInfo.RRType))                // should never happen
                throw new ObvaRoException("The hardware device type does not support this operation.");
            // On MKI hardware the CPLD is reset and then each enabled port gets its own
            // instruction numbered 2 + (port - 1), so port 1 sends 2 and port 16 sends 17.
            if (LocationInfo.IsMKI(locationInfo.RRType))
            {
                OutputList newState = this.EnabledIROutputs;
                SendCPLDInstruction(ObvaRo4HWDefs.CPLDInstruction.RESET);
                foreach (OutputPort outPort in newState)
                {
                    ObvaRo4HWDefs.CPLDInstruction instr = (ObvaRo4HWDefs.CPLDInstruction)(2 + (outPort.PortNumber - 1));
                    SendCPLDInstruction(instr);
                }
            }
            else if (LocationInfo.IsMKIV(locationInfo.RRType))
            {
                throw new NotImplementedException();
            }
            else
            {
                // Otherwise the power levels of all 16 outputs are packed four to a byte, two bits
                // each, with the lowest port in the lowest bits, and sent in one VR_SET_ALL_OPS
                // request.
                OutputPower[] outs = OutputListUtil.OutputListToOutputPowerArray(this.EnabledIROutputs, NumIROutputs);
                Byte[] vrArray = new Byte[NumIROutputs/4];
                for (Int32 i = 0; i < vrArray.Length; i++)
                {
                    // cVal is the first port index of byte i; for example powers 1, 2, 0, 3 give 1
                    // + (2 << 2) + (0 << 4) + (3 << 6) = 1 + 8 + 0 + 192 = 201.
                    int cVal = i << 2;
                    vrArray[i] = (Byte) outs[cVal];
                    vrArray[i] += (Byte)(((Byte)outs[cVal + 1]) << 2);
                    vrArray[i] += (Byte)(((Byte)outs[cVal + 2]) << 4);
                    vrArray[i] += (Byte)(((Byte)outs[cVal + 3]) << 6);
                }
                driver.VendorRequestOut(VR_SET_ALL_OPS, 0x00, vrArray, (uint)vrArray.Length);
            }
        }
        protected void OnOutputStateChanged()
        {
            IROutputsChanged?.Invoke(this, new IROutputChangedEventArgs(EnabledIROutputs));
        }
        /// <summary>
        /// Runs on a pool thread and holds sigOutLock and learnSignalLock for the whole capture, so
        /// no signal can be sent and no other process can learn on this device until it ends.
        /// endPoint0 is held only for the start request and released before the blocking BulkIn, so
        /// CancelSignalInput can get it to stop the capture.
        /// </summary>
        protected void ReadModulatedSignal(object state)
        {
            readThread = true;
            Exception exception = null;
            ModulatedSignal outSig = null;
            sigOutLock.WaitOne();
            learnSignalLock.WaitOne();
            try
            {
                endPoint0.WaitOne();
                Byte[] errCode;
                RrCypressFirmwareDevice.BulkInData data;
                try
                {
                    errCode = driver.VendorRequestIn(0xb2, 0x00, 0x00, 1);
                }
                catch (Exception e)
                {
                    throw new VendorRequestFailedException("Error sending vendor request (VR_RR3_MODSIG_CAPTURE): " + e.Message, e);
                }
                finally { endPoint0.ReleaseMutex(); }
                if (errCode[0] != 0)
                    throw new ObvaRo4USBException(new ObvaRo3.ObvaRo3Error(errCode[0]));

                data = BulkIn(Pipes.EP1_IN);
                // The first transfer type decides the outcome: data becomes a learned signal with
                // a new GUID, an error message becomes a device error, and any other type is
                // reported as an unexpected message.
                if (data.GetTransferType() == (byte)ObvaRo3.ObvaRo3USBDevice.EndpointMessageType.DataIn)
                    outSig = new ObvaRo3.ObvaRo3ModulatedSignal(data.GetData(), this, Guid.NewGuid().ToByteArray());
                else if (data.GetTransferType() == (byte)ObvaRo3.ObvaRo3USBDevice.EndpointMessageType.Error)
                    exception = new ObvaRo4USBException(new ObvaRo3.ObvaRo3Error(data.GetData()));
                else exception = new ObvaRo4USBException("Wrong type of message type returned from irNetBox.");
            }
            catch (Exception e)
            {
                // Every failure, including a nonzero start result, ends up here as
                // ObvaRo4USBException and is passed on through the event instead of being thrown.
                exception = new ObvaRo4USBException("Error reading modulated signal: " + e.Message, e);
            }
            finally
            {
                // Locks are released and readThread cleared before the event is raised, so a
                // handler can start a new capture or send a signal.
                learnSignalLock.ReleaseMutex();
                sigOutLock.ReleaseMutex();
                readThread = false;
                LearningSignalIn?.Invoke(this, new SignalEventArgs(outSig, exception, SignalEventAction.SELF_DETERMINE));
            }
        }
        #endregion

        

        /// <summary>
        /// Holds endPoint0 for the whole sequence, about one second plus eighteen 150 ms gaps, so
        /// other control requests wait that long; each 'x' is a single-byte bulk write to the
        /// monitor endpoint.
        /// </summary>
        public void XPortRescue()
        {
            endPoint0.WaitOne();
            try
            {
                driver.VendorRequestIn(VR_XPORT_RESCUE, 0, 0, 1);
                Thread.Sleep(1000);
                // Send "x's" for 3 seconds
                for (int i = 0; i < 3 * 6; i++)
                {
                    driver.BulkOut(new byte[] { (byte)'x' }, 1, (int)Pipes.CC_XPORT_MONITOR_EP);
                    Thread.Sleep(150);
                }
            }
            catch (Exception e)
            {
                throw new VendorRequestFailedException("Error sending vendor request (VR_XPORT_RESCUE): " + e.Message, e);
            }
            finally { endPoint0.ReleaseMutex(); }
        }
        /// <summary>
        /// Uses endPoint1In as its lock, so reading the monitor does not wait on control requests.
        /// </summary>
        public byte[] ReadXPortMonitor()
        {
            endPoint1In.WaitOne();
            try
            {
                return driver.BulkIn((Int32) Pipes.CC_XPORT_MONITOR_EP);
            }
            finally
            {  endPoint1In.ReleaseMutex(); }
        }
        /// <summary>
        /// The char is cast to one byte, keeping only its low 8 bits; the write is serialised with
        /// control requests on endPoint0.
        /// </summary>
        public void SendXPortMonitor(char c)
        {
            endPoint0.WaitOne();
            try
            {
                driver.BulkOut(new byte[] { (byte)c }, 1, (int)Pipes.CC_XPORT_MONITOR_EP);
            }
            finally
            { endPoint0.ReleaseMutex(); }
        }
    }
}
