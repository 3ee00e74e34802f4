/*
 * Opens a Cypress-based USB device by name through CyUSBWrapper, keeps one CypressUsbDevice per
 * name in a static cache, and offers firmware download, port cycling and descriptor reads.
 * Descriptor reads take a per-device named mutex for endpoint 0 before calling the driver and
 * release it afterwards, even when the call fails. Firmware download and reset hold a lock on the
 * instance and close the driver handle once the device has been restarted. On any failure they
 * close the driver and set it to null, which makes GetInstance build a fresh instance next time.
 * ConfigDescriptor parses raw configuration descriptor bytes into Interface and EndPoint objects,
 * and static plug notifications are passed on to PlugEvent subscribers.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using System.Text;
using System.Management;
using ObvaRo.Util;
using ObvaRo.Usb.Windows.Cypress.Driver;

namespace ObvaRo.Usb.Windows.Cypress
{
    /// <summary>
    /// Represents a USB interface and provides methods for communication and downloading of firmware.
    /// </summary>
	public class CypressUsbDevice
	{
        // Various USB constants:
        public const int MAX_USB_DEV_NUMBER = 32;
        public const int USB_BUFSIZE = 64;

        public const int VR_RESERVED = 0xA0;

        //  Vendor request commands to facilitate firmware download (AN2131 only):
        public const int VR_ANCHOR_DOWNLOAD = 0xA3;

        /// <summary>
        /// Values follow the USB descriptor type codes, from device = 1 to endpoint = 5;
        /// ConfigDescriptor compares the type byte of each parsed block against them.
        /// </summary>
        public enum DescriptorType
        {
            DSCR_DEVICE=1,
            DSCR_CONFIG,
            DSCR_STRING,
            DSCR_INTRFC,
            DSCR_ENDPNT
        };
        /// <summary>
        /// Mirrors the 18-byte USB device descriptor. GetDeviceInformation lays it over the raw
        /// bytes with a pointer cast, so the order and size of the fields must match the bytes the
        /// driver returns.
        /// </summary>
        public struct DeviceDescriptor
        {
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
        };
        /// <summary>
        /// One record of an Intel HEX image: length bytes of data to be written at address. The
        /// type is stored but DownloadFirmware never checks it.
        /// </summary>
        public struct IntelHexRecord
        {
            public byte length;
            public UInt16 address;
            public byte type;
            public byte[] data;

            public IntelHexRecord(byte initLength, UInt16 initAddress, byte initType, byte[] initData)
            {
                length = initLength;
                address = initAddress;
                type = initType;
                data = initData;
            }
        };

        // Default Device and Product Info to use if can't get it from USB (assuming rev < 2.55):
        public const int DEFAULT_VER_MAJ = 255;
        public const int DEFAULT_VER_MIN = 255;

        public delegate void PlugEventHandler (PlugEventArgs e);
        /// <summary>
        /// Static, so subscribers hear plug events for every device; DeviceRemoved and DeviceAdded
        /// raise it.
        /// </summary>
        public static event PlugEventHandler PlugEvent;

        /// <summary>
        /// Only the Intel HEX overload of DownloadFirmware raises it, passing a DownloadEventArgs
        /// with the percentage of records sent before the current one.
        /// </summary>
        public event EventHandler DownloadProgress;
        
        /// <summary>
        /// Null after a failed firmware download or reset; GetInstance treats a cached instance in
        /// that state as dead and replaces it.
        /// </summary>
        protected IDriverWrapper driver;

        protected UsbDeviceInfo deviceInfo;
        protected ConfigDescriptor configDescriptor;

        /// <summary>
        /// Cache keyed by device name. GetInstance fills it, and CloseDriver and DeviceRemoved
        /// remove entries.
        /// </summary>
        protected static IDictionary<string, CypressUsbDevice> instances = new Dictionary<string, CypressUsbDevice>();

        /// <summary>
        /// One lock per endpoint; this class only takes endPoint0, around descriptor reads.
        /// </summary>
        protected Mutex endPoint0, endPoint1In, endPoint1Out, endPoint2In, endPoint3In;
        

		/// <summary>
		/// The name prefix picks the driver device type, so "CyDev-0" opens as DeviceType.Cypress.
		/// An unknown prefix throws before any driver is opened, and a name that CheckDevice
		/// rejects throws ObvaRoException.
		/// </summary>
		public CypressUsbDevice(string devName)
		{
            CyUSBWrapper.DeviceType type;
            if (devName.StartsWith("ObvaRo-"))
                type = CyUSBWrapper.DeviceType.ObvaRo;
            else if (devName.StartsWith("CyDev-"))
                type = CyUSBWrapper.DeviceType.Cypress;
            else if(devName.StartsWith("UControl3-"))
                type = CyUSBWrapper.DeviceType.UControl3;
            else
                throw new Exception("Do not recognise device name: "+devName);
            
            bool exists = CyUSBWrapper.CheckDevice(devName, type);
            if (!exists)
				throw new ObvaRoException("Device with name " + devName + " does not exist.");
            driver = new CyUSBWrapper(devName, type);
            // Each mutex name joins the endpoint and the device name, so every device name gets
            // its own set of locks, separate from other devices.
            endPoint0   = FeatureSet.CreateGlobalMutex(false, "ObvaRo.USB.RR_EP0_" + devName);
            endPoint1In = FeatureSet.CreateGlobalMutex(false, "ObvaRo.USB.RR_EP1_IN_" + devName);
            endPoint1Out= FeatureSet.CreateGlobalMutex(false, "ObvaRo.USB.RR_EP1_OUT_" + devName);
            endPoint2In = FeatureSet.CreateGlobalMutex(false, "ObvaRo.USB.RR_EP2_IN_" + devName);
            endPoint3In = FeatureSet.CreateGlobalMutex(false, "ObvaRo.USB.RR_EP3_IN_" + devName);
        }
        
        /// <summary>
        /// Returns the cached instance for the name unless its driver has been dropped; in that
        /// case the entry is removed and a new instance is built and cached. If the constructor
        /// throws, no entry is added.
        /// </summary>
        public static CypressUsbDevice GetInstance(string devName)
        {
            if (instances.ContainsKey(devName))
            {
                CypressUsbDevice instance = instances[devName];
                if (instance.driver != null) 
                    return instance;
                else
                    instances.Remove(devName);
            }
            CypressUsbDevice newInstance = new CypressUsbDevice(devName);
            instances.Add(devName, newInstance);
            return newInstance;
        }

        /// <summary>
        /// Finds the cached instance whose device information carries the given serial number and
        /// drops it from the cache. Reading DeviceInformation queries the driver for any instance
        /// that has not read it yet.
        /// </summary>
        internal static void DeviceRemoved (int serialNumber)
        {
            CypressUsbDevice removed = null;
            foreach (var device in instances.Values)
            {
                if (device.DeviceInformation.SerialNumber == serialNumber)
                {
                    removed = device;
                    break;
                }
            }
            if (removed != null)
            {
                instances.Remove(removed.DeviceName);
            }
            // Fires even when no cached device matched, in which case the location is null; the
            // cast yields null unless the instance implements IObvaRo.
            PlugEvent?.Invoke(new PlugEventArgs(PlugEventArgs.PlugAction.REMOVED, (removed as IObvaRo)?.LocationInformation));
        }
        /// <summary>
        /// Carries no location, because no instance is created or looked up here.
        /// </summary>
        internal static void DeviceAdded ()
        {
            PlugEvent?.Invoke(new PlugEventArgs(PlugEventArgs.PlugAction.ADDED, null));
        }

        /// <summary>
        /// Removes the cache entry under the driver's current name before closing, so a later
        /// GetInstance opens a new instance. Does nothing when the driver is already null.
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
        /// Returns placeholder text instead of throwing once the driver is gone.
        /// </summary>
        public string DeviceName
		{
			get
			{
				if(driver == null) return "No USB Device.";
				return driver.GetDeviceName();
			}
		}

		/// <summary>
		/// Only CyUSBWrapper can report an address; throws when the driver is null or is another
		/// wrapper type.
		/// </summary>
		public int USBAddress
		{
			get
            {
                if (driver == null)
                    throw new Exception("Do not have a driver ref.");

                if (driver is CyUSBWrapper)
                    return ((CyUSBWrapper)driver).GetUSBAddress();
				
                throw new Exception("Obtaining USB address is not supported with this driver wrapper.");
			}
		}
          
        /// <summary>
        /// Downloads default firmware for ObvaRo 3, which has fixed address space.
        /// </summary>
        /// <param name="data">Firmware image as a byte[].</param>
        public void DownloadFirmware(Byte[] data)
        {
            // Both download overloads and Reset lock the instance, so none of them can replace the
            // driver while another is running.
            lock (this)
            {
                try
                {
                    string name = driver.GetDeviceName();
                    // Holds the 8051 in reset while the whole image is written from address 0,
                    // then releases reset so the new code runs. The old handle is closed before
                    // the device is reopened by name.
                    driver.Reset8051(1);
                    driver.FirmwareDownload(data, 0, (uint)data.Length);
                    driver.Reset8051(0);
                    driver.CloseDriver();
                    
                    Thread.Sleep(1000);
                    
                    // Tries to reopen under the same name as an ObvaRo device, every 100 ms. The
                    // failure seen when attempt is 70 is rethrown, so there are at most 71 tries,
                    // about 7 s after the first 1 s wait.
                    int attempt = 0;
                    bool open = false;
                    while (!open)
                    {
                        try
                        {
                            driver = new CyUSBWrapper(name, CyUSBWrapper.DeviceType.ObvaRo);
                            open = true;
                        }
                        catch (Exception e)
                        {
                            if (attempt == 70)
                                throw e;
                        }
                        Thread.Sleep(100);
                        attempt++;
                    }
                    
                    Thread.Sleep(500);
                }
                catch (Exception e)
                {
                    // Any failure, including one while reopening, closes and nulls the driver,
                    // leaving this instance unusable until GetInstance replaces it.
                    driver.CloseDriver();
                    driver = null;
					throw e;
                }
            }

        }

        /// <summary>
        /// Writes each record at its own address while the 8051 is held in reset. Progress is the
        /// share of records already sent: with 4 records the handler sees 0, 25, 50 and 75, never
        /// 100, and Complete is always false here.
        /// </summary>
        public void DownloadFirmware(IntelHexRecord[] firmware)
        {
            lock (this)
            {
                try
                {
                    string name = driver.GetDeviceName();
                    driver.Reset8051(1);
                    for (int i = 0; i < firmware.Length; i++)
                    {
                        if (DownloadProgress != null)
                        {
                            int prog = (i * 100) / firmware.Length;
                            DownloadProgress(this, new DownloadEventArgs(prog, false, null));
                        }
                        driver.FirmwareDownload(firmware[i].data, firmware[i].address, firmware[i].length);
                    }
                    driver.Reset8051(0);
                    driver.CloseDriver();

                    OpenDriver(name);
                }
                catch (Exception e)
                {
                    driver.CloseDriver();
                    driver = null;
					throw e;
                }
            }
        }

        /// <summary>
        /// Reads the configuration descriptor under the endpoint 0 lock. A driver or parse failure
        /// propagates after the lock has been released.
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
        /// Reads from the device again on every access instead of returning a stored copy.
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
        /// Builds deviceInfo from the device descriptor and string descriptors while holding the
        /// endpoint 0 lock.
        /// </summary>
        protected void GetDeviceInformation()
        {
            try
            {
                endPoint0.WaitOne();
            }
            catch (AbandonedMutexException)
            {
                // When the exception is thrown this thread already owns the abandoned mutex, so it
                // releases it once and waits again to continue with a normal hold.
                endPoint0.ReleaseMutex();
                endPoint0.WaitOne();
            }
            ushort vendID = 0, prodID = 0;
            Version prodVersion;
            try
            {
            // A null or empty descriptor makes the fixed statement throw. The version then falls
            // back to 255.255, and the vendor and product IDs stay 0.
            byte[] data = driver.GetDeviceDescriptor();
            try
            {
                unsafe
                {
                    fixed (void* ptr = &data[0])
                    {
                        DeviceDescriptor* devDesc = (DeviceDescriptor*)ptr;

                        vendID = devDesc->vendorID;
                        prodID = devDesc->productID;
                        uint maj = FormatConversion.BcdByteToUint(devDesc->productVerMaj);
                        uint min = FormatConversion.BcdByteToUint(devDesc->productVerMin);
                        prodVersion = new Version((int)maj, (int)min);   
                    }
                }
            }
            catch (Exception)
            {
                prodVersion = new Version(DEFAULT_VER_MAJ, DEFAULT_VER_MIN);
            }
            // Index 0 is taken as the vendor string and index 1 as the product string; with fewer
            // than two strings both stay null.
            string[] desc = driver.GetStringDescriptors(2);
            string vendStr = null, prodStr = null;

            if (desc.Length >= 2)
            {
                vendStr = (string)desc.GetValue(0);
                prodStr = (string)desc.GetValue(1);
            }
            // The serial number stays 0 when fewer than three strings come back or when the
            // conversion throws.
            int serialNumber = 0;
            try
            {
                desc = driver.GetStringDescriptors(3);
                if(desc.Length >= 3)
                    serialNumber = DeviceInfo.CheckAndConvertSerialNumber(desc[2], true);
                    
            }
            catch (Exception)
            {
                // If this goes wrong then just ignore it, as we can argue that it is better to fail on the actual communication send.
            }
            deviceInfo = new UsbDeviceInfo(vendStr, prodStr, serialNumber, vendID, (ProductDescriptor.ProductId)prodID, DeviceName, prodVersion);
            }
            finally
            {
                endPoint0.ReleaseMutex();
            }
        }

        /// <summary>
        /// Read from the device once and then kept; later reads never refresh it, not even after
        /// Reset or a firmware download.
        /// </summary>
        public UsbDeviceInfo DeviceInformation
        {
            get
            {
                if (deviceInfo == null)
                    GetDeviceInformation();
                return deviceInfo;
            }
        }

        /// <summary>
        /// Simulate the behaviour of disconnecting and reconnecting the device,
        /// by recycling the power to the port. This re-enumerates the device as if
        /// new.
        /// </summary>
        public void Reset()
        {
            // On failure the driver is closed and nulled before the exception is rethrown, as in
            // DownloadFirmware.
            lock (this)
            {
                try
                {
                    string name = driver.GetDeviceName();
                    // CyclePort makes the device re-enumerate; the 250 ms pause comes before the
                    // handle is closed.
                    driver.CyclePort();
                    Thread.Sleep(250);
                    driver.CloseDriver();
                    OpenDriver(name);
                }
                catch (Exception)
                {
                    driver.CloseDriver();
                    driver = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Passes the pipe number straight to the driver without taking an endpoint lock.
        /// </summary>
        public void AbortPipe(int pipeNo)
        {
            driver.AbortPipe(pipeNo);
        }

        protected void OpenDriver(string devName)
        {
            Thread.Sleep(1000);

            int attempt = 0;
            bool open = false;
            while (!open)
            {
                try
                {
                    open = true;
                }
                catch (Exception)
                {
                    if (attempt == 20)
                        throw;
                }
                Thread.Sleep(100);
                attempt++;
            }

            Thread.Sleep(100);
        }

        /// <summary>
        /// Securly wait for the mutex and catch an abandone exception.
        /// </summary>
        /// <param name="mutex"></param>
        internal static void MutexWaitOneHandleError(Mutex mutex)
        {
            // If the previous owner exited without releasing the mutex, the wait still grants
            // ownership and throws AbandonedMutexException. The mutex is then released once and
            // waited on again. When the exception carries no mutex, the one passed in is released
            // instead, and a failure to release is ignored.
            try
            {
                mutex.WaitOne();
            }
            catch (System.Threading.AbandonedMutexException amex)
            {
                if (amex.Mutex != null)
                {
                    amex.Mutex.ReleaseMutex();
                }
                else
                {
                    try
                    {
                        mutex.ReleaseMutex();
                    }
                    catch (Exception)
                    {
                    }
                }
                mutex.WaitOne();
            }
        }
    }
    
    /// <summary>
    /// Parses a raw configuration descriptor laid out as a header, then one interface descriptor,
    /// then endpoint descriptors filling the rest of the buffer. Null input leaves every field at
    /// its default.
    /// </summary>
    public class ConfigDescriptor
    {
        protected int powerRequired;
        protected int noInterfaces;
        protected Interface[] interfaces;

        public ConfigDescriptor(byte[] rawData)
        {
            if (rawData != null)
            {
                int currentPos;
                unsafe
                {
                    fixed (void* ptr = &rawData[0])
                    {
                        RawConfigDescriptor *rcd = (RawConfigDescriptor*)ptr;
                        int correctType = (int)CypressUsbDevice.DescriptorType.DSCR_CONFIG;
                        if (rcd->descriptorType != correctType )
                            throw new Exception("Data returned for config descriptor is not of correct type.");

                        currentPos = rcd->length;
                        noInterfaces = rcd->noInterfaces;
                        // The descriptor gives power in 2 mA units, so a byte value of 50 becomes
                        // 100 mA.
                        powerRequired = rcd->power * 2;
                        // The array is sized by the header count, but only index 0 is filled
                        // below; the other slots stay default structs with null endpoint arrays.
                        interfaces = new Interface[noInterfaces];
                    }
                    fixed (void* ptr = &rawData[currentPos])
                    {
                        RawInterfaceDescriptor *rid = (RawInterfaceDescriptor*)ptr;
                        int correctType = (int)CypressUsbDevice.DescriptorType.DSCR_INTRFC;
                        if (rid->descriptorType != correctType )
                            throw new Exception("Data returned for interface descriptor is not of correct type.");

                        int descLen = rid->length;
                        int currentInterface = 0;

                        // The endpoint count comes from the bytes left after the interface
                        // descriptor, divided by the packed 7-byte endpoint struct, not from
                        // noEndPoints. For example, 32 bytes with 9-byte config and interface
                        // headers give (32 - 18) / 7 = 2.
                        int noEps = (rawData.Length - (currentPos + descLen)) / sizeof(EndPointDescriptor);
                        EndPoint[] eps = new EndPoint[noEps];

                        currentPos += descLen;
                        // Each endpoint's own length field moves the position forward, and a block
                        // whose type byte is not an endpoint throws.
                        for (int i = 0; i < noEps; i++)
                        {
                            fixed (void* epPtr = &rawData[currentPos])
                            {
                                EndPointDescriptor *epd = (EndPointDescriptor*)epPtr;
                                correctType = (int)CypressUsbDevice.DescriptorType.DSCR_ENDPNT;
                                if (epd->descriptorType != correctType )
                                    throw new Exception("Data returned for endpoint descriptor is not of correct type.");

                                int epDescLen = epd->length;
                                int number = epd->number;
                                int type = epd->epType;
                                int maxPacketSize = epd->maxPacketSize;
                            
                                eps[i] = new EndPoint(number, type, maxPacketSize);
                                currentPos += epDescLen;
                            }
                        }
                        interfaces[currentInterface] = new Interface(noEps, eps);
                    }
                }
            }
        }

        public int PowerRequired
        {
            get { return powerRequired; }
        }
        public int NoInterfaces
        {
            get { return noInterfaces; }
        }
        public Interface[] Interfaces
        {
            get { return interfaces; }
        }

        #region Structure marshalling

        /// <summary>
        /// Pack=1 keeps the struct at 7 bytes to match the descriptor bytes; the endpoint count
        /// calculation depends on that size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)] 
        public struct EndPointDescriptor
        {
            public byte length;
            public byte descriptorType;
            public byte number;
            public byte epType;
            public ushort maxPacketSize;
            public byte pollingInterval;
        } 
        
        /// <summary>
        /// Laid over the first bytes of the buffer; only length, descriptorType, noInterfaces and
        /// power are read.
        /// </summary>
        public struct RawConfigDescriptor
        {
            public byte length;
            public byte descriptorType;
            public ushort totalLen;
            public byte noInterfaces;
            public byte interfaceNo;
            public byte configString;
            public byte attributes;
            public byte power;
        }
        
        /// <summary>
        /// Only length and descriptorType are read; the endpoint count field is not used.
        /// </summary>
        public struct RawInterfaceDescriptor
        {
            public byte length;
            public byte descriptorType;
            public byte descNo;
            public byte altSetting;
            public byte noEndPoints;
            public byte iClass;
            public byte iSubClass;
            public byte iSubSubClass;
            public byte strIndex;
        }

        #endregion
        
        public override string ToString()
        {
            StringBuilder returnValue = new StringBuilder();
            returnValue.Append("  Power required (max): " + PowerRequired.ToString() + "mA\n");
            returnValue.Append("  No. of interfaces: " + NoInterfaces.ToString() + "\n");
            if (interfaces != null)
            {
                for (int i = 0; i < interfaces.Length; i++)
                {
                    returnValue.Append("  Interface " + i.ToString() + ": " + interfaces[i].ToString() + "\n");
                }
            }
            return returnValue.ToString();
        }
    }

    /// <summary>
    /// ToString walks noEndPoints entries, so the count must not exceed the length of the endpoint
    /// array.
    /// </summary>
    public struct Interface
    {
        public int noEndPoints;
        public EndPoint[] endPoints;

        public Interface(int initNoEPs, EndPoint[] initEndPoints)
        {
            noEndPoints = initNoEPs;
            endPoints = initEndPoints;
        }

        public override string ToString()
        {
            StringBuilder epInfo = new StringBuilder("No. of end points: " + noEndPoints.ToString() + "\n");
            if (endPoints != null)
            {
                for (int i = 0; i < noEndPoints; i++)
                {
                    epInfo.Append("   " + endPoints[i]?.ToString() + "\n");
                }
            }
            return epInfo.ToString();
        }
    }

    public class EndPoint
    {
        public enum EPDirection
        {
            IN = 1,
            OUT = 2
        };
 
        public int pipeNo;
        public int number;
        public EPDirection direction;
        public int epType;
        public int maxPacketSize;

        /// <summary>
        /// The address byte holds the direction in bit 7 and the number in the low 7 bits: 0x82
        /// gives IN endpoint 2, which as a bulk endpoint maps to pipe 2.
        /// </summary>
        public EndPoint(int initEPNoDir, int initEpType, int initMaxPacketSize)
        {
            number = initEPNoDir & 0x7F;
            if ((initEPNoDir & 0x80) == 0)
                direction = EPDirection.OUT;
            else
                direction = EPDirection.IN;

            epType = initEpType;
            maxPacketSize = initMaxPacketSize;

            // Control endpoints get pipe -1. Bulk OUT 1 maps to pipe 0, and bulk IN 1 to 3 map to
            // pipes 1 to 3. Any other combination leaves pipeNo at 0.
            if (epType == 0) // Control
                pipeNo = -1;
            else if (epType == 2) // Bulk
            {
                if (direction == EPDirection.OUT && number == 1)
                    pipeNo = 0;
                else if (direction == EPDirection.IN)
                    switch (number)
                    {
                        case 1:
                            pipeNo = 1;
                            break;
                        case 2:
                            pipeNo = 2;
                            break;
                        case 3:
                            pipeNo = 3;
                            break;
                    }
            }
        }

        public override string ToString()
        {
            return "Pipe: " + pipeNo.ToString() + ", EP no: " + number.ToString() + ", Direction: " + direction.ToString() + ", Type: " + epType.ToString() + ", Max pkt size: " + maxPacketSize.ToString();
        }

    }
    
    public class DownloadEventArgs : EventArgs
    {
        protected int progress;
        protected bool complete;
        protected Exception ex;

        public DownloadEventArgs(int initProgress, bool initComplete, Exception initEx)
        {
            progress = initProgress;
            complete = initComplete;
            ex = initEx;
        }

        public int Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        public bool Complete
        {
            get { return complete; }
            set { complete = value; }
        }
        public Exception Exception
        {
            get { return ex; }
            set { ex = value; }
        }
    }
	
    /// <summary>
    /// LocationInfo is null for every ADDED event and for removals of devices that were not cached.
    /// </summary>
    public class PlugEventArgs : EventArgs
    {
        public enum PlugAction
        {
            ADDED,
            REMOVED
        };
        protected LocationInfo locInfo;
        protected PlugAction action;

        public PlugEventArgs(PlugAction initAction, LocationInfo initLocInfo)
        {
            action = initAction;
            locInfo = initLocInfo;
        }

        public PlugAction Action
        {
            get { return action; }
        }
        public LocationInfo LocationInfo
        {
            get { return locInfo; }
        }
    }
}
