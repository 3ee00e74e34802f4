/*
 * Finds, caches and addresses OBVARO4_III units on USB. The device scan keeps units whose product
 * ID matches and wraps each device name in a location record. That record's constructor calls
 * GetInstance, which creates one device object per name and caches it in a shared static
 * dictionary. The location record identifies a unit by serial number. When asked for its device,
 * it maps the serial to a device name, rescanning if needed, and then fetches the cached object by
 * that name. CreateMutex derives system-wide named handles from the serial number, so every holder
 * of the same names shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using ObvaRo.USB;

namespace ObvaRo.ObvaRo4.StreamIO.USB_FX1
{
    public class ObvaRo4_III_USBFX1 : ObvaRo4StreamIOImpl
    {
        /// <summary>
        /// Cache of device objects keyed by device name, filled only through GetInstance while it
        /// holds a lock on this dictionary.
        /// </summary>
        protected static Dictionary<string, ObvaRo4_III_USBFX1> instances = new Dictionary<string, ObvaRo4_III_USBFX1>();
        private readonly Object creatMutexLock = new Object();
        /// <summary>
        /// Opens the USB stream for the named device and marks each of the 16 outputs, the count
        /// given by NoIROutputs, as OFF.
        /// </summary>
        protected ObvaRo4_III_USBFX1(String devName)
        {
            io = new USBStreamIO(devName);
            outputPwrState = new OutputPower[NoIROutputs];
            for (int i = 0; i < outputPwrState.Length; i++)
            {
                outputPwrState[i] = OutputPower.OFF;
            }
        }

        public static LocationInfo[] FindObvaRo4_III_USBFX1s()
        {
            lock (typeof(ObvaRo4_III_USBFX1))
            {
                // Opens every matching USB device to read its product ID and keeps only
                // OBVARO4_III units; each kept name also builds a location record, which in turn
                // registers an instance.
                return (from a in USBUtil.FindUSBDevices(USB.Driver.CyUSBWrapper.DeviceType.ObvaRo)
                        select new { name = a, dev = new USBDevice(a) } into b
                        select new { dev = b, di = b.dev.DeviceInformation } into b
                        where b.di.ProductID == USBDeviceInfo.Product.OBVARO4_III
                        select new ObvaRo4_III_USBFX1LocationInfo(b.dev.name)).Cast<LocationInfo>().ToArray();
            }
        }

        public static void DisposeOfAll()
        {
        }
        /// <summary>
        /// Repeated calls with the same name return the same object, so the scan, the location
        /// records and the serial lookup all share one device object per name.
        /// </summary>
        public static ObvaRo4_III_USBFX1 GetInstance(String devName)                                         // Can return null if devName == null
        {
            lock (instances)
            {
                if (devName != null)
                {
                    if (instances.ContainsKey(devName))
                    {
                        return instances[devName];
                    }
                    ObvaRo4_III_USBFX1 obvaRo4 = new ObvaRo4_III_USBFX1(devName);
                    instances.Add(devName, obvaRo4);

                    return obvaRo4;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Each handle is created at most once per object, and the per-object lock stops two
        /// threads from both seeing null. The event starts signalled and auto-resets, so the first
        /// waiter passes and later waiters block until it is set again. The mutex starts unowned.
        /// Because both names embed the serial number, the same unit gets the same handles in any
        /// process on the machine.
        /// </summary>
        protected override void CreateMutex()
        {
            lock (creatMutexLock)
            {
                String key = this.LocationInformation.GetUniqueKey();
                if (rr4Mutex == null)
                {
                    rr4Mutex = new EventWaitHandle(true, EventResetMode.AutoReset, "RR4_III_USB_" + key);
                }
                if (rr4OpLock == null)
                {
                    rr4OpLock = new Mutex(false, "RR_SIG_OUT_" + key);
                }
            }
        }

        /// <summary>
        /// Yields null when the stream object is not a USBDevice, because of the "as" cast.
        /// </summary>
        public ObvaRo.USB.USBDevice USBDevice
        {
            get
            {
                return this.io as ObvaRo.USB.USBDevice;
            }
        }
        public override DeviceInfo DeviceInformation
        {
            get
            {
                return ((USBStreamIO)io).DeviceInformation;
            }
        }

        /// <summary>
        /// The getter builds the record lazily from the stream's device name. The setter rejects
        /// any other LocationInfo subtype with an exception.
        /// </summary>
        public override LocationInfo LocationInformation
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
                if ((value is ObvaRo4_III_USBFX1LocationInfo))
                {
                    this.locationInfo = (ObvaRo4_III_USBFX1LocationInfo)value;
                }
                else
                {
                    throw new Exception("Wrong type of LocationInfo object passed.");
                }
            }
        }

        protected void LookupLocationInfo()
        {
            locationInfo = new ObvaRo4_III_USBFX1LocationInfo(((USBStreamIO)io).DeviceName);
        }

        protected override void BeforeConnect() { }

        protected override void BeforeDisconnect() { }

        public override int NoIROutputs
        {
            get { return 16; }
        }

        /// <summary>
        /// Checks the stream type before the connection state, so a wrong stream type is reported
        /// even when disconnected.
        /// </summary>
        public override void ResetIRMicro()
        {
            USBStreamIO usbStreamIO = this.io as USBStreamIO;
            if (usbStreamIO == null)
            {
                throw new ObvaRoException("Incorrect type of IO object for this device.");
            }
            if (connStatus == ConnectionStatus.DISCONNECTED)
            {
                throw new ObvaRo4NotConnectedException("Not connected to ObvaRo4. Please connect first.");
            }
            usbStreamIO.ResetXS1();
        }
    }
    /// <summary>
    /// Location record for one unit, keyed by its USB serial number rather than by its device name.
    /// </summary>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class ObvaRo4_III_USBFX1LocationInfo : ObvaRo4LocationInfo
    {
        protected uint serialNo;
        protected String devName;

        protected bool haveDevice;

        protected static Dictionary<uint, String> rr4List;              // This is used to store a [uint (SerialNumberAsUint) --> device name] mapping
        
        public ObvaRo4_III_USBFX1LocationInfo()
        { }

        /// <summary>
        /// Reads the product information through the cached device object for this name to get the
        /// serial number, then loads saved state.
        /// </summary>
        public ObvaRo4_III_USBFX1LocationInfo(String initDevName)
        {
            this.devName = initDevName;
            ObvaRo4_III_USBFX1 rr4 = ObvaRo4_III_USBFX1.GetInstance(devName);
            this.SetType((ObvaRo.USB.USBDeviceInfo)rr4.DeviceInformation);

            LoadState();
        }

        protected void SetType(USBDeviceInfo usbDI)
        {
            Trace.Assert(usbDI.ProductID == USBDeviceInfo.Product.OBVARO4_III, "Incorrect USBDeviceInfo passed to ObvaRo4USBLocationInfo(). Needs to be RR4 MK-I or II.");

            // The serial number becomes the unique key, so CreateMutex and the serial map both key
            // on it.
            serialNo = usbDI.SerialNumberAsUint;
            this.RRType = LocationInfo.ObvaRoType.ObvaRo4_III_USB;
        }

        public String DevName
        {
            get { return devName; }
        }
        public uint SerialNo
        {
            get { return serialNo; }
        }

        public override String GetUniqueKey()
        {
            return serialNo.ToString();
        }

        /// <summary>
        /// Resolves the device lazily on first use and caches the result in obvaRo.
        /// </summary>
        public override IObvaRo GetObvaRo()
        {
            if (!haveDevice)
            {
                ResolveDevice();
            }
            return obvaRo;
        }
        /// <summary>
        /// Rescans only when the map is missing or does not know this serial. The type-wide lock
        /// keeps concurrent lookups from rebuilding the shared map at the same time.
        /// </summary>
        protected void ResolveDevice()
        {
            lock (typeof(ObvaRo4_III_USBFX1LocationInfo))
            {
                if (rr4List == null || !rr4List.ContainsKey(serialNo))
                {
                    CreateRR4List();
                }
                String name = null;
                // If the unit is still not found, haveDevice stays false and GetObvaRo returns
                // the existing value, which may be null, so the next call scans again.
                if (rr4List.TryGetValue(serialNo, out name))
                {
                    if (obvaRo == null)
                    {
                        // The type check runs only when a device is actually found and not yet
                        // assigned.
                        if (!LocationInfo.IsMKIII(RRType))
                        {
                            throw new ObvaRoException("Invalid ObvaRo type for this type of LocationInfo - should be MK_III");
                        }
                        
                        obvaRo = ObvaRo4_III_USBFX1.GetInstance(name);
                        haveDevice = true;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the static serial-to-name map from a fresh scan. Dictionary.Add throws
        /// ArgumentException if two scanned units report the same serial number.
        /// </summary>
        protected static void CreateRR4List()
        {
            if (rr4List == null)
            {
                rr4List = new Dictionary<uint, String>();
            }
            else
            {
                rr4List.Clear();
            }

            LocationInfo[] locInfos = ObvaRo4_III_USBFX1.FindObvaRo4_III_USBFX1s();
            foreach (ObvaRo4_III_USBFX1LocationInfo locInfo in locInfos.Cast<ObvaRo4_III_USBFX1LocationInfo>())
            {
                rr4List.Add(locInfo.SerialNo, locInfo.devName);
            }
        }
    }
}
