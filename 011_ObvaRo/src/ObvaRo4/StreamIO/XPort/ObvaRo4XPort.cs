/*
 * Drives a network-attached ObvaRo unit whose serial link is reached through an embedded XPort.
 * Static methods turn UDP discovery replies and setup record 4 into location infos. GetInstance
 * keeps one stream per device key in a shared dictionary, and Dispose removes entries from it.
 * Each instance talks over TCP port 10001 through a protocol handler wrapped by a retry router.
 * Connect first puts the XPort GPIO pins into a known output state and then opens the router; the
 * same pins drive resets on MK-III units. Device and network properties are read lazily, and the
 * signal helpers convert between ModulatedSignal objects and the hex data-block format.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo4.StreamIO.IP;
using ObvaRo.MiroMex.FlashLib;
using ObvaRo.StreamIO;
using ObvaRo.Util;

namespace ObvaRo.ObvaRo4.StreamIO.XPort
{
    /// <summary>
    ///     RedRator Stream for the ObvaRo-X and irNetBox with an embedded XPort.
    /// </summary>
    public class ObvaRo4XPort : ObvaRo4IPStreamIO, IDisposable
    {
        /// The port on which the device serial comms is on.
        public const int XPORT_SERIAL_COMM_PORT = 10001;

        /// This is the length of the length arrays used when sending an IR signal.
        public const int DEFAULT_LENGTH_ARRAY_SIZE = 16;

        /// <summary>
        /// Each member is one byte placed at a fixed offset, and Size pads the struct to the 130
        /// bytes that CheckSetupRecord4 asks for; ProcessSetupRecord4Data reads offsets 32 and 33
        /// straight from the byte array.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 1, Size = SetupRecord4Size)]
        public struct SetupRecord4
        {
            [FieldOffset(0)] public byte OEM_ID;
            [FieldOffset(4)] public byte OEM_MAC_Addr;
            [FieldOffset(10)] public byte countryCode;
            [FieldOffset(11)] public byte res1;
            [FieldOffset(32)] public byte lenOfMiscFields;
            [FieldOffset(33)] public byte miscFields;
        }

        /// <summary>
        /// Request sent over UDP to ask a unit for its setup record 4; the reply is expected to be
        /// SetupRecord4Size bytes.
        /// </summary>
        internal static byte[] SETUP4_CMD_BLOCK =
            { 0x00, 0x00, 0x00, 0xE4 };

        internal const int XportFirmwareBlockSize = 30;
        internal const int SetupRecord4Size = 130;
        /// <summary>
        /// One stream per device, keyed by LocationInfo.GetUniqueKey(); GetInstance adds entries
        /// under the type lock and Dispose removes them.
        /// </summary>
        private static readonly Dictionary<string, ObvaRo4XPort> instances = new Dictionary<string, ObvaRo4XPort>();

        /// <summary>
        /// Sequential packed layout of a discovery reply: 3 + 1 + 16 + 4 + 6 = 30 bytes, matching
        /// XportFirmwareBlockSize; DiscoveryBlockToLocationInfo copies it straight out of the reply
        /// bytes, so field order and sizes must match the bytes the unit sends.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct XPortFirmwareBlock
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] emptyData;

            public byte dataBlockType;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] fwImage;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] deviceInfo;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] macAddr;
        }

        /// <summary>
        /// ProcessSetupRecord4Data compares these against the trimmed ID text from setup record 4;
        /// ID_STRING and DHCP_ID_STRING both map to ObvaRo4_IP.
        /// </summary>
        public const string ID_STRING = "OBVARO4";
        public const string ID_STRING_MKII = "OBVARO4-II";
        public const string ID_STRING_MKIII = "OBVARO4-III";
        public const string DHCP_ID_STRING = "irNetBox";
        private GPIO_Pins gpioPins;
        private ObvaRo4IpDeviceInfo devInfo;
        /// <summary>
        /// Shared between TestIPAddress and the ConnectAttempt pool thread; TestIPAddress resets
        /// both under the type lock before queuing each probe.
        /// </summary>
        private static bool connectAttemptDone;
        private static Exception connTestEx;

        /// <summary>
        /// A null location returns right after it is stored, leaving gpioPins and outputListUtil
        /// unset. Otherwise the GPIO helper targets the unit's IP address and the output list is
        /// sized to NumIROutputs (16).
        /// </summary>
        protected ObvaRo4XPort(ObvaRo4XPortLocationInfo locationInfo, IMessageRouter retryMessageRouter,
            IMessageRouter protocolHandler) : base(retryMessageRouter, protocolHandler)
        {
            this.locationInfo = locationInfo;
            if (locationInfo == null) return;
            gpioPins = new GPIO_Pins(locationInfo.IPAddress);

            outputListUtil = new OutputListUtil(locationInfo.RRType, NumIROutputs);

            //If device is in factory mode we don't want to poll!
            if (locationInfo.IsFactoryMode) DisableRetryPolling(true);
        }

        /// <summary>
        /// Removes this object from the shared cache before disposing the base, so a later
        /// GetInstance for the same key builds a new stream.
        /// </summary>
        public void Dispose()
        {
            if (instances.ContainsKey(locationInfo.GetUniqueKey()))
                instances.Remove(locationInfo.GetUniqueKey());

            base.Dispose();
        }

        public static void DisposeOfAll()
        {
            // Iterates a snapshot because each Dispose removes its own entry, and changing a
            // Dictionary while enumerating it throws; Clear then drops anything left.
            foreach (ObvaRo4XPort rr4Port in instances.Values.ToArray())
                rr4Port.Dispose();

            instances.Clear();
        }

        /// <summary>
        ///     Ping all devices found on the network to see if they are a ObvaRo.
        /// </summary>
        /// <returns>A list of the devices founds.</returns>
        public static IList<LocationInfo> FindDevices()
        {
            return FindDevices(true);
        }

        /// <summary>
        ///     Ping all devices found on the network to see if they are a ObvaRo.
        /// </summary>
        /// <returns>A list of the devices founds.</returns>
        // ReSharper disable once UnusedMember.Global
        public static IList<LocationInfo> FindDevices(bool validate)
        {
            // Runs the base discovery and keeps only the XPort location infos, dropping other
            // kinds of device.
            return ObvaRo4IPStreamIO.FindDevices()
                .OfType<ObvaRo4XPortLocationInfo>()
                .Cast<LocationInfo>().ToList();
        }

        /// <summary>
        ///     Add the passed location info to the given list. Only add once.
        /// </summary>
        /// <param name="locInfoList">The list to add the location to.</param>
        /// <param name="rr4LocInfo">The location to add.</param>
        protected static void AddRR4ToList(List<LocationInfo> locInfoList, ObvaRo4XPortLocationInfo rr4LocInfo)
        {
            // Contains uses LocationInfo's equality, so a unit found twice is added only once.
            if (locInfoList.Contains(rr4LocInfo))
                return;

            locInfoList.Add(rr4LocInfo);
        }

        /// <summary>
        /// Check if the device is in factory mode.
        /// </summary>
        public static bool DoFactoryCheck { get; set; }

        private static LocationInfo.ObvaRoType CheckSetupRecord4(IPAddress ipAddress)
        {
            // Asks the unit's UDP listener port for SetupRecord4Size bytes and classifies the unit
            // from the ID text in the reply.
            byte[] readData = UdpTcpDataBlockReader.UdpTcpRead(ipAddress, SETUP4_CMD_BLOCK,
                UDP_LISTENER_PORT, SetupRecord4Size);

            return ProcessSetupRecord4Data(readData);
        }

        /// <summary>
        /// The device type named by the ID string in the misc fields of setup record 4 (length at 32, text from
        /// 33); UNKNOWN for any other text.
        /// </summary>
        public static LocationInfo.ObvaRoType ProcessSetupRecord4Data(byte[] setupRecord)
        {
            // Byte 32 holds the ID length. Math.Min keeps the read inside the array when the
            // record is shorter than 33 plus that length, and a record under 33 bytes makes the
            // count negative, so GetString throws. For example, length 10 with text OBVARO4-II
            // gives ObvaRo4_II_IP.
            string id = Encoding.ASCII.GetString(setupRecord, 33, Math.Min(setupRecord[32], setupRecord.Length - 33)).TrimEnd('\0');
            switch (id)
            {
                case ID_STRING_MKIII: return LocationInfo.ObvaRoType.ObvaRo4_III_IP;
                case ID_STRING_MKII: return LocationInfo.ObvaRoType.ObvaRo4_II_IP;
                case ID_STRING:
                case DHCP_ID_STRING: return LocationInfo.ObvaRoType.ObvaRo4_IP;
                default: return LocationInfo.ObvaRoType.Unknown;
            }
        }

        /// <summary>
        /// Reads an XPortFirmwareBlock (30 to 66 bytes). With validate the type comes from the unit's setup
        /// record 4, and a unit of no known type gives null.
        /// </summary>
        public static LocationInfo DiscoveryBlockToLocationInfo(byte[] discoveryBlock, IPAddress ipAddress, bool validate)
        {
            XPortFirmwareBlock block;
            // Pinning stops the garbage collector from moving the array while Marshal reads the
            // struct from its address; the finally frees the handle even when marshalling throws.
            GCHandle handle = GCHandle.Alloc(discoveryBlock, GCHandleType.Pinned);
            try
            {
                block = (XPortFirmwareBlock)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(XPortFirmwareBlock));
            }
            finally
            {
                handle.Free();
            }
            // Without validation every unit is taken as ObvaRo4_IP and nothing is read from the
            // network; with validation, setup record 4 is read over UDP.
            LocationInfo.ObvaRoType rrType = validate ? CheckSetupRecord4(ipAddress) : LocationInfo.ObvaRoType.ObvaRo4_IP;
            if (rrType == LocationInfo.ObvaRoType.Unknown)
                return null;
            // The MAC comes from the last 6 bytes of the block and the text from the 16-byte
            // fwImage field, with padding NULs removed.
            return new ObvaRo4XPortLocationInfo(block.macAddr, ipAddress, Encoding.ASCII.GetString(block.fwImage).TrimEnd('\0'), rrType);
        }

        public static ObvaRo4XPort GetInstance(ObvaRo4XPortLocationInfo locInfo)
        {
            // The type lock serialises cache lookups and inserts across threads; the other
            // GetInstance overload and TestIPAddress use the same lock.
            lock (typeof(ObvaRo4XPort))
            {
                // A null location gets a fresh, uncached object with no routers and no GPIO
                // helper.
                if (locInfo == null)
                    return new ObvaRo4XPort(null, null, null);

                if (instances.ContainsKey(locInfo.GetUniqueKey()))
                    return instances[locInfo.GetUniqueKey()];

                // The protocol handler owns the TCP link on port 10001; the retry router wraps it,
                // and both are passed to the constructor.
                ObvaRo4ProtocolHandler protocolHandler = new ObvaRo4ProtocolHandler(
                    new TcpConn(XPORT_SERIAL_COMM_PORT, locInfo.IPAddress));
                RetryMessageRouter retryMessageRouter = new RetryMessageRouter(protocolHandler);

                // Ensure that retry message router is used.
                ObvaRo4XPort instance = new ObvaRo4XPort(locInfo, retryMessageRouter, protocolHandler);
                instances.Add(locInfo.GetUniqueKey(), instance);

                return instance;
            }
        }

        public static ObvaRo4XPort GetInstance(IPAddress ipAddress, IStreamIo tcpConn = null)
        {
            // The MAC is looked up from the IP address first; the three-argument overload then
            // does the type check and caching.
            return GetInstance(GetMacAddress(ipAddress), ipAddress, tcpConn);
        }


        public static ObvaRo4XPort GetInstance(byte[] macAddress, IPAddress ipAddress, IStreamIo tcpConn = null)
        {
            lock (typeof(ObvaRo4XPort))
            {
                if (ipAddress == null)
                    return null;

                // Setup record 4 is read on every call, before the cache lookup, so even a cached
                // device costs one UDP round trip, and an unrecognised unit throws instead of
                // returning.
                LocationInfo.ObvaRoType rrType = CheckSetupRecord4(ipAddress);
                if (rrType == LocationInfo.ObvaRoType.Unknown)
                    throw new Exception("The device at this IP address is not of the expected type.");

                ObvaRo4XPortLocationInfo locInfo =
                    new ObvaRo4XPortLocationInfo(macAddress, ipAddress, null, rrType);

                if (instances.ContainsKey(locInfo.GetUniqueKey()))
                    return instances[locInfo.GetUniqueKey()];

                // A supplied stream is used only when a new instance is created; for a cached
                // device it is ignored and the existing connection is kept.
                ObvaRo4ProtocolHandler protocolHandler =
                    new ObvaRo4ProtocolHandler(tcpConn ?? new TcpConn(XPORT_SERIAL_COMM_PORT, locInfo.IPAddress));

                RetryMessageRouter retryMessageRouter = new RetryMessageRouter(protocolHandler);

                // Ensure that retry message router is used.
                ObvaRo4XPort instance =
                    new ObvaRo4XPort(locInfo, retryMessageRouter, protocolHandler);
                instances.Add(locInfo.GetUniqueKey(), instance);

                return instance;
            }
        }

        public static ObvaRo4XPortLocationInfo CreateLocationInfoFromIp(IPAddress ipAddress, LocationInfo.ObvaRoType rrType)
        {
            // Builds a location info with no device query beyond the MAC lookup; the caller
            // supplies the device type.
            return new ObvaRo4XPortLocationInfo(GetMacAddress(ipAddress), ipAddress, null, rrType);
        }

        protected override EventWaitHandle CreateRr4GlobalWaitHandle()
        {
            // The name is built from the device's unique key, so every process using the same unit
            // gets the same named handle.
            string handleName = "ObvaRo.ObvaRo4.RR4_XPORT_" + LocationInformation.GetUniqueKey();
            return FeatureSet.CreateGlobalWaitHandle(true, EventResetMode.AutoReset, handleName);
        }

        protected override Mutex CreateRr4OutputMutex()
        {
            // Named from the unique key like the wait handle, so signal output to one unit is
            // serialised across processes that share the name.
            string mutexName = "ObvaRo.ObvaRo4.RR_SIG_OUT_" + LocationInformation.GetUniqueKey();
            return FeatureSet.CreateGlobalMutex(false, mutexName);
        }

        #region Overrides of ObvaRoStreamIO

        #region Overrides of ObvaRo4IPStreamIO

        public override DeviceInfo DeviceInformation
        {
            get
            {
                // Device info is built once and cached; later reads return the stored object
                // without contacting the device.
                if (devInfo == null)
                {
                    bool autoConnected = false;
                    //We are often asked to see if a device is connected when it isn't.
                    //This most often happens on the Receptor GUI, but also occurs in Control Centre.
                    //Here we make sure the port will be connected, but make sure to close it if we auto-connect.
                    if (messageRouter.ConnectionState == ConnectionStatus.DISCONNECTED)
                    {
                        try
                        {
                            // If connecting throws, a device info built from location data alone
                            // is returned without caching it, so the next read tries the device
                            // again.
                            Connect();
                            autoConnected = true;
                        }
                        catch (Exception)
                        {
                            return CreateDeviceInfo((ObvaRo4XPortLocationInfo)locationInfo);
                        }
                    }

                    // Reached when Connect returned without reaching CONNECTED, or when the router
                    // was in a state other than DISCONNECTED or CONNECTED.
                    if (messageRouter.ConnectionState != ConnectionStatus.CONNECTED)
                        throw new Exception("Unable to auto-connect to ObvaRo4.");

                    try
                    {
                        devInfo = CreateDeviceInfo((ObvaRo4XPortLocationInfo)locationInfo);
                        //Get the device's serial number.
                        ObvaRo4ProtocolHandler.ReturnMsg ret =
                            messageRouter.SendMessage(ObvaRo4StreamIOImpl.MsgType.SERIAL_NO,
                                null, true, true);
                        // The serial reply is decoded as UTF-16 after skipping its first two
                        // bytes, and trailing NULs are removed before the serial is checked.
                        string serialStr = Encoding.Unicode.GetString(ret.data, 2, ret.data.Length - 2).TrimEnd('\0');
                        devInfo.SerialNumber = DeviceInfo.CheckAndConvertSerialNumber(serialStr, true);

                        //Get the device's version number.
                        ret = messageRouter.SendMessage(
                            ObvaRo4StreamIOImpl.MsgType.DEVICE_VERSION, null, true, true);
                        // Bytes 12 and 13 of the version reply give the major and minor version,
                        // so bytes 2 and 5 give 2.5; shorter replies leave the version unset.
                        if (ret.data.Length >= 14)
                            devInfo.ProductDescriptor.Version = new Version(ret.data[12],
                                ret.data[13]);
                    }
                    finally
                    {
                        // Only a connection opened here is closed, so a connection the caller
                        // already had stays open.
                        if (autoConnected && messageRouter.ConnectionState == ConnectionStatus.CONNECTED)
                            Disconnect();
                    }
                }

                return devInfo;
            }
        }

        private ObvaRo4IpDeviceInfo CreateDeviceInfo(ObvaRo4XPortLocationInfo locationInfo)
        {
            // MK-I units use the Pic16F877 micro; every other type is treated as Pic24F256.
            DeviceInfo.MicroTypeEnum micro = LocationInfo.IsMKI(locationInfo.RRType)
                ? DeviceInfo.MicroTypeEnum.Pic16F877
                : DeviceInfo.MicroTypeEnum.Pic24F256;

            return new ObvaRo4IpDeviceInfo(locationInfo.MACAddress, locationInfo.IPAddress,
                micro, locationInfo.RRType);
        }

        public override NetworkInfo NetworkInfo
        {
            get
            {
                ObvaRo4XPortLocationInfo rr4locInfo = (ObvaRo4XPortLocationInfo)locationInfo;
                // The MAC and IP come from the location info, not the device; only the gateway,
                // mask and assignment mode are read from the node setup.
                NetworkInfo netInfo = new NetworkInfo { MacAddress = IpUtils.MacAddrBytesToStr(rr4locInfo.MACAddress), IpAddress = rr4locInfo.IPAddress };

                //Query the device's config.

                NodeSetup nodeSetup = new NodeSetup(rr4locInfo);
                nodeSetup.GetSetupData();

                //Now interpret the data!
                netInfo.GatewayAddress = nodeSetup.GatewayAddress;
                // The node setup stores the mask as a host-bit count; 0 and 32 fall back to
                // 255.255.255.0.
                if (nodeSetup.SubnetMask == 0 || nodeSetup.SubnetMask == 32)
                    netInfo.SubnetMask = IPAddress.Parse("255.255.255.0");
                else
                    netInfo.SubnetMask = GetSubnetMask(nodeSetup);

                if (nodeSetup.IPAddress == null)
                    netInfo.IpAssignment = NetworkInfo.AddressAssignEnum.Unknown;
                else if (nodeSetup.IPAddress.ToString().Equals("0.0.0.0"))
                    netInfo.IpAssignment = NetworkInfo.AddressAssignEnum.Dynamic;
                else
                    netInfo.IpAssignment = NetworkInfo.AddressAssignEnum.Static;

                return netInfo;
            }
            set
            {
                byte[] ipBytes;
                byte subnet;
                // The gateway is taken from the value in both modes, so GatewayAddress must be set
                // even for dynamic assignment.
                byte[] gateway = value.GatewayAddress.GetAddressBytes();

                if (value.IpAssignment == NetworkInfo.AddressAssignEnum.Static)
                {
                    ipBytes = value.IpAddress.GetAddressBytes();
                    subnet = HostBitCount(value.SubnetMask.GetAddressBytes());
                }
                else
                {
                    // An all-zero address with a zero mask is what the getter reads back as
                    // Dynamic.
                    ipBytes = new byte[] { 0, 0, 0, 0 };
                    subnet = 0;
                }

                NodeSetup nodeSetup = new NodeSetup((ObvaRo4XPortLocationInfo)locationInfo);
                nodeSetup.SetNetworkProps(ipBytes, subnet, gateway);
            }
        }

        private IPAddress GetSubnetMask(NodeSetup nodeSetup)
        {
            byte[] maskBytes = new byte[4];
            int[] bitPerByte = new int[maskBytes.Length];

            // Spreads the host-bit count over the bytes from the low end: full bytes get 8 and the
            // next byte gets the remainder. For 10: wholeBytes is 1 and bitPerByte is [8, 2, 0,
            // 0].
            int wholeBytes = nodeSetup.SubnetMask / 8;
            for (int i = 0; i < wholeBytes; i++)
                bitPerByte[i] = 8;

            // ReSharper disable once InvertIf
            if (wholeBytes < bitPerByte.Length)
                bitPerByte[wholeBytes] = nodeSetup.SubnetMask - (wholeBytes * 8);

            // Each byte is 255 with its low host bits cleared: 8 bits gives 0, 2 gives 252 and 0
            // gives 255, so [0, 252, 255, 255] is reversed to 255.255.252.0.
            for (int i = 0; i < bitPerByte.Length; i++)
            {
                int pow = (Convert.ToInt32(Math.Pow(2, bitPerByte[i])) - 1);
                maskBytes[i] = Convert.ToByte(pow ^ 255);
            }
            Array.Reverse(maskBytes);
            return new IPAddress(maskBytes);
        }

        private static byte HostBitCount(byte[] netmaskBytes)
        {
            // Reverses the caller's array in place, so the scan starts at the low-order byte where
            // the host bits sit.
            Array.Reverse(netmaskBytes);

            int[] hostBitCounts = new int[netmaskBytes.Length];
            for (int index = 0; index < netmaskBytes.Length; index++)
            {
                // Inverting turns host bits into ones. An inverted byte of the form 2^k-1 counts k
                // bits; any other value counts only the bits below its highest set bit, so 4 and 5
                // both count 2.
                int inverted = netmaskBytes[index] ^ 0xFF;
                int hostRun;
                if (IsPowerOfTwo(inverted + 1))
                {
                    hostRun = inverted;
                }
                else if (IsPowerOfTwo(inverted))
                {
                    hostRun = inverted - 1;
                }
                else
                {
                    hostRun = LowerPowerOfTwo(inverted) - 1;
                }
                string s = Convert.ToString(hostRun, 2);
                if (!s.Equals("0"))
                    hostBitCounts[index] = s.Length;

                if (hostBitCounts[index] < 8)
                    break;
            }
            return Convert.ToByte(hostBitCounts.Sum());
        }

        private static bool IsPowerOfTwo(int n)
        {
            // n & (n - 1) clears the lowest set bit, which leaves zero only for a single-bit
            // value; zero itself is excluded.
            return n != 0 && (n & (n - 1)) == 0;
        }

        private static int LowerPowerOfTwo(int n)
        {
            // Rounds n up to the next power of two (n itself if it already is one) and then halves
            // it, so 5 gives 8 and then 4; HostBitCount calls it only for non-powers, where the
            // result is the largest power of two below n.
            n--;
            n |= n >> 1;   // Divide by 2^k for consecutive doublings of k up to 32,
            n |= n >> 2;   // and then or the results.
            n |= n >> 4;
            n |= n >> 8;
            n |= n >> 16;  // Upper half of the number will now be filled with 1s.
            n++;           // Result is in the form 2^k.

            // We round down to get the lower value.
            return n / 2;
        }

        #endregion

        public override void Connect()
        {
            // Locked so that two callers cannot both see DISCONNECTED and connect twice; any other
            // state returns without action.
            lock (this)
            {
                if (messageRouter.ConnectionState != ConnectionStatus.DISCONNECTED)
                    return;

                // Pins are configured first, so a pin not set up as GPIO throws and the router is
                // never connected.
                CheckGpioPins();

                messageRouter.Connect();
            }
        }

        private void CheckGpioPins()
        {
            // Every pin must already have the GPIO function; this method changes only direction,
            // polarity and state, never the function.
            GPIO_Pins.GPIOPin[] gpioPinArray = gpioPins.GetPinConfigurations();
            foreach (GPIO_Pins.GPIOPin gpioPin in gpioPinArray)
                if (gpioPin.function != GPIO_Pins.Function.GPIO_FN)
                    throw new Exception("GPIO pin " + gpioPin.pinNo + " is not set as an GPIO.");

            for (int i = 0; i < gpioPinArray.Length; i++)
            {
                gpioPinArray[i].direction = GPIO_Pins.PinDirection.OUTPUT;
                gpioPinArray[i].activeType = GPIO_Pins.ActiveType.HIGH;
            }

            //GPIO 1 not activated!
            gpioPinArray[0].state = GPIO_Pins.CurrentState.INACTIVE;

            //GPIO 2 high (although possibly not important).
            gpioPinArray[1].state = GPIO_Pins.CurrentState.ACTIVE;

            //GPIO 3 is 0 for the factory pull and 1 to the normal firmware
            gpioPinArray[2].state = LocationInfo.IsMKIII(LocationInformation.RRType)
                ? GPIO_Pins.CurrentState.INACTIVE
                : GPIO_Pins.CurrentState.ACTIVE;

            // Direction, polarity and state are written together. The fixed indexes assume at
            // least three pins, and MK-III units get pin 3 inactive while other types get it
            // active.
            gpioPins.SetPinConfigurations(gpioPinArray);
        }

        public bool CheckIsInFactoryMode()
        {
            // Other device types throw instead of returning false, unlike the failures caught
            // inside the try.
            if (!LocationInfo.IsMKIII(locationInfo.RRType))
                throw new ObvaRoException(
                    "Device needs to be a MK-III irNetBox to use this method of finding factory mode.");

            try
            {
                Trace.WriteLineIf(RRTrace.rr4TraceSwitch.TraceInfo, "CheckIsInFactoryMode()", ID_STRING);

                ObvaRo4ProtocolHandler.ReturnMsg ret;
                List<byte> data = new List<byte>();
                // INFO replies are requested until one comes back empty, and all the parts are
                // joined before the search.
                do
                {
                    ret = messageRouter.SendNativeMessage(NativeMessageType.INFO, null, true);
                    data.AddRange(ret.data);
                } while (ret.data.Length != 0);

                // The search ignores case, and IndexOf > 0 counts a match only when it starts
                // after the first character of the joined text.
                bool factoryMode = (Encoding.ASCII.GetString(data.ToArray()).IndexOf("MKIII (Factory)",
                    StringComparison.CurrentCultureIgnoreCase) > 0);

                Trace.WriteLineIf(RRTrace.rr4TraceSwitch.TraceInfo,
                    $"MK-III factory mode set to '{factoryMode}'.", ID_STRING);

                return factoryMode;
            }
            catch (Exception e)
            {
                // Any send or decode error is traced and reported as not in factory mode.
                Trace.WriteLineIf(RRTrace.rr4TraceSwitch.TraceError,
                    "Error in checking if MK-III in factory mode. " + e.Message, ID_STRING);
            }

            return false;
        }

        public override void ResetDevice(bool factory = false)
        {
            // Only MK-III units can be reset here; other types throw before any pin changes.
            if (!LocationInfo.IsMKIII(LocationInformation.RRType))
                throw new Exception(
                    "Reset operation is not currently supported on this type of irNetBox.");

            // Blocks the caller through the pin pulses and the reboot wait in DoXS1Reset.
            DoXS1Reset(factory);

            // Reset the firmware version in case we have updated it.
            firmwareVersion = null;
        }

        protected void DoXS1Reset(bool factory)
        {
            GPIO_Pins.GPIOPin[] gpinPins = gpioPins.GetPinConfigurations();

            // Pin 1 is pulsed active for 20 ms to trigger the reset; for a factory reset, pin 3 is
            // driven active at the same time.
            gpinPins[0].state = GPIO_Pins.CurrentState.ACTIVE;

            //set the third GPIO LOW as well if we're asking for a reset into factory mode
            if (factory)
                gpinPins[2].state = GPIO_Pins.CurrentState.ACTIVE;

            // Each state change is written to the unit before the 20 ms wait that follows it.
            gpioPins.SetPinSates(gpinPins);
            Thread.Sleep(20);
            gpinPins[0].state = GPIO_Pins.CurrentState.INACTIVE;
            gpioPins.SetPinSates(gpinPins);

            // reset any outputs that were on, but not in factory mode.
            if (factory)
            {
                // In factory mode, pin 3 is held a further 20 ms after pin 1 is released and only
                // then dropped.
                Thread.Sleep(20);
                gpinPins[2].state = GPIO_Pins.CurrentState.INACTIVE;
                gpioPins.SetPinSates(gpinPins);
            }

            // After a normal reset on a connected unit, all 16 IR outputs (numbered from 1) are
            // set to 0 in the local list and listeners are told the outputs changed.
            IObvaRo4 obvaro = (IObvaRo4)locationInfo.GetObvaRo();
            if (!factory && obvaro.IsConnected)
            {
                for (int i = 0; i < NumIROutputs; i++)
                    outputListUtil.SetIROutput(i + 1, 0);

                OnOutputStateChanged();
            }

            // Blocks for XS1_REBOOT_TIME before returning, in both modes.
            Thread.Sleep(XS1_REBOOT_TIME);
        }
        #endregion

        public static bool TestIPAddress(IPAddress testIP)
        {
            lock (typeof(ObvaRo4XPort))
            {
                // Resets the shared flags, then probes on a pool thread and polls every 10 ms up
                // to 100 times, about one second in all.
                connTestEx = null;
                connectAttemptDone = false;
                ThreadPool.QueueUserWorkItem(ConnectAttempt, testIP);
                for (int i = 0; i < 100; i++)
                {
                    if (connectAttemptDone)
                        break;

                    Thread.Sleep(10);
                }

                // An exception from the probe is rethrown here; with none, the result is whether
                // the probe finished before polling ended.
                if (connTestEx != null)
                    throw connTestEx;

                return connectAttemptDone;
            }
        }

        protected static void ConnectAttempt(object state)
        {
            try
            {
                // Reading the pin configuration serves as the reachability test; the returned pins
                // are not used.
                GPIO_Pins gpioPins = new GPIO_Pins((IPAddress)state);
                gpioPins.GetPinConfigurations();
            }
            catch (Exception ex)
            {
                connTestEx = ex;
            }
            finally
            {
                // The flag is set in finally, after any exception has been stored.
                connectAttemptDone = true;
            }
        }

        /// <summary>
        /// The unit has 16 IR outputs, the same value as the default length-array size.
        /// </summary>
        public override int NumIROutputs => DEFAULT_LENGTH_ARRAY_SIZE;

        /// <summary>
        ///     Converts a ModulatedSignal into data block suitable for sending to a ObvaRo.
        /// </summary>
        /// <param name="modSig">The ModulatedSignal.</param>
        /// <returns>A signal data block suitable for sending to a ObvaRo.</returns>
        public string ModulatedSignalToDataBlock(ModulatedSignal modSig, int defaultMaxNumLengths)
        {
            // Length slots are at least defaultMaxNumLengths and grow to fit the signal, and
            // unused slots stay zero; for example, default 16 with 3 lengths reserves 32 bytes, of
            // which 26 are zero.
            int maxLengths = defaultMaxNumLengths;
            if (modSig.Lengths.Length > defaultMaxNumLengths)
                maxLengths = modSig.Lengths.Length;

            // Block layout: the Signal header, then 2 bytes per length slot, then the raw signal
            // data.
            byte[] sigData = new byte[
                Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal)) + 2 * maxLengths + modSig.SigData.Length];

            unsafe
            {
                fixed (byte* pSigData = &sigData[0])
                {
                    ObvaRo3SignalDataMarshaller.Signal* sigStruct =
                        (ObvaRo3SignalDataMarshaller.Signal*)pSigData;


                    // Multi-byte header fields are byte-swapped before they are stored;
                    // DataBlockToModulatedSignal swaps them back.
                    sigStruct->pause = EndianConversion.SwapBytes(MilliSecToLength(modSig.IntraSigPause));
                    sigStruct->modFreqCount = EndianConversion.SwapBytes(ModFreqToVal(modSig.ModulationFreq));
                    sigStruct->noLengths = (byte)modSig.Lengths.Length;
                    sigStruct->sigSize = EndianConversion.SwapBytes((ushort)modSig.SigData.Length);
                    sigStruct->noRepeats = (byte)modSig.NoRepeats;

                    //Now copy over the length data.
                    fixed (byte* pLenPos = &sigData[Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal))])
                    {
                        ushort* lenPos = (ushort*)pLenPos;
                        foreach (double l in modSig.Lengths)
                            *(lenPos++) = EndianConversion.SwapBytes((ushort)MilliSecToLength(l));
                    }

                    //Now copy over the data itself.
                    int sigDataPos = Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal)) + 2 * maxLengths;
                    fixed (byte* pData = &sigData[sigDataPos])
                    {
                        byte* data = pData;
                        byte[] sig = modSig.SigData;
                        for (int i = 0; i < modSig.SigData.Length; i++)
                            *(data++) = sig[i];
                    }
                }
            }

            // The slot count goes in front of the hex text because the reader needs it to find
            // where the signal data starts.
            return maxLengths + " " + FormatConversion.ByteArrayToASCIIHex(sigData);
        }


        /// <summary>
        ///     Convert a string representing a signal block coming from the ObvaRo3 to a Modulated signal.
        /// </summary>
        /// <param name="strData">The signal data.</param>
        /// <param name="maxLengths"></param>
        /// <returns>The modulated signal.</returns>
        public static unsafe ModulatedSignal DataBlockToModulatedSignal(string strData, int maxLengths)
        {
            // Two hex characters make each byte and an odd trailing character is ignored; an empty
            // string throws when the first element is pinned below.
            byte[] blockAsByteArray = new byte[strData.Length / 2];

            int pos = 0;
            for (int i = 0; i < blockAsByteArray.Length; i++)
            {
                blockAsByteArray[i] =
                    (byte)FormatConversion.ASCIIHexToNum((byte)strData[pos++], (byte)strData[pos++]);
            }

            ModulatedSignal retSig = new ModulatedSignal();

            fixed (byte* pData = &blockAsByteArray[0])
            {
                ObvaRo3SignalDataMarshaller.Signal* sigStruct = (ObvaRo3SignalDataMarshaller.Signal*)pData;
                int modFreqVal = EndianConversion.SwapBytes(sigStruct->modFreqCount);
                // Inverts the encoder's count as 6000000 / (65535 - value) with integer division,
                // so 65385 gives 6000000 / 150 = 40000; a value of 65535 divides by zero.
                retSig.ModulationFreq = 6000000 / (65535 - modFreqVal); //Convert to real frequency.
                int noLengths = sigStruct->noLengths;
                int sigSize = EndianConversion.SwapBytes(sigStruct->sigSize);
                retSig.IntraSigPause =
                    ObvaRo4StreamIOImpl.ConvertLengthToMilliSec(EndianConversion.SwapBytes(sigStruct->pause));
                retSig.NoRepeats = sigStruct->noRepeats;

                //Length data
                fixed (byte* pLenPos = &blockAsByteArray[Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal))])
                {
                    ushort* lenPos = (ushort*)pLenPos;
                    double[] lens = new double[noLengths];
                    // Only noLengths values are read, even when more slots are reserved.
                    for (int i = 0; i < noLengths; i++)
                    {
                        lens[i] = ObvaRo4StreamIOImpl.ConvertLengthToMilliSec(EndianConversion.SwapBytes(lenPos[i]));
                    }

                    retSig.Lengths = lens;
                }

                //Signal data.
                int sigDataPos =
                    Marshal.SizeOf(typeof(ObvaRo3SignalDataMarshaller.Signal)) +
                    maxLengths * 2; // 2 bytes per length.
                // The data starts after maxLengths slots, so maxLengths must equal the slot count
                // used when encoding, the number ModulatedSignalToDataBlock writes before the hex;
                // sigSize bytes are then copied.
                fixed (byte* pSigData = &blockAsByteArray[sigDataPos])
                {
                    byte* sigArrayPos = pSigData;
                    byte[] sigArray = new byte[sigSize];
                    for (int i = 0; i < sigSize; i++)
                    {
                        sigArray[i] = *(sigArrayPos++);
                    }

                    retSig.SigData = sigArray;
                }
            }

            return retSig;
        }

        public byte[] GetSigData(ModulatedSignal ms)
        {
            // Gets the data for the signal from the shared signal data cache.
            return ((ISignalDataCache)SignalDataCache).GetSignalData(ms, true);
        }

        /// <summary>
        /// Set the IP address via UDP.
        /// </summary>
        /// <param name="mac0">MAC Bytes</param>
        /// <param name="mac1">MAC Bytes</param>
        /// <param name="ipBytes">Ip Address Bytes.</param>
        public static void UdpSetIpAddress(byte mac0, byte mac1, byte[] ipBytes)
        {
            // The command carries the two MAC bytes at positions 14 and 15 and the four IP bytes
            // at positions 16 to 19, so ipBytes needs at least four elements.
            byte[] udpCmd = {
                0x00,0x00, 0x00, 0xFC, 0x49, 0x50, 0x2D, 0x53, 0x45, 0x54, 0x55, 0x50, 0x00, 0x00,
                mac0, mac1, ipBytes[0], ipBytes[1], ipBytes[2], ipBytes[3]
            };

            UdpBroadcast udpBroadcast = new UdpBroadcast();
            // Sent through UdpBroadcast to the unit listener port rather than to a single address.
            udpBroadcast.Broadcast(udpCmd, UDP_LISTENER_PORT, 0);
        }
    }
}
