using System;
using System.Collections.Generic;
using System.Linq;
using ObvaRo.USB;
using ObvaRo.USB.Defined;
using System.Diagnostics;

namespace ObvaRo.ObvaRo4.USB
{
    /// <summary>
    /// Location info for one ObvaRo4 found over USB, keyed by its serial number. The raw or full
    /// device object is resolved lazily on first request and then held.
    /// </summary>
    [Serializable]
    public class ObvaRo4USBLocationInfo : ObvaRo4LocationInfo
    {
        protected int serialNumber;
        /// <summary>
        /// Shared serial-number to device-name map for every instance. It is rebuilt whenever a
        /// serial number is missing from it.
        /// </summary>
        protected static Dictionary<int, string> rr4List;
        protected string devName;
        protected bool haveDevice;
        protected ObvaRo4RawUSB rawDevice;

        public ObvaRo4USBLocationInfo()
        {

        }

        public ObvaRo4USBLocationInfo(int serialNumber)
        {
            this.serialNumber = serialNumber;
            // SetType overwrites serialNumber with the value the device itself reports, so the
            // serial passed in is only used to find the instance.
            ObvaRo4USBImpl rr4 = ObvaRo4USBImpl.GetInstance(serialNumber);
            SetType(rr4.DeviceInformation);
            LoadState();
        }

        public ObvaRo4USBLocationInfo(string initDevName)
        {
            this.devName = initDevName;
            ObvaRo4USBImpl rr4 = ObvaRo4USBImpl.GetInstance(this.devName);
            SetType(rr4.DeviceInformation);
            LoadState();
        }

        protected void SetType(UsbDeviceInfo usbDeviceInfo)
        {
            // Only the two ObvaRo4 product IDs are accepted. With any other PID, RRType stays
            // plain ObvaRo4 with no connection flag, and ResolveDevice then never resolves a
            // device.
            Trace.Assert(usbDeviceInfo.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4 ||
                usbDeviceInfo.ProductDescriptor.Pid == ProductDescriptor.ProductId.ObvaRo4_II,
                "Incorrect USBDeviceInfo passed to ObvaRo4USBLocationInfo(). Needs to be RR4 MK-I or II.");

            this.serialNumber = usbDeviceInfo.SerialNumber;

            RRType = ObvaRoType.ObvaRo4;
            switch (usbDeviceInfo.ProductDescriptor.Pid)
            {
                case ProductDescriptor.ProductId.ObvaRo4:
                    // A major version of 0x01 marks the IP variant and 0x02 the USB variant. Any
                    // other major version leaves neither flag set.
                    if (usbDeviceInfo.ProductDescriptor.Version.Major == 0x01) RRType |= ObvaRoType.IP;
                    else if (usbDeviceInfo.ProductDescriptor.Version.Major == 0x02) RRType |= ObvaRoType.USB;
                    break;
                case ProductDescriptor.ProductId.ObvaRo4_II:
                    RRType |= ObvaRoType.MK_II;
                    if (usbDeviceInfo.ProductDescriptor.Version.Major == 0x01) RRType |= ObvaRoType.IP;
                    else if (usbDeviceInfo.ProductDescriptor.Version.Major == 0x02) RRType |= ObvaRoType.USB;
                    break;
            }
        }

        public override string GetUniqueKey()
        {
            // The serial number alone is the key, so two location infos for the same serial count
            // as the same device.
            return serialNumber.ToString();
        }

        public int SerialNumber
        {
            get { return serialNumber; }
            set 
            {
                // Changing the serial reloads saved state but does not clear haveDevice or the
                // cached device objects.
                serialNumber = value;
                this.LoadState();
            }
        }

        public string DevName
        {
            get 
            {
                return devName; 
            }
        }

        protected static void CreateRR4List()
        {
            // Clearing before refilling means devices that have been unplugged drop out of the
            // map.
            if (rr4List == null) rr4List = new Dictionary<int, string>(); else rr4List.Clear();
            foreach (ObvaRo4USBLocationInfo rr4 in ObvaRo4USBImpl.FindUSBObvaRo4s(true, true).Cast<ObvaRo4USBLocationInfo>())
            {
                // Dictionary.Add throws if two devices report the same serial number.
                rr4List.Add(rr4.SerialNumber, rr4.devName);
            }
        }

        protected void ResolveDevice()
        {
            // Locks on a shared type object, so resolution is serialised across all location
            // infos. This also guards the static rr4List.
            lock (typeof(ObvaRo4LocationInfo))
            {
                // A serial number that is missing triggers a full rescan, so an unknown device
                // costs one enumeration on every call until it appears.
                if (rr4List == null || (rr4List.ContainsKey(serialNumber) == false)) CreateRR4List();

                string devName;
                // Nothing is assigned when the serial number is still not found or base.obvaRo is
                // already set. In that case haveDevice stays false and the next call retries.
                if (rr4List.TryGetValue(serialNumber, out devName) && (base.obvaRo == null))
                {
                    if (IsUSB(RRType))
                    {
                        if (IsObvaRo4(RRType) && (IsMKI(RRType) || IsMKII(RRType)))
                        {
                            base.obvaRo = ObvaRo4USBImpl.GetInstance(devName);
                        }
                        else throw new ObvaRoException("Invalid ObvaRo type for this type of LocationInfo.");

                        haveDevice = true;
                    }
                    else if (IsIP(RRType))
                    {   // we have an IP RR4, so resolve the raw device
                        this.rawDevice = ObvaRo4RawUSB.GetInstance(devName);
                        haveDevice = true;
                    }
                }
            }
        }

        public override IObvaRo GetObvaRo()
        {
            if (haveDevice == false) ResolveDevice();
            // Returns null for IP devices and for devices that could not be resolved.
            return obvaRo;
        }

        public ObvaRo4RawUSB GetRawUSBDevice()
        {
            if (haveDevice == false) ResolveDevice();
            // Returns null for USB-type devices, since ResolveDevice only fills rawDevice for
            // IP-type devices.
            return this.rawDevice;
        }
    }
}
