/*
 * Finds network-attached devices and turns their discovery replies into LocationInfo objects.
 * FindDevices broadcasts the firmware-info request over UDP and parses each reply. It then queries
 * directly, by fixed IP address, any configured unit that the broadcast missed. Both paths go
 * through DiscoveryBlockToLocationInfo, which picks a parser by reply length. Searches are
 * serialised by a static lock and refused when ForceTCPOnly is set.
 */
using ObvaRo.Config;
using ObvaRo.ObvaRo4.StreamIO.XPort;
using ObvaRo.ObvaRo4.StreamIO.XS;
using ObvaRo.StreamIO;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;

namespace ObvaRo.ObvaRo4.StreamIO.IP 
{
    public abstract class ObvaRo4IPStreamIO : ObvaRo4StreamIOImpl
    {
        /// <summary>
        /// Request used for discovery; a valid reply must carry 0xF7 in byte 3, where this request
        /// has 0xF6.
        /// </summary>
        internal static byte[] FW_INFO_CMD_BLOCK = { 0x00, 0x00, 0x00, 0xF6 };

        public const int UDP_LISTENER_PORT = 30718;
        public static int UdpBroadcastWaitTime = 2500;
        internal const int XsDiscoveryBlockSize = 67;

        /// <summary>
        /// Static, so only one discovery search runs at a time across the process.
        /// </summary>
        private static readonly Object searchLock = new Object();

        protected ObvaRo4IPStreamIO(IMessageRouter retryMessageRouter, IMessageRouter protocolHandler) :
            base(retryMessageRouter, protocolHandler, LocationInfo.ObvaRoType.ObvaRo4)
        {
        }

        public static bool ForceTCPOnly { get; set; } = false;

        /// <summary>
        /// Returns null when the reply matches neither known block length, or when the result is
        /// not an ObvaRo4IpLocationInfo.
        /// </summary>
        public static byte[] GetMacAddress(IPAddress ipAddress)
        {
            ObvaRo4IpLocationInfo li = GetLocationInfoFromIpAddress(ipAddress, true) as ObvaRo4IpLocationInfo;
            return li == null ? null : li.MACAddress;
        }
        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices(true);
        }
        public static IList<LocationInfo> FindDevices(bool validate)
        {
            // Checked before taking the lock, so a caller in TCP-only mode gets an exception
            // rather than an empty list.
            if (ForceTCPOnly) throw new ObvaRo4SIOException("Unable to search for irNetBoxes as 'ForceTCPOnly' has been set.");

            lock (searchLock)
            {
                //Use a list as we want to check not already broadcasted devices
                List<LocationInfo> found = new List<LocationInfo>();
                UdpBroadcast ub = new UdpBroadcast();
                // A null result means no replies, and the search returns an empty list without
                // reading the configuration.
                UdpBroadcast.ReturnedDatagram[] ds = ub.Broadcast(FW_INFO_CMD_BLOCK, UDP_LISTENER_PORT, UdpBroadcastWaitTime);
                if (ds == null)
                    return found;

                LocationInfo li;
                foreach (UdpBroadcast.ReturnedDatagram d in ds)
                {
                    try
                    {
                        // A reply that fails to parse, including one shorter than four bytes, is
                        // logged and skipped so one bad device doesn't end the search.
                        li = DiscoveryBlockToLocationInfo(d.data, d.ipAddress, validate);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, "Error during irNetBox discovery reply parse: " + e.Message, "NETWORK");
                        continue;
                    }
                    // Contains uses Equals, which for ObvaRo4IpLocationInfo compares concrete type
                    // and MAC, so a device answering twice is listed once.
                    if (li != null && !found.Contains(li)) found.Add(li);
                }

                //Now, go through the registry checking for any where the user has set the IP address method and not found.
                // Each subkey name is a unit's GetUniqueKey: the MAC string under the ObvaRo4 key, the
                // serial number under the ObvaRoX key.
                foreach (String typeKey in new[] { LocationInfo.ObvaRoType.ObvaRo4.ToString(), LocationInfo.ObvaRoType.ObvaRoX.ToString() })
                foreach (ConfigKey key in Configuration.Provider.GetOrCreateKey(typeKey).SubKeys)
                {
                    // Only subkeys with a Resolve value are considered. A value that doesn't parse
                    // as RESOLVE, or a missing or bad IPAddress value, is logged and that subkey
                    // is skipped.
                    ConfigValue resolve = key.Values.FirstOrDefault(v => v.Name == ObvaRo4IpLocationInfo.resolveKeyName);
                    if (resolve != null)
                    {
                        try
                        {
                            ObvaRo4IpLocationInfo.RESOLVE res;
                            bool s = Enum.TryParse(resolve.StringValue, out res);
                            if (!s) throw new Exception("Unable to parse ObvaRo device resolve method.");
                            if (res == ObvaRo4IpLocationInfo.RESOLVE.IP_ADDRESS)
                            {
                                IPAddress ipAddress = IPAddress.Parse(key.Values.First(v => v.Name == ObvaRo4IpLocationInfo.ipKeyName).StringValue);
                                //Check we've not already find this one above.
                                bool alreadyFound = found.Any(f => string.Equals(f.GetUniqueKey(), key.Name, StringComparison.OrdinalIgnoreCase));
                                if (!alreadyFound)
                                {
                                    try
                                    {
                                        // A timeout leaves the unit out without logging; other
                                        // failures reach the outer catch and are logged.
                                        li = GetLocationInfoFromIpAddress(ipAddress, validate);
                                        if (li != null) found.Add(li);
                                    }
                                    catch (StreamIOTimeoutException)
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLineIf(RRTrace.networkTraceSwitch.TraceError, "Error during irNetBox lookup by IP: " + e.Message, "NETWORK");
                        }
                    }

                }

                return found;
            }
        }

        public static LocationInfo GetLocationInfoFromIpAddress(IPAddress ipAddress, bool validate = true)
        {
            // Asks for the larger of the two reply sizes so that either format fits.
            int expSize = Math.Max(ObvaRo4XPort.XportFirmwareBlockSize, XsDiscoveryBlockSize);
            byte[] dRec = UdpTcpDataBlockReader.UdpTcpRead(ipAddress, FW_INFO_CMD_BLOCK, UDP_LISTENER_PORT, expSize);
            return DiscoveryBlockToLocationInfo(dRec, ipAddress, validate);
        }

        private static LocationInfo DiscoveryBlockToLocationInfo(byte[] discoveryBlock, IPAddress ipAddress, bool validate)
        {
            // A block shorter than four bytes makes this index throw instead.
            if (discoveryBlock[3] != 0xF7)
                throw new Exception("The data does not appear to be a known discovery block. Byte 3 should be 0xF7.");

            // The XS test runs first, so any block of 67 bytes or more goes to the XS parser.
            // Shorter blocks that reach the XPort size go to that parser, and anything shorter
            // gives null.
            if (discoveryBlock.Length >= XsDiscoveryBlockSize)
            {
                return XSUdpUtil.DiscoveryBlockToLocationInfo(discoveryBlock, ipAddress);
            }
            else if (discoveryBlock.Length >= ObvaRo4XPort.XportFirmwareBlockSize)
            {
                return ObvaRo4XPort.DiscoveryBlockToLocationInfo(discoveryBlock, ipAddress, validate);
            }
            return null;
        }
    }
}
