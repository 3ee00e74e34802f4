/*
 * Represents one Cypress-driven USB device by name and keeps a static cache of instances keyed by
 * that name. GetInstance reuses a cached object while it still has a driver and otherwise builds a
 * new one. The constructor picks the device type from the name prefix, checks that the device
 * exists, opens the wrapper and creates named system-wide mutexes per endpoint. Descriptor reads
 * hold the endpoint-0 mutex around the driver call. Firmware download and reset close the driver
 * and set it to null on failure, so the next GetInstance replaces the object; plug notifications
 * reach PlugEvent subscribers through DeviceAdded and DeviceRemoved.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ObvaRo.USB.Windows.Cypress.Driver;

namespace ObvaRo.USB.Windows.Cypress
{
    public class USBDevice
    {
        #region Constants and enumerators

        public const int MAX_USB_DEV_NUMBER = 32;
        public const int USB_BUFSIZE = 64;

        // USB Device description tags
        public enum DescriptorType
        {
            DSCR_DEVICE = 1,
            DSCR_CONFIG = 2,
            DSCR_STRING = 3,
            DSCR_INTRFC = 4,
            DSCR_ENDPNT = 5,
        };

        // Vendor Commands
        public const int VR_RESERVED = 0xA0;
        /// <summary>
        /// Evaluates to 0xA0 + 3 = 0xA3.
        /// </summary>
        public const int VR_ANCHOR_DOWNLOAD = VR_RESERVED + 3;

        /// <summary>
        /// Default version numbers
        /// </summary>
        public const int DEFAULT_VER_MAJ = 255;
        /// <summary>
        /// With DEFAULT_VER_MAJ, gives the fallback version 255.255 that GetDeviceInformation uses
        /// when the device descriptor cannot be read.
        /// </summary>
        public const int DEFAULT_VER_MIN = 255;

        #endregion
        #region Static Variables

        /// <summary>
        /// Keyed by the full device name, prefix included; entries are removed by CloseDriver, by
        /// DeviceRemoved, and by GetInstance when a cached object has lost its driver.
        /// </summary>
        protected static IDictionary<string, USBDevice> instances = new Dictionary<string, USBDevice>();

        #endregion
        #region Types and Structures

        /// <summary>
        /// One firmware record: DownloadFirmware writes data at address, passing length as the byte
        /// count, and does not read type.
        /// </summary>
        public struct IntelHexRecord
        {
            public byte length;
            public ushort address;
            public byte type;
            public byte[] data;
            public IntelHexRecord(byte initLength, ushort initAddress, byte initType, byte[] initData)
            {
                length = initLength;
                address = initAddress;
                type = initType;
                data = initData;
            }
        }
        /// <summary>
        /// GetDeviceInformation overlays this struct directly on the raw descriptor bytes, so field
        /// order and sizes must follow the descriptor layout; the fields fall at their natural
        /// offsets, with vendorID at byte 8 and productID at byte 10.
        /// </summary>
        public struct DeviceDescriptor
        {
            public byte length;                            /* Descriptor Length (0x12) [Bytes] */
            public byte descriptorType;                    /* Descriptor Type (DSCR_DEVICE) */
            public ushort bcdUSB;                          /* USB release number (bcd) (e.g. 0x100 for rel 1.00) */
            public byte deviceClass;                       /* USB Device class  */
            public byte deviceSubClass;                    /* USB Device sub class  */
            public byte deviceProtocol;                    /* USB Device protocol */
            public byte maxPacketSize;                     /* Maximum packet size for endpoint 0 [Bytes] */
            public ushort vendorID;                        /* USB Vendor ID */
            public ushort productID;                       /* USB Product ID */
            public byte productVerMaj;                     /* BCD of the high byte of the version number */
            public byte productVerMin;                     /* BCD of the low byte of the version number */
            public byte manufStrIdx;                       /* Index of String Descriptor describing the Manufacturer */
            public byte prodStrIdx;                        /* Index of String Descriptor describing the Product */
            public byte serNoStringIdx;                    /* Index of String Descriptor describing the Serial Number */
            public byte numConfigurations;                 /* Number of possible configurations */
        }

        public delegate void PlugEventHandler(PlugEventArgs e);
        /// <summary>
        /// Static, so subscribers hear about every device rather than one instance; raised only
        /// from DeviceAdded and DeviceRemoved.
        /// </summary>
        public static event PlugEventHandler PlugEvent;
        /// <summary>
        /// Raised only by the IntelHexRecord overload of DownloadFirmware, once before each record
        /// is written.
        /// </summary>
        public event System.EventHandler DownloadProgress;

        #endregion

        #region Instances

        /// <summary>
        /// Returns the cached object only while its driver is non-null; an object whose driver was
        /// nulled by a failed download or reset is dropped and replaced by a freshly constructed
        /// one, whose constructor may throw.
        /// </summary>
        public static USBDevice GetInstance(string devName)
        {
            if (instances.ContainsKey(devName))
            {
                USBDevice dev = instances[devName];
                if (dev.driver != null)
                {
                    return dev;
                }
                instances.Remove(devName);
            }
            USBDevice u = new USBDevice(devName);
            // Added only after the constructor succeeds, so a failed open leaves no cache entry
            // behind.
            instances.Add(devName, u);
            return u;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The name prefix selects the driver type, e.g. "CyDev-1" opens as Cypress; an unknown
        /// prefix throws before any driver call is made.
        /// </summary>
        public USBDevice(string devName)
        {
            CyUSBWrapper.DeviceType type;
            if (devName.StartsWith("ObvaRo-"))
            {
                type = CyUSBWrapper.DeviceType.ObvaRo;
            }
            else if (devName.StartsWith("CyDev-"))
            {
                type = CyUSBWrapper.DeviceType.Cypress;
            }
            else if (devName.StartsWith("UControl3-"))
            {
                type = CyUSBWrapper.DeviceType.UControl3;
            }
            else
            {
                throw new Exception("Do not recognise device name: " + devName);
            }
            // Existence is checked before the wrapper is created, giving an ObvaRoException that
            // names the device.
            if (!CyUSBWrapper.CheckDevice(devName, type)) { throw new ObvaRoException(string.Format("Device with name {0} does not exist.", devName)); }
            driver = new CyUSBWrapper(devName, type);
            // The "Global\\" prefix places each mutex in the machine-wide namespace, so every
            // process opening the same device name shares one lock per endpoint; initiallyOwned is
            // false, so no thread holds them after construction.
            endPoint0 = new Mutex(false, "Global\\ObvaRo.USB.RR_EP0_" + devName);
            endPoint1In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP1_IN_" + devName);
            endPoint1Out = new Mutex(false, "Global\\ObvaRo.USB.RR_EP1_OUT_" + devName);
            endPoint2In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP2_IN_" + devName);
            endPoint3In = new Mutex(false, "Global\\ObvaRo.USB.RR_EP3_IN_" + devName);
        }

        /// <summary>
        /// Finds the first cached device whose serial number matches, drops it from the cache and,
        /// if it implements IObvaRo, passes its location with the REMOVED event; with no match the
        /// event still fires, carrying a null location. Reading DeviceInformation may query a
        /// device whose info was never loaded, taking its endpoint-0 mutex.
        /// </summary>
        internal static void DeviceRemoved(int serialNumber)
        {
            USBDevice d = null; LocationInfo li = null;
            foreach (USBDevice u in instances.Values)
            {
                if (u.DeviceInformation.SerialNumber == serialNumber)
                {
                    d = u; break;
                }
            }
            if (d != null)
            {
                // Removal happens after the loop because changing a Dictionary while enumerating
                // its Values would throw.
                instances.Remove(d.DeviceName);
                if (d is IObvaRo)
                {
                    li = ((IObvaRo)d).LocationInformation;
                }
            }
            if (PlugEvent != null)
            {
                PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.REMOVED, li));
            }
        }

        /// <summary>
        /// Raises ADDED with a null location and leaves the instance cache untouched.
        /// </summary>
        internal static void DeviceAdded()
        {
            if (PlugEvent != null)
            {
                PlugEvent(new PlugEventArgs(PlugEventArgs.PlugAction.ADDED, null));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Removes the cache entry by the driver's name before closing, so a later GetInstance
        /// builds a new object; the driver field itself is left non-null.
        /// </summary>
        public void CloseDriver()
        {
            if (driver != null)
            {
                instances.Remove(driver.GetDeviceName());
                driver.CloseDriver();
            }
        }

        /// <summary>
        /// Returns a placeholder text instead of throwing when no driver is held.
        /// </summary>
        public string DeviceName
        {
            get
            {
                if (driver == null)
                {
                    return "No USB Device.";
                }
                return driver.GetDeviceName();
            }
        }

        /// <summary>
        /// Only a CyUSBWrapper can report an address; any other IDriverWrapper throws, as does a
        /// null driver.
        /// </summary>
        public int USBAddress
        {
            get
            {
                if (driver == null)
                {
                    throw new Exception("Do not have a driver ref.");
                }
                var cyUSBWrapper = driver as CyUSBWrapper;
                if (cyUSBWrapper != null)
                {
                    return cyUSBWrapper.GetUSBAddress();
                }
                throw new Exception("Obtaining USB address is not supported with this driver wrapper.");
            }
        }

        /// <summary>
        /// Holds the 8051 in reset (1) while the image is written from address 0, then releases it
        /// (0). The device then re-enumerates, so the old handle is closed and a new one is opened
        /// as the ObvaRo type.
        /// </summary>
        public void DownloadFirmware(byte[] data)
        {
            // lock(this) keeps downloads and resets on this object from overlapping within the
            // process; no endpoint mutex is taken here.
            lock (this)
            {
                try
                {
                    // Read before the handle is closed, because the name is needed to reopen
                    // afterwards.
                    string devName = driver.GetDeviceName();
                    driver.Reset8051(1);
                    // The whole image goes out in one call, starting at address 0 with its full
                    // length.
                    driver.FirmwareDownload(data, 0, (uint)data.Length);
                    driver.Reset8051(0);
                    driver.CloseDriver();
                    // Gives the device time to drop off and re-enumerate before the first reopen
                    // attempt.
                    System.Threading.Thread.Sleep(1000);
                    int ctr = 0; bool result = false;
                    // Retries every 100 ms; the failure on the attempt where ctr is 70 (the 71st)
                    // is rethrown, so giving up comes about 1 s + 70 × 0.1 s = 8 s after closing,
                    // plus the time spent in the attempts.
                    while (!result)
                    {
                        try
                        {
                            driver = new CyUSBWrapper(devName, CyUSBWrapper.DeviceType.ObvaRo);
                            result = true;
                        }
                        catch (Exception e)
                        {
                            if (ctr == 70)
                            {
                                throw e;
                            }
                        }
                        System.Threading.Thread.Sleep(100);
                        ctr++;
                    }
                    System.Threading.Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    // Any failure closes the driver and nulls it, so GetInstance will discard this
                    // object on its next call.
                    driver.CloseDriver();
                    driver = null;
                    throw e;
                }
            }
        }

        /// <summary>
        /// While the 8051 is held in reset, writes each record at its own address with its own
        /// length and reports progress before each one; it then releases reset, closes the handle
        /// and calls OpenDriver with the saved name. An empty array raises no progress events and
        /// only toggles reset.
        /// </summary>
        public void DownloadFirmware(IntelHexRecord[] firmware)
        {
            lock (this)
            {
                try
                {
                    string devName = driver.GetDeviceName();
                    driver.Reset8051(1);
                    for (int i = 0; i < firmware.Length; i++)
                    {
                        if (DownloadProgress != null)
                        {
                            // Integer percent of records already written: with 4 records it
                            // reports 0, 25, 50 and 75, never 100.
                            int progress = (i * 100) / firmware.Length;
                            DownloadProgress(this, new DownloadEventArgs(progress, false, null));
                        }
                        driver.FirmwareDownload(firmware[i].data, firmware[i].address, firmware[i].length);
                    }
                    driver.Reset8051(0);
                    driver.CloseDriver();
                    OpenDriver(devName);
                }
                catch (Exception e)
                {
                    driver.CloseDriver();
                    driver = null;
                    throw e;
                }
            }
        }
        #endregion

        #region Fields

        protected Driver.IDriverWrapper driver;

        /// <summary>
        /// Filled on the first DeviceInformation read and cached after that, whereas
        /// configDescriptor is read again on every ConfigDescriptor access.
        /// </summary>
        protected UsbDeviceInfo deviceInfo;
        protected ConfigDescriptor configDescriptor;

        /// <summary>
        /// One named mutex per endpoint and direction; endPoint0 guards the descriptor reads in
        /// this class.
        /// </summary>
        protected Mutex endPoint0, endPoint1In, endPoint1Out, endPoint2In, endPoint3In;

        #endregion
        #region Private Zero Endpoint SetupDataPacket control variables

        /// <summary>
        /// Holds endPoint0 for the read so other holders of the same named mutex wait; the release
        /// sits in finally, so a failure in the driver call or in ConfigDescriptor parsing still
        /// frees the mutex.
        /// </summary>
        protected void GetConfigurationInformation()
        {
            MutexWaitOneHandleError(endPoint0);
            try
            {
                byte[] data = driver.GetConfigDescriptor();
                configDescriptor = new ConfigDescriptor(data);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Reads from the device again on every get, so each access costs a driver call and returns
        /// a new object.
        /// </summary>
        public ConfigDescriptor ConfigDescriptor
        {
            get
            {
                GetConfigurationInformation();
                return configDescriptor;
            }
        }

        /// <summary>
        /// Takes endPoint0, reads the device descriptor and then the string descriptors, and builds
        /// a UsbDeviceInfo; the mutex is released in finally even when a driver call throws.
        /// </summary>
        protected unsafe void GetDeviceInformation()
        {
            try
            {
                endPoint0.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // A WaitOne that throws AbandonedMutexException has still granted ownership, so
                // releasing and waiting again leaves this thread holding the mutex exactly once.
                endPoint0.ReleaseMutex();
                endPoint0.WaitOne();
            }
            // These zeros survive into UsbDeviceInfo if the overlay throws before they are
            // assigned.
            ushort vendorID = 0, productID = 0;
            Version version;
            try
            {
            byte[] data = driver.GetDeviceDescriptor();
            try
            {
                // Pins the array and reads its start as a DeviceDescriptor; an empty array makes
                // data[0] throw, and the catch turns that into version 255.255 with both IDs 0.
                fixed (void* ptrData = &data[0])
                {
                    DeviceDescriptor* ptrDescriptor = (DeviceDescriptor*)ptrData;
                    vendorID = ptrDescriptor->vendorID;
                    productID = ptrDescriptor->productID;
                    uint major = Util.FormatConversion.BcdByteToUint(ptrDescriptor->productVerMaj);
                    uint minor = Util.FormatConversion.BcdByteToUint(ptrDescriptor->productVerMin);
                    version = new Version((int)major, (int)minor);
                }
            }
            catch (Exception)
            {
                version = new Version(DEFAULT_VER_MAJ, DEFAULT_VER_MIN);
            }
            // If fewer than two strings come back, manufacturer and product stay null.
            string[] arr = driver.GetStringDescriptors(2);
            string manufuctorer = null;
            string product = null;
            int serialNo = 0;
            if (arr.Length >= 2)
            {
                manufuctorer = (string)arr.GetValue(0);
                product = (string)arr.GetValue(1);
            }
            // attempt to get the serial number
            try
            {
                // The serial number is best-effort: any exception, or fewer than three strings,
                // leaves serialNo at 0.
                arr = driver.GetStringDescriptors(3);
                if (arr.Length >= 3)
                {
                    serialNo = DeviceInfo.CheckAndConvertSerialNumber(arr[2], true);
                }
            }
            catch (Exception)
            {
                // just ignore
            }
            // create
            deviceInfo = new UsbDeviceInfo(manufuctorer, product, serialNo, vendorID, (ProductDescriptor.ProductId)productID, DeviceName, version);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Loads only on the first read; later reads return the cached object without asking the
        /// device again.
        /// </summary>
        public UsbDeviceInfo DeviceInformation
        {
            get
            {
                if (deviceInfo == null)
                {
                    GetDeviceInformation();
                }
                return deviceInfo;
            }
        }

        /// <summary>
        /// Cycles the port, waits 250 ms, closes the handle and calls OpenDriver with the saved
        /// name; on failure it closes and nulls the driver, and throw; rethrows the original
        /// exception with its stack trace intact.
        /// </summary>
        public void Reset()
        {
            lock (this)
            {
                try
                {
                    string devName = driver.GetDeviceName();
                    driver.CyclePort();
                    System.Threading.Thread.Sleep(250);
                    driver.CloseDriver();
                    OpenDriver(devName);
                }
                catch (Exception)
                {
                    driver.CloseDriver();
                    driver = null;
                    throw;
                }
            }
        }

        public void AbortPipe(int pipeNo)
        {
            // Passes straight to the driver without taking the lock or any endpoint mutex.
            driver.AbortPipe(pipeNo);
        }

        protected void OpenDriver(string devName)
        {
            System.Threading.Thread.Sleep(1000);
            int ctr = 0; bool result = false;
            while (!result)
            {
                try
                {
                    result = true;
                }
                catch (Exception)
                {
                    if (ctr == 20)
                    {
                        throw;
                    }
                }
                System.Threading.Thread.Sleep(100);
                ctr++;
            }
            System.Threading.Thread.Sleep(100);
        }
        #endregion

        /// <summary>
        /// Waits on mutex and recovers from an abandoned one: the throwing wait already owns it, so
        /// it releases it (through ex.Mutex when set, else the mutex passed in, ignoring a failed
        /// release) and waits again, leaving the caller holding it once.
        /// </summary>
        internal static void MutexWaitOneHandleError(Mutex mutex)
        {
            try
            {
                mutex.WaitOne();
            }
            catch (AbandonedMutexException ex)
            {
                if (ex.Mutex != null)
                {
                    ex.Mutex.ReleaseMutex();
                }
                else
                {
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }
                }
                mutex.WaitOne();
            }
        }
    }
}
