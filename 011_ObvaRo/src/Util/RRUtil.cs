using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using ObvaRo.IR;
using ObvaRo.IROutput;
using ObvaRo.Module;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.ObvaRo4;
using ObvaRo.ObvaRo4.StreamIO;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.ObvaRo4.StreamIO.X;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.ObvaRo4.Usb.ObvaRoPico;
using ObvaRo.ObvaRo4.Usb.Rp2040;
using ObvaRo.Usb.Rp2040;
using ObvaRo.Usb.Windows;
using ObvaRo.Usb.Windows.Cypress;
using ObvaRo.Usb.Windows.LibUsbK;

namespace ObvaRo.Util
{
    ////////////////////////////////////////////////////////////////////////
    #region RRUtil Class

    /// <summary>
    /// Utility class for ObvaRo access.
    /// </summary>
    public class RRUtil
    {
        /// <summary>
        /// list of obvaro objects.
        /// </summary>
        internal static ObvaRoList rrList = new ObvaRoList();


        // A local flag which is set after an IP search has been performed.
        private static bool ipSearchDone;


        /// <summary>
        /// Returns a string with identified ObvaRo devices.
        /// </summary>
        /// <returns>e.g. "ObvaRo Y SerNum 00-00-12-33\nObvaRo X3 SerNum 00-00-aa-bb"</returns>
        public static string PrintFoundRedRats()
        {
            // Only ObvaRo3, ObvaRo4 and ObvaRoX are searched here; module adaptors and Pico
            // devices are left out.
            return PrintFoundRedRats(LocationInfo.ObvaRoType.ObvaRo3 | LocationInfo.ObvaRoType.ObvaRo4 | LocationInfo.ObvaRoType.ObvaRoX);
        }

        /// <summary>
        /// Returns a string with identified ObvaRo devices given their type. 
        /// </summary>
        /// <param name="types">ObvaRo devices to look for, e.g ObvaRoType.ObvaRo3.</param>
        /// <returns>String showing all found devices.</returns>
        public static string PrintFoundRedRats(LocationInfo.ObvaRoType types)
        {
            var builder = new StringBuilder();
            // This runs a fresh search, so the shared cache is cleared and rebuilt as a side
            // effect of printing.
            var locs = FindRedRats(types);
            if (locs.Length != 0)
            {
                builder.Append("  Have found the following RedRats:\n");
                foreach (LocationInfo li in locs)
                {
                    builder.Append("\t" + li.Name);

                    // A location type matching none of the branches still gets its name and a
                    // newline.
                    if (li is ObvaRo3.ObvaRo3LocationInfo)
                    {
                        builder.Append(GetUSBDeviceInfo(CypressUsbDevice.GetInstance(((ObvaRo3.ObvaRo3LocationInfo)li).DeviceName)));
                    }
                    else if (li is ObvaRo4XPortLocationInfo || li is ObvaRo4XSLocationInfo || li is ObvaRoXIpLocationInfo)
                    {
                        // The cast on the next line requires all three IP location types to be
                        // ObvaRo4LocationInfo.
                        builder.Append(" - TCP/IP device - " + li.ProductName);
                        builder.Append(GetOutputGroupInfo((ObvaRo4LocationInfo)li));
                    }
                    else if (li is ObvaRoXUsbLocationInfo)
                    {
                        builder.Append(GetUSBDeviceInfo((ObvaRoXUsbLocationInfo)li));
                        builder.Append(GetOutputGroupInfo((ObvaRoXUsbLocationInfo)li));
                    }
                    builder.Append("\n");
                }
            }
            else
            {
                builder.Append("No RedRats detected.\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns detailed information about a USB device object. Includes serial number.
        /// </summary>
        /// <param name="cypressUsbDevice">Device to get information about.</param>
        /// <returns>Information, e.g. " - USB device 055 - ObvaRo-3 (S/N00-00-12-33)"</returns>
        protected static string GetUSBDeviceInfo(CypressUsbDevice cypressUsbDevice)
        {
            return String.Format(" - USB device {0} - {1} ", cypressUsbDevice.DeviceName, cypressUsbDevice.DeviceInformation);
        }

        /// <summary>
        /// Returns detailed information about a USB ObvaRo-X device.
        /// </summary>
        /// <param name="locationInfo">Location of the device to get information about.</param>
        protected static string GetUSBDeviceInfo(ObvaRoXUsbLocationInfo locationInfo)
        {
            return String.Format(" - USB device {0} - {1} ", locationInfo.DeviceName, ObvaRoXUsbDevice.GetInstance(locationInfo).DeviceInformation);
        }

        /// <summary>
        /// Returns information about outputgroups for this particular ObvaRo4-2 device..
        /// </summary>
        protected static string GetOutputGroupInfo(LocationInfo rr4li)
        {
            var sb = new StringBuilder("\n\t\tOutputGroups:");
            var outputGroups = new IROutputGroupCollection(rr4li, false);
            foreach (IROutputGroup igroup in outputGroups.GetOutputGroups())
            {
                sb.Append(String.Format("\n\t\t\t{0} - {1}", igroup.Name, igroup));
            }
            return sb.ToString();
        }


        ////////////////////////////////////////////////////////////////////////
        /** 
        * Searches for all (supported) ObvaRo  devices.
        * Returns an array of all located RedRats. 
        * It is the responsibility of the callee to ensure that the given RedRats are reasonable to use. 
        * 
        * NOTE that if no RedRats are discovered then a zero length array is returned and not null! 
        * Use FindRedRats(LocationInfo.ObvaRoType types) if only certain RedRats are required
        */
        public static LocationInfo[] FindRedRats()
        {
            // This set includes ObvaRo4_IP, so it triggers the network search. FindUsbRedRats is
            // the same set without it.
            return FindRedRats(LocationInfo.ObvaRoType.ObvaRo3 |
                LocationInfo.ObvaRoType.ModAdaptor |
                    LocationInfo.ObvaRoType.ObvaRoX |
                        LocationInfo.ObvaRoType.ObvaRoPico |
                            LocationInfo.ObvaRoType.ObvaRo4_IP);
        }

        public static LocationInfo[] FindUsbRedRats()
        {
            return FindRedRats(LocationInfo.ObvaRoType.ObvaRo3 |
                LocationInfo.ObvaRoType.ModAdaptor |
                    LocationInfo.ObvaRoType.ObvaRoX |
                        LocationInfo.ObvaRoType.ObvaRoPico);
        }


        /**
         * Find all RedRats of a certain type.
         */
        ////////////////////////////////////////////////////////////////////////
        public static LocationInfo[] FindRedRats(LocationInfo.ObvaRoType types)
        {
            // Locking on the list serialises concurrent searches, so one caller's
            // clear-then-refill cannot interleave with another's.
            lock (rrList)
            {
                rrList.Clear();
                // The flag is reset before any search. A USB-only call therefore leaves the cache
                // marked as lacking IP devices, and the name lookups will search again.
                ipSearchDone = false;
                // The ObvaRo3 driver search runs only on Windows. The other USB families are
                // searched on every platform.
                if (FeatureSet.IsWindows)
                {
                    // types == USB is an exact comparison, not a flag test, so the bare USB value
                    // requests every USB family except Pico. Pico needs its own flag.
                    if (types == LocationInfo.ObvaRoType.USB || LocationInfo.IsObvaRo3(types))
                    {
                        rrList.Add(ObvaRo3USBImpl.FindDevices());
                    }
                }

                if ((types == LocationInfo.ObvaRoType.USB) || LocationInfo.IsModAdaptor(types))
                {
                    rrList.Add(ModuleAdaptor.FindDevices());
                }

                if ((types == LocationInfo.ObvaRoType.USB) || (LocationInfo.IsObvaRoX_USB(types)))
                {
                    rrList.Add(ObvaRoXUsbDevice.FindDevices());
                }

                if (LocationInfo.IsObvaRoPico(types))
                {
                    rrList.Add(ObvaRoPico.FindDevices());
                }

                // Returns early without any network broadcast when no IP-capable type was
                // requested. ipSearchDone stays false in that case.
                if (!LocationInfo.IsIP(types) && !LocationInfo.IsObvaRoX_IP(types) && !LocationInfo.IsObvaRo4(types))
                    return rrList.Values.ToArray();

                // One network search serves both IP families; its results are then split by
                // location type.
                IList<LocationInfo> tempDevices = ObvaRo4IPStreamIO.FindDevices();
                // The flag is set only after the network search returns, so an exception there
                // leaves it false.
                ipSearchDone = true;
                if (types == LocationInfo.ObvaRoType.IP || LocationInfo.IsObvaRoX_IP(types))
                {
                    rrList.Add(tempDevices.Where(ip => (ip is ObvaRoXIpLocationInfo)).ToList());
                }

                if (types == LocationInfo.ObvaRoType.IP || LocationInfo.IsObvaRo4(types))
                {
                    rrList.Add(tempDevices.Where(ip => (ip is ObvaRo4XPortLocationInfo || ip is ObvaRo4XSLocationInfo)).ToList());
                }
            }
            // ToArray copies the values, so a later search that clears rrList does not change the
            // returned array.
            return rrList.Values.ToArray();
        }

        /// <summary>
        /// ObvaRo4 is included, so XPort and XS devices already in the cache are returned, but no
        /// network search is made.
        /// </summary>
        public static LocationInfo[] FindRedRatsNoLookup()
        {
            return FindRedRatsNoLookup(LocationInfo.ObvaRoType.ObvaRo3 |
                LocationInfo.ObvaRoType.ObvaRo4 | LocationInfo.ObvaRoType.ModAdaptor |
                    LocationInfo.ObvaRoType.ObvaRoX | LocationInfo.ObvaRoType.ObvaRoPico);
        }

        /**
         * Attempts to find all redrats on the machine without doing any network lookups.
         */
        ////////////////////////////////////////////////////////////////////////
        public static LocationInfo[] FindRedRatsNoLookup(LocationInfo.ObvaRoType types)
        {
            // This only filters the cache from the last FindRedRats. It returns an empty array if
            // no search has run or the cache was cleared.
            var retVal = new ObvaRoList();
            if ((types == LocationInfo.ObvaRoType.USB) || (LocationInfo.IsObvaRo3(types)))
            {
                retVal.Add(
                    rrList.Values.Where(rr => rr is ObvaRo3.ObvaRo3LocationInfo).ToArray());
            }
            if ((types == LocationInfo.ObvaRoType.USB) || (LocationInfo.IsModAdaptor(types)))
            {
                retVal.Add(
                    rrList.Values.Where(rr => rr is ModuleAdaptorLocationInfo).ToArray());
            }
            if ((types == LocationInfo.ObvaRoType.USB) || (LocationInfo.IsObvaRoX_USB(types)))
            {
                retVal.Add(
                    rrList.Values.Where(rr => rr is ObvaRoXUsbLocationInfo).ToArray());
            }
            if (LocationInfo.IsObvaRoPico(types))
            {
                // Pico devices are matched by RRType rather than by location class.
                retVal.Add(
                    rrList.Values.Where(rr => LocationInfo.IsObvaRoPico(rr.RRType)).ToArray());
            }

            if (!LocationInfo.IsIP(types) &&
                !LocationInfo.IsObvaRoX_IP(types) &&
                    !LocationInfo.IsObvaRo4(types))
                return retVal.Values.ToArray();

            if ((types == LocationInfo.ObvaRoType.IP) || LocationInfo.IsObvaRoX_IP(types))
            {
                retVal.Add(
                    rrList.Values.Where(rr => rr is ObvaRoXIpLocationInfo).ToArray());
            }
            if ((types == LocationInfo.ObvaRoType.IP) || LocationInfo.IsObvaRo4(types))
            {
                retVal.Add(
                    rrList.Values.Where(rr => (rr is ObvaRo4XPortLocationInfo || rr is ObvaRo4XSLocationInfo)).ToArray());
            }
            return retVal.Values.ToArray();
        }


        /**
         * For interactions with external progs and scripts RedRats should be addressable
         * via names.
         * E.g.  ObvaRo-27-67820abc
         */
        ////////////////////////////////////////////////////////////////////////
        public static LocationInfo ObvaRoNameToLocInfo(string locName, LocationInfo.ObvaRoType types = LocationInfo.ObvaRoType.Unknown)
        {
            // USB fast path. Only ObvaRo3 requests, or USB ObvaRoX requests, that do not also ask
            // for ObvaRo4 avoid the full search. With the default Unknown type, this branch is
            // skipped.
            if (LocationInfo.IsObvaRo3(types) || (LocationInfo.IsObvaRoX(types) && LocationInfo.IsUSB(types)))
            {
                if (!LocationInfo.IsObvaRo4(types))
                {
                    // Be nice and search for devices if none have been found.
                    if (!rrList.Values.Where(rr =>
                        rr is ObvaRo3.ObvaRo3LocationInfo ||
                        rr is ObvaRoXUsbLocationInfo).ToList().Any())
                    {
                        // Searches only the requested types. This also drops any IP devices
                        // previously held in the cache.
                        FindRedRats(types);
                    }
                    return rrList.GetLocationInfoByName(locName);
                }
            }

            // Be nice and search for devices if none have been found.
            if (rrList.Count == 0 || !ipSearchDone)
            {
                // A full search including the network runs when the cache is empty or the last
                // search skipped IP.
                FindRedRats();
            }
            return rrList.GetLocationInfoByName(locName);
        }


        /**
         * For interactions with external progs and scripts RedRats should be addressable
         * via names.
         * E.g.  ObvaRo-27-09912abc
         * If doNetworkLookup is true, will return IP devices as well as USB ones.
         */
        ////////////////////////////////////////////////////////////////////////
        public static IObvaRo FindObvaRo(string name, bool doNetworkLookup = true)
        {
            // Return already found devices if possible.
            if (rrList.Count != 0 && ipSearchDone)
            {
                // The cache is reused only after a search that included the network. A USB-only
                // cache always leads to a new search.
                return rrList.GetObvaRoByName(name);
            }

            // Otherwise, search for them!
            if (doNetworkLookup)
            {
                // Including ObvaRo4 is what makes FindRedRats perform the network search and set
                // ipSearchDone.
                FindRedRats(LocationInfo.ObvaRoType.ObvaRo3 | LocationInfo.ObvaRoType.ObvaRo4 | LocationInfo.ObvaRoType.ModAdaptor | LocationInfo.ObvaRoType.ObvaRoX | LocationInfo.ObvaRoType.ObvaRoPico);
            }
            else
            {
                // Without ObvaRo4 the search returns before the IP step, leaving ipSearchDone
                // false. This branch therefore searches again on every call.
                FindRedRats(LocationInfo.ObvaRoType.ObvaRo3 | LocationInfo.ObvaRoType.ModAdaptor | LocationInfo.ObvaRoType.ObvaRoX | LocationInfo.ObvaRoType.ObvaRoPico);
            }
            return rrList.GetObvaRoByName(name);
        }


        ////////////////////////////////////////////////////////////////////////
        public static IObvaRo GetFirstObvaRo()
        {
            // Reads the cache only; this returns null until a search has filled it.
            var locs = FindRedRatsNoLookup();
            if ((locs == null) || (locs.Length == 0))
                return null;
            if (locs[0] is ObvaRoXUsbLocationInfo)
            {
                // ObvaRoX USB devices are obtained through ObvaRoX.GetInstance rather than the
                // location's GetObvaRo.
                return ObvaRoX.GetInstance((ObvaRoXUsbLocationInfo)locs[0]);
            }
            return locs[0]?.GetObvaRo();
        }

        ////////////////////////////////////////////////////////////////////////
        public static IObvaRo GetDefaultUsbObvaRo()
        {
            // A fresh USB-only search, which replaces the cache and clears ipSearchDone.
            LocationInfo[] locs = FindRedRats(LocationInfo.ObvaRoType.ObvaRo3 | LocationInfo.ObvaRoType.ModAdaptor | LocationInfo.ObvaRoType.ObvaRoX | LocationInfo.ObvaRoType.ObvaRoPico);
            if (locs.Length == 0)
                return null;
            if (locs[0] is ObvaRo3.ObvaRo3LocationInfo || locs[0] is ObvaRoRp2040UsbLocationInfo)
            {
                // The as-cast yields null if the returned object is not an IObvaRo3.
                return locs[0].GetObvaRo() as ObvaRo3.IObvaRo3;
            }
            if (locs[0] is ObvaRoXUsbLocationInfo)
            {
                return ObvaRoX.GetInstance((ObvaRoXUsbLocationInfo)locs[0]);
            }
            else if (locs[0] is ModuleAdaptorLocationInfo)
            {
                return locs[0].GetObvaRo() as ModuleAdaptor;
            }
            return null;
        }

        /// <summary>
        /// Use this to receive events when the Cypress driver detects a change in USB devices.
        /// NB: This does NOT work - there are no events.  This is here in case Cypress add events in future
        /// </summary>
        /// <param name="rrs">LocationInfo of (previously) found RedRats</param>
        /// <returns>LocationInfo of all RedRats after change, if any still present</returns>
        public static LocationInfo[] UpdateRRListOnPlugEvent(LocationInfo[] rrs)
        {
            return null;
        }

        public static IROutputGroup[] FindOutputGroups(string groupName)
        {
            var list = new ArrayList();
            // Uses cached devices only, and only ObvaRo4 and ObvaRoX types are queried for output
            // groups.
            var locs = FindRedRatsNoLookup().Where(li =>
                LocationInfo.IsObvaRo4(li.RRType) || LocationInfo.IsObvaRoX(li.RRType));
            foreach (LocationInfo li in locs)
            {
                var outputGroups = new IROutputGroupCollection(li, false);
                IROutputGroup irg = outputGroups.GetGroup(groupName);
                // Devices without a group of that name are skipped. The result may be empty but is
                // never null.
                if (irg != null)
                    list.Add(irg);
            }
            var retVal = new IROutputGroup[list.Count];
            list.CopyTo(retVal);
            return retVal;
        }

        /**
         * allows application to dispose of all RedRats.
         * This stops pending IP solicitations, and releases locks on all USB devices. 
         */
        ////////////////////////////////////////////////////////////////////////
        public static void DisposeOfAllRedRats()
        {
            ObvaRo3USBImpl.DisposeOfAll();
            ObvaRo4XPort.DisposeOfAll();
            ObvaRo4XS.DisposeOfAll();
            ObvaRoX.DisposeOfAll();
            ObvaRoPico.DisposeOfAll();
            ModuleAdaptor.DisposeOfAll();
            // After this, the NoLookup methods return nothing until a new search runs.
            rrList.Clear();
            USBUtil.DisposeOfUSBDevList();
        }

        public static void ApplicationExit()
        {
            DisposeOfAllRedRats();
            if (FeatureSet.IsWindows)
            {
                // The USB library exit runs only on Windows, and only after every device has been
                // disposed.
                LibUsbKWrapper.Exit();
            }
        }



        /// <summary>
        /// Sends (ObvaRo-X and ObvaRo-4) network broadcasts to reboot a particular ObvaRo.
        /// If successful, it may take a while for the device to reset (and very occaisonally, it may not reset)
        /// </summary>
        /// <param name="ipAddressStr">ip of the device to reset (e.g. 192.168.1.117)</param>                
        public static void DeviceReset(string ipAddressStr)
        {
            // IPAddress.Parse throws FormatException for a string that is not an address.
            DeviceReset(IPAddress.Parse(ipAddressStr));
        }

        /// <summary>
        /// Sends (ObvaRo-X and ObvaRo-4) network broadcasts to reboot a particular ObvaRo.
        /// If successful, it may take a while for the device to reset (and very occaisonally, it may not reset)
        /// </summary>
        /// <param name="ipAddress">ip of the device to reset (e.g. 192.168.1.117)</param>        
        public static void DeviceReset(IPAddress ipAddress)
        {
            var locInfo = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ipAddress, true) as ObvaRo4IpLocationInfo;
            // MK III nodes are reset through their setup interface. MK IV and IP ObvaRoX devices
            // get a UDP reset instead.
            if (LocationInfo.IsMKIII(locInfo.RRType))
            {
                var nodeSetup = new NodeSetup(ipAddress);
                nodeSetup.GetSetupData();
                // The MAC address from the setup data must match the one from discovery, so the
                // reset only goes to the device discovered at this IP address.
                if (IpUtils.CompareMacAddress(nodeSetup.ObvaRo4LocInfo.MACAddress, locInfo.MACAddress))
                {
                    nodeSetup.ResetNode();
                    // Waits one second between the node reset and the device-level reset.
                    System.Threading.Thread.Sleep(1000);
                    var node = nodeSetup.ObvaRo4LocInfo.GetObvaRo() as IObvaRo4_III;
                    node?.ResetDevice(false);
                }
                else
                {
                    throw new Exception("Incorrect MAC address for this IP address.");
                }
                return;
            }
            if (LocationInfo.IsMKIV(locInfo.RRType) || LocationInfo.IsObvaRoX_IP(locInfo.RRType))
            {
                var rr = ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(ipAddress, true) as ObvaRo4IpLocationInfo;
                if (IpUtils.CompareMacAddress(rr?.MACAddress, locInfo.MACAddress))
                {
                    XSUdpUtil.UdpReset(locInfo.MACAddress, ipAddress);
                }
                else
                {
                    throw new Exception("Incorrect MAC address for this IP address.");
                }
                return;
            }
            // Any other type, including USB-only ones, throws.
            throw new Exception(String.Format("Unable to reset a ObvaRo device of this type: {0}", locInfo.RRType));
        }


        ////////////////////////////////////////////////////////////////////////
        // *** exception utility methods. ***
        public static string AggregateExceptionToString(AggregateException aex, bool includeStackTrace)
        {
            var sb = new StringBuilder();
            // The predicate always returns true, which marks every inner exception handled, so
            // Handle itself never rethrows.
            aex.Handle((ex) =>
            {
                // For reflection wrappers, the wrapper's own message is skipped. Every nested
                // inner message is appended instead, outermost first.
                if (ex is System.Reflection.TargetInvocationException)
                {
                    while (ex.InnerException != null)
                    {
                        sb.Append(ex.InnerException.Message + "\n");
                        if (includeStackTrace)
                        {
                            sb.Append(ex.InnerException.StackTrace + "\n");
                        }
                        ex = ex.InnerException;
                    }
                }
                else
                {
                    sb.Append(ex.Message + "\n");
                    if (includeStackTrace)
                    {
                        sb.Append(ex.StackTrace + "\n");
                    }
                }
                return true;
            });
            return sb.ToString();
        }
    }
    #endregion
    #region RRXLedColourUtil class

    /// <summary>
    /// Converts between a three-byte colour and a colour value in 0-299 plus a brightness equal to
    /// the sum of the bytes. 0-99 blends component 0 into 1, 100-199 blends 1 into 2, and 200-299
    /// blends 2 into 0.
    /// </summary>
    public class RRXLedColourUtil
    {
        public static int CalculateColourValue(byte[] colourBytes)
        {
            int brightness = CalculateBrightnessValue(colourBytes);
            var colourRatios = new byte[colourBytes.Length];

            // Arrays that do not have exactly three elements give 0. Brightness is also 0 for
            // them.
            if (colourRatios.Length != 3)
                return 0;

            if (brightness > 0)
            {
                for (int i = 0; i < colourRatios.Length; i++)
                {
                    // Each component becomes a percentage of the total. Integer division
                    // truncates, so the percentages can sum to less than 100.
                    colourRatios[i] = (byte)(((100 * colourBytes[i])/brightness));
                }
            }
            // remove brightness component and add to non-zero value
            var rem = (byte)(100 - (colourRatios[0] + colourRatios[1] + colourRatios[2]));
            // The truncation shortfall is added to the first non-zero ratio so the ratios total
            // 100. For example, {1,1,1} gives 33,33,33 with a shortfall of 1, which becomes
            // 34,33,33. With zero brightness, all ratios stay 0.
            for (int i = 0; i < colourRatios.Length; i++)
            {
                if (colourRatios[i] != 0)
                {
                    colourRatios[i] += rem;
                    break;
                }
            }

            int colVal;
            // Component 2 zero gives 0-99, keyed on component 1. Component 1 zero gives 200-299,
            // keyed on component 0. Otherwise the range is 100-199, keyed on component 2. For
            // example, {50,50,0} gives 50.
            if (colourRatios[2] == 0)
            {
                colVal = colourRatios[1];
            }
            else if (colourRatios[1] == 0)
            {
                colVal = colourRatios[0] + 200;
            }
            else
            {
                colVal = colourRatios[2] + 100;
            }

            return colVal;
        }

        public static int CalculateBrightnessValue(byte[] colourBytes)
        {
            if (colourBytes.Length != 3)
                return 0;
            return colourBytes[0] + colourBytes[1] + colourBytes[2];
        }

        public static byte[] CalculateColourBytes(int colourValue, int brightnessValue)
        {
            byte[] retVal;
            // Inverse of CalculateColourValue. Each range yields percentages summing to 100, which
            // are then scaled by brightness. For example, (150, 200) gives 0,50,50 and then
            // 0,100,100.
            if (colourValue < 100)
            {
                retVal = new[] { (byte)(100 - colourValue), (byte)colourValue, (byte)0 };
            }
            else if (colourValue < 200)
            {
                colourValue -= 100;
                retVal = new[] { (byte)0, (byte)(100 - colourValue), (byte)(colourValue) };
            }
            else
            {
                colourValue -= 200;
                retVal = new[] { (byte)(colourValue), (byte)0, (byte)(100 - colourValue) };
            }

            for (int i = 0; i < retVal.Length; i++)
            {
                // The percentages total 100, so the bytes sum to roughly brightnessValue. Integer
                // division truncates each one.
                retVal[i] = (byte)((brightnessValue * retVal[i]) / 100);
            }

            return retVal;
        }
    }
    #endregion
}
