/*
 * Picks the USB backend for the current operating system, lists attached devices and turns them
 * into location objects that carry a per-product device number. Finder builds a fresh factory on
 * every call, while Creator builds one on first use and returns that same instance afterwards; the
 * static hot-plug handler is always taken from the Creator instance. Each factory instance keeps
 * its own table of device numbers, guarded by a lock, so numbering starts again for every new
 * Finder factory.
 */
using System;
using System.Collections.Generic;

using System.Diagnostics;
using ObvaRo.USB.Xmos;
using ObvaRo.Util;
using System.Linq;

using ProductId = ObvaRo.ProductDescriptor.ProductId;

namespace ObvaRo.USB
{
    public abstract class UsbDeviceFactory : IDisposable
    {
        protected UsbHotPlugHandler usbHotplugHandler;
        
        public abstract UsbDeviceFactory Init() ;
        
        public abstract IList<UsbDeviceInfo> FindUsbDevices();
        public abstract UsbDriverWrapper CreateUsbDevice(XmosUsbLocationInfo locationInfo);
        protected abstract UsbHotPlugHandler GetUsbHotplugHandler();
        
        /// <summary>
        /// Each call builds and initialises a new factory, which the caller owns and should
        /// dispose.
        /// </summary>
        public static UsbDeviceFactory Finder() => Create(false);

        private static UsbDeviceFactory creator;
        /// <summary>
        /// Later calls return the cached instance, so the Creator factory and its hot-plug handler
        /// are shared.
        /// </summary>
        public static UsbDeviceFactory Creator() => creator ?? ( creator = Create(true) );
            
        private static UsbDeviceFactory Create(bool isCreator)
        {
            if (FeatureSet.IsWindows) {
                return new Windows.LibUsbK.LibUsbKDeviceFactory().Init();
            }
            
            if (FeatureSet.IsLinux || FeatureSet.IsMac) {
                return new LibUsb.LibUsbDeviceFactory().Init();
            }
            
            // Reached only when the platform is neither Windows, Linux nor Mac.
            throw new Exception("Unknown platform.");
        }

        public virtual void Dispose() => usbHotplugHandler?.Dispose();

        internal static Version GetDeviceVersion(ProductId productId, ushort bcdDevice)
        {
            // The byte order of bcdDevice depends on the product: with bcdDevice 0x0203, a product
            // id above 5 gives version 2.3, and any other id gives 3.2.
            return (int)productId > 5 ? new Version((bcdDevice & 0xFF00) >> 8, bcdDevice & 0xFF) : new Version(bcdDevice & 0xFF, (bcdDevice & 0xFF00) >> 8);
        }
        
        public IList<LocationInfo> FindDevices<T>(ProductId productId) where T : XmosUsbLocationInfo
        {
            Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceInfo, "FindDevices()", UsbDriverWrapper.traceCat);

            // The query is lazy, so FindUsbDevices runs when the loop below starts to enumerate
            // it.
            var findUsbDevices = FindUsbDevices()
                .Where(d => d.ProductDescriptor.Pid == productId);
            var usbDevices = new List<LocationInfo>();
            try {
                foreach (var d in findUsbDevices) {
                    // T is built by reflection from serial number, device number and global name,
                    // so it needs a public constructor with those three arguments.
                    var usbDevice = (T)Activator.CreateInstance(typeof(T), d.SerialNumber, GetDeviceNumber((int)productId, d.SerialNumber), d.GlobalName);
                    usbDevices.Add(usbDevice);
                }
            }
            catch (TypeInitializationException) {
                // The loop stops at the first failure, and the devices built before it are still
                // returned.
                Trace.WriteLineIf(RRTrace.usbTraceSwitch.TraceError, "Unable to connect to USB device", UsbDriverWrapper.traceCat);
            }

            return usbDevices;
        }

        private readonly IList<DeviceNumberList> deviceNumberList = new List<DeviceNumberList>();
        private readonly object deviceNumbersLock = new object();
        
        public class DeviceNumberList
        {
            public int Pid { get; set; }
            public IDictionary<int, int> DeviceNumbers;
        }

        /// <summary>
        /// The first serial seen for a pid gets 1, and each new serial gets one more than the
        /// highest number in use. Serials 500 then 700 get 1 and 2, and asking for 500 again
        /// returns 1.
        /// </summary>
        protected int GetDeviceNumber(int pid, int serialNumber)
        {
            lock (deviceNumbersLock) {
                var found = deviceNumberList.FirstOrDefault(l => l.Pid == pid);
                if (found == null) {
                    found = new DeviceNumberList {Pid = pid, DeviceNumbers = new Dictionary<int, int>()};
                    deviceNumberList.Add(found);
                    found.DeviceNumbers.Add(serialNumber, 1);
                    return 1;
                }

                if (found.DeviceNumbers.ContainsKey(serialNumber)) {
                    return found.DeviceNumbers[serialNumber];
                }

                var newId = found.DeviceNumbers.Values.Max() + 1;

                found.DeviceNumbers.Add(serialNumber, newId);
                return newId;
            }
        }

        /// <summary>
        /// Goes through Creator, so every caller gets the handler of the single shared factory.
        /// </summary>
        public static UsbHotPlugHandler UsbHotplugHandler => Creator().GetUsbHotplugHandler();
    }
}
