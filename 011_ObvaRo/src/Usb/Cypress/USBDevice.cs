/*
 * Manages one device through a CyUSBWrapper driver. The device-name prefix picks the driver type,
 * and GetInstance caches one object per name. Named global mutexes, one per endpoint, serialise
 * endpoint access across objects and processes. Firmware download and reset run under lock(this),
 * and any failure closes the driver and sets it to null. Static handlers update the cache and
 * raise the static PlugEvent.
 */
using System;
using System.Collections;
using System.Threading;

using ObvaRo.USB.Cypress.Driver;
using ObvaRo.Util;

namespace ObvaRo.USB.Cypress {
    public partial class USBDevice {

        public const int MAX_USB_DEV_NUMBER = 32;
		public const int USB_BUFSIZE = 64;							// Needs to be the same as firmware...

		public const int VR_RESERVED = 0xA0;
        public const int VR_ANCHOR_DOWNLOAD = 0xA3;

        public const int DEFAULT_VER_MAJ = 255;
        public const int DEFAULT_VER_MIN = 255;

        public enum DecriptorType { DSCR_DEVICE = 1, DSCR_CONFIG = 2, DSCR_STRING = 3, DSCR_INTRFC = 4, DSCR_ENDPNT = 5 }

        /// <summary>
        /// DownloadFirmware(IntelHexRecord[]) passes data, address and length from each record
        /// straight to the driver.
        /// </summary>
        public struct IntelHexRecord {
            public byte length;
            public ushort address;
            public byte type;
            public byte[] data;

            public IntelHexRecord(byte initLength, ushort initAddress, byte initType, byte[] initData) {
                length = initLength;
                address = initAddress;
                type = initType;
                data = initData;
            }
        }

        /// <summary>
        /// Fields follow the order of the standard USB device descriptor, with the two-byte device
        /// release number split into separate major and minor bytes.
        /// </summary>
        public struct DeviceDescriptor {
            public byte length;
            public byte descriptorType;
            public ushort bcdUSB;
            public byte deviceClass;
            public byte deviceSubClass;
            public byte deviceProtocol;
            public byte maxPacketSize;
            public ushort vendorID;
            public ushort productID;
            public byte productVerMaj;
            public byte productVerMin;
            public byte manufStrIdx;
            public byte prodStrIdx;
            public byte serNoStringIdx;
            public byte numConfigurations;
        }

        public delegate void PlugEventHandler(PlugEventArgs e);

        /// <summary>
        /// Static, so one subscription receives add and remove notices for every device.
        /// DeviceAdded and DeviceRemoved raise it.
        /// </summary>
        public static event PlugEventHandler PlugEvent;

        protected static Hashtable instances = new Hashtable();

        protected IDriverWrapper driver;
        protected USBDeviceInfo deviceInfo;
        protected ConfigDescriptor configDescriptor;

        public event EventHandler DownloadProgress;

        protected Mutex endPoint0 = null;
        protected Mutex endPoint1In = null;
        protected Mutex endPoint1Out = null;
        protected Mutex endPoint2In = null;
        protected Mutex endPoint3In = null;

        protected DeviceInfo.MicroTypeEnum microType;

        /// <summary>
        /// Throws before any driver exists if the name prefix is unknown or the device is absent.
        /// For example, "CyDev-2" selects the Cypress device type.
        /// </summary>
        public USBDevice(string devName) {
            CyUSBWrapper.DeviceType devType;
            if (devName.StartsWith("ObvaRo-")) {
                devType = CyUSBWrapper.DeviceType.ObvaRo;
            }else if (devName.StartsWith("CyDev-")){
                devType = CyUSBWrapper.DeviceType.Cypress;
            } else if (devName.StartsWith("UControl3-")){
                devType = CyUSBWrapper.DeviceType.UControl3;
            } else {
                throw new Exception("Do not recognise device name: " + devName);
            }

            // Does the device exist?
            if( ! CyUSBWrapper.CheckDevice(devName, devType)){
                throw new ObvaRoException( String.Format("Device with name {0} does not exist.", devName));
            }

            driver = new CyUSBWrapper(devName, devType);
            // The Global\ prefix puts each mutex in the machine-wide namespace, so processes in
            // different sessions share it. The device name in the mutex name keeps each device's
            // endpoints apart. false means the mutex is created without being owned.
            endPoint0 = new Mutex(false, "Global\\ObvaRo.USB.RR_EP0_" + devName);
            endPoint1In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP1_IN_" + devName);
            endPoint1Out = new Mutex(false, "Global\\ObvaRo.USB.RR_EP1_OUT_" + devName);
            endPoint2In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP2_IN_" + devName);
            endPoint3In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP3_IN_" + devName);
        }

		/// <summary>
		/// Returns the cached object when its driver is still set. An entry whose driver was set to
		/// null by a failed download or reset is dropped and replaced by a new device.
		/// </summary>
		public static USBDevice GetInstance( string devName) {
            //  Check whether there's already a device instance
            if( instances.ContainsKey( devName)){
                var dev =  (USBDevice)instances[devName];
                // Check wether driver is valid...
                if (dev.driver != null) {
                    return dev;
                }
                instances.Remove( devName);
			}
			// Create a new device
            var newDev = new USBDevice( devName);
			instances.Add( devName, newDev);
			return newDev;
		}

        /// <summary>
        /// Drops the first cached device whose serial number matches, then raises REMOVED. Location
        /// is included only for IObvaRo devices. If no device matches, the event still fires with
        /// null location.
        /// </summary>
        internal static void DeviceRemoved(int serialNumber) {
            // Find the driver with this serial number...
            USBDevice devToRemove = null;
            foreach (USBDevice dev in instances.Values) {
                if (dev.DeviceInformation.SerialNumber == serialNumber) {
                    devToRemove = dev;
                    break;
                }
            }

            LocationInfo locInfo = null;
            if (devToRemove != null) {
                // The removal sits outside the foreach because changing a Hashtable during
                // enumeration makes the enumerator throw.
                instances.Remove(devToRemove.DeviceName);

                if (devToRemove is IObvaRo) {
                    locInfo = ((IObvaRo)devToRemove).LocationInformation;
                }
            }
            if (PlugEvent != null) {
                PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.REMOVED, locInfo));
            }
        } // End function DeviceRemoved


        internal static void DeviceAdded() {
            if (PlugEvent != null) {
                PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.ADDED, null));
            }
        } // End function 

        /// <summary>
        /// Removes the cache entry before closing, so the next GetInstance for this name builds a
        /// new object. The driver field itself stays set.
        /// </summary>
        public void CloseDriver(){
            if (this.driver != null) {
                instances.Remove(driver.GetDeviceName());
                driver.CloseDriver();
            }
        }

        public string DeviceName {
            get {
                if (driver == null) {
                    return "No USB Device.";
                }else {
                    return driver.GetDeviceName();
                }
            }
        }
        /// <summary>
        /// Only a CyUSBWrapper driver can report an address. Any other driver wrapper, or no driver
        /// at all, throws.
        /// </summary>
        public int USBAddress {
            get {
                if (driver == null) {
                    throw new Exception("Do not have a driver ref.");
                }
                var d = driver as CyUSBWrapper;
                if (d != null) {
                    return d.GetUSBAddress();
                }

                throw new Exception("Obtaining USB address is not supported with this driver wrapper.");
            }
        }

        // Hex file downlaod
        public void DownloadFirmware(byte[] data) {
            // Sends the whole image in one call, starting at address 0, while the device CPU is
            // held in reset. It then releases the CPU, closes the driver and polls until the
            // device can be opened again.
            lock (this) {
                try {
                    var devName = driver.GetDeviceName();

                    // 1/ Reset the CPU
                    driver.Reset8051(1);

                    // And now just call function in driver with big byte buffer...
                    driver.FirmwareDownload(data, 0, (uint)data.Length);

                    // Bring 8051 out of reset
                    driver.Reset8051(0);

                    driver.CloseDriver();

                    // After the firmware download the device effectively changes ID's
                    // So it is no longer able to be found as 
                    // "ObvaRo-3-I...". This can lead to an error when trying to create a
                    // new USBCypressDevice, if it cannot find the devoice
                    Thread.Sleep(1000);
                    // The attempt at iteration 70 rethrows its exception, so polling runs for
                    // about 7 s after the first 1 s pause.
                    var iteration = 0;
                    var found = false;
                    while (!found) {
                        try {
                            // New type of device depends on device name passed to this function
                            driver = new CyUSBWrapper(devName, CyUSBWrapper.DeviceType.ObvaRo);
                            found = true;
                        }
                        catch (Exception e) {
                            // Give up after 7 seconds
                            if (iteration == 70) {
                                throw e;
                            }
                            // Wait some more...
                        }
                        Thread.Sleep(100);
                        iteration++;
                    }
                    Thread.Sleep(500);
                }
                catch (Exception e) {
                    driver.CloseDriver();
                    driver = null;
                    throw e;
                }
            }	
        } // End function DownloadFirmware

        // Firmware download where we know the addresses that we need to write to.
        public void DownloadFirmware(IntelHexRecord[] firmware) {
            // Writes each record at its own address while the CPU is held in reset, raising
            // DownloadProgress before every record. It then releases reset and closes and reopens
            // the driver.
            lock (this) {
                try {
                    var devName = driver.GetDeviceName();

                    // 1/ Reset the CPU
                    driver.Reset8051(1);

                    for (int i = 0; i < firmware.Length; i++) {
                        if (DownloadProgress != null) {
                            // The value is computed before each write, so with integer division 4
                            // records report 0, 25, 50 and 75, and 3 records report 0, 33 and 66.
                            int progress = (i * 100) / firmware.Length;
                            DownloadProgress(this, new DownloadEventArgs(progress, false, null));
                        }
                        driver.FirmwareDownload(firmware[i].data, firmware[i].address, firmware[i].length);
                    }

                    // Bring 8051 out of reset
                    driver.Reset8051(0);

                    driver.CloseDriver();
                    OpenDriver(devName);
                }
                catch (Exception e) {
                    driver.CloseDriver();
                    driver = null;
                    throw e;
                }
            }	
        } // End function 

		/// <summary>
		/// Holds the EP0 mutex so the descriptor read does not interleave with other control
		/// requests on this device. The finally block releases the mutex even if the read or the
		/// parse throws.
		/// </summary>
		protected void GetConfigurationInformation(){
            MutexWaitOneHandleError(endPoint0);
            try {
                var rawData = driver.GetConfigDescriptor();
                configDescriptor = new ConfigDescriptor(rawData);
            }
            finally {
                endPoint0.ReleaseMutex();
            }
		} // End function GetConfigurtionInformation

        /// <summary>
        /// Reads the descriptor from the device again on every get.
        /// </summary>
        public ConfigDescriptor ConfigDescriptor{
            get{ 
                GetConfigurationInformation();
                return configDescriptor;
            }
        }

        public USBDeviceInfo DeviceInformation{
            get{ 
                if (deviceInfo == null) {
                    GetDeviceInformation();
                }
                return deviceInfo;
            }
        }


        // Leaves device in closed state 
        public void Reset(){
            // Cycles the port and waits 250 ms before closing and reopening the driver. A failure
            // closes the driver and sets it to null, as a failed download does.
            lock( this){
                try {
                    var devName = driver.GetDeviceName();

                    driver.CyclePort();
                    Thread.Sleep(250);

                    driver.CloseDriver();

                    OpenDriver(devName);
                }
                catch (Exception e) {
                    driver.CloseDriver();
                    driver = null;
                    throw e;
                }
            }
        }

        // Only aborts transfers in progress, it does not free the resource
        public void AbortPipe(int pipeNo) {
            driver.AbortPipe(pipeNo);
        }

        protected void OpenDriver(string devName){
			Thread.Sleep( 1000);
            // The name may have changed, need to account for this...
            var iteration = 0;
            var found = false;
			while( ! found){
                try {
                    found = true;
                }
                catch (Exception e) {
                    if (iteration == 20) {
                        throw e;
                    }
                }
				Thread.Sleep( 100);
                iteration++;
            }

			Thread.Sleep( 100);
		} // End function OpenDriver

        /// <summary>
        /// An AbandonedMutexException means another thread or process exited while holding the
        /// mutex. The wait that threw still grants ownership, so it is released first and then
        /// acquired again with a normal WaitOne, and callers see an ordinary acquisition.
        /// </summary>
        internal static void MutexWaitOneHandleError(Mutex mutex) {
            try {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException ex) {
                if (ex.Mutex != null) {
                    ex.Mutex.ReleaseMutex();
                }
                else {
                    try {
                        mutex.ReleaseMutex();
                    }
                    catch (Exception) {
                    }
                }
                mutex.WaitOne();
            }
        }
    } // End class USBDevice
}
