/*
 * Picks a USB back end for the current OS and turns attached devices into location objects, giving
 * each serial number a stable small device number per product. Create checks the OS at run time
 * and returns an initialised factory of the matching subclass, or throws on any other platform.
 * Creator caches one factory in a static field, while Finder builds a new one on each call.
 * FindDevices asks the subclass for all devices, keeps those with the requested product id and
 * builds a location object for each by reflection, drawing its number from GetDeviceNumber under a
 * lock. UsbDeviceInfo holds descriptor data and derives the controller type and display name from
 * the product id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ObvaRo.Usb.LibUsb;
using ObvaRo.Usb.Windows.LibUsbK;

namespace ObvaRo.Usb
{
    public abstract class UsbDeviceFactory : IDisposable
    {
        /// <summary>
        /// Holds the device numbers already handed out for one product id; DeviceNumbers maps
        /// serial number to device number.
        /// </summary>
        public class DeviceNumberList
        {
            public int Pid { get; set; }
            public IDictionary<int, int> DeviceNumbers;
        }

        /// <summary>
        /// One entry per product id seen by GetDeviceNumber; it is read and written only inside
        /// deviceNumbersLock.
        /// </summary>
        private readonly IList<DeviceNumberList> deviceNumberList = new List<DeviceNumberList>();
        private readonly object deviceNumbersLock = new object();

        /// <summary>
        /// Set by subclasses; Dispose releases it along with the factory.
        /// </summary>
        protected UsbHotPlugHandler usbHotplugHandler;

        protected UsbDeviceFactory()
        { }

        /// <summary>
        /// Filled by the first call to Creator and returned on every later call.
        /// </summary>
        private static UsbDeviceFactory creator;
        
        public abstract UsbDeviceFactory Init();

        public abstract IList<UsbDeviceInfo> FindUsbDevices();

        public abstract UsbDriverWrapper CreateUsbDevice(UsbLocationInfo locationInfo);

        protected abstract UsbHotPlugHandler GetUsbHotplugHandler();
        
        public static UsbDeviceFactory Finder()
        {
            return Create(false);
        }
        public static UsbDeviceFactory Creator()
        {
            return creator ?? (creator = Create(true));
        }

        /// <summary>
        /// Windows is checked first, and Linux and macOS share the other back end; Init runs before
        /// the factory is returned.
        /// </summary>
        private static UsbDeviceFactory Create(bool isCreator)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return new LibUsbKDeviceFactory().Init();
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return new LibUsbDeviceFactory().Init();
            }
            // Any other OS ends here, so callers get no factory at all.
            throw new Exception("Unknown platform.");
        }

        public virtual void Dispose()
        {
            usbHotplugHandler?.Dispose();
        }

        /// <summary>
        /// Products numbered above ObvaRo3_II keep the major version in the high byte; older ones
        /// have it in the low byte. For example bcdDevice 0x0102 gives 1.2 for newer products and
        /// 2.1 for older ones.
        /// </summary>
        internal static Version GetDeviceVersion(ProductDescriptor.ProductId productId, ushort bcdDevice)
        {
            if (productId > ProductDescriptor.ProductId.ObvaRo3_II)
            {
                return new Version((bcdDevice & 0xFF00) >> 8, (bcdDevice & 0xFF));
            }

            return new Version((bcdDevice & 0xFF), (bcdDevice & 0xFF00) >> 8);
        }
        
        /// <summary>
        /// T needs a public constructor taking serial number, device number and global name in that
        /// order, because Activator.CreateInstance picks the constructor from these argument types
        /// at run time.
        /// </summary>
        public IList<LocationInfo> FindDevices<T>(ProductDescriptor.ProductId productId) where T : UsbLocationInfo
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindDevices()", "USBDRWP");

            // Where is lazy, so the filtered devices are enumerated inside the try below.
            var deviceInfos = FindUsbDevices().Where(d => d.ProductDescriptor.Pid == productId);
            var usbLocationInfos = new List<LocationInfo>();
            try
            {
                foreach (var deviceInfo in deviceInfos)
                {
                    // Each device gets its number before the object is built, so a serial already
                    // seen for this product reuses its earlier number.
                    var locationInfo = (T)Activator.CreateInstance(typeof(T),
                        deviceInfo.SerialNumber,
                        GetDeviceNumber((int)productId, deviceInfo.SerialNumber),
                        deviceInfo.GlobalName);
                    usbLocationInfos.Add(locationInfo);
                }
            }
            catch (TypeInitializationException) 
            {
                // The loop stops at the first TypeInitializationException, and the objects built
                // so far are still returned, possibly none.
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Unable to connect to USB device", "USBDRWP");
            }

            return usbLocationInfos;
        }

        /// <summary>
        /// Numbers are kept per product id: the first serial seen gets 1, and each new one gets one
        /// above the highest in use. Example: serials 500 and 700 for pid 3 get 1 and 2, asking
        /// again for 500 returns 1, and a new serial 900 gets 3. Nothing in this class removes
        /// entries, so a number stays with its serial.
        /// </summary>
        protected int GetDeviceNumber(int pid, int serialNumber)
        {
            // The lock turns the lookup and the Max+1 assignment into one step, so two callers
            // cannot get the same new number.
            lock (deviceNumbersLock)
            {
                var numbersForPid = deviceNumberList.FirstOrDefault(l => l.Pid == pid);
                if (numbersForPid == null)
                {
                    numbersForPid = new DeviceNumberList()
                    {
                        Pid = pid,
                        DeviceNumbers = new Dictionary<int, int>(),
                    };
                    deviceNumberList.Add(numbersForPid);
                    numbersForPid.DeviceNumbers.Add(serialNumber, 1);
                    return 1; // Easy case done.

                }

                if (numbersForPid.DeviceNumbers.ContainsKey(serialNumber))
                { 
                    return numbersForPid.DeviceNumbers[serialNumber];
                }

                // The values cannot be empty here, because each list is created holding its first
                // serial.
                var newDeviceNumberToUse = numbersForPid.DeviceNumbers.Values.Max() + 1;
                numbersForPid.DeviceNumbers.Add(serialNumber, newDeviceNumberToUse);
                return newDeviceNumberToUse;
            }
        }

        /// <summary>
        /// Goes through the cached Creator factory, so every caller reaches the handler of the same
        /// factory.
        /// </summary>
        public static UsbHotPlugHandler UsbHotplugHandler => Creator().GetUsbHotplugHandler();
    }

    /// <summary>
    /// Describes one attached USB device; the controller type passed to the base comes from the
    /// product id.
    /// </summary>
    public class UsbDeviceInfo : DeviceInfo
    {
        public ushort VendorId { get; }

        public string InstanceId { get; } // USB Identifier: i.e: The physical USB socket.

        public string GlobalName { get; set; } // Nothing to do with Window's internal global names used in libusbk.

        public const string GENERIC_EZUSB_NAME = "Generic EZ-USB device.";
        public const string GENERIC_FX1_NAME = "Generic EZ-USB FX1 device.";

        /// <summary>
        /// Placeholder info with dashes for the names, zero ids and a default product descriptor.
        /// </summary>
        public UsbDeviceInfo() : base(MicroTypeEnum.EZUSB)
        {
            Company = "-";
            ProductName = "-";
            SerialNumber = 0;
            VendorId = 0;
            ProductDescriptor = new ProductDescriptor();
        }

        /// <summary>
        /// GetMicroType runs before the body, so an unknown product id throws before any property
        /// is set.
        /// </summary>
        public UsbDeviceInfo(string company, string productName, int serialNumber, ushort vendorId, ProductDescriptor.ProductId productId, string instanceId, Version productVersion) : base(GetMicroType(productId))
        {
            Company = company;
            ProductName = productName;
            SerialNumber = serialNumber;
            VendorId = vendorId;
            InstanceId = instanceId;
            ProductDescriptor = new ProductDescriptor(productId, productVersion);
            // Three products replace the supplied product name, and for the first two the chosen
            // name depends on whether the major version is 2.
            switch (productId)
            {
                case ProductDescriptor.ProductId.ObvaRo4:
                    ProductName = productVersion.Major == 2 ? "irNetBox-USB" : "irNetBox";
                    break;
                case ProductDescriptor.ProductId.ObvaRo4_II:
                    ProductName = productVersion.Major == 2 ? "irNetBox-II-USB" : "irNetBox-II";
                    break;
                case ProductDescriptor.ProductId.ObvaRo4_III:
                    ProductName = "irNetBox-III";
                    break;
            }
        }

        /// <summary>
        /// Maps each supported product id to its controller type, and new hides a base member of
        /// the same name. Any id not listed throws, which also makes the constructor above fail.
        /// </summary>
        public static new MicroTypeEnum GetMicroType(ProductDescriptor.ProductId pid)
        {
            switch (pid)
            {       
                case ProductDescriptor.ProductId.ObvaRo3:
                case ProductDescriptor.ProductId.ObvaRo4:
                case ProductDescriptor.ProductId.UControl_III:
                    return MicroTypeEnum.EZUSB;

                case ProductDescriptor.ProductId.ObvaRo3_II:
                case ProductDescriptor.ProductId.ObvaRo4_II:
                case ProductDescriptor.ProductId.ObvaRo4_III:
                case ProductDescriptor.ProductId.Raw_FX1:
                    return MicroTypeEnum.EZUSB_FX1;

                case ProductDescriptor.ProductId.ModAdaptor:
                    return MicroTypeEnum.XS1U8;

                case ProductDescriptor.ProductId.ObvaRo_X:
                    return MicroTypeEnum.XS1U12_L6;

                case ProductDescriptor.ProductId.ObvaRoPico:
                case ProductDescriptor.ProductId.DoserNextGen:
                case ProductDescriptor.ProductId.BlueRat:
                    return MicroTypeEnum.RP2040;

                default:
                    throw new InvalidEnumArgumentException("Unknown USB device type.");
            }
        }

        /// <summary>
        /// Returns the string descriptor index of the global name for the two products listed, and
        /// 0 for all others.
        /// </summary>
        public static byte GetGlobalNameDescriptorNumber(ProductDescriptor.ProductId pid)
        {
            switch (pid)
            {
                case ProductDescriptor.ProductId.ObvaRo_X:
                    return 6;
                case ProductDescriptor.ProductId.ObvaRoPico:
                    return 4;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// An empty product name gives a generic label, chosen only between the EZUSB and FX1
        /// texts; otherwise the form is name (version) from company.
        /// </summary>
        public override string ToString()
        {
            return ProductName.Length == 0
                ? MicroType == MicroTypeEnum.EZUSB
                    ? GENERIC_EZUSB_NAME
                    : GENERIC_FX1_NAME
                : string.Format("{0} ({1}) from {2}", ProductName, ProductDescriptor.Version, Company);
        }

        public static int OBVARO_VID = 0x112A;
    }
}
