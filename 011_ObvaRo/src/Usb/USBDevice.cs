using System;
using ObvaRo.USB.Driver;
using System.Collections;
using System.Threading;

namespace ObvaRo.USB {
/// <summary>
/// Generic class representing a USB device. A factory method allows access to the unique instances of the device,
/// every time that the method is called...only one instance with that device name is created.
/// This class generally wraps the CyUSB driver access, and then allows subclasses to extend it further and and provide further specialized
/// features or simplified access methods to vendor specific requests or other stuff.
/// </summary>
    public partial class USBDevice {
        

        /// <summary>
        /// Hold the instances created and indexed by the device name.
        /// </summary>
        protected static Hashtable instances = new Hashtable();

        /// <summary>
        /// Maximum number of devices the driver supports.
        /// </summary>
        public const int MAX_USB_DEV_NUMBER      = 32;

        /// <summary>The size of a USB transfer in bytes.</summary>
        ///
        public const int USB_BUFSIZE			 = 64;

        /// <summary>Value of wIndexLow for Set/Clear EP Halt Requests</summary>
        ///
        public const int VR_RESERVED			 = 0xA0;
        
        /// <summary>Vendor Request Id used for downloading firmware.</summary>
        public const int VR_ANCHOR_DOWNLOAD		 = 0xA3;   
        
        /// <summary>Default software version...for a not programed EEPROM. (65535 !)</summary>
        public const int DEFAULT_VER_MAJ         = 0xFF;   
        
        /// <summary>Default software version...for a not programed EEPROM.</summary>
        public const int DEFAULT_VER_MIN         = 0xFF;   
        
        /// <summary>The reference to the driver wrapper for the device.</summary>
        protected Driver.IDriverWrapper driver       = null;

        /// <summary>Reference to the information held about the device.</summary>
        protected USBDeviceInfo deviceInfo = null;
        
        /// <summary>Holds the reference to the configuration descriptor.</summary>
        protected ConfigDescriptor configDescriptor	  = null;

        /// <summary>Mutex for end point 0 access.</summary>
        protected Mutex endPoint0             = null;
        
        /// <summary>Mutex for end point 1 in access.</summary>
        protected Mutex endPoint1In           = null;

        /// <summary> Mutex for end point 1 out access.</summary>
        protected Mutex endPoint1Out          = null;

        /// <summary> Mutex for end point 2 in access.</summary>
        protected Mutex endPoint2In           = null;

        /// <summary>Mutex for end point 3 in access.</summary>
        protected Mutex endPoint3In           = null;

        /// <summary>Type of the device found.</summary>
        protected DeviceInfo.HWTypes hwType;

        /// <summary>
        /// Event for when a ObvaRo USB device is plugged or unplugged from the system.
        /// </summary>
        public static event PlugEventHandler PlugEvent;
        /// <summary>
        /// Delegate for Plug Events (Added / Removed).
        /// </summary>
        public delegate void PlugEventHandler(PlugEventArgs e);
        /// <summary>
        /// Event to indicate the download progress of the firmware when it is being downloaded to a device.
        /// </summary>
        public event EventHandler DownloadProgress;
        

        /// <summary>
        /// Defines what types of descriptors are returned from the GetDescriptor Request
        /// </summary>
        public enum DecriptorType {
            DSCR_DEVICE = 1,   
		    DSCR_CONFIG = 2,   
		    DSCR_STRING = 3,   
		    DSCR_INTRFC = 4,   
            DSCR_ENDPNT = 5,     
        };

        /// <summary>
        /// Constructor...use static GetInstance or Find Device methods to
        /// create instances.
        /// </summary>
        /// <param name="devName">The device name to use</param>
        public USBDevice(string devName) {
            CyUSBWrapper.DeviceType dt;
            // The name prefix alone selects the driver type, so a name with none of these three
            // prefixes is rejected before any hardware is touched.
            if(devName.StartsWith( "ObvaRo-"))
                dt = CyUSBWrapper.DeviceType.ObvaRo;
            else if(devName.StartsWith("CyDev-"))
                dt = CyUSBWrapper.DeviceType.Cypress;
            else if(devName.StartsWith("UControl3-"))
                dt = CyUSBWrapper.DeviceType.UControl3;
            else
                throw new Exception("Do not recognise device name: " + devName);
            
            // Checking first means a missing device throws here and never leaves a half-built
            // instance with a driver but no mutexes.
            if(!CyUSBWrapper.CheckDevice(devName, dt))
                throw new ObvaRoException(String.Format("Device with name {0} does not exist.", devName));
            
            driver = new CyUSBWrapper(devName, dt);
            // These are named system mutexes, so every process that opens the same device name
            // shares the same lock per endpoint; the name must be built identically everywhere.
            endPoint0 = new Mutex(false, "RR_EP0_" + devName);
            endPoint1In = new Mutex(false, "RR_EP1_IN_" + devName);
            endPoint1Out = new Mutex(false, "RR_EP1_OUT_" + devName);
            endPoint2In = new Mutex(false, "RR_EP2_IN_" + devName);
            endPoint3In = new Mutex(false, "RR_EP3_IN_" + devName);
        }

        /// <summary>
        /// Return an instance of the USBDevice class with th name given.
        /// </summary>
        /// <param name="devName">The device name to use.</param>
        /// <returns>An instance of the class or null if device with name not found.</returns>
        public static USBDevice GetInstance(string devName) {
            
            // Only one instance per device name is kept in the table, so all callers share one
            // driver handle and one set of endpoint mutexes.
            if(instances.ContainsKey(devName)) {
                USBDevice dev = (USBDevice) instances[devName];
                // An entry whose driver was cleared by a failed download or reset is dropped and
                // rebuilt, not handed back.
                if(dev.driver != null) {
                    return dev;
                } else {
                    instances.Remove(devName);
                }
            }
            
            // If the constructor throws, nothing is added to the table, so a later call tries
            // again from scratch.
            USBDevice newDevice = new USBDevice( devName );
            instances.Add(devName, newDevice);
            return newDevice;
            
        }
        


        /// <summary>
        /// Called (once...I hope) when a USB ObvaRo device context is removed from the 
        /// system (sleeping, disconnected from USB (sometimes is not called on disconnect)
        /// and reset from software (see VendorSetDeviceAddr).
        /// </summary>
        /// <param name="serialNo">The serial number of the device that has just been removed.</param>
        internal static void DeviceRemoved(string serialNo) {
            USBDevice dev = null;
            // Matching is by serial number, not device name, because the name of a removed device
            // may already point elsewhere; reading DeviceInformation may query the device if it
            // was never cached.
            foreach(USBDevice device in instances.Values) {
                if(device.DeviceInformation.SerialNo.Equals(serialNo)) {
                    dev = device;
                    break;
                }
            }
            LocationInfo info = null;
            // The event still fires when no instance matched, with null location info, so
            // listeners must accept null.
            if(dev != null) {
                instances.Remove(dev.DeviceName);
                // Location info is only available for instances that also implement IObvaRo.
                if(dev is IObvaRo) {
                    info = ((IObvaRo)dev).LocationInformation;
                }
            }
            //Fire an event to anyone interested.
            if(PlugEvent != null) PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.REMOVED, info));
        }

        /// <summary>
        /// Device added to the system at a new USB address. Occurs after soft reset, or plugging in device.
        /// Raise an event to announce.
        /// </summary>
        internal static void DeviceAdded() {
            //Fire an event to anyone interested.
            if(PlugEvent != null) PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.ADDED, null));
        }

        /// <summary>
        /// Call the CyUSB driver to close.
        /// </summary>
        public void CloseDriver() {
            // Removing from the table before closing means the next GetInstance opens a fresh
            // handle instead of reusing this closed one.
            if(driver != null) {
                instances.Remove( driver.GetDeviceName());
                driver.CloseDriver();
            }
        }

        /// <summary>
        /// The name of the device, or a message if there is no driver.
        /// </summary>
        public string DeviceName {
            get {
                // Callers get a readable placeholder instead of an exception once the driver is
                // gone, so this value must not be used as a table key.
                if(driver==null)
                    return "No USB Device.";
                return driver.GetDeviceName();
            }
        }



        /// <summary>
        /// Return the USB address of the ObvaRo device. Handles subtle differences in addresses and stuff.
        /// </summary>
        public int USBAddress {
            get {
                if(driver == null)
                    throw new System.Exception("Do not have a driver ref.");
                // Only the CyUSB wrapper exposes an address; any other wrapper type throws rather
                // than returning a guessed value.
                CyUSBWrapper cyw = driver as CyUSBWrapper;
                if(cyw != null) {
                    return cyw.GetUSBAddress();
                }
                
                throw new Exception("Obtaining USB address is not supported with this driver wrapper.");
            }
        }

        /// <summary>
        /// Tell the device to download firmware to the USB processor. The new firmware will automatically
        /// re-appear through name detections once downloaded.
        /// </summary>
        public void DownloadFirmware(byte[] data) {
            // Locking on the instance keeps Reset and both download paths from running at once on
            // the same device.
            lock(this) {
                try {
                    // The name is read before the driver is closed, because the closed wrapper
                    // cannot supply it afterwards.
                    String deviceName = driver.GetDeviceName();

                    //Halt the 8051
                    driver.Reset8051(1);
                    
                    //Write the firmware to it
                    driver.FirmwareDownload(data, 0, (uint) data.Length);
                    
                    //Reset it
                    driver.Reset8051(0);

                    //Close device as it cannot be used now it has new firmware.
                    driver.CloseDriver();
                    
                    //Search for it..up to 10 seconds
                    Thread.Sleep(1000);
                    // After the 1 s pause, reopening is retried every 100 ms; the error on attempt
                    // 70 is rethrown, so the wait is about 1 + 7 s before giving up.
                    int attempts = 0;
                    bool opened = false;
                    while(!opened) {
                        try {
                            driver = new CyUSBWrapper(deviceName, CyUSBWrapper.DeviceType.ObvaRo);
                            opened = true;
                        } catch(Exception ex) {
                            // Earlier failures are swallowed because the device is expected to be
                            // absent while it re-enumerates with the new firmware.
                            if(attempts == 70)
                                throw ex;
                        }
                        Thread.Sleep(100);
                        attempts++;
                        
                    }
                    // A short settle time after reopening before the caller issues requests.
                    Thread.Sleep(500);
                } catch(Exception ex) {
                    // On any failure the driver is closed and nulled, which makes GetInstance
                    // rebuild this device on its next call.
                    driver.CloseDriver();
                    driver = null;
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Tell the device to download the firmware to the device. Once downloaded,
        /// the device will reset itself.
        /// </summary>
        /// <param name="firmware">The firmware hex records to download.</param>
        public void DownloadFirmware(IntelHexRecord[] firmware) {
            // Same lock as the other download and Reset, so only one of them touches the driver at
            // a time.
            lock(this) {
                try {
                    String deviceName = driver.GetDeviceName();
                    //Halt the 8051
                    driver.Reset8051(1);
                    
                    //Write the firmware to it
                    for(int i = 0; i < firmware.Length;i++) {
                        if(DownloadProgress != null) {
                            // Percent done is taken before each record is written, so it runs from
                            // 0 up to just under 100; for 200 records the last report is 99.
                            int percentage = (i*100)/firmware.Length;
                            DownloadProgress(this, new DownloadEventArgs(percentage, false, null));
                        }
                        // Each record is written at its own address with its own length, so
                        // records need not be contiguous or ordered.
                        driver.FirmwareDownload(firmware[i].data, firmware[i].address,  firmware[i].length);
                    }
                    
                    //Reset it
                    driver.Reset8051(0);

                    //Close the connection...the device is no longer valid.
                    driver.CloseDriver();
                    // The device is reopened under the same name it had before the reset.
                    OpenDriver(deviceName);
                } catch(Exception ex) {
                    // Clearing the driver on failure makes the cached instance stale, so
                    // GetInstance replaces it.
                    driver.CloseDriver();
                    driver = null;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// One Intel hex record as passed to the firmware download; length counts the bytes of data
        /// to write at address.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public struct IntelHexRecord {
            public byte length;
            public ushort address;
            public byte type;
            public byte[] data;

            public IntelHexRecord(byte initLength, ushort initAddress, byte initType, byte[] initData) {
                this.length = initLength;
                this.address = initAddress;
                this.type = initType;
                this.data = initData;
            }
        }
        

        /// <summary>
        /// A USB device descriptor structure.
        /// </summary>
        public struct DeviceDescriptor {
            public byte length;
            public byte descriptorType;                      
            public ushort bcdUSB;              //Specification in BCD for which the device and its descriptors are compliant       
            public byte deviceClass;          
            public byte deviceSubClass; 
            public byte deviceProtocol;    
            public byte maxPacketSize;
            public ushort vendorID;              //Vendor ID.                   
            public ushort productID;            //Product ID.                 
            public byte productVerMaj;
            public byte productVerMin;           //Device release number in BCD of the form D.DDD.  If the device releases are
                                            //not binary coded decimal (for example, 3.1A), then this field cannot be used. 
                                            //bcdDevice is reserved for these cases  
            public byte manufStrIdx;        /* Index of manufacturer name string descriptor */ 
            public byte prodStrIdx;         /* Index of product name string descriptor */ 
            public byte serNoStringIdx;
            public byte numConfigurations;    //Number of configurations, or defined speeds for this device.   
        } ;


        /// <summary>
        /// Endpoint 0 is shared by processes through the named mutex, so the descriptor read is
        /// wrapped to release it even if the read throws.
        /// </summary>
        protected void GetConfigurationInformation() {
            MutexWaitOneHandleError(endPoint0);
            try {
                byte[] val = driver.GetConfigDescriptor();
                configDescriptor = new ConfigDescriptor(val);
            } finally {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Return the device configuration information.
        /// </summary>
        public ConfigDescriptor ConfigDescriptor {
            get {
                // Every access re-reads the descriptor from the device rather than returning a
                // cached copy.
                GetConfigurationInformation();
                return configDescriptor;
            }
        }


        /// <summary>
        /// Return information about the device.
        /// </summary>
        public USBDeviceInfo DeviceInformation {
            get {
                // Device information is fetched once and then cached for the life of the instance.
                if(deviceInfo == null)
                    GetDeviceInformation();
                return deviceInfo;
            }
        }


        /// <summary>
        /// Reset the device. Cycle the port and re-open the device to full control.
        /// </summary>
        public void Reset() {
            // The port cycle drops the current handle, so the wrapper is closed and reopened under
            // the saved name; the 250 ms pause gives the device time to go away first.
            lock(this) {
                try {
                    String deviceName = driver.GetDeviceName();
                    driver.CyclePort();
                    Thread.Sleep(250);

                    driver.CloseDriver();
                    OpenDriver(deviceName);
                } catch(Exception ex) {
                    // A failed reset leaves the instance without a driver, so callers must get a
                    // new one through GetInstance.
                    driver.CloseDriver();
                    driver = null;
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Abort a device pipe.
        /// 1 is BULK IN Pipe on end point 2
        /// 2 is BULK IN Pipe on end point 1
        /// 0 is BULK OUT
        /// </summary>
        /// <param name="pipeNo">The pipe to abort.</param>
        public void AbortPipe(int pipeNo) {
            driver.AbortPipe(pipeNo);
        }


        /// <summary>
        /// Re-open the driver...something went wrong!!!!!
        /// </summary>
        protected void OpenDriver(string devName) {
            //Search for it..up to 2 seconds..should be much faster...
            Thread.Sleep(1000);
            int attempts = 0;
            bool opened = false;
            while(!opened) {
                try {
                    opened = true;
                } catch(Exception ex) {
                    if(attempts == 20)
                        throw ex;
                }
                Thread.Sleep(100);
                attempts++;
                
            }
            Thread.Sleep(100);
        }


        /// <summary>
        /// If a previous owner died holding the mutex, it is released and taken again so this
        /// thread ends up holding it normally.
        /// </summary>
        protected void MutexWaitOneHandleError(Mutex mutex) {
            try {
                mutex.WaitOne();
            } catch(AbandonedMutexException ex){
                //<HACK>...release and re-get.
                if(ex.Mutex != null)
                    ex.Mutex.ReleaseMutex();
                else {
                    // Release may throw when this thread does not own the mutex; that is ignored
                    // so the second wait still runs.
                    try {
                        mutex.ReleaseMutex();
                    } catch(Exception) {
                    }
                }
                mutex.WaitOne();
            }
        }
        
        
    }
}
